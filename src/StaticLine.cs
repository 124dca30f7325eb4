/*
 * Base for fixed lines whose Vector3 points are known up front. GenerateMesh turns them into one
 * quad per point that carries the neighbouring points and a corner code for the shader, with
 * per-point colours from lineColors. Awake attaches a renderer on the shared material and a new
 * mesh, which OnDestroy frees. The subclasses here read infoFade, when it is set, in place of the
 * global info fade.
 */
using UnityEngine;
using Evrerel.Lib;

public class StaticLine : MonoBehaviour {
	public Material material;
	
	public float? infoFade;

	protected MeshFilter meshFilter;
	protected Vector3[] vertices;
    protected Vector3[] normals;
    protected Vector4[] tangents;
	protected Vector2[] uv;
	protected Color[] colors;
	protected int[] indices;
	
	public float lineWidth = 10;
	public Color[] lineColors = new Color[]{Color.white, Color.red};
	public bool cyclic = true;
	
	protected virtual void GenerateMesh(Vector3[] pos) {
		if(pos == null || pos.Length == 0) return;
		var n = pos.Length;
		if(vertices == null || 4 * n > vertices.Length) {
			vertices = new Vector3[4 * n];
			normals = new Vector3[4 * n];
			tangents = new Vector4[4 * n];
		}
		for(int i = 0; i != n; ++i) {
			var p = pos[i];
			vertices[i * 4 + Back.LeftDown] = p;
			vertices[i * 4 + Back.LeftUp] = p;
			vertices[i * 4 + Back.RightDown] = p;
			vertices[i * 4 + Back.RightUp] = p;
		}
		if(n > 1) {
			// Cyclic lines wrap: point 0's predecessor is the last point, and the last point's
			// successor is point 0. Open lines mirror the ends instead.
			var first = cyclic ? vertices[4 * (n - 1)] : 2 * vertices[0] - vertices[4];
			var next = cyclic ? vertices[0] : 2 * vertices[4 * (n - 1)] - vertices[4 * (n - 2)];
			for(int i = 0; i != n; ++i) {
				var prev = i > 0 ? vertices[i * 4 + Back.LeftDown - 4] : first;
				normals[i * 4 + Back.LeftDown] = prev;
				normals[i * 4 + Back.LeftUp] = prev;
				normals[i * 4 + Back.RightDown] = prev;
				normals[i * 4 + Back.RightUp] = prev;
				var tn = (Vector4)(i < (n - 1) ? vertices[i * 4 + Back.LeftDown + 4] : next);
				// For an open line of three points w is 1, 0, −1, flagging the first and last
				// point; cyclic lines use 0 throughout.
				tn.w = cyclic || (i > 0 && i < n - 1) ? 0 : i == 0 ? 1 : -1;
				tangents[i * 4 + Back.LeftDown] = tn;
                tangents[i * 4 + Back.LeftUp] = tn;
                tangents[i * 4 + Back.RightDown] = tn;
                tangents[i * 4 + Back.RightUp] = tn;
			}
		}
        meshFilter.mesh.vertices = vertices;
        meshFilter.mesh.normals = normals;
        meshFilter.mesh.tangents = tangents;
		// Colours are rebuilt only when colors.Length differs from 4n, so editing lineColors alone
		// does not reach the mesh.
		if(colors == null || 4 * n != colors.Length) {
			if(colors == null || 4 * n > colors.Length) {
				colors = new Color[4 * n];
			}
			for(int i = 0; i != n; ++i) {
				// The lineColors entry is picked by MathEx.Remainder of the point index and the
				// array length.
				Color c = lineColors[MathEx.Remainder(i, lineColors.Length)];
				colors[i * 4 + Back.LeftDown] = c;
				colors[i * 4 + Back.LeftUp] = c;
				colors[i * 4 + Back.RightDown] = c;
				colors[i * 4 + Back.RightUp] = c;
			}
			meshFilter.mesh.colors = colors;
		}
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
        // Assigning triangles makes Unity recompute bounds, so the explicit call is needed only
        // when indices are reused.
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
		} else {
			meshFilter.mesh.RecalculateBounds();
		}
	}
	
	protected virtual void Awake() {
		var meshRenderer = gameObject.GetComponent<MeshRenderer>();
		if(meshRenderer == null) {
			meshRenderer = gameObject.AddComponent<MeshRenderer>();
		}
		// This uses sharedMaterial, so every line on this material shares its parameters until a
		// subclass accesses renderer.material, which makes an instance.
		meshRenderer.sharedMaterial = material;
		meshFilter = gameObject.GetComponent<MeshFilter>();
		if(meshFilter == null) {
			meshFilter = gameObject.AddComponent<MeshFilter>();
		}
		meshFilter.mesh = new Mesh();
	}
	
	void OnDestroy() {
		// The mesh made in Awake goes with the line.
		Destroy(meshFilter.mesh);
	}
}
