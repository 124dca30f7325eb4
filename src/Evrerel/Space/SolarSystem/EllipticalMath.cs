// Heliocentric motion of a small body (dwarf planet, asteroid, comet) on the ellipse of its osculating elements.
using System;
using Evrerel.Lib;
using Evrerel.StarWalk;

namespace Evrerel.Space.SolarSystem
{
	public class EllipticalMath : BodyRotation, IBodyMath
	{
		// Gauss's constant in degrees per day: the mean motion of a body at 1 AU.
		const double GaussDegreesPerDay = 0.9856076686;

		readonly double a, e, i, node, peri, perihelionJD, meanMotion;

		public EllipticalMath(EllipticalObject elements) : base(elements.name)
		{
			const double d2r = Math.PI / 180;
			e = elements.e;
			a = elements.q / (1 - e);
			i = elements.i * d2r;
			node = elements.node * d2r;
			peri = elements.peri * d2r;
			perihelionJD = elements.perihelionJD;
			meanMotion = GaussDegreesPerDay / Math.Pow(a, 1.5) * d2r;
		}

		public Vector3D GetPosition(double jd)
		{
			double[] p = Astronomia.Kepler.Position(a, e, i, node, peri, meanMotion * (jd - perihelionJD));
			return AstroConstants.EclipticToWorld(p[0], p[1], p[2]) * Utils.AUInKM;
		}

		public double GetOrbitPeriod()
		{
			return 2 * Math.PI / meanMotion;
		}

		public double GetOrbitSize()
		{
			return a * Utils.AUInKM;
		}

		public bool Validate(double jd)
		{
			return true;
		}

		public double GetMaxValidDate()
		{
			return double.MaxValue;
		}

		public double GetMinValidDate()
		{
			return double.MinValue;
		}
	}

	/// <summary>
	/// The Sun: the centre of the heliocentric frame, with no orbit.
	/// </summary>
	public class SunMath : BodyRotation, IBodyMath
	{
		public SunMath() : base("Sun")
		{
		}

		public Vector3D GetPosition(double jd)
		{
			return Vector3D.zero;
		}

		public double GetOrbitPeriod()
		{
			return 0;
		}

		public double GetOrbitSize()
		{
			return 0;
		}

		public bool Validate(double jd)
		{
			return true;
		}

		public double GetMaxValidDate()
		{
			return double.MaxValue;
		}

		public double GetMinValidDate()
		{
			return double.MinValue;
		}
	}
}
