/*
 * Builds a line of eclipticPoints points on a sphere of radius 1024 and fades it by zoom scale
 * each frame. Awake turns each sampled longitude into a right ascension in hours and a declination
 * in degrees through CalcCoords, converts both to radians and hands the positions to the inherited
 * mesh builder. Update then sets the width and colour.
 */
using UnityEngine;
using System;
using Evrerel.StarWalk;
using Evrerel.Lib;

public class EclipticLine : StaticLine {
	public int eclipticPoints = 0;
	
	protected override void Awake () {
		base.Awake();
		
        int R = 1024;
		Vector2D v = CalcCoords(0,0,0);
		Vector3[] pos = new Vector3[eclipticPoints];
		// With the default of zero points the array is empty and GenerateMesh returns without
		// building anything.
		for (int i=0; i != eclipticPoints; i++) {
			v = CalcCoords(360d*i/(eclipticPoints+1),0,0);
			// 0.2617993877991494 is π/12, which turns hours into radians.
			var p = 0.2617993877991494*v.x;
			var q = MathEx.degToRad*v.y;
            pos[i] = (Vector3)SkyUtils.Polar(p, q) * R;
		}
		GenerateMesh(pos);
	}
	
	struct Vector2D {
		public double x;
		public double y;
	}
	
	Vector2D CalcCoords(double Lambda, double Beta, double Epsilon) {
		//This calculator determines Right Ascension and Declination pair when ecliptic coordinate are known.
		Lambda *= System.Math.PI / 180;
		Beta *= System.Math.PI / 180;
		Epsilon *= System.Math.PI / 180;
		Vector2D a;
		a.x = RadiansToHours(System.Math.Atan2((System.Math.Sin(Lambda) * System.Math.Cos(Epsilon)) - (System.Math.Tan(Beta) * System.Math.Sin(Epsilon)), System.Math.Cos(Lambda)));
		// Atan2 returns −π..π, so a negative result is wrapped: Lambda 270 gives −6 h, stored as
		// 18 h.
		if (a.x < 0) {
			a.x += 24;
		}

		a.y = (180 / System.Math.PI) * (System.Math.Asin((System.Math.Sin(Beta) * System.Math.Cos(Epsilon)) + (System.Math.Cos(Beta) * System.Math.Sin(Epsilon) * System.Math.Sin(Lambda))));
		return a;
	}
	
	static double RadiansToHours(double Radians) {
		return Radians * 3.819718634205488;
	}
	
	float ScaleAlpha { get {
			// Scale 0.15 gives 0.75, which is 0.32 after the fourth power; above a Scale of about
			// 0.335 the value falls under 0.05 and is cut to zero.
			var x = Mathf.Clamp01((0.65f - SkyCore.skyViewer.Scale)*1.5f);
			x *= x;
			x *= x;
			return x < 0.05f ? 0 : x;
		} }
    // Update is called once per frame
    protected virtual void Update () {
		renderer.material.SetFloat("_LineWidth", lineWidth * Utils.PixelScale(1));
		Color color = (States.IsNightMode ? Color.red : Color.white) * (infoFade == null ? Mathf.Pow(States.infoFade, 2f) : (float)infoFade);
		color.a *= States.ShowEcliptic ? ScaleAlpha : 0;
		renderer.material.SetColor("_Color", color);
	}
}
