/*
 * Draws white fixed-width lines, either a polyline or one segment, through the inherited mesh
 * builder; the colour and width go on the shared material.
 */
using UnityEngine;

public class InteriorLine : StaticLine {

	protected override void Awake () {
		base.Awake();
		renderer.sharedMaterial.color = Color.white;
		renderer.sharedMaterial.SetFloat("_LineWidth", lineWidth);
	}
	
	public void DrawLine(Vector3[] line) {
		GenerateMesh(line);
	}
	
	public void DrawLine(Vector3 a, Vector3 b) {
		var line = new []{a,b};
		GenerateMesh(line);
	}
}
