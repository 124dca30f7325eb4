/*
 * List control whose sections, headers and items all come from an ISearchProvider, queried with
 * the list's tabIndex so one provider can serve tabs, search results and group contents. Item
 * GameObjects are recycled through a static pool shared by every SearchList. WillItemDestroy puts
 * items into the pool, and CreateItem takes them out and sets their text, icon, detail type,
 * colors and click handlers again. Clicks go to the provider or, for groups, to the SearchView
 * found in Awake, and are ignored while that view is closing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// Supplies a SearchList's content and handles its selections; most calls take the list's tab
	/// index, a section and an item index.
	/// </summary>
	public interface ISearchProvider
	{
		int GetSectionsCount(int tab);
		int GetItemsCount(int tab, int section);
		string SectionHeaderPrefabPath { get; }
		SearchSection GetSearchSection(int tab, int section);
		float GetSectionHeaderSpace(int tab, int section);
		string GetItemPrefabPath(int tab, int section, int item);
		string GetItemGroupControlPrefabPath(int tab, int section, int item);
		string GetItemIconPrefabPath(int tab, int section, int item);
		ListItemDetails.ItemDetailsType GetItemDetailType(int tab, int section, int item);        
        SearchItem GetSearchItem(int tab, int section, int item);        
        bool SelectItem(int tab, int section, int item);
		float GetItemSpace(int tab, int section, int item);
		bool GetPlayClickOnItemAudio(int tab, int section, int item);
		bool GetPlayClickOnGroupAudio(int tab, int section, int item);
		bool ShouldOpenGroup(int tab, int section, int item);
		Control GetCustomIcon(int tab, int section, int item);
		void ModifyColorTags(int tab, int section, int item, ref string textTag, ref string commentTag, ref string iconTag);
		CheckBox[] GetTabCheckboxes();
		void SelectTab(int index);
		void UpdateSearchResults(string pattern);
		string PanelShadowPrefabPath { get; }
		void SetCurrentGroup(int tab, int section, int item);
		string GroupTitle { get; }
	}

	public class SearchList : ListControl
	{
		private SearchView searchView;

		public ISearchProvider searchProvider;

		public int tabIndex; // -2 is NO TAB (INITIAL STATE), -1 - EXTERNAL LIST, 0 ... - ONE of TABS

		public SearchList() : base() {}

		private static List<GameObject> cacheItems = new List<GameObject>();

		public override void Awake()
		{
			// Set before base.Awake so the initial state is in place for whatever the base class
			// does there.
			tabIndex = -2;
			base.Awake();
			// OnItemClick and OnItemDetailButtonClick rely on the scene object named "SearchView".
			searchView = GameObject.Find("SearchView").GetComponent<SearchView>();
		}

		public override int SectionCount()
		{
			return searchProvider.GetSectionsCount(tabIndex);
		}

		public override int ItemCount(int section)
		{
            return searchProvider.GetItemsCount(tabIndex, section);
		}

		public override bool WillItemDestroy(Control ctrl, int section, int index)
		{
			// Because the pool is static, an item pooled here may be reused by another SearchList.
			cacheItems.Add(ctrl.gameObject);
			return false;
		}

		public override Control CreateHeader(int section) {
			SearchSection searchSection = searchProvider.GetSearchSection(tabIndex, section);
			// A null section from the provider means that section has no header.
			if (searchSection == null)
			{
				return null;
			}
			string path = searchProvider.SectionHeaderPrefabPath;
			GameObject go = (GameObject) GameObject.Instantiate(Resources.Load(path));
			SpriteText text = go.transform.Find("title").gameObject.GetComponent<SpriteText>();
			text.Text = searchSection.Title;
			// Only z changes: 2 less than the list's world z.
			go.transform.localPosition = new Vector3(go.transform.localPosition.x,
			                                         go.transform.localPosition.y,
			                                         this.transform.position.z - 2f);

			Utils.ColorizeRecursively(go.transform, Styles.Instance.ColorByKey);

			return go.GetComponent<Control>();
		}

		public override float GetHeaderSpace(int section) {
			return searchProvider.GetSectionHeaderSpace(tabIndex, section);
		}

		public override Control CreateItem(int section, int index) {
			SearchItem searchItem = searchProvider.GetSearchItem(tabIndex, section, index);
			GameObject go;
			ListItem listItem;
			// A reused item keeps the prefab and group control it was built with, even if the
			// provider would now return a different item prefab path for this position. Items
			// destroyed with the list that cached them (as at a scene change) are dropped first.
			cacheItems.RemoveAll(item => item == null);
			if (cacheItems.Count > 0)
			{
				go = cacheItems[0];
				cacheItems.RemoveAt(0);
				listItem = go.GetComponent<ListItem>();
			}
			else
			{
				string path = searchProvider.GetItemPrefabPath(tabIndex, section, index);
				go = (GameObject) GameObject.Instantiate(Resources.Load(path));
				listItem = go.GetComponent<ListItem>();
				go.transform.position = this.transform.position;

				string groupPath = searchProvider.GetItemGroupControlPrefabPath(tabIndex, section, index);
				GameObject gameObj = GameObject.Instantiate(Resources.Load(groupPath)) as GameObject;
				ListItemDetails listItemGroup = gameObj.GetComponent<ListItemDetails>();
				// The detail control becomes the item's right element, anchored to the far side
				// and centred, with local z 0.
				listItemGroup.Anchor = new Control.anchor[] {Control.anchor.MAX_SIDE, Control.anchor.CENTER};
				listItem.Right = listItemGroup;
				Vector3 pos = listItemGroup.transform.localPosition;
				pos.z = 0f;
				listItemGroup.transform.localPosition = pos;
			}

			if (listItem.Right != null)
			{
				ListItemDetails listItemGroup = listItem.Right.GetComponent<ListItemDetails>();
				if (listItemGroup != null)
				{
					ListItemDetails.ItemDetailsType type = searchProvider.GetItemDetailType(tabIndex, section, index);
					// Set on new and reused items alike, so a recycled item shows the detail type
					// of its new position.
					listItemGroup.CurrentType = type;
					listItem.UpdateBorders();

					// Plain assignment replaces the handler from the item's previous use, so a
					// recycled item reports only its current section and index.
					listItemGroup.OnDetailClick = delegate (Button who) {
						OnItemDetailButtonClick(section, index);
					};
				}
			}

			go.GetComponent<Button>().OnButtonClick = delegate(Button who) {
				OnItemClick(section, index);
			};
			listItem.Text = searchItem.Title;
			listItem.Comment = searchItem.Comment;

			Control controlIcon = searchProvider.GetCustomIcon(tabIndex, section, index);
			Sprite spriteIcon = null;
			// A custom control from the provider wins. Otherwise the texture goes into the
			// existing left element only if its type is exactly Sprite, since a subclass is
			// replaced. A new icon comes from the icon prefab, and with no texture the left
			// element is removed.
			if (controlIcon == null) {
				Texture textureIcon = searchItem.Icon;
				Sprite spr = listItem.Left as Sprite;
				if (listItem.Left != null) {
					if (textureIcon == null || listItem.Left.GetType() != typeof(Sprite)) {
						// Detached first, because Destroy takes effect later in the frame and the
						// old icon would stay in the item's hierarchy meanwhile.
						listItem.Left.transform.parent = null;
						GameObject.Destroy(listItem.Left.gameObject);
						spr = null;
						if (textureIcon == null) {
							listItem.Left = spr;
						}
					}
				}
				if (textureIcon != null) {
					if (spr == null) {
						string spriteIconPrefabPath = searchProvider.GetItemIconPrefabPath(tabIndex, section, index);
						spr = ((GameObject) GameObject.Instantiate(Resources.Load(spriteIconPrefabPath))).GetComponent<Sprite>();
						listItem.Left = spr;
					}
					if (spr != null) {
						spr.SetTexture(textureIcon);
					}
				}
			} else {
				if (listItem.Left != null) {
					listItem.Left.transform.parent = null;
					GameObject.Destroy(listItem.Left.gameObject);
				}
				listItem.Left = controlIcon;
				spriteIcon = controlIcon.GetChild<Sprite>("Icon");
			}

			if (listItem.Left != null)
			{
				Vector3 pos = listItem.Left.transform.localPosition;
				pos.z = 0;
				listItem.Left.transform.localPosition = pos;
			}

			string textTag = listItem.TextColorTag;
			string commentTag = listItem.CommentColorTag;
			// Only a custom icon's "Icon" child has a tag the provider can change; otherwise
			// iconTag starts null and whatever the provider sets is unused.
			string iconTag = spriteIcon == null ? null : spriteIcon.colorTag;

			searchProvider.ModifyColorTags(tabIndex, section, index, ref textTag, ref commentTag, ref iconTag);
			listItem.TextColorTag = textTag;
			listItem.CommentColorTag = commentTag;
			if (spriteIcon != null)
				spriteIcon.colorTag = iconTag;

			// Colors are applied after the provider has adjusted the tags, so its changes show.
			Utils.ColorizeRecursively(go.transform, Styles.Instance.ColorByKey);

			listItem.MouseControl = searchItem.IsAccessible;
			// The last item of each section gets no separator.
			listItem.HasSeparator = !IsLastItemInSection(section, index);
			return listItem;
		}

		public override float GetItemSpace(int section, int index) {
			return searchProvider.GetItemSpace(tabIndex, section, index);
		}

		public override void OnItemClick(int section, int index)
		{
            if (this.searchView.IsClosing)
                return;

			if (searchProvider.GetPlayClickOnItemAudio(tabIndex, section, index))
				Audio.PlayClick();

			Debug.Log("On item click " + section + " " + index);
			// Groups open through the detail-button path, so its closing check and group click
			// sound apply too; one click may play both sounds.
			if (searchProvider.ShouldOpenGroup(tabIndex, section, index))
			{
				OnItemDetailButtonClick(section, index);
			}
			else
			{
				// The bool the provider returns is not used.
				searchProvider.SelectItem(tabIndex, section, index);
			}
		}

		public void OnItemDetailButtonClick(int section, int index)
		{            
            if (this.searchView.IsClosing)
                return;

			if (searchProvider.GetPlayClickOnGroupAudio(tabIndex, section, index))
				Audio.PlayClick();

			Debug.Log ("On detail button click " + section + " " + index);
			searchView.OpenGroup(section, index);
		}
	}
}
