/*
 * Supplies the sky search panel with five tabs of constellations, solar-system objects, deep-space
 * objects, stars and satellites. Each tab is built on first request from the sky object maps, and
 * each object is wrapped in a search entry that fills its fields from the object lazily.
 * Constellations are filled before stars, deep-space objects and meteor showers are added, because
 * those attach themselves by name as children of their constellation's entry. Store purchases are
 * watched so a tab's unlock row goes away once bought, and picking an object either opens the
 * store for a locked pack or selects it in the sky and closes the panel. Satellite categories
 * other than the main one start empty and load when opened, and a trailing load-more or no-more
 * row pages the satellite search.
 */
using System; 
using System.Linq; 
using System.Collections.Generic; 
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
	public class StarWalkSearchProvider : BaseSearchProvider
	{
		/// <summary>
		/// Tab positions, used both for the tab lists and as slots in the checkbox array;
		/// GetTabCount returns 5 to match them.
		/// </summary>
		const int CONSTELLATIONS_TABINDEX = 0;
		const int SOLAR_TABINDEX = 1;
		const int DSO_TABINDEX = 2;
		const int STARS_TABINDEX = 3;
		const int SATELLITES_TABINDEX = 4;
		
		/// <summary>
		/// Names of the two trailing search-result rows; SelectItem compares an entry's name with
		/// them to tell them apart from sky objects.
		/// </summary>
		const string NO_MORE_SATELLITES = "NO_MORE_SATELLITES";
		const string LOAD_MORE_SATELLITES = "LOAD_MORE_SATELLITES";

		/// <summary>
		/// Entry indices of those two rows, kept so UpdateSearchResultsInternal can append one of
		/// them and GetCustomIcon and GetPlayClickOnItemAudio can recognise the load-more row.
		/// </summary>
		int noMoreItemIndex;
		int loadMoreItemIndex;
		/// <summary>
		/// Set when the satellites tab is filled; SetCurrentGroup and the category loop skip this
		/// category because its satellites are already plain rows.
		/// </summary>
		string mainSatellitesCategoryName;
		/// <summary>
		/// Group entry index per solar object type, filled by the solar tab; while empty,
		/// Objects_SolarObjectsUpdate does nothing.
		/// </summary>
		Dictionary<SkyObjectType, int> solarObjectTypeToGroupIndex = new Dictionary<SkyObjectType, int>();
		/// <summary>
		/// NORAD id to entry index, so a satellite listed in several categories or returned again
		/// by a search keeps one entry.
		/// </summary>
		Dictionary<int, int> noradIdToIndex = new Dictionary<int, int>();
		/// <summary>
		/// Constellation name to entry index, looked up when stars, deep-space objects and meteor
		/// showers attach to their constellation.
		/// </summary>
		Dictionary<string, int> constellationNameToIndex = new Dictionary<string, int>();
		
		public StarWalkSearchProvider()
		{
			// Both trailing rows are created once, outside any tab (tab index -1), with search
			// texts cleared so text filtering never matches them; the load-more row is selectable,
			// the no-more row is not.
			var loadMoreSatellites = new SearchObjectGroup(LOAD_MORE_SATELLITES, SkyObjectType.None);
			var loadMoreItem = new StarWalkSearchEntry(loadMoreSatellites, false, true, true);
			loadMoreItem.displayName = Localization.Localize(loadMoreSatellites.Title);
			loadMoreItem.searchTexts.Clear();
			this.loadMoreItemIndex = AddSearchEntry(loadMoreItem, -1, 0);

			var noMoreSatellites = new SearchObjectGroup(NO_MORE_SATELLITES, SkyObjectType.None);
			var noMoreItem = new StarWalkSearchEntry(noMoreSatellites, false, false, false);
			noMoreItem.displayName = Localization.Localize(noMoreSatellites.Title);
			noMoreItem.searchTexts.Clear();
			this.noMoreItemIndex = AddSearchEntry(noMoreItem, -1, 0);

			string[] storeEntries = new[] {"SWStore.Satellites", "SWStore.DSO", 
				"SWStore.Constellations", "SWStore.ExtSS", 
				"SWStore.PlanetsUpgrade", "SWStore.RED"};
			// Packs the store provider cannot find are skipped and never watched.
			foreach (var storeEntry in storeEntries)
			{
				var se = StoreProvider.Instance.GetStoreEntryByInAppID(storeEntry);
				if(se != null)
					se.StateChanged += StoreEntry_StateChanged;
			}
			
			SkyCore.objects.SolarObjectsUpdate += Objects_SolarObjectsUpdate;
		}

		public Evrerel.Interface.SearchView SearchView { get; set; }
		public SelectionScript SelectionScript { get; set; }
		public StarSpotterSwitcher SpotterSwitcher { get; set; }
		public SkyViewerScript SkyViewerScript { get; set; }
		public InterfaceScript InterfaceScript { get; set; }
		public SatellitesScript SatellitesScript { get; set; }

		/// <summary>
		/// Wraps one sky object; each property reads its value from the object the first time it is
		/// read while unset and keeps it, so a value set beforehand, as on the store rows, wins.
		/// </summary>
		class StarWalkSearchEntry : BaseSearchProvider.SearchEntry
		{
			private SkyObject obj;

			public StarWalkSearchEntry(SkyObject objArg, bool hasChildren, bool isAccessible, bool isSelectable, int parentIndex = -1)
			{
				this.obj = objArg;
				this.hasChildren = hasChildren;
				this.isAccessible = isAccessible;
				this.isSelectable = isSelectable;

				// When the object has no search texts, the base entry's own list stays in place.
				IList<string> searchTexts = (obj != null) ? obj.Search : null;
				if (searchTexts != null)
					this.searchTexts = searchTexts;
				
				this.parentIndex = parentIndex;
			}

			public override string comment 
			{ 
				get 
				{ 
					// The wrapped object's comment is cached on first read; a comment set through
					// the setter takes precedence.
					if (base.comment == null)
						base.comment = obj.Comment;
					
					return base.comment;
				} 
				set 
				{ 
					base.comment = value; 
				} 
			}
			
			public override string displayName { 
				get {
					if (base.displayName == null)
					{
						// Satellites get a localized name built from their name and id; other
						// objects use their Title.
						if (this.obj is Satellite)
							base.displayName = Satellite.GetLocalizedName(obj.name, obj.id);
						else
							base.displayName = obj.Title;
					}
					return base.displayName;
				}

				set {
					base.displayName = value;
					// The first name set becomes the only search text when the entry had none.
					if (this.searchTexts == null)
					{
						this.searchTexts = new List<string>();
						this.searchTexts.Add(value);
					}
				}
			}
			
			public override Texture itemImage 
			{
				get {
					// Entries without a wrapped object keep a null icon and name.
					if (base.itemImage == null && obj != null)
						base.itemImage = obj.Icon;
					
					return base.itemImage;
				}
				
				set {
					base.itemImage = value;
				}
			}
			
			public override string name { 
				get {
					if (base.name == null && obj != null)
						base.name = obj.name;
					
					return base.name;
				}
				
				set {
					base.name = value;
				}
			}
			
			public override object optionalParam 
			{ 
				get {
					// Defaults to the wrapped object; SelectItem, ModifyColorTags and
					// Objects_SolarObjectsUpdate read it back as a SkyObject.
					if (base.optionalParam == null)
						this.optionalParam = obj;
					
					return base.optionalParam;
				}
				set {
					base.optionalParam = value;
				}
			}
		}

		protected override int GetTabCount()
		{
			return 5;
		}

		/// <summary>
		/// Fills one tab on its first call only. Tabs call one another: constellations ask for
		/// deep-space, stars and solar, and those ask for constellations. The non-empty check just
		/// below is what ends that recursion.
		/// </summary>
		protected override void FillTabWithObjects(int tabIndex)
		{
			// tab already filled
			if(this.tabItems[tabIndex].Count > 0)
				return;
			
			// Constellations, solar and stars tabs get their single untitled section before any
			// entry is added, which also makes the tab count as filled during the nested calls;
			// deep-space and satellite tabs build their own sections.
			if (tabIndex != SATELLITES_TABINDEX && tabIndex != DSO_TABINDEX) {
				this.tabItems[tabIndex].Add(new List<int>());
				this.tabSections[tabIndex].Add(new SearchSection() { Title = string.Empty });
			}
			
			switch (tabIndex) 
			{
				case CONSTELLATIONS_TABINDEX:
					// While the pack is not bought, an unlock row with store text heads section 0;
					// its search texts are cleared so it never matches a search.
					if(!StoreProvider.Instance.ItemBought("SWStore.Constellations"))
					{
						var constellations = new SearchObjectGroup(StoreUtils.UnlockString("SWStore.Constellations"), SkyObjectType.None);
						var constellationsItem = new StarWalkSearchEntry(constellations, false, true, true);
						constellationsItem.displayName = Localization.Localize(constellations.Title, "store");
						constellationsItem.comment = Localization.Localize("SWStore.Constellations_info", "store");
						constellationsItem.searchTexts.Clear();
						this.AddSearchEntry(constellationsItem, tabIndex, 0);
					}

					// The nested fills add stars, deep-space objects and meteor showers, each
					// attaching to its constellation through constellationNameToIndex, so
					// constellation rows have their children once this tab opens.
					AddConstellations(SkyCore.objects.map[SkyObjectType.Constellation].Cast<Constellation>(), tabIndex);
					FillTabWithObjects(DSO_TABINDEX);
					FillTabWithObjects(STARS_TABINDEX);
					FillTabWithObjects(SOLAR_TABINDEX);
					break;
				
				case SOLAR_TABINDEX:
					if(!StoreProvider.Instance.ItemBought("SWStore.ExtSS"))
					{
						var extSS = new SearchObjectGroup(StoreUtils.UnlockString("SWStore.ExtSS"), SkyObjectType.None);
						var extSSItem = new StarWalkSearchEntry(extSS, false, true, true);
						extSSItem.displayName = Localization.Localize(extSS.Title, "store");
						extSSItem.comment = Localization.Localize("SWStore.ExtSS_info", "store");
						extSSItem.searchTexts.Clear();
						this.AddSearchEntry(extSSItem, tabIndex, 0);
					}

					if (!StoreProvider.Instance.ItemBought("SWStore.PlanetsUpgrade")) 
					{
						var planets = new SearchObjectGroup(StoreUtils.UnlockString("SWStore.PlanetsUpgrade"), SkyObjectType.None);
						var planetsItem = new StarWalkSearchEntry(planets, false, true, true);
						planetsItem.displayName = Localization.Localize(planets.Title, "store");
						planetsItem.comment = Localization.Localize("SWStore.PlanetsUpgrade_info", "store");
						planetsItem.searchTexts.Clear();
						this.AddSearchEntry(planetsItem, tabIndex, 0);
					}
					
					// Sun, planets and Moon are looked up by tag and added as plain rows in this
					// order.
					var names = new List<string>(new string[] { "Sun", "Mercury", "Venus", "Moon",
						"Mars", "Jupiter", "Saturn", "Uranus", "Neptune" });
					AddSkyObjects(names.Select(t => SkyCore.objects.SkyObjectByTag(t)), tabIndex, -1);
					
					// Constellations must exist before meteor showers are added, so AddMeteors can
					// attach each shower to its constellation.
					FillTabWithObjects(CONSTELLATIONS_TABINDEX);
				
					var groups = new Dictionary<SkyObjectType, string>() 
					{
						{ SkyObjectType.MeteorShower, "meteors" },
						{ SkyObjectType.Dwarf, "dwarfs" },
						{ SkyObjectType.Asteroid, "asteroids" },
						{ SkyObjectType.Comet, "comets" },
					};

					foreach (var group in groups)
					{
						// Each group is a row of section 0 that opens but cannot be selected; its
						// objects are added outside any tab right after it.
						var searchObjectGroup = new SearchObjectGroup(group.Value, group.Key);
						var groupItem = new StarWalkSearchEntry(searchObjectGroup, true, true, false);
						groupItem.displayName = Localization.Localize(searchObjectGroup.Title);
						int gi = this.AddSearchEntry(groupItem, tabIndex, 0);

						solarObjectTypeToGroupIndex[group.Key] = gi;
						
						var items = SkyCore.objects.map[group.Key];
						if (group.Key == SkyObjectType.Dwarf)
						{
							// Dwarfs get Pluto appended to a copy of the list, so the child count
							// below includes it.
							var p = SkyCore.objects.SolarObjectByTag("Pluto");
							items = new List<SkyObject>(items) { p };
						}

						if (group.Key != SkyObjectType.MeteorShower)
							AddSkyObjects(items, -1, gi);
						else
							AddMeteors(items.Cast<Meteor>(), -1, gi);
						
						// Children are assumed to hold the consecutive indices that follow the
						// group: a group at index 40 with 3 objects gets children 41, 42 and 43.
						// Adding any other entry in between would break this.
						this.AddChildIndices(gi, Enumerable.Range(gi + 1, items.Count));
					}
					break;
				
				case DSO_TABINDEX:
					// Counts the sections created so far; when the unlock row is present it takes
					// section 0 and pushes the two object sections to 1 and 2.
					int section = 0;
					if(!StoreProvider.Instance.ItemBought("SWStore.DSO"))
					{
						this.tabItems[tabIndex].Add(new List<int>());
				
						var deepSpaceObjects = new SearchObjectGroup(StoreUtils.UnlockString("SWStore.DSO"), SkyObjectType.None);
						var deepSpaceObjectsItem = new StarWalkSearchEntry(deepSpaceObjects, false, true, true);
						deepSpaceObjectsItem.displayName = Localization.Localize(deepSpaceObjects.Title, "store");
						deepSpaceObjectsItem.comment = Localization.Localize("SWStore.DSO_info", "store");
						deepSpaceObjectsItem.searchTexts.Clear();
						this.AddSearchEntry(deepSpaceObjectsItem, tabIndex, section);
					
						this.tabSections[tabIndex].Add(new SearchSection() { Title = string.Empty });
						section++;
					}
					
					// Constellations must exist before AddDeepSpaceObjects looks them up. With the
					// pack not bought, the nested call back here finds the unlock section and
					// returns at once, so the check below fails and filling goes on.
					FillTabWithObjects(CONSTELLATIONS_TABINDEX);
					// With the pack bought this tab was still empty, so the constellations filled it
					// in their call back here.
					if (this.tabItems[tabIndex].Count > section)
						break;
				
					this.tabItems[tabIndex].Add(new List<int>());
					// Tomography objects get their own first section; the other deep-space objects
					// follow in a second one.
					AddDeepSpaceObjects(SkyCore.objects.map[SkyObjectType.DeepSpace].Cast<DeepSpaceObject>().Where(x => x.infoType == DeepSpaceObject.InfoType.Tomography), tabIndex, section);
					this.tabSections[tabIndex].Add(new SearchSection() { Title = Localization.Localize("SEARCH_SECTION_DSO_TOMOGRAPHY") });
					section++;
				
					this.tabItems[tabIndex].Add(new List<int>());
					AddDeepSpaceObjects(SkyCore.objects.map[SkyObjectType.DeepSpace].Cast<DeepSpaceObject>().Where(x => x.infoType != DeepSpaceObject.InfoType.Tomography), tabIndex, section);
					this.tabSections[tabIndex].Add(new SearchSection() { Title = Localization.Localize("SEARCH_SECTION_DSO") });
					section++;
					break;
				
				case STARS_TABINDEX:
					// Constellations must exist before AddStars looks them up.
					FillTabWithObjects(CONSTELLATIONS_TABINDEX);
						
					AddStars(SkyCore.objects.map[SkyObjectType.Star].Cast<Star>(), tabIndex);
					break;
				
				case SATELLITES_TABINDEX:
					section = 0;
					if(!StoreProvider.Instance.ItemBought("SWStore.Satellites")) 
					{
						this.tabItems[tabIndex].Add(new List<int>());
						
						var satellites = new SearchObjectGroup(StoreUtils.UnlockString("SWStore.Satellites"), SkyObjectType.None);
						var satellitesItem = new StarWalkSearchEntry(satellites, false, true, true);
						satellitesItem.displayName = Localization.Localize(satellites.Title, "store");
						satellitesItem.comment = Localization.Localize("SWStore.Satellites_info", "store");
						satellitesItem.searchTexts.Clear();
						this.AddSearchEntry(satellitesItem, tabIndex, section);
						
						this.tabSections[tabIndex].Add(new SearchSection() { Title = string.Empty });
						section++;
					}
					
					// The first priority category is loaded at once; its satellites are sorted by
					// name in place and become plain rows, recorded in noradIdToIndex so other
					// categories reuse them.
					mainSatellitesCategoryName = SatellitesCollection.priorityCategories[0];
					SatellitesCollection.LoadCategory(mainSatellitesCategoryName, false, false);
					var mainSatellitesCategory = SatellitesCollection.FindCategory(mainSatellitesCategoryName);
					if(mainSatellitesCategory != null)
					{
						this.tabItems[tabIndex].Add(new List<int>());
						mainSatellitesCategory.satellites.Sort((x, y) => x.name.CompareTo(y.name));
						AddSatellites(mainSatellitesCategory.satellites, -1, tabIndex, section);

						this.tabSections[tabIndex].Add(new SearchSection() { Title = mainSatellitesCategory.Title });
						section++;
					}
					
					// Each collection section becomes one tab section with a localized title, and
					// every category in it other than the main one becomes a group row whose
					// satellites load only when it is opened.
					foreach (var satelliteSection in SatellitesCollection.sections) 
					{
						this.tabItems[tabIndex].Add(new List<int>());
						
						foreach (var category in satelliteSection.categories)
						{
							if(category.name == mainSatellitesCategoryName)
								continue;
							
							var searchObjectGroup = new SearchObjectGroup(category.name, SkyObjectType.Satellite);
							var groupItem = new StarWalkSearchEntry(searchObjectGroup, true, true, false);
							groupItem.displayName = category.Title;
							int gi = this.AddSearchEntry(groupItem, tabIndex, section);

							// An empty child list marks the group as not yet loaded;
							// SatelliteCollection_RefreshNeeded treats a non-empty list as already
							// opened.
							this.AddChildIndices(gi, Enumerable.Empty<int>());
						}
					
						this.tabSections[tabIndex].Add(new SearchSection() { Title = Localization.Localize(satelliteSection.name, "name") });
						section++;
					}
					break;				
			}
		}

		/// <summary>
		/// Adds an object as a selectable leaf row in section 0; with tab index -1 it is no row of
		/// any tab and is reached through its parent group.
		/// </summary>
		int AddSkyObject(SkyObject obj, int tabIndex, int parentIndex = -1)
		{
			BaseSearchProvider.SearchEntry sObject = new StarWalkSearchEntry(obj, false, true, true, parentIndex);
			return this.AddSearchEntry(sObject, tabIndex, 0);
		}

		void AddSkyObjects(IEnumerable<SkyObject> objs, int tabIndex, int parentIndex = -1)
		{
			foreach (var item in objs)
			{
				this.AddSkyObject(item, tabIndex, parentIndex);
			}
		}
		
		/// <summary>
		/// Constellation rows are selectable groups whose child lists start empty and grow as
		/// matching objects are added; a repeated name overwrites the earlier index.
		/// </summary>
		void AddConstellations(IEnumerable<Constellation> constellations, int tabIndex)
		{
			foreach (var constellation in constellations)
			{
				BaseSearchProvider.SearchEntry sObject = new StarWalkSearchEntry(constellation, true, true, true);
				int index = this.AddSearchEntry(sObject, tabIndex, 0);
				this.constellationNameToIndex[constellation.name] = index;
				this.AddChildIndices(index, Enumerable.Empty<int>());
			}
		}
		
		/// <summary>
		/// Objects whose constellation is empty or not found stay plain rows without a parent.
		/// </summary>
		void AddDeepSpaceObjects(IEnumerable<DeepSpaceObject> deepSpaceObjects, int tabIndex, int section)
		{
			foreach (var deepSpaceObject in deepSpaceObjects)
			{
				BaseSearchProvider.SearchEntry sObject = new StarWalkSearchEntry(deepSpaceObject, false, true, true);
				int index = this.AddSearchEntry(sObject, tabIndex, section);
			
				int constellationIndex;
				if (!string.IsNullOrEmpty(deepSpaceObject.constellation) && this.constellationNameToIndex.TryGetValue(deepSpaceObject.constellation, out constellationIndex))
				{
					this.AddChildIndices(constellationIndex, new int[] { index });
				}
			}
		}
		
		void AddStars(IEnumerable<Star> stars, int tabIndex)
		{
			foreach (var star in stars)
			{
				int index = this.AddSkyObject(star, tabIndex);

				int constellationIndex;
				if (!string.IsNullOrEmpty(star.constellation) && this.constellationNameToIndex.TryGetValue(star.constellation, out constellationIndex))
				{
					this.AddChildIndices(constellationIndex, new int[] { index });
				}
			}
		}
		
		void AddMeteors(IEnumerable<Meteor> meteors, int tabIndex, int parentIndex)
		{
			foreach (var meteor in meteors)
			{
				int index = this.AddSkyObject(meteor, tabIndex, parentIndex);

				int constellationIndex;
				if (!string.IsNullOrEmpty(meteor.constellation) && this.constellationNameToIndex.TryGetValue(meteor.constellation, out constellationIndex))
				{
					this.AddChildIndices(constellationIndex, new int[] { index });
				}
			}
		}
		
		/// <summary>
		/// New satellites get an entry, by default outside any tab; a NORAD id seen before reuses
		/// its entry. With categoryIndex of zero or more, every satellite, new or reused, becomes a
		/// child of that category; null input does nothing.
		/// </summary>
		void AddSatellites(ICollection<Satellite> satellites, int categoryIndex = -1, int tabIndex = -1, int section = 0)
		{
			if (satellites == null) return;
			
			List<int> indices = null;
			if (categoryIndex >= 0)
				indices = new List<int>();

			foreach (var satellite in satellites)
			{
				int index = -1;
				if (!this.noradIdToIndex.TryGetValue(satellite.noradID, out index))
				{
					BaseSearchProvider.SearchEntry sObject = new StarWalkSearchEntry(satellite, false, true, true);
					index = this.AddSearchEntry(sObject, tabIndex, section);
					this.noradIdToIndex[satellite.noradID] = index;
				}

				if (categoryIndex >= 0)
					indices.Add(index);
			}
			
			if (categoryIndex >= 0)
				this.AddChildIndices(categoryIndex, indices);
		}

		void AddSatellitesFromCategory(string name, int categoryIndex)
		{
			// A category the collection cannot find is ignored.
			SatellitesCategory category = SatellitesCollection.FindCategory(name);
			if (category != null)
			{
				AddSatellites(category.satellites, categoryIndex);
			}
		}
		
		/// <summary>
		/// One-shot callback: it unsubscribes and hides the wait wheel first, so both happen even
		/// when it returns without adding anything.
		/// </summary>
		protected virtual void SatelliteCollection_RefreshNeeded(string name)
		{
			SatellitesCollection.RefreshNeeded -= SatelliteCollection_RefreshNeeded;
			this.SearchView.SetWaitWheelActive(false);

			List<int> indices;
			if (this.indexPathToChildrenIndices.TryGetValue(CurrentGroup, out indices) && indices.Count > 0) 
			{
				// this category was already opened
				return;
			}
			
			if (CurrentGroup < 0 || name != this.searchItems[CurrentGroup].name) 
			{
				// we've already closed the category
				return;
			} 
			
			AddSatellitesFromCategory(name, CurrentGroup);
		}
		
		/// <summary>
		/// Satellites from a load-more search are added outside any tab; if a search text is set,
		/// the results are rebuilt so new matches and a fresh trailing row appear.
		/// </summary>
		protected virtual void SatelliteCollection_FindMoreHandler(ICollection<Satellite> satellites)
		{
			AddSatellites(satellites);
			
			if (this.searchText != null)
			{
				this.UpdateSearchResultsInternal(this.searchText, false);
				this.SearchView.ResetContent();
			}
		}

		protected virtual void StoreEntry_StateChanged(StoreEntry obj)
		{
			// Runs on every state change of a watched pack; a pack still in the Stored state is
			// ignored.
			bool notBought = obj.State == StoreItemState.Stored;
			if(notBought)
				return;
			
			// After the purchase the handler unsubscribes, so later state changes of that pack do
			// nothing.
			obj.StateChanged -= StoreEntry_StateChanged;
			
			int tabIndex = -1;
			// Both solar packs map to the solar tab; SWStore.RED and any other ID leave tabIndex
			// at -1 and change nothing.
			switch(obj.inappID)
			{
				case "SWStore.Satellites":
					tabIndex = SATELLITES_TABINDEX;
					break;
				case "SWStore.DSO":
					tabIndex = DSO_TABINDEX;
					break;
				case "SWStore.Constellations":
					tabIndex = CONSTELLATIONS_TABINDEX;
					break;
				case "SWStore.ExtSS":
				case "SWStore.PlanetsUpgrade":
					tabIndex = SOLAR_TABINDEX;
					break;
			}
			if(tabIndex != -1)
			{
				// The unlock row is looked up by name in section 0; only when it was removed is
				// section 0 removed too, and the view reloads either way.
				var removed = this.RemoveTabItem(StoreUtils.UnlockString(obj.inappID), tabIndex, 0);
				if(removed)
					this.RemoveTabSection(tabIndex, 0);
				this.SearchView.ResetContent();
			}
		}
		
		protected virtual void Objects_SolarObjectsUpdate(object sender)
		{
			// The update is ignored until the solar tab has been built, since the group indices
			// come from it.
			if (this.solarObjectTypeToGroupIndex.Count == 0)
				return;
		
			var groups = new Dictionary<SkyObjectType, string>() 
			{
				{ SkyObjectType.Dwarf, "dwarfs" },
				{ SkyObjectType.Asteroid, "asteroids" },
				{ SkyObjectType.Comet, "comets" },
			};
		
			// Meteor showers are not refreshed. For the other groups, existing children are
			// matched by object id: a known id gets a fresh entry in place, so its cached name,
			// comment and icon are read again; an unknown id is added as a new child; unnamed
			// objects are skipped.
			foreach (var group in groups)
			{
				int gi = this.solarObjectTypeToGroupIndex[group.Key];
				List<int> groupIndices = this.indexPathToChildrenIndices[gi];

				var idToIndex = new Dictionary<int, int>();
				foreach (var childIndex in groupIndices)
					idToIndex[(this.searchItems[childIndex].optionalParam as SkyObject).id] = childIndex;
				
				var indices = new List<int>();
			
				var items = SkyCore.objects.map[group.Key];
				foreach (var item in items)
				{
					if (string.IsNullOrEmpty(item.name))
						continue;
					
					int index;
					if (idToIndex.TryGetValue(item.id, out index))
					{
						BaseSearchProvider.SearchEntry sObject = new StarWalkSearchEntry(item, false, true, true, gi);
						this.searchItems[index] = sObject;
					}
					else
					{
						// As in the first fill, a group's object is its child only, not a row of the tab.
						index = AddSkyObject(item, -1, gi);
						indices.Add(index);
					}
				}
			
				// Only the new indices are passed, so existing children keep their places.
				this.AddChildIndices(gi, indices);
			}
		
			// Results are rebuilt only for a non-empty search text; the view reloads in every
			// case.
			if (!string.IsNullOrEmpty(this.searchText))
				this.UpdateSearchResultsInternal(this.searchText, false);

			this.SearchView.ResetContent();
		}
		
		public override void SetCurrentGroup(int tabIndex, int section, int index)
		{
			// After the base records the group, opening a satellite category other than the main
			// one shows the wait wheel and asks the collection to load it; the one-shot handler
			// adds its satellites when the collection reports a refresh. An index with a negative
			// tab index hides the wheel instead.
			base.SetCurrentGroup(tabIndex, section, index);

			if(index != -1)
			{
				if(tabIndex >= 0)
				{
					if(tabIndex == SATELLITES_TABINDEX)
					{
						int entryIndex = this.tabItems[tabIndex][section][index];
						var entry = this.searchItems[entryIndex];
						
						if(entry.name != this.mainSatellitesCategoryName)
						{
							this.SearchView.SetWaitWheelActive(true);
							SatellitesCollection.RefreshNeeded += SatelliteCollection_RefreshNeeded;
							SatellitesCollection.LoadCategory(entry.name, true, true);
						}
					}
				}
				else
				{
					this.SearchView.SetWaitWheelActive(false);
				}
			}
		}

		public override bool SelectItem(int tabIndex, int section, int index)
		{
			// Runs only after the base accepts the selection. The no-more row does nothing, the
			// load-more row starts the next page of the satellite search, unlock rows open the
			// store for the ID after the prefix, and sky objects are checked against their pack
			// first.
			bool result = base.SelectItem(tabIndex, section, index);
			if (!result)
				return false;
			
			var sObject = this.GetSearchEntry(tabIndex, section, index);
			if (sObject.name == NO_MORE_SATELLITES)
				return true;

			if (sObject.name == LOAD_MORE_SATELLITES)
			{
				FlurryAgent.Instance.logEvent("Search - Load More", new Dictionary<string, string> {{"SearchText", this.searchText}});
				Dispatcher.Add(SatellitesCollection.FindMore(this.searchText, SatelliteCollection_FindMoreHandler));
				
				// The row's left icon is swapped in place: the old one is detached and destroyed,
				// the icon from GetCustomIcon (a wait wheel while IsSearching reports a search)
				// takes its place with z set to zero, and it gets the theme colors.
				ListItem liControl = this.SearchView.GetCurrentListItem(section, index) as ListItem;
				if(liControl != null)
				{
					if(liControl.Left != null)
					{
						liControl.Left.transform.parent = null;
						GameObject.Destroy(liControl.Left.gameObject);
					}
					
					liControl.Left = GetCustomIcon(tabIndex, section, index);
					Vector3 pos = liControl.Left.transform.localPosition;
					pos.z = 0;
					liControl.Left.transform.localPosition = pos;
					
					Utils.ColorizeRecursively(liControl.Left.transform, Styles.Instance.ColorByKey); 
				}
				
				return true;
			}
			
			if (sObject.name.StartsWith("UNLOCK_"))
			{
				FlurryAgent.Instance.logEvent("Search - Unlock Item", new Dictionary<string, string> {{"Item", sObject.name}});

				this.StoreItemClicked(sObject.name.Substring("UNLOCK_".Length));
				return true;
			}
			
			var skyObject = sObject.optionalParam as SkyObject;
			if (skyObject != null)
			{
				FlurryAgent.Instance.logEvent("Search - Select Object", new Dictionary<string, string> {{"ObjectType", skyObject.type.ToString()}, {"ObjectName", skyObject.name}});

				// A locked pack opens the store instead of selecting; Pluto counts as an extended
				// solar object by name whatever its type.
				if(skyObject.type == SkyObjectType.Satellite)
				{
					if(!StoreProvider.Instance.ItemInstalled("SWStore.Satellites"))
					{
						this.StoreItemClicked("SWStore.Satellites");
						return true;
					}
				}
				else if(skyObject.type == SkyObjectType.DeepSpace)
				{
					if(!StoreProvider.Instance.ItemInstalled("SWStore.DSO"))
					{
						this.StoreItemClicked("SWStore.DSO");
						return true;
					}
				}
				else if(
					skyObject.type == SkyObjectType.MeteorShower ||
					skyObject.type == SkyObjectType.Asteroid ||
				    skyObject.type == SkyObjectType.Dwarf ||
				    skyObject.name == "Pluto" ||
				    skyObject.type == SkyObjectType.Comet)
				{
					if(!StoreProvider.Instance.ItemInstalled("SWStore.ExtSS"))
					{
						this.StoreItemClicked("SWStore.ExtSS");
						return true;
					}
				}
				
				// A picked satellite is handed to SatellitesScript when one is set, then
				// SkyCore.SetTimeIsNow is called.
				if ((skyObject.type == SkyObjectType.Satellite) && (SatellitesScript != null))
				{
					SatellitesScript.AddSatellite(skyObject as Satellite);
					SkyCore.SetTimeIsNow();
				}

				SelectionScript.Unselect();
				SelectionScript.SetSelectedObject(skyObject);

				// The camera moves to the object only while the spotter switcher is off.
				if (!SpotterSwitcher.On)
					SkyViewerScript.SetObserverCamera(skyObject, 0f, () => { });
				
				// A pick inside a group closes the group too, so the next search starts from the lists.
				if (CurrentGroup >= 0)
					this.SearchView.CloseChild();
				this.SearchView.Close();
			}
			
			return true;
		}

		private void StoreItemClicked(string unlockID)
		{
			this.InterfaceScript.OpenStore(unlockID);
		}

		protected override void UpdateSearchResultsInternal(string str, bool filterCurrentResults = false)
		{
			base.UpdateSearchResultsInternal(str, filterCurrentResults);

			// Every result list ends with one trailing row: no-more when the satellite search has
			// ended, load-more otherwise.
			this.searchResults.Add(SatellitesCollection.IsSearchEnded() ? this.noMoreItemIndex : this.loadMoreItemIndex);
		}

		public override void UpdateSearchResults(string str)
		{
			// Texts of two or more characters are logged; any satellite search in progress is
			// cancelled before the base recomputes results.
			if(!string.IsNullOrEmpty(str) && str.Length > 1)
				FlurryAgent.Instance.logEvent("Search - Change Search Text", new Dictionary<string, string> {{"SearchText", str}});
			
			SatellitesCollection.CancelSearch();
			
			base.UpdateSearchResults(str);
		}
		
		public override string PanelShadowPrefabPath
		{
			get { return "Prefabs/Interface/PanelShadow"; }
		}

		public override string SectionHeaderPrefabPath
		{
			get { return "Prefabs/Interface/Header"; }
		}

		bool IsUnderHorizon(SkyObject obj)
		{
			// A negative altitude for the current observer counts as under the horizon.
			return SkyUtils.Altitude(obj.position, SkyCore.navigator) < 0.0;
		}

		public override void ModifyColorTags(int tabIndex, int section, int index, ref string titleTag, ref string commentTag, ref string iconTag)
		{
			var sObject = this.GetSearchEntry(tabIndex, section, index);
			
			// Every row starts with the normal tags; the icon tag changes only for themed unlock
			// rows.
			titleTag = "cellTextColor";
			commentTag = "cellBottomTextColor";

			var skyObject = sObject.optionalParam as SkyObject;
			if(skyObject != null && !(skyObject is SearchObjectGroup))
			{
				// Sky objects below the horizon get dark tags except satellites; group rows keep
				// the normal colors.
				bool isDark = IsUnderHorizon(skyObject) && !(skyObject.type == SkyObjectType.Satellite);
				if (isDark)
				{
					titleTag = "cellDarkTextColor";
					commentTag = "cellDarkBottomTextColor";
				}
			}			
			else if (TuneStore.HasSpecialSuffix && sObject.name.StartsWith("UNLOCK_") && sObject.name.EndsWith("." + TuneStore.SpecialSuffix))
			{
				titleTag = "cellTextColor_" + TuneStore.SpecialSuffix;
				commentTag = "cellBottomTextColor_" + TuneStore.SpecialSuffix;
				iconTag = "cellImageColor_" + TuneStore.SpecialSuffix;
			}
		}
		
		public override CheckBox[] GetTabCheckboxes()
		{
			CheckBox[] checkboxes = new CheckBox[this.GetTabCount()];
			
			string prefabPath = "Prefabs/Interface/CheckBox";
			// One prefab is loaded and each tab gets a 40 by 32 button in a row at y 192, x from 0
			// to 160 in steps of 40, stored at its tab's index.
			CheckBox checkbox = (UnityEngine.Resources.Load(prefabPath) as GameObject).GetComponent<CheckBox>();
			
			checkboxes[CONSTELLATIONS_TABINDEX] = this.CreateTabCheckbox(checkbox, "ConstellationButton", new Rect(0, 192, 40, 32), CONSTELLATIONS_TABINDEX);
			checkboxes[SOLAR_TABINDEX] = this.CreateTabCheckbox(checkbox, "SolarButton", new Rect(40, 192, 40, 32), SOLAR_TABINDEX);
			checkboxes[DSO_TABINDEX] = this.CreateTabCheckbox(checkbox, "DSOButton", new Rect(80, 192, 40, 32), DSO_TABINDEX);
			checkboxes[STARS_TABINDEX] = this.CreateTabCheckbox(checkbox, "StarButton", new Rect(120, 192, 40, 32), STARS_TABINDEX);
			checkboxes[SATELLITES_TABINDEX] = this.CreateTabCheckbox(checkbox, "SatelliteButton", new Rect(160, 192, 40, 32), SATELLITES_TABINDEX);
			
			return checkboxes;
		}

		public override string GetItemCacheId(int tabIndex, int section, int index)
		{
			// Every row shares one cache id and one item prefab.
			return "UniversalElement";
		}

		public override string GetItemPrefabPath(int tabIndex, int section, int index)
		{			
			return "Prefabs/Interface/ListItem";
		}

		public override string GetItemIconPrefabPath(int tabIndex, int section, int index)
		{
			return "Prefabs/Interface/Search/Icon";
		}

		public override Evrerel.Interface.Control GetCustomIcon(int tabIndex, int section, int index)
		{
			// While a satellite search runs, the load-more row gets a new wait wheel; unlock rows
			// get a store icon; other rows return null and keep the default icon.
			if (SatellitesCollection.IsSearching())
			{
				var sItemIndex = this.GetSearchEntryIndex(tabIndex, section, index);
				if (sItemIndex == loadMoreItemIndex)
				{
					GameObject control = GameObject.Instantiate(Resources.Load("Prefabs/Interface/WaitWheel")) as GameObject;
					return control.GetComponent<Control>();
				}
			}

			var sObject = this.GetSearchEntry(tabIndex, section, index);
			if(sObject.name.StartsWith("UNLOCK_"))
			{
				GameObject control = GameObject.Instantiate(Resources.Load("Prefabs/Interface/Search/StoreIcon")) as GameObject;
				return control.GetComponent<Control>();
			}
			
			return null;
		}

		public override string GetItemGroupControlPrefabPath(int tabIndex, int section, int index)
		{
			return "Prefabs/Interface/ListItemDetails";
		}

		public override ListItemDetails.ItemDetailsType GetItemDetailType(int tabIndex, int section, int index)
		{
			var item = this.GetSearchEntry(tabIndex, section, index);
			
			// Rows with children are groups only inside a tab; constellation groups can also be
			// selected. Rows outside any tab never show group details.
			if (item.hasChildren && tabIndex != -1)
			{
				if (tabIndex == CONSTELLATIONS_TABINDEX) 
				{
					return ListItemDetails.ItemDetailsType.SelectableGroup;
				}
				else 
				{
					return ListItemDetails.ItemDetailsType.Group;
				}
			}
			
			return Evrerel.Interface.ListItemDetails.ItemDetailsType.None;
		}
		
		public override void SelectTab(int tabIndex)
		{
			// An unknown index is logged with an empty name before the base switches tabs.
			string name = string.Empty;
			switch(tabIndex)
			{
				case CONSTELLATIONS_TABINDEX:
					name = "Constellations";
					break;
				case SOLAR_TABINDEX:
					name = "Solar Objects";
					break;
				case DSO_TABINDEX:
					name = "Deep Space Objects";
					break;
				case STARS_TABINDEX:
					name = "Stars";
					break;
				case SATELLITES_TABINDEX:
					name = "Satellites";
					break;
			}
			
			FlurryAgent.Instance.logEvent("Search - Select Tab", new Dictionary<string, string> { {"Value", name} });
			
			base.SelectTab(tabIndex);
		}

		public override float GetSectionHeaderSpace(int tabIndex, int section)
		{
			// Satellite and deep-space sections get a 28-point header, except section 0 while the
			// pack is not bought, which holds the unlock row. With DSO unbought, section 0 gets 0
			// and tomography in section 1 gets 28.
			if((tabIndex == SATELLITES_TABINDEX && (section != 0 || StoreProvider.Instance.ItemBought("SWStore.Satellites"))) ||
			   (tabIndex == DSO_TABINDEX && (section != 0 || StoreProvider.Instance.ItemBought("SWStore.DSO"))))
			{
				return 28f;
			}
			return 0;
		}
		
		public override bool GetPlayClickOnItemAudio (int tabIndex, int section, int index)
		{
			// Only the load-more row plays the click sound.
			var sItemIndex = this.GetSearchEntryIndex(tabIndex, section, index);
			if (sItemIndex == loadMoreItemIndex)
			{
				return true;
			}
			return false;
		}
	}
}
