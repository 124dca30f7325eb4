// Tests of the sky view's jobs: the app starts into the Sky level as the example does and stops where the licence
// check quits it; each test then drives its job from there, frame by frame.
using System;
using Evrerel.Interface;
using Evrerel.Lib;
using Evrerel.Space;
using Evrerel.Space.Planets.Celestia;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

public class SkyTests
{
	/// <summary>Starts the app into the sky as the example does; it quits at the licence check.</summary>
	internal static void StartSky()
	{
		// The info objects of an earlier test are not told of the info mode.
		InfoProvider.OnInfoModeChanged = null;
		TestPlayer.Start();
		Billing.Reset();
		typeof(StoreProvider).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		// A user who has seen the tutorial: the sky opens with no panel over it.
		PlayerPrefs.SetInt("shouldShowTutorial", 0);
		Program.StartFirstScene();
		Player.Run(10);
		Assert.True(Player.QuitRequested);
	}

	internal static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
			Player.Step();
	}

	/// <summary>The user flicks the time spinner: it leaves "now" and spins on at the speed (days a second).</summary>
	static void Flick(double daysPerSecond)
	{
		Spinner spinner = GameObject.Find("Interface/TimeSpinner").GetComponent<Spinner>();
		spinner.OnBegin(Vector2.zero);
		spinner.OnMove(Vector2.one, Vector2.one);
		SkyCore.interfaceScript.JDspeed = daysPerSecond;
		// The finger leaves the wheel in a flick, which keeps the wheel's speed.
		spinner.OnSlide(Vector2.one, Vector2.zero, 0f);
		spinner.OnEnd();
	}

	[Fact]
	public void TheClockFollowsNowAndTimeTravelStepsByTheSpeed()
	{
		StartSky();
		Frames(1);
		Assert.True(States.isNow);
		Assert.InRange(SkyCore.navigator.JD - AstroConstants.GetNowJD(), -1e-5, 1e-5);

		// Slow, in the hour mode: the time runs on smoothly, in parts of a day.
		GameObject.Find("Interface/TimePicker").GetComponent<TimePicker>().selectedMode = 3;
		double jd0 = SkyCore.navigator.JD;
		Flick(0.5);
		Frames(6);
		Assert.False(States.isNow);
		double offset = SkyCore.navigator.JD - jd0;
		Assert.InRange(offset, 0.01, 0.2);
		Assert.NotEqual(0, offset % (1 / 24.0), 3);

		// Faster, in the day mode: whole days.
		GameObject.Find("Interface/TimePicker").GetComponent<TimePicker>().selectedMode = 2;
		SkyCore.SetTimeIsNow();
		jd0 = SkyCore.navigator.JD;
		Flick(50);
		Frames(6);
		offset = SkyCore.navigator.JD - jd0;
		Assert.InRange(offset, 1, 5);
		Assert.Equal(Math.Round(offset), offset, 4);

		// Faster still: whole years of 365 days.
		SkyCore.SetTimeIsNow();
		jd0 = SkyCore.navigator.JD;
		Flick(5000);
		Frames(6);
		offset = SkyCore.navigator.JD - jd0;
		Assert.InRange(offset, 365, 5 * 365);
		Assert.Equal(Math.Round(offset / 365) * 365, offset, 4);

		SkyCore.SetTimeIsNow();
		Assert.True(States.isNow);
		Assert.Equal(0, SkyCore.interfaceScript.JDspeed);
		Frames(2);
		Assert.InRange(SkyCore.navigator.JD - AstroConstants.GetNowJD(), -1e-5, 1e-5);
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void NightModeSetsTheShaderKeywordAndTheRedPalette()
	{
		StartSky();
		Frames(1);
		Assert.Contains("NIGHTMODE_OFF", Shader.Keywords);
		Color day = Styles.Instance.ColorByKey("ecliptic");

		States.IsNightMode = true;
		Frames(1);
		Assert.Contains("NIGHTMODE_ON", Shader.Keywords);
		Assert.DoesNotContain("NIGHTMODE_OFF", Shader.Keywords);
		Color night = Styles.Instance.ColorByKey("ecliptic");
		Assert.Equal(0, night.g);
		Assert.Equal(0, night.b);
		Assert.NotEqual(day, night);

		States.IsNightMode = false;
		Frames(1);
		Assert.Contains("NIGHTMODE_OFF", Shader.Keywords);
		Assert.DoesNotContain("NIGHTMODE_ON", Shader.Keywords);
	}

	[Fact]
	public void ADeviceFixMovesTheObserverAndAChosenCityMovesTheSky()
	{
		StartSky();
		Observer observer = SkyCore.navigator.GetObserver();
		Star sirius = (Star)SkyCore.objects.SkyObjectByTag("hr2491");

		// The user allows the location; the app takes a fix when it comes back to the front.
		Input.location.isEnabledByUser = true;
		Input.location.DeviceFix = new LocationInfo(55.7558f, 37.6173f, 156);
		Player.Pause(true);
		Player.Pause(false);
		Frames(2);
		Assert.Equal(55.7558, observer.CurrentLocation.Latitude, 3);
		Assert.Equal(55.7558, SkyCore.navigator.Altitude(SkyCore.navigator.GetNorthPolePosition()), 2);
		double siriusInMoscow = SkyCore.navigator.Altitude(sirius.direction);
		Assert.Equal(55.7558f, PlayerPrefs.GetFloat("Location.Latitude"), 3);

		// A city chosen in the list: the pole sinks below the horizon and Sirius moves.
		States.isHere = false;
		observer.CurrentLocation = new Location(-33.8688, 151.2093, 58);
		Frames(1);
		Assert.Equal(-33.8688, SkyCore.navigator.Altitude(SkyCore.navigator.GetNorthPolePosition()), 2);
		Assert.True(Math.Abs(SkyCore.navigator.Altitude(sirius.direction) - siriusInMoscow) > 1);

		// While the chosen city holds, the device's fixes are not taken.
		Player.Pause(true);
		Player.Pause(false);
		Frames(2);
		Assert.Equal(-33.8688, observer.CurrentLocation.Latitude, 3);
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void TheStarFieldShowsTheStarsBrighterThanTheLimitInTheirDirections()
	{
		StartSky();
		Mesh stars = GameObject.Find("Sky/Stars").GetComponent<MeshFilter>().mesh;
		// The default limit (1) shows the brightest stars, Sirius (-1.46) first, in its direction.
		Assert.Equal(SkyCore.objects.stars.FindAll(s => s.magnitude <= 1).Count, stars.vertices.Length);
		Star sirius = (Star)SkyCore.objects.SkyObjectByTag("hr2491");
		Vector3D expected = SkyUtils.RaDecToWorld(6.752481f, -16.716116f);
		Assert.Contains(stars.vertices, v => Vector3D.Dot(((Vector3D)v).normalized, expected) > 0.99999);

		// The menu's slider lowers the limit, as the interface passes it on: only Sirius and Canopus are left.
		GameObject.Find("Sky/Stars").GetComponent<StarsScript>().SetStarParameters(-0.5f, SkyCore.skyViewer.Scale);
		Frames(1);
		stars = GameObject.Find("Sky/Stars").GetComponent<MeshFilter>().mesh;
		Assert.Equal(2, stars.vertices.Length);
		Assert.Empty(Player.Exceptions);
	}

	/// <summary>Turns the view to the object, as a drag would.</summary>
	internal static void LookAt(SkyObject obj)
	{
		SkyCore.skyViewer.Rotation = QuaternionD.LookRotation(obj.direction, SkyCore.navigator.GetObserverUpDirection());
	}

	[Fact]
	public void EachSolarBodyIsPlacedAtItsPositionAndTheSmallBodiesComeWithTheirPack()
	{
		StartSky();
		Frames(1);
		SolarScript solar = SkyCore.solar;
		// The planets, the Sun and the Moon, but no small bodies until their pack is installed.
		Assert.Equal(11, solar.gameObjects.Count);
		Assert.DoesNotContain(solar.gameObjects, g => g.solarObject.type == SkyObjectType.Comet);
		foreach (SolarGameObject body in solar.gameObjects)
			if (body.gameObject.activeSelf)
				Assert.Equal((Vector3)body.solarObject.position, body.transform.localPosition);

		// The Moon shows only while it is on the screen; the planets stay active.
		SolarObject moon = SkyCore.objects.moon;
		LookAt(moon);
		Frames(2);
		Assert.True(moon.IsVisible);
		Assert.True(solar.GetSolarGameObject(moon.id).gameObject.activeSelf);
		Assert.Equal((Vector3)moon.position, solar.GetSolarGameObject(moon.id).transform.localPosition);
		SkyCore.skyViewer.Rotation = QuaternionD.LookRotation(-moon.direction, SkyCore.navigator.GetObserverUpDirection());
		Frames(2);
		Assert.False(solar.GetSolarGameObject(moon.id).gameObject.activeSelf);
		Assert.True(solar.GetSolarGameObject(SkyCore.objects.SolarObjectByTag("Mars").id).gameObject.activeSelf);

		// Saturn close up: its globe gives way to the surface, with the rings, turned toward the Sun, and their shadow.
		SolarObject saturn = SkyCore.objects.SolarObjectByTag("Saturn");
		LookAt(saturn);
		SkyCore.skyViewer.UniversalFieldOfView = 0.05f;
		Frames(30);
		BaseBody globe = solar.GetSolarGameObject(saturn.id).BodyObject;
		Assert.True(globe.gameObject.activeSelf);
		Assert.IsType<SolidRingSurface>(globe.GetSurface("Main"));
		RingSurface rings = (RingSurface)globe.GetSurface("Ring");
		Assert.True(rings.gameObject.activeSelf);
		Assert.Equal(1, rings.renderer.material.color.a, 2);
		Vector3 sun = rings.transform.InverseTransformPoint((Vector3)SkyCore.objects.sun.position).normalized;
		Assert.Equal(0, sun.x, 3);
		Assert.True(sun.z < 0);
		// The info view's atlas opens over the globe, and closes again: the rings stay with it.
		foreach (string mode in new[] { "AtlasMode", "" })
		{
			globe.SurfaceMode = mode;
			Frames(30);
			Assert.True(rings.gameObject.activeSelf);
		}
		// Zoomed out to the point and in again.
		foreach (float fov in new[] { 90f, 0.05f })
		{
			SkyCore.skyViewer.UniversalFieldOfView = fov;
			Frames(60);
		}

		// The pack of small bodies installed: the asteroids, dwarfs and comets join.
		((StoreEntry)StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.ExtSS")).State = StoreItemState.Installed;
		Frames(1);
		Assert.Equal(16, solar.gameObjects.Count);
		Assert.NotNull(solar.GetBaseSolarObject("Halley"));
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void ASatelliteIsDrawnAtItsOrbitsPositionWithATrailWhileTimeRuns()
	{
		StartSky();
		SatellitesCollection.LoadCategory("science", false, false);
		Satellite hubble = SatellitesCollection.FindCategory("science").satellites[0];
		// A day after its elements' epoch, with the time running.
		States.isNow = false;
		SkyCore.navigator.JD = 2458804.887 + 1;
		LookAt(hubble);
		SkyCore.satellites.AddSatellite(hubble);
		SatelliteGameObject drawn = GameObject.Find("Sky/Satellites").GetComponentInChildren<SatelliteGameObject>();
		for (int i = 0; i < 3; i++)
		{
			SkyCore.navigator.JD += 1e-5;
			LookAt(hubble);
			Frames(1);
		}
		Assert.True(drawn.gameObject.activeSelf);
		Assert.Equal((Vector3)hubble.position, drawn.transform.localPosition);
		Assert.Contains(hubble, SkyCore.objects.satellitesOnScreen);
		// A point, not the model: the satellites' pack is not installed.
		Assert.False(drawn.bought);
		Assert.True(drawn.point.gameObject.activeSelf);
		Assert.False(drawn.model.gameObject.activeSelf);
		Assert.True(drawn.tail.gameObject.activeSelf);
		Assert.Equal(8 * 4, drawn.tail.GetComponent<MeshFilter>().mesh.vertices.Length);
		// In the style's colours, red in night mode.
		Assert.Equal(1, drawn.point.renderer.material.GetColor("_Color").g);
		States.IsNightMode = true;
		Frames(1);
		Assert.Equal(0, drawn.point.renderer.material.GetColor("_Color").g);
		States.IsNightMode = false;

		// Seen from Luxor as it passes near overhead, zoomed in close, the time stopped: the trail goes, and with the
		// model's file there but the pack not installed, it is still the point.
		string models = System.IO.Path.Combine(StoreEntry.StorageDir(), "SWStore.Satellites", "Models");
		System.IO.Directory.CreateDirectory(models);
		System.IO.File.WriteAllText(System.IO.Path.Combine(models, "Hubble"), "bundle");
		SkyCore.navigator.GetObserver().CurrentLocation = new Location(25.5, 33.2, 0);
		Frames(1);
		double start = SkyCore.navigator.JD, nearest = start, least = double.MaxValue;
		for (double jd = start; jd < start + 2; jd += 20 / 86400.0)
		{
			SkyCore.navigator.JD = jd;
			double km = Vector3D.Distance(hubble.position, SkyCore.navigator.GetObserverPosition());
			if (km < least)
			{
				least = km;
				nearest = jd;
			}
		}
		SkyCore.navigator.JD = nearest;
		Frames(1);
		LookAt(hubble);
		SkyCore.skyViewer.UniversalFieldOfView = SkyViewerScript.MinFov;
		Frames(3);
		Assert.False(drawn.tail.gameObject.activeSelf);
		Assert.True(drawn.model.PixelSize > 2 * drawn.point.PixelSize);
		Assert.True(drawn.point.gameObject.activeSelf);
		Assert.False(drawn.model.gameObject.activeSelf);

		// The pack installed: the model is loaded and drawn in place of the point.
		((StoreEntry)StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.Satellites")).State = StoreItemState.Installed;
		Frames(3);
		Assert.True(drawn.bought);
		Assert.True(drawn.model.IsReady);
		Assert.True(drawn.model.gameObject.activeSelf);
		Assert.False(drawn.point.gameObject.activeSelf);
		Assert.Equal(drawn.model.PixelSize, hubble.PixelSize);

		// A year after the epoch the elements are no longer valid: it fades out.
		SkyCore.navigator.JD += 400;
		Frames(10);
		Assert.False(drawn.gameObject.activeSelf);
		Assert.DoesNotContain(hubble, SkyCore.objects.satellitesOnScreen);
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void DeepSkyObjectsShowWithTheirPackAndTheNebulaCrossFadesToItsVolumeInInfo()
	{
		StartSky();
		DeepSpaceObject m42 = SkyCore.objects.deepSpaceObjects.Find(d => d.name == "M42");
		LookAt(m42);
		SkyCore.skyViewer.UniversalFieldOfView = 10;
		Frames(2);
		Transform layer = GameObject.Find("Sky/DeepSpaceObjects").transform;
		Assert.Equal(0, layer.childCount);

		// The deep-sky pack installed, its bundles in the store's folder.
		string bundles = System.IO.Path.Combine(StoreEntry.StorageDir(), "SWStore.DSO", "DSOTomography");
		foreach (string bundle in new[] { "Main/M42", "Mesh/Grid" })
		{
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.Combine(bundles, bundle)));
			System.IO.File.WriteAllText(System.IO.Path.Combine(bundles, bundle), "bundle");
		}
		((StoreEntry)StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.DSO")).State = StoreItemState.Installed;
		Frames(1);
		TomographyGameObject nebula = layer.Find("M42").GetComponent<TomographyGameObject>();
		Assert.Equal(m42, nebula.dso);

		// The info view flies to it; its volume then fades in over the flat image.
		Assert.True(SkyCore.infoCamera.Show(m42));
		Frames(110);
		Assert.True(States.isInfoMode);
		Assert.True(nebula.infoBody.gameObject.activeSelf);
		Assert.InRange(nebula.fade, 0.05f, 0.5f);
		Assert.Equal(1 - nebula.fade, nebula.renderer.material.GetColor("_Color").a, 2);

		// Out of the info view, once the volume has faded out, its render texture is destroyed.
		RenderTexture volume = nebula.renderTexture;
		SkyCore.infoCamera.Hide();
		Frames(200);
		Assert.False(nebula.infoBody.gameObject.activeSelf);
		Assert.True(volume == null);
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void TheConstellationInViewGetsItsArtAndFigureAndTheSelectedOneIsRevealedStepByStep()
	{
		StartSky();
		Constellation orion = SkyCore.objects.constellations.Find(c => c.name == "Ori");
		LookAt(orion);
		Transform layer = GameObject.Find("Sky/Constellations").transform;
		// The nearest constellation, once the view has held still a moment: its art and its figure.
		Frames(32);
		Assert.NotNull(layer.Find("Ori").GetComponent<ConstellationGameObject>().ImageLodMesh);
		StarGraph figure = layer.Find("Ori graph").GetComponent<StarGraph>();
		Assert.Equal(orion.numberOfStars * 4, figure.transform.Find("Vertices").GetComponent<MeshFilter>().mesh.vertices.Length);

		// Selected, its figure is drawn out from the centre star, a sound for each step, and then no more.
		SkyCore.selection.SetSelectedObject(orion);
		Frames(100);
		int steps = Player.Log.FindAll(l => l.StartsWith("Sound Sounds/Stars/")).Count;
		Assert.InRange(steps, 3, orion.numberOfStars + 1);
		Frames(10);
		Assert.Equal(steps, Player.Log.FindAll(l => l.StartsWith("Sound Sounds/Stars/")).Count);
		Assert.Equal(1, figure.alpha);

		// Art and lines switched off in the menu, nothing selected: both fade out and go.
		States.isConstellationImageVisible = States.isConstellationLinesVisible = false;
		SkyCore.selection.Unselect();
		Frames(40);
		Assert.Equal(0, layer.childCount);
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void MeteorStreaksFlyFromTheRadiantOfAnActiveShowerWithThePackAndTheSetting()
	{
		StartSky();
		// The day the Geminids begin.
		States.isNow = false;
		SkyCore.navigator.JD = (double)new AstroDate(2026, 1, 1) + 338;
		Meteor geminids = SkyCore.objects.meteorShowers.Find(m => m.name == "Geminids");
		LookAt(geminids);
		Transform layer = GameObject.Find("Sky").transform.Find("Meteors");
		Frames(2);
		// The layer is off while the pack is only in the store.
		Assert.False(layer.gameObject.activeSelf);

		((StoreEntry)StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.ExtSS")).State = StoreItemState.Installed;
		Frames(12);
		Assert.True(geminids.visible);
		SimpleMeteorLightScript[] streaks = layer.GetComponentsInChildren<SimpleMeteorLightScript>();
		Assert.InRange(streaks.Length, 5, 10);
		Vector3 radiant = (Vector3)geminids.direction;
		foreach (SimpleMeteorLightScript streak in streaks)
			Assert.True(Vector3.Angle(streak.Light.finishPosition, radiant) > Vector3.Angle(streak.Light.startPosition, radiant));
		// The Lyrids are not active in December.
		Assert.False(SkyCore.objects.meteorShowers.Find(m => m.name == "Lyrids").visible);

		// Meteors switched off in the menu: the streaks in flight end and no new ones come.
		States.Meteors.IsUserOn = false;
		Frames(60);
		Assert.Empty(layer.GetComponentsInChildren<BaseMeteorLightScript>());
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void TheLinesAndMarksFollowTheirSettingsAndTheView()
	{
		StartSky();
		Transform sky = GameObject.Find("Sky").transform;
		Material ecliptic = sky.Find("Ecliptic").GetComponent<Renderer>().material;
		SkyCore.skyViewer.UniversalFieldOfView = 90;
		Frames(2);
		// The ecliptic: a circle of 360 points, shown only when the setting is on.
		Assert.Equal(360 * 4, sky.Find("Ecliptic").GetComponent<MeshFilter>().mesh.vertices.Length);
		// It reaches the obliquity north of the equator.
		Transform line = sky.Find("Ecliptic");
		Assert.Equal(23.44, System.Linq.Enumerable.Max(line.GetComponent<MeshFilter>().mesh.vertices, v => SkyUtils.WorldToRaDec((Vector3D)(line.localRotation * v)).y), 1);
		Assert.Equal(0, ecliptic.GetColor("_Color").a);
		States.ShowEcliptic = true;
		Frames(1);
		Assert.True(ecliptic.GetColor("_Color").a > 0.4f);

		// The compass letters, localised, where they are on the screen: the view looks north at the start.
		Transform letters = GameObject.Find("Interface/CardinalLabels").transform;
		SpriteText north = letters.Find("labelNorth").GetComponent<SpriteText>();
		Assert.Equal("N", north.Text);
		Assert.True(north.gameObject.activeSelf);
		Assert.False(letters.Find("labelSouth").gameObject.activeSelf);

		// Looking up: the zenith mark shows, the nadir's does not.
		SkyCore.skyViewer.Rotation = QuaternionD.LookRotation(SkyCore.navigator.GetObserverUpDirection(), SkyCore.navigator.GetForwardDirection());
		Frames(1);
		ZenithNadir[] marks = GameObject.Find("Interface").GetComponentsInChildren<ZenithNadir>(true);
		foreach (ZenithNadir mark in marks)
			Assert.Equal(mark.IsZenith, mark.transform.Find("Sprite").gameObject.activeSelf);
		// Looking down: the nadir mark's foot points where north, the way to the pole, lies on the screen.
		SkyCore.skyViewer.Rotation = QuaternionD.LookRotation(-SkyCore.navigator.GetObserverUpDirection(), SkyCore.navigator.GetForwardDirection());
		Frames(2);
		Vector3 pole = (Vector3)(QuaternionD.Inverse(SkyCore.skyViewer.Rotation) * SkyCore.navigator.GetForwardDirection());
		Assert.True(Vector3.Angle(new Vector3(pole.x, pole.y, 0), Array.Find(marks, m => m.IsNadir).transform.Find("Sprite").rotation * -Vector3.up) < 1);

		// The horizon circle is drawn once the atmosphere, the horizon and the water are off.
		Material horizon = sky.Find("Horizon").GetComponent<Renderer>().material;
		float before = horizon.GetColor("_Color").a;
		States.Atmosphere.IsUserOn = States.Horizon.IsUserOn = States.Water.IsUserOn = false;
		Frames(20);
		Assert.True(horizon.GetColor("_Color").a > before);
		Assert.Equal(1, horizon.GetColor("_Color").a);

		// A trajectory shown, its current point on the body, then all hidden: it fades and is dropped.
		SkyCore.ShowTrajectory(SkyCore.objects.moon, SkyCore.navigator.JD);
		Frames(2);
		Assert.Equal(1, SkyCore.TrajectoryCount());
		Assert.Equal(0, Vector3D.Distance((Vector3D)GameObject.Find("Sky/Trajectory Moon").transform.position, SkyCore.objects.moon.position), 2);
		SkyCore.HideTrajectories();
		Frames(65);
		Assert.Equal(0, SkyCore.TrajectoryCount());
		Assert.Null(GameObject.Find("Sky/Trajectory Moon"));

		// Star trails while the time runs, gone when it stops.
		States.isNow = false;
		GameObject trails = sky.Find("StarTrails").gameObject;
		for (int i = 0; i < 10; i++)
		{
			SkyCore.navigator.JD += 0.01;
			Frames(1);
		}
		Assert.True(trails.activeSelf);
		Assert.NotEqual(0, trails.GetComponent<StarTrails>().TailAngle);
		Frames(180);
		Assert.False(trails.activeSelf);
		Assert.Empty(Player.Exceptions);
	}

	/// <summary>A body just inside the trajectory's distance limit that draws away from the observer, turning ever faster about it.</summary>
	class Leaving : SkyObject, ITrajectoryObject
	{
		int asked;
		readonly double jd = SkyCore.navigator.JD;
		public Vector3D TrajectoryPosition(double JD, bool fixParents) { Vector3D s = Vector3D.zero; return TrajectoryPosition(JD, fixParents, ref s); }
		public Vector3D TrajectoryPosition(double JD, bool fixParents, ref Vector3D shift)
		{
			Assert.True(++asked < 100000, "the path asks for its points again and again");
			double t = JD - jd, r = 4194304 * (0.99 + 0.5 * t);
			return SkyCore.navigator.GetObserverPosition() + new Vector3D(r * Math.Cos(100 * t * t), r * Math.Sin(100 * t * t), 0);
		}
		public Vector3D TrajectoryShift(bool fixParents) { return Vector3D.zero; }
		public double TrajectoryPeriod(bool fixParents) { return 100; }
		public double TrajectoryJD() { return jd; }
	}

	[Fact]
	public void APathLeavingPastTheDistanceLimitEndsThere()
	{
		StartSky();
		new Trajectory().Show(new Leaving { name = "Leaving" }, false);
		Assert.True(GameObject.Find("Sky/Trajectory Leaving").activeSelf);
	}

	[Fact]
	public void TheSkyIsLabelledAndTheDeepSkyOnlyWhenBought()
	{
		StartSky();
		LookAt(SkyCore.objects.constellations.Find(c => c.name == "Ori"));
		CaptionsScript captions = GameObject.Find("Interface/Captions").GetComponent<CaptionsScript>();
		// The list of labels is made again each second; the labels then fade in.
		Frames(80);
		Func<SkyObjectType, string[]> shown = type => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(
			System.Linq.Enumerable.Where(captions.Captions, c => c.Key.type == type && c.Value.gameObject.activeSelf), c => c.Value.Text));
		Assert.Contains("ORION", shown(SkyObjectType.Constellation));
		Assert.True(shown(SkyObjectType.Star).Length >= 2);
		Assert.Empty(shown(SkyObjectType.DeepSpace));
		Caption orion = System.Linq.Enumerable.First(captions.Captions, c => c.Key.name == "Ori").Value;
		Assert.True(orion.alpha > 0.9f);
		// Labels fade from 20% of the screen off its centre to nothing at the border, 12 units in.
		Func<float, float, float> edge = (size, at) => Mathf.Clamp01(1 - (Mathf.Abs(at - size / 2) - 0.2f * size) / (0.3f * size - 12 * captions.PixelScale));
		Assert.Contains(captions.Captions.Values, c => c.screenPosAlphaMultiplier > 0 && c.screenPosAlphaMultiplier < 1);
		foreach (Caption c in captions.Captions.Values)
			Assert.Equal(Mathf.Min(edge(Screen.width, c.center.x), edge(Screen.height, c.center.y)), c.screenPosAlphaMultiplier, 3);

		// With the deep-sky pack, zoomed in on the nebula in Orion, it is labelled too.
		((StoreEntry)StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.DSO")).State = StoreItemState.Installed;
		LookAt(SkyCore.objects.deepSpaceObjects.Find(d => d.name == "M42"));
		SkyCore.skyViewer.UniversalFieldOfView = 3;
		Frames(70);
		Assert.Contains("Orion Nebula", shown(SkyObjectType.DeepSpace));
		Assert.Empty(Player.Exceptions);
	}

	static Touch Finger(int id, Vector2 pos, TouchPhase phase, Vector2 delta)
	{
		return new Touch { fingerId = id, position = pos, deltaPosition = delta, phase = phase, deltaTime = Time.DefaultFrameSeconds };
	}

	/// <summary>A finger drawn across the sky in steps, held still, then lifted (no flick).</summary>
	static void Drag(Vector2 from, Vector2 to, int steps = 4)
	{
		Input.SetTouches(Finger(1, from, TouchPhase.Began, Vector2.zero));
		Player.Step();
		for (int i = 1; i <= steps; i++)
		{
			Input.SetTouches(Finger(1, from + (to - from) * i / steps, TouchPhase.Moved, (to - from) / steps));
			Player.Step();
		}
		Input.SetTouches(Finger(1, to, TouchPhase.Ended, Vector2.zero));
		Player.Step();
	}

	/// <summary>Two fingers put down at a distance either side of the centre, moved to another, lifted.</summary>
	static void Pinch(Vector2 centre, float from, float to)
	{
		Vector2 a = new Vector2(from, 0), b = new Vector2(to, 0);
		Input.SetTouches(Finger(1, centre - a, TouchPhase.Began, Vector2.zero), Finger(2, centre + a, TouchPhase.Began, Vector2.zero));
		Player.Step();
		Input.SetTouches(Finger(1, centre - b, TouchPhase.Moved, a - b), Finger(2, centre + b, TouchPhase.Moved, b - a));
		Player.Step();
		Input.SetTouches(Finger(1, centre - b, TouchPhase.Ended, Vector2.zero), Finger(2, centre + b, TouchPhase.Ended, Vector2.zero));
		Player.Step();
	}

	[Fact]
	public void TouchesPanZoomAndSelectAndTheTargetStaysInViewAsTimeRuns()
	{
		StartSky();
		Frames(1);
		SkyViewerScript viewer = SkyCore.skyViewer;
		Vector2 centre = new Vector2(Screen.width, Screen.height) / 2;

		// A drag to the right turns the view left (west of north); the horizon stays level.
		Drag(centre, centre + new Vector2(100, 0));
		Assert.InRange(SkyCore.navigator.Azimuth(viewer.ObserverDirection), 340, 359);
		Assert.Equal(0, SkyCore.navigator.Altitude(viewer.ObserverDirection), 6);

		// Two fingers spread to twice their distance: half the field of view; pinched hard, it stops at its limit.
		Pinch(centre, 50, 100);
		Assert.Equal(30, viewer.UniversalFieldOfView, 3);
		for (int i = 0; i < 3; i++)
			Pinch(centre, 110, 10);
		Assert.Equal(SkyViewerScript.MaxFov, viewer.UniversalFieldOfView);

		// A tap selects nothing where the sky shows nothing that may be selected: M13 without the deep-sky pack, the Earth
		// below the horizon (at a time when nothing else is there).
		viewer.UniversalFieldOfView = 40;
		States.isNow = false;
		SkyCore.navigator.JD = 2461000.5;
		foreach (SkyObject obj in new SkyObject[] { SkyCore.objects.deepSpaceObjects.Find(d => d.name == "M13"), SkyCore.objects.earth })
		{
			LookAt(obj);
			Ui.Tap(centre);
			Assert.Null(SkyCore.selection.GetSelectedObject);
		}
		SkyCore.SetTimeIsNow();

		// A tap beside Betelgeuse selects it.
		Star betelgeuse = SkyCore.objects.stars.Find(s => s.HR == 2061);
		LookAt(betelgeuse);
		viewer.UniversalFieldOfView = 40;
		Ui.Tap(centre + new Vector2(4, 3));
		Assert.Equal(betelgeuse, SkyCore.selection.GetSelectedObject);

		// Looking away, then the Target button: the view flies to it and follows it.
		Drag(centre, centre + new Vector2(300, 100));
		Assert.True(Vector3D.Dot(viewer.ObserverDirection, betelgeuse.direction) < 0.99);
		Button target = System.Array.Find(GameObject.Find("Interface").GetComponentsInChildren<Button>(true), b => b.name == "Target");
		Ui.Tap(Ui.ScreenPoint(target));
		Frames(100);
		Assert.Equal(betelgeuse, viewer.GetTrackedObject);
		Assert.Equal(1, Vector3D.Dot(viewer.ObserverDirection, betelgeuse.direction), 6);

		// Hours pass: the star moves across the sky, and the view stays on it.
		States.isNow = false;
		double altitude = SkyCore.navigator.Altitude(viewer.ObserverDirection);
		for (int i = 0; i < 10; i++)
		{
			SkyCore.navigator.JD += 0.02;
			Frames(1);
		}
		Assert.Equal(1, Vector3D.Dot(viewer.ObserverDirection, betelgeuse.direction), 6);
		Assert.NotEqual(altitude, SkyCore.navigator.Altitude(viewer.ObserverDirection), 1);
		Assert.Empty(Player.Exceptions);
	}

	/// <summary>The device held in the pose for a while, the compass reading on.</summary>
	static void Hold(Quaternion attitude, int frames)
	{
		Input.gyro.attitude = attitude;
		for (int i = 0; i < frames; i++)
		{
			Input.compass.timestamp += 0.1;
			Frames(1);
		}
	}

	[Fact]
	public void WithTheSpotterOnTheViewFollowsTheDevice()
	{
		StartSky();
		SkyViewerScript viewer = SkyCore.skyViewer;
		Input.compass.enabled = true;
		SkyCore.spotterSwitcher.On = true;
		SkyCore.spotterSwitcher.Active = true;
		Assert.True(Input.gyro.enabled);
		Assert.True(viewer.GyroScopeControlling);

		// Lying flat, face up: the phone's back looks at the ground.
		Hold(Quaternion.identity, 30);
		Assert.Equal(-90, SkyCore.navigator.Altitude(viewer.ObserverDirection), 0);
		// Held up: the horizon; turned round: the other way.
		Hold(Quaternion.Euler(90, 0, 0), 40);
		Assert.InRange(SkyCore.navigator.Altitude(viewer.ObserverDirection), -15, 15);
		double azimuth = SkyCore.navigator.Azimuth(viewer.ObserverDirection);
		Hold(Quaternion.Euler(-90, 0, 0), 40);
		Assert.InRange(Math.Abs(Mathf.DeltaAngle((float)azimuth, (float)SkyCore.navigator.Azimuth(viewer.ObserverDirection))), 160, 180);

		// The spotter off: the device turns, the view stays.
		SkyCore.spotterSwitcher.On = false;
		Vector3D direction = viewer.ObserverDirection;
		Hold(Quaternion.identity, 10);
		Assert.Equal(1, Vector3D.Dot(direction, viewer.ObserverDirection), 6);

		// On again after the app was away (the filter starts afresh), held in landscape with the screen's right edge up, its
		// camera at azimuth 135, altitude 40: the attitude and gravity in the screen's frame (east-north-up), the magnetic
		// field (north and down) in the device's own, as a device reports them.
		SkyCore.spotterSwitcher.On = true;
		Player.Pause(true);
		Player.Pause(false);
		Input.gyro.gravity = new Vector3(0, -0.766044f, 0.642788f);
		Input.compass.rawVector = new Vector3(-21.5514f, 14.1421f, 36.5450f);
		Hold(new Quaternion(0.346829f, -0.837319f, -0.390448f, 0.161729f), 40);
		Assert.InRange(SkyCore.navigator.Azimuth(viewer.ObserverDirection), 134, 136);
		Assert.InRange(SkyCore.navigator.Altitude(viewer.ObserverDirection), 39, 41);
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void AugmentedRealityOpensTheRearCameraOrTellsThatThereIsNone()
	{
		StartSky();
		Frames(1);
		PanelManager panels = GameObject.Find("PanelManager").GetComponent<PanelManager>();
		Application.Authorized = UserAuthorization.WebCam;
		try
		{
			// No camera on the device: the alert says so and the sky stays as it was.
			WebCamTexture.devices = new WebCamDevice[0];
			SkyCore.interfaceScript.RealityOpened = true;
			Assert.False(SkyCore.interfaceScript.RealityOpened);
			Assert.True(panels.IsAnyOpen());
			string text = panels.GetPanel(PanelType.AlertOk).GetChild<SpriteText>("Text", false).Text;
			Assert.Equal(Localization.Localize("CameraUnavaliableText"), text);
			Assert.NotEqual("CameraUnavaliableText", text);
			Assert.True(States.Atmosphere.IsOn);

			// A front and a rear camera: the rear one's picture is the backdrop; the atmosphere and water give way.
			WebCamTexture.devices = new[] { new WebCamDevice { name = "front", isFrontFacing = true }, new WebCamDevice { name = "rear" } };
			SkyCore.interfaceScript.RealityOpened = true;
			Frames(1);
			Assert.True(SkyCore.interfaceScript.RealityOpened);
			RealityPlane plane = GameObject.Find("RealityCamera/RealityPlane").GetComponent<RealityPlane>();
			WebCamTexture picture = (WebCamTexture)plane.GetComponent<Renderer>().material.mainTexture;
			Assert.Equal("rear", picture.deviceName);
			Assert.True(picture.isPlaying);
			Assert.True(GameObject.Find("RealityCamera").activeSelf);
			Assert.False(States.Atmosphere.IsOn);
			Assert.False(States.Water.IsOn);
			Assert.True(States.isNow);

			// The app sent to the background closes the camera.
			Player.Pause(true);
			Assert.False(SkyCore.interfaceScript.RealityOpened);
			Assert.False(picture.isPlaying);
		}
		finally
		{
			Application.Authorized = 0;
			WebCamTexture.devices = new WebCamDevice[0];
		}
		Assert.Empty(Player.Exceptions);
	}

	[Theory]
	[InlineData(0, GalaModes.Visible, null, 0)]
	[InlineData(1, GalaModes.HydrogenAlpha, null, 0)]
	[InlineData(0.7, GalaModes.HydrogenAlpha, GalaModes.Visible, 0.3)]
	[InlineData(-1.8, GalaModes.Radio, GalaModes.Infrared, 0.2)]
	[InlineData(-3, GalaModes.Radio, null, 0)]
	[InlineData(4, GalaModes.Gamma, null, 0)]
	public void TheSpectrumBarSetsTheMilkyWaysModeAndItsBlend(double detents, GalaModes mode, GalaModes? blended, float blend)
	{
		StartSky();
		Spinner bar = GameObject.Find("Interface/SpectrumBar").GetComponent<Spinner>();
		bar.OnChanged(bar, detents * bar.discretization, 0.1);
		Frames(1);
		Material milkyWay = GameObject.Find("Sky/Gala").GetComponent<Renderer>().material;
		Assert.Equal((int)mode, milkyWay.GetFloat("_Mode"));
		Assert.Equal((int)(blended ?? mode), milkyWay.GetFloat("_BlendMode"));
		Assert.Equal(blend, milkyWay.GetFloat("_Blend"), 4);
	}

	[Fact]
	public void InInfoTheBodysSurfacesFollowTheInfoSection()
	{
		StartSky();
		// The planets' interiors as the planets' pack downloads them.
		string interiors = System.IO.Path.Combine(StoreEntry.StorageDir(), "SWStore.PlanetsUpgrade", "Interiors");
		System.IO.Directory.CreateDirectory(System.IO.Path.Combine(interiors, "Textures"));
		foreach (string file in new[] { "Mars0", "Mars1", "Textures/Mars" })
			System.IO.File.WriteAllText(System.IO.Path.Combine(interiors, file), "bundle");
		SolarObject mars = SkyCore.objects.SolarObjectByTag("Mars");
		Transform body = SkyCore.solar.GetSolarGameObject(mars.id).BodyObject.transform;
		Assert.True(SkyCore.infoCamera.Show(mars));
		Frames(105);
		Assert.True(States.isInfoMode);

		// The info screen opens the interior: the globe gives way to the cut-away.
		InfoProvider.OnInfoModeChanged("Interior");
		Frames(5);
		Assert.False(body.Find("Main").gameObject.activeSelf);
		Assert.True(body.Find("Interior").gameObject.activeSelf);
		// Its resources unloaded and loaded again before the first load's answers came: ready, from the second load.
		InteriorSurface interior = body.Find("Interior").GetComponent<InteriorSurface>();
		interior.LoadResources();
		interior.UnloadResources();
		interior.LoadResources();
		Frames(30);

		Assert.True(interior.IsReady);

		// Then the atlas: the interior closes (2 s), the globe comes back with the atlas and its detail.
		InfoProvider.OnInfoModeChanged("Atlas");
		Frames(130);
		Assert.False(body.Find("Interior").gameObject.activeSelf);
		foreach (string surface in new[] { "Main", "Atlas", "HD" })
			Assert.True(body.Find(surface).gameObject.activeSelf);
		Assert.Empty(Player.Exceptions);
	}

	[Fact]
	public void TheSunsCoronaShowsInATotalEclipseAndTheEarthsShadowFallsOnTheMoon()
	{
		StartSky();
		SolarObject sun = SkyCore.objects.sun;
		Material corona = SkyCore.solar.GetSolarGameObject(sun.id).BodyObject.transform.Find("Main/Corona").GetComponent<Renderer>().material;
		LookAt(sun);
		SkyCore.skyViewer.UniversalFieldOfView = 2;
		Frames(30);
		Assert.Equal(1, SkyCore.sunIntensity);
		Assert.InRange(corona.GetColor("_Color").a, 0, 0.01f);

		// Luxor at the greatest eclipse of 2 August 2027: the Moon hides the Sun, the corona fades in.
		States.isNow = false;
		SkyCore.navigator.GetObserver().CurrentLocation = new Location(25.5, 33.2, 0);
		SkyCore.navigator.JD = 2461619.9215;
		LookAt(sun);
		Frames(40);
		Assert.Equal(0, SkyCore.sunIntensity);
		Assert.Equal(1, corona.GetColor("_Color").a);

		// The Moon beside it: the Earth's umbra inside its penumbra, behind the Earth from the Sun.
		Material moon = SkyCore.solar.GetSolarGameObject(SkyCore.objects.moon.id).BodyObject.transform.Find("Main").GetComponent<Renderer>().material;
		Assert.InRange(moon.GetFloat("_Umbra"), 0.1f, moon.GetFloat("_Penumbra"));
		Vector3 shadow = (Vector3)moon.GetVector("_EarthShadowPoint");
		Assert.True(Vector3.Dot(shadow, (Vector3)sun.position) < 0);
		Assert.Empty(Player.Exceptions);
	}

	[Theory]
	[InlineData("Quadrantids", 2026, 12, 28, true)]
	[InlineData("Quadrantids", 2027, 1, 3, true)]
	[InlineData("Quadrantids", 2027, 1, 20, false)]
	[InlineData("Quadrantids", 2026, 7, 1, false)]
	[InlineData("Geminids", 2026, 12, 13, true)]
	[InlineData("Geminids", 2026, 12, 20, false)]
	public void AShowerIsActiveBetweenItsDaysAcrossNewYear(string shower, int year, int month, int day, bool active)
	{
		StartSky();
		((StoreEntry)StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.ExtSS")).State = StoreItemState.Installed;
		States.isNow = false;
		SkyCore.navigator.JD = (double)new AstroDate(year, month, day) + 0.5;
		Meteor meteor = SkyCore.objects.meteorShowers.Find(m => m.name == shower);
		LookAt(meteor);
		Frames(12);
		Assert.Equal(active, meteor.visible);
		// An active shower's streaks fly, in January too for one that began in December.
		Assert.Equal(active, GameObject.Find("Sky/Meteors").GetComponentsInChildren<SimpleMeteorLightScript>().Length > 0);
	}

	[Fact]
	public void TimeTravelKeepsItsStepUntilTheSpeedFallsToHalfTheThreshold()
	{
		StartSky();
		Frames(1);
		// A fast flick steps by years; the spinner slows down, and below the threshold (about 626 days a second)
		// the steps stay years until the speed is under half of it.
		Flick(5000);
		double last = SkyCore.navigator.JD;
		bool crossed = false;
		for (int i = 0; i < 60; i++)
		{
			Frames(1);
			double step = SkyCore.navigator.JD - last;
			last = SkyCore.navigator.JD;
			double speed = SkyCore.interfaceScript.JDspeed;
			// The smoothed speed the steps follow runs about a quarter above the spinner's.
			if (speed < 480 && speed > 260)
			{
				crossed = true;
				Assert.Equal(Math.Round(step / 365) * 365, step, 4);
			}
		}
		Assert.True(crossed);
		// Well under half of it: whole days.
		while (SkyCore.interfaceScript.JDspeed > 200)
			Frames(1);
		Frames(3);
		double jd = SkyCore.navigator.JD;
		Frames(6);
		double days = SkyCore.navigator.JD - jd;
		Assert.True(days > 0);
		Assert.NotEqual(0, days % 365, 4);
		Assert.Equal(Math.Round(days), days, 4);
	}
}
