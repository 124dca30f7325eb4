/*
 * Each frame sets the point shader's scale from PixelSize relative to screen height, and sets its
 * color on request.
 */
using UnityEngine;

public class MeteorLightPointObject : MonoBehaviour
{
	void Update ()
	{
        renderer.material.SetFloat("_Scale", PixelSize * Utils.PixelScale(1) / Screen.height);
	}

	public float PixelSize { get; set; }

	public void UpdateColor (Color color)
	{
		renderer.material.SetColor ("_Color", color);
	}
}
