// The Moon's geocentric motion from the short lunar theory (Astronomia.MoonPosition), in the J2000 ecliptic frame.
using System;
using Evrerel.Lib;

namespace Evrerel.Space.Planets
{
	public class MoonMath : BodyRotation, IBodyMath
	{
		const double SiderealMonth = 27.321661;
		const double MeanDistanceKM = 384400;

		public MoonMath() : base("Moon")
		{
		}

		public Vector3D GetPosition(double jd)
		{
			double lambda, beta, distance;
			Astronomia.MoonPosition.Position(jd, out lambda, out beta, out distance);
			// The theory gives the equinox of the date; precession in longitude takes it back to J2000.
			double l = (lambda - Astronomia.Precession.Longitude(jd)) * Math.PI / 180;
			double b = beta * Math.PI / 180;
			double r = distance * AstroConstants.UnitsInKM;
			return AstroConstants.EclipticToWorld(r * Math.Cos(b) * Math.Cos(l), r * Math.Cos(b) * Math.Sin(l), r * Math.Sin(b));
		}

		public double GetOrbitPeriod()
		{
			return SiderealMonth;
		}

		public double GetOrbitSize()
		{
			return MeanDistanceKM * AstroConstants.UnitsInKM;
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
