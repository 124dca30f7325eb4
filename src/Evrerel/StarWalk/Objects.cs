// The sky's objects, read from the object database at start: the solar system (the Sun, the planets and their
// moons, the small bodies), the constellations, stars, deep-sky objects and meteor showers, by type in map;
// the missions at a body while its surface shows them; the satellites on screen; and Santa on Christmas Eve.
using System;
using System.Collections.Generic;
using Evrerel.Lib;
using Evrerel.Space;
using Evrerel.Space.Planets;
using Evrerel.Space.SolarSystem;
using UnityEngine;

namespace Evrerel.StarWalk
{
	public class Objects
	{
		public Dictionary<SkyObjectType, List<SkyObject>> map = new Dictionary<SkyObjectType, List<SkyObject>>();

		public List<SolarObject> solarObjects = new List<SolarObject>();
		public List<Constellation> constellations = new List<Constellation>();
		public List<Star> stars = new List<Star>();
		public List<DeepSpaceObject> deepSpaceObjects = new List<DeepSpaceObject>();
		public List<Meteor> meteorShowers = new List<Meteor>();
		public List<MissionSolarObject> missionObjects = new List<MissionSolarObject>();
		public List<Satellite> satellitesOnScreen = new List<Satellite>();

		public SolarObject sun, moon, earth;

		/// <summary>
		/// Santa's sleigh, on the sky on the 24th and 25th of December only (null otherwise).
		/// </summary>
		public SantaObject santa;

		/// <summary>
		/// Raised when the small bodies change (the pack that holds them is installed or removed).
		/// </summary>
		public event Action<object> SolarObjectsUpdate;

		readonly List<SolarObject> ellipticals = new List<SolarObject>();

		public void Fill()
		{
			FillSolarObjects();
			constellations.AddRange(ObjectsDB.GetAll<Constellation>());
			stars.AddRange(ObjectsDB.GetAll<Star>());
			deepSpaceObjects.AddRange(ObjectsDB.GetAll<DeepSpaceObject>());
			meteorShowers.AddRange(ObjectsDB.GetAll<Meteor>());

			foreach (SkyObject obj in solarObjects) AddToMap(obj);
			foreach (SkyObject obj in constellations) AddToMap(obj);
			foreach (SkyObject obj in stars) AddToMap(obj);
			foreach (SkyObject obj in deepSpaceObjects) AddToMap(obj);
			foreach (SkyObject obj in meteorShowers) AddToMap(obj);
			// The satellites join as they are shown (SatellitesScript.AddSatellite).
			map[SkyObjectType.Satellite] = new List<SkyObject>();

			DateTime today = AstroConstants.LocalDate(AstroConstants.GetNowJD());
			if (today.Month == 12 && (today.Day == 24 || today.Day == 25))
			{
				santa = new SantaObject();
			}
		}

		void AddToMap(SkyObject obj)
		{
			List<SkyObject> list;
			if (!map.TryGetValue(obj.type, out list))
				map[obj.type] = list = new List<SkyObject>();
			list.Add(obj);
		}

		/// <summary>
		/// The major bodies, each after its parent (the Sun's parent is none of them); then the small bodies about the Sun.
		/// </summary>
		void FillSolarObjects()
		{
			Dictionary<int, SolarObject> byId = new Dictionary<int, SolarObject>();
			List<PlanetObject> rows = ObjectsDB.GetAll<PlanetObject>();
			HashSet<int> ids = new HashSet<int>(rows.ConvertAll(r => r.id));
			while (rows.Count > 0)
			{
				PlanetObject row = rows.Find(r => byId.ContainsKey(r.parentID) || !ids.Contains(r.parentID));
				if (row == null)
					break;
				rows.Remove(row);
				SolarObject parent;
				byId.TryGetValue(row.parentID, out parent);
				IBodyMath math = parent == null ? (IBodyMath)new SunMath()
					: row.name == "Moon" ? new MoonMath()
					: (IBodyMath)new PlanetMath(row.name);
				bool isMoon = parent != null && parent.baseObject.parent != null;
				SolarObject obj = new SolarObject(row, parent == null ? null : parent.baseObject, math, isMoon);
				byId[row.id] = obj;
				solarObjects.Add(obj);
			}
			sun = SolarObjectByTag("Sun");
			moon = SolarObjectByTag("Moon");
			earth = SolarObjectByTag("Earth");
			AddEllipticals();
		}

		void AddEllipticals()
		{
			BaseSolarObject sunBase = sun == null ? null : sun.baseObject;
			foreach (EllipticalObject row in ObjectsDB.GetAll<EllipticalObject>())
			{
				SolarObject obj = new SolarObject(row, sunBase, false);
				ellipticals.Add(obj);
				solarObjects.Add(obj);
			}
		}

		public bool isEllipticalObject(SolarObject obj)
		{
			return ellipticals.Contains(obj);
		}

		/// <summary>
		/// The small bodies are read again (their pack was installed or removed), and the listeners are told.
		/// </summary>
		public void UpdateSolarObjects(bool installed)
		{
			foreach (SolarObject obj in ellipticals)
			{
				solarObjects.Remove(obj);
				map[obj.type].Remove(obj);
			}
			ellipticals.Clear();
			AddEllipticals();
			foreach (SolarObject obj in ellipticals)
				AddToMap(obj);
			if (SolarObjectsUpdate != null)
				SolarObjectsUpdate(this);
		}

		/// <summary>
		/// Asks for the objects to be brought up to date; the database here is current, so done runs at once.
		/// </summary>
		public void RequestUpdates(Action done)
		{
			done();
		}

		public SolarObject SolarObjectByTag(string tag)
		{
			return solarObjects.Find(x => x.tag == tag);
		}

		public SkyObject SkyObjectByTag(string tag)
		{
			foreach (List<SkyObject> list in map.Values)
			{
				SkyObject obj = list.Find(x => x.tag == tag);
				if (obj != null)
					return obj;
			}
			return null;
		}

		/// <summary>
		/// The missions at the body, while its surface shows them.
		/// </summary>
		public void FillMissionObjects(SolarObject body)
		{
			foreach (MissionObject mission in ObjectsDB.GetMissions(body.id))
				missionObjects.Add(new MissionSolarObject(mission, body.baseObject));
		}

		public void ClearMissionObjects(SolarObject body)
		{
			missionObjects.Clear();
		}
	}

	/// <summary>
	/// Santa's sleigh: it circles the sky once an hour, a third of the way up from the horizon.
	/// </summary>
	public class SantaObject : SkyObject
	{
		public SantaObject()
		{
			name = "Santa";
		}

		public override SkyObjectType type { get { return SkyObjectType.UFO; } }

		public void Update()
		{
			Navigator navigator = SkyCore.navigator;
			double turn = (navigator.JD * 24) % 1 * 2 * Math.PI;
			Vector3D up = navigator.GetObserverUpDirection();
			QuaternionD around = QuaternionD.AngleAxis(turn, up);
			Vector3D horizon = around * navigator.GetForwardDirection();
			direction = (horizon * Math.Cos(Math.PI / 6) + up * Math.Sin(Math.PI / 6)).normalized;
			position = navigator.GetObserverPosition() + direction;
		}
	}
}
