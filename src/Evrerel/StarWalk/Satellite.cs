// An artificial satellite of the Earth: a row of the table Satellite (its two-line elements) placed by
// SatelliteBodyMath at the sky's time.
using System;
using System.Collections.Generic;
using SQLite;
using Evrerel.Lib;
using Zeptomoby.OrbitTools;

namespace Evrerel.StarWalk
{
	public partial class Satellite : SkyObject, ITrajectoryObject
	{
		/// <summary>
		/// Days before and after now that time may be moved while a satellite is tracked: element sets are good
		/// for no longer.
		/// </summary>
		public const double VALID_TIME_INTERVAL = 7;

		// Radius drawn for the model: 50 m, in scene units.
		const double ModelRadius = 0.05 * Space.AstroConstants.UnitsInKM;

		// Standard magnitude: at 1000 km, half lit.
		const float DefaultStandardMagnitude = 5f;

		SatelliteBodyMath bodyMath;

		public int noradID { get; set; }

		/// <summary>
		/// The category (SatellitesCategory.name) the satellite is listed in.
		/// </summary>
		public string category { get; set; }

		public string line1 { get; set; }
		public string line2 { get; set; }

		/// <summary>
		/// Standard magnitude; set from the table SatelliteMagnitude.
		/// </summary>
		[Ignore]
		public float standardMagnitude { get; set; }

		[Ignore]
		public float PixelSize { get; set; }

		public Satellite()
		{
			standardMagnitude = DefaultStandardMagnitude;
		}

		[Ignore]
		public SatelliteBodyMath BodyMath
		{
			get
			{
				if (bodyMath == null)
					bodyMath = new SatelliteBodyMath(new Orbit(new Tle(name, line1, line2)));
				return bodyMath;
			}
		}

		public override int id { get { return noradID; } set { noradID = value; } }

		public override SkyObjectType type { get { return SkyObjectType.Satellite; } }

		public override string tag { get { return "sat" + noradID; } }

		double JD { get { return Navigator.Main != null ? Navigator.Main.JD : Space.AstroConstants.GetNowJD(); } }

		public override Vector3D position { get { return BodyMath.GetPosition(JD); } }

		public override Vector3D directionFromEarth
		{
			get { return Navigator.Main != null ? GetDirection(Navigator.Main) : position.normalized; }
		}

		public override Vector3D GetPosition(Navigator navigator)
		{
			return BodyMath.GetPosition(navigator.JD);
		}

		public override double SurfaceRadius { get { return ModelRadius; } }

		/// <summary>
		/// Whether the sky's time lies in the dates the element sets are good for.
		/// </summary>
		[Ignore]
		public bool IsValidTime { get { return BodyMath.Validate(JD); } }

		/// <summary>
		/// The largest step of time (days) a frame may take while the satellite is tracked: 1/200 of its orbit.
		/// </summary>
		[Ignore]
		public double TopSpeed { get { return BodyMath.GetOrbitPeriod() / 200; } }

		/// <summary>
		/// Brightness at the observer's distance from the standard magnitude (at 1000 km).
		/// </summary>
		public override float magnitude
		{
			get
			{
				Navigator navigator = Navigator.Main;
				if (navigator == null)
					return standardMagnitude;
				double km = Vector3D.Distance(position, navigator.GetObserverPosition()) / Space.AstroConstants.UnitsInKM;
				return (float)(standardMagnitude + 5 * Math.Log10(km / 1000));
			}
			set { }
		}

		/// <summary>
		/// The localised name ("sat" + NORAD number in the table "name"), or the catalogue name.
		/// </summary>
		public static string GetLocalizedName(string name, int id)
		{
			string key = "sat" + id;
			string localized = Localization.Localize(key, "name");
			return localized != key ? localized : name;
		}

		public override string Title { get { return title ?? (title = GetLocalizedName(name, noradID)); } }

		public override string Comment { get { return comment ?? (comment = "NORAD " + noradID); } }

		public override IList<string> Search
		{
			get
			{
				if (search == null)
					search = new List<string> { Title, name, noradID.ToString() };
				return search;
			}
		}

		#region ITrajectoryObject

		public Vector3D TrajectoryPosition(double JD, bool fixParents)
		{
			Vector3D shift = TrajectoryShift(fixParents);
			return TrajectoryPosition(JD, fixParents, ref shift);
		}

		public Vector3D TrajectoryPosition(double JD, bool fixParents, ref Vector3D shift)
		{
			return BodyMath.GetPosition(JD) - shift;
		}

		/// <summary>
		/// The path is drawn about the Earth's centre, which is the scene's origin.
		/// </summary>
		public Vector3D TrajectoryShift(bool fixParents)
		{
			return Vector3D.zero;
		}

		public double TrajectoryPeriod(bool fixParents)
		{
			return BodyMath.GetOrbitPeriod();
		}

		public double TrajectoryJD()
		{
			return JD;
		}

		#endregion
	}
}
