/*
 * Models one purchasable store item, which may be a bundle of child items, from its JSON
 * description through purchase or social unlock to the download and install of its content files.
 * Item state, banner choice, the user-pause flag, the extraction flag and a previously-installed
 * flag are kept in PlayerPrefs under keys built from the in-app ID. Setting State or ButtonState
 * raises StateChanged and calls the parent's ChildStateChanged, which rebuilds the parent's state
 * and button from its children, so a change in a child travels up the tree. Downloads run one file
 * at a time through RemoteFile callbacks that update loadedSizes and Progress. A zip payload must
 * be extracted into storage before the item counts as installed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;

using Evrerel.Interface;

/// <summary>
/// Store item entry.
/// </summary>
public class StoreEntry
{
	#region static fields

	/// <summary>
	/// Live object count: each constructor increments it atomically and the finalizer decrements
	/// it.
	/// </summary>
	public static int instanceCounter =0;

	#endregion

	#region events

	public event Action<StoreEntry> StateChanged;
	public event Action<StoreEntry, float> ProgressChanged;
	public event Action<StoreEntry> BasePriceChanged;
	public event Action<StoreEntry> SellPriceChanged;
	public event Action<string> OnItemOpen;
	public event Action<UnlockMode> OnUnlockFailed;

	#endregion

	#region fields
	public string title;
	public string description;
	public string inappID;
	/// <summary>
	/// storeIDs and prices are parallel lists: the JSON constructor gives prices one empty string
	/// per store ID, and SetPrice writes into them by index.
	/// </summary>
	public List<string> storeIDs;
	public List<string> prices;
	public List<string> files;

	private StoreEntry _parent=null;

	/// <summary>
	/// Byte total of this entry's own files, read from JSON. DataSize ignores it when the entry has
	/// children.
	/// </summary>
	public long dataSize;
	/// <summary>
	/// Bytes found or downloaded for each file; loadingFileIndex is the file DownloadContent
	/// fetches next.
	/// </summary>
	public List<long> loadedSizes;
	public int loadingFileIndex;

	public bool canOpen;
	private bool _hidden;

	/// <summary>
	/// Mirrors the "_upd" PlayerPrefs key; write through PrevInstalled so the key stays in step.
	/// </summary>
	public bool _prevInstalled;

	public List<StoreEntry> children = new List<StoreEntry>();

	/// <summary>
	/// Selects which store ID is purchased and whose price SellPrice shows.
	/// </summary>
	public int activeStoreIDIndex;

	public string textureName;

	public int parentIndex;

	public int tabIndex;

	public bool enabled;

	public int entryIndex;

	public int bannerCount;
	public int bannerIndex;

	public bool bordersEnabled;
	public Color color;
	public Color bundleColor;
	public string bubbleText = string.Empty;

	private StoreItemState _state;
	private StoreActionButtonState _buttonState;

	public BubbleType bubbleType;

	public UnlockMode unlockMode;

	/// <summary>
	/// Non-null while a download is in flight; DownloadContent checks it so it does not start a
	/// second download.
	/// </summary>
	private RemoteFile remoteFile;

	private float _progress;

	public bool IsFree;

	#endregion


	#region parsing methods

	public StoreEntry(IDictionary json)
	{
		System.Threading.Interlocked.Increment(ref instanceCounter);
		inappID = json["inappID"] as string;

		title = json["title"] as string;

		// With no title in the JSON, a "<inappID>_title" key is built so localization can still
		// supply one.
		if (title == null) { title = inappID + "_title"; }

		title = Localization.Localize(title, "store");

		storeIDs = (json["storeIDs"] as List<object>).Cast<string>().ToList();

		if (json.Contains("canOpen"))
		{
			// Flags arrive as numbers, and only 1 means true.
			canOpen = Convert.ToInt16(json["canOpen"]) == 1;
		}

		if (json.Contains("hidden"))
		{
			_hidden = Convert.ToInt16(json["hidden"]) == 1;
		}

		activeStoreIDIndex = 0;

		// Price slots start empty so BasePriceAvailable and SellPriceAvailable read false until
		// SetPrice fills them.
		prices = new List<string>(storeIDs.Count);

		for (int i = 0; i < storeIDs.Count; ++i)
		{
			prices.Add(string.Empty);
		}

		if (json.Contains("files"))
		{
			files = (json["files"] as List<object>).Cast<string>().ToList();
			loadedSizes = new List<long>(files.Count);

			for (loadingFileIndex = 0; loadingFileIndex < files.Count; ++loadingFileIndex)
			{
				loadedSizes.Add(0);
			}

			// Scans the files in order, recording the sizes of those already on disk and stopping
			// at the first missing one. With files a, b, c where only a and b exist,
			// loadingFileIndex ends at 2, so the download resumes with c.
			for (loadingFileIndex = 0; loadingFileIndex < files.Count; ++loadingFileIndex)
			{
				var path = GetDataPath(loadingFileIndex);
				if (File.Exists(path))
				{
					loadedSizes[loadingFileIndex] = new FileInfo(path).Length;
				}
				else
				{
					break;
				}
			}
			// When every file exists, the loop leaves the index at Count; it is pulled back to the
			// last file, so with 3 files it becomes 2.
			if (loadingFileIndex == files.Count)
			{
				loadingFileIndex--;
			}

			// dataSize is read only for entries that list files.
			dataSize = Convert.ToInt32(json["dataSize"]);
		}

		if (json.Contains("unlockMode"))
		{
			var mode = json["unlockMode"] as string;
			// An unknown or missing mode means a normal purchase.
			unlockMode = mode == "twitter" ? UnlockMode.Twitter : mode == "subscribe" ? UnlockMode.Subscribe : mode == "facebook" ? UnlockMode.Facebook : UnlockMode.Buy;
		}
		else
		{
			unlockMode = UnlockMode.Buy;
		}

		string desc = Localization.Localize(inappID + "_detail_desc", "store");
		if (desc != null)
		{
			// When localization returns the key itself, the description is left empty.
			description = desc != inappID + "_detail_desc" ? desc : string.Empty;
		}

		// On non-tablet devices, a localized short description replaces the full one.
		if (!StoreUtils.IsTablet)
		{
			string shortDescriptionString = inappID + "_detail_desc_short";
			string shortDescription = Localization.Localize(shortDescriptionString, "store");

			if (shortDescriptionString != shortDescription)
			{
				description = shortDescription;
			}
		}

		enabled = Convert.ToInt16(json["enabled"]) == 1;

		// At this point the progress covers only this entry's own files. AddChild recomputes it
		// once children exist.
		Progress = CalculateProgress();

		bannerCount = Convert.ToInt32(json["bannerCount"]);
		if (bannerCount > 0)
		{
			bool updateBanner = true;

			// The banner choice persists per item. A stored index that is out of range is
			// re-rolled; for example, with bannerCount 3 and a stored value of 5, a new value from
			// 0 to 2 is picked and saved.
			if (PlayerPrefs.HasKey(inappID + "_banner"))
			{
				bannerIndex = PlayerPrefs.GetInt(inappID + "_banner");
				if (bannerIndex < bannerCount)
				{
					updateBanner = false;
				}
			}

			if (updateBanner)
			{
				bannerIndex = UnityEngine.Random.Range(0, bannerCount);
				PlayerPrefs.SetInt(inappID + "_banner", bannerIndex);
			}
		}
		else
		{
			bannerIndex = 0;
		}

		color = new Color(0, 1, 1);
		bundleColor = new Color(1, 0, 0);

		_prevInstalled = Convert.ToBoolean(PlayerPrefs.GetInt(inappID + "_upd", 0));

		LoadUserPaused();
	}

	/// <summary>
	/// Builds a minimal entry from an ID. The saved state is written straight into _state, which
	/// skips the State setter's events, persistence and promotion. files stay null here.
	/// </summary>
	public StoreEntry(string _inappID)
	{
		System.Threading.Interlocked.Increment(ref instanceCounter);
		title = string.Empty;
		inappID = _inappID;

		storeIDs = new List<string>();
		prices = new List<string>();
		description = string.Empty;

		enabled = false;
		_state=(StoreItemState)PlayerPrefs.GetInt(inappID, 0);

	}

	/// <summary>
	/// Only counts the instance; every list except children stays null.
	/// </summary>
	public StoreEntry()
	{
		System.Threading.Interlocked.Increment(ref instanceCounter);
	}

	#endregion


	#region properties

	public StoreEntry Parent
	{
		get { return _parent; }
		set { _parent = value; }
	}
	
	
	public bool PrevInstalled
	{
		get { return _prevInstalled; }
		set
		{
			_prevInstalled = value;
			PlayerPrefs.SetInt(inappID + "_upd", _prevInstalled ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	public bool HasChildren
	{
		get { return children != null && children.Count > 0; }
	}

	public bool Hidden
	{
		// A hidden flag takes effect only while the item is unpurchased.
		get { return _hidden && State == StoreItemState.Stored; }
	}

	private int _isUserPaused;

	private void LoadUserPaused()
	{
		_isUserPaused = PlayerPrefs.GetInt(inappID + "_userPaused");
	}

	/// <summary>
	/// 1 means the user paused downloading, and Install(false) then does nothing. Every write is
	/// saved at once.
	/// </summary>
	public int IsUserPaused
	{
		get { return _isUserPaused; }
		set
		{
			_isUserPaused = value;
			PlayerPrefs.SetInt(inappID + "_userPaused", _isUserPaused);
			PlayerPrefs.Save();
		}
	}


	/// <summary>
	/// Reconciles the saved state with what is on disk. Call it after children are added, because
	/// it reads HasChildren and walks children.
	/// </summary>
	public void LoadState()
	{
		var savedState = (StoreItemState)PlayerPrefs.GetInt(inappID);
		// A bought entry with no files and no children has nothing to fetch, so it counts as
		// installed.
		if (files == null && savedState == StoreItemState.StoreItemBought && !HasChildren)
			savedState = StoreItemState.Installed;
		else if (savedState == StoreItemState.Installed && !ContentDownloaded)
		{
			// Saved as installed but the content is gone: it reverts to bought and is marked
			// user-paused so automatic installs don't restart it. It is flagged as previously
			// installed, and the provider is asked to update the product. Unpurchased children are
			// moved along with it.
			savedState = StoreItemState.StoreItemBought;
			Progress = CalculateProgress();
			IsUserPaused = 1;
			PrevInstalled = true;
			StoreProvider.Instance.shouldUpdateProduct = true;
			foreach (var child in children)
			{
				if (child.State == StoreItemState.Stored)
				{
					child.IsUserPaused = 1;
					child.State = StoreItemState.StoreItemBought;
				}
			}
		}
		// Owning the parent in any form means owning its unpurchased children.
		if (savedState != StoreItemState.Stored)
		{
			foreach (var child in children)
			{
				if (child.State == StoreItemState.Stored)
				{
					child.State = StoreItemState.StoreItemBought;
				}
			}
		}
		// Assigned last, so the setter's promotion and events see the children already updated.
		State = savedState;
	}

	/// <summary>
	/// Does not set childEntry.Parent; the child's progress and state reach this entry only if the
	/// caller assigns it.
	/// </summary>
	public void AddChild(StoreEntry childEntry)
	{
		if (children == null)
			children = new List<StoreEntry>();

		children.Add(childEntry);
		Progress = CalculateProgress();
	}

	/// <summary>
	/// Ratio of loaded to total bytes, for example 25 of 100 gives 0.25. A zero total gives 0
	/// instead of dividing by zero.
	/// </summary>
	private float CalculateProgress()
	{
		var size = DataSize;
		if (size == 0)
		{
			return 0;
		}
		return (float)LoadedSize / (float)size;
	}

	#endregion


	#region public methods
	public void RequestDetails()
	{
		for (int i = 0; i < storeIDs.Count; ++i)
		{
			Billing.Instance.getItemDetail(storeIDs[i]);
		}
	}

	/// <summary>
	/// Joins the non-empty store IDs with single spaces, so ["a", "", "b"] gives "a b".
	/// </summary>
	public string storeStrings
	{
		get
		{
			string s = string.Empty;
			foreach (string str in storeIDs)
			{
				if (!string.IsNullOrEmpty(str))
				{
					if (!string.IsNullOrEmpty(s))
					{
						s += " ";
					}
					s += str;
				}
			}
			return s;
		}
	}

	public bool BasePriceAvailable
	{
		get { return BasePrice != string.Empty; }
	}

	public bool SellPriceAvailable
	{
		get { return SellPrice != string.Empty; }
	}

	/// <summary>
	/// Treats a price as free when it has at least one digit and all of its digits are '0'. "$0.00"
	/// becomes the localized "Free", "$0.99" stays as it is, and digit-free text such as "N/A" is
	/// kept. index must be inside prices.
	/// </summary>
	public void SetPrice(int index, string newPrice)
	{
		bool isFree = true;
		bool foundDigit = false;
		for (int i = 0; i < newPrice.Length; ++i)
		{
			if (char.IsDigit(newPrice[i]))
			{
				foundDigit = true;
				if (newPrice[i] != '0')
				{
					isFree = false;
					break;
				}
			}
		}

		if (isFree && foundDigit)
		{
			newPrice = Localization.Localize("Free", "store");
		}

		prices[index] = newPrice;

		

		if (index == activeStoreIDIndex && SellPriceChanged != null)
		{
			SellPriceChanged(this);
		}

		// BasePriceChanged is raised only when slot 0 differs from the active slot, since
		// BasePrice and SellPrice are the same value otherwise.
		if (index == 0 && activeStoreIDIndex != 0 && BasePriceChanged != null)
		{
			BasePriceChanged(this);
		}
	}

	/// <summary>
	/// Checked in order: disabled, then free, then the active price. An out-of-range active index
	/// is reset to 0 as a side effect.
	/// </summary>
	public string SellPrice
	{
		get
		{
			if (!enabled)
			{
			  return Localization.Localize("COMING_SOON","store");
  		}
			if (IsFree)
			{
			  return Localization.Localize("Free","store");
			}
			if (activeStoreIDIndex >= prices.Count)
			{
				activeStoreIDIndex = 0;
			}
			return prices[activeStoreIDIndex];
		}
	}

	public string BasePrice
	{
		get
		{
			if (!enabled)
			{
			  return Localization.Localize("COMING_SOON","store");
  		}
			if (IsFree)
			{
			  return Localization.Localize("Free","store");
			}
			return prices[0];
		}
	}

	/// <summary>
	/// Each assignment notifies listeners and makes the parent recompute its aggregate progress, so
	/// the update climbs the tree.
	/// </summary>
	public float Progress
	{
		get { return _progress; }
		set
		{
			_progress = value;
			if (ProgressChanged != null)
				ProgressChanged(this, _progress);

			if (Parent != null)
				Parent.ChildProgressChanged();
		}
	}

	public StoreItemState State
	{
		get
		{
			return _state;
		}
		// Setting StoreItemBought is promoted to Installed when the content is already downloaded.
		// The button follows the final state: Stored gives Buy, bought without content gives
		// Pause, and Installed gives Open.
		set
		{
			Debug.Log("StoreEntry " + title + " state " + _state + " -> " + value);
			_state = value;
			if (_state == StoreItemState.Stored)
				_buttonState = StoreActionButtonState.Buy;
			if (_state == StoreItemState.StoreItemBought)
			{
				if (ContentDownloaded)
				{
					_state = StoreItemState.Installed;
				}
				else
				{
					_buttonState = StoreActionButtonState.Pause;
				}
			}
			if (_state == StoreItemState.Installed)
				_buttonState = StoreActionButtonState.Open;
			// Saved under the bare in-app ID, which LoadState and the ID constructor read back.
			PlayerPrefs.SetInt(inappID, (int)_state);
			if (ProgressChanged != null)
				ProgressChanged(this, Progress);

			if (StateChanged != null)
				StateChanged(this);

			// The parent's recomputation may change its own State, which repeats this step one
			// level higher.
			if (Parent != null)
				Parent.ChildStateChanged();
		}
	}

	/// <summary>
	/// Unlike State, the button state is not persisted, but it still notifies listeners and the
	/// parent.
	/// </summary>
	public StoreActionButtonState ButtonState
	{
		get { return _buttonState; }

		set
		{
			_buttonState = value;
			if (StateChanged != null)
				StateChanged(this);
			
			if( Parent != null)
				Parent.ChildStateChanged();
			

		}
	}

	public bool BorderEnabled
	{
		get { return bordersEnabled; }
	}

	public Color ItemColor
	{
		get { return color; }
	}

	public Color BundleColor
	{
		get { return bundleColor; }
	}

	public UnlockMode UnlockMode
	{
		get { return unlockMode; }
	}
	#endregion

	public bool HasStoreID(string id)
	{
		return storeIDs.Contains(id);
	}

	/// <summary>
	/// Handles only Buy, which moves to Wait and purchases the active store ID, and Open. The other
	/// button states and disabled entries do nothing.
	/// </summary>
	public void PerformBasicAction()
	{
		if (enabled == false)
		{
			return;
		}

		if (_buttonState == StoreActionButtonState.Buy)
		{
			FlurryAgent.Instance.logEvent("Buy_" + storeIDs[activeStoreIDIndex]);
			ButtonState = StoreActionButtonState.Wait;
			Billing.Instance.purchaseItem(storeIDs[activeStoreIDIndex]);
		}
		else if (_buttonState == StoreActionButtonState.Open)
		{
			if (OnItemOpen != null)
			{
				OnItemOpen(inappID);
			}
		}
	}

	public void PerformAction(Control button)
	{
		Debug.Log( title+" perform action with state " + _buttonState );

		if (enabled == false)
		{
			return;
		}

		if (_buttonState == StoreActionButtonState.Buy)
		{
			Audio.PlayClick();
			if (UnlockMode == UnlockMode.Buy)
			{
				FlurryAgent.Instance.logEvent("Buy_" + button.name);
				ButtonState = StoreActionButtonState.Wait;

				// Free items skip the store and report a purchased result straight to the billing
				// handler.
				if (IsFree)
				{
					Billing.Instance.OnPurchaseItem(storeIDs[activeStoreIDIndex], Billing.PurchaseResult.Purchased);
				}
				else
				{
					Billing.Instance.purchaseItem(storeIDs[activeStoreIDIndex]);
				}
				return;
			}
			else if (UnlockMode == UnlockMode.Facebook)
			{
				FlurryAgent.Instance.logEvent("UnlockFacebook_" + button.name);
				// Subscribed before sharing starts; HandleShareFinished unsubscribes after any
				// result.
				Sharing.Instance.onSharingFinished += HandleShareFinished;
				Sharing.Instance.ShareFacebook(Localization.Localize("PROMO_facebook", "store"), null, "text/plain");
				return;
			}
			else if (UnlockMode == UnlockMode.Twitter)
			{
				FlurryAgent.Instance.logEvent("UnlockTwitter_" + button.name);
				Sharing.Instance.onSharingFinished += HandleShareFinished;
				Sharing.Instance.ShareTwitter(Localization.Localize("PROMO_twitter", "store"), null, "text/plain");
				return;
			}
			else if (UnlockMode == UnlockMode.Subscribe)
			{
				FlurryAgent.Instance.logEvent("UnlockSubscribe_" + button.name);
				Application.OpenURL("http://newsletter.example/subscribe"); 
				// The subscribe unlock counts as bought as soon as the page is opened.
				State = StoreItemState.StoreItemBought;
				return;
			}
		}

		if (_buttonState == StoreActionButtonState.Open)
		{
			Audio.PlayClick();
			if (OnItemOpen != null)
			{
				OnItemOpen(inappID);
			}
		}
		else if (_buttonState == StoreActionButtonState.Pause)
		{
			Audio.PlayClick();
			// The Pause button resumes: a manual Install clears the user-pause flag.
			Install(true);
		}
		else if (_buttonState == StoreActionButtonState.Download)
		{
			// While bytes remain, the Download button acts as pause.
			if (LoadedSize < DataSize)
			{
				Audio.PlayClick();
				PauseDownloadingContent();
			}
		}
	}

	/// <summary>
	/// Stops downloads, which also sets the user-pause flag. It deletes the extracted folder and
	/// every downloaded file, zeroes the counters, and clears the extraction flag. Returning to
	/// bought then shows Pause, because the content is no longer downloaded.
	/// </summary>
	public void Uninstall()
	{
		PauseDownloadingContent();
		if (files != null)
		{
			// The first file's extension decides zip handling for the whole entry.
			if (files[0].EndsWith(".zip"))
			{
				string path = ResolveInStorage(inappID);
				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
			}

			for (int i = 0; i < files.Count; ++i)
			{
				if (File.Exists(GetDataPath(i)))
				{
					File.Delete(GetDataPath(i));
				}
				loadedSizes[i] = 0;
			}

			loadingFileIndex = 0;
		}

		Progress = 0;

		PlayerPrefs.SetInt(inappID + "_extracted", 0);
		PlayerPrefs.Save();

		State = StoreItemState.StoreItemBought;
	}

	#region Install
	public void Install(bool manually)
	{
		//если это установка из внутренних нужд, а мы в состоянии паузы - то прерываем загрузку
		if (!manually && (IsUserPaused == 1))
			return;
		// A new install attempt clears the previously-installed flag.
		PrevInstalled = false;
		//начинаем загрузку
		DownloadContent();
		//повторяем загрузку для детей если нужно
		foreach (StoreEntry childEntry in children)
		{
			// Children are installed recursively with the same manual flag, skipping those already
			// installed.
			if (childEntry.State != StoreItemState.Installed)
			{
				childEntry.Install(manually);
			}
		}
		//если мы спровоцировали загрузку самостоятельно - сохраняем это
		if (manually)
			IsUserPaused = 0;
	}

	private void DownloadContent()
	{
		if (ContentDownloaded)
		{
			ButtonState = StoreActionButtonState.Open;
			return;
		}

		// A bundle with no files of its own only shows Download; its children do the fetching.
		if (files == null && HasChildren)
		{
			ButtonState = StoreActionButtonState.Download;
			return;
		}

		// Nothing to start when all files are done or a download is already running.
		if (loadingFileIndex == files.Count || remoteFile != null)
		{
			return;
		}

		string url = GetDataURL(loadingFileIndex);
		string local = GetDataPath(loadingFileIndex);

		remoteFile = new RemoteFile(url, local);

		// Any status other than 200 right after construction aborts this attempt and leaves the
		// button on Pause.
		if (remoteFile.statusCode != 200)
		{
			ButtonState = StoreActionButtonState.Pause;
			remoteFile = null;
			return;
		}

		ButtonState = StoreActionButtonState.Download;

		remoteFile.StartDownloading((progress) =>
						   {
								   // progress is the byte count of the current file; repeated
								   // values are skipped to avoid redundant events.
								   if (loadedSizes[loadingFileIndex] == progress)
									   return;
								   loadedSizes[loadingFileIndex] = progress;

								   Progress = CalculateProgress();
						   }
				   , (status) =>
							 {
								   if (status == RemoteFile.LoadStatus.Success)
								   {
									   remoteFile = null;
									   // On success, moves to the next file. After the last one, a
									   // zip is extracted into a folder named after the in-app ID,
									   // the extraction flag is saved, and the archive is deleted.
									   // On a later run, that flag is what keeps ContentDownloaded
									   // true.
									   loadingFileIndex++;
									   if (loadingFileIndex == files.Count)
									   {
										   Progress = 1.0f;
										   if (files[0].EndsWith(".zip"))
										   {
											   ThreadedExtractor.Extract(GetDataPath(0),
																						   ResolveInStorage(inappID),
																						   ThreadedExtractor.ExtractMode.FolderMode,
																						   () =>
																						   {
												   							   PlayerPrefs.SetInt(
							   				   								   inappID + "_extracted", 1);
												   							   PlayerPrefs.Save();
												   							   State = StoreItemState.Installed;
												   							   remoteFile = null;
												   							   File.Delete(GetDataPath(0));
																						   });
										   }
										   else
										   {
											   State = StoreItemState.Installed;
											   remoteFile = null;
										   }
									   }
									   else
									   {
										   // Chains the next file by calling itself again.
										   DownloadContent();
									   }
								   }
								   else if (status == RemoteFile.LoadStatus.Interrupted)
								   {
									   // An interrupted transfer frees the slot so a later Install
									   // can resume from loadingFileIndex.
									   remoteFile = null;
									   ButtonState = StoreActionButtonState.Pause;
								   }
							   });

	}

	public void PauseDownloadingContent()
	{
		// The flag is set first, so automatic Install calls don't restart the download; children
		// pause recursively.
		IsUserPaused = 1;

		if (remoteFile != null)
		{
			remoteFile.StopLoading();
		}

		foreach (StoreEntry childEntry in children)
		{
			childEntry.PauseDownloadingContent();
		}
	}
	#endregion

	/// <summary>
	/// A successful Twitter or Facebook share unlocks the item; any other result leaves the Buy
	/// button in place. The handler always unsubscribes itself.
	/// </summary>
	private void HandleShareFinished(Sharing.SharingMode mode, Sharing.SharingResult result)
	{
		switch (mode)
		{
			case Sharing.SharingMode.Twitter:
			case Sharing.SharingMode.Facebook:
				if (result == Sharing.SharingResult.Success)
				{
					State = StoreItemState.StoreItemBought;
				}
				break;
				
		}
		Sharing.Instance.onSharingFinished -= HandleShareFinished;
	}

	~StoreEntry()
	{
		System.Threading.Interlocked.Decrement(ref instanceCounter);
	}

	#region Path resolver

	public string GetDataURL(int fileIndex)
	{
		// Built as base URL / in-app ID / platform name / product version / file name.
		return BaseUrl + "/" + inappID + "/" + Evrerel.Device.PlatformName + "/" + Version + "/" + files[fileIndex];
	}

	public int Version
	{
		get
		{
			return TuneStore.GetProductVersion(inappID);
		}
	}

	static string BaseUrl
	{
		get
		{
			return TuneStore.StorageURL;
		}
	}

	bool IsScene
	{
		get { return inappID.StartsWith("Scene"); }
	}

	bool IsSurface
	{
		get { return inappID.StartsWith("HD"); }
	}

	bool IsRED
	{
		get { return inappID.Contains("RED"); }
	}

	bool IsPlanetsUpgrade
	{
		get { return inappID.EndsWith("PlanetsUpgrade"); }
	}

	bool IsDSOPack
	{
		get { return inappID.Contains("DSO"); }
	}

	bool IsSatellitesPack
	{
		get { return inappID.Contains("Satellites"); }
	}

	bool IsExtSSPack
	{
		get { return inappID.Contains("ExtSS"); }
	}

	/// <summary>
	/// Files sit directly in the storage directory under their listed names.
	/// </summary>
	string GetDataPath(int fileIndex)
	{
		string res = ResolveInStorage(files[fileIndex]);
		return res;
	}

	/// <summary>
	/// Normalizes the combined path and throws InvalidOperationException if it leaves the storage
	/// directory. The prefix ends in a separator, so a sibling folder such as "StorageX" does not
	/// match.
	/// </summary>
	private static string ResolveInStorage(string name)
	{
		string baseDir = Path.GetFullPath(StorageDir());
		string full = Path.GetFullPath(Path.Combine(baseDir, name));
		string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
		if (!full.StartsWith(prefix, StringComparison.Ordinal))
		{
			throw new InvalidOperationException("Path is outside of the storage directory: " + name);
		}
		return full;
	}

	public static string StorageDirName
	{
		get { return "Storage"; }
	}

	/// <summary>
	/// Lives under Application.persistentDataPath and is created on first use.
	/// </summary>
	public static string StorageDir()
	{
		// Get the path of where external files should be stored.
		string path = Path.Combine(Application.persistentDataPath, StorageDirName);
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}
		return path;
	}

	#endregion

	#region status checker

	/// <summary>
	/// A bundle's size is the recursive sum of its children's sizes.
	/// </summary>
	public long DataSize
	{
		get
		{
			if (HasChildren)
			{
				long totalSize = 0;
				foreach (StoreEntry entry in children)
				{
					totalSize += entry.DataSize;
				}
				return totalSize;
			}
			return dataSize;
		}
	}

	public long LoadedSize
	{
		get
		{
			if (HasChildren)
			{
				long totalSize = 0;
				foreach (StoreEntry entry in children)
				{
					totalSize += entry.LoadedSize;
				}
				return totalSize;
			}

			if (loadedSizes == null)
			{
				return 0;
			}

			// An installed leaf reports its full size even when files were removed, such as an
			// archive deleted after extraction.
			if (State == StoreItemState.Installed)
			{
				return DataSize;
			}

			long res = 0;
			for (int i = 0; i < loadedSizes.Count; ++i)
			{
				res += loadedSizes[i];
			}
			return res;
		}
	}

	/// <summary>
	/// A bundle without files is downloaded when every child is. For a file entry, the saved
	/// extraction flag alone is enough. Otherwise all bytes must be present and the first file must
	/// not be a zip; for example, a fully loaded zip that is not yet extracted gives false.
	/// </summary>
	public bool ContentDownloaded
	{
		get
		{
			if (files == null)
			{
				if (HasChildren)
				{
					foreach (StoreEntry child in children)
					{
						if (!child.ContentDownloaded)
						{
							return false;
						}
					}
				}

				return true;
			}

			bool allLoaded = LoadedSize == DataSize;
			bool needsExtract = files[0].EndsWith(".zip");
			bool extracted = PlayerPrefs.GetInt(inappID + "_extracted", 0) != 0;

			bool res = (allLoaded && (!needsExtract || extracted)) || extracted;

			Debug.Log("ContentDownloaded for " + inappID + " AllLoaded = " + allLoaded + ", NeedsExtract = " + needsExtract + ", Extracted = " + extracted +", result = "+res);

			return res;
		}
	}

	/// <summary>
	/// Re-raises StateChanged without changing anything, so views can refresh.
	/// </summary>
	public void ForceStateChanged()
	{
		if (StateChanged != null)
		{
			StateChanged(this);
		}
	}

	public void ChildProgressChanged()
	{
		Progress = CalculateProgress();
	}

	/// <summary>
	/// Derives the bundle's state from its children. If all are installed, an owned bundle becomes
	/// Installed, while an unpurchased one stays Stored. If any is not installed, an Installed
	/// bundle drops back to bought. A bought bundle shows Download if any child is downloading, and
	/// otherwise Pause if any child is paused.
	/// </summary>
	public void ChildStateChanged()
	{
		bool allInstalled = true;
		bool pauseRequired = false;
		bool downloadRequired = false;
		foreach (var child in children)
		{
			if (child.State != StoreItemState.Installed)
			{
				allInstalled = false;
			}
			if (child.ButtonState == StoreActionButtonState.Pause)
			{
				pauseRequired = true;
			}
			if (child.ButtonState == StoreActionButtonState.Download)
			{
				downloadRequired = true;
			}
		}
		Progress = CalculateProgress();
		if (allInstalled)
		{
			if (State != StoreItemState.Stored)
			{
				State = StoreItemState.Installed;
			}
		}
		else
		{
			if (State == StoreItemState.Installed)
				State = StoreItemState.StoreItemBought;
		}
		if (State == StoreItemState.StoreItemBought)
		{
			if (downloadRequired)
			{
				ButtonState = StoreActionButtonState.Download;
			}
			else if (pauseRequired)
			{
				ButtonState = StoreActionButtonState.Pause;
			}
		}
	}

	#endregion
}
