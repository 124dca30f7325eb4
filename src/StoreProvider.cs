/*
 * Keeps the store catalogue as a shared instance that is created on first access to Instance. It
 * loads the entries from a JSON file in streaming assets, then applies a separate preferences JSON
 * that places entries in tabs and banners and sets their colours, bubbles, sales and unlock modes.
 * All entries sit in one flat list, and each entryIndex is that entry's position in the list.
 * Tabs, banners and parent-child links refer to entries by these indices. Billing callbacks for
 * prices, purchases and restores find entries by store ID, update their State, pass purchases down
 * to children and raise OnSomethingChanged. The prefs file is downloaded to a cache directory in
 * the background, and LoadStorePrefs re-parses it only after updateStorePrefs has been set.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using Evrerel;
using Evrerel.Network;
using UnityEngine;
using MiniJSON;
using Evrerel.Interface;

public class StoreProvider
{
    public delegate void OnSomethingChangedDelegate ();
    public event Action<string> OnItemOpen;
    public event Action<UnlockMode> OnUnlockFailed;
    
    /// <summary>
    /// Raised only after a restore has changed at least one entry, and only after the prefs have
    /// been parsed again.
    /// </summary>
    public static OnSomethingChangedDelegate OnHiddenItemRestored;
    /// <summary>
    /// Raised after every purchase result and every restore callback, whether or not an entry
    /// matched.
    /// </summary>
    public static OnSomethingChangedDelegate OnSomethingChanged = null;
    private static StoreProvider _instance;
    public static Action<string> ShareFromStoreAction;
    /// <summary>
    /// Incremented in the constructor and decremented in the finalizer. Interlocked keeps the count
    /// right because the finalizer can run on a different thread from the constructor.
    /// </summary>
    public static int instanceCounter;
    
    /// <summary>
    /// Set once the prefs contain AppOfTheDay. After that, each entry added by either AddStoreEntry
    /// overload is made free.
    /// </summary>
    bool makeAllItemsFree = false;
    Billing _billing;

    public Color? interfaceColorUnlock;
    public Color? interfaceColorShop;
    public bool shouldUpdateProduct = false;

    /// <summary>
    /// The position in this list is the entry's entryIndex, and tabItems, tabBanners and the
    /// children map all store these positions. Entries are replaced in place rather than removed,
    /// so existing indices stay valid until Clear.
    /// </summary>
    private List<StoreEntry> storeEntries = new List<StoreEntry>();
    /// <summary>
    /// Maps a parent's entryIndex to the storeEntries indices of its children, in the order they
    /// are declared. ParseJSONStore later turns these indices into object links with AddChild and
    /// Parent.
    /// </summary>
    private Dictionary<int, List<int> > indexPathToChildrenIndeces = new Dictionary<int, List<int>>();
    /// <summary>
    /// One list of entry indices per tab, with the tab index as the position. AddTab creates these
    /// lists, and LoadStorePrefs clears and refills them from the prefs file.
    /// </summary>
    private List<List<int> > tabItems = new List<List<int> >();
    private List<List<int> > tabBanners = new List<List<int> >();
    private List<string> tabTitles = new List<string>();
    /// <summary>
    /// Starts as true so that the first LoadStorePrefs call parses. It is set again after a fresh
    /// download or a restore that changed something.
    /// </summary>
    private bool updateStorePrefs = true;

    public StoreProvider()
    {
        System.Threading.Interlocked.Increment(ref instanceCounter);
    }

    /// <summary>
    /// On first access this subscribes to connectivity changes and then calls InitBilling before
    /// Init, because Init already calls into _billing.
    /// </summary>
    public static StoreProvider Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new StoreProvider ();
                InternetChecker.Instance.InternetAvailableAction += _instance.InternetConnectionExists;
                _instance.InitBilling ();
                _instance.Init ();
            }

            return _instance;
        }
    }

    public bool RemoveEnabled
    {
        get;
        private set;
    }

    public bool AutoResume
    {
        get;
        private set;
    }
    
    public bool PackProgressEnabled
    {
        get;
        private set;
    }
    
    /// <summary>
    /// Checks every entry, and an entry whose storeIDs contain id gets the price in that same slot.
    /// Only the first matching slot of each entry is updated, but several entries can share an id
    /// and each of them is updated.
    /// </summary>
    private void OnDetailsUpdated(string id, string price)
    {
        foreach (StoreEntry se in storeEntries)
        {
            // Check if we have an ID with this name
            for (int i = 0; i < se.storeIDs.Count; i++)
            {
                if (se.storeIDs[i] == id)
                {
                    se.SetPrice (i, price);
                    break;
                }
            } 
        }
    }
	/// <summary>
	/// Success and Owned log analytics events and handle only the first entry that has this store
	/// ID: the entry and all its descendants are marked bought, and its parent is told its state
	/// changed. Any other result sends the first matching entry back to Stored. Only Error raises
	/// OnUnlockFailed with Buy.
	/// </summary>
	void OnPurchaseItem(string id, Billing.PurchaseResult resultCode)
	{
		Debug.Log ("StoreProvider.OnPurchaseItem " + id + " with result code: " + resultCode);
		
		StoreEntry item;
    
        if (resultCode == Billing.PurchaseResult.Success || resultCode == Billing.PurchaseResult.Owned)
        {
            FlurryAgent.Instance.logEvent("BuyComplete_" + id);
            FlurryAgent.Instance.logEvent("BuyComplete", new Dictionary<string, string>() { {"productID", id} });
            
            Debug.Log ("BuyComplete " + id);
        
            foreach (StoreEntry se in storeEntries)
            {
                if (se.HasStoreID (id))
                {
                    OnPurchaseItem (se.entryIndex, resultCode);
                
                    if (se.parentIndex != -1)
                    {
                        // Refreshes the parent, for example a bundle, so it can reflect that one
                        // of its children has changed.
                        item = storeEntries [se.parentIndex];
                        item.ForceStateChanged ();
                    }
                
                    // Only a fresh Success starts an install here. An Owned entry is left as
                    // StoreItemBought, which InternetConnectionExists installs later.
                    if (resultCode != Billing.PurchaseResult.Owned)
                    {
                        se.Install (true);
                    }
                    break;
                }
            }
        }
        else
        {
            if (resultCode == Billing.PurchaseResult.Error && OnUnlockFailed != null)
                OnUnlockFailed (UnlockMode.Buy);
            
            foreach (StoreEntry se in storeEntries)
            {
                if (se.HasStoreID (id))
                {
                    se.State = StoreItemState.Stored;
                    break;
                }
            }
        }

        if (OnSomethingChanged != null)
            OnSomethingChanged ();
	}
	
    /// <summary>
    /// Turns a Stored entry into StoreItemBought, leaves entries in any other state as they are,
    /// and still recurses into every child. Example: a Stored bundle with two Stored children ends
    /// with all three as StoreItemBought.
    /// </summary>
    void OnPurchaseItem(int index, Billing.PurchaseResult resultCode)
    {
        StoreEntry se = storeEntries[index];
        
        if (se.State == StoreItemState.Stored)
            se.State = StoreItemState.StoreItemBought;
        
        if (se.HasChildren)
        {
            // The dictionary indexer throws if HasChildren is true but this entry was never
            // registered by AddStoreEntry or AddBanner.
            foreach (var child_index in indexPathToChildrenIndeces[se.entryIndex])
            {
                StoreEntry child = storeEntries[child_index];
                OnPurchaseItem(child.entryIndex, resultCode);
            }
        }
    }

    /// <summary>
    /// Returns false for an entry without children. Otherwise it returns true as soon as no child
    /// is still Stored, so bought and installed children both count.
    /// </summary>
    public bool BoughtAllChildren (StoreEntry se)
    {
        if (!se.HasChildren)
            return false;
        
        foreach (var child_index in indexPathToChildrenIndeces[se.entryIndex])
        {
            StoreEntry child = storeEntries[child_index];
            if (child.State == StoreItemState.Stored)
                return false;
        }
        
        return true;
    }

    /// <summary>
    /// Throws KeyNotFoundException for an entry that was never added from the catalogue JSON.
    /// </summary>
    public List<int> GetEntryChildren (StoreEntry se)
    {
        return indexPathToChildrenIndeces [se.entryIndex];
    }

	/// <summary>
	/// For each restored ID, only the first entry that is still Stored is marked owned together
	/// with its descendants and installed. Entries that are already bought or installed are
	/// skipped, which stops a repeated restore from installing them twice.
	/// </summary>
	public void OnRestoredItems (string[] itemIDs)
	{
        bool updatePrefs = false;
  
		foreach (string id in itemIDs)
		{		
		    foreach (StoreEntry se in storeEntries)
            {
		        if (se.HasStoreID (id) && se.State == StoreItemState.Stored)
                {
                    updatePrefs = true;
                    OnPurchaseItem (se.entryIndex, Billing.PurchaseResult.Owned);
                    se.Install (false);
                    break;
                }
            }
		}

        if (OnSomethingChanged != null)
        {
            OnSomethingChanged ();
        }

        if (updatePrefs)
        {
            // Forces a re-parse even though nothing new was downloaded. The tab lists are rebuilt
            // from the new states, and OnHiddenItemRestored fires after that.
            updateStorePrefs = true;
            LoadStorePrefs();

            if (OnHiddenItemRestored != null)
                OnHiddenItemRestored();
        }
	}
	
    /// <summary>
    /// Subscribes the three billing handlers that Clear later removes.
    /// </summary>
    public void InitBilling ()
    {
		_billing = Billing.Instance;
		Billing.Instance.InitGoogle ("YOUR_GOOGLE_PLAY_LICENSE_KEY");

		_billing.onBillingItemUpdated += OnDetailsUpdated;
		_billing.onPurchaseResult += OnPurchaseItem;
		_billing.onRestoredItems += OnRestoredItems;
    }

    /// <summary>
    /// The catalogue is parsed first so that TotalStoreString has IDs to request. After that come
    /// the prefs download, which only sets a flag, the restore of owned items and the content
    /// version check.
    /// </summary>
    public void Init ()
    {
        ParseJSONStore (Path.Combine (Application.streamingAssetsPath, Path.Combine ("Store", TuneStore.StoreFileName)));
        _billing.getItemDetail (TotalStoreString);
        UpdateStore ();
        _billing.restoreItems ();
        
        CheckContentVersion();
    }

    /// <summary>
    /// Reads each entry's stored content version from the key inappID + "_v", defaulting to 1.
    /// Example: stored 1, item.Version 2 and LoadedSize 500 means the entry is uninstalled, marked
    /// PrevInstalled and flagged for update, and the key becomes 2 so this doesn't repeat on the
    /// next launch. The key is written for every entry, even when nothing changed.
    /// </summary>
    private void CheckContentVersion()
    {
		foreach (StoreEntry item in storeEntries)
        {
            string inapp_id = item.inappID;
            string pref_key = inapp_id + "_v";
            int package_version = PlayerPrefs.GetInt (pref_key, 1);

            if (package_version < item.Version && item.LoadedSize > 0)
            {
                item.Uninstall ();
                item.PrevInstalled = true;
                
                shouldUpdateProduct = true;
            }

            PlayerPrefs.SetInt (pref_key, item.Version);
        }
    }

    /// <summary>
    /// Joins each non-empty storeStrings with single spaces. Example: "a", "" and "b c" give "a b
    /// c".
    /// </summary>
    public string TotalStoreString
    {
        get
        {
            string total_id_string = string.Empty;
            
            foreach (StoreEntry item in storeEntries)
            {
                string item_Strings = item.storeStrings;
                if (!string.IsNullOrEmpty (item_Strings))
                {
                    if (!string.IsNullOrEmpty (total_id_string))
                    {
                        total_id_string += " ";
                    }

                    total_id_string += item_Strings;
                }
            }

            return total_id_string;
        }
    }

    /// <summary>
    /// Uses the first entry with this inappID, and any state other than Stored counts as bought. An
    /// ID that isn't in the catalogue returns true.
    /// </summary>
    public bool ItemBought (string inappID)
    {
        foreach (StoreEntry se in storeEntries)
        {
            if (se.inappID == inappID)
            {
                return se.State != StoreItemState.Stored;
            }
        }

        return true;        
    }

    /// <summary>
    /// Only Installed counts here. As with ItemBought, an unknown ID returns true.
    /// </summary>
    public bool ItemInstalled (string inappID)
    {
        foreach (StoreEntry se in storeEntries)
        {
            if (se.inappID == inappID)
            {
                return se.State == StoreItemState.Installed;
            }
        }

        return true;        
    }

    /// <summary>
    /// Expects a root object with a StoreTabs list. Each tab has a tabTitle and a tabContent object
    /// with an optional BANNER object and an optional ITEMS list. The method returns quietly if the
    /// root or StoreTabs is missing or has the wrong type.
    /// </summary>
    private void ParseJSONStore (string path)
    {
        string text = Utils.LoadTextFromStreamingAssets (path);

        IDictionary	json = Json.Deserialize (text) as Dictionary<string, System.Object>;
        if (json == null)
        {
            return;
        }

        IList tabContents = json ["StoreTabs"] as List<System.Object>;

        if (tabContents == null)
        {
            return;
        }

        foreach (IDictionary _json in tabContents)
        {
            string tabTitle = _json ["tabTitle"] as string;
            int currentTabIndex = AddTab (tabTitle);
            IDictionary content_json = _json ["tabContent"] as Dictionary<string, System.Object>;
            
            if (content_json.Contains ("BANNER"))
            {
                IDictionary banner_json = content_json ["BANNER"] as Dictionary<string, System.Object>;
                AddBanner (banner_json, currentTabIndex);
            }

            if (content_json.Contains ("ITEMS"))
            {
                IList items_json = content_json ["ITEMS"] as List<System.Object>;
                foreach (IDictionary item_json in items_json)
                {
                    AddStoreEntry (item_json, currentTabIndex);
                }
            }
        }

        // Linking happens only after all tabs are read, because a child may first be a placeholder
        // and later be replaced in place by its full declaration. Linking at this point uses the
        // final objects.
        foreach (StoreEntry se in storeEntries)
        {
            if (indexPathToChildrenIndeces.ContainsKey (se.entryIndex))
            {
                foreach (int index in indexPathToChildrenIndeces[se.entryIndex])
                {
                    se.AddChild (storeEntries [index]);
                    storeEntries [index].Parent = se;
                }
            }
        }

        // States are loaded after the links exist, so each entry already knows its parent and
        // children.
        foreach (StoreEntry se in storeEntries)
            se.LoadState ();

        InternetChecker.Instance.ForceCheck ();
    }
    
    /// <summary>
    /// Every entry is first reset to the base and bundle colours with no borders, no bubble and
    /// store ID slot 0. The sections that are present then override those values. A missing list
    /// section reads as null and is skipped.
    /// </summary>
    private void ParseJSONStorePrefs (string path)
	{
        string text = File.ReadAllText (path);
        
		IDictionary	json = Json.Deserialize (text) as Dictionary<string, System.Object>;
        if (json == null)
        {
            return;
        }

        Color base_color = StoreUtils.ToColor (json ["baseColor"]);
        Color bundle_color = StoreUtils.ToColor (json ["bundleColor"]);
        
        foreach (StoreEntry se in storeEntries)
        {
            se.color = base_color;
            se.bundleColor = bundle_color;
            se.bordersEnabled = false;
            se.bubbleType = BubbleType.None;
            se.activeStoreIDIndex = 0;
        }

        if (json.Contains ("interfaceColorUnlock"))
            interfaceColorUnlock = StoreUtils.ToColor (json["interfaceColorUnlock"]);
        else
            interfaceColorUnlock = null;
        
        if (json.Contains ("interfaceColorShop"))
            interfaceColorShop = StoreUtils.ToColor (json["interfaceColorShop"]);
        else
            interfaceColorShop = null;
        
        // The banners list is positional: the n-th ID becomes the banner of tab n. An unknown ID
        // still moves to the next tab, so ["a", "x", "b"] with "x" unknown gives tab 0 a, tab 1
        // nothing and tab 2 b.
        if (json.Contains("banners") && json.Contains ("items"))
        {
            IList banners = json ["banners"] as List<System.Object>;
            int tabIndex = 0;
            foreach (string inappID in banners)
            {
                int storeEntryIndex = GetEntryIndexByInAppID (inappID);
                if (storeEntryIndex != -1)
                {
                    tabBanners [tabIndex].Add (storeEntryIndex);
                }

                tabIndex++;
            }
            
            IList items_per_tab = json ["items"] as List<System.Object>;
            // Each object names a tabIndex and its inappIDs. Hidden entries stay in storeEntries
            // but are left out of every tab.
            foreach (IDictionary item in items_per_tab)
            {
                tabIndex = Convert.ToInt16 (item ["tabIndex"]);
                IList inappIDs_per_tab = item ["inappIDs"] as List<System.Object>;
                foreach (string inappID in inappIDs_per_tab)
                {
                    int storeEntryIndex = GetEntryIndexByInAppID (inappID);
                    if (storeEntryIndex != -1 && !storeEntries[storeEntryIndex].Hidden)
                    {
                        tabItems [tabIndex].Add (storeEntryIndex);
                    }
                }
            }
        }
        
        IList colors_json = json ["colors"] as List<System.Object>;
        if (colors_json != null)
        {
            foreach (IDictionary color_json in colors_json)
            {
                Color color = StoreUtils.ToColor (color_json ["color"]);
                IList inappIDs_colors = color_json ["inappIDs"] as List<System.Object>;
                foreach (string inappID in inappIDs_colors)
                {
                    int storeEntryIndex = GetEntryIndexByInAppID (inappID);
                    if (storeEntryIndex != -1)
                    {
                        storeEntries [storeEntryIndex].color = color;
                    }
                }
            }
        }

        IList bordersEnabled_json = json ["bordersEnabled"] as List<System.Object>;
        if (bordersEnabled_json != null)
        {
            foreach (string inappID in bordersEnabled_json)
            {
                int storeEntryIndex = GetEntryIndexByInAppID (inappID);
                if (storeEntryIndex != -1)
                {
                    storeEntries [storeEntryIndex].bordersEnabled = true;
                }
            }
        }

        IList bubbles_json = json ["bubbles"] as List<System.Object>;
        if (bubbles_json != null)
        {
            foreach (IDictionary bubble in bubbles_json)
            {
                string inappID = bubble ["inappID"] as string;
                string bubbleTypeString = bubble ["type"] as string;
                string bubbleText = bubble ["text"] as string;
                int storeEntryIndex = GetEntryIndexByInAppID (inappID);
                if (storeEntryIndex != -1)
                {
                    storeEntries [storeEntryIndex].bubbleText = bubbleText;
                    // Any type other than "Star" becomes OTD.
                    storeEntries [storeEntryIndex].bubbleType = bubbleTypeString == "Star" ? BubbleType.Star : BubbleType.OTD;
                }
            }
        }

        IList sales_json = json ["sales"] as List<System.Object>;
        if (sales_json != null)
        {
            foreach (string inappID in sales_json)
            {
                int storeEntryIndex = GetEntryIndexByInAppID (inappID);
                if (storeEntryIndex != -1)
                {
                    // Selects the second store ID, the sale one. GetStoreItem then also asks for
                    // the price of slot 0 so that both prices can be shown.
                    storeEntries [storeEntryIndex].activeStoreIDIndex = 1;
                }
            }
        }
        
        if (json.Contains ("unlocks"))
        {
            IList unlocks_json = json ["unlocks"] as List<System.Object>;
            foreach (IDictionary unlock in unlocks_json)
            {
                string inappID = unlock ["inappID"] as string;
                string modeString = unlock ["mode"] as string;
                // A missing or unrecognised mode becomes Buy.
                UnlockMode mode = (modeString == "twitter" ? UnlockMode.Twitter : 
                    modeString == "subscribe" ? UnlockMode.Subscribe : 
                    modeString == "facebook" ? UnlockMode.Facebook : 
                    UnlockMode.Buy);
                int storeEntryIndex = GetEntryIndexByInAppID (inappID);
                if (storeEntryIndex != -1)
                {
                    storeEntries [storeEntryIndex].unlockMode = mode;
                }
            }
        }

		if (json.Contains("AppOfTheDay"))
		{
			// IsFree becomes true only when the value is 1, but makeAllItemsFree is set whenever
			// the key is present.
			int AppOfTheDay = Convert.ToInt32 (json ["AppOfTheDay"]);

            foreach (StoreEntry se in storeEntries)
            {
                se.IsFree = AppOfTheDay == 1;
                Debug.Log("StoerEntry " + se.inappID + " is free");
            }
            
            makeAllItemsFree = true;
		}

        // Each of these three flags is true unless the prefs give a value other than 1.
        if (json.Contains ("removeEnabled"))
        {
            RemoveEnabled = Convert.ToInt16 (json ["removeEnabled"]) == 1;
        }
        else
        {
            RemoveEnabled = true;
        }
        
        if (json.Contains ("autoResume"))
        {
            AutoResume = Convert.ToInt16 (json ["autoResume"]) == 1;
        }
        else
        {
            AutoResume = true;
        }
        
        if (json.Contains ("packProgressEnabled"))
        {
            PackProgressEnabled = Convert.ToInt16 (json ["packProgressEnabled"]) == 1;
        }
        else
        {
            PackProgressEnabled = true;
        }
    }

    /// <summary>
    /// Does nothing unless updateStorePrefs is set. If nothing has been downloaded yet, it copies
    /// the bundled prefs into the cache. The flag is cleared before parsing, so a parse that throws
    /// is not retried until the flag is set again.
    /// </summary>
    public void LoadStorePrefs()
    {
        if (!updateStorePrefs)
            return;
        
        string json_path = Path.Combine (StoreDir (), TuneStore.StorePrefsName);
		
		if (!File.Exists (json_path))
		{
			StoreUtils.CopyFileFromStreamingAssets (Path.Combine("Store", TuneStore.StorePrefsName), json_path);			
		}

        updateStorePrefs = false;
        
		// The lists are cleared rather than replaced, which keeps tab positions aligned with
		// tabTitles.
		foreach (List<int> tab in tabItems)
		{
            tab.Clear();
		}
		
		foreach (List<int> tab in tabBanners)
		{
		    tab.Clear();
		}
		
		ParseJSONStorePrefs (json_path);
	}

	/// <summary>
	/// Keeps tabItems, tabBanners and tabTitles the same length and returns the new tab's position.
	/// </summary>
	private int AddTab (string title)
	{
		tabItems.Add (new List<int> ());
		tabBanners.Add (new List<int> ());
		tabTitles.Add (title);
		return tabItems.Count - 1;
	}

    public string GetTabTitle (int i)
    {
        return tabTitles [i];
    }

    public int GetTabCount ()
    {
        return tabItems.Count;
    }

    /// <summary>
    /// Appends tabCount more lists to tabItems, adding to the ones already there.
    /// </summary>
    public void SetTabCount (int tabCount)
    {
        for (int i = 0; i < tabCount; i++)
        {
            tabItems.Add (new List<int> ());
        }
    }

    /// <summary>
    /// Every tab has exactly one section.
    /// </summary>
    public int GetSectionsCount (int tabIndex)
    {
        return 1;
    }

    public int GetItemsCount (int tabIndex, int section)
    {
        return tabItems [tabIndex].Count;
    }

    /// <summary>
    /// A section of -1 selects a banner, and an out-of-range position returns null. Prices are
    /// requested lazily: the active store ID when its sell price is missing, and also slot 0 when a
    /// sale is active and the base price is missing.
    /// </summary>
    public StoreEntry GetStoreItem (int tabIndex, int section, int index)
    {
        int entryIndex = (section == -1) ? GetBannerStoreEntryIndex (tabIndex, index) : GetStoreEntryIndex (tabIndex, section, index);
        if (entryIndex == -1)
            return null;

        if (!storeEntries[entryIndex].SellPriceAvailable)
            _billing.getItemDetail (storeEntries[entryIndex].storeIDs[storeEntries[entryIndex].activeStoreIDIndex]);
        
        if (storeEntries[entryIndex].activeStoreIDIndex != 0 && !(storeEntries[entryIndex].BasePriceAvailable))
            _billing.getItemDetail (storeEntries[entryIndex].storeIDs[0]);
        
        return storeEntries [entryIndex];
    }
    
    public StoreEntry GetStoreEntryByIndex (int index)
    {
        return storeEntries[index];
    }
    
    /// <summary>
    /// Linear search that returns the first matching position, or -1.
    /// </summary>
    public int GetEntryIndexByInAppID (string inappID)
    {
        for (int index = 0; index < storeEntries.Count; index++)
        {
            if (storeEntries [index].inappID == inappID)
                return index;
        }
        
        return -1;
    }

    public StoreEntry GetStoreEntryByInAppID (string inappID)
    {
        for (int index = 0; index < storeEntries.Count; index++)
        {
            if (storeEntries [index].inappID == inappID)
                return storeEntries[index];
        }
        
        return null;
    }

    /// <summary>
    /// Only the upper bounds are checked, and section plays no part in the lookup.
    /// </summary>
    private int GetStoreEntryIndex (int tabIndex, int section, int index)
    {
        if (tabIndex >= tabItems.Count || index >= tabItems [tabIndex].Count)
            return -1;
        
        return tabItems [tabIndex] [index];
    }

    private int GetBannerStoreEntryIndex (int tabIndex, int index)
    {
        if (tabIndex >= tabItems.Count || index >= tabBanners [tabIndex].Count)
            return -1;

        return tabBanners [tabIndex] [index];
    }

    /// <summary>
    /// If an entry with the same inappID already exists, for example a child placeholder, it is
    /// replaced at its index and keeps its parentIndex, so indices stored elsewhere stay valid.
    /// </summary>
    public void AddBanner (IDictionary json, int tabIndex)
    {
        List<System.Object> childrenArray = json ["children"] as List<System.Object>;
        int children_count = (childrenArray == null ? 0 : childrenArray.Count);
        
        StoreEntry se = new StoreEntry (json);
        se.tabIndex = tabIndex;
        se.OnItemOpen += HandleOnItemOpen;
        se.OnUnlockFailed += HandleOnUnlockFailed;

        int entryIndex = -1;
        for (int index = 0; index < storeEntries.Count && entryIndex == -1; index++)
        {
            if (storeEntries [index].inappID == se.inappID)
            {
                se.parentIndex = storeEntries [index].parentIndex;
                storeEntries [index] = se;
                entryIndex = index;
                break;
            }
        }
        
        if (entryIndex == -1)
        {
            se.parentIndex = -1;
            entryIndex = storeEntries.Count;
            storeEntries.Add (se);
        }
        tabBanners [se.tabIndex].Add (entryIndex);
        se.entryIndex = entryIndex;

        List<int> indexPathAr = new List<int> (children_count);
        
        if (childrenArray != null)
        {
            foreach (string childID in childrenArray)
            {
                int childIndex = -1;
                for (int index = 0; index < storeEntries.Count && childIndex == -1; index++)
                {
                    if (storeEntries [index].inappID == childID)
                    {
                        childIndex = index;
                        break;
                    }
                }

                // A child that isn't declared yet gets a placeholder built from its ID alone. A
                // later declaration replaces the placeholder at the same index.
                if (childIndex == -1)
                {
                    childIndex = storeEntries.Count;
                    StoreEntry sec = new StoreEntry (childID);
                    storeEntries.Add (sec);
                }

                storeEntries [childIndex].parentIndex = entryIndex;
                storeEntries [childIndex].tabIndex = tabIndex;
                indexPathAr.Add (childIndex);
            }
        }

        // A key that already exists means the same entry was registered twice. The newer child
        // list replaces the older one.
        if (indexPathToChildrenIndeces.ContainsKey (entryIndex))
        {
            Debug.LogError ("Something WRONG happened in store!");
            indexPathToChildrenIndeces [entryIndex] = indexPathAr;
        }
        else
        {
            indexPathToChildrenIndeces.Add (entryIndex, indexPathAr);
        }
    }

    void HandleOnItemOpen (string obj)
    {
        if (OnItemOpen != null)
            OnItemOpen (obj);
    }
    void HandleOnUnlockFailed (UnlockMode mode)
    {
        if (OnUnlockFailed != null)
            OnUnlockFailed (mode);
    }

    /// <summary>
    /// Builds an entry at runtime with one store ID and an empty price slot at index 0. It always
    /// appends, without checking for an existing inappID, and the entry is not placed in any tab.
    /// </summary>
    public StoreEntry AddStoreEntry (string inapp_id, string store_id)
    {
        StoreEntry se = new StoreEntry (inapp_id);
        se.storeIDs.Add (store_id);
        se.prices.Add (string.Empty);
        se.activeStoreIDIndex = 0;
        storeEntries.Add (se);
        se.entryIndex = storeEntries.Count - 1;
        se.RequestDetails ();
        
        if (makeAllItemsFree)
            se.IsFree = true;

        return se;
    }

    public void AddStoreEntry (IDictionary json, int tabIndex)
    {
        List<System.Object> childrenArray = json ["children"] as List<System.Object>;
        int children_count = (childrenArray == null ? 0 : childrenArray.Count);

        StoreEntry se = new StoreEntry (json);
        se.tabIndex = tabIndex;
        se.OnItemOpen += HandleOnItemOpen;
        se.OnUnlockFailed += HandleOnUnlockFailed;

        if (makeAllItemsFree)
            se.IsFree = true;

        int entryIndex = -1;
        for (int index = 0; index < storeEntries.Count && entryIndex == -1; index++)
        {
            if (storeEntries [index].inappID == se.inappID)
            {
                se.parentIndex = storeEntries [index].parentIndex;
                
                // When a placeholder child is replaced and its parent bundle is already past
                // Stored, the new child starts as bought.
                if (se.parentIndex != -1 && storeEntries [se.parentIndex].State != StoreItemState.Stored)
                    se.State = StoreItemState.StoreItemBought;
        
                storeEntries [index] = se;
                entryIndex = index;
                break;
            }
        }
        
        if (entryIndex == -1)
        {
            se.parentIndex = -1;
            entryIndex = storeEntries.Count;
            storeEntries.Add (se);
        }
        tabItems [se.tabIndex].Add (entryIndex);
        se.entryIndex = entryIndex;

        List<int> indexPathAr = new List<int> (children_count);
        
        if (childrenArray != null)
		{
		    foreach (string childID in childrenArray)
			{
			    int childIndex = -1;
                for (int index = 0; index < storeEntries.Count && childIndex == -1; index++)
                {
                    if (storeEntries [index].inappID == childID)
                    {
                        childIndex = index;
                        break;
                    }
                }

			    if (childIndex == -1)
			    {
			        childIndex = storeEntries.Count;
			        StoreEntry sec = new StoreEntry (childID);
                    storeEntries.Add (sec);
			    }

				storeEntries [childIndex].parentIndex = entryIndex;
				// Placeholder children get their entryIndex here because their constructor takes
				// only the ID.
				storeEntries [childIndex].entryIndex = childIndex;
                storeEntries[childIndex].tabIndex = tabIndex;
				indexPathAr.Add (childIndex);
			}
		}

		if (indexPathToChildrenIndeces.ContainsKey (entryIndex))
		{
		    Debug.LogError ("Something WRONG happened in store!");
            indexPathToChildrenIndeces [entryIndex] = indexPathAr;
		}
		else
		{
		    indexPathToChildrenIndeces.Add (entryIndex, indexPathAr);
		}
	}

    /// <summary>
    /// Creates the Store folder under the temporary cache path whenever it is missing, so callers
    /// can write to the returned path.
    /// </summary>
    private static string StoreDir ()
    {
        string dir = Path.Combine (Application.temporaryCachePath, "Store");

        if (!Directory.Exists (dir))
        {
            Directory.CreateDirectory (dir);
        }

        return dir;
    }

    /// <summary>
    /// Downloads the remote prefs to a separate "_t" file and copies it over the cached file only
    /// on success, so a failed download leaves the old prefs in place. Only the flag is set here;
    /// the new prefs take effect at the next LoadStorePrefs call.
    /// </summary>
    public void UpdateStore ()
    {
        Dispatcher.EnsureDispatcher ();


        // store preferences json
        string remote_json_path = TuneStore.StoreServerURL + TuneStore.StorePrefsName;
        string json_path = Path.Combine (StoreDir (), TuneStore.StorePrefsName);
        string json_download_path = Path.Combine (StoreDir (), TuneStore.StorePrefsName + "_t");
        
        DownloadFile.LoadWithDate (new Uri (remote_json_path), json_download_path, delegate( DownloadFile.DownloadStatus status )
        {
            Debug.Log ("JSON downloaded with status " + status);
            
            if (status == DownloadFile.DownloadStatus.Success)
            {
                Debug.Log("StorePrefs loaded to " + json_download_path);
                if (File.Exists(json_download_path))
                {
                    // delete old StorePrefs
                    if (File.Exists(json_path))
                        File.Delete(json_path);
                    
                    File.Copy(json_download_path, json_path);

                    updateStorePrefs = true;
                }
            }
        }, false);
    }
    
    /// <summary>
    /// Runs when connectivity is reported. It installs every entry that is bought but not yet
    /// installed, including items restored or bought while offline.
    /// </summary>
    private void InternetConnectionExists ()
    {
        foreach (StoreEntry se in storeEntries)
        {
            if (se.State == StoreItemState.StoreItemBought)
            {
                se.Install (false);
            }
        }
    }

    /// <summary>
    /// Always returns false, so no entry is ever treated as unsupported.
    /// </summary>
    public bool UnsupportedByDevice (string identificator)
    {
        return false;
    }

    /// <summary>
    /// Detaches this provider from every entry and from billing, then empties the entry list.
    /// </summary>
    public void Clear ()
    {
        foreach (StoreEntry se in storeEntries)
        {
            se.OnItemOpen -= HandleOnItemOpen;
            se.OnUnlockFailed -= HandleOnUnlockFailed;
        }
        
        storeEntries.Clear ();
        
        _billing.onBillingItemUpdated -= OnDetailsUpdated;
        _billing.onPurchaseResult -= OnPurchaseItem;
        _billing.onRestoredItems -= OnRestoredItems;
    }

    public void ShareFromStore (string inappID)
    {
        Debug.Log ("ShareFromStore " + inappID);
        if (ShareFromStoreAction != null)
            ShareFromStoreAction (inappID);
    }
    
    ~StoreProvider()
    {
        Clear ();
        System.Threading.Interlocked.Decrement(ref instanceCounter);
    }
}
