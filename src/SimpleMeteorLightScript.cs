/*
 * Each frame, places an object at the midpoint between a meteor light's tail and head, turns and
 * stretches it along that segment, and tints it with the light's alpha. Fully opaque lights share
 * one static material, and its colour is written only when it changes; a fading light uses its own
 * material, which is destroyed once alpha is back to exactly 1.
 */
using UnityEngine;
using Evrerel.StarWalk;

public class SimpleMeteorLightScript : BaseMeteorLightScript
{
	static Material sharedMaterial;
	static Color lastSharedColor = Color.black;

	private bool hasOwnMaterial;
	
	void Awake()
	{
		if(sharedMaterial == null)
		{
			sharedMaterial = Resources.Load("Materials/SimpleMeteorLight") as Material;
		}
	}
	
	void Update()
	{
		if(Light == null)
		{
			return;
		}
		
		var light = Light;

		var go = gameObject;
		var pos1 = light.tailPosition;
		var pos2 = light.headPosition;
		var pos  = (pos1 + pos2) * 0.5f;
		go.transform.position = pos;
		
		float width = LineWidth;
		// Width follows field of view and pixel scale, so the line thickness changes with zoom.
		var fov = SkyCore.skyViewer.FieldOfView * 0.02f * Utils.PixelScale();
		width *= fov;
		
		var dir = pos2 - pos1;
		// Forward points from the origin to the midpoint, and up runs along the trail.
		var rot = Quaternion.LookRotation(pos, dir);
		go.transform.rotation = rot;
		go.transform.localScale = new Vector3(width, dir.magnitude, width);
		
		float alpha = light.alpha;
		var r = go.renderer;
		var color = GetColor(alpha);
		if(alpha == 1f)
		{
			if(hasOwnMaterial)
			{
				hasOwnMaterial = false;
				Destroy(r.material);
				r.material = null;
				r.sharedMaterial = sharedMaterial;
			}
			
			// The shared material and lastSharedColor are static, so every instance skips the
			// write when the colour is already set.
			if(lastSharedColor != color)
			{
				lastSharedColor = color;
				sharedMaterial.color = color;
			}
		}
		else
		{
			r.material.color = color;
			hasOwnMaterial = true;
		}
	}

	Color GetColor(float alpha)
	{
		// no instances, use color from parent
		var col = Color;
		col.a *= alpha;
		return col;
	}
}
