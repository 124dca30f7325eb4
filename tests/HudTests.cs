// The HUD's jobs: the interface's buttons, time travel, the menu's settings and actions, sharing, the panels, the
// tutorial, Sky Live, push notifications, Back and pause; each started from the app as the example starts it.
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

static class Hud
{
	/// <summary>
	/// Starts the app as the example does, into the Sky level; the licence check quits it at the second frame, and the
	/// jobs are driven behind it with Player.Step.
	/// </summary>
	public static InterfaceScript Start(bool firstRun = false, Action device = null)
	{
		TestPlayer.Start();
		// The state a new process starts with (statics outlive a test): sharing, the store and billing.
		typeof(Sharing).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		typeof(StoreProvider).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		Billing.Reset();
		AndroidJavaPlugins.Calls.Clear();
		Application.OpenedURLs.Clear();
		// A device where the app ran before: the tutorial was seen.
		if (!firstRun)
			PlayerPrefs.SetInt("shouldShowTutorial", 0);
		if (device != null)
			device();
		Program.StartFirstScene();
		Player.Run(10);
		return SkyCore.interfaceScript;
	}

	public static T Find<T>(string path) where T : Component
	{
		return GameObject.Find(path).GetComponent<T>();
	}

	/// <summary>A finger tapped on the control.</summary>
	public static void Tap(Control control)
	{
		Ui.Tap(Ui.ScreenPoint(control));
	}

	/// <summary>Opens the menu with its button, then the page of the item named (null: the first page).</summary>
	public static NewMenuView Menu(string page)
	{
		Tap(Find<Button>("Interface/MenuButton"));
		Steps(30);
		var menu = GameObject.Find("Interface/MenuView").GetComponent<NewMenuView>();
		if (page != null && menu.CurrentItem != page)
		{
			Tap(Row(menu, page));
			Steps(2);
		}
		return menu;
	}

	/// <summary>The menu's row of the item named.</summary>
	public static TextButton Row(NewMenuView menu, string name)
	{
		return menu.GetComponentsInChildren<TextButton>().First(row => row.name == name);
	}

	public static void Steps(int frames)
	{
		for (int i = 0; i < frames; i++)
			Player.Step();
	}
}

/// <summary>Makes a call once, in the next frame's Update.</summary>
public class InFrame : MonoBehaviour
{
	public Action Do;

	void Update()
	{
		if (Do != null)
			Do();
		Do = null;
	}
}

public class HudTests
{
	static PanelManager Panels { get { return GameObject.Find("PanelManager").GetComponent<PanelManager>(); } }

	[Fact]
	public void TutorialOpensOnFirstRunWithEightSlidesAndClosesAtTheEnd()
	{
		Hud.Start(true);
		Hud.Steps(30);
		Assert.True(Panels.IsOpen(PanelType.Tutorial));
		Assert.False(PlayerPrefs.GetInt("shouldShowTutorial", 1) != 0);

		var tutorial = (TutorialView)Panels.GetPanel(PanelType.Tutorial);
		var dots = tutorial.transform.Find("PageIndicator");
		var skipTitle = tutorial.transform.Find("SkipButton/Title").GetComponent<SpriteText>();
		var slideView = tutorial.transform.Find("SlideView").GetComponent<TutorialSlideView>();
		Assert.Equal(8, dots.childCount);
		Vector2 centre = Ui.ScreenPoint(slideView);
		for (int page = 1; page < 8; page++)
		{
			Ui.Swipe(centre, centre - new Vector2(120, 0));
			Hud.Steps(30);
			Assert.Equal(page, slideView.CurrentSlide);
		}
		Assert.Equal("Close", skipTitle.Text);
		Ui.Tap(Ui.ScreenPoint(tutorial.transform.Find("SkipButton").GetComponent<Button>()));
		Hud.Steps(30);
		Assert.False(Panels.IsOpen(PanelType.Tutorial));
		Assert.False(Panels.IsAnyOpenOrAnimating);
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void HudButtonsOpenTheMenuSwitchTheSpotterAndRealityCentreAndUnlockTheSelection()
	{
		var ui = Hud.Start();
		Hud.Steps(30);
		Assert.False(Panels.IsAnyOpen());

		// Menu
		Hud.Tap(Hud.Find<Button>("Interface/MenuButton"));
		Hud.Steps(30);
		Assert.True(Panels.IsOpen(PanelType.Menu));
		// The HUD fades out while a panel is open, and back in when it closes.
		Assert.Equal(0, Hud.Find<Button>("Interface/MenuButton").alpha);
		Panels.CloseAll();
		Hud.Steps(30);
		Assert.Equal(1, Hud.Find<Button>("Interface/MenuButton").alpha);

		// Search
		Hud.Tap(Hud.Find<Button>("Interface/SearchButton"));
		Hud.Steps(30);
		Assert.True(Panels.IsOpen(PanelType.Search));
		Panels.CloseAll();
		Hud.Steps(30);

		// Spotter, then augmented reality, which forces "now"
		var spotter = SkyCore.spotterSwitcher;
		var reality = ui.transform.Find("RealityButton").GetComponent<CheckBox>();
		Assert.False(reality.gameObject.activeSelf);
		Hud.Tap(Hud.Find<Button>("Interface/SpotterButton"));
		Hud.Steps(30);
		Assert.True(spotter.On);
		Assert.True(reality.gameObject.activeSelf);
		// The spotter button's arrow points along the compass heading.
		var arrow = Hud.Find<Transform>("Interface/SpotterButton/arrow");
		Assert.Equal(Quaternion.AngleAxis(SkyCore.gyroCompass.Heading(), Vector3.forward), arrow.localRotation);
		Application.Authorized = UserAuthorization.WebCam;
		WebCamTexture.devices = new[] { new WebCamDevice { name = "back", isFrontFacing = false } };
		States.isNow = false;
		Hud.Tap(reality);
		Hud.Steps(5);
		Assert.True(ui.RealityOpened);
		Assert.True(States.isNow);
		Assert.True(States.shouldShowAugmentedReality);
		Hud.Tap(Hud.Find<Button>("Interface/SpotterButton"));
		Hud.Steps(5);
		Assert.False(spotter.On);
		Assert.False(ui.RealityOpened);

		// A selected planet of the pack not yet bought: the Info button fades in with its name, the Unlock button
		// with the pack's offer, and Target centres the view on it.
		var info = ui.transform.Find("InfoButton").GetComponent<DynamicButton>();
		var unlock = ui.transform.Find("UnlockButton").GetComponent<DynamicButton>();
		Assert.Equal(0, info.alpha);
		var mars = SkyCore.objects.SolarObjectByTag("Mars");
		SkyCore.selection.SetSelectedObject(mars);
		Hud.Steps(60);
		Assert.Equal(1, info.alpha);
		Assert.Equal(mars.Title, info.Caption.Text);
		Assert.Equal(1, unlock.alpha);
		Assert.NotEqual("", unlock.Caption.Text);
		Hud.Tap(unlock);
		Hud.Steps(30);
		Assert.True(Panels.IsOpen(PanelType.Store));
		Assert.True(((StoreView)Panels.GetPanel(PanelType.Store)).IsItemOpen);
		Panels.CloseAll();
		Hud.Steps(30);
		Hud.Tap(info.GetChild<Button>("Target", false));
		Hud.Steps(5);
		Assert.Same(mars, SkyCore.skyViewer.GetTrackedObject);

		// Info zooms the info camera to the selection, then opens its page.
		Hud.Tap(info);
		Hud.Steps(5);
		Assert.True(States.isInfoMode || SkyCore.infoCamera.IsAnimating);
		Hud.Steps(120);
		Assert.True(Panels.IsOpen(PanelType.Info));
		Assert.Same(mars, SkyCore.infoCamera.skyObject);

		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void TimePickerAndSpinnerTravelInTimeWithinTheLimitsAndNowComesBack()
	{
		var ui = Hud.Start();
		Hud.Steps(5);
		var picker = Hud.Find<TimePicker>("Interface/TimePicker");
		var spinner = Hud.Find<Spinner>("Interface/TimeSpinner");
		double now = SkyCore.navigator.JD;
		Assert.True(States.isNow);

		// The clock opens the fields; the day field is the spinner's unit, and it shows the date.
		Hud.Tap(picker.GetChild<Button>("clock", false));
		Hud.Steps(40);
		Assert.True(picker.Opened);
		Assert.Equal(4f, spinner.BorderMax.x);
		var local = DateTime.Now;
		Assert.Equal(local.Year.ToString(), picker.GetChild<SpriteText>("year/Title", false).Text);
		Assert.Equal(2, picker.GetSelectedMode());

		// A flick up the spinner runs the time on by whole days.
		Vector2 centre = Ui.ScreenPoint(spinner);
		Ui.Swipe(centre, centre + new Vector2(0, 120));
		Hud.Steps(120);
		Assert.False(States.isNow);
		double days = SkyCore.navigator.JD - now;
		Assert.True(days >= 1, "days " + days);

		// The year field makes years the spinner's unit.
		Hud.Tap(picker.GetChild<CheckBox>("year", false));
		Hud.Steps(2);
		Assert.Equal(0, picker.GetSelectedMode());
		Assert.Equal(0, spinner.sliderSpeed);

		// Now
		Hud.Tap(picker.GetChild<Button>("now", false));
		Hud.Steps(2);
		Assert.True(States.isNow);
		Assert.Equal(1, PlayerPrefs.GetInt("isNow"));
		Assert.Equal(SkyCore.NowJD, SkyCore.navigator.JD, 6);

		// The fields show each date in the device zone's offset of that date: winter and summer time in Berlin.
		Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
		TimeZoneInfo.ClearCachedData();
		try
		{
			States.isNow = false;
			Func<int, string> hourOn = month => {
				SkyCore.navigator.JD = Evrerel.Space.AstroConstants.DateToJD(new DateTime(2026, month, 15, 0, 25, 0));
				Hud.Steps(2);
				return picker.GetChild<SpriteText>("hour/Title", false).Text;
			};
			Assert.Equal("01", hourOn(1));
			Assert.Equal("02", hourOn(7));
			// A date before year 1, which DateTime cannot hold, shows too.
			SkyCore.navigator.JD = 1356538.5;
			Hud.Steps(2);
			Assert.Equal("999 BC", picker.GetChild<SpriteText>("year/Title", false).Text);
		}
		finally
		{
			Environment.SetEnvironmentVariable("TZ", null);
			TimeZoneInfo.ClearCachedData();
		}
		Assert.Empty(Player.Exceptions);
	}

	/// <summary>
	/// The spinner's range each frame: from 1 January -998 to 1 January 6000, or a week either side of now while a
	/// satellite is tracked; positions count TimeStep[mode] / discretization days.
	/// </summary>
	[Theory]
	[InlineData(2, false)]
	[InlineData(0, false)]
	[InlineData(4, true)]
	public void TimeSpinnerLimitsFollowTheModeAndATrackedSatellite(int mode, bool satellite)
	{
		Hud.Start();
		Hud.Steps(2);
		var picker = Hud.Find<TimePicker>("Interface/TimePicker");
		var spinner = Hud.Find<Spinner>("Interface/TimeSpinner");
		if (satellite)
		{
			string category = SatellitesCollection.priorityCategories[0];
			SatellitesCollection.LoadCategory(category, false, false);
			SkyCore.skyViewer.SetObserverCamera(SatellitesCollection.FindCategory(category).satellites.First(), 0);
		}
		// The clock opens the fields, and the field tapped is the mode.
		Hud.Tap(picker.GetChild<Button>("clock"));
		Hud.Steps(2);
		Hud.Tap(picker.GetChild<Button>(new[] { "year", "month", "day", "hour", "minute" }[mode]));
		Hud.Steps(1);
		Assert.Equal(mode, picker.GetSelectedMode());

		double step = new[] { 365.0, 30.0, 1.0, 1.0 / 24.0, 1.0 / 1440.0 }[mode] / spinner.discretization;
		double from = satellite ? SkyCore.NowJD - 7 : 1356538.5, to = satellite ? SkyCore.NowJD + 7 : 3912514.5;
		Assert.Equal(to, SkyCore.navigator.JD + (spinner.maximalPos - spinner.sliderPos) * step, 4);
		Assert.Equal(from, SkyCore.navigator.JD - (spinner.sliderPos - spinner.minimalPos) * step, 4);
	}

	[Theory]
	[InlineData("NightMode", "IsNightMode")]
	[InlineData("Ecliptic", "ShowEcliptic")]
	[InlineData("Satellites", "isSatellitesVisible")]
	[InlineData("Spectrum", "isSpectrumBarVisible")]
	[InlineData("Atmosphere", "Atmosphere")]
	[InlineData("Water", "Water")]
	[InlineData("Horizon", "Horizon")]
	[InlineData("ConstellationBlink", "ConstellationBlink")]
	[InlineData("Meteors", "Meteors")]
	[InlineData("Sound", "isSounds")]
	[InlineData("Music", "isMusic")]
	public void MenuToggleChangesItsSettingAndSavesIt(string item, string key)
	{
		IMenuController ui = Hud.Start();
		Hud.Steps(2);
		var menu = Hud.Menu("Settings");
		bool before = ui.GetBoolean(item);
		var row = Hud.Row(menu, item);
		row.OnButtonClick(row);
		Hud.Steps(1);

		Assert.Equal(!before, ui.GetBoolean(item));
		Assert.Equal(!before, PlayerPrefs.GetInt(key) != 0);
		Assert.EndsWith(!before ? "On" : "Off", Hud.Row(menu, item).Text);
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void MenuSettingsReachTheSky()
	{
		IMenuController ui = Hud.Start();
		Hud.Steps(2);
		var menu = Hud.Menu("Settings");
		Action<string> click = name => { var row = Hud.Row(menu, name); row.OnButtonClick(row); Hud.Steps(1); };

		click("NightMode");
		Assert.True(Styles.Instance.NightMode);
		click("Spectrum");
		Panels.CloseAll();
		Hud.Steps(60);
		Assert.Equal(4f, Hud.Find<Spinner>("Interface/SpectrumBar").BorderMin.x);

		// The constellations' choice runs None, Images, Lines, Both.
		menu = Hud.Menu("Settings");
		Assert.Equal("Both", ui.GetString("ConstellationItem"));
		var seen = new List<string>();
		for (int i = 0; i < 4; i++)
		{
			click("ConstellationItem");
			seen.Add(ui.GetString("ConstellationItem") + " " + States.isConstellationImageVisible + " " + States.isConstellationLinesVisible);
		}
		Assert.Equal(new[] { "None False False", "Images True False", "Lines False True", "Both True True" }, seen);

		// The magnitude slider steps the stars' limit and is saved when it stops.
		float magnitude = States.magnitude;
		click("Magnitude");
		Assert.Equal(magnitude + 1, States.magnitude);
		Assert.Equal(magnitude + 1, PlayerPrefs.GetFloat("magnitude"));
		Assert.Equal(magnitude + 1, (float)typeof(StarsScript).GetField("magnitude", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Hud.Find<StarsScript>("Sky/Stars")));
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void AugmentedRealityGreysOutWaterHorizonAndAtmosphereAndAnUnknownActionThrows()
	{
		IMenuController ui = Hud.Start();
		Hud.Steps(2);
		var menu = Hud.Menu("Settings");
		States.UpdateVisualEffectsBlock(true);
		Assert.False(ui.IsItemEnabled("Water"));
		Assert.False(ui.IsItemEnabled("Horizon"));
		Assert.False(ui.IsItemEnabled("Atmosphere"));
		Assert.True(ui.IsItemEnabled("Meteors"));
		bool water = ui.GetBoolean("Water");
		var row = Hud.Row(menu, "Water");
		row.OnButtonClick(row);
		Assert.Equal(water, ui.GetBoolean("Water"));
		// Opened again, the menu shows them dimmed.
		Panels.CloseAll();
		Hud.Steps(30);
		menu = Hud.Menu("Settings");
		Assert.Equal(0.5f, Hud.Row(menu, "Water").alpha);
		Assert.Equal(0.5f, Hud.Row(menu, "Atmosphere").alpha);
		States.UpdateVisualEffectsBlock(false);
		Assert.True(ui.IsItemEnabled("Water"));

		Assert.Throws<InvalidOperationException>(() => ui.PerformAction("NoSuchAction", null));
		Assert.Throws<InvalidOperationException>(() => ui.GetBoolean("NoSuchItem"));
	}

	/// <summary>
	/// Every row of the first page and of Settings is brought on screen, by drawing the list up where the rows run
	/// past it, and takes the tap there.
	/// </summary>
	[Theory]
	[InlineData(1280, 720)]
	[InlineData(720, 1280)]
	public void EveryMenuRowComesOnScreenAndTakesTheTap(int width, int height)
	{
		Hud.Start(device: () => { Screen.width = width; Screen.height = height; });
		Hud.Steps(2);
		float magnitude = States.magnitude;
		foreach (string page in new[] { null, "Settings" })
		{
			var menu = Hud.Menu(page);
			TextButton[] rows = menu.GetComponentsInChildren<TextButton>();
			foreach (TextButton row in rows)
			{
				Vector2 centre = new Vector2(width, height) / 2;
				for (int i = 0; i < 10 && Mathf.Abs(row.position.y) + row.size_in_pixels.y / 2 > height / 2; i++)
				{
					Ui.Swipe(centre, centre + new Vector2(0, 40));
					Hud.Steps(60);
				}
				Assert.InRange(Mathf.Abs(row.position.y) + row.size_in_pixels.y / 2, 0, height / 2);
				Assert.Same(row, MouseManager.ControlAt(Ui.ScreenPoint(row)));
			}
			Hud.Tap(rows.Last());
			Hud.Steps(2);
			Panels.CloseAll();
			Hud.Steps(30);
		}
		// The last rows: Rate and the stars' magnitude.
		Assert.Equal("market://details?id=" + Versions.BundleId, Application.OpenedURLs.Last());
		Assert.NotEqual(magnitude, States.magnitude);
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void BackLeadsFromAMenuPageToTheFirstAndOutAndTheMenuOpensOnItsFirstPage()
	{
		Hud.Start();
		Hud.Steps(2);
		var menu = Hud.Menu("Settings");
		Input.PressKey(KeyCode.Escape);
		Hud.Steps(2);
		Assert.Null(menu.CurrentItem);
		Input.PressKey(KeyCode.Escape);
		Hud.Steps(30);
		Assert.False(Panels.IsOpen(PanelType.Menu));

		// Closed on the city list, the menu opens again on its first page.
		menu = Hud.Menu(null);
		Hud.Tap(Hud.Row(menu, "OpenLocation"));
		Hud.Steps(2);
		Assert.Equal("Location", menu.CurrentItem);
		Panels.CloseAll();
		Hud.Steps(30);
		menu = Hud.Menu(null);
		Assert.Null(menu.CurrentItem);

		// Back from the city list takes its bar away too, and the first page's rows take their taps.
		Hud.Tap(Hud.Row(menu, "OpenLocation"));
		Hud.Steps(2);
		Input.PressKey(KeyCode.Escape);
		Hud.Steps(2);
		Assert.Null(menu.CurrentItem);
		Hud.Tap(Hud.Row(menu, "Settings"));
		Hud.Steps(2);
		Assert.Equal("Settings", menu.CurrentItem);
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void MenuActionsOpenSkyLiveTutorialStoreLocationsShareUrlsAndSupportMail()
	{
		IMenuController ui = Hud.Start();
		Hud.Steps(2);
		Action<string, PanelType> opens = (row, panel) => {
			var menu = Hud.Menu(null);
			Hud.Row(menu, row).OnButtonClick(Hud.Row(menu, row));
			// The menu slides out, then the panel in.
			Hud.Steps(45);
			Assert.True(Panels.IsOpen(panel), row);
			Assert.False(Panels.IsOpen(PanelType.Menu));
			Panels.CloseAll();
			Hud.Steps(30);
		};
		opens("OpenSkyLive", PanelType.SkyLive);
		opens("OpenTutorial", PanelType.Tutorial);
		opens("OpenStore", PanelType.Store);

		// Share: the share bar slides up from the bottom.
		var share = SkyCore.interfaceScript.GetComponentInChildren<ShareView>();
		var shareMenu = Hud.Menu(null);
		Hud.Row(shareMenu, "Share").OnButtonClick(Hud.Row(shareMenu, "Share"));
		Hud.Steps(60);
		Assert.False(Panels.IsAnyOpen());
		Assert.Equal(0f, share.BorderMin.y);

		// Support mail through the share plug-in; Rate and the links through the device's browser or market.
		var menuView = Hud.Menu(null);
		Hud.Row(menuView, "SendFeedback").OnButtonClick(Hud.Row(menuView, "SendFeedback"));
		var mail = AndroidJavaPlugins.Calls.Find(c => c.method == "openEmail");
		Assert.NotNull(mail);
		Assert.Contains("support@skyguide-help.example", mail.args);
		Hud.Row(menuView, "Rate").OnButtonClick(Hud.Row(menuView, "Rate"));
		Assert.Equal("market://details?id=" + Versions.BundleId, Application.OpenedURLs.Last());
		ui.PerformAction("OpenUrl", "http://127.0.0.1/help");
		Assert.Equal("http://127.0.0.1/help", Application.OpenedURLs.Last());

		// The location list, with the Locate button and the city search field.
		ui.PerformAction("OpenLocation", null);
		Hud.Steps(2);
		Assert.Equal("Location", menuView.CurrentItem);
		Assert.True(GameObject.Find("Interface/MenuView/LocationList").activeInHierarchy);
		Assert.Empty(Player.Exceptions);
	}

	[Theory]
	[InlineData("com.example.other", "market://details?id=com.example.other")]
	[InlineData("%BUNDLE_ID%", "market://details?id=com.example.skymap")]
	[InlineData("Example Publisher", "market://search?q=pub:Example Publisher")]
	[InlineData("http://127.0.0.1/apps", "http://127.0.0.1/apps")]
	public void MarketLinksOpenTheAppPageThePublisherOrTheAddress(string path, string url)
	{
		IMenuController ui = Hud.Start();
		Hud.Steps(2);
		Hud.Menu(null);
		ui.PerformAction("OpenMarket", path);
		Assert.Equal(new[] { url }, Application.OpenedURLs);
	}

	[Theory]
	[InlineData(null, "openSharePanel")]
	[InlineData("Email", "openEmail")]
	[InlineData("Facebook", "openSpecificSharePanel")]
	[InlineData("Gallery", "saveToGallery")]
	public void ScreenshotWithWatermarkAndSignatureGoesToTheChosenWay(string way, string method)
	{
		var ui = Hud.Start();
		Hud.Steps(2);
		var seen = new List<string>();
		Action<Camera> rendered = camera => {
			// The HUD is drawn without its controls, the watermark camera draws the watermark and the signature.
			if (camera.name == "HudCamera")
				seen.Add("hud " + ui.alpha);
			if (camera.name != "WatermarkCamera")
				return;
			var mark = GameObject.Find("Watermark(Clone)");
			var name = GameObject.Find("ScreenshootName(Clone)");
			seen.Add((mark != null && mark.layer == LayerMask.NameToLayer("Watermark")) + " " + (name == null ? null : name.GetComponent<SpriteText>().Text));
		};
		Camera.Rendered += rendered;
		try
		{
			if (way == null)
			{
				// The share bar from the menu, and its Share button.
				var menu = Hud.Menu(null);
				Hud.Row(menu, "Share").OnButtonClick(Hud.Row(menu, "Share"));
				Hud.Steps(60);
				var share = ui.GetComponentInChildren<ShareView>();
				Hud.Tap(share.btnShare);
			}
			else
				// The public call, made in a frame as a button of the info page makes it.
				new GameObject("Caller").AddComponent<InFrame>().Do = () =>
					ui.Share((InterfaceScript.ShareItemTypes)Enum.Parse(typeof(InterfaceScript.ShareItemTypes), way), "Mars tonight");
			Hud.Steps(3);
		}
		finally
		{
			Camera.Rendered -= rendered;
		}

		Assert.Equal(new[] { "hud 0", "True " + (way == null ? null : "Mars tonight") }, seen);
		Assert.Equal(1, ui.alpha);
		Assert.Null(GameObject.Find("Watermark(Clone)"));
		string screenshot = System.IO.Path.Combine(Application.persistentDataPath, "screenshot.png");
		Assert.True(System.IO.File.Exists(screenshot));
		var call = AndroidJavaPlugins.Calls.Find(c => c.method == method);
		Assert.NotNull(call);
		Assert.Contains(screenshot, call.args);
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void SkyLiveShowsRiseSetAndTransitForTheDayWithTheMoonRollAndStepsDays()
	{
		IMenuController ui = Hud.Start();
		Hud.Steps(2);
		// The roll finds the Moon's object in the sky, which is there while the Moon is in view.
		SkyCore.skyViewer.SetObserverCamera(SkyCore.objects.SolarObjectByTag("Moon"), 0);
		Hud.Steps(100);
		Hud.Menu(null);
		ui.PerformAction("OpenSkyLive", null);
		Hud.Steps(45);
		Assert.True(Panels.IsOpen(PanelType.SkyLive));
		var live = (SkyliveScript)Panels.GetPanel(PanelType.SkyLive);
		double jd = live.JD;
		Assert.Equal(SkyCore.navigator.JD, jd, 2);
		var date = live.transform.Find("bar/DayPicker/date").GetComponent<SpriteText>();
		Assert.Equal(SkyliveScript.FormatDate(jd), date.Text);

		// Rise, set and the highest altitude of each body (the Sun also its time above the horizon).
		foreach (string body in new[] { "Sun", "Moon", "Venus", "Mars", "Jupiter", "Saturn" })
		{
			var panel = live.transform.Find(body + "Info").GetComponent<InfoPanel>();
			Assert.Equal(body == "Sun" ? 4 : 3, panel.infoValue.Length);
			Assert.EndsWith("°", panel.infoValue[panel.infoValue.Length - 1].Text);
			Assert.Matches("^(-|\\d{1,2}:\\d\\d.*)$", panel.infoValue[0].Text);
		}

		// The moon roll: a phase picture for each day around today, today's named so.
		var roll = live.transform.Find("MoonRoll").GetComponent<MoonRoll>();
		var today = roll.GetItem(1);
		Assert.NotNull(today);
		var texts = today.GetComponentsInChildren<SpriteText>().Select(t => t.Text).ToList();
		Assert.Contains("Today", texts);
		Assert.Contains(texts, t => t.EndsWith("%)"));

		// Next and Previous move the day and the roll with it.
		Hud.Tap(live.transform.Find("bar/DayPicker/NextButton").GetComponent<Button>());
		Hud.Steps(30);
		Assert.Equal(jd + 1, live.JD);
		Assert.Equal(SkyliveScript.FormatDate(jd + 1), date.Text);
		Assert.Equal(1f, roll.scrollPosition, 3);
		Hud.Tap(live.transform.Find("bar/DayPicker/PrevButton").GetComponent<Button>());
		Hud.Tap(live.transform.Find("bar/DayPicker/PrevButton").GetComponent<Button>());
		Hud.Steps(30);
		Assert.Equal(jd - 1, live.JD);
		Assert.Equal(-1f, roll.scrollPosition, 3);
		// In portrait too, a moon tapped turns the roll to its day.
		Screen.width = 720;
		Screen.height = 1280;
		Hud.Steps(2);
		Hud.Tap(roll.GetItem(1));
		Hud.Steps(30);
		Assert.Equal(0f, roll.scrollPosition, 3);

		// Back closes it.
		Hud.Tap(live.transform.Find("bar/BackButton").GetComponent<Button>());
		Hud.Steps(30);
		Assert.False(Panels.IsOpen(PanelType.SkyLive));
		Assert.False(Panels.IsAnyOpenOrAnimating);
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void PanelsStackAlertsAnswerAndBackClosesTheTopPanel()
	{
		Hud.Start();
		Hud.Steps(2);
		Hud.Menu(null);
		var answers = new List<string>();

		// An OK/Cancel alert over the menu: it stands on top, Cancel answers, and the menu shows again.
		Assert.True(Panels.ShowAlertOkCancel("Title", "Text", who => answers.Add(who.name)));
		Assert.False(Panels.ShowAlertOk("Second", "Text"));
		// It fades in over the slide's 0.3 s.
		var alert = Panels.GetPanel(PanelType.AlertOkCancel);
		Hud.Steps(9);
		Assert.True(Panels.IsAnimating);
		Assert.InRange(alert.alpha, 0.3f, 0.7f);
		Hud.Steps(21);
		Assert.False(Panels.IsAnimating);
		Assert.Equal(1f, alert.alpha);
		Assert.Same(alert, Panels.CurrentOpenPanel());
		Assert.True(Panels.IsOpen(PanelType.Menu));
		Assert.Equal("Title", alert.GetChild<SpriteText>("Title", false).Text);
		Hud.Tap(alert.GetChild<Button>("ButtonCancel", false));
		Hud.Steps(30);
		Assert.Equal(new[] { "ButtonCancel" }, answers);
		Assert.False(Panels.IsOpen(PanelType.AlertOkCancel));
		Assert.Same(Panels.GetPanel(PanelType.Menu), Panels.CurrentOpenPanel());

		// An OK alert has no Cancel button.
		Assert.True(Panels.ShowAlertOk("Title", "Text", who => answers.Add(who.name)));
		Hud.Steps(30);
		Assert.Null(Panels.GetPanel(PanelType.AlertOk).GetChild<Button>("ButtonCancel", false));
		Hud.Tap(Panels.GetPanel(PanelType.AlertOk).GetChild<Button>("ButtonOk", false));
		Hud.Steps(30);
		Assert.Equal(new[] { "ButtonCancel", "ButtonOk" }, answers);

		// The device's Back key closes the panel on top that listens for it.
		Panels.CloseAll();
		Hud.Steps(30);
		((IMenuController)SkyCore.interfaceScript).PerformAction("OpenSkyLive", null);
		Hud.Steps(30);
		Assert.True(Panels.IsOpen(PanelType.SkyLive));
		Input.PressKey(KeyCode.Escape);
		Hud.Steps(30);
		Assert.False(Panels.IsOpen(PanelType.SkyLive));
		Assert.False(Panels.IsAnyOpenOrAnimating);
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void AcceptedPushSelectsAndFliesToTheObjectItNames()
	{
		var ui = Hud.Start();
		Hud.Steps(2);
		var push = ui.GetComponent<PushNotificationsAndroid>();
		var mars = SkyCore.objects.SolarObjectByTag("Mars");
		push.AcceptPush(new System.Collections.Hashtable { { "objectID", (long)mars.id }, { "typeID", (long)(int)SkyObjectType.Planet } });
		Hud.Steps(1);
		Assert.Same(mars, SkyCore.selection.GetSelectedObject);
		Assert.Same(mars, SkyCore.skyViewer.GetTrackedObject);

		// Santa is flown to only while he is in the sky; an unknown id selects nothing.
		push.AcceptPush(new System.Collections.Hashtable { { "objectName", "Santa" } });
		Assert.Same(SkyCore.objects.santa ?? (SkyObject)mars, SkyCore.selection.GetSelectedObject);
		SkyCore.selection.SetSelectedObject(null);
		push.AcceptPush(new System.Collections.Hashtable { { "objectID", -1L }, { "typeID", (long)(int)SkyObjectType.Planet } });
		Assert.Null(SkyCore.selection.GetSelectedObject);
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void UpdateProductPromptAsksOnceAfterTenSecondsAndOkOpensTheStore()
	{
		Hud.Start();
		Hud.Steps(2);
		StoreProvider.Instance.shouldUpdateProduct = true;
		// A slow device: ten seconds pass in fifty frames.
		Application.targetFrameRate = 5;
		Hud.Steps(40);
		Assert.False(Panels.IsOpen(PanelType.AlertOkCancel));
		Hud.Steps(15);
		Assert.True(Panels.IsOpen(PanelType.AlertOkCancel));
		Hud.Tap(Panels.GetPanel(PanelType.AlertOkCancel).GetChild<Button>("ButtonOk", false));
		Hud.Steps(10);
		Assert.False(StoreProvider.Instance.shouldUpdateProduct);
		Assert.True(Panels.IsOpen(PanelType.Store));
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void PauseClosesRealityAndResumeAsksForFullScreenAgain()
	{
		var ui = Hud.Start();
		Hud.Steps(2);
		Func<int> fullScreen = () => AndroidJavaPlugins.Calls.Count(c => c.className == "com.renranix.plugin.FullscreenPlugin" && c.method == "SetFullscreen" && (bool)c.args[0]);
		Assert.Equal(1, fullScreen());
		Application.Authorized = UserAuthorization.WebCam;
		WebCamTexture.devices = new[] { new WebCamDevice { name = "back", isFrontFacing = false } };
		ui.RealityOpened = true;
		Assert.True(ui.RealityOpened);

		Player.Pause(true);
		Assert.False(ui.RealityOpened);
		Assert.Equal(1, fullScreen());
		Player.Pause(false);
		Assert.Equal(2, fullScreen());
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void TheLaunchNotificationIsShownAtStartAndOkOpensItsAddress()
	{
		// The notifications the last session downloaded, one of them for the launch.
		Hud.Start(false, () => System.IO.File.WriteAllText(System.IO.Path.Combine(Application.temporaryCachePath, "notifications.json"),
			"{\"notifications\": [{\"_id\": \"n1\", \"title\": \"New pack\", \"text\": \"Comets are here\", " +
			"\"actions\": [{\"name\": \"launch\", \"launchCount\": 0}], " +
			"\"ok_button\": {\"title\": \"Open\", \"action\": \"http://127.0.0.1/n1\", \"check\": \"\"}, \"cancel_button\": {\"title\": \"Later\"}}]}"));
		Hud.Steps(30);
		Assert.True(Panels.IsOpen(PanelType.AlertOkCancel));
		var alert = Panels.GetPanel(PanelType.AlertOkCancel);
		Assert.Equal("New pack", alert.GetChild<SpriteText>("Title", false).Text);
		Hud.Tap(alert.GetChild<Button>("ButtonOk", false));
		Hud.Steps(30);
		Assert.False(Panels.IsAnyOpen());
		Assert.Equal(new[] { "http://127.0.0.1/n1" }, Application.OpenedURLs);
		Assert.Empty(Player.Exceptions);
	}

	[Theory]
	[InlineData(PanelType.Tutorial)]
	[InlineData(PanelType.Search)]
	public void BackClosesTheTutorialAndTheSearch(PanelType type)
	{
		Hud.Start(type == PanelType.Tutorial);
		Hud.Steps(30);
		if (type == PanelType.Search)
		{
			Hud.Tap(Hud.Find<Button>("Interface/SearchButton"));
			Hud.Steps(30);
		}
		Assert.True(Panels.IsOpen(type));
		Input.PressKey(KeyCode.Escape);
		Hud.Steps(30);
		Assert.False(Panels.IsAnyOpen());
		Assert.Empty(Player.Exceptions);
	}

	/// <summary>
	/// A selected object is locked while the pack of its kind is not bought: satellites, constellations, deep-sky
	/// objects and planets each have theirs, stars none.
	/// </summary>
	[Theory]
	[InlineData(SkyObjectType.Star, null, false)]
	[InlineData(SkyObjectType.Constellation, null, true)]
	[InlineData(SkyObjectType.Constellation, "com.skymap.constellations", false)]
	[InlineData(SkyObjectType.DeepSpace, null, true)]
	[InlineData(SkyObjectType.DeepSpace, "com.skymap.dso", false)]
	[InlineData(SkyObjectType.Planet, "com.skymap.planetsupgrade", false)]
	public void TheUnlockButtonShowsWhileThePackOfTheSelectionIsNotBought(SkyObjectType type, string bought, bool locked)
	{
		var ui = Hud.Start();
		Hud.Steps(2);
		if (bought != null)
			Billing.Instance.OnPurchaseItem(bought, Billing.PurchaseResult.Success);
		SkyCore.selection.SetSelectedObject(type == SkyObjectType.Planet ? SkyCore.objects.SolarObjectByTag("Mars") : SkyCore.objects.map[type][0]);
		Hud.Steps(40);
		var unlock = ui.transform.Find("UnlockButton").GetComponent<DynamicButton>();
		Assert.Equal(locked ? 1 : 0, unlock.alpha);
		Assert.Equal(1, ui.transform.Find("InfoButton").GetComponent<DynamicButton>().alpha);
	}

	/// <summary>A failed share by the sheet, Facebook or Twitter is told in an alert the next frame; mail's is not.</summary>
	[Theory]
	[InlineData("Activity", true)]
	[InlineData("Facebook", true)]
	[InlineData("Email", false)]
	public void AFailedShareIsToldInAnAlert(string way, bool told)
	{
		var ui = Hud.Start();
		Hud.Steps(2);
		AndroidJavaPlugins.ShareResult = "2";
		try
		{
			new GameObject("Caller").AddComponent<InFrame>().Do = () =>
				ui.Share((InterfaceScript.ShareItemTypes)Enum.Parse(typeof(InterfaceScript.ShareItemTypes), way));
			Hud.Steps(10);
		}
		finally
		{
			AndroidJavaPlugins.ShareResult = "0";
		}
		Assert.Equal(told, Panels.IsOpen(PanelType.AlertOk));
	}

	/// <summary>
	/// The spectrum bar's seven detents, -2 to +4 steps, are the Milky Way's modes 0 to 6; between two detents the
	/// nearer mode is shown blended with the other by the distance.
	/// </summary>
	[Theory]
	[InlineData(-2.0, 0, null, null)]
	[InlineData(0.0, 2, null, null)]
	[InlineData(4.0, 6, null, null)]
	[InlineData(9.0, 6, null, null)]
	[InlineData(0.7, 3, 2, 0.3f)]
	[InlineData(-0.2, 2, 1, 0.2f)]
	public void SpectrumBarPositionsAreTheMilkyWaysModes(double steps, int mode, int? blended, float? coef)
	{
		Hud.Start();
		Hud.Steps(2);
		var bar = Hud.Find<Spinner>("Interface/SpectrumBar");
		var gala = Hud.Find<GalaScript>("Sky/Gala");
		bar.OnChanged(bar, steps * bar.discretization, 0);
		Assert.Equal((GalaModes)mode, gala.GalaMode);
		if (blended != null)
		{
			Assert.Equal((GalaModes)blended, gala.BlendedMode);
			Assert.Equal(coef.Value, gala.BlendCoef.Value, 3);
		}
	}

	[Fact]
	public void DraggingTheTimeSpinnerMovesTheTimeWhileTheFingerMovesAndStopsWithIt()
	{
		Hud.Start();
		Hud.Steps(2);
		var picker = Hud.Find<TimePicker>("Interface/TimePicker");
		var spinner = Hud.Find<Spinner>("Interface/TimeSpinner");
		Hud.Tap(picker.GetChild<Button>("clock", false));
		Hud.Steps(40);
		double start = SkyCore.navigator.JD;
		Vector2 c = Ui.ScreenPoint(spinner);
		Input.SetTouches(new Touch { fingerId = 1, position = c, phase = TouchPhase.Began });
		Player.Step();
		for (int i = 1; i <= 10; i++)
		{
			Input.SetTouches(new Touch { fingerId = 1, position = c + new Vector2(0, 8 * i), deltaPosition = new Vector2(0, 8), phase = TouchPhase.Moved, deltaTime = 1 / 60f });
			Player.Step();
		}
		// Dragged fast in the day field, the time moves by whole days.
		double days = SkyCore.navigator.JD - start;
		Assert.True(days >= 1, "days " + days);
		Assert.Equal(Math.Round(days), days, 4);

		// The finger rests, then lifts: the time stays.
		Input.SetTouches(new Touch { fingerId = 1, position = c + new Vector2(0, 80), phase = TouchPhase.Stationary, deltaTime = 1 / 60f });
		Player.Step();
		double held = SkyCore.navigator.JD;
		Input.SetTouches(new Touch { fingerId = 1, position = c + new Vector2(0, 80), phase = TouchPhase.Ended, deltaTime = 1 / 60f });
		Hud.Steps(60);
		Assert.Equal(held, SkyCore.navigator.JD, 6);
		Assert.False(States.isNow);
	}
}
