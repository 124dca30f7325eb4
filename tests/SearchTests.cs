using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evrerel.Interface;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

/// <summary>
/// The app started as the example starts it, into the Sky level; the jobs are then driven behind the licence check
/// (which quits the app after the first frames; the frames go on being stepped).
/// </summary>
static class SkyApp
{
	/// <summary>
	/// prefs: what an earlier run left in the player's prefs.
	/// </summary>
	public static InterfaceScript Start(System.Action prefs = null)
	{
		Folder = TestPlayer.Start();
		// As in a new process: the store,
		// info and gallery providers are made anew.
		typeof(StoreProvider).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(InfoProvider).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(GalleryProvider).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(GalleryProvider).GetField("_galleryDir", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		// Nor are the last scene's info objects and bodies told of the info mode and surface changes.
		InfoProvider.OnInfoModeChanged = null;
		typeof(BaseBody).GetField("OnSurfaceChanged", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Billing.Reset();
		// A returning user: the tutorial was seen on the first run.
		PlayerPrefs.SetInt("shouldShowTutorial", 0);
		if (prefs != null)
			prefs();
		Program.StartFirstScene();
		Steps(3);
		return Current;
	}

	/// <summary>
	/// The player's data folder of this run.
	/// </summary>
	public static string Folder;

	public static InterfaceScript Current
	{
		get { return GameObject.Find("Interface").GetComponent<InterfaceScript>(); }
	}

	public static void Steps(int frames)
	{
		for (int i = 0; i < frames; i++)
			Player.Step();
	}

	public static void Click(string path)
	{
		Button b = GameObject.Find(path).GetComponent<Button>();
		b.OnButtonClick(b);
	}

	public static void Tap(Transform parent, string path)
	{
		Ui.Tap(Ui.ScreenPoint(parent.Find(path).GetComponent<Control>()));
	}

	public static void NoExceptions()
	{
		Assert.True(Player.Exceptions.Count == 0, string.Join("\n", Player.Exceptions));
	}

	public static SkyObject ByTitle(string title)
	{
		return SkyCore.objects.map.Values.SelectMany(l => l).First(o => o.Title == title);
	}

	public static PanelManager Panels
	{
		get { return GameObject.Find("PanelManager").GetComponent<PanelManager>(); }
	}
}

public class SearchTests
{
	static SearchView Open(System.Action prefs = null)
	{
		SkyApp.Start(prefs);
		SkyApp.Click("Interface/SearchButton");
		SkyApp.Steps(20);
		return GameObject.Find("Interface/SearchView").GetComponent<SearchView>();
	}

	static SearchList List(SearchView view, string name)
	{
		return view.transform.Find(name).GetComponent<SearchList>();
	}

	/// <summary>
	/// The rows the list shows now: title, and the kind of group control on the right.
	/// </summary>
	static Dictionary<string, ListItem> Rows(SearchList list)
	{
		var rows = new Dictionary<string, ListItem>();
		for (int s = 0; s < list.SectionCount(); s++)
			for (int i = 0; i < list.ItemCount(s); i++)
			{
				ListItem item = list.GetItem(s, i) as ListItem;
				if (item != null)
					rows[item.Text] = item;
			}
		return rows;
	}

	static ListItemDetails.ItemDetailsType Details(ListItem item)
	{
		return ((ListItemDetails)item.Right).CurrentType;
	}

	static void Type(SearchView view, string text)
	{
		SkyApp.Tap(view.transform, "EditBar/SearchBar/EditField");
		Input.TypeText(text);
		SkyApp.Steps(2);
	}

	[Fact]
	public void TabsListTheirObjectsAndAGroupOpensAndBackReturns()
	{
		SearchView view = Open();
		SearchList common = List(view, "CommonList"), child = List(view, "ChildList");

		// Constellations first, each a group that can also be chosen; the pack's unlock row above them.
		var rows = Rows(common);
		Assert.Equal(ListItemDetails.ItemDetailsType.SelectableGroup, Details(rows["Orion"]));
		Assert.Contains("Unlock Constellations", rows.Keys);

		// Orion's group holds its stars and its deep-sky object.
		Ui.Tap(Ui.ScreenPoint(rows["Orion"].Right.transform.Find("Button").GetComponent<Control>()));
		SkyApp.Steps(20);
		Assert.False(common.gameObject.activeSelf);
		Assert.Equal("Orion", view.transform.Find("NavigationBar/Title").GetComponent<SpriteText>().Text);
		Assert.Subset(new HashSet<string>(Rows(child).Keys), new HashSet<string> { "Betelgeuse", "Rigel", "Orion Nebula" });

		SkyApp.Tap(view.transform, "NavigationBar/BackButton");
		SkyApp.Steps(20);
		Assert.True(common.gameObject.activeSelf);
		Assert.False(child.gameObject.activeSelf);

		// Solar system: the bodies, then the groups of small bodies, which open on a tap of their row.
		SkyApp.Tap(view.transform, "SearchTab/SolarButton");
		Assert.Contains("Sun", Rows(common).Keys);
		common.ScrollToItem(0, common.ItemCount(0) - 4, false);
		SkyApp.Steps(1);
		rows = Rows(common);
		foreach (string group in new[] { "Meteor Showers", "Dwarf Planets", "Asteroids", "Comets" })
			Assert.Equal(ListItemDetails.ItemDetailsType.Group, Details(rows[group]));
		Ui.Tap(Ui.ScreenPoint(rows["Dwarf Planets"]));
		SkyApp.Steps(20);
		Assert.Equal(new[] { "Ceres", "Eris", "Pluto" }, Rows(child).Keys.OrderBy(k => k));

		SkyApp.Tap(view.transform, "NavigationBar/BackButton");
		SkyApp.Steps(20);
		SkyApp.Tap(view.transform, "SearchTab/DSOButton");
		Assert.Contains("Andromeda Galaxy", Rows(common).Keys);
		SkyApp.Tap(view.transform, "SearchTab/StarButton");
		Assert.Contains("Achernar", Rows(common).Keys);
		SkyApp.Tap(view.transform, "SearchTab/SatelliteButton");
		rows = Rows(common);
		Assert.Contains("International Space Station", rows.Keys);
		Assert.Equal(ListItemDetails.ItemDetailsType.Group, Details(rows["Science"]));
		// A category of satellites other than the main one is loaded when its group opens.
		Ui.Tap(Ui.ScreenPoint(rows["Science"]));
		SkyApp.Steps(20);
		Assert.Equal(new[] { "Hubble Space Telescope" }, Rows(child).Keys);
		SkyApp.NoExceptions();
	}

	[Fact]
	public void ANewSmallBodyOfTheDatabaseJoinsItsGroupOnly()
	{
		SearchView view = Open();
		SearchList common = List(view, "CommonList");
		SkyApp.Tap(view.transform, "SearchTab/SolarButton");
		// The small bodies' pack bought: its unlock row goes.
		StoreEntry pack = (StoreEntry)StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.ExtSS");
		pack.State = StoreItemState.StoreItemBought;
		SkyApp.Steps(2);
		int rows = common.ItemCount(0);

		// Installed, it reads the small bodies again from a database that brings a new comet: it joins the comets only.
		ObjectsDB.CloseDB();
		using (var db = new SQLite.SQLiteConnection(System.IO.Path.Combine(Application.persistentDataPath, "objects.db")))
			db.Execute("INSERT INTO EllipticalObject (id, name, type, radius, q, e, i, node, peri, perihelionJD) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
				303, "Tempel 1", 9, 3.0 / 6400, 1.542, 0.5096, 10.474, 68.75, 179.2, 2455665.0);
		pack.State = StoreItemState.Installed;
		SkyApp.Steps(2);
		Assert.Equal(rows, common.ItemCount(0));
		common.ScrollToItem(0, common.ItemCount(0) - 1, false);
		SkyApp.Steps(1);
		Assert.DoesNotContain("Tempel 1", Rows(common).Keys);
		Ui.Tap(Ui.ScreenPoint(Rows(common)["Comets"]));
		SkyApp.Steps(20);
		Assert.Contains("Tempel 1", Rows(List(view, "ChildList")).Keys);
		SkyApp.NoExceptions();
	}

	[Fact]
	public void RowsOfObjectsBelowTheHorizonAreDimmed()
	{
		SearchView view = Open();
		SearchList common = List(view, "CommonList");
		SkyApp.Tap(view.transform, "SearchTab/SolarButton");

		int checkedRows = 0;
		foreach (ListItem row in Rows(common).Values)
		{
			SkyObject obj = SkyCore.objects.SkyObjectByTag(row.Text);
			if (obj == null)
				continue;
			bool below = SkyUtils.Altitude(obj.position, SkyCore.navigator) < 0;
			Assert.Equal(below ? "cellDarkTextColor" : "cellTextColor", row.TextColorTag);
			Assert.Equal(below ? "cellDarkBottomTextColor" : "cellBottomTextColor", row.CommentColorTag);
			// Dimmed rows are drawn darker than the white of the others.
			Assert.Equal(below, row.GetComponentsInChildren<SpriteText>().First(t => t.Text == row.Text).color != Color.white);
			checkedRows++;
		}
		Assert.True(checkedRows >= 4);
	}

	[Fact]
	public void TypingListsTheMatchesLoadMoreFindsSatellitesAndEmptyTextShowsTheTabs()
	{
		SearchView view = Open();
		SearchList common = List(view, "CommonList");

		Type(view, "or");
		Assert.Equal(-1, common.tabIndex);
		Assert.False(view.transform.Find("SearchTab").gameObject.activeSelf);
		Assert.Equal(new[] { "Load more", "Orion", "Orion Nebula" }, Rows(common).Keys.OrderBy(k => k));

		// The edit bar's Back clears the text: the tab comes back.
		SkyApp.Tap(view.transform, "EditBar/BackButton");
		Assert.Equal("", view.transform.Find("EditBar/SearchBar/EditField").GetComponent<EditText>().GetText());
		Assert.True(view.transform.Find("SearchTab").gameObject.activeSelf);
		Assert.Equal(0, common.tabIndex);
		Assert.Contains("Orion", Rows(common).Keys);

		// A satellite not in the lists yet is found in the database by "Load more"; then there is no more.
		Type(view, "van");
		Assert.Equal(new[] { "Load more" }, Rows(common).Keys);
		Ui.Tap(Ui.ScreenPoint(common.GetItem(0, 0)));
		SkyApp.Steps(3);
		Assert.Equal(new[] { "No more satellites", "VANGUARD 1" }, Rows(common).Keys.OrderBy(k => k));
		// One found by its catalogue name.
		SkyApp.Tap(view.transform, "EditBar/BackButton");
		Type(view, "hst");
		Ui.Tap(Ui.ScreenPoint(common.GetItem(0, 0)));
		SkyApp.Steps(3);
		Assert.Equal(new[] { "Hubble Space Telescope", "No more satellites" }, Rows(common).Keys.OrderBy(k => k));
		SkyApp.NoExceptions();
	}

	[Fact]
	public void PickingAResultSelectsTheObjectFliesToItAndClosesSearch()
	{
		SearchView view = Open();
		SearchList common = List(view, "CommonList");
		Type(view, "Betel");

		Ui.Tap(Ui.ScreenPoint(Rows(common)["Betelgeuse"]));

		SkyObject betelgeuse = SkyApp.ByTitle("Betelgeuse");
		Assert.Same(betelgeuse, SkyCore.selection.GetSelectedObject);
		Assert.Same(betelgeuse, SkyCore.skyViewer.GetTrackedObject);
		Assert.True(SkyCore.skyViewer.IsAnimating);
		SkyApp.Steps(20);
		Assert.False(SkyApp.Panels.IsOpen(PanelType.Search));
	}

	[Fact]
	public void AfterAPickInsideAGroupTheNextSearchListsItsResults()
	{
		SearchView view = Open();
		SearchList common = List(view, "CommonList"), child = List(view, "ChildList");
		Ui.Tap(Ui.ScreenPoint(Rows(common)["Lyra"].Right.transform.Find("Button").GetComponent<Control>()));
		SkyApp.Steps(20);
		Ui.Tap(Ui.ScreenPoint(Rows(child)["Vega"]));
		SkyApp.Steps(20);
		Assert.Equal("Vega", SkyCore.selection.GetSelectedObject.Title);

		// The search opens again on the lists, not on Lyra's children.
		Hud.Tap(Hud.Find<Button>("Interface/SearchButton"));
		SkyApp.Steps(20);
		Assert.True(common.gameObject.activeSelf);
		Assert.False(child.gameObject.activeSelf);
		Assert.Contains("Orion", Rows(common).Keys);
		Type(view, "Betel");
		Assert.Equal(new[] { "Betelgeuse", "Load more" }, Rows(common).Keys.OrderBy(k => k));

		// A pick of a typed result that is a group leaves no group open: the next text lists its own matches.
		SkyApp.Tap(view.transform, "EditBar/BackButton");
		Type(view, "orion");
		Ui.Tap(Ui.ScreenPoint(Rows(common)["Orion"]));
		SkyApp.Steps(20);
		Assert.Equal("Orion", SkyCore.selection.GetSelectedObject.Title);
		Hud.Tap(Hud.Find<Button>("Interface/SearchButton"));
		SkyApp.Steps(20);
		SkyApp.Tap(view.transform, "EditBar/BackButton");
		Type(view, "veg");
		Assert.Equal(new[] { "Load more", "Vega" }, Rows(common).Keys.OrderBy(k => k));
		SkyApp.NoExceptions();
	}

	[Theory]
	[InlineData(1280, 720)]
	[InlineData(720, 1280)]
	public void TextTypedWhileAGroupSlidesBackListsItsResultsUnclipped(int width, int height)
	{
		SearchView view = Open(() => { Screen.width = width; Screen.height = height; });
		SearchList common = List(view, "CommonList");
		Ui.Tap(Ui.ScreenPoint(Rows(common)["Orion"].Right.transform.Find("Button").GetComponent<Control>()));
		SkyApp.Steps(20);
		SkyApp.Tap(view.transform, "NavigationBar/BackButton");
		// The field is tapped where it has already slid on screen, and the text typed before the slide ends.
		Control field = view.transform.Find("EditBar/SearchBar/EditField").GetComponent<Control>();
		Ui.Tap(Ui.ScreenPoint(field) + new Vector2(field.size_in_pixels.x / 2 - 10, 0));
		Input.TypeText("or");
		SkyApp.Steps(20);
		Assert.Equal(new[] { "Load more", "Orion", "Orion Nebula" }, Rows(common).Keys.OrderBy(k => k));

		// The results fill the list's full height, with no tab bar: all of it is shown.
		Rect shown = view.transform.Find("ListClippingPanel").GetComponent<ClippingPanel>().clippingCamera.pixelRect;
		Assert.InRange(shown.yMin, 0, Ui.ScreenPoint(common).y - common.size_in_pixels.y / 2 + 0.5f);
	}

	[Fact]
	public void ListsMadeAfterTheLastOnesWentAreBuilt()
	{
		SearchView view = Open();
		// Fewer results than the tab's rows: the rows let go wait in the cache.
		Type(view, "or");
		Input.PressKey(KeyCode.Escape);
		SkyApp.Steps(20);
		// The lists go with their view, as with a scene; the next search's lists are made anew.
		Object.Destroy(view.gameObject);
		SkyApp.Steps(1);
		Hud.Tap(Hud.Find<Button>("Interface/SearchButton"));
		SkyApp.Steps(20);
		view = GameObject.Find("Interface/SearchView").GetComponent<SearchView>();
		Assert.Contains("Orion", Rows(List(view, "CommonList")).Keys);
		SkyApp.NoExceptions();
	}

	[Fact]
	public void WithTheSpotterOnAPickedObjectIsSelectedWithoutAFlight()
	{
		SearchView view = Open();
		SkyCore.spotterSwitcher.On = true;
		Type(view, "Rig");

		Ui.Tap(Ui.ScreenPoint(Rows(List(view, "CommonList"))["Rigel"]));

		Assert.Equal("Rigel", SkyCore.selection.GetSelectedObject.Title);
		Assert.False(SkyCore.skyViewer.IsAnimating);
	}

	[Fact]
	public void APickedSatelliteIsShownAtTheTimeNow()
	{
		// The satellites pack, installed on an earlier run.
		SearchView view = Open(() => {
			PlayerPrefs.SetInt("SWStore.Satellites", (int)StoreItemState.Installed);
			PlayerPrefs.SetInt("SWStore.Satellites_extracted", 1);
		});
		States.isNow = false;
		Type(view, "Intern");

		Ui.Tap(Ui.ScreenPoint(Rows(List(view, "CommonList"))["International Space Station"]));

		Satellite iss = (Satellite)SkyCore.selection.GetSelectedObject;
		Assert.Equal(25544, iss.noradID);
		Assert.True(States.isNow);
	}

	[Theory]
	[InlineData(null, "Unlock Constellations", "SWStore.Constellations")]
	[InlineData("Orion N", "Orion Nebula", "SWStore.DSO")]
	[InlineData("Cer", "Ceres", "SWStore.ExtSS")]
	[InlineData("Intern", "International Space Station", "SWStore.Satellites")]
	public void LockedRowsOpenTheStoreOnTheirPack(string typed, string row, string pack)
	{
		SearchView view = Open();
		if (typed != null)
			Type(view, typed);

		Ui.Tap(Ui.ScreenPoint(Rows(List(view, "CommonList"))[row]));
		SkyApp.Steps(60);

		Assert.Null(SkyCore.selection.GetSelectedObject);
		Assert.False(SkyApp.Panels.IsOpen(PanelType.Search));
		Assert.True(SkyApp.Panels.IsOpen(PanelType.Store));
		StoreView store = (StoreView)SkyApp.Panels.GetPanel(PanelType.Store);
		Assert.True(store.IsItemOpen);
		StoreEntry shown = (StoreEntry)typeof(StoreDescriptionViewBase).GetField("_se", BindingFlags.NonPublic | BindingFlags.Instance)
			.GetValue(store.GetComponentInChildren<StoreDescriptionView>());
		Assert.Equal(pack, shown.inappID);
	}
}
