/*
 * Drives the information panel for the currently selected object. It has a navigation bar with
 * back and share buttons, a scrolling menu of sections, a short-fact strip, and a slider panel
 * that slides in to show the chosen section's content. Awake looks up the child controls and hooks
 * their events, Start creates the info button, and Prepare reloads everything from the shared
 * InfoProvider each time an object is shown. Menu clicks go through OnButtonClick into
 * MenuButtonClicked, which picks the content object and moves sliderState between its hidden,
 * closed and opened states. OnLayout runs each layout pass, advances the animations and places
 * every part from the slider, fact and appearance progress values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Sprite = Evrerel.Interface.Sprite;
using Evrerel.Space.Planets;

namespace Evrerel.StarWalk
{
    public class InfoView : Panel
    {
        /// <summary>
        /// Callback type for OnInfoItemOpen; it receives the clicked menu name, or null when the
        /// back button leaves the current object.
        /// </summary>
        public delegate void OnInfoItemOpenDelegate(string infoItem);

        /// <summary>
        /// Height of one menu entry; MenuLayout adds a 2-unit gap after each entry except the last.
        /// </summary>
        private const int menuItemHeight = 50;
        private const float animationDuration = 0.3f;
        /// <summary>
        /// How long after the provider's last camera action the short facts stay hidden;
        /// ShortFactsLayout compares it against realtimeSinceStartup.
        /// </summary>
        private const float infoTouchTimeLimit = 2.0f; // seconds
        private const float sliderPanelOpenBorderLandscape = 58.0f;
        private const float sliderPanelOpenBorderPortrait = 88.0f;

        /// <summary>
        /// Invoked with the menu name before a section becomes selected, and with null from the
        /// back button's fade-out handler.
        /// </summary>
        public OnInfoItemOpenDelegate OnInfoItemOpen;

        /// <summary>
        /// Arrow rotations in degrees around the z axis for the selected menu entry; OnLayout sets
        /// 0/180 in landscape and 270/90 in portrait, and Update applies them.
        /// </summary>
        private float arrowAngleClosed;
        private float arrowAngleOpened = 180.0f;
        /// <summary>
        /// Amount by which the slider and the portrait menu overlap the navigation bar; OnLayout
        /// subtracts it when sizing and placing those panels.
        /// </summary>
        public float BorderOverlay;
        private bool wikiLoaded = false;
        private Control navigationBar;
        private Control sliderPanel;
        private Control sliderLandscape;    
        private Control sliderPortrait;      
        private Control menuPanel;    
        private Control menuLandscape;    
        private Control menuPortrait; 
        private Control slideButtonView;
        private Control mainView;
        private Control mainLandscape;
        private Control mainPortrait;
        private Control factView;
        private InfoCaptions infoCaptions;
        private InteriorView interiorView;
        private DynamicButton infoButton;
        private ScrollView menuScrollView;
        private SpriteText navigationTitle;
        private Sprite factShadow;
        private GameObject activeSliderGameObject;
        /// <summary>
        /// Slider edge offsets blended by SliderLayout: at switchAnimation.Current 0 the edge sits
        /// at sliderPosBegin, at 1 at sliderPosEnd. 0 means fully open, minus the slider's size
        /// means fully off screen.
        /// </summary>
        private float sliderPosBegin;
        private float sliderPosEnd;
        /// <summary>
        /// 0 to 1 measure of how far the slider covers the fact strip; ShortFactsLayout limits the
        /// strip to 1 - sliderProgress.
        /// </summary>
        private float sliderProgress;
        private GalleryVList galleryVList;
        private BigGalleryView bigGalleryView;
        private TextList genInfoList;
        private TextList interiorList;
        private TextList mythList;
        private TableList tableList;
        private Control atlasView;
        private Control missionView;
        private ClippingPanel clippingPanel;
        private WebView webWiki;
        private SpriteText factText;
        /// <summary>
        /// Product of the panel's own appearance state and switchObjectAnimation.Current. OnLayout
        /// scales the off-screen offsets by (_appearanceProgress - 1), so 1 puts the parts in place
        /// and 0 pushes them out by their full size.
        /// </summary>
        private float _appearanceProgress;

        private Button slideButton;

        /// <summary>
        /// Name of the selected menu child, for example "MenuGallery". UpdateOnEnabled and DidClose
        /// reset it to the empty string. Clicking the selected name again toggles the slider
        /// instead of reselecting.
        /// </summary>
        private string selectedItem;
        /// <summary>
        /// Selection before the latest click; MenuButtonClicked hides the slider without animation
        /// when this is the empty string.
        /// </summary>
        private string prevItem;

        /// <summary>
        /// Rest states HIDDEN, CLOSED and OPENED plus transitions such as CLOSE2OPEN; the animation
        /// OnFinish handlers set the rest state when a move ends.
        /// </summary>
        private SliderState sliderState;

        private Button backButton;

        /// <summary>
        /// 1 when the fact strip is fully shown and 0 when fully hidden; ShortFactsLayout only
        /// starts a fact animation from exactly 0 or exactly 1.
        /// </summary>
        private float factProgress = 1.0f;

        private List<WebView> webViewList = new List<WebView>();

        private AnimatedFloat switchAnimation = new AnimatedFloat();
        private AnimatedFloat factAnimation = new AnimatedFloat();
        private AnimatedFloat switchObjectAnimation = new AnimatedFloat();

        /// <summary>
        /// Visible menu entries keyed by their index in infoProvider.availableItems, so the sorted
        /// keys give the provider's order regardless of the children's order in the scroll view.
        /// </summary>
        private SortedDictionary<int, GameObject> menuDict = new SortedDictionary<int, GameObject>();

        /// <summary>
        /// Panel size at the last full relayout; OnLayout redoes the anchoring only when the size
        /// differs.
        /// </summary>
        private Vector2 infoSize = Vector2.zero;
        private InfoProvider infoProvider = InfoProvider.Instance;

        public InfoView()
            : base()
        {
        }

        #region Built-in callbacks

        /// <summary>
        /// Runs after Awake has found navigationBar and the other children that DoInit uses.
        /// </summary>
        void Start()
        {
            DoInit();
            OnEnableImplEvrerel();
        }

        void DoInit()
        {
            // Both ends are 1, so switchObjectAnimation sits at 1 and does not reduce
            // _appearanceProgress.
            switchObjectAnimation.StartAnimation(1, 1, Curve.Linear);

            // Create infoButton & style it
            infoButton = (DynamicButton)InterfaceScript.CreateButton("InfoButton", anchor.CENTER, anchor.MIN_SIDE,
                transform, OnButtonClick);
            // Starts invisible; Update fades it in only when its conditions hold.
            infoButton.SetAlpha(0.0f, true);
            infoButton.interfaceAnimationSpeed = 10.0f;
            infoButton.gameObject.transform.ChangeStyleRecursively(Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

            backButton = navigationBar.GetChild<Button>("BackButton");
            // Leaves the current object: the panel fades out, then either closes or returns to the
            // previous object once the camera is done.
            backButton.OnButtonClick = delegate(Button a)
            {
                // Ignored while the slider, the fade or the camera animation is running, so a
                // second press cannot start a transition on top of another.
                if (switchObjectAnimation.Processing || switchAnimation.Processing || infoProvider.CameraAnimationProcessing)
                    return;

                Audio.PlayClick();

                // Runs when the fade-out finishes; StartAnimation(0, 1, ...) is the same fade-out
                // the info button starts.
                switchObjectAnimation.OnFinish = delegate()
                {
                    OnInfoItemOpen(null);
                    // false means there is no earlier object to return to, so the panel closes.
                    // Otherwise ShowPanel is queued to fade back in after the camera move, and
                    // Prepare reloads the data from the provider.
                    if (!infoProvider.RemoveInfoObject())
                    {
                        Opened = false;
                    }
                    else
                    {
                        infoProvider.ShowPanelOnCameraAnimationDone += ShowPanel;
                        Prepare();
                    }
                    // Cleared so later uses of switchObjectAnimation, such as Prepare's reset, do
                    // not run this handler again.
                    switchObjectAnimation.OnFinish = null;
                };
                switchObjectAnimation.StartAnimation(0, 1, Curve.NonLinear, animationDuration);
            };

            Button shareButton = navigationBar.GetChild<Button>("ShareButton");
            shareButton.OnButtonClick = delegate(Button a)
                {
                    Audio.PlayClick();
                    // Shares the object's title through the interface script's share action.
                    SkyCore.interfaceScript.Share(InterfaceScript.ShareItemTypes.Activity, infoProvider.Title, null);
                };

            navigationBar.SetActive(true);
        }

        /// <summary>
        /// Registers this view with the provider, looks up every child control, adds shadow prefabs
        /// and hooks button and list events. It ends by calling infoProvider.Init with this view.
        /// </summary>
        public override void Awake()
        {
            infoProvider.MainInfoView = this;
            base.Awake();

            infoCaptions = GetChild<InfoCaptions>("InfoCaptions");

            infoCaptions.SetProvider(infoProvider);

            SkyCore.selection.infoCaptions = infoCaptions;

            interiorView = GetChild<InteriorView>("InteriorView");
            interiorView.ownerView = this;
            interiorView.SetProvider(infoProvider);

            navigationBar = GetChild<Control>("NavigationBar");
            navigationBar.GetComponent<NavigationBar>().ForceInit();

            navigationTitle = navigationBar.transform.Find("InfoTitle").GetComponent<SpriteText>();

            // Each shadow prefab is parented to its panel and placed at local z 100.
            GameObject shadow = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/PanelShadowVertical"));
            shadow.transform.parent = navigationBar.gameObject.transform;
            shadow.transform.localPosition = new Vector3(0, 0, 100);

            menuPanel = GetChild<Control>("PanelMenu");
            menuScrollView = menuPanel.GetChild<ScrollView>("MenuScrollView");

            menuLandscape = menuPanel.GetChild<Control>("BackViewLandscape");

            shadow = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/PanelShadow"));
            shadow.transform.parent = menuLandscape.gameObject.transform;
            shadow.transform.localPosition = new Vector3(0, 0, 100);

            menuPortrait = menuPanel.GetChild<Control>("BackViewPortrait");

            shadow = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/PanelShadowVertical"));
            shadow.transform.parent = menuPortrait.gameObject.transform;
            shadow.transform.localPosition = new Vector3(0, 0, 100);

            factView = GetChild<Control>("FactView");

            shadow = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/PanelShadowVertical"));
            shadow.transform.parent = factView.gameObject.transform;
            shadow.transform.localPosition = new Vector3(0, 0, 100);
            // The fact shadow is turned 180 degrees and anchored to the strip's max side. Its min
            // y border value moves to the max y border, and min y becomes 0.
            shadow.transform.localEulerAngles = new Vector3(0, 0, 180);

            factShadow = shadow.GetComponent<Sprite>();
            factShadow.Anchor = new anchor[] { anchor.BOTH_SIDE, anchor.MAX_SIDE };
            factShadow.BorderMax.y = factShadow.BorderMin.y;
            factShadow.BorderMin.y = 0;

            factText = factView.GetChild<SpriteText>("text");
            // Tapping the facts shows another fact, or runs the unlock flow when the object is
            // locked.
            factView.gameObject.GetComponent<Button>().OnButtonClick +=
                delegate(Button a)
                {
                    if (infoProvider.ObjectLocked())
                    {
                        OnUnlockClick(factView);
                        return;
                    }
                    factText.Text = infoProvider.GetFact();
                };

            sliderPanel = GetChild<Control>("PanelSlider");

            sliderLandscape = sliderPanel.GetChild<Control>("BackViewLandscape");
            sliderPortrait = sliderPanel.GetChild<Control>("BackViewPortrait");  
            slideButtonView = sliderPanel.GetChild<Control>("SlideButtonView");
            slideButtonView.DesignSize = Vector2.zero;
            mainView = sliderPanel.GetChild<Control>("MainView");
            mainLandscape = mainView.GetChild<Control>("BackViewLandscape");
            mainPortrait = mainView.GetChild<Control>("BackViewPortrait");
            slideButton = slideButtonView.GetChild<Button>("SlideButton");
            clippingPanel = mainView.GetChild<ClippingPanel>("GalleryListClippingPanel");

            // Toggles only between the two rest states; presses during a transition or while
            // HIDDEN do nothing.
            slideButton.OnButtonClick = 
                delegate(Button a)
                {
                    if (sliderState == SliderState.OPENED)
                    {
                        CloseSlider(true);
                    }
                    else if (sliderState == SliderState.CLOSED)
                    {
                        OpenSlider(true);
                    }
                };

            Transform listItems = menuScrollView.transform;
            // Every child whose name starts with "Menu" routes its click through OnButtonClick,
            // which dispatches by button name.
            foreach (Transform t in listItems)
            {
                GameObject child = t.gameObject;
                if (child.name.StartsWith("Menu"))
                {
                    child.GetComponent<Button>().OnButtonClick += OnButtonClick;
                }
            }

            genInfoList = mainView.GetChild<TextList>("TextList");
            mythList = mainView.GetChild<TextList>("MythList");
            tableList = mainView.GetChild<TableList>("TableList");
            interiorList = mainView.GetChild<TextList>("InteriorList");

            // A click on a list item sends its own section name. While that list is shown, the
            // name equals selectedItem, so OnButtonClick toggles the slider.
            genInfoList.OnItemClickAction += delegate() { OnButtonClick("MenuGenInfo"); };
            mythList.OnItemClickAction += delegate() { OnButtonClick("MenuMyth"); };
            tableList.OnItemClickAction += delegate() {  OnButtonClick("MenuFigures"); };
            interiorList.OnItemClickAction += delegate() { OnButtonClick("MenuInterior"); };

            webWiki = mainView.GetChild<WebView>("WebWiki");
            webViewList.Add(webWiki);

            // Each web view is initialised, hidden and deactivated until the wiki section is
            // chosen.
            foreach(WebView w in webViewList)
                WebViewInit(w);

            galleryVList = mainView.GetChild<GalleryVList>("GalleryList");
            galleryVList.infoProvider = infoProvider;
            galleryVList.SetActive(false);

            // Atlas and mission views are created from prefabs under mainView, which makes them
            // slider content that UpdateSliderActiveView switches on and off.
            atlasView = ((GameObject)Instantiate(Resources.Load("Prefabs/Interface/Info/Atlas/AtlasView"))).GetComponent<Control>();
            atlasView.transform.parent = mainView.transform;
            atlasView.SetActive(false);

            atlasView.GetComponent<AtlasView>().SetAtlasProvider(AtlasProvider.Instance);
            // Choosing an atlas feature closes the slider to the button strip and hands the
            // feature to the provider; the mission view below works the same way.
            atlasView.GetComponent<AtlasView>().OnAtlasItemSelected += delegate(FeatureData item)
                {
                    CloseSlider(true);
                    infoProvider.AtlasItemSelected(item);
                };

            missionView = ((GameObject)Instantiate(Resources.Load("Prefabs/Interface/Info/MissionView"))).GetComponent<Control>();
            missionView.transform.parent = mainView.transform;
            missionView.SetActive(false);

            missionView.GetComponent<MissionView>().OnMissionItemSelected += delegate(string item)
            {
                CloseSlider(true);
                infoProvider.MissionItemSelected(item);
            };

            bigGalleryView = GetChild<BigGalleryView>("BigGallery");

            // The big gallery is optional; every use in this class checks it for null.
            if (bigGalleryView != null)
                bigGalleryView.SetActive(false);

            // Places the fact strip once before the first OnLayout pass.
            ShortFactsLayout();
            menuPanel.SetActive(true);
            sliderPanel.SetActive(true);
            infoProvider.Init(this);
        }

        /// <summary>
        /// Called once per web view from Awake.
        /// </summary>
        private void WebViewInit(WebView wv)
        {
            wv.Init();
            wv.SetVisibility(false);
            wv.SetActive(false);
        }

        /// <summary>
        /// Handles per-frame state that layout does not cover: info button visibility, web view
        /// visibility, and the menu entry colours and arrows.
        /// </summary>
        void Update()
        {
            // The info button shows only when the provider asks for it, the missions view is the
            // slider content, and the slider is CLOSED or HIDDEN. Its alpha scales with the
            // object-switch fade.
            infoButton.SetAlpha(infoProvider.ShowInfoButton && activeSliderGameObject == missionView.gameObject && (sliderState == SliderState.CLOSED || sliderState == SliderState.HIDDEN) ? (1.0f * switchObjectAnimation.Current) : 0.0f);
            // Clicks are accepted only once the button is more than half visible.
            infoButton.MouseControl = infoButton.alpha > 0.5f;
            // Stays active while either the target or the current alpha is nonzero, so a fade-out
            // can finish before the object is deactivated.
            infoButton.SetActive(infoButton.TargetAlpha != 0.0f || infoButton.alpha != 0.0f);
            // Caps the caption width at 100 units less than the panel width.
            infoButton.WidthLimit = get_size().x - 100f;
            if (infoProvider.ShowInfoButton)
            {
                infoButton.CaptionText = infoProvider.InfoButtonCaption;
            }

            // Web content is switched off whenever the slider does not show it.
            if (sliderState == SliderState.HIDDEN || sliderState == SliderState.CLOSED)
            {
                foreach (WebView w in webViewList)
                    w.SetActive(false);
            }

            // set wiki related web view visibility value
            foreach (WebView w in webViewList)
                w.SetVisibility(w.gameObject.activeInHierarchy && (bigGalleryView != null && !bigGalleryView.gameObject.activeInHierarchy));

            // Colours every menu entry's sprites with the selected or unselected tag; the "locked"
            // badge keeps its own colour.
            Transform panelListItems = menuScrollView.transform;
            foreach (Transform t in panelListItems)
            {
                GameObject child = t.gameObject;

                if (child.name.StartsWith("Menu"))
                {
                    foreach (Transform childC in child.transform)
                    {
                        SpriteBase c = childC.GetComponent<SpriteBase>();

                        if (c == null || c.name == "locked")
                            continue;

                        c.colorTag = (child.name == selectedItem) ? "infoSelectedSectionTextColor" : "infoUnselectedSectionTextColor";
                        if (c.name == "arrow")
                        {
                            if (child.name == selectedItem)
                            {
                                // The selected entry's arrow points to the opened angle while the
                                // slider is OPENED or moving toward it, and to the closed angle
                                // otherwise.
                                c.transform.rotation = Quaternion.AngleAxis((sliderState == SliderState.OPENED
                                    || sliderState == SliderState.HIDE2OPEN || sliderState == SliderState.CLOSE2OPEN) ? arrowAngleOpened : arrowAngleClosed, Vector3.forward);
                            }
                            // Only the selected entry's arrow is visible.
                            c.alpha = (child.name == selectedItem) ? 1 : 0;
                        }
                        if (c != null && c.colorTag != null && c.colorTag.Length != 0)
                        {
                            // Resolves the tag to a colour on every frame, so a style change shows
                            // without a relayout.
                            c.color = Styles.Instance.ColorByKey(c.colorTag);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Reloads the panel for the provider's current object. It resets the fades and the slider,
        /// refreshes provider data and captions, logs an analytics event, and fills every section
        /// through UpdateOnEnabled.
        /// </summary>
        public void Prepare()
        {
            // An inactive panel is shown without the object-switch fade by pinning
            // switchObjectAnimation at 1.
            if(!gameObject.activeSelf)
                switchObjectAnimation.StartAnimation(1, 1, Curve.Linear);

            // Makes the wiki URL load again the next time the wiki section is chosen.
            wikiLoaded = false; 

            infoProvider.UpdateData();

            infoCaptions.RecreateCaptions();

            FlurryAgent.Instance.logEvent("Info open", new Dictionary<string, string> 
            { {"object", infoProvider.Tag}
            });

            // The facts start fully shown and the slider fully off screen. The offset is minus the
            // slider's width in landscape and minus its height in portrait.
            factProgress = 1.0f;
            sliderState = SliderState.HIDDEN;

            if (UnityEngine.Screen.width > UnityEngine.Screen.height)
                sliderPosBegin = sliderPosEnd = -sliderPanel.get_size().x;
            else
                sliderPosBegin = sliderPosEnd = -sliderPanel.get_size().y;

            // HideSlider without animation records CLOSE2HIDE, since the state is not OPENED, and
            // its finish handler returns the state to HIDDEN.
            HideSlider(false);
            UpdateOnEnabled ();
        }

        /// <summary>
        /// The big gallery is closed whenever the panel starts opening.
        /// </summary>
        public override void WillOpen()
        {
            base.WillOpen();
            if (bigGalleryView != null)
                bigGalleryView.SetActive(false);
        }

        /// <summary>
        /// Copies provider data into every section and rebuilds the menu. It then selects the
        /// provider's requested section, or else the first available one.
        /// </summary>
        private void UpdateOnEnabled()
        {
            Transform listItems = menuScrollView.transform;
            // The object entry shows the 3D icon or the alternative icon, depending on
            // infoProvider.Allowed3D.
            Transform menuObject = listItems.Find("MenuObject");
            Button menuButton = menuObject.GetComponent<Button>();        
            if (menuButton != null)
            {
                SpriteBase spriteNo3D = menuButton.GetChild<SpriteBase>("iconNo3D", false);
                SpriteBase sprite3D = menuButton.GetChild<SpriteBase>("icon", false);
                sprite3D.SetActive(infoProvider.Allowed3D);
                spriteNo3D.SetActive(!infoProvider.Allowed3D);
            }

            genInfoList.Text = infoProvider.generalInfoBody;
            genInfoList.Copyright = string.Empty;
            interiorList.Text = infoProvider.interiorBody;
            interiorList.Copyright = string.Empty;
            mythList.Text = infoProvider.mythBody;
            mythList.Copyright = infoProvider.mythLink;
            tableList.UpdateTable(infoProvider.figuresKeys, infoProvider.figuresValues);

            // Atlas and mission views are activated only for their Prepare call and left inactive;
            // UpdateSliderActiveView turns them on when they are selected.
            if (atlasView)
            {
                if (infoProvider.availableItems.Contains("Atlas"))
                {
                    atlasView.SetActive(true);
                    atlasView.GetComponent<AtlasView>().Prepare(infoProvider.Tag, infoProvider.Radius);
                    atlasView.SetActive(false);
                }
                else
                {
                    atlasView.SetActive(false);
                }
            }

            if (missionView)
            {
                if (infoProvider.availableItems.Contains("Missions"))
                {
                    missionView.SetActive(true);

                    missionView.GetComponent<MissionView>().Prepare(infoProvider.missionTags);
                    missionView.SetActive(false);
                }
                else
                {
                    missionView.SetActive(false);
                }
            }

            navigationTitle.Text = infoProvider.Title; 
            UpdateMenuItems();

            // scrollview to top
            menuScrollView.ScrollToItem(0, 0, false);

            // The fact strip is hidden when the provider has no facts; otherwise it shows a fresh
            // fact.
            if (!infoProvider.FactsAvailable)
            {
                factView.SetActive(false);
            }
            else
            {
                factText.Text = infoProvider.GetFact();
                factView.SetActive(true);
            }

            // Cleared first so the selection below is never taken for a repeat click, which would
            // toggle the slider instead.
            selectedItem = string.Empty;
            // InfoMode holds a menu name. Substring(4) drops the "Menu" prefix to check it against
            // availableItems, so a nonempty InfoMode shorter than four characters throws.
            if (!string.IsNullOrEmpty(infoProvider.InfoMode)
                && infoProvider.availableItems.Contains(infoProvider.InfoMode.Substring(4)))
            {
                OnButtonClick(infoProvider.InfoMode);
                foreach (int i in menuDict.Keys)
                {
                    Control c = menuDict[i].GetComponent<Control>();
                    if (c.name == infoProvider.InfoMode)
                    {
                        // Scrolls to the requested entry's offset along the menu axis: BorderMax.y
                        // in landscape and BorderMin.x in portrait, as placed by MenuLayout.
                        float position = (Screen.width > Screen.height) ? c.BorderMax.y : c.BorderMin.x;
                        menuScrollView.ScrollToPos(position - menuScrollView.Displacement, false);
                    }
                }
            }
            else if (infoProvider.availableItems.Count > 0)
            {//choose first item as default
                // With no requested mode, the first available section is selected; for example
                // "Atlas" becomes "MenuAtlas". An empty list selects nothing.
                string item = infoProvider.availableItems[0];
                OnButtonClick("Menu" + item);
            }

            // Syncs the slider content with activeSliderGameObject, then refreshes the gallery,
            // which can rebuild the menu.
            UpdateSliderActiveView();

            PopulateGallery();
        }

        /// <summary>
        /// Hides all web views and clears the slider content, so every content object and the
        /// clipping panel are switched off.
        /// </summary>
        public override void OnDisableImplEvrerel()
        {
            foreach (WebView w in webViewList)
                w.SetVisibility(false);

            activeSliderGameObject = null;
            UpdateSliderActiveView();
        }

        /// <summary>
        /// Rebuilds menuDict from the scroll view's "Menu" children. Entries whose name without the
        /// prefix is in availableItems are shown and keyed by that index; the rest are hidden.
        /// </summary>
        private void UpdateMenuItems()
        {
            menuDict.Clear();

            Transform panelListItems = menuScrollView.transform;
            foreach (Transform t in panelListItems)
            {
                GameObject child = t.gameObject;

                if (child.name.StartsWith("Menu"))
                {
                    // The part after the four-character prefix names the section, e.g. "MenuMyth"
                    // gives "Myth".
                    string menuItemName = child.name.Substring(4);
                    int itemIndex = infoProvider.availableItems.FindIndex(delegate(string s) { return s == menuItemName; });

                    // FindIndex returns -1 for a missing name, so the first test decides; a found
                    // index is always below Count.
                    if (itemIndex >= 0 && itemIndex <= infoProvider.availableItems.Count)
                    {
                        child.SetActive(true);
                        // Two children with the same name would produce the same key, and Add
                        // throws on a duplicate key.
                        menuDict.Add(itemIndex, child);

                        Transform lockedImage = child.transform.Find("locked");
                        if (lockedImage)
                        {
                            // The lock badge follows infoProvider.ItemLocked.
                            lockedImage.gameObject.SetActive(infoProvider.ItemLocked(menuItemName));
                        }
                    }
                    else
                    {
                        child.SetActive(false);
                    }
                }
            }

            // The content is reset and the positions recomputed after the set of visible entries
            // changes.
            menuScrollView.ResetContent();
            MenuLayout();
        }

        /// <summary>
        /// Rebuilds the menu after gallery content is present.
        /// </summary>
        private void AddGalleryItem()
        {
            menuDict.Clear();
            UpdateMenuItems();
        }

        /// <summary>
        /// Only the wiki section has a web page; its URL loads once, and wikiLoaded prevents
        /// reloading until the next Prepare.
        /// </summary>
        private void PrepareWebView(WebView wv,string menuName)
        {
            if (menuName == "MenuWiki")
            {
                wv.LoadURL(infoProvider.wikiUrlString);
                wikiLoaded = true;
                return;
            }
        }

        /// <summary>
        /// Places the visible menu entries in menuDict key order along the scroll axis: vertically
        /// in landscape, horizontally in portrait.
        /// </summary>
        public void MenuLayout()
        {
            // For 5 entries the content is 5 * 52 - 2 = 258; with none it is -2.
            float contentSize = menuDict.Keys.Count * (menuItemHeight + 2) - 2; // there is no 2 pix border after last element
            menuScrollView.ContentSize = contentSize;
            // The scroll axis is 0 in portrait and 1 in landscape.
            menuScrollView.Dimension = Screen.width < Screen.height ? 0 : 1;

            float position = menuScrollView.Displacement;
            if (Screen.width < Screen.height)
            {
                // In portrait a short menu is centred. With Screen.width / PixelScale at 400 and
                // 258 of content, the entries start 71 further in; a menu wider than that starts
                // at the displacement.
                position += Mathf.Max((Screen.width/PixelScale - contentSize)/2, 0);
            }

            position = WholePixel(position);

            foreach (int i in menuDict.Keys)
            {
                Control c = menuDict[i].GetComponent<Control>();
                if (UnityEngine.Screen.width > UnityEngine.Screen.height)
                {
                    c.Anchor = new anchor[] { anchor.CENTER, anchor.MAX_SIDE };
                    c.BorderMax.y = position;
                    c.BorderMin.x = 0;
                }
                else
                {
                    c.Anchor = new anchor[] { anchor.MIN_SIDE, anchor.CENTER};
                    c.BorderMin.x = position;
                    c.BorderMax.y = 0;
                }

                // Entries are moved recursively to the scroll view's item layer, but only when
                // they are not already on it.
                if (c.gameObject.layer != menuScrollView.ItemLayer)
                    c.gameObject.SetLayerRecursively(menuScrollView.ItemLayer);

                position += menuItemHeight + 2; 
            }
        }

        /// <summary>
        /// Positions the slider edge from switchAnimation and derives sliderProgress for the fact
        /// strip.
        /// </summary>
        public void SliderLayout()
        {
            float currentProgress = switchAnimation.Current;
            // Linear blend: with begin -800, end 0 and Current 0.25, the edge is at -600.
            float position = (1 - currentProgress) * sliderPosBegin + currentProgress * sliderPosEnd;

            // Mathf.Min keeps the slider out while the panel disappears. At _appearanceProgress
            // 0.5 and a width of 800, the edge can be at most -400, even when the slider is open.
            if (UnityEngine.Screen.width > UnityEngine.Screen.height)
                sliderPanel.BorderMax.x = Mathf.Min(position, (_appearanceProgress - 1) * sliderPanel.DesignSize.x);
            else
                sliderPanel.BorderMin.y = Mathf.Min(position, (_appearanceProgress - 1) * sliderPanel.DesignSize.y);

            // For HIDDEN and the transitions toward it, progress is 1 - Current, so a slider
            // resting at sliderPosEnd (Current 1) gives 0 and lets the facts back in. In the other
            // states it is Current.
            if (sliderState == SliderState.OPEN2HIDE || sliderState == SliderState.CLOSE2HIDE || sliderState == SliderState.HIDDEN)
                sliderProgress = 1 - currentProgress;
            else
                sliderProgress = currentProgress;
        }

        /// <summary>
        /// Shows or hides the fact strip while the slider is HIDDEN and keeps the strip out of the
        /// slider's way.
        /// </summary>
        public void ShortFactsLayout()
        {
            if (sliderState == SliderState.HIDDEN)
            {
                // The fact animation advances only here and only while HIDDEN; any other state
                // stops it.
                if (factAnimation.Processing)
                {
                    factAnimation.Update(Time.deltaTime);
                }
                else
                {
                    // True within 2 seconds of the provider's last camera action. At 0.5 seconds a
                    // fully shown strip starts hiding; at 3 seconds a fully hidden strip comes
                    // back with a new fact.
                    bool lastInfoTouchDelay = Time.realtimeSinceStartup - infoProvider.infoCameraLastActionTime < infoTouchTimeLimit;
                    if (!lastInfoTouchDelay && factProgress == 0.0f)
                    {
                        factAnimation.StartAnimation(1, 0, Curve.Linear, animationDuration);  
                        factText.Text = infoProvider.GetFact();
                    }
                    else if (lastInfoTouchDelay && factProgress == 1.0f)
                    {
                        factAnimation.StartAnimation(0, 1, Curve.Linear, animationDuration);
                    }
                }
                // factProgress follows the animation only while it runs, so it keeps its last
                // value after a stop.
                if (factAnimation.Processing)
                {
                    factProgress = factAnimation.Current;
                }
            }
            else
            {
                factAnimation.StopAnimation();
            }

            // The offset is measured in fact-plus-shadow heights. factProgress 1, sliderProgress 0
            // and appearance 1 give 0, fully visible; factProgress 0.5 puts half of it off;
            // sliderProgress 1 pushes it fully out whatever factProgress is.
            factView.BorderMin.y = (Mathf.Min(1 - sliderProgress, factProgress) * _appearanceProgress - 1) * 
                (factView.DesignSize.y + factShadow.DesignSize.y);
        }

        /// <summary>
        /// Anchors and sizes the panels when the panel size changes. Each pass then applies the
        /// appearance offsets, advances the animations, and lays out the slider, the facts and the
        /// menu.
        /// </summary>
        public override void OnLayout()
        {
            bool landscape = !Device.IsPortrait;
            
            // Comparing against the size at the last full layout means a rotation or resize
            // rebuilds the anchors once.
            if (this.get_size() != infoSize)
            {
                if (landscape)
                {
                    // In landscape the menu is a column 60 wide, with the panel's height minus the
                    // bar. The slider fills the remaining width, with the slide button view on its
                    // min-x edge.
                    menuPanel.Anchor = new anchor[2];
                    menuPanel.BorderMax.x = 0;
                    menuPanel.DesignSize.x = 60;
                    menuPanel.DesignSize.y = this.get_size().y - navigationBar.DesignSize.y;
                    
                    sliderPanel.Anchor = new anchor[] { anchor.MAX_SIDE, anchor.BOTH_SIDE };
                    sliderPanel.BorderMax.y = navigationBar.DesignSize.y - BorderOverlay;
                    sliderPanel.BorderMin.y = 0;
                    slideButtonView.Anchor = new anchor[] { anchor.MIN_SIDE, anchor.BOTH_SIDE };
                    slideButtonView.DesignSize.x = 42;
                    mainView.BorderMin.x = 0;
                    mainView.BorderMax.y = 0;
                    factView.BorderMin.x = 60;
                    slideButtonView.transform.localEulerAngles = new Vector3(0, 0, 0);
                    // e.g. a width of 1024 with an overlay of 4 gives 1024 - 60 - 4 = 960.
                    sliderPanel.DesignSize.x = this.get_size().x - menuPanel.DesignSize.x - BorderOverlay;

                    // As in CloseSlider, a closed slider leaves the slide button's width on screen.
                    if (sliderState == SliderState.HIDDEN || sliderState == SliderState.CLOSE2HIDE || sliderState == SliderState.OPEN2HIDE)
                        sliderPosBegin = sliderPosEnd = -sliderPanel.DesignSize.x;
                    else if (sliderState == SliderState.CLOSED || sliderState == SliderState.HIDE2CLOSE || sliderState == SliderState.OPEN2CLOSE)
                        sliderPosBegin = sliderPosEnd = -sliderPanel.DesignSize.x + slideButtonView.DesignSize.x;
                    else if (sliderState == SliderState.OPENED || sliderState == SliderState.HIDE2OPEN || sliderState == SliderState.CLOSE2OPEN)
                        sliderPosBegin = sliderPosEnd = 0.0f;

                    Transform panelListItems = menuScrollView.transform;
                    // Arrows sit at the entry's max-x side and turn between 0 and 180 degrees.
                    arrowAngleClosed = 0.0f;
                    arrowAngleOpened = 180.0f;
                    foreach (Transform t in panelListItems)
                    {
                        GameObject child = t.gameObject;

                        if (child.name.StartsWith("Menu"))
                        {
                            foreach (Transform childC in child.transform)
                            {
                                SpriteBase c = childC.GetComponent<SpriteBase>();
                                if (c == null)
                                    continue;

                                if (c.name == "arrow")
                                {
                                    c.Anchor = new anchor[] { anchor.MAX_SIDE, anchor.CENTER };
                                }
                            }
                        }
                    }
                }
                else
                {
                    // In portrait the menu is a row 60 high across the width, and the slider fills
                    // the height left under the bar and the menu. The slide button view is turned
                    // -90 degrees on its max-y side.
                    menuPanel.Anchor = new anchor[] { anchor.BOTH_SIDE, anchor.MAX_SIDE };
                    menuPanel.BorderMin.x = 0;
                    menuPanel.BorderMax.x = 0;
                    menuPanel.DesignSize.y = 60;

                    sliderPanel.Anchor = new anchor[] {anchor.BOTH_SIDE, anchor.MIN_SIDE};
                    sliderPanel.BorderMax.y = 0;
                    sliderPanel.BorderMin.x = sliderPanel.BorderMax.x = 0;
                    slideButtonView.Anchor = new anchor[] { anchor.BOTH_SIDE, anchor.MAX_SIDE };
                    slideButtonView.DesignSize.y = 42;
                    mainView.BorderMax.y = 0;
                    mainView.BorderMin.x = 0;
                    factView.BorderMin.x = 0;
                    slideButtonView.transform.localEulerAngles = new Vector3(0, 0, -90);
                    sliderPanel.DesignSize.y = this.get_size().y - menuPanel.DesignSize.y - navigationBar.DesignSize.y - BorderOverlay;

                    if (sliderState == SliderState.HIDDEN || sliderState == SliderState.CLOSE2HIDE || sliderState == SliderState.OPEN2HIDE)
                        sliderPosBegin = sliderPosEnd = -sliderPanel.DesignSize.y;
                    else if (sliderState == SliderState.CLOSED || sliderState == SliderState.HIDE2CLOSE || sliderState == SliderState.OPEN2CLOSE)
                        sliderPosBegin = sliderPosEnd = -sliderPanel.DesignSize.y + slideButtonView.DesignSize.y;
                    else if (sliderState == SliderState.OPENED || sliderState == SliderState.HIDE2OPEN || sliderState == SliderState.CLOSE2OPEN)
                        sliderPosBegin = sliderPosEnd = 0.0f;

                    Transform panelListItems = menuScrollView.transform;
                    // Arrows sit at the entry's min-y side and turn between 270 and 90 degrees.
                    arrowAngleClosed = 270.0f;
                    arrowAngleOpened = 90.0f;
                    foreach (Transform t in panelListItems)
                    {
                        GameObject child = t.gameObject;

                        if (child.name.StartsWith("Menu"))
                        {
                            foreach (Transform childC in child.transform)
                            {
                                SpriteBase c = childC.GetComponent<SpriteBase>();
                                if (c == null)
                                    continue;

                                if (c.name == "arrow")
                                {
                                    c.Anchor = new anchor[] { anchor.CENTER, anchor.MIN_SIDE };
                                }
                            }
                        }
                    }
                }
                // Stored so the block above runs again only after a size change.
                infoSize = this.get_size();
            }

            // Each of the three panels keeps only the background for the current orientation
            // active.
            menuLandscape.SetActive(landscape);
            menuPortrait.SetActive(!landscape);
           
            sliderLandscape.SetActive(landscape);
            sliderPortrait.SetActive(!landscape);
            
            mainLandscape.SetActive(landscape);
            mainPortrait.SetActive(!landscape);

            if (landscape)
            {   
                // The menu slides out by its width and the bar by its height as
                // _appearanceProgress drops; e.g. 0.5 with a 44-high bar gives -22.
                menuPanel.BorderMin.x = (_appearanceProgress - 1)*menuPanel.DesignSize.x;
                navigationBar.BorderMax.y = (_appearanceProgress - 1) * navigationBar.DesignSize.y;
            }
            else
            {
                // In portrait the bar moves by its height plus the menu's, and the menu stays just
                // under the bar. At progress 0 with heights 44 and 60, the bar sits at -104 and
                // the menu at -60 minus BorderOverlay.
                navigationBar.BorderMax.y = (_appearanceProgress - 1) * (navigationBar.DesignSize.y + menuPanel.DesignSize.y);
                menuPanel.BorderMax.y = navigationBar.BorderMax.y + navigationBar.DesignSize.y - BorderOverlay;
            }

            // The slide and object-switch animations advance here with the frame time; the fact
            // animation advances inside ShortFactsLayout.
            if (switchAnimation.Processing)
            {
                switchAnimation.Update(Time.deltaTime);
            }
            
            if (switchObjectAnimation.Processing)
            {
                switchObjectAnimation.Update(Time.deltaTime);
            }
            
            // SliderLayout runs before ShortFactsLayout, which reads the sliderProgress it sets.
            SliderLayout();
            ShortFactsLayout();
            MenuLayout();
        }

        /// <summary>
        /// Activates only activeSliderGameObject among mainView's children, skipping the "border"
        /// child and the clipping panel; null switches all content off.
        /// </summary>
        private void UpdateSliderActiveView()
        {
            foreach (Transform content in mainView.transform)
            {
                if (content.name == "border" || content.gameObject.GetComponent<ClippingPanel>() != null)
                    continue;

                bool active = content.gameObject == activeSliderGameObject;
                content.gameObject.SetActive(active);
            }

            // The clipping panel is on only for content that has a ListControl component.
            if (activeSliderGameObject != null && activeSliderGameObject.GetComponent<ListControl>() != null)
            {
                clippingPanel.SetActive(true);
            }
            else
            {
                clippingPanel.SetActive(false);
            }
        }

        /// <summary>
        /// Slides the slider from wherever its edge is now to 0. The content is switched first, so
        /// it slides in already shown.
        /// </summary>
        private void OpenSlider(bool animated)
        {
            UpdateSliderActiveView();

            switchAnimation.OnFinish = delegate()
                {
                    sliderState = SliderState.OPENED;
                };
            // Coming from CLOSED the state is CLOSE2OPEN; any other starting state is recorded as
            // HIDE2OPEN.
            sliderState = (sliderState == SliderState.CLOSED) ? SliderState.CLOSE2OPEN : SliderState.HIDE2OPEN;

            // Starting from the current border lets an interrupted move continue without a jump.
            if (UnityEngine.Screen.width > UnityEngine.Screen.height)
                sliderPosBegin = sliderPanel.BorderMax.x;
            else
                sliderPosBegin = sliderPanel.BorderMin.y;
          
            sliderPosEnd = 0.0f;
            switchAnimation.StartAnimation(1, 0, Curve.Linear, animated ? animationDuration : 0);
        }

        /// <summary>
        /// Slides the slider until only the slide button remains on screen; the finish handler sets
        /// CLOSED.
        /// </summary>
        public void CloseSlider(bool animated)
        {
            switchAnimation.OnFinish = delegate()
                {
                    sliderState = SliderState.CLOSED;
                };
            sliderState = (sliderState == SliderState.OPENED) ? SliderState.OPEN2CLOSE : SliderState.HIDE2CLOSE;

            if (UnityEngine.Screen.width > UnityEngine.Screen.height)
            {
                sliderPosBegin = sliderPanel.BorderMax.x;
                // e.g. a slider 960 wide with a 42-wide button ends at -918.
                sliderPosEnd = -sliderPanel.get_size().x + slideButtonView.get_size().x;
            }
            else
            {
                sliderPosBegin = sliderPanel.BorderMin.y;
                sliderPosEnd = -sliderPanel.get_size().y + slideButtonView.get_size().y;
            }
            switchAnimation.StartAnimation(1, 0, Curve.Linear, animated ? animationDuration : 0);  
        }

        /// <summary>
        /// Slides the slider fully off screen and ends in HIDDEN; from any state except OPENED, the
        /// transition is recorded as CLOSE2HIDE.
        /// </summary>
        private void HideSlider(bool animated)
        {
            switchAnimation.OnFinish = delegate()
                {
                    sliderState = SliderState.HIDDEN;
                };
            sliderState = (sliderState == SliderState.OPENED) ? SliderState.OPEN2HIDE : SliderState.CLOSE2HIDE;

            if (UnityEngine.Screen.width > UnityEngine.Screen.height)
            {
                sliderPosBegin = sliderPanel.BorderMax.x;
                sliderPosEnd = -sliderPanel.get_size().x;
            } else
            {
                sliderPosBegin = sliderPanel.BorderMin.y;
                sliderPosEnd = -sliderPanel.get_size().y + 0;
            }
            switchAnimation.StartAnimation(1, 0, Curve.Linear, animated ? animationDuration : 0);
        }      
        
        /// <summary>
        /// Swaps the slider content while it is open. It closes to the button strip with the old
        /// content, then switches the content and either reopens or stays closed.
        /// </summary>
        private void CloseAndOpenSlider(bool doOpenSlider)
        {
            Debug.Log("CLOSE AND OPEN slider");
            // This handler replaces the one CloseSlider would set, so the state stays OPEN2CLOSE
            // until the second step sets its own.
            switchAnimation.OnFinish = delegate()
                {
                    UpdateSliderActiveView();
                    if (doOpenSlider)
                    {
                        // Reassigned inside the running handler so the reopening move ends in
                        // OPENED.
                        switchAnimation.OnFinish = delegate()
                            {
                                sliderState = SliderState.OPENED;
                            };       
                
                        sliderState = SliderState.CLOSE2OPEN;

                        if (UnityEngine.Screen.width > UnityEngine.Screen.height)
                            sliderPosBegin = sliderPanel.BorderMax.x;
                        else
                            sliderPosBegin = sliderPanel.BorderMin.y;

                        sliderPosEnd = 0.0f;
                        switchAnimation.StartAnimation(1, 0, Curve.Linear, animationDuration);
                    }
                    else
                    {
                        // With a zero duration, CloseSlider records HIDE2CLOSE, since the state is
                        // not OPENED, and finishes in CLOSED.
                        CloseSlider(false);
                    }
                };

            sliderState = SliderState.OPEN2CLOSE;
            if (UnityEngine.Screen.width > UnityEngine.Screen.height)
            {
                sliderPosBegin = sliderPanel.BorderMax.x;
                sliderPosEnd = -sliderPanel.get_size().x + slideButtonView.get_size().x;
            } else
            {
                sliderPosBegin = sliderPanel.BorderMin.y;
                sliderPosEnd = -sliderPanel.get_size().y + slideButtonView.get_size().y;
            }
            switchAnimation.StartAnimation(1, 0, Curve.Linear, animationDuration);
        }

        /// <summary>
        /// Used when a section is chosen while the slider is HIDDEN and facts are still showing.
        /// The facts are hidden first; then the content is switched and the slider opens or moves
        /// to CLOSED.
        /// </summary>
        private void HideFactsAndOpenSlider(bool doOpenSlider)
        {
            // Stops any fact animation already running; StartAnimation(0, 1) below is the same
            // hide that ShortFactsLayout starts after a camera touch.
            factAnimation.StopAnimation();
            factAnimation.OnFinish = delegate()
            {

                UpdateSliderActiveView();
                // ShortFactsLayout reuses factAnimation, so the handler is cleared to keep later
                // fact fades from running it again.
                factAnimation.OnFinish = null;
                if (doOpenSlider)
                {
                    if (UnityEngine.Screen.width > UnityEngine.Screen.height)
                        sliderPosBegin = sliderPanel.BorderMax.x;
                    else
                        sliderPosBegin = sliderPanel.BorderMin.y;

                    sliderPosEnd = 0.0f;
                    sliderState = SliderState.HIDE2OPEN;
                    switchAnimation.OnFinish = delegate()
                    {
                        sliderState = SliderState.OPENED;
                    };
                    switchAnimation.StartAnimation(1, 0, Curve.Linear, animationDuration);
                }
                else
                {
                    // Sections that keep the slider closed end with an instant CloseSlider.
                    CloseSlider(false);
                }
            };
            factAnimation.StartAnimation(0, 1, Curve.Linear, animationDuration);
        }

        /// <summary>
        /// True while the GameObject itself is active. Setting false asks the interface script to
        /// close the info panel; setting true does nothing.
        /// </summary>
        public bool Opened
        {
            get { return this.gameObject.activeSelf; }
            set 
            {
                if (Opened != value)
                {
                    if (!value)
                    {
                        SkyCore.interfaceScript.CloseInfo();
                    }
                }
            }
        }

        private void BackHandler()
        {
            // Back first dismisses the big gallery if it is showing; otherwise it acts as the page's
            // own Back button, which leaves the section and the object and closes the panel after
            // the last one.
            if (bigGalleryView != null && bigGalleryView.gameObject.activeSelf)
            {
                HideBigGallery();
                return;
            }
            else
            {
                // Invokes the back button's own handler, including its animation guards.
                backButton.OnButtonClick(backButton);
            }
        }

        #region Built-in callbacks
        /// <summary>
        /// Back presses reach BackHandler only between DidOpen and DidClose.
        /// </summary>
        public override void DidOpen()
        {
            base.DidOpen();
            HardwareInputManager.BackPressed += BackHandler;
        }
        
        public override void DidClose()
        {
            HardwareInputManager.BackPressed -= BackHandler;
            base.DidClose();
            
            // Cleared so the next opening starts with no previous selection.
            selectedItem = string.Empty;
            prevItem = string.Empty;
            
            foreach (WebView w in webViewList)
                w.SetActive(false);
        }
        #endregion

        #region Button callbacks
        /// <summary>
        /// Clears the gallery list, and rebuilds the menu when the provider has gallery pictures.
        /// </summary>
        public void PopulateGallery()
        {
            if (galleryVList)
            {
                galleryVList.ResetContent();    
            }

            if (infoProvider.galleryDescription.Count > 0)
            {
                AddGalleryItem();
            }
        }
        
        /// <summary>
        /// Menu clicks and info button clicks arrive here and are dispatched by the GameObject
        /// name.
        /// </summary>
        void OnButtonClick(Button sender)
        {
            OnButtonClick(sender.name);
        }

        /// <summary>
        /// One-shot fade-in after the camera move; it unsubscribes itself, so a later camera
        /// completion does not fade the panel again.
        /// </summary>
        void ShowPanel()
        {
            switchObjectAnimation.OnFinish = delegate()
            {
                switchObjectAnimation.OnFinish = null;
            };
            switchObjectAnimation.StartAnimation(1, 0, Curve.NonLinear, animationDuration);

            infoProvider.ShowPanelOnCameraAnimationDone -= ShowPanel;
            return;
        }

        /// <summary>
        /// Handles a menu or info button name. The info button opens a related object, the selected
        /// entry toggles the slider, a locked entry leads to the store, and any other entry becomes
        /// the new selection.
        /// </summary>
        public void OnButtonClick(string senderName)
        {
            // Fades the panel out, then adds the provider's info object, queues ShowPanel for
            // after the camera move, and reloads through Prepare.
            if (senderName == "InfoButton")
            {
                switchObjectAnimation.OnFinish = delegate()
                {
                    switchObjectAnimation.OnFinish = null;
                    infoProvider.ShowPanelOnCameraAnimationDone += ShowPanel;
                    infoProvider.AddInfoObject();
                    Prepare();
                };
                switchObjectAnimation.StartAnimation(0, 1, Curve.NonLinear, animationDuration);
                return;
            }
            
            // Repeating the selected entry acts as a press on the slide button.
            if (selectedItem == senderName)
            {
                slideButton.OnButtonClick(slideButton);
                return;
            }

            // Same four-character "Menu" prefix rule as in UpdateMenuItems.
            string menuItemName = senderName.Substring(4);
            if (infoProvider.ItemLocked(menuItemName))
            {
                // A locked section leaves the object through the back button and opens the store;
                // the selection does not change.
                backButton.OnButtonClick(backButton);
                infoProvider.OpenStore();
                return;
            }
            if (OnInfoItemOpen != null)
            {
                OnInfoItemOpen(senderName);
            }
            // prevItem takes the old selection, which MenuButtonClicked reads to decide whether
            // hiding is animated.
            prevItem = selectedItem;
            selectedItem = senderName;


            FlurryAgent.Instance.logEvent("Info button clicked", new Dictionary<string, string> 
            { { "name", senderName } }); 

            MenuButtonClicked(senderName);
        }

        /// <summary>
        /// Only "MenuWiki" has a web view; every other name gives null.
        /// </summary>
        WebView GetWebForButtonName(string btnName)
        {
            if (btnName == "MenuWiki")
                return webWiki;

            return null;
        }
        
        /// <summary>
        /// Chooses the content for a section and moves the slider. The object entry clears the
        /// content and hides the slider; every other section sets its content and sets change.
        /// </summary>
        public void MenuButtonClicked(string btnName)
        {

            bool change = false;

            //default
            if (btnName == "MenuObject")
            {
                // The object entry shows no slider content and only picks a new fact.
                activeSliderGameObject = null;

                factText.Text = infoProvider.GetFact();

                change = false;
            }
            else if (btnName == "MenuGallery")
            {
                activeSliderGameObject = galleryVList.gameObject;
                // List sections scroll back to their first item each time they are chosen.
                galleryVList.ScrollToItem(0, 0, false);

                change = true;
            }
            else if (btnName == "MenuGenInfo")
            {
                activeSliderGameObject = genInfoList.gameObject;
                genInfoList.ScrollToItem(0, 0, false);

                change = true;
            }
            else if (btnName == "MenuInterior")
            {
                activeSliderGameObject = interiorList.gameObject;
                interiorList.ScrollToItem(0, 0, false);

                change = true;
            }
            else if (btnName == "MenuAtlas")
            {
                activeSliderGameObject = atlasView.gameObject;

                change = true;
            }
            else if (btnName == "MenuMissions")
            {
                activeSliderGameObject = missionView.gameObject;

                change = true;
            }
            else if (btnName == "MenuMyth")
            {
                activeSliderGameObject = mythList.gameObject;
                mythList.ScrollToItem(0, 0, false);

                change = true;
            }
            else if (btnName == "MenuFigures")
            {
                activeSliderGameObject = tableList.gameObject;
                tableList.ScrollToItem(0, 0, false);                

                change = true;
            }
            else
            {
                WebView wv = GetWebForButtonName(btnName); 

                // The wiki page loads on its first selection after each Prepare.
                if (btnName == "MenuWiki" && wikiLoaded == false)
                {   
                    PrepareWebView(webWiki,"MenuWiki");
                }                
                activeSliderGameObject = wv.gameObject;
                
                change = true;
            }

            if (change)
            {
                // Atlas, interior and missions keep the slider CLOSED with only the button strip
                // showing; other sections open it.
                bool doOpenSlider = btnName != "MenuAtlas" && btnName != "MenuInterior" && btnName != "MenuMissions";
                // There are three paths by state. HIDDEN with facts still showing hides the facts
                // first. CLOSED, or HIDDEN with the facts gone, opens or closes at once. OPENED or
                // any transition closes and then reopens.
                if (sliderState == SliderState.HIDDEN && factProgress != 0.0f)
                {
                    HideFactsAndOpenSlider(doOpenSlider);
                }
                else if (sliderState == SliderState.CLOSED || sliderState == SliderState.HIDDEN)
                {
                    if (doOpenSlider)
                    {
                        OpenSlider(true); 
                    }
                    else
                    {
                        // The content is switched before the instant close, since CloseSlider does
                        // not call UpdateSliderActiveView itself.
                        UpdateSliderActiveView();
                        CloseSlider(false);
                    }
                }
                else
                {
                    CloseAndOpenSlider(doOpenSlider);
                }
            }
            else
            {
                if (sliderState != SliderState.HIDDEN)
                {
                    // Hiding is animated unless prevItem is the empty string. That is the case
                    // after the automatic selection in UpdateOnEnabled, which clears selectedItem
                    // first.
                    HideSlider(prevItem != string.Empty);
                }
            }
            // The object title, plus " - " and the localized section name for any section other
            // than the object entry, e.g. "Mars - Gallery".
            navigationTitle.Text = infoProvider.Title + (selectedItem == "MenuObject" ? string.Empty : " - " + infoProvider.LocalizeItem(selectedItem));

            MenuLayout();  
        }

        /// <summary>
        /// Opens the full-screen gallery at an image, starting from that image's thumbnail position
        /// and size in the gallery list.
        /// </summary>
        public void ShowBigGallery(int imageIndex)
        {
            if (bigGalleryView != null)
            {
                bigGalleryView.pictures = infoProvider.galleryDescription.ToArray();
                bigGalleryView.SetActive(true);
                bigGalleryView.ShowImage(imageIndex, galleryVList.GetPicturePos(imageIndex), galleryVList.PictureSize);
            }
        }

        public void HideBigGallery()
        {
            if (bigGalleryView != null)
            {
                // Scrolls the list to the row holding the current image before reading its
                // position; with integer values, index 7 and 3 pictures per row give row 2. Layout
                // refreshes the positions, so CloseImage gets the thumbnail's current place.
                galleryVList.ScrollToItem(0, bigGalleryView.index / galleryVList.PicsInRow , false);
                galleryVList.Layout(mainView);
                bigGalleryView.CloseImage(galleryVList.GetPicturePos(bigGalleryView.index), galleryVList.PictureSize);
            }
        }

        /// <summary>
        /// Both the panel's own open/close state and the object-switch fade scale every offset;
        /// e.g. 1 and 0.5 give 0.5.
        /// </summary>
        public override void UpdateAppearanceProgress(float animationState)
        {
            _appearanceProgress = animationState*switchObjectAnimation.Current;
        }

        /// <summary>
        /// Reports the custom horizontal anchor type; OnLayout places the parts itself.
        /// </summary>
        public override Panel.PanelAnchorType PanelAnchorX
        {
            get
            {
                return PanelAnchorType.Custom;
            }
        }
        #endregion

        /// <summary>
        /// Same flow as a locked menu entry: leave through the back button, then open the store.
        /// </summary>
        private void OnUnlockClick(Control c)
        {
            backButton.OnButtonClick(backButton);
            infoProvider.OpenStore();
        }

    }
}
