/*
 * Gathers what the info panel shows about the currently selected sky object: localized text,
 * figures, facts, wiki links, gallery, missions, and which panel sections are available or locked
 * behind store purchases. A lazily created single instance keeps two parallel stacks, one of the
 * objects the user has drilled into and one of the section open for each. UpdateData resolves the
 * current object and then refreshes every section, and Init must run first so that section
 * openings from the view reach OnInfoItemOpen. Listeners learn of changes through the static
 * delegates, while camera events feed the panel-show callback and the last-action timestamp.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System;

using Astronomia;
using Evrerel;
using Evrerel.Lib;
using Evrerel.Space;
using Evrerel.Space.Planets;
using Evrerel.Space.SolarSystem;
using Evrerel.Space.Extensions.Constellations;
using Evrerel.Space.Data;

namespace Evrerel.StarWalk {
    public class InfoProvider {

        /// <summary>
        /// Static, so a handler stays attached across every use of the shared instance; it is
        /// raised whenever the current object is pushed or popped.
        /// </summary>
        public static OnChangeInfoObjectDelegate OnChangeInfoObject = null;
        public static OnSelectObjectDelegate OnSelectObject = null;

        /// <summary>
        /// Top of the navigation stack and the object every section is built from; null means no
        /// object, and most updates then leave their section empty.
        /// </summary>
        private IInfoObject _iObject = null;
        private string labelObjectName;
        private string galleryObjectName;
        
        public List<string> missionTags = null;
        public string generalInfoBody;
        public string interiorBody;
        public string mythBody;
        public string mythLink;
        public string figuresBody;
        public string wikiUrlString = null;

        /// <summary>
        /// Parallel to _iObjects: the entry at each index is the section that was open for the
        /// object at the same index, with empty meaning the object view itself.
        /// </summary>
        private List<string> _infoModes = new List<string>();

        private List<IInfoObject> _iObjects = new List<IInfoObject>();
        private InterfaceScript interfaceScript;
        private InfoCameraScript infoCamera;
        
        private InfoView _infoView;
        
        /// <summary>
        /// Holds Time.realtimeSinceStartup of the latest user action reported by the info camera.
        /// </summary>
        public float infoCameraLastActionTime = 0.0f;
        
        
        public bool cameraReady = false;
        
        private static InfoProvider instance = null;

        /// <summary>
        /// Full section identifier as received from the view, such as "MenuMyth"; null once the
        /// stack has been emptied.
        /// </summary>
        private string _infoMode = string.Empty;
        
        public Action ShowPanelOnCameraAnimationDone;
        private ConstellationsScript constellations;

        /// <summary>
        /// The field initializer of menuItemTags runs before this body, so the dictionary exists
        /// here; adding a duplicate key would throw ArgumentException.
        /// </summary>
        private InfoProvider() {
			// init menu items tags
			menuItemTags.Add("MenuGenInfo", "InfoAccordionWidget0");
			menuItemTags.Add("MenuGallery", "InfoGallery");
			menuItemTags.Add("MenuWiki", "InfoAccordionWidget4");
			menuItemTags.Add("MenuFigures", "InfoAccordionWidget1");
			menuItemTags.Add("MenuMyth", "InfoMyth");
			menuItemTags.Add("MenuInterior", "InfoInterior");
			menuItemTags.Add("MenuAtlas", "InfoAtlas");
			menuItemTags.Add("MenuMissions", "InfoMissions");
			menuItemTags.Add("MenuObject", string.Empty);
        }
		
		
		public delegate void OnChangeInfoObjectDelegate(IInfoObject obj);
		public delegate void OnInfoModeChangedDelegate(string infoItem);
		public delegate void OnSelectObjectDelegate(IInfoObject obj);

		public static OnInfoModeChangedDelegate OnInfoModeChanged = null;

        public string InfoMode{
            get{
                return _infoMode;
            }
        }

        public List<GalleryPictureData> galleryDescription {
			get{
				return GalleryProvider.Instance.galleryDescription;
			}
		}

        public InfoView MainInfoView{
            set{
                _infoView = value;
            }
        }

        /// <summary>
        /// Created on first access and then reused, so all callers share one set of stacks and
        /// section data.
        /// </summary>
        public static InfoProvider Instance{
            get {
                if (instance == null){
                    instance = new InfoProvider();
                }
                return instance;
            }
        }

        /// <summary>
        /// Must be called before any section is opened, because OnInfoItemOpen writes to the top of
        /// the mode stack that UpdateData seeds.
        /// </summary>
        public void Init(InfoView ownerView) {
            ownerView.OnInfoItemOpen = OnInfoItemOpen;
        }

		/// <summary>
		/// UpdateCurrentObject runs first so every later step sees the resolved object, and
		/// UpdateAvailableItems runs last because it reads the bodies, figures and mission tags the
		/// other steps fill.
		/// </summary>
		public void UpdateData() {
		
            UpdateCurrentObject();


            // Seeds both stacks together on the first refresh so that they stay the same length.
            if (_iObjects.Count == 0){
                _iObjects.Add(_iObject);
                _infoModes.Add(string.Empty); // INFO_OBJECT is considered as default state 
            }            
            
			
			UpdateGenInfo();
            UpdateFigures();
            UpdateMyth();
            UpdateWikiLink();
            UpdateFacts();
            
			UpdateGallery();
			UpdateInterior();
			UpdateMissions();
            UpdateAtlas();
			
			UpdateAvailableItems();
		}
		

        public string Title {
            get {
                return _iObject == null ? "Info" : _iObject.Title;
            }
        }

		public string Tag {
            get {
                return _iObject == null ? "Tag" : _iObject.tag;
            }
        }

		public float Radius {
			get {
				SolarObject solarObject = _iObject as SolarObject;
				if(solarObject != null) 
					return (float)solarObject.baseObject.Radius;
					
				return 0.0f;
			}
		}

		public Dictionary<string, string> menuItemTags = new Dictionary<string, string>();
		/// <summary>
		/// Maps a menu identifier to its section tag before localizing, so "MenuMyth" is localized
		/// as "InfoMyth"; an unknown string is localized as given.
		/// </summary>
		public string LocalizeItem(string s){
			if(menuItemTags.ContainsKey(s)) s = menuItemTags[s];
			return Localization.Localize(s);
		}

		/// <summary>
		/// Myth and Gallery on a constellation need the constellations purchase; Interior, Missions
		/// and Atlas need the planets upgrade to be installed for any object type; all other
		/// sections stay unlocked.
		/// </summary>
		public bool ItemLocked(string s){
			if(_iObject is Constellation){
				if (s == "Myth" || s == "Gallery")
					return !StoreProvider.Instance.ItemBought("SWStore.Constellations");
			}
			if(s == "Interior" || s == "Missions" || s == "Atlas"){
				bool r = false;
				if(StoreProvider.Instance.ItemInstalled("SWStore.PlanetsUpgrade")) r= true;
				return !r;
			}
			return false;
		}
		public bool ObjectLocked(){
			if(_iObject is Constellation)
				return !StoreProvider.Instance.ItemBought("SWStore.Constellations");
			return false;
		}

        public string UnlockText {
            get {
                return Localization.Localize(Evrerel.Interface.StoreUtils.UnlockString("SWStore.Constellations"), "store");
            }
        }
		
        public bool Allowed3D{
            get{
                return _iObject == null ? false : _iObject.Allowed3D;
            }
        }
        /// <summary>
        /// Also true while the object is locked, so that GetFact can return the unlock offer in
        /// place of a fact.
        /// </summary>
        public bool FactsAvailable{
            get{
                return ( facts.Count > 0 || ObjectLocked() );
            }
        }
        /// <summary>
        /// Compares references through object casts, so the button appears only when a different
        /// object is selected than the one on show.
        /// </summary>
        public bool ShowInfoButton{
            get{
                return SkyCore.selection.GetSelectedObject != null && (object)SkyCore.selection.GetSelectedObject != (object)_iObject && _iObject != null;
            }
        }
        public string InfoButtonCaption{
            get{
                return ((IInfoObject)SkyCore.selection.GetSelectedObject).Title;
            }
        }
        public IInfoObject NextInfoObject{
            get{
                return (IInfoObject)SkyCore.selection.GetSelectedObject;
            }
        }
        /// <summary>
        /// A locked object returns the localized unlock text with %price% replaced by the store
        /// price. Otherwise the index rounds a random value scaled to the last index, e.g. with 3
        /// facts f=0.3 gives 0.6+0.5, which truncates to 1.
        /// </summary>
        public string GetFact(){
            if ( ObjectLocked() ) {                
                string s = Localization.Localize( "UNLOCK_SWStore.Constellations_info_upgrade", "store" );
                StoreEntry e = StoreProvider.Instance.GetStoreEntryByInAppID( "SWStore.Constellations" );
                s = s.Replace( "%price%", e.SellPrice );
                return s;
            }

            if ( facts.Count > 0 ) {
                float f = UnityEngine.Random.value;
                int i = (int)( f * ( facts.Count -1 ) + 0.5f );
                return facts[i];
            }
            return "FACTS_NOT_AVAILABLE";
        }

        void InfoCameraUserAction(){
            infoCameraLastActionTime = Time.realtimeSinceStartup;
        }

        public bool CameraAnimationProcessing {
			get {
                return infoCamera != null ? infoCamera.IsAnimating : false;
			}
		}

		// удобно, не надо проверять что в _iObject в каждом месте
		private void UpdateCurrentObject() {
			if (infoCamera == null) {
				infoCamera = SkyCore.infoCamera;
				infoCamera.infoCameraUserAction += InfoCameraUserAction;
                // Fires when the info camera finishes zooming in and lets the panel appear, then
                // repeats the current section to listeners.
                infoCamera.infoCameraZoomedIn += delegate
				{
                    if (ShowPanelOnCameraAnimationDone != null) ShowPanelOnCameraAnimationDone();
                    Debug.Log("UpdateCurrentObject: "+_infoMode);
                    // Uses the same four-character prefix stripping as OnInfoItemOpen; the empty mode of the
                    // object view is passed on as null, as for no mode.
                    if (OnInfoModeChanged != null) OnInfoModeChanged(string.IsNullOrEmpty(_infoMode) ? null : _infoMode.Substring(4));
				};
			}
			
			if (interfaceScript == null) {
				interfaceScript = SkyCore.interfaceScript;
			}
			
			if (_iObject == null) {
                _iObject = (IInfoObject)SkyCore.selection.GetSelectedObject;
			}
		}

		/// <summary>
		/// Replaces every %%KEY%% marker with Localize(KEY) and returns each KEY without its
		/// "_TAG_NAME" suffix; e.g. "%%MASS_TAG_NAME%%" is replaced by the localized MASS_TAG_NAME
		/// and adds "MASS". The scan resumes after the inserted text, and an unclosed marker ends
		/// it.
		/// </summary>
		private List<string> TranslateFiguresHTML(ref string htmlString ) {
            const string tag_start = "%%";
			const string tag_end = "%%";
			const string tag_suffix = "_TAG_NAME";
			
			int index = 0;
			
			List<string> tagNames = new List<string>();
			while(true) {
				int tag_start_index = htmlString.IndexOf(tag_start, index);
				if(tag_start_index == htmlString.Length || tag_start_index== -1 ) return tagNames;
				int tag_end_index = htmlString.IndexOf(tag_end, tag_start_index+tag_start.Length);
				
				if(tag_end_index == htmlString.Length || tag_end_index== -1) break;
				
				string searchString = htmlString.Substring(tag_start_index, tag_end_index-tag_start_index +tag_end.Length);
				
				string insertString = Localization.Localize(searchString.Substring(tag_start.Length, searchString.Length - 2*tag_start.Length)); 
				
				tagNames.Add(searchString.Substring(tag_start.Length, searchString.Length - 2*tag_start.Length-tag_suffix.Length) );
				htmlString = htmlString.Replace(searchString, insertString);
				index = tag_start_index+insertString.Length;
			}
			return tagNames;
		}
		
		/// <summary>
		/// Wiki and Gallery count only while Evrerel's reachability reports a network; otherwise
		/// they fall past their checks and return false. Missions counts whenever the list is
		/// non-null, even when it is empty.
		/// </summary>
		private bool IsInfoItemAvailable(string itemIdentifier){
			if(itemIdentifier == "Object") return true;
			
			if(itemIdentifier == "GenInfo") return !string.IsNullOrEmpty(generalInfoBody);
			
			if(itemIdentifier == "Figures") return figuresKeys.Count > 0;
			
			if(itemIdentifier == "Myth") return !string.IsNullOrEmpty(mythBody);

			if(itemIdentifier =="Wiki" && Evrerel.Network.Reachability.NetworkReachability != NetworkReachability.NotReachable) return Application.internetReachability != NetworkReachability.NotReachable && !string.IsNullOrEmpty(wikiUrlString);
            
			if(itemIdentifier == "Gallery" && Evrerel.Network.Reachability.NetworkReachability != NetworkReachability.NotReachable){
				return galleryDescription != null && galleryDescription.Count > 0; 			
			}
		
			if(itemIdentifier == "Interior") return !string.IsNullOrEmpty(interiorBody);
		
			if(itemIdentifier == "Atlas") return _iObject.AtlasAvailability;
			
			if(itemIdentifier == "Missions") return missionTags != null;
						
			return  false; 
		}
		
		
        /// <summary>
        /// The order here is the order of availableItems.
        /// </summary>
        private string[] totalItems = new string[] { "Object", "GenInfo", "Figures", "Myth", "Missions", "Interior", "Atlas", "Gallery", "Wiki" };

        public List<string> availableItems = new List<string>();		
		/// <summary>
		/// Clears the list first, so a null object yields no sections; the null check also guards
		/// the Atlas test, which reads _iObject.
		/// </summary>
		private void UpdateAvailableItems(){
			availableItems.Clear();
			
			if(_iObject == null) return;
			
			foreach(string item in totalItems){
				if(IsInfoItemAvailable(item)) availableItems.Add(item);
			}
		}

		/// <summary>
		/// Localize returns the key itself when it finds no entry, which is how a missing tag is
		/// detected here. Only then are server data tried, and a null, empty or echoed key leaves
		/// the URL empty.
		/// </summary>
		private void UpdateWikiLink() {
			wikiUrlString = string.Empty;
			if (_iObject == null) 
				return;
			
			string key = "wiki_" + _iObject.tag; // ключи в строке с Tag строчными
            string wikiSuffix = Localization.Localize(key, "info");
			
			if (key == wikiSuffix)  // если не нашли в Tag ключ - делаем специальную обработку 
				wikiSuffix = UpdateGenWikiLinkForServerObject();
                
            if(!string.IsNullOrEmpty(wikiSuffix) && key!= wikiSuffix){
                wikiUrlString = wikiSuffix;
            }
		}
        						
        /// <summary>
        /// Planets and non-solar objects have no server entry and give null; other solar objects
        /// use descriptionURL from the elliptical-object database.
        /// </summary>
        string UpdateGenWikiLinkForServerObject() {
			SolarObject obj = _iObject as SolarObject;
            if (obj == null || obj.type == SkyObjectType.Planet)
                return null;
			
			EllipticalObject elObj = ObjectsDB.GetElliptical(obj.id);
			if (elObj == null)
				return null;
            
			return elObj.descriptionURL;
        }
				
		/// <summary>
		/// Falls back to server text when the key is missing or the entry is empty; a null from the
		/// server keeps the body empty.
		/// </summary>
		private void UpdateGenInfo(){
		    generalInfoBody = string.Empty;
			if (_iObject == null) 
				return;
			
			string key = "info_" + _iObject.tag; // ключи в строке с Tag строчными
            string genInfoBody = Localization.Localize(key, "info");

            if (key == genInfoBody || genInfoBody.Length == 0) { // если не нашли в Tag ключ - обращаемся на сервер
                genInfoBody = UpdateGenInfoForServerObject();
                if (genInfoBody == null) 
					return;
            }
			generalInfoBody = genInfoBody;
		}

        string UpdateGenInfoForServerObject() {
			SolarObject obj = _iObject as SolarObject;
            if (obj == null || obj.type == SkyObjectType.Planet)
                return null;
			
			EllipticalObject elObj = ObjectsDB.GetElliptical(obj.id);
			if (elObj == null)
				return null;
            
			return elObj.info;
        }

        /// <summary>
        /// The locals shadow the fields, which is why the fields are written through this. A
        /// missing link key gives an empty link, not the echoed key.
        /// </summary>
        void UpdateMyth() {
			this.mythBody = string.Empty;
			if (_iObject == null) 
				return;

                string key = "legend_" + _iObject.tag; // ключи в строке с Tag строчными
                string mythBody = Localization.Localize(key, "info");
                if (key == mythBody || mythBody.Length == 0)
                    return;
            
            string mythLinkKey = "legend_link_" + _iObject.tag;
            string mythLink = Localization.Localize(mythLinkKey, "info");
            if (mythLinkKey == mythLink || mythLink.Length == 0)
                mythLink = string.Empty;

           	this.mythBody = mythBody;
            this.mythLink = mythLink;
        }
        
        public List<string> figuresKeys = new List<string>();
        public List<string> figuresValues = new List<string>();
        
        /// <summary>
        /// Reads StreamingAssets/HTML/Info/figures_&lt;kind&gt;.html with one key per line,
        /// stopping at the first empty line. Labels come from "&lt;key&gt;_TAG_NAME" in "infotags"
        /// and values from the object, so figuresKeys and figuresValues match by index.
        /// </summary>
        void UpdateFigures() {
            figuresBody = string.Empty;
            figuresKeys.Clear();
            figuresValues.Clear();
            if (_iObject == null) 
				return;
			
			string kind = _iObject.GetFiguresKind();
            
			string figuresPath = Path.Combine(Application.streamingAssetsPath, 
                                      Path.Combine("HTML",
                                      Path.Combine("Info",
                                      "figures_" + kind + ".html")));
			
			string figuresBodyAll = Utils.LoadTextFromStreamingAssets(figuresPath);
				
			if(figuresBodyAll != null){
				using (StringReader reader = new StringReader(figuresBodyAll)) {
					string key;
					while (!string.IsNullOrEmpty(key = reader.ReadLine())) {
						string val = _iObject.GetValueForKey(key);
						figuresKeys.Add(Localization.Localize(key+"_TAG_NAME", "infotags"));
						figuresValues.Add(val);
					}
				}
			}
        }
    
        public List<string> facts = new List<string>();
        /// <summary>
        /// Each identifier yields keys numbered from 01 in two digits, e.g. fact_moon_01,
        /// fact_moon_02; the first key that echoes back unlocalized ends that identifier.
        /// </summary>
        void UpdateFacts() {
            facts.Clear();
            if(_iObject == null) return;
			string[] factsIdentifiers = _iObject.GetFactsIdentifiers();
			
			foreach(string factID in factsIdentifiers){
                int factIndex = 1;
                while (true) {
					string key = string.Format("fact_{0}_{1:00}", factID, factIndex);
                    string fact = Localization.Localize(key, "info");
                    if (key == fact)
                        break;
                    facts.Add(fact);
                    factIndex++;
                }
			}
        }
        
		/// <summary>
		/// Gallery availability depends on galleryDescription, so the section list is rebuilt when
		/// the gallery provider reports new data.
		/// </summary>
		void GalleryUpdated( string objectGalleryName ){
				UpdateAvailableItems();
				if(_infoView != null) _infoView.PopulateGallery();
		}
        
		void UpdateGallery() {
			if (_iObject == null) return;
			
			string name = _iObject.galleryTag;
			// Assigns the callback rather than adding it, so only this handler is kept on the
			// gallery provider.
			GalleryProvider.Instance.galleryUpdated = GalleryUpdated;
			GalleryProvider.Instance.UpdateGallery( name );
		}
		
		void UpdateInterior() {

			interiorBody = string.Empty;
			if (_iObject == null) 
				return;
			
			string key = "interior_" + _iObject.tag; // ключи в строке с Tag строчными
			string body = Localization.Localize(key, "info");
			if (key == body || body.Length == 0) // если не нашли в Tag ключ - не выводим интерьер
				return;
			
			interiorBody = body;
		}
		
		void UpdateMissions(){
			missionTags = null;
			if(_iObject == null) return;
			missionTags = _iObject.Missions;				
		}

		void UpdateAtlas(){
		}

		
		/// <summary>
		/// Pops both stacks together and restores the previous object with its section. Returns
		/// false, with the current object and mode nulled, once the stack is empty. Calling it on
		/// an empty stack throws, because RemoveAt gets -1.
		/// </summary>
		public bool RemoveInfoObject(){
			_iObjects.RemoveAt(_iObjects.Count-1);
			_infoModes.RemoveAt(_infoModes.Count-1);
					
			if (_iObjects.Count == 0){
				// бекаем в корень...
				Debug.Log("_IObject set to NULL");
				_iObject = null;
				_infoMode = null;
				return false;
			}
			
			IInfoObject o = _iObjects[_iObjects.Count-1];
            Debug.Log("Change infoObject to " + o.Title);
            _iObject = o;
			_infoMode = _infoModes[_infoModes.Count-1];

			if(OnChangeInfoObject != null) OnChangeInfoObject(o);
				 
			return true;
		}
		
		/// <summary>
		/// Pushes the selected object with the object view as its section; section data is not
		/// rebuilt here.
		/// </summary>
		public void AddInfoObject(){
			IInfoObject o = NextInfoObject;
			
            Debug.Log("Change infoObject to " + o.Title);
			_iObjects.Add(o);
			_infoModes.Add(string.Empty);
			_iObject = o;
						
            if(OnChangeInfoObject!=null) OnChangeInfoObject(o);		
		} 
		

        /// <summary>
        /// Keeps the full identifier in the mode stack but passes listeners the part after the
        /// first four characters, e.g. "MenuMyth" becomes "Myth"; null is passed on as null.
        /// </summary>
        void OnInfoItemOpen(string infoItem) {
			Debug.Log("InfoProvider OnInfoItemOpen " + infoItem);
			_infoMode = infoItem;
			_infoModes[_infoModes.Count-1] = _infoMode;

			if(infoItem != null) infoItem = infoItem.Substring(4);
			
            if(OnInfoModeChanged!=null) OnInfoModeChanged(infoItem);
		}

		/// <summary>
		/// Constellations open the constellations store item; every other object opens the planets
		/// upgrade.
		/// </summary>
		public void OpenStore(){
			string s = string.Empty;
			if( _iObject is Constellation ){
				s = "SWStore.Constellations";
			} else{
				s =  "SWStore.PlanetsUpgrade";
			}
			if(!string.IsNullOrEmpty(s)) interfaceScript.OpenStoreFromInfo(s);
		}
		
		public void AtlasItemSelected(FeatureData item){
            Debug.Log(item.name + " " + item.lon + " " + item.lat + " " + item.drawSize);
            // A quarter of the feature's drawSize is used as the zoom value.
            infoCamera.SetRotationAndZoom(item.lon, item.lat, item.drawSize * 0.25f);
		}
		
		public void MissionItemSelected(string itemTag){
			Debug.Log("Missionitem selected: " + itemTag);
			// Every mission object with a matching tag is selected in turn and reported, so if
			// several match, the last one stays selected.
			SkyCore.objects.missionObjects.ForEach(delegate(MissionSolarObject obj) {
                if(obj.tag == itemTag){
					SkyCore.selection.Unselect();
					SkyCore.selection.SetSelectedObject(obj);
					if(OnSelectObject != null)  OnSelectObject(obj);
				}
			});
		} 
		
	    
		/// <summary>
		/// Returns null in the object view and for objects without missions; otherwise it returns
		/// only the mission objects that have a game object in the current solar scene.
		/// </summary>
		public List<SkyObject> GetCaptionedObjects(){
			List<SkyObject> res = null;
			if(string.IsNullOrEmpty(_infoMode)){ // info mode = object 
				Debug.Log("InfoMode is null or empty");
				return res;
			}
			
			SolarObject solar = _iObject as SolarObject;
			if(solar!= null  && missionTags !=null && missionTags.Count > 0){
				res = new List<SkyObject>();
				
				SkyCore.objects.missionObjects.ForEach( delegate( MissionSolarObject obj) {
					if(SkyCore.solar.gameObjects.Exists (delegate(SolarGameObject x) {
										return x.solarObject == obj;
											} )){
											
						res.Add(obj);
					}					
				});
				return res;
			}
			Debug.Log("GetCaptionedObjects returns null");
			return null;
		}
		
		public Vector3D GetCaptionedObjectDirection(SkyObject obj){
			Constellation c = _iObject as Constellation;
			if(c != null){
				// The Constellations scene object is looked up once and cached; graphs are keyed
				// by constellation, and obj must be a Star for the cast.
				if(constellations == null) constellations = GameObject.Find("Constellations").GetComponent<ConstellationsScript>();
				if(constellations != null && constellations.starGraphs.ContainsKey(c)){
					StarGraph g = constellations.starGraphs[c];
                    return g.GetStarPos((Star)obj) - SkyCore.skyViewer.ObserverCameraPosition + SkyCore.navigator.GetObserverPosition();
				}
			} 
			SolarObject solar = _iObject as SolarObject;
			if(solar!= null  && missionTags !=null && missionTags.Count > 0){
				return obj.direction;
			}
			return Vector3D.zero;
		}
		
		public int IsCloserCaptionedObject(SkyObject obj1, SkyObject obj2) {
            // Both sides use the same camera-relative offset and squared length, which keeps the
            // order without a square root; the -1/0/1 result suits List.Sort as a Comparison.
            double d1 = (obj1.position - SkyCore.skyViewer.ObserverCameraPosition + SkyCore.navigator.GetObserverPosition()).sqrMagnitude;
            double d2 = (obj2.position - SkyCore.skyViewer.ObserverCameraPosition + SkyCore.navigator.GetObserverPosition()).sqrMagnitude;
            if(d1 == d2) return 0;
			else if(d1 < d2) return -1;
			return 1;
        }

		public bool IsMarsOrMission {
			get {
				// Reads _iObject without a null check, so a current object must be set before this
				// is read.
				return (_iObject.tag == "Mars" || _iObject as MissionSolarObject != null);
			}
		}
    }
}
