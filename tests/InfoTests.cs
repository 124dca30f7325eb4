using System.Collections.Generic;
using System.Linq;
using Evrerel.Interface;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

public class InfoTests
{
	/// <summary>
	/// The selected object's info, opened as the HUD's Info button opens it, once the camera has flown in.
	/// </summary>
	internal static Transform OpenInfo(SkyObject obj)
	{
		InterfaceScript ui = SkyApp.Current;
		SkyCore.selection.SetSelectedObject(obj);
		// The selection shows a moment before the Info button is tapped, as on a device: a selected constellation's
		// figure (the object the camera flies to) is drawn once it has been the choice for a second.
		SkyApp.Steps(40);
		ui.OpenInfo();
		for (int i = 0; i < 300 && !SkyApp.Panels.IsOpen(PanelType.Info); i++)
			Player.Step();
		SkyApp.Steps(20);
		return GameObject.Find("Interface/InfoView").transform;
	}

	static string Title(Transform info)
	{
		return info.Find("NavigationBar/InfoTitle").GetComponent<SpriteText>().Text;
	}

	static string[] Sections(Transform info, bool locked = false)
	{
		return info.Find("PanelMenu/MenuScrollView").Cast<Transform>()
			.Where(t => t.name.StartsWith("Menu") && t.gameObject.activeSelf && (!locked || t.Find("locked").gameObject.activeSelf))
			.Select(t => t.name.Substring(4)).ToArray();
	}

	static void Section(Transform info, string name)
	{
		Button b = info.Find("PanelMenu/MenuScrollView/Menu" + name).GetComponent<Button>();
		b.OnButtonClick(b);
		SkyApp.Steps(20);
	}

	static string Text(Transform info, string list)
	{
		return info.Find("PanelSlider/MainView/" + list).GetComponent<TextList>().ContentText.Text;
	}

	[Fact]
	public void TheInfoScreenShowsTheSectionsOfTheSelectedObject()
	{
		SkyApp.Start();
		Transform info = OpenInfo(SkyCore.objects.SolarObjectByTag("Mars"));

		Assert.Equal("Mars", Title(info));
		Assert.Equal(new[] { "Object", "GenInfo", "Figures", "Myth", "Missions", "Interior", "Wiki" }, Sections(info));
		// Missions and Interior come with the planets upgrade, not bought.
		Assert.Equal(new[] { "Missions", "Interior" }, Sections(info, true));
		// The section menu scrolls up to its last button.
		Vector2 menu = Ui.ScreenPoint(info.Find("PanelMenu/MenuScrollView").GetComponent<Control>());
		Ui.Swipe(menu, menu + new Vector2(0, 200));
		SkyApp.Steps(60);
		Control wiki = info.Find("PanelMenu/MenuScrollView/MenuWiki").GetComponent<Control>();
		Assert.True(Ui.ScreenPoint(wiki).y - wiki.size.y / 2 >= 0);

		Section(info, "GenInfo");
		Assert.Equal("Mars - General Info", Title(info));
		Assert.StartsWith("Mars is the fourth planet", Text(info, "TextList"));
		Assert.True(info.Find("PanelSlider/MainView/TextList").gameObject.activeInHierarchy);

		Section(info, "Figures");
		TableRow[] rows = info.Find("PanelSlider/MainView/TableList").GetComponentsInChildren<TableRow>();
		Assert.Equal(new[] { "Right ascension", "Declination", "Distance from Earth", "Radius", "Orbital period" },
			rows.Select(r => r.transform.Find("LeftPart/Left").GetComponent<SpriteText>().Text));

		// The legend, with its "Read more" line opening the link.
		Section(info, "Myth");
		TextList myth = info.Find("PanelSlider/MainView/MythList").GetComponent<TextList>();
		Assert.StartsWith("The Romans named", myth.ContentText.Text);
		Assert.Equal("\nRead more", myth.CopyrightText.Text);
		Ui.Tap(Ui.ScreenPoint(myth.CopyrightText.transform.Find("Button").GetComponent<Button>()));
		Assert.Contains("https://en.wikipedia.org/wiki/Mars_(mythology)", Application.OpenedURLs);

		Section(info, "Wiki");
		Assert.Equal("https://en.wikipedia.org/wiki/Mars", info.Find("PanelSlider/MainView/WebWiki").GetComponent<WebView>().URL);
		SkyApp.NoExceptions();
	}

	/// <summary>
	/// A button of the info screen tapped once its animations have ended, as a user's tap that is not ignored.
	/// </summary>
	internal static void Press(Transform info, string path)
	{
		for (int i = 0; i < 60 && InfoBusy(info); i++)
			Player.Step();
		Button b = info.Find(path).GetComponent<Button>();
		b.OnButtonClick(b);
	}

	static bool InfoBusy(Transform info)
	{
		InfoView view = info.GetComponent<InfoView>();
		foreach (string f in new[] { "switchAnimation", "switchObjectAnimation" })
			if (((AnimatedFloat)typeof(InfoView).GetField(f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(view)).Processing)
				return true;
		return SkyCore.infoCamera.IsAnimating;
	}

	static void UntilClosed()
	{
		for (int i = 0; i < 300 && (SkyApp.Panels.IsOpen(PanelType.Info) || SkyCore.infoCamera.IsAnimating); i++)
			Player.Step();
	}

	[Fact]
	public void BackPopsTheInfoStackThenClosesTheScreen()
	{
		SkyApp.Start();
		SolarObject mars = SkyCore.objects.SolarObjectByTag("Mars"), venus = SkyCore.objects.SolarObjectByTag("Venus");
		Transform info = OpenInfo(mars);

		// Another object selected while the info is open: the info button drills into it.
		SkyCore.selection.SetSelectedObject(venus);
		Press(info, "InfoButton");
		SkyApp.Steps(200);
		Assert.Equal("Venus", Title(info));

		Press(info, "NavigationBar/BackButton");
		SkyApp.Steps(200);
		Assert.Equal("Mars", Title(info));
		Assert.True(SkyApp.Panels.IsOpen(PanelType.Info));

		Press(info, "NavigationBar/BackButton");
		UntilClosed();
		Assert.False(SkyApp.Panels.IsOpen(PanelType.Info));
		Assert.False(SkyCore.infoCamera.IsAnimating);

		// The Back key goes the same way; the next info is that of the next object.
		OpenInfo(venus);
		Input.PressKey(KeyCode.Escape);
		UntilClosed();
		Assert.Equal("Jupiter", Title(OpenInfo(SkyCore.objects.SolarObjectByTag("Jupiter"))));
		SkyApp.NoExceptions();
	}

	[Fact]
	public void ShareSharesTheInfoScreen()
	{
		SkyApp.Start();
		Transform info = OpenInfo(SkyCore.objects.SolarObjectByTag("Mars"));

		AndroidJavaPlugins.Calls.Clear();
		Press(info, "NavigationBar/ShareButton");
		SkyApp.Steps(10);

		Assert.Contains("Share: Activity", Player.Log);
		// The screenshot, signed with the info's title, goes to the share plug-in.
		string screenshot = System.IO.Path.Combine(Application.persistentDataPath, "screenshot.png");
		Assert.Contains(AndroidJavaPlugins.Calls, c => c.ToString().Contains("updateThumbnail") && c.ToString().Contains(screenshot));
		SkyApp.NoExceptions();
	}

	[Fact]
	public void ALockedSectionGoesBackAndAsksForTheStoreOnItsPack()
	{
		SkyApp.Start();
		Transform info = OpenInfo(SkyCore.objects.SolarObjectByTag("Mars"));

		Press(info, "PanelMenu/MenuScrollView/MenuInterior");

		// The store opens once the camera is out, on the pack of the section.
		Assert.Equal("SWStore.PlanetsUpgrade", typeof(InterfaceScript).GetField("openStoreID",
			System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(SkyApp.Current));
		UntilClosed();
		Assert.False(SkyApp.Panels.IsOpen(PanelType.Info));
	}

	[Fact]
	public void WithThePlanetsUpgradeTheMissionsAreListedAndChosen()
	{
		SkyApp.Start(() => {
			PlayerPrefs.SetInt("SWStore.PlanetsUpgrade", (int)StoreItemState.Installed);
			PlayerPrefs.SetInt("SWStore.PlanetsUpgrade_extracted", 1);
		});
		Transform info = OpenInfo(SkyCore.objects.SolarObjectByTag("Mars"));
		Assert.Empty(Sections(info, true));

		Press(info, "PanelMenu/MenuScrollView/MenuMissions");
		SkyApp.Steps(30);
		MissionList missions = info.GetComponentInChildren<MissionList>();
		Assert.True(missions.gameObject.activeInHierarchy);
		ListItem row = (ListItem)missions.GetItem(0, 0);
		Assert.Equal("Curiosity", row.Text);
		row.OnButtonClick(row);
		Assert.Contains("Missionitem selected: Curiosity", Player.Log);
		Assert.Equal("Mars has a crust, a mantle and an iron core.", InfoProvider.Instance.interiorBody);
		// The mission shown by the body's missions surface is selected; the info button drills into its info.
		Assert.Equal("Curiosity", SkyCore.selection.GetSelectedObject.tag);
		Press(info, "InfoButton");
		SkyApp.Steps(200);
		Assert.Equal("Curiosity", Title(info));
		Assert.Equal(new[] { "Object", "Figures" }, Sections(info));
		SkyApp.NoExceptions();
	}

	[Fact]
	public void TheInteriorLabelsTheLayersAndATapShowsItsText()
	{
		SkyApp.Start(() => {
			PlayerPrefs.SetInt("SWStore.PlanetsUpgrade", (int)StoreItemState.Installed);
			PlayerPrefs.SetInt("SWStore.PlanetsUpgrade_extracted", 1);
		});
		SolarObject mars = SkyCore.objects.SolarObjectByTag("Mars");
		Transform info = OpenInfo(mars);
		Press(info, "PanelMenu/MenuScrollView/MenuInterior");
		SkyApp.Steps(200);

		// The interior surface opened, and each layer of the body has its label.
		InteriorView interior = info.GetComponentsInChildren<InteriorView>(true).Single();
		SpriteText[] labels = interior.GetComponentsInChildren<SpriteText>(true);
		Assert.Equal(new[] { "Core", "Mantle", "Crust" }, labels.Select(t => t.Text));
		// The body turned as the interior expects it, seen from the camera where the viewer stands: the labels show.
		Assert.All(labels, t => Assert.Equal(1, t.color.a));
		Button label = labels[1].GetComponentInChildren<Button>();
		label.OnButtonClick(label);
		SkyApp.Steps(30);
		Assert.Equal("Mars has a crust, a mantle and an iron core.", Text(info, "InteriorList"));
		Assert.True(info.Find("PanelSlider/MainView/InteriorList").gameObject.activeInHierarchy);

		// The interior shown again: its labels are made anew, not added to the old ones.
		BaseBody body = SkyCore.solar.GetSolarGameObject(mars.id).BodyObject;
		body.SurfaceActionFinished(new SurfaceAction("Interior", true));
		SkyApp.Steps(1);
		Assert.Equal(3, interior.GetComponentsInChildren<SpriteText>(true).Length);
		SkyApp.NoExceptions();
	}

	[Fact]
	public void AClosedSliderKeepsItsButtonOnScreenWhenTheDeviceTurns()
	{
		SkyApp.Start();
		Transform info = OpenInfo(SkyCore.objects.SolarObjectByTag("Mars"));
		Section(info, "GenInfo");
		SkyApp.Steps(20);
		// The open section tapped again closes the slider, down to its button.
		Ui.Tap(Ui.ScreenPoint(info.Find("PanelMenu/MenuScrollView/MenuGenInfo").GetComponent<Control>()));
		SkyApp.Steps(30);
		Assert.True(info.Find("PanelSlider").GetComponent<Control>().BorderMax.x < 0);

		Screen.width = 720;
		Screen.height = 1280;
		SkyApp.Steps(5);
		Vector2 at = Ui.ScreenPoint(info.Find("PanelSlider/SlideButtonView/SlideButton").GetComponent<Control>());
		Assert.InRange(at.y, 0, 1280);
		Ui.Tap(at);
		SkyApp.Steps(30);
		Assert.Equal(0, info.Find("PanelSlider").GetComponent<Control>().BorderMin.y);
		SkyApp.NoExceptions();
	}

	[Fact]
	public void AStarsFiguresListItsValues()
	{
		SkyApp.Start();
		Transform info = OpenInfo(SkyApp.ByTitle("Vega"));

		Section(info, "Figures");
		TableRow[] rows = info.Find("PanelSlider/MainView/TableList").GetComponentsInChildren<TableRow>();
		Assert.Equal(new[] { "Right ascension", "Declination", "Visual magnitude", "Distance from the Sun", "Spectral class" },
			rows.Select(r => r.transform.Find("LeftPart/Left").GetComponent<SpriteText>().Text));
		SkyApp.NoExceptions();
	}

	[Fact]
	public void AConstellationsInfoFliesToItsFigureAndShowsItsTexts()
	{
		SkyApp.Start();
		Transform info = OpenInfo(SkyApp.ByTitle("Orion"));

		Assert.Equal("Orion", Title(info));
		Assert.Equal("Ori", SkyCore.infoCamera.skyObject.tag);
		Assert.Equal(new[] { "Object", "GenInfo", "Figures", "Myth", "Wiki" }, Sections(info));
		Section(info, "GenInfo");
		Assert.StartsWith("Orion, the Hunter", Text(info, "TextList"));
		Section(info, "Wiki");
		Assert.Equal("https://en.wikipedia.org/wiki/Orion_(constellation)", info.Find("PanelSlider/MainView/WebWiki").GetComponent<WebView>().URL);
		SkyApp.NoExceptions();
	}
}
