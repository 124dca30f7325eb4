/*
 * Variant of the line builder that reads n points from pos as a ring buffer starting at from. It
 * replaces the last point with the current position and keeps the mesh origin at current. The
 * shader range is set to span the whole dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Lib;

public class PlainLineMesh : LineMesh {

    /// <summary>
    /// Keys 0 to n−1 must exist. Unlike the inherited overload, this does not call
    /// RefreshParameters, so basePos and roundingCompensation keep their old values for Update.
    /// </summary>
    public void GenerateMesh(SortedDictionary<int, Vector3D> pos, int from, int n, Vector3D current) {
		if(pos.Count == 0) return;
		
        Vector3 p0 = current;
		transform.position = p0;
		if(vertices == null || 4 * n > vertices.Length) {
			vertices = new Vector3[4 * n];
			normals = new Vector3[4 * n];
			tangents = new Vector4[4 * n];
		}
		for(int i = 0; i < n; ++i) {
			// With n 5 and from 3 the keys read are 3, 4, 0 and 1, and the fifth vertex is current
			// itself, giving an offset of zero.
			Vector3 p = i == n - 1 ? (Vector3)(current - p0) : (Vector3)(pos[(i + from) % n] - p0);
			vertices[i * 4 + Back.LeftDown] = p;
			vertices[i * 4 + Back.LeftUp] = p;
			vertices[i * 4 + Back.RightDown] = p;
			vertices[i * 4 + Back.RightUp] = p;
		}
		if(n > 1) {
			for(int i = 0; i < n; ++i) {
				var prev = i > 0 ? vertices[i * 4 + Back.LeftDown - 4] : 2 * vertices[i * 4 + Back.LeftDown] - vertices[i * 4 + Back.LeftDown + 4];
				normals[i * 4 + Back.LeftDown] = prev;
				normals[i * 4 + Back.LeftUp] = prev;
				normals[i * 4 + Back.RightDown] = prev;
				normals[i * 4 + Back.RightUp] = prev;
				var next = (Vector4)(i < (n - 1) ? vertices[i * 4 + Back.LeftDown + 4] : 2 * vertices[i * 4 + Back.LeftDown] - vertices[i * 4 + Back.LeftDown - 4]);
				// w holds the position along the line, not the dictionary key.
				next.w = i;
				tangents[i * 4 + Back.LeftDown] = next;
                tangents[i * 4 + Back.LeftUp] = next;
                tangents[i * 4 + Back.RightDown] = next;
                tangents[i * 4 + Back.RightUp] = next;
			}
		}
        meshFilter.mesh.vertices = vertices;
        meshFilter.mesh.normals = normals;
        meshFilter.mesh.tangents = tangents;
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
		
		// _From and _LastVisible use pos.Count, which can differ from n.
		renderer.material.SetInt("_From", pos.Count - 1);
		renderer.material.SetInt("_FirstVisible", 0);
		renderer.material.SetInt("_LastVisible", pos.Count - 1);
	}
}
