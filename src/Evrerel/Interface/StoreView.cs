// The store panel: its tabs, the chosen tab's page and an opened item's description.
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// The store panel: a tab per store tab over the page of the chosen one (its banner and its items),
	/// and the description of an item opened from a cell or from elsewhere in the app.
	/// </summary>
	public class StoreView : Panel
	{
		[SerializeField]
		private TabControl tabs;
		[SerializeField]
		private StorePageWithBanner page;
		[SerializeField]
		private StoreDescriptionView description;
		[SerializeField]
		private Button backButton;

		public float TAB_WIDTH = 120;

		// An item opened from elsewhere in the app closes the store on Back; one opened from a cell
		// goes back to its tab.
		private bool openedFromOutside;
		private readonly List<CheckBox> tabButtons = new List<CheckBox>();

		public override void Awake()
		{
			base.Awake();
			backButton.OnButtonClick = delegate(Button _) { Back(); };

			// One tab button for each tab of the catalogue, side by side from the left.
			Object prefab = Resources.Load("Prefabs/Interface/Store/StoreTab");
			int count = StoreProvider.Instance.GetTabCount();
			for (int i = 0; i < count; i++)
			{
				CheckBox tab = ((GameObject)Instantiate(prefab)).GetComponent<CheckBox>();
				tab.name = "Tab " + i;
				tab.Anchor = new anchor[] { anchor.MIN_SIDE, anchor.BOTH_SIDE };
				tab.DesignSize.x = TAB_WIDTH;
				tab.BorderMin.x = i * TAB_WIDTH;
				tab.GetChild<SpriteText>("Title").Text = Localization.Localize(StoreProvider.Instance.GetTabTitle(i), "store");
				tabs.AddElement(tab);
				tabButtons.Add(tab);
			}
			tabs.OnElementSelected = delegate(TabControl who, CheckBox sender) {
				ShowTab(tabButtons.IndexOf(sender));
			};

			// Woken once and hidden, as a panel is, so that each item is loaded into it before it shows
			// and its preview plays as it appears.
			description.SetActive(true);
			description.SetActive(false);
		}

		public override void WillOpen()
		{
			base.WillOpen();
			// The prefs, bundled or downloaded since, decide what each tab shows.
			StoreProvider.Instance.LoadStorePrefs();
			// An item that the app opened before the store slides in (InterfaceScript.OpenStore) stays open.
			if (!openedFromOutside || !IsItemOpen)
				ShowTab(page.TabIndex);
			page.ExternalReloadData();
		}

		public override void DidOpen()
		{
			base.DidOpen();
			HardwareInputManager.BackPressed += Back;
		}

		public override void DidClose()
		{
			HardwareInputManager.BackPressed -= Back;
			base.DidClose();
			openedFromOutside = false;
		}

		public int TabIndex
		{
			get { return page.TabIndex; }
		}

		public void ShowTab(int tabIndex)
		{
			ShowList();
			tabs.SelectElement(tabButtons[tabIndex]);
			page.TabIndex = tabIndex;
		}

		public void ShowList()
		{
			description.SetActive(false);
			page.SetActive(true);
			tabs.SetActive(true);
		}

		/// <summary>
		/// Shows the description of the entry at this index of the catalogue.
		/// </summary>
		public void OpenItem(int entryIndex, bool fromOutside)
		{
			openedFromOutside = fromOutside;
			StoreEntry se = StoreProvider.Instance.GetStoreEntryByIndex(entryIndex);
			if (se.tabIndex != page.TabIndex)
				ShowTab(se.tabIndex);
			page.SetActive(false);
			tabs.SetActive(false);
			description.SetActive(false);
			description.LoadData(se);
			description.SetActive(true);
		}

		public void OpenItem(string inappID, bool fromOutside)
		{
			int entryIndex = StoreProvider.Instance.GetEntryIndexByInAppID(inappID);
			if (entryIndex == -1)
			{
				Debug.LogError("StoreView: no item " + inappID);
				return;
			}
			OpenItem(entryIndex, fromOutside);
		}

		public bool IsItemOpen
		{
			get { return description.gameObject.activeSelf; }
		}

		/// <summary>
		/// From an item back to its tab, or out of the store.
		/// </summary>
		public void Back()
		{
			Audio.PlayClick();
			if (IsItemOpen && !openedFromOutside)
				ShowList();
			else
				Close();
		}
	}
}
