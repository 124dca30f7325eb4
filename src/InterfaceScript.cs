using UnityEngine;
using System;
using System.Collections.Generic;
using Evrerel;
using Evrerel.Lib;
using Evrerel.StarWalk;
using Evrerel.Interface;
using Evrerel.Interface.Menu;


public class InterfaceScript : Control, IMenuController {
	
	#region Constants
	
	private const float RealityCameraFieldOfView = 55.8f;
	
	private const double FromJD = 1356538.5;
	
	private const double ToJD = 3912514.5;
	
	#endregion
	
	
	#region Private Fields
	
	/// <summary>
	/// Desktop UI MainCamera
	/// </summary>
	public Camera interfaceCamera;
	
	/// <summary>
	/// The first update flag.
	/// </summary>
	bool firstUpdate = true;
	
	/// <summary>
	/// The spotter switcher.
	/// </summary>
	[SerializeField]
	private StarSpotterSwitcher spotterSwitcher;
	
	/// <summary>
	/// The selection.
	/// </summary>
	private SelectionScript selection;
	
	/// <summary>
	/// The stars script.
	/// </summary>
	[SerializeField]
	private StarsScript starsScript;
	
	/// <summary>
	/// The time picker.
	/// </summary>
	[SerializeField]
	private TimePicker timePicker;
	
	/// <summary>
	/// The time spinner.
	/// </summary>
	[SerializeField]
	private Spinner timeSpinner;
	
	/// <summary>
	/// The spectrum bar.
	/// </summary>
	[SerializeField]
	private Spinner spectrumBar;
	
	/// <summary>
	/// The spectrum labels.
	/// </summary>
	private SpriteText[] spectrumLabels;
	
	/// <summary>
	/// The TimeOfDay script.
	/// </summary>
	[SerializeField]
	private TOD_Sky todSky;
	
	/// <summary>
	/// The Gala(Milky Way) object.
	/// </summary>
	[SerializeField]
	private GameObject gala;
	
	/// <summary>
	/// The gala script.
	/// </summary>
	private GalaScript galaScript;
	
	/// <summary>
	/// The RealityPlane object.
	/// </summary>
	[SerializeField]
	private RealityPlane reality;
	
	/// <summary>
	/// The reality button.
	/// </summary>
	private CheckBox realityButton;
	
	/// <summary>
	/// The search button.
	/// </summary>
	private Button searchButton;
	
	/// <summary>
	/// The menu button.
	/// </summary>
	private Button menuButton;
	
	/// <summary>
	/// The spotter button.
	/// </summary>
	private Button spotterButton;
	
	/// <summary>
	/// The pointer object.
	/// </summary>
	[SerializeField]
	private PointerArrow pointerArrow;
	
	/// <summary>
	/// The info button object.
	/// </summary>
	private DynamicButton infoButton;
	
	/// <summary>
	/// The info object.
	/// </summary>
	private SkyObject infoObject;
	
	/// <summary>
	/// The info limit width.
	/// </summary>
	private float infoLimit;
	
	/// <summary>
	/// The target object button.
	/// </summary>
	private Button targetButton;
	
	/// <summary>
	/// The unlock button.
	/// </summary>
	private DynamicButton unlockButton;
	
	/// <summary>
	/// The current opened panel.
	/// </summary>
	[SerializeField]
	PanelManager panelManager;
	
	/// <summary>
	/// The info camera.
	/// </summary>
	private InfoCameraScript infoCamera;
	
	/// <summary>
	/// The sky viewer.
	/// </summary>
	[SerializeField]
	private SkyViewerScript skyViewer;
	
	/// <summary>
	/// Basic navigation controls.
	/// </summary>
	private Control[] basicControls;
	
	/// <summary>
	/// Bottom controls.
	/// </summary>
	private Control[] bottomControls;
	
	/// <summary>
	/// The share view.
	/// </summary>
	private ShareView shareView;
	
	/// <summary>
	/// The menu view.
	/// </summary>
	private NewMenuView _menuView;
	
	/// <summary>
	/// The location list.
	/// </summary>
	private LocationList _locationList;
	
	/// <summary>
	/// The alert show action to be invoked after a delay
	/// </summary>
	private Action showAlertDelayed;
	
	/// <summary>
	/// The update interface mark flag.
	/// </summary>
	private bool _updateInterface = false;
	StoreProvider.OnSomethingChangedDelegate onStoreChanged;
	
	/// <summary>
	/// The boolean parameters.
	/// </summary>
	private Dictionary<string, MenuParameter<bool>> _boolParameters;
	
	/// <summary>
	/// The string parameters.
	/// </summary>
	private Dictionary<string, MenuParameter<string>> _stringParameters;
	
	/// <summary>
	/// The float parameters.
	/// </summary>
	private Dictionary<string, MenuParameter<float>> _floatParameters;

	/// <summary>
	/// The menu actions.
	/// </summary>
	private Dictionary<string, Action<string>> _menuActions;
	
	/// <summary>
	/// The watermark sprite.
	/// </summary>
	private Evrerel.Interface.Sprite watermarkSprite;
	
	/// <summary>
	/// The screenshoot text.
	/// </summary>
	private SpriteText screenshootText;
	
	/// <summary>
	/// The fullscreen plugin.
	/// </summary>
	private AndroidJavaObject fullscreenPlugin;
	
	/// <summary>
	/// The width of the screen.
	/// </summary>
	private int _screenWidth;
	
	/// <summary>
	/// The height of the screen.
	/// </summary>
	private int _screenHeight;
	
	/// <summary>
	/// The object locked flag.
	/// </summary>
	private bool objLocked = false;
	
	/// <summary>
	/// The share view enabled flag.
	/// </summary>
	private bool _shareViewEnabled = false;
	
	/// <summary>
	/// The open store I.
	/// </summary>
	private string openStoreID = null;
	
	/// <summary>
	/// The sharing opened flag.
	/// </summary>
	public bool SharingOpened;
	
	/// <summary>
	/// Time steps (in days) for each time picker mode.
	/// </summary>
	private double[] TimeStep = new double[] { 365.0, 30.0, 1.0, 1.0 / 24.0, 1.0 / 1440.0 };
	
	#endregion
	
	
	#region Methods
	
	/// <summary>
	/// Handler for orientation changed
	/// </summary>
	public event Action OrientationChanged;
	
	#region IMenuController implementation
	
	/// <summary>
	/// Gets the boolean value for a given menu item name.
	/// </summary>
	/// <returns>
	/// The boolean value.
	/// </returns>
	/// <param name='name'>
	/// The menu item name.
	/// </param>
	bool IMenuController.GetBoolean(string name) {
		return GetParameter(name, _boolParameters);
	}
	
	/// <summary>
	/// Sets the boolean value for a given menu item name.
	/// </summary>
	/// <param name='name'>
	/// The menu item name.
	/// </param>
	/// <param name='value'>
	/// The boolean value.
	/// </param>
	void IMenuController.SetBoolean(string name, bool value) {
		SetParameter(name, value, _boolParameters);
	}
	
	/// <summary>
	/// Gets the string value for a given menu item name.
	/// </summary>
	/// <returns>
	/// The string value.
	/// </returns>
	/// <param name='name'>
	/// The menu item name.
	/// </param>
	string IMenuController.GetString(string name) {
		return GetParameter(name, _stringParameters);
	}
	
	/// <summary>
	/// Sets the string value for a given menu item name.
	/// </summary>
	/// <param name='name'>
	/// The menu item name.
	/// </param>
	/// <param name='value'>
	/// The string value.
	/// </param>
	void IMenuController.SetString(string name, string value) {
		SetParameter(name, value, _stringParameters);
	}
	
	/// <summary>
	/// Gets the float value for a given menu item name.
	/// </summary>
	/// <returns>
	/// The float value.
	/// </returns>
	/// <param name='name'>
	/// The menu item name.
	/// </param>
	float IMenuController.GetFloat(string name) {
		return GetParameter(name, _floatParameters);
	}
	
	/// <summary>
	/// Sets the float value for a given menu item name.
	/// </summary>
	/// <param name='name'>
	/// The menu item name.
	/// </param>
	/// <param name='value'>
	/// The float value.
	/// </param>
	void IMenuController.SetFloat(string name, float value) {
		SetParameter(name, value, _floatParameters);
	}
	
	/// <summary>
	/// Performs a given menu action.
	/// </summary>
	/// <param name='name'>
	/// The action name.
	/// </param>
	/// <param name='parameter'>
	/// The action parameter.
	/// </param>
	void IMenuController.PerformAction(string name, string parameter) {
		// An unknown action name throws InvalidOperationException rather than being ignored.
		var action = _menuActions.GetOrElse(name, null);
		if (action != null) action(parameter);
		else {
			throw new InvalidOperationException("Invalid menu action: " + name);
		}
	}
	
	/// <summary>
	/// Plays the click.
	/// </summary>
	void IMenuController.PlayClick() {
		Audio.PlayClick();
	}
	
	/// <summary>
	/// Determines whether the specified item is enabled.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the specified item is enabled; otherwise, <c>false</c>.
	/// </returns>
	/// <param name='name'>
	/// The item name.
	/// </param>
	bool IMenuController.IsItemEnabled(string name) {
		if (name == "Water") {
			return FeatureAvailability.SupportWater && !States.Water.IsBlocked;
		} else if (name == "Horizon") {
			return !States.Water.IsBlocked;
		} else if (name == "Atmosphere") {
			return !States.Atmosphere.IsBlocked;
		}
		return true;
	}

	#endregion

	/// <summary>
	/// Awake this instance.
	/// </summary>
	public override void Awake() {
		base.Awake();
		
		// Zenith and Nadir markers are parented to the interface so they follow its transform.
		var obj = (GameObject) Instantiate(Resources.Load("Prefabs/Interface/Zenith"));
		obj.transform.parent = transform;
		
		obj = (GameObject) Instantiate(Resources.Load("Prefabs/Interface/Nadir"));
		obj.transform.parent = transform;
		
		// Audio reads the settings lazily, so menu toggles take effect without re-registering.
		Audio.IsSoundsOn = () => States.isSounds;
		Audio.IsMusicOn = () => States.isMusic;
	}

	/// <summary>
	/// Runs on start-up.
	/// </summary>
	void Start() {
		if (Application.platform == RuntimePlatform.Android) {
			PushNotificationsAndroid push = gameObject.AddComponent<PushNotificationsAndroid>();
			push.OnPushAccepted += PushAcceptedHandler;
		}
		
		infoCamera = SkyCore.infoCamera;
		infoCamera.infoCameraZoomedOut += InfoCameraZoomedOut;
		skyViewer = SkyCore.skyViewer;
		skyViewer.OnScaleChanged = OnSkyScaleChanged;
		skyViewer.RefreshFov();
		spotterSwitcher = SkyCore.spotterSwitcher;
		spotterSwitcher.OnSpotterChanged += OnSpotterChanged;
		selection = SkyCore.selection;

		// The RealityButton prefab must carry a CheckBox for this cast. InfoButton must likewise
		// be a DynamicButton.
		realityButton = (CheckBox) CreateButton("RealityButton", anchor.MAX_SIDE, anchor.MAX_SIDE, transform, OnButtonClick);
		searchButton = CreateButton("SearchButton", anchor.MIN_SIDE, anchor.MIN_SIDE, transform, OnButtonClick);
		spotterButton = CreateButton("SpotterButton", anchor.MIN_SIDE, anchor.MAX_SIDE, transform, OnButtonClick);
		spotterButton.gameObject.SetActive(spotterSwitcher.IsAvaliable);
		menuButton = CreateButton("MenuButton", anchor.MAX_SIDE, anchor.MIN_SIDE, transform, OnButtonClick);
		unlockButton = CreateButton("UnlockButton", anchor.CENTER, anchor.MAX_SIDE, transform, OnButtonClick).GetComponent<DynamicButton>();
		infoButton = (DynamicButton)CreateButton("InfoButton", anchor.CENTER, anchor.MIN_SIDE, transform, OnButtonClick);
		// Both dynamic buttons start invisible and fade in from Update when needed.
		unlockButton.SetAlpha(0.0f, true);
		targetButton = infoButton.GetChild<Button>("Target", false);

		if (targetButton != null)
			targetButton.OnButtonClick = (_) => {
				// Re-reads the selection at click time, so the target always follows the current
				// selection.
				skyViewer.SetObserverCamera(selection.GetSelectedObject, selection.GetSelectedObject.TargetScale);
			};

		infoButton.SetAlpha(0.0f, true);
		StoreProvider.ShareFromStoreAction += ShareFromStore;

		starsScript.SetStarParameters(States.magnitude, skyViewer.Scale);
		
		timePicker.OnModeChanged = OnTimePickerModeChanged;
		timePicker.OnButtonClick = OnTimePickerButtonClick;
		timePicker.JD = SkyCore.navigator.JD;

		timeSpinner.OnChanged = OnTimeSpinnerChanged;

		spectrumBar.OnChanged = OnSpectrumBarChanged;
		// The bar spans -2 to +4 discretizations, which is seven detents. OnSpectrumBarChanged
		// maps these to GalaModes 0..6.
		spectrumBar.minimalPos = -2 * spectrumBar.discretization;
		spectrumBar.maximalPos = 4 * spectrumBar.discretization;
		spectrumBar.BorderMin.x = DesiredSpectrumBarBorder;
		// One label per GalaScript entry. The label loops in Update and OnSpectrumBarChanged
		// assume this length.
		spectrumLabels = new SpriteText[GalaScript.Count];
		var textPrefab = (GameObject) Resources.Load("Prefabs/SpectrumText");
		for(var i = 0; i != GalaScript.Count; ++i)
		{
			spectrumLabels[i] = ((GameObject) Instantiate(textPrefab)).GetComponent<SpriteText>();
			spectrumLabels[i].Text = Localization.Localize(GalaScript.GalaNames[i]);
			spectrumLabels[i].transform.parent = spectrumBar.transform;
			spectrumLabels[i].alpha = 0;
			spectrumLabels[i].gameObject.SetActive(false);
			// Labels are stacked one discretization apart in the same (2 - i) layout that
			// OnSpectrumBarChanged keeps up to date.
			var pos = (2 - i) * spectrumBar.discretization;
			spectrumLabels[i].BorderMin.y = (float)pos + (spectrumBar.DesignSize.y - spectrumLabels[i].get_expected_size(spectrumBar).y) / 2.0f;
		}
		
		reality.Opened = false;
		galaScript = gala.GetComponent<GalaScript>();

		panelManager.PanelLoaded += HandlePanelLoaded;
		StoreProvider.OnSomethingChanged += onStoreChanged = () => _updateInterface = true;

		shareView = ((GameObject) Instantiate(Resources.Load("Prefabs/Interface/ShareView"))).GetComponent<ShareView>();
		shareView.transform.parent = transform;
		shareView.BorderMin.y = -shareView.DesignSize.y;
		
		shareView.OnCancelClick += () => _shareViewEnabled = false;
		shareView.OnShareClick += () => {
			_shareViewEnabled = false;
			shareView.BorderMin.y = -shareView.DesignSize.y;
			
			Share(ShareItemTypes.Activity);
		};
		
		Styles.Instance.OnModeChanged += RefreshColors;
		RefreshColors();

		basicControls = new Control[] { spotterButton, searchButton, menuButton, realityButton, timePicker };
		bottomControls = new Control[] { searchButton, menuButton, infoButton, spectrumBar, timeSpinner };
		
		Sharing.Instance.onSharingFinished += HandleOnSharingFinished;
		
		SetFullscreen();

		ShareProvider.GetScreenshotCamerasImpl = () => {
			var cameras = new List<Camera>();
			
			// The reality camera is included only when it exists in the scene. The other cameras
			// are looked up unconditionally.
			var realityCameraObject = GameObject.Find("/RealityCamera");
			if (realityCameraObject != null) {
				cameras.Add(realityCameraObject.GetComponent<Camera>());
			}
			
			cameras.Add(SkyCore.skyViewer.GalaCamera);
			cameras.Add(SkyCore.skyViewer.ObserverCamera);
			cameras.Add(SkyCore.skyViewer.StarCamera);
			cameras.Add(SkyCore.skyViewer.ConstellationCamera);
			cameras.Add(GameObject.Find("/HudCamera").GetComponent<Camera>());
			cameras.Add(GameObject.Find("/FlareCamera").GetComponent<Camera>());
			cameras.Add(SkyCore.skyViewer.AmbientCamera);
			cameras.Add(GameObject.Find("/WatermarkCamera").GetComponent<Camera>());
			
			return cameras;
		};
		
		ShareProvider.GetSharingMessageLinkImpl = () => "http://bit.ly/1Ch9YCy";
		
		RunApplication.Step();
	}
	
	/// <summary>
	/// Creates the menu.
	/// </summary>
	private void CreateMenu() {
		_boolParameters = new Dictionary<string, MenuParameter<bool>> {
			{
				"NightMode", 
				new MenuParameter<bool>(
					() => States.IsNightMode,
					SetIsNightMode
				)
			},
			{
				"Ecliptic", 
				new MenuParameter<bool>(
					() => States.ShowEcliptic,
					SetShowEcliptic
				)
			},
			{ "Satellites", new MenuParameter<bool>(() => States.isSatellitesVisible, SetIsSatelliteVisible) },
			{
				"Spectrum", 
				new MenuParameter<bool>(
					() => States.isSpectrumBarVisible,
					SetIsSpectrumBarVisible
				)
			},
			{
				"Atmosphere", 
				new MenuParameter<bool>(
					() => States.Atmosphere.IsOn,
					SetAtmosphere
				)
			},
			{
				"Water", 
				new MenuParameter<bool>(
					() => States.Water.IsOn,
					SetWater
				)
			},
			{
				"Horizon", 
				new MenuParameter<bool>(
					() => States.Horizon.IsOn,
					SetHorizon
				)
			},
			{
				"ConstellationBlink", 
				new MenuParameter<bool>(
					() => States.ConstellationBlink.IsOn,
					SetConstellationBlink
				)
			},
			{
				"Meteors", 
				new MenuParameter<bool>(
					() => States.Meteors.IsOn,
					SetMeteors	
				)
			},
			{
				"Sound", 
				new MenuParameter<bool>(
					() => States.isSounds,
					SetIsSoundEnabled	
				)
			},
			{
				"Music", 
				new MenuParameter<bool>(
					() => States.isMusic,
					SetIsMusicEnabled	
				)
			},
		};
		
		_stringParameters = new Dictionary<string, MenuParameter<string>> {
			{
				"ConstellationItem", 
				new MenuParameter<string>(
					GetConstellationType,
					x => SetConstellationType(x)
				)
			},
			{
				"Location", 
				new MenuParameter<string>(
					GetLocationName,
					null
				)
			},
			{
				"LocationComment", 
				new MenuParameter<string>(
					GetLocationComment,
					null
				)
			},
		};
		
		_floatParameters = new Dictionary<string, MenuParameter<float>> {
			{
				"Magnitude", 
				new MenuParameter<float>(
					() => States.magnitude,
					x => SetMagnitude(x)
				)
			},
		};
		
		_menuActions = new Dictionary<string, Action<string>> {
			{ 
				"OpenItem", 
				x => {
					// The menu is built on demand, because CreateMenu also fills the parameter
					// dictionaries these callbacks read.
					if (_menuView == null) {
						CreateMenu();
					}
					_menuView.OpenItem(x);
				}
			},
			{ "OpenSkyLive", _ => OpenSkyLive() },
			{ "OpenUrl", x => OpenUrl(x) },
			{ "OpenLocation", _ => OpenLocation() },
			{ "OpenMarket", x => OpenMarket(x, true) },
			{
				"SliderStopped",
				_ => SaveMagnitude()
			},
			{
				"SliderEnded",
				_ => {
					FlurryAgent.Instance.logEvent("Settings - Set Star Magnitude", new Dictionary<string, string> {
						{ "StarMagnitude", States.magnitude.ToString() }
					});
				}
			},
			{ "Share", x => ShowShareView() },
			{ "OpenStore", _ => OpenStore() },
			{ "Rate", x => OpenMarket(x, false) },
			{ "SendFeedback", _ => SendFeedback() },
			{ "OpenTutorial", _ => OpenTutorial() }
		};
		
		// The menu panel must be a NewMenuView. Otherwise Init throws NullReferenceException on
		// the null cast.
		_menuView = panelManager.GetPanel(PanelType.Menu) as NewMenuView;
		_menuView.Init(this, MenuBuilder.Instance);
		_locationList = new GameObject("LocationList").AddComponent<LocationList>();

		var navigationBar = Utils.CreateComponent<NavigationBar>("Prefabs/Interface/Menu/EditBar");
		var locateButton = navigationBar.GetChild<Button>("LocateButton", false);
		var searchLocationField = navigationBar.GetChild<EditText>("SearchBar/EditField", false);
		locateButton.OnButtonClick = _ => {
			_locationList.LocateClick();
			searchLocationField.SetText(string.Empty);
			// Toggling visibility off and on makes the cleared field redraw.
			searchLocationField.SetVisibility(false);
			searchLocationField.SetVisibility(true);
		};
		searchLocationField.OnTextChanged = _locationList.OnTextChanged;
		
		_locationList.OnLocationSelected += () => {
			searchLocationField.SetVisibility(false);
			searchLocationField.SetVisibility(true);
		};
		
		_menuView.AddChild("Location", _locationList, navigationBar);
	}
	
	/// <summary>
	/// Gets the parameter value from the dictionary.
	/// </summary>
	/// <returns>
	/// The parameter.
	/// </returns>
	/// <param name='name'>
	/// Name of the parameter.
	/// </param>
	/// <param name='parameters'>
	/// The parameter dictionary.
	/// </param>
	/// <typeparam name='T'>
	/// Type of the parameter value.
	/// </typeparam>
	private T GetParameter<T>(string name, Dictionary<string, MenuParameter<T>> parameters) {
		var param = parameters.GetOrElse(name, null);
		if (param != null) {
			return param.Getter();
		}
		
		throw new InvalidOperationException("Invalid menu parameter: " + name);
	}
	
	/// <summary>
	/// Sets the parameter value to the dictionary.
	/// </summary>
	/// <param name='name'>
	/// Name of the parameter.
	/// </param>
	/// <param name='value'>
	/// The parameter value.
	/// </param>
	/// <param name='parameters'>
	/// The parameter dictionary.
	/// </param>
	/// <typeparam name='T'>
	/// Type of the parameter value.
	/// </typeparam>
	private void SetParameter<T>(string name, T value, Dictionary<string, MenuParameter<T>> parameters) {
		var param = parameters.GetOrElse(name, null);
		if (param != null) {
			// A null setter (Location, LocationComment) throws NullReferenceException here, so
			// those entries are read-only.
			param.Setter(value);
			
			// Float parameters come from the magnitude slider and are not saved on every change.
			// The "SliderStopped" action saves them once.
			if (typeof(T) != typeof(float)) {
				States.Save();
			}
		}
		else {
			throw new InvalidOperationException("Invalid menu parameter: " + name);
		}
	}
	
	/// <summary>
	/// Sets whether Night Mode is enabled.
	/// </summary>
	/// <param name='value'>
	/// If set to <c>true</c> value enable.
	/// </param>
	private void SetIsNightMode(bool value) {
		FlurryAgent.Instance.logEvent("Settings - Change Night Mode", new Dictionary<string, string> {
			{ "Value", value.ToString() },
		});
		
		States.IsNightMode = value;
		Utils.ColorizeRecursively(_menuView.transform, Styles.Instance.ColorByKey);
	}
	
	/// <summary>
	/// Sets whether ecliptic is shown.
	/// </summary>
	/// <param name='value'>
	/// If set to <c>true</c> value enable.
	/// </param>
	private void SetShowEcliptic(bool value) {
		FlurryAgent.Instance.logEvent("Settings - Change Show Ecliptic", new Dictionary<string, string> {
			{ "Value", value.ToString() },
		});
		
		States.ShowEcliptic = value;
	}
	
	/// <summary>
	/// Sets whether satetlilte is visible.
	/// </summary>
	/// <param name='value'>
	/// If set to <c>true</c> value enable.
	/// </param>
	private void SetIsSatelliteVisible(bool value) {
		FlurryAgent.Instance.logEvent("Settings - Change Satellite Visibility", new Dictionary<string, string> {
			{ "Value", value.ToString() },
		});
		
		States.isSatellitesVisible = value;
	}
	
	/// <summary>
	/// Sets whether spectrum bar is visible.
	/// </summary>
	/// <param name='value'>
	/// If set to <c>true</c> value enable.
	/// </param>
	private void SetIsSpectrumBarVisible(bool value) {
		FlurryAgent.Instance.logEvent("Settings - Change Spectrum Bar Visibility", new Dictionary<string, string> {
			{ "Value", value.ToString() },
		});
		
		States.isSpectrumBarVisible = value;
	}
	
	/// <summary>
	/// Sets whether Atmosphere is on.
	/// </summary>
	/// <param name='value'>
	/// If set to <c>true</c> value enable.
	/// </param>
	private void SetAtmosphere(bool value) {
		FlurryAgent.Instance.logEvent("Settings - Change Atmosphere Enabled", new Dictionary<string, string> {
			{ "Value", value.ToString() },
		});
		
		States.Atmosphere.IsUserOn = value;
	}
	
	/// <summary>
	/// Sets whether Water is on.
	/// </summary>
	/// <param name='value'>
	/// If set to <c>true</c> value enable.
	/// </param>
	private void SetWater(bool value) {
		FlurryAgent.Instance.logEvent("Settings - Change Water Enabled", new Dictionary<string, string> {
			{ "Value", value.ToString() },
		});
		
		States.Water.IsUserOn = value;
	}
	
	/// <summary>
	/// Sets whether Horizon is on.
	/// </summary>
	/// <param name='value'>
	/// If set to <c>true</c> value enable.
	/// </param>
	private void SetHorizon(bool value) {
		FlurryAgent.Instance.logEvent("Settings - Change Horizon Enabled", new Dictionary<string, string> {
			{ "Value", value.ToString() },
		});
		
		States.Horizon.IsUserOn = value;
	}
	
	/// <summary>
	/// Sets whether Constellation Blink is on.
	/// </summary>
	/// <param name='value'>
	/// If set to <c>true</c> value enable.
	/// </param>
	private void SetConstellationBlink(bool value) {
		FlurryAgent.Instance.logEvent("Settings - Change Constellation Blink Enabled", new Dictionary<string, string> {
			{ "Value", value.ToString() },
		});
		
		States.ConstellationBlink.IsUserOn = value;
	}
	
	/// <summary>
	/// Sets whether Meteors is on.
	/// </summary>
	/// <param name='value'>
	/// If set to <c>true</c> value enable.
	/// </param>
	private void SetMeteors(bool value) {
		FlurryAgent.Instance.logEvent("Settings - Change Meteors Enabled", new Dictionary<string, string> {
			{ "Value", value.ToString() },
		});
		
		States.Meteors.IsUserOn = value;
	}
	
	/// <summary>
	/// Sets the is sound enabled.
	/// </summary>
	/// <param name='value'>
	/// If set to <c>true</c> value.
	/// </param>
	private void SetIsSoundEnabled(bool value) {
		FlurryAgent.Instance.logEvent("Settings - Change Sound Enabled", new Dictionary<string, string> {
			{ "Value", value.ToString() },
		});
		
		States.isSounds = value;
	}
	
	/// <summary>
	/// Sets the is music enabled.
	/// </summary>
	/// <param name='value'>
	/// If set to <c>true</c> value.
	/// </param>
	private void SetIsMusicEnabled(bool value) {
		FlurryAgent.Instance.logEvent("Settings - Change Music Enabled", new Dictionary<string, string> {
			{ "Value", value.ToString() },
		});
		
		States.isMusic = value;
	}
	
	/// <summary>
	/// Returns the name of the current location in the menu.
	/// </summary>
	/// <returns>
	/// The name of location.
	/// </returns>
	private string CurrentLocationNameInMenu() {
		return Localization.Localize("Current_Location");
	}
	
	/// <summary>
	/// Returns the comment (my location) in the menu.
	/// </summary>
	/// <returns>
	/// The comment.
	/// </returns>
	private string CurrentLocationCommentInMenu() {
		Location l = SkyCore.navigator.GetObserver().CurrentLocation;
		if (l.type == Location.LocationType.coordinates) {
			// Coordinate-only locations have no place name, so a waiting or error message is
			// shown, depending on whether the location manager is still updating.
			return Localization.Localize(SkyCore.locationManager.Updating ? "CITY_LIST_WAIT_MSG" : "CITY_LIST_ERROR_MSG");
		}
		else {
			return l.ToString(true);
		}
	}
	
	/// <summary>
	/// Returns the name location in the menu.
	/// </summary>
	/// <returns>
	/// The location name.
	/// </returns>
	private string GetLocationName() {
		Location l = SkyCore.navigator.GetObserver().CurrentLocation;		
		// A location id of -1 is shown as the current location, the same as isHere.
		return States.isHere || l.id == -1 ? CurrentLocationNameInMenu() : l.Name;
	}
	
	/// <summary>
	/// Returns location comment in the menu.
	/// </summary>
	/// <returns>
	/// The location comment.
	/// </returns>
	private string GetLocationComment() {
		Location l = SkyCore.navigator.GetObserver().CurrentLocation;
		return States.isHere || l.id == -1 ? CurrentLocationCommentInMenu() : Localization.Localize("iso3166_" + l.Country, "iso");
	}
	
	/// <summary>
	/// Gets the type of the constellation.
	/// </summary>
	/// <returns>
	/// The constellation type.
	/// </returns>
	private string GetConstellationType() {
		if (States.isConstellationImageVisible) {
			return States.isConstellationLinesVisible ? "Both" : "Images";
		}
		else {
			return States.isConstellationLinesVisible ? "Lines" : "None";
		}
	}
	
	/// <summary>
	/// Opens the location list.
	/// </summary>
	private void OpenLocation() {
		FlurryAgent.Instance.logEvent("Menu - Show Location List");
		_menuView.OpenItem("Location");
		_locationList.Set();
	}
	
	/// <summary>
	/// Sets the type of the constellation.
	/// </summary>
	/// <param name='type'>
	/// Constellation type.
	/// </param>
	private void SetConstellationType(string type) {
		FlurryAgent.Instance.logEvent("Settings - Change Constellation Type", new Dictionary<string, string> {
			{ "ConstellationType", type },
		});
		
		// Only "Images", "Lines" and "Both" switch layers on. Any other string hides both, the
		// same as "None".
		States.isConstellationImageVisible = type == "Images" || type == "Both";
		States.isConstellationLinesVisible = type == "Lines" || type == "Both";
	}
	
	/// <summary>
	/// Saves the magnitude.
	/// </summary>
	private void SaveMagnitude() {
		States.Save();
	}
	
	/// <summary>
	/// Sets the magnitude.
	/// </summary>
	/// <param name='magnitude'>
	/// Favorite star magnitude.
	/// </param>
	private void SetMagnitude(float magnitude) {
		States.magnitude = magnitude;
		starsScript.SetStarParameters(magnitude, skyViewer.Scale);
	}
	
	/// <summary>
	/// Opens sky live.
	/// </summary>
	private void OpenSkyLive() {
		// CloseAll returns false when panels could not be closed. In that case nothing is opened
		// or logged.
		if (panelManager.CloseAll()) {
			FlurryAgent.Instance.logEvent("Menu - Show Sky Live");
			spotterSwitcher.On = false;
			panelManager.Open(PanelType.SkyLive);
		}
	}
	
	/// <summary>
	/// Opens the tutorial.
	/// </summary>
	private void OpenTutorial() {
		if (panelManager.CloseAll()) {
			FlurryAgent.Instance.logEvent("Menu - Show Tutorial");
			panelManager.Open(PanelType.Tutorial);
		}
	}
	
	/// <summary>
	/// Sends feedback.
	/// </summary>
	private void SendFeedback() {
		FlurryAgent.Instance.logEvent("Help - Support Mail");
		Sharing.Instance.ShareEmail(HtmlProvider.GetSupportMailBody(), null, "Support", "support@skyguide-help.example");
	}
	
	/// <summary>
	/// Opens the URL.
	/// </summary>
	/// <param name='url'>
	/// Url to open.
	/// </param>
	private void OpenUrl(string url) {
		Application.OpenURL(url);
	}
	
	/// <summary>
	/// Opens the market.
	/// </summary>
	/// <param name='path'>
	/// Market link or publisher name.
	/// </param>
	/// <param name='showInsideApp'>
	/// If set to <c>true</c> show inside application.
	/// </param>
	private void OpenMarket(string path, bool showInsideApp) {
		path = path.Replace("%BUNDLE_ID%", Versions.BundleId);
		if (path.StartsWith("com.")) {
			path = "market://details?id=" + path;
		}
		else if (!path.StartsWith("http://")) {
			path = "market://search?q=pub:" + path;
		}
		FlurryAgent.Instance.logEvent("Menu - Open URL", new Dictionary<string, string> {
			{ "Url", path },
		});
		
		Application.OpenURL(path);
	}
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	private void OnDestroy() {
		panelManager.PanelLoaded -= HandlePanelLoaded;
		// The store, styles and sharing outlive the interface.
		StoreProvider.ShareFromStoreAction -= ShareFromStore;
		StoreProvider.OnSomethingChanged -= onStoreChanged;
		Styles.Instance.OnModeChanged -= RefreshColors;
		Sharing.Instance.onSharingFinished -= HandleOnSharingFinished;
	}
	
	/// <summary>
	/// Shares the store item.
	/// </summary>
	/// <param name='inappID'>
	/// In app I.
	/// </param>
	private void ShareFromStore(string inappID) {
		Sharing.Instance.ShareActivity(Localization.Localize(inappID + "_ShareMessage", "store"),
		                                System.IO.Path.Combine(Application.streamingAssetsPath, "Store/" + inappID + "_ShareBanner.png"));
	}
	
	/// <summary>
	/// Shows the share view.
	/// </summary>
	private void ShowShareView() {
		// The share view's slide-in is driven by _shareViewEnabled in Update through
		// DesiredShareBorder.
		panelManager.CloseAll();
		_shareViewEnabled = true;
	}
	
	/// <summary>
	/// Share the specified string representing share type.
	/// </summary>
	/// <param name='shareTypeString'>
	/// Share type string.
	/// </param>
	private void Share(string shareTypeString) {
		Share(StringToShareType(shareTypeString));
	}
	
	/// <summary>
	/// Share the specified type.
	/// </summary>
	/// <param name='type'>
	/// Share item type.
	/// </param>
	public void Share(ShareItemTypes type, string signatureMessage = null, string customMessage = null) {
		string message = Localization.Localize("FACEBOOK_NAME", "share");
		
		var screenshotPath = System.IO.Path.Combine(Application.persistentDataPath, "screenshot.png");
		// The camera list comes from the delegate set in Start, which fixes the screenshot render
		// order.
		Sharing.screenshotCameras = ShareProvider.GetScreenshotCameras();
		StartCoroutine(Sharing.CaptureScreenshot(
			x => {
				// The capture calls this before and after each camera renders. The sun effect is
				// rendered externally only for the observer camera's pass.
				if (x == SkyCore.skyViewer.ObserverCamera) {
					EffectSun.needExternalRendering = true;
				}
				// The watermark is created just before the HUD camera renders. The interface alpha
				// is set to 0 so the controls are left out of the screenshot.
				if (x == selection.hudCamera && null == watermarkSprite) {
					alpha = 0;
					Layout();
					var prefab = Instantiate(Resources.Load("Prefabs/Interface/Watermark")) as GameObject;
					watermarkSprite = prefab.GetComponent<Evrerel.Interface.Sprite>();
					watermarkSprite.Layout();
					
					if (signatureMessage != null) {
						var screenshootPrefab = Instantiate(Resources.Load("Prefabs/Interface/ScreenshootName")) as GameObject;
						screenshootText = screenshootPrefab.GetComponent<SpriteText>();
						screenshootText.Text = signatureMessage;
						screenshootText.Layout();
						// Signature text and watermark go on the Watermark layer, so only the
						// watermark camera draws them.
						screenshootPrefab.SetLayerRecursively(LayerMask.NameToLayer("Watermark"));
					}
					
					prefab.SetLayerRecursively(LayerMask.NameToLayer("Watermark"));
				}
			},
			x => {
				if (x == SkyCore.skyViewer.ObserverCamera) {
					EffectSun.needExternalRendering = false;
				}
				// Undoes the pre-render step after the HUD pass: it destroys the watermark and
				// signature and restores the interface alpha.
				if (x == selection.hudCamera && null != watermarkSprite) {
					Destroy(watermarkSprite.gameObject);
					watermarkSprite = null;
					
					if (signatureMessage != null) {
						// The signature exists only when signatureMessage was given, so its
						// removal checks the same condition.
						Destroy(screenshootText.gameObject);
						screenshootText = null;
					}
					
					alpha = 1;
					Layout();
				}
			}
		));
		
		switch (type) {
			case ShareItemTypes.Email:
				string appStoreUrl = @"http://itunes.apple.com/app/star-walk-2-guide-to-sky-day/id892279069";
				string googlePlayUrl = @"http://ad.apps.fm/njEX-XSzdYS3Ka9KjY2qPl5KLoEjTszcQMJsV6-2VnHFDLXitVHB6BlL95nuoNYfTFQr_8d7psuPkjaKRXvqR2M7GFxy5KC6wfK4uqw9aoicLiZkGJoWAhyr6Z95hnfj3dPiiMOgohYNU8s_B9cKyA";
				string subject = Localization.Localize("EmailSubject", "share");
				
				message = Localization.Localize("EmailBodyFirst", "share");
				message += "\n";
				message += Localization.Localize("EmailBodySecond", "share");
				message += " <a href = \"" + appStoreUrl + "\">" + Localization.Localize("APODS_MAIL_STAR_WALK_IPAD", "share") + "</a>";
				message += " " + Localization.Localize("APODS_MAIL_AND", "share");
				message += " <a href = \"" + googlePlayUrl + "\">" + Localization.Localize("APODS_MAIL_STAR_WALK_IPHONE", "share") + "</a>";
				
				FlurryAgent.Instance.logEvent("Share - Share via Email");
				StartCoroutine(Sharing.actionWithScreenshot(() => {
					Sharing.Instance.ShareEmail(message, screenshotPath, subject, null);
				}, screenshotPath));
				break;
			case ShareItemTypes.Facebook:
				FlurryAgent.Instance.logEvent("Share - Share via Facebook");
				StartCoroutine(Sharing.actionWithScreenshot(() => {
					Sharing.Instance.ShareFacebook(message, screenshotPath, "image/png");
				}, screenshotPath));
				break;
			case ShareItemTypes.Gallery:
				FlurryAgent.Instance.logEvent("Share - Save to Gallery");
				StartCoroutine(Sharing.actionWithScreenshot(() => {
					Sharing.Instance.SaveToGallery("title.png", "description", "StarWalk", screenshotPath);
				}, screenshotPath));
				break;
			case ShareItemTypes.Activity:
				FlurryAgent.Instance.logEvent("Share - Activity");
				// A custom message replaces the formatted default entirely.
				message = customMessage == null
					? FormatSharingMessage(message)
					: customMessage;
				StartCoroutine(Sharing.actionWithScreenshot(() => {
					Sharing.Instance.ShareActivity(message, Localization.Localize("EmailSubject", "share"), screenshotPath);
				}, screenshotPath));
				break;
		}
		
		Debug.Log("Share: " + type);
	}


	private string FormatSharingMessage(string message) {
		// On devices other than iPad and iPhone, the message passed in (the localized name) is
		// kept as the opening.
		if (Device.Model.StartsWith("iPad"))
			message = Localization.Localize("TWITTER_COPYRIGHT_BOOKMARKS_IPAD", "share");
		else if (Device.Model.StartsWith("iPhone"))
			message = Localization.Localize("TWITTER_COPYRIGHT_BOOKMARKS_IPHONE", "share");

		message += " " + Localization.Localize("TWITTER_COPYRIGHT_BOOKMARKS_LAST", "share");

		var link = ShareProvider.GetSharingMessageLink();
		// An empty link adds nothing, so no trailing space is left.
		if (link.Length > 0)
			message += " " + ShareProvider.GetSharingMessageLink();

		return message;
	}
	
	/// <summary>
	/// String to Share item type.
	/// </summary>
	/// <returns>
	/// The Share type item.
	/// </returns>
	/// <param name='shareTypeString'>
	/// Share type string.
	/// </param>
	private ShareItemTypes StringToShareType(string shareTypeString) {
		// Unknown names throw. Every name passed by menu items must appear here.
		switch (shareTypeString)
		{
			case "mail":
				return ShareItemTypes.Email;
			case "twitter":
				return ShareItemTypes.Twitter;
			case "facebook":
				return ShareItemTypes.Facebook;
			case "instagram":
				return ShareItemTypes.Instagram;
			case "gallery":
				return ShareItemTypes.Gallery;
			case "activity":
				return ShareItemTypes.Activity;
			default:
				throw new InvalidOperationException("Invalid share item type: " + shareTypeString);
		}
	}
	
	/// <summary>
	/// Opens the store.
	/// </summary>
	private void OpenStore() {
		if (panelManager.CloseAll()) {
			spotterSwitcher.On = false;
			FlurryAgent.Instance.logEvent("Open Store");
			panelManager.Open(PanelType.Store);
		}
	}

	/// <summary>
	/// Sets the fullscreen.
	/// </summary>
	private void SetFullscreen() {
		// The plugin object is created once and reused on later calls.
		if (fullscreenPlugin == null) {
			fullscreenPlugin = new AndroidJavaObject("com.renranix.plugin.FullscreenPlugin");
		}
		
		fullscreenPlugin.Call("SetFullscreen", true);
	}
	
	/// <summary>
	/// Event after a push notification has been received and the user has selected to open it
	/// </summary>
	private void PushAcceptedHandler(System.Collections.IDictionary d) {
		Debug.Log("OnPushAccepted");
		if(d!=null) {
			Debug.Log("OnPushAccepted: d != null");
			foreach(string key in d.Keys)  {
				Debug.Log("OnPushAccepted: Key = " + key + ", Value = " + d[key] + " of type " + d[key].GetType().FullName);
			}
			if(d.Contains("objectID") && d.Contains("typeID")) {
				Debug.Log("OnPushAccepted: has type and num");

				
				// The payload values must be boxed longs. Any other numeric boxing makes these
				// unboxing casts throw InvalidCastException.
				long objectID = (long) d["objectID"];
				long typeID = (long) d["typeID"];
				
				Debug.Log("OnPushAccepted: " + objectID + " " + typeID);
				
				SkyObjectType objType = (SkyObjectType) (int) typeID;
				
				Debug.Log("OnPushAccepted: " + objType);
				
				// An id of -1, Unknown and Satellite types are not looked up in the object map.
				if(objectID != -1L && objType != SkyObjectType.Unknown && objType != SkyObjectType.Satellite) {
					List<SkyObject> list = SkyCore.objects.map[objType];
					// The loop does not stop at the first match, so every object with this id is
					// selected in turn and the last one wins.
					foreach(SkyObject so in list) {
						if(so.id == objectID) {
							Debug.Log("OnPushAccepted: found object for selection");
							selection.SetSelectedObject(so);
							skyViewer.SetObserverCamera(so, 0.0f, () => { return; });
						}
						
					}
				}
				
			}
			
			if(d.Contains("objectName")) {
				Debug.Log("OnPushAccepted: has name");
				
				string objectName = (string) d["objectName"];
				
				Debug.Log("OnPushAccepted: " + objectName);
				
				// Handled independently of objectID/typeID, so a payload carrying both selects
				// twice. The name check runs last.
				if(objectName == "Santa") {
					if(SkyCore.objects.santa != null) { 
						selection.SetSelectedObject(SkyCore.objects.santa);
						skyViewer.SetObserverCamera(SkyCore.objects.santa, 0.0f, () => { return; });
					}
				}
				
			}
			
		}
		
	}
	
	/// <summary>
	/// Creates a button.
	/// </summary>
	/// <returns>
	/// The button.
	/// </returns>
	/// <param name='prefab'>
	/// Name of the prefab.
	/// </param>
	/// <param name='anchor_x'>
	/// X-coordinate anchor.
	/// </param>
	/// <param name='anchor_y'>
	/// Y-coordinate anchor.
	/// </param>
	/// <param name='parent'>
	/// The parent transform.
	/// </param>
	/// <param name='dlg'>
	/// Click event delegate.
	/// </param>
	public static Button CreateButton(string prefab, Control.anchor anchor_x, Control.anchor anchor_y, Transform parent, Button.OnClickDelegate dlg) {
		GameObject obj = Instantiate(Resources.Load("Prefabs/Interface/Buttons/" + prefab) as GameObject) as GameObject;
		obj.name = prefab;
		Button script = obj.GetComponent<Button>();
		// One unit in front of the parent, so the button draws over the interface.
		script.transform.position = parent.position - Vector3.forward;
		script.transform.parent = parent;
		script.Anchor = new[] { anchor_x, anchor_y };
		script.OnButtonClick = dlg;

		Utils.SetLayerRecursively(obj, parent.gameObject.layer);
		return script;
	}
	
	/// <summary>
	/// Closes all panels.
	/// </summary>
	/// <param name='withSpotter'>
	/// If set to <c>true</c> with spotter.
	/// </param>
	private void CloseAll(bool withSpotter = true) {
		if (withSpotter)
			spotterSwitcher.On = false;
		
		panelManager.CloseAll();		
	}
	
	/// <summary>
	/// Determines if Info camera enabled.
	/// </summary>
	/// <value>
	/// <c>true</c> if Info camera enabled; otherwise, <c>false</c>.
	/// </value>
	private bool InfoCameraEnabled {
		// Info-view gestures are ignored for constellations until the constellations item is
		// bought.
		get { return !(infoCamera.skyObject.type == SkyObjectType.Constellation && !StoreProvider.Instance.ItemBought("SWStore.Constellations")); }
	}
	
	/// <summary>
	/// Determines whether to skip touch detection.
	/// </summary>
	/// <value>
	/// <c>true</c> if it is skipped; otherwise, <c>false</c>.
	/// </value>
	private bool SkipTouch {
		// Touches are dropped while any panel or the info camera is animating, so gestures cannot
		// fight the transition.
		get {
			return panelManager.IsAnimating || infoCamera.IsAnimating;
		}
	}
	
	/// <summary>
	/// Raises the touch event.
	/// </summary>
	/// <param name='pos'>
	/// Position.
	/// </param>
	public override void OnBegin(Vector2 pos) {
		if (SkipTouch) return;
		
		if (States.isInfoMode) {
			if (InfoCameraEnabled)
				infoCamera.OnBegin(pos);
		}
		else {
			skyViewer.OnBegin(pos);
		}
	}
	
	/// <summary>
	/// Raises the end event.
	/// </summary>
	public override void OnEnd() {
		if (SkipTouch) return;
		
		if (States.isInfoMode) {
			if (InfoCameraEnabled)
				infoCamera.OnEnd();
		}
		else {
			skyViewer.OnEnd();
			CloseAll(false);
		}
	}
	
	/// <summary>
	/// Raises the click event.
	/// </summary>
	/// <param name='pos'>
	/// Position of click.
	/// </param>
	public override void OnClick(Vector2 pos) {
		if (SkipTouch) return;
		
		if (States.isInfoMode) {
			// In info mode, taps reach selection only for solar objects with missions, and nothing
			// else happens on tap.
			var sobj = infoCamera.skyObject as SolarObject;
			if (sobj != null && sobj.HasMissions) {
				selection.OnClick(pos);
			}
	        return;
		}
		
		if (panelManager.IsAnyOpen())
			return;
		
		selection.OnClick(pos);
	}
	
	/// <summary>
	/// Raises the move event.
	/// </summary>
	/// <param name='pos'>
	/// Position.
	/// </param>
	/// <param name='deltaPos'>
	/// Difference between current and precious positions.
	/// </param>
	public override void OnMove(Vector2 pos, Vector2 deltaPos) {
		if (SkipTouch) return;
		
		if (States.isInfoMode) {
			if (InfoCameraEnabled)
				infoCamera.OnMove(pos, deltaPos);
		}
		else {
			skyViewer.OnMove(pos, deltaPos);
			// The spotter is switched off only after the drag track exceeds 30 scaled pixels.
			// Small jitters keep it on.
			CloseAll(MouseManager.Track.magnitude > PixelScale * 30.0f);
		}
	}
	
	/// <summary>
	/// Raises the move2 event.
	/// </summary>
	/// <param name='pos'>
	/// Positions of touches.
	/// </param>
	/// <param name='deltaPos'>
	/// Differences between current and precious position of touches.
	/// </param>
	public override void OnMove2(Vector2[] pos, Vector2[] deltaPos) {
		if (SkipTouch) return;
		
		if (States.isInfoMode) {
			if (InfoCameraEnabled)
				infoCamera.OnMove2(pos, deltaPos);
		}
		else {
			if (!RealityOpened)
				skyViewer.OnMove2(pos, deltaPos);
			
			CloseAll(false);
		}
	}
	
	/// <summary>
	/// Raises the wheel event.
	/// </summary>
	/// <param name='wheel'>
	/// Wheel value.
	/// </param>
	public override void OnWheel(float wheel) {
		if (SkipTouch) return;
		
		if (States.isInfoMode) {
			if (InfoCameraEnabled)
				infoCamera.OnWheel(wheel);
		}
		else {
			if (!RealityOpened)
				skyViewer.OnWheel(wheel);
			
			CloseAll(false);
		}
	}
	
	/// <summary>
	/// Raises the slide event.
	/// </summary>
	/// <param name='pos'>
	/// Position.
	/// </param>
	/// <param name='deltaPos'>
	/// Difference between current and precious positions.
	/// </param>
	/// <param name='deltaTime'>
	/// Delta time.
	/// </param>
	public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime) {
		if (SkipTouch) return;
		
		if (States.isInfoMode) {
			if (InfoCameraEnabled)
				infoCamera.OnSlide (pos, deltaPos, deltaTime);
		}
		else {
			CloseAll(MouseManager.Track.magnitude > PixelScale * 30.0f);
		}
	}
	
	/// <summary>
	/// Returns limit of the click.
	/// </summary>
	/// <returns>
	/// The limit.
	/// </returns>
	public override float ClickLimit() {
		// With an unknown dpi (0), the limit falls back to 5 scaled pixels. Otherwise it is dpi /
		// 20, for example 16 px at 320 dpi.
		return Screen.dpi == 0 ? 5.0f * Utils.PixelScale() : Screen.dpi / 20.0f;
	}

	/// <summary>
	/// Refreshs the colors.
	/// </summary>
	public void RefreshColors() {
		Utils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
	}

	/// <summary>
	/// Raises the application pause event.
	/// </summary>
	/// <param name='pause'>
	/// If set to <c>true</c> pause.
	/// </param>
	void OnApplicationPause(bool pause) {
		// Augmented reality is closed whenever the app pauses or resumes. Fullscreen is reapplied
		// only on resume.
		RealityOpened = false;
		if (!pause) {
			SetFullscreen();
		}
	}
	
	/// <summary>
	/// Check screen orientation.
	/// </summary>
	private void CheckOrientation() {
		int width = Screen.width;
		int height = Screen.height;
		
		// Fires on any size change, including the first frame, because the cached size starts at
		// 0×0.
		if (_screenWidth != width || _screenHeight != height) {
			_screenWidth = width;
			_screenHeight = height;
			
			var handler = OrientationChanged;
			if (handler != null) {
				handler();
			}
		}
	}
	
    /// <summary>
    /// Updates every frame.
    /// </summary>
    private void Update() {
		CheckOrientation();
		
		// Half the screen height as orthographic size makes one world unit equal one pixel.
		interfaceCamera.orthographicSize = Screen.height / 2.0f;
		
		MouseManager.Update();
		HardwareInputManager.Update();
		
		// The action is run once on the next frame and then cleared, so a sharing error alert
		// appears from the frame loop.
		if (showAlertDelayed != null) {
			showAlertDelayed();
			showAlertDelayed = null;
		}
		
		// The update prompt waits 10 seconds after startup and for all panels to be closed. The
		// callback clears the flag, so it is asked once.
		if (!panelManager.IsAnyOpen() && Time.realtimeSinceStartup > 10.0 &&
			StoreProvider.Instance.shouldUpdateProduct) {
			panelManager.ShowAlertOkCancel( Localization.Localize("SHOULD_UPDATE_PRODUCT_title"),  Localization.Localize("SHOULD_UPDATE_PRODUCT_text"),
			                               (Button who) => { 
				StoreProvider.Instance.shouldUpdateProduct = false;
				if (who != null && who.name == "ButtonOk")
					OpenStore();
			});
		}
		
		timePicker.JD = SkyCore.navigator.JD;
		
		Layout();
		
		if (States.isNow) {
			timeSpinner.Stop();
			States.isNow = true;
		}
		
		if (States.shouldShowTutorial && !panelManager.IsAnyOpen()) {
			States.shouldShowTutorial = false;
			States.Save();
			OpenTutorial();
		}
		
		// The spotter stays usable while only an OK/Cancel alert is open.
		spotterSwitcher.Active = !panelManager.IsAnyOpenExceptOne(PanelType.AlertOkCancel);
		
		var animationSpeed = 10.0f;

		infoButton.interfaceAnimationSpeed = 10.0f;
		unlockButton.interfaceAnimationSpeed = 10.0f;
		
		var isAnyOpen = panelManager.IsAnyOpenOrAnimating || infoCamera.IsAnimating;
		
		foreach (var control in basicControls)
			MathEx.go_to(ref control.alpha, isAnyOpen? 0 : 1, Time.deltaTime * animationSpeed);
		
		MathEx.go_to(ref pointerArrow.interfaceVisibility, isAnyOpen? 0 : 1, Time.deltaTime * animationSpeed);
		
		var isSkyLiveOpen = panelManager.IsOpen(PanelType.SkyLive);
		searchButton.SetActive(!isSkyLiveOpen);
		realityButton.SetActive(spotterSwitcher.On);
		realityButton.SetOn(RealityOpened);
		
		timePicker.Active = !isSkyLiveOpen && !spotterSwitcher.On;
		timePicker.NowOpened = !States.isNow;
		
		SetTimeSpinnerLimits();
		// The spinner and the spectrum bar slide their full width in 0.5 seconds. The share view
		// moves its full height in 0.5 seconds (× 2).
		var deltaTimeSpinnerBorder = timeSpinner.DesignSize.x * Time.deltaTime / 0.5f;
		MathEx.go_to(ref timeSpinner.BorderMax.x, DesiredTimeSpinnerBorder, deltaTimeSpinnerBorder);
		
		var deltaSpectrumBarBorder = spectrumBar.DesignSize.x * Time.deltaTime / 0.5f;
		MathEx.go_to(ref spectrumBar.BorderMin.x, DesiredSpectrumBarBorder, deltaSpectrumBarBorder);
		
		var deltaShareBorder = shareView.DesignSize.y * Time.deltaTime * 2;
		MathEx.go_to(ref shareView.BorderMin.y, DesiredShareBorder, deltaShareBorder);
		
		// Bottom controls sit on top of the visible part of the share view, so they rise with it.
		foreach (var control in bottomControls)
			control.BorderMin.y = shareView.VisibleSize;
		
		pointerArrow.borderBottomLimit = shareView.VisibleSize;
		
		MathEx.go_to(ref shareView.alpha, ShowShareAlpha ? 1 : 0, Time.deltaTime * animationSpeed);
		
		// The Milky Way object is hidden while augmented reality is open. The check avoids calling
		// SetActive every frame.
		if (gala.activeSelf == RealityOpened) {
			gala.SetActive(!RealityOpened);
		}
		
		
		// Labels are shown only while the bar is being scrolled or is still moving. Otherwise they
		// fade out at one alpha unit per second.
		var isActive = ShowSpectrumBar && (spectrumBar == MouseManager.ScrolledControl || spectrumBar.sliderSpeed != 0);
		for(var i = 0; i != GalaScript.Count; ++i)
		{
			var labelPos = (2 - i) * spectrumBar.discretization + spectrumBar.sliderPos;
			var alpha = spectrumLabels[i].alpha;
			
			var expectedAlpha = 0.0f;
			if(isActive)
			{
				// A label centred on the slider is fully opaque, and it reaches zero at 2.5
				// discretizations away (0.4 × 2.5 = 1).
				expectedAlpha = 1.0f - Mathf.Clamp01((float)System.Math.Abs(0.4 * labelPos / spectrumBar.discretization));
				alpha = expectedAlpha;
			}
			else
			{
				Evrerel.Lib.MathEx.go_to (ref alpha, expectedAlpha, Time.deltaTime);
			}
			
			spectrumLabels[i].alpha = alpha;
			
			spectrumLabels[i].SetActive(alpha > 0);
		}
		
		
		// When the spectrum bar is hidden, the sky is led back to the visible mode. The blend
		// coefficient rises at 2 per second, and once it reaches 1 the mode is set outright and
		// the slider is reset to 0.
		if (!States.isSpectrumBarVisible && galaScript.GalaMode != GalaModes.Visible) {
			if (galaScript.BlendedMode == GalaModes.Visible) {
				if (galaScript.BlendCoef != null) {
					var coef = galaScript.BlendCoef.Value;
					Evrerel.Lib.MathEx.go_to (ref coef, 1.0f, Time.deltaTime * 2.0f);
					if (coef < 1.0f) {
					
						galaScript.SetBlendedMode(GalaModes.Visible, coef);
					
					} else {
						galaScript.SetMode (GalaModes.Visible);
						spectrumBar.sliderPos = 0;
					}
				}
			} else {
				// Starts the blend toward visible from 0 when no visible blend is in progress yet.
				galaScript.SetBlendedMode (GalaModes.Visible, 0.0f);
			}
		}
		
		var selectedObj = selection.GetSelectedObject;
		bool showSelectedButton = false;
		var needRebuildUI = false;

		infoButton.SetAlpha((selectedObj != null && !isAnyOpen) ? 1 : 0);
		
		infoButton.MouseControl = infoButton.alpha > 0.5f;
		infoButton.SetActive(infoButton.TargetAlpha != 0 || infoButton.alpha != 0);
		
		// Detects a selection appearing or disappearing while no panel is open, which requires a
		// caption and lock refresh.
		bool selectedActiveChanged = infoButton.gameObject.activeSelf != (selectedObj != null) && !isAnyOpen;
		bool selectedChanged = selectedObj != null && infoObject != selection.GetSelectedObject;
		// A width change (for example a rotation) also forces the info and unlock button widths to
		// be recomputed.
		bool limitChanged = infoLimit != get_size(true).x;
		
		if (selectedActiveChanged || selectedChanged || limitChanged || _updateInterface) {
			infoObject = selection.GetSelectedObject;
			infoLimit = get_size(true).x;
			// Leaves room for three button widths beside the caption.
			infoButton.WidthLimit = infoLimit - searchButton.DesignSize.x * 3;
			
			needRebuildUI = true;
			
			if (infoObject != null) {
				infoButton.CaptionText = infoObject.Title;
				showSelectedButton = true;
			}
		}
		
		// The lock state is recomputed only on a rebuild or on the first frame. Between rebuilds
		// objLocked keeps its last value.
		if (needRebuildUI || firstUpdate) {
			var unlockID = "";
			
			if (infoObject != null) {
				var unlockIDList = "";
				
				if (infoObject.type == SkyObjectType.Satellite) {
					unlockIDList = "SWStore.Satellites";
				}
				else if (infoObject.type == SkyObjectType.Constellation) {
					unlockIDList = "SWStore.Constellations";
				}
				else if (infoObject.type == SkyObjectType.DeepSpace) {
					unlockIDList = "SWStore.DSO";
				}
				else if (infoObject.type == SkyObjectType.Planet) {
					unlockIDList = "SWStore.PlanetsUpgrade";
				}
				
				if (!string.IsNullOrEmpty(unlockIDList) && !StoreProvider.Instance.ItemBought(unlockIDList)) {
					unlockID = unlockIDList;
				}
			}
			
			// Store changes raise _updateInterface through OnSomethingChanged, so a purchase
			// unlocks on the next frame.
			objLocked = unlockID != "" && !StoreProvider.Instance.ItemBought(unlockID);
			
			Debug.Log("UpdateUnlockedButton true, objLocked = " + objLocked + ", id = " + unlockID);
			
			if(objLocked)
			{
				unlockButton.CaptionText = Localization.Localize(StoreUtils.UnlockString(unlockID), "store");
				
				unlockButton.UpdateColorTags("MainInterface", "MainInterfaceBackground", "MainInterfaceBackgroundPressed");
			}
			unlockButton.WidthLimit = get_size(true).x - searchButton.DesignSize.x * 3;
		}
		
		firstUpdate = false;
		
		// Closing time picker
		if (showSelectedButton && objLocked) {
			timePicker.Opened = false;
		}
		
		var needShowUnlockButton = objLocked && !isAnyOpen && !timePicker.Opened;
		unlockButton.SetAlpha(needShowUnlockButton ? 1 : 0);
		unlockButton.MouseControl = unlockButton.alpha > 0.5f;

		// Mathf.Lerp clamps its t to 1, so this yields sliderPos / discretization. The fade is 1
		// at position 0 and 0 from one detent away in either direction.
		var sliderOffset = Mathf.Lerp (1.0f, (float)(spectrumBar.sliderPos / spectrumBar.discretization), 3.0f);
		States.visibleSpectreFade = 1.0f - Mathf.Clamp01 (Mathf.Abs (sliderOffset));
		
		// Cleared at the end of the frame, after every check above has seen the flag.
		_updateInterface = false;
	}
	
	/// <summary>
	/// Gets a value indicating whether the share view is to be shown.
	/// </summary>
	/// <value>
	/// <c>true</c> if the share view is to be shown; otherwise, <c>false</c>.
	/// </value>
	private bool ShowShare {
		get { return _shareViewEnabled; }
	}
	
	/// <summary>
	/// Gets a value indicating whether the share view is to be shown (alpha animation).
	/// </summary>
	/// <value>
	/// <c>true</c> if the share view alpha is to be shown; otherwise, <c>false</c>.
	/// </value>
	private bool ShowShareAlpha {
		get { return !panelManager.IsAnyOpenOrAnimating && !infoCamera.IsAnimating; }
	}
	
	/// <summary>
	/// Gets the share view Y-coordinate.
	/// </summary>
	/// <value>
	/// The share view Y-coordinate.
	/// </value>
	private float DesiredShareBorder {
		get {
			if (shareView == null)
				return 0.0f;
			
			return (ShowShare ? 0.0f : -shareView.DesignSize.y);
		}
	}
	
	/// <summary>
	/// Gets a value indicating whether the spectrum bar is to be shown.
	/// </summary>
	/// <value>
	/// <c>true</c> if the spectrum bar is to be shown; otherwise, <c>false</c>.
	/// </value>
	private bool ShowSpectrumBar {
		get { return States.isSpectrumBarVisible && !panelManager.IsAnyOpenOrAnimating && !infoCamera.IsAnimating && !RealityOpened; }
	}
	
	/// <summary>
	/// Gets the spectrum bar X-coordinate.
	/// </summary>
	/// <value>
	/// The spectrum bar X-coordinate.
	/// </value>
	private float DesiredSpectrumBarBorder {
		get { return ShowSpectrumBar ? 4.0f : -spectrumBar.DesignSize.x; }
	}
	
	/// <summary>
	/// Gets a value indicating whether the time spinner is to be shown.
	/// </summary>
	/// <value>
	/// <c>true</c> if the time spinner is to be shown; otherwise, <c>false</c>.
	/// </value>
	private bool ShowTimeSpinner {
		get { return !spotterSwitcher.On && timePicker.Opened && !panelManager.IsAnyOpenOrAnimating && !infoCamera.IsAnimating; }
	}
	
	/// <summary>
	/// Gets the time spinner X-coordinate.
	/// </summary>
	/// <value>
	/// The time spinner X-coordinate.
	/// </value>
	private float DesiredTimeSpinnerBorder {
		get { return ShowTimeSpinner ? 4.0f : -timeSpinner.DesignSize.x; }
	}
	
	/// <summary>
	/// Event after the button has been clicked.
	/// </summary>
	/// <param name='sender'>
	/// The clicked button.
	/// </param>
	private void OnButtonClick( Button sender) {
		if (panelManager.IsAnyOpenOrAnimating)
			return;
		
		Debug.Log("On Button Click " + sender.name);
		
		Audio.PlayClick();
		
		if (sender == searchButton) {
			if (panelManager.IsAnyOpen()) return;
			
			SharingOpened = false;
			panelManager.CloseAll();
			panelManager.Open(PanelType.Search);
			FlurryAgent.Instance.logEvent("Show Search");
			
			return;
		}
		
		if (sender == realityButton) {
			RealityOpened = !RealityOpened;
			States.shouldShowAugmentedReality = RealityOpened;
			SharingOpened = false;
			panelManager.CloseAll();
			if (RealityOpened) {
				FlurryAgent.Instance.logEvent("Enable Augmented Reality");
			}
			else {
				FlurryAgent.Instance.logEvent("Disable Augmented Reality");
			}
			return;
		}
		
		if (sender == menuButton) {
			if (!panelManager.IsAnyOpen()) {
				panelManager.CloseAll();
				FlurryAgent.Instance.logEvent("Show Menu");
				if (_menuView == null) {
					CreateMenu();
				}
				panelManager.Open(PanelType.Menu);
			}

			return;
		}

		// Falls through after opening info. The remaining sender checks do not match infoButton.
		if (sender == infoButton) {

			if (panelManager.IsAnyOpen())
				return;

			OpenInfo();
		}
		
		if (sender == unlockButton) {
			var unlockID = "";
			
			if (infoObject != null) {
				var unlockIDList = "";
				
				if (infoObject.type == SkyObjectType.Satellite) {
					unlockIDList = "SWStore.Satellites";
				} else if (infoObject.type == SkyObjectType.Constellation) {
					unlockIDList = "SWStore.Constellations";
				} else if (infoObject.type == SkyObjectType.DeepSpace) {
					unlockIDList = "SWStore.DSO";
				} else if (infoObject.type == SkyObjectType.Planet) {
					unlockIDList = "SWStore.PlanetsUpgrade";
				}
				
				// Mirrors the lock check in Update, so the store opens only for an item that is
				// not yet bought.
				if (!string.IsNullOrEmpty(unlockIDList) && !StoreProvider.Instance.ItemBought(unlockIDList)) {
					unlockID = unlockIDList;
				}
			}
			
			if (unlockID != "") {
				FlurryAgent.Instance.logEvent("Unlock Button", new Dictionary<string, string> {
					{ "ItemId", unlockID },
				});
				OpenStore(unlockID);
			}
			return;
		}
		
		if (sender == spotterButton) {
			spotterSwitcher.On = !spotterSwitcher.On;
			return;
		}
	}
	
	/// <summary>
	/// Opens the item in the store.
	/// </summary>
	/// <param name='storeID'>
	/// Item ID.
	/// </param>
	public void OpenStore(string storeID) {
		if (panelManager.CloseAll()) {
			panelManager.Open(PanelType.Store);
			var storeView = panelManager.GetPanel(PanelType.Store) as StoreView;
			if (storeView == null) {
				Debug.LogError("StoreView is null");
			}
			else {
				storeView.OpenItem(storeID, true);
			}
		}
	}
	
	/// <summary>
	/// Opens the item in the store from info view.
	/// </summary>
	/// <param name='storeID'>
	/// Item ID.
	/// </param>
	public void OpenStoreFromInfo (string storeID) {
		// The store cannot open while the info camera is still zoomed in, so the id is kept until
		// InfoCameraZoomedOut.
		openStoreID = storeID;
		CloseInfo();
	}

	/// <summary>
	/// Closes the info view.
	/// </summary>
	public void CloseInfo() {
		infoCamera.Hide();
		
		panelManager.Close(PanelType.Info);

		if (!States.isNow) {
			timeSpinner.Continue();
		}
	}
	
	/// <summary>
	/// Opens the info view.
	/// </summary>
	public void OpenInfo() {
		SkyObjectType type = selection.SelectedType;
		// Satellite info requires the installed store item. Without it the store opens in place of
		// the info view.
		if (type == SkyObjectType.Satellite && !StoreProvider.Instance.ItemInstalled("SWStore.Satellites")) {
			OpenStore("SWStore.Satellites");
		}
		else {
			spotterSwitcher.On = false;
			// The spinner is stopped while info is shown and resumed in CloseInfo, in both cases
			// only outside "now" mode.
			if (!States.isNow) {
				timeSpinner.Stop();
			}
			var so = selection.GetSelectedObject;
			panelManager.CloseAll();
			var info = panelManager.GetPanel(PanelType.Info) as InfoView;
			info.Prepare();
			infoCamera.Show(so);
			// This is a one-shot subscription. OpenInfoAfterCameraAnimation removes itself, so the
			// Info panel opens once per zoom-in.
			infoCamera.infoCameraZoomedIn += OpenInfoAfterCameraAnimation;
			
			if (so != null) {
				FlurryAgent.Instance.logEvent("Show Info", new Dictionary<string, string> {
					{ "ObjectType", so.type.ToString() },
					{ "ObjectName", so.name },
				});
			}
		}
	}
	
	/// <summary>
	/// Opens the info panel after camera animation.
	/// </summary>
	private void OpenInfoAfterCameraAnimation() {
		panelManager.Open(PanelType.Info);
		infoCamera.infoCameraZoomedIn -= OpenInfoAfterCameraAnimation;
	}
	
	/// <summary>
	/// Handle InfoCamera zoom out event.
	/// </summary>
	private void InfoCameraZoomedOut() {
		// Consumes the pending store request once. It is cleared whether or not one was set.
		if (openStoreID != null) {
			OpenStore (openStoreID);
		}
		openStoreID = null;
	}
	
	/// <summary>
	/// Gets or sets a value indicating whether the augmented reality is opened.
	/// </summary>
	/// <value>
	/// <c>true</c> if augmented reality is opened; otherwise, <c>false</c>.
	/// </value>
	public bool RealityOpened {
		get { return reality != null && reality.Opened; }
		set {
			// Returns early when the value is unchanged, so visual effects and saved state are not
			// touched twice.
			if (RealityOpened == value) return;

			// RealityPlane may refuse to open. The read-back below detects that.
			reality.Opened = value;

			// Check if augmented reality is supported on this device.
			if (value != reality.Opened) return;
			
			// Runs only when the plane actually took the new state.
			States.UpdateVisualEffectsBlock(value);
			
			if (value) {
				// Augmented reality always shows the current time, so "now" is forced and saved
				// before unzooming to the reality camera field of view.
				States.isNow = true;
				States.Save();
				skyViewer.UnZoom(RealityCameraFieldOfView);
			}
		}
	}
	
	/// <summary>
	/// Sets the time spinner boundaries.
	/// </summary>
	private void SetTimeSpinnerLimits() {
		double fromJD = FromJD;
		double toJD = ToJD;
		var satellite = skyViewer.GetTrackedObject as Satellite;
		if (satellite != null) {
			var nowJD = SkyCore.NowJD;
			fromJD = nowJD - Satellite.VALID_TIME_INTERVAL;
			toJD = nowJD + Satellite.VALID_TIME_INTERVAL;
		}
		
		var mode = timePicker.GetSelectedMode();
		// The mode indexes TimeStep directly, so TimePicker modes must stay within 0..4, ordered
		// year, month, day, hour, minute.
		double step = TimeStep[mode] / timeSpinner.discretization;
		
		// The spinner limits are positions, not dates. Each position unit moves TimeStep[mode] /
		// discretization days. For example, with discretization 100 in day mode one unit is 0.01
		// day, so a toJD 10 days ahead gives maximalPos = sliderPos + 1000.
		timeSpinner.maximalPos = timeSpinner.sliderPos + (toJD - SkyCore.navigator.JD) / step;
		// Mirrors the maximum. The distance back to fromJD is converted to units and measured from
		// the current slider position, so the spinner can never scroll past the range.
		timeSpinner.minimalPos = timeSpinner.sliderPos - (SkyCore.navigator.JD - fromJD) / step;
	}
	
	/// <summary>
	/// Gets time step with limitations.
	/// </summary>
	/// <returns>
	/// Time step.
	/// </returns>
	/// <param name='jd'>
	/// Current Julian date.
	/// </param>
	/// <param name='step'>
	/// Initial Julian date step.
	/// </param>
	private double TimeStepAfterLimitations(double jd, double step) {
		double result = step;
		double leftJD = FromJD;
		double rightJD = ToJD; 
		
		var satellite = skyViewer.GetTrackedObject as Satellite;
		if (satellite != null) {
			var currentJD = SkyCore.NowJD;
			// The satellite window is shrunk by 0.0008 day (about 69 seconds) on each side. The
			// clamped JD therefore stays strictly inside the interval where satellite data is
			// valid.
			leftJD = currentJD - Satellite.VALID_TIME_INTERVAL + 0.0008;
			rightJD = currentJD + Satellite.VALID_TIME_INTERVAL - 0.0008;
			// Keeps the sign of the step but caps its size at the satellite's TopSpeed.
			result = Math.Sign(step) * Math.Min(Math.Abs(step), satellite.TopSpeed);
		}
		
		// Clamps the step so that jd + step lands within [leftJD, rightJD]. A step that would
		// cross a bound is cut short exactly at it.
		return Evrerel.Lib.MathEx.clamp(result, leftJD - jd, rightJD - jd);
	}
	
	/// <summary>
	/// Raises the time spinner change event.
	/// </summary>
	/// <param name='who'>
	/// The Spinner.
	/// </param>
	/// <param name='pos'>
	/// Position.
	/// </param>
	/// <param name='deltaPos'>
	/// Difference between current and precious position.
	/// </param>
	private void OnTimeSpinnerChanged(Spinner who, double pos, double deltaPos) {
		// Any real movement of the spinner leaves "now" mode. A zero delta from a settle callback
		// keeps it.
		if (deltaPos != 0.0)
			States.isNow = false;
		
		var mode = timePicker.GetSelectedMode();
		double step = TimeStep[mode] * deltaPos / who.discretization;
		
		SkyCore.JDstep = TimeStepAfterLimitations(SkyCore.navigator.JD, step);

		var tracked = skyViewer.GetTrackedObject as SolarObject;
		// TOWARDS physics is used only in mode 0 while tracking a solar object whose
		// TrajectoryPeriod is at most 3650. Every other case spins kinetically.
		timeSpinner.physicsType = (mode > 0 || tracked == null || tracked.TrajectoryPeriod() > 3650)
			? Spinner.PhysicsType.KINETIC
				: Spinner.PhysicsType.TOWARDS;
	}
	
	/// <summary>
	/// Gets or sets the JDspeed.
	/// </summary>
	/// <value>
	/// The JD speed.
	/// </value>
	public double JDspeed {
		get {
			var mode = timePicker.GetSelectedMode();
			return TimeStep[mode] * timeSpinner.sliderSpeed / timeSpinner.discretization;
		}
		set { 
			var mode = timePicker.GetSelectedMode();
			// This is the exact inverse of the getter, so setting and reading back JDspeed in the
			// same mode round-trips.
			timeSpinner.sliderSpeed = value * timeSpinner.discretization / TimeStep[mode];
		}
	}
	
	/// <summary>
	/// Raises the time picker mode change event.
	/// </summary>
	/// <param name='who'>
	/// The TimePicker.
	/// </param>
	/// <param name='mode'>
	/// Mode.
	/// </param>
	private void OnTimePickerModeChanged(TimePicker who, int mode) {
		Audio.PlayClick();
		
		timeSpinner.Stop();
		CloseAll();
	}
	
	/// <summary>
	/// Raises the time picker button click event.
	/// </summary>
	/// <param name='who'>
	/// The TimePicker.
	/// </param>
	/// <param name='ident'>
	/// Button's identificator.
	/// </param>
	private void OnTimePickerButtonClick(TimePicker who, string id) {
		if (panelManager.IsAnyOpen()) {
			return;
		}
		
		Audio.PlayClick();
		if (id == "now") {
			FlurryAgent.Instance.logEvent("Time Picker - Click Now");
			timeSpinner.Stop();
			States.isNow = true;
			States.Save();
		}
		else if (id == "clock") {
			FlurryAgent.Instance.logEvent("Time Picker - Click Clock");
		}
		
		CloseAll();
	}
	
	/// <summary>
	/// Raises the spectrum bar change event.
	/// </summary>
	/// <param name='who'>
	/// The Gala Spinner.
	/// </param>
	/// <param name='pos'>
	/// Position.
	/// </param>
	/// <param name='deltaPos'>
	/// Difference between current and previous position.
	/// </param>
	private void OnSpectrumBarChanged(Spinner who, double pos, double deltaPos) {	
		for(var i = 0; i != GalaScript.Count; ++i)
		{
			// Label i sits (2 - i) discretizations from the slider origin, so its offset tracks
			// the bar while dragging.
			var labelPos = (2 - i) * spectrumBar.discretization + pos;
			spectrumLabels[i].BorderMin.y = 
				(float)labelPos + 
					(spectrumBar.get_size(true).y - spectrumLabels[i].get_expected_size(spectrumBar).y) / 2.0f;
		}
		
		// Shifts the slider by +2 so the range set in Start (-2..4 discretizations) maps onto mode
		// ids 0..6. For example, pos = 0.7 × discretization gives 2.7.
		var actualBarPos = Mathf.Clamp(
								(float)(pos / who.discretization) + 2,
								0.0f,
								6.0f
							   );
		
		// Rounds to the nearest mode. For example, 2.7 gives mode 3.
		var visibleModeId = (int)Math.Floor(actualBarPos + 0.5f);
		var visibleMode = (GalaModes)visibleModeId;
		galaScript.SetMode(visibleMode);
		
		// Within 0.05 of a mode the bar counts as snapped, and no blend is set.
		if(Mathf.Abs(visibleModeId - actualBarPos) < 0.05f) return;
		
		var anotherMode = visibleModeId + Math.Sign(actualBarPos - visibleModeId);
		// Blends toward the neighbouring mode on the slider's side, weighted by the distance. For
		// example, at 2.7 mode 3 blends with mode 2 at 0.3.
		galaScript.SetBlendedMode((GalaModes)anotherMode, Mathf.Abs(actualBarPos - visibleModeId));
	}
	
	/// <summary>
	/// Raises the sky scale changed event.
	/// </summary>
	/// <param name='scale'>
	/// Scale.
	/// </param>
	private void OnSkyScaleChanged(float scale) {
		if (starsScript != null) {
			starsScript.SetStarParameters(States.magnitude, scale);
		}
	}
	
	/// <summary>
	/// Raises the spotter changed event.
	/// </summary>
	/// <param name='spotter'>
	/// 'true' if spotter is enabled.
	/// </param>
	private void OnSpotterChanged(bool spotter) {
		// Turning the spotter on stops time travel and closes the picker. Augmented reality
		// reopens only if the user last left it on.
		if (spotter) {
			timeSpinner.Stop();
			timePicker.Opened = false;
			if (States.shouldShowAugmentedReality) {
				RealityOpened = true;
			}
		}
		else {
			RealityOpened = false;
		}
	}

	/// <summary>
	/// Event after the system share finished.
	/// </summary>
	/// <param name='mode'>
	/// The system share mode.
	/// </param>
	/// <param name='result'>
	/// The system share result.
	/// </param>
	private void HandleOnSharingFinished(Sharing.SharingMode mode, Sharing.SharingResult result) {
		if (result == Sharing.SharingResult.Error)
		{
			switch (mode) {
				case Sharing.SharingMode.Twitter:
				case Sharing.SharingMode.Facebook:
				case Sharing.SharingMode.Activity:
					// Only Twitter, Facebook and Activity failures show an alert. Email and
					// gallery errors are silent.
					showAlertDelayed = () => {
						panelManager.ShowAlertOk(Localization.Localize("MessageErrorTitle", "share"), Localization.Localize("MessageErrorText", "share"), (who) => {
						});
					};
					break;
			}
		}
	}

	/// <summary>
	/// Event after the panel has been loaded.
	/// </summary>
	/// <param name='sender'>
	/// Panel manager.
	/// </param>
	/// <param name='panel'>
	/// Loaded panel.
	/// </param>
	private void HandlePanelLoaded(object sender, Panel panel) {
		// Each loaded SearchView gets a fresh provider wired to this controller's scene objects.
		SearchView searchView = panel as SearchView;
		if (searchView != null) {
			StarWalkSearchProvider provider = new StarWalkSearchProvider();
			provider.SearchView = searchView;
			provider.InterfaceScript = this;
			provider.SelectionScript = selection;
			provider.SkyViewerScript = skyViewer;
			provider.SpotterSwitcher = spotterSwitcher;
			provider.SatellitesScript = SkyCore.satellites;
			searchView.searchProvider = provider;
		}
	}
	
	/// <summary>
	/// Menu parameter.
	/// </summary>
	/// <typeparam name='T'>
	/// Parameter type.
	/// </typeparam>
	public class MenuParameter<T> {
		
		/// <summary>
		/// Initializes a new instance of the <see cref="InterfaceScript+MenuParameter`1"/> class.
		/// </summary>
		/// <param name='getter'>
		/// Getter to get the current value.
		/// </param>
		/// <param name='setter'>
		/// Setter to a new value.
		/// </param>
		public MenuParameter(Func<T> getter, Action<T> setter) {
			Getter = getter;
			Setter = setter;
		}
		
		/// <summary>
		/// Gets the getter.
		/// </summary>
		/// <value>
		/// The getter.
		/// </value>
		public Func<T> Getter { get; private set; }
		
		/// <summary>
		/// Gets the setter.
		/// </summary>
		/// <value>
		/// The setter.
		/// </value>
		public Action<T> Setter { get; private set; }
	}

	public enum ShareItemTypes
	{
		Email,
		Twitter,
		Facebook,
		Instagram,
		Other,
		Gallery,
		Rate,
		Activity,
	}
	
	#endregion
	
}
