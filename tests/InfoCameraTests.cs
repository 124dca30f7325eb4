// The info camera: flying in to the object and out again, turning and zooming it with the fingers and the wheel, and
// the framing of the atlas section.
using System.Linq;
using Evrerel.Interface;
using Evrerel.Lib;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

public class InfoCameraTests
{
	static readonly Vector2 Middle = new Vector2(900, 300);

	static Transform OpenMoon(out SolarObject moon)
	{
		SkyApp.Start(() => {
			PlayerPrefs.SetInt("SWStore.PlanetsUpgrade", (int)StoreItemState.Installed);
			PlayerPrefs.SetInt("SWStore.PlanetsUpgrade_extracted", 1);
		});
		moon = SkyCore.objects.SolarObjectByTag("Moon");
		return InfoTests.OpenInfo(moon);
	}

	static double Distance(SkyObject obj)
	{
		return (SkyCore.skyViewer.ObserverCameraPosition - obj.position).magnitude;
	}

	static double Zoom
	{
		get { return SkyCore.infoCamera.SmartTan(1); }
	}

	static void Pinch(float spread)
	{
		Input.SetTouches(new Touch { fingerId = 1, position = Middle - new Vector2(50, 0), phase = TouchPhase.Began },
			new Touch { fingerId = 2, position = Middle + new Vector2(50, 0), phase = TouchPhase.Began });
		Player.Step();
		for (int k = 1; k <= 4; k++)
		{
			Vector2 d = new Vector2(spread / 4, 0);
			Input.SetTouches(new Touch { fingerId = 1, position = Middle - new Vector2(50, 0) - d * k, deltaPosition = -d, phase = TouchPhase.Moved },
				new Touch { fingerId = 2, position = Middle + new Vector2(50, 0) + d * k, deltaPosition = d, phase = TouchPhase.Moved });
			Player.Step();
		}
		Input.SetTouches(new Touch { fingerId = 1, position = Middle - new Vector2(50 + spread, 0), phase = TouchPhase.Ended },
			new Touch { fingerId = 2, position = Middle + new Vector2(50 + spread, 0), phase = TouchPhase.Ended });
		SkyApp.Steps(30);
	}

	static void Wheel(float value)
	{
		Input.SetMouse(Middle, false);
		Player.Step();
		Input.ScrollWheel(value);
		SkyApp.Steps(30);
	}

	[Fact]
	public void TheCameraFliesInToTheObjectAndOutAgain()
	{
		SkyApp.Start();
		SolarObject mars = SkyCore.objects.SolarObjectByTag("Mars");
		double far = Distance(mars);
		bool zoomedIn = false, zoomedOut = false;
		SkyCore.infoCamera.infoCameraZoomedIn += () => zoomedIn = true;
		SkyCore.infoCamera.infoCameraZoomedOut += () => zoomedOut = true;

		Transform info = InfoTests.OpenInfo(mars);
		Assert.True(zoomedIn);
		Assert.Equal(0, States.infoFade);
		Assert.InRange(Distance(mars), mars.baseObject.Radius, far / 100);

		InfoTests.Press(info, "NavigationBar/BackButton");
		for (int i = 0; i < 300 && !zoomedOut; i++)
			Player.Step();
		Assert.True(zoomedOut);
		Assert.Equal(1, States.infoFade);
		Assert.InRange(Distance(mars), far * 0.999, far * 1.001);
		Assert.Same(mars, SkyCore.selection.GetSelectedObject);
		SkyApp.NoExceptions();
	}

	[Fact]
	public void ASelectedStarsSurfaceIsLoadedAndALoadThatBroughtNothingIsAskedForAgain()
	{
		SkyApp.Start();
		SkyCore.selection.SetSelectedObject(SkyCore.objects.map[SkyObjectType.Star][0]);
		SkyApp.Steps(10);
		// The star's mesh is not there: each load brings nothing, and the next update asks again.
		Assert.True(Player.Log.FindAll(l => l.StartsWith("StarSurface LOD")).Count > 1);
		Assert.False(SkyCore.infoCamera.starSurface.IsReady);
		SkyApp.NoExceptions();
	}

	[Fact]
	public void AFingerTurnsTheObjectAndThePinchAndTheWheelZoomWithinTheLimit()
	{
		OpenMoon(out SolarObject moon);
		QuaternionD before = SkyCore.skyViewer.Rotation;
		double zoom = Zoom;

		Ui.Swipe(Middle, Middle + new Vector2(100, 0));
		SkyApp.Steps(5);
		Assert.True(QuaternionD.Angle(before, SkyCore.skyViewer.Rotation) > 0.01);

		Wheel(1);
		Assert.True(Zoom < zoom, Zoom + " " + zoom);
		// Spread far apart, the fingers zoom in no further than a quarter of the object's view.
		Pinch(400);
		Assert.Equal(zoom * 0.25, Zoom, 3);
		SkyApp.NoExceptions();
	}

	[Fact]
	public void TheAtlasTurnsTheBodyToItsAxisAndLetsTheZoomGoTenTimesCloser()
	{
		Transform info = OpenMoon(out SolarObject moon);
		double zoom = Zoom;

		InfoTests.Press(info, "PanelMenu/MenuScrollView/MenuAtlas");
		SkyApp.Steps(60);
		Assert.Equal(zoom, Zoom, 3);
		Pinch(800);
		Assert.True(Zoom < zoom * 0.25);

		// A feature of the atlas chosen: the body turns to it and the zoom goes to a quarter of its size.
		Evrerel.Interface.TextButton tycho = info.GetComponentsInChildren<Evrerel.Interface.TextButton>(true).Single(b => b.name == "Tycho");
		Assert.Equal("Tycho", tycho.Text);
		QuaternionD before = SkyCore.skyViewer.Rotation;
		tycho.OnButtonClick(tycho);
		SkyApp.Steps(120);
		Assert.Equal(zoom * 0.2 * 0.25, Zoom, 3);
		Assert.True(QuaternionD.Angle(before, SkyCore.skyViewer.Rotation) > 0.01);

		// Back on the object, its framing and its limit come back.
		InfoTests.Press(info, "PanelMenu/MenuScrollView/MenuObject");
		SkyApp.Steps(60);
		Assert.Equal(zoom, Zoom, 3);
		Pinch(800);
		Assert.Equal(zoom * 0.25, Zoom, 3);
	}
}
