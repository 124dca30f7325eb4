// The turn of a body about its axis from the IAU rotation elements (WGCCRE report 2009): the right ascension alpha0 and
// declination delta0 of its north pole in the J2000 equator frame, and the angle W of its prime meridian from the
// ascending node of its equator on the J2000 equator; the base of the bodies' maths that have them.
using System;
using System.Collections.Generic;
using Evrerel.Lib;

namespace Evrerel.Space
{
	public abstract class BodyRotation
	{
		// alpha0 and delta0 (degrees) and their rates a Julian century, W0 (degrees) and its rate a day, from J2000; then
		// the main periodic term: its argument N (degrees) and N's rate a day, and its amplitudes in alpha0 (sin N),
		// delta0 (cos N) and W (sin N).
		static readonly Dictionary<string, double[]> elements = new Dictionary<string, double[]>
		{
			{ "Sun", new[] { 286.13, 0, 63.87, 0, 84.176, 14.1844000, 0, 0, 0, 0, 0 } },
			{ "Mercury", new[] { 281.0097, -0.0328, 61.4143, -0.0049, 329.5469, 6.1385025, 0, 0, 0, 0, 0 } },
			{ "Venus", new[] { 272.76, 0, 67.16, 0, 160.20, -1.4813688, 0, 0, 0, 0, 0 } },
			{ "Earth", new[] { 0.00, -0.641, 90.00, -0.557, 190.147, 360.9856235, 0, 0, 0, 0, 0 } },
			{ "Moon", new[] { 269.9949, 0.0031, 66.5392, 0.0130, 38.3213, 13.17635815, 125.045, -0.0529921, -3.8787, 1.5419, 3.5610 } },
			{ "Mars", new[] { 317.68143, -0.1061, 52.88650, -0.0609, 176.630, 350.89198226, 0, 0, 0, 0, 0 } },
			{ "Jupiter", new[] { 268.056595, -0.006499, 64.495303, 0.002413, 284.95, 870.5360000, 0, 0, 0, 0, 0 } },
			{ "Saturn", new[] { 40.589, -0.036, 83.537, -0.004, 38.90, 810.7939024, 0, 0, 0, 0, 0 } },
			{ "Uranus", new[] { 257.311, 0, -15.175, 0, 203.81, -501.1600928, 0, 0, 0, 0, 0 } },
			{ "Neptune", new[] { 299.36, 0, 43.46, 0, 249.978, 541.1397757, 357.85, 52.316 / 36525, 0.70, -0.51, -0.48 } },
			{ "Pluto", new[] { 132.993, 0, -6.163, 0, 302.695, 56.3625225, 0, 0, 0, 0, 0 } },
		};

		readonly double[] el;

		protected BodyRotation(string name)
		{
			if (name != null)
				elements.TryGetValue(name, out el);
		}

		public bool HasRotation()
		{
			return el != null;
		}

		/// <summary>
		/// The body's equator in the scene: y toward its north pole, x toward the equator's ascending node on the J2000
		/// equator, where W is counted from.
		/// </summary>
		public QuaternionD GetEquatorOrientation(double jd)
		{
			double t = Astronomia.Julian.J2000Century(jd), n = PeriodicArgument(jd);
			double a = (el[0] + el[1] * t + el[8] * Math.Sin(n)) * MathEx.degToRad;
			double d = (el[2] + el[3] * t + el[9] * Math.Cos(n)) * MathEx.degToRad;
			Vector3D pole = AstroConstants.EquatorialToWorld(Math.Cos(d) * Math.Cos(a), Math.Cos(d) * Math.Sin(a), Math.Sin(d));
			Vector3D node = AstroConstants.EquatorialToWorld(-Math.Sin(a), Math.Cos(a), 0);
			return QuaternionD.LookRotation(Vector3D.Cross(node, pole), pole);
		}

		/// <summary>
		/// The turn about the pole (y) by W, which takes the body's longitude 0 (x) from the node eastward, toward its
		/// longitude 90 (z).
		/// </summary>
		public QuaternionD GetSpin(double jd)
		{
			double w = el[4] + el[5] * (jd - AstroConstants.J2000) + el[10] * Math.Sin(PeriodicArgument(jd));
			return QuaternionD.AngleAxis(-MathEx.Remainder(w, 360) * MathEx.degToRad, Vector3D.up);
		}

		/// <summary>
		/// The main periodic term's argument N, radians.
		/// </summary>
		double PeriodicArgument(double jd)
		{
			return (el[6] + el[7] * (jd - AstroConstants.J2000)) * MathEx.degToRad;
		}

		/// <summary>
		/// Days of one turn about the axis (0 for a body without rotation elements).
		/// </summary>
		public double GetRotationPeriod()
		{
			return el == null ? 0 : 360 / Math.Abs(el[5]);
		}
	}
}
