/*
 * Draws a ring of 100 points of radius 1024 in the local XZ plane that follows the navigator's
 * observer position and look rotation. It fades in or out over 0.3 seconds according to
 * NeedToDraw.
 */
using System;
using UnityEngine;
using Evrerel.StarWalk;

public class HorizonLine : StaticLine {
	private TOD_Sky _sky;
	public float alpha = 1;
	
	protected override void Awake () {
		base.Awake();
		
        int R = 1024;
		int n = 100;
		Vector3[] pos = new Vector3[n];
		for (int i=0; i != n; i++) {
			// Point 25 lies at angle π/2, which gives (0, 0, 1024).
			double alpha = i*2*System.Math.PI/n;
			pos[i].x = (float)(System.Math.Cos(alpha) * R);
			pos[i].z = (float)(System.Math.Sin(alpha) * R);
		}
		GenerateMesh(pos);
		// Requires an object named Sky Dome with a TOD_Sky component, because NeedToDraw reads it
		// every frame.
		_sky = GameObject.Find("Sky Dome").GetComponent<TOD_Sky>();
	}
	
	// Update is called once per frame
    void Update () {
		
		renderer.material.SetFloat("_LineWidth", lineWidth);
		
		// Speed is ±1/0.3, about 3.33 per second, so alpha goes fully between 0 and 1 in 0.3 s.
		alpha = Mathf.Clamp01(alpha + Time.deltaTime * Speed);
		var color = (States.IsNightMode ? Color.red : Color.white) * (infoFade == null ? Mathf.Pow(States.infoFade, 2f) : (float)infoFade);
		color.a *= alpha;
		renderer.material.SetColor("_Color", color);
		transform.rotation = (Quaternion)SkyCore.navigator.LookRotation();
		transform.position = (Vector3)SkyCore.navigator.GetObserverPosition();
	}
	
	float Speed { get { return (NeedToDraw ? 1f : -1f) / AnimationDuration; } }
	
	private float AnimationDuration { get { return 0.3f; } }
	
	private bool NeedToDraw { get { return ((!States.Atmosphere.IsOn && !States.Horizon.IsOn && !States.Water.IsOn ) || 
		(!SkyCore.infoCamera.IsAnimating && _sky.ZoomAlpha < 0.1f)); } }
}
