/*
 * Builds and draws a screen-space line through positions held in double precision. GenerateMesh
 * stores each point four times as one quad for the material's shader: the previous point goes in
 * the normal, the next point in the tangent and a ±1 corner code in the uv. Positions are kept
 * relative to a base position to limit float error. RefreshParameters moves the mesh and sets the
 * visible range, and Update sets widths, colours and a projection matrix whose near and far planes
 * fit the distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evrerel.Lib;
using Evrerel.StarWalk;

public class LineMesh : MonoBehaviour {
	
	public bool visibleInInfo;
	public Material material;
	public SkyObject skyObject;
	
	protected MeshFilter meshFilter;
	protected Vector3[] vertices;
    protected Vector3[] normals;
    protected Vector4[] tangents;
	protected Vector2[] uv;
	protected int[] indices;
	
	public float lineWidth = 10;
	public float dotWidth = 10;
	public Color lineColor = Color.white;
	public Color dotColor = Color.white;
	public float alpha = 1f;
	
	protected Vector3 basePos = Vector3.zero;
	protected Vector3D roundingCompensation = Vector3D.zero;
	
	protected Matrix4x4 mvp1 = Matrix4x4.identity;
	
	protected void Awake() {
		var meshRenderer = gameObject.GetComponent<MeshRenderer>();
		if(meshRenderer == null) {
			meshRenderer = gameObject.AddComponent<MeshRenderer>();
		}
		meshRenderer.material = material;
		meshFilter = gameObject.GetComponent<MeshFilter>();
		if(meshFilter == null) {
			meshFilter = gameObject.AddComponent<MeshFilter>();
		}
		meshFilter.mesh = new Mesh();
	}
	
	/// <summary>
	/// Keys of pos must run consecutively from the smallest key, since points are read as pos[first
	/// + i]; an empty dictionary leaves the mesh unchanged.
	/// </summary>
	public virtual void GenerateMesh(SortedDictionary<int, Vector3D> pos, int from, int firstVisible, int lastVisible, Vector3D current) {
		if(pos.Count == 0) return;
		basePos = current;
		transform.position = basePos;
		var first = pos.Keys.First();
		var n = pos.Count;
		// Buffers grow only when they are too small and are otherwise reused.
		if(vertices == null || 4 * n > vertices.Length) {
			vertices = new Vector3[4 * n];
			normals = new Vector3[4 * n];
			tangents = new Vector4[4 * n];
		}
		for(int i = 0; i != n; ++i) {
			var p = (Vector3)(pos[i + first] - basePos);
			vertices[i * 4 + Back.LeftDown] = p;
			vertices[i * 4 + Back.LeftUp] = p;
			vertices[i * 4 + Back.RightDown] = p;
			vertices[i * 4 + Back.RightUp] = p;
		}
		if(n > 1) {
			for(int i = 0; i != n; ++i) {
				// The first point has no predecessor, so one is mirrored from the next point: p0
				// (0,0,0) and p1 (1,0,0) give (−1,0,0). The last point's successor is mirrored the
				// same way. With a single point neither is written.
				var prev = i > 0 ? vertices[i * 4 + Back.LeftDown - 4] : 2 * vertices[i * 4 + Back.LeftDown] - vertices[i * 4 + Back.LeftDown + 4] ;
				normals[i * 4 + Back.LeftDown] = prev;
				normals[i * 4 + Back.LeftUp] = prev;
				normals[i * 4 + Back.RightDown] = prev;
				normals[i * 4 + Back.RightUp] = prev;
				var next = (Vector4)(i < (n - 1) ? vertices[i * 4 + Back.LeftDown + 4] : 2 * vertices[i * 4 + Back.LeftDown] - vertices[i * 4 + Back.LeftDown - 4]);
				next.w = i + first; // номер точки
				tangents[i * 4 + Back.LeftDown] = next;
                tangents[i * 4 + Back.LeftUp] = next;
                tangents[i * 4 + Back.RightDown] = next;
                tangents[i * 4 + Back.RightUp] = next;
			}
		}
        meshFilter.mesh.vertices = vertices;
        meshFilter.mesh.normals = normals;
        meshFilter.mesh.tangents = tangents;
		// The corner pattern never changes, so uv is written only when the buffer is reallocated.
		if(uv == null || 4 * n > uv.Length) {
			uv = new Vector2[4 * n];
			for(int i = 0; i < n; ++i) {
				uv[i * 4 + Back.LeftDown] = new Vector2(-1, -1);
				uv[i * 4 + Back.LeftUp] = new Vector2(-1, 1);
				uv[i * 4 + Back.RightDown] = new Vector2(1, -1);
				uv[i * 4 + Back.RightUp] = new Vector2(1, 1);
			}
			meshFilter.mesh.uv = uv;
		}
        // Each quad is two triangles that share the LeftUp–RightDown edge.
        if(indices == null || 6 * n != indices.Length) {
            indices = new int[6 * n];
            for(int i = 0; i != n; ++i) {
                indices[6 * i] = 4 * i;
                indices[6 * i + 1] = 4 * i + Back.LeftUp;
                indices[6 * i + 2] = 4 * i + Back.RightDown;
                indices[6 * i + 3] = 4 * i + Back.RightDown;
                indices[6 * i + 4] = 4 * i + Back.LeftUp;
                indices[6 * i + 5] = 4 * i + Back.RightUp;
            }
			meshFilter.mesh.triangles = indices;
		}
		meshFilter.mesh.RecalculateBounds();
		RefreshParameters(from, firstVisible, lastVisible, current, Vector3D.zero);
	}
	
	public void RefreshParameters(int from, int firstVisible, int lastVisible, Vector3D current, Vector3D shift) {
		var newPosition = basePos + shift;
		transform.position = newPosition;
		// transform.position is float, so the part of the double position it loses is kept here:
		// 100000.123456789 is stored as 100000.125, leaving about −0.0015.
		roundingCompensation = newPosition - (Vector3D)transform.position;
		renderer.material.SetInt("_From", from);
		renderer.material.SetInt("_FirstVisible", firstVisible);
		renderer.material.SetInt("_LastVisible", lastVisible);
		renderer.material.SetVector("_FromPoint", (Vector3)(current - newPosition));
	}
	public virtual void Update() {
		renderer.material.SetFloat("_DotWidth", dotWidth * Utils.PixelScale(1));
		renderer.material.SetFloat("_LineWidth", lineWidth * Utils.PixelScale(1));
		renderer.material.SetColor("_DotColor", dotColor * alpha);
		renderer.material.SetColor("_LineColor", lineColor * alpha);
        double near;
        double far;
		var solar = skyObject as SolarObject;
		// Solar objects supply their own planes while info fade is under 0.5, and always for
		// missions and moons.
		if(solar != null && (States.infoFade < 0.5 || solar.type == SkyObjectType.Mission || solar.IsMoon || solar.tag == "Moon")) {
			solar.GetLocalNearFar(out near, out far, true);
		} else {
            // Otherwise near and far bracket the distance: at 100 units and ratio 10 they are 10
            // and 1000. Near never drops below 0.03 and far never exceeds 4194304.
            double levelRatio = solar != null && solar.type == SkyObjectType.Planet ? 2 : 10;
			var l = Vector3D.Distance(transform.position, SkyCore.skyViewer.ObserverCameraPosition);
			near = Math.Max(0.03, l / levelRatio);
			far = Math.Min(4194304.0, l * levelRatio);   
		}
        // Subtracting the compensation from the camera position restores the precision that the
        // float transform dropped.
        SkyCore.UpdateMatrix(ref mvp1, SkyCore.skyViewer.ObserverCameraPosition - roundingCompensation, transform.localToWorldMatrix, near, far);
		renderer.material.SetMatrix("mvp1", mvp1);
	}
}
