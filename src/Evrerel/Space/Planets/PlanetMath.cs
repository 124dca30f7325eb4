// Heliocentric motion of the major planets from their Keplerian elements and rates (E. M. Standish, JPL, "Keplerian
// Elements for Approximate Positions of the Major Planets", 1800-2050; Earth stands for the Earth-Moon barycentre).
using System;
using System.Collections.Generic;
using Evrerel.Lib;

namespace Evrerel.Space.Planets
{
	public class PlanetMath : BodyRotation, IBodyMath
	{
		// a (AU), e, I, L, long. of perihelion, long. of node (degrees) at J2000, then their rates per century.
		static readonly Dictionary<string, double[]> elements = new Dictionary<string, double[]>
		{
			{ "Mercury", new[] { 0.38709927, 0.20563593, 7.00497902, 252.25032350, 77.45779628, 48.33076593,
				0.00000037, 0.00001906, -0.00594749, 149472.67411175, 0.16047689, -0.12534081 } },
			{ "Venus", new[] { 0.72333566, 0.00677672, 3.39467605, 181.97909950, 131.60246718, 76.67984255,
				0.00000390, -0.00004107, -0.00078890, 58517.81538729, 0.00268329, -0.27769418 } },
			{ "Earth", new[] { 1.00000261, 0.01671123, -0.00001531, 100.46457166, 102.93768193, 0.0,
				0.00000562, -0.00004392, -0.01294668, 35999.37244981, 0.32327364, 0.0 } },
			{ "Mars", new[] { 1.52371034, 0.09339410, 1.84969142, -4.55343205, -23.94362959, 49.55953891,
				0.00001847, 0.00007882, -0.00813131, 19140.30268499, 0.44441088, -0.29257343 } },
			{ "Jupiter", new[] { 5.20288700, 0.04838624, 1.30439695, 34.39644051, 14.72847983, 100.47390909,
				-0.00011607, -0.00013253, -0.00183714, 3034.74612775, 0.21252668, 0.20469106 } },
			{ "Saturn", new[] { 9.53667594, 0.05386179, 2.48599187, 49.95424423, 92.59887831, 113.66242448,
				-0.00125060, -0.00050991, 0.00193609, 1222.49362201, -0.41897216, -0.28867794 } },
			{ "Uranus", new[] { 19.18916464, 0.04725744, 0.77263783, 313.23810451, 170.95427630, 74.01692503,
				-0.00196176, -0.00004397, -0.00242939, 428.48202785, 0.40805281, 0.04240589 } },
			{ "Neptune", new[] { 30.06992276, 0.00859048, 1.77004347, -55.12002969, 44.96476227, 131.78422574,
				0.00026291, 0.00005105, 0.00035372, 218.45945325, -0.32241464, -0.00508664 } },
			{ "Pluto", new[] { 39.48211675, 0.24882730, 17.14001206, 238.92903833, 224.06891629, 110.30393684,
				-0.00031596, 0.00005170, 0.00004818, 145.20780515, -0.04062942, -0.01183482 } },
		};

		// The dates the table is fitted to: 1800 January 1 to 2050 December 31.
		const double MinDate = 2378496.5;
		const double MaxDate = 2470171.5;

		readonly double[] el;

		/// <summary>
		/// Whether the table holds the planet of that name.
		/// </summary>
		public static bool Has(string name)
		{
			return name != null && elements.ContainsKey(name);
		}

		public PlanetMath(string name) : base(name)
		{
			el = elements[name];
		}

		public Vector3D GetPosition(double jd)
		{
			const double d2r = Math.PI / 180;
			double t = Astronomia.Julian.J2000Century(jd);
			double a = el[0] + el[6] * t;
			double e = el[1] + el[7] * t;
			double i = (el[2] + el[8] * t) * d2r;
			double l = el[3] + el[9] * t;
			double peri = el[4] + el[10] * t;
			double node = el[5] + el[11] * t;
			double[] p = Astronomia.Kepler.Position(a, e, i, node * d2r, (peri - node) * d2r, (l - peri) * d2r);
			return AstroConstants.EclipticToWorld(p[0], p[1], p[2]) * Utils.AUInKM;
		}

		public double GetOrbitPeriod()
		{
			// Days per revolution from the rate of the mean longitude (degrees per century).
			return 36525.0 * 360.0 / el[9];
		}

		public double GetOrbitSize()
		{
			return el[0] * Utils.AUInKM;
		}

		public bool Validate(double jd)
		{
			return jd >= MinDate && jd <= MaxDate;
		}

		public double GetMaxValidDate()
		{
			return MaxDate;
		}

		public double GetMinValidDate()
		{
			return MinDate;
		}
	}
}
