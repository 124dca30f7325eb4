/*
 * Keeps a mesh and material on a renderer at the level of detail that NeededLOD asks for, or LOD 0
 * when NeededLOD is unset. When isAutoLoad is set, LoadResources runs every frame. If the target
 * LOD changed and no load is pending, it queues one combined mesh-and-material request on the main
 * loader. UnloadResources resets the target to -1 so that the next call reloads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Evrerel {
	public sealed class LodResourceLoaderObject : MonoBehaviour {
		public MeshFilter meshFilter;
		public MeshRenderer meshRenderer;
		public string[] shaders;
		
		public string meshPath;
		public LODResourceSourceTypes meshType;
		
		public string texturesPath;
		public LODResourceSourceTypes texturesType;
		
		public bool isAutoLoad;

		public Func<int> NeededLOD;
		public Action<int> MeshLoaded;
		public Action<int> MaterialLoaded;
		public Action<int> LoadingComplete;
		public Func<int, Dictionary<string, LODMaterialTextureLoadParams>> materialTextureNameParams;
		
		private LODMesh lodMesh;
		private LODMaterial lodMaterial;
		private int targetLOD = -1;
		
		public bool IsLoading { get; private set; }
		

		void Start() {
			IsLoading = false;
		}
		
		void Update() {
			if(isAutoLoad)
				LoadResources();
		}
		
		public void LoadResources() {
			int lod = 0;
			if(NeededLOD != null)
				lod = NeededLOD();

			// IsLoading allows only one request at a time; a LOD change during a load is picked up
			// by a later call once the callback clears it.
			if(lod != targetLOD && !IsLoading) {
				IsLoading = true;
				targetLOD = lod;
				LODResourceLoader.MainLoader.EnqueueLoadMeshAndMaterialAsync(ShaderByLOD(targetLOD), texturesPath, meshPath, Lod, (LODMesh meshRes, LODMaterial matRes) => {
					if(matRes != null && meshRes != null) {
						if(matRes.LOD == Lod) {
							lodMaterial = matRes;
							meshRenderer.material = lodMaterial.Asset;
							if(MaterialLoaded != null)
								MaterialLoaded(targetLOD);
						}
						// The mesh is assigned only after some material has been set, so a stale
						// material result also blocks the first mesh.
						if(lodMaterial != null) {
							lodMesh = meshRes;
							meshFilter.mesh = lodMesh.Asset;
							if(MeshLoaded != null)
								MeshLoaded(targetLOD);
						}
						if(LoadingComplete != null)
							LoadingComplete(targetLOD);
					}
					IsLoading = false;
				}, meshType, texturesType, null, null, materialTextureNameParams == null ? null : materialTextureNameParams(targetLOD));
			}
		}
		
		int? Lod {
			get {
				if(NeededLOD == null)
					return null;
				return targetLOD;
			}
		}
		
		public void UnloadResources() {
			meshRenderer.material = null;
			lodMaterial = null;
			meshFilter.mesh = null;
			lodMesh = null;
			
			targetLOD = -1;
		}
		
		string ShaderByLOD(int lod)
		{
			// Clamps into the array, then walks down to the nearest non-empty entry; for example,
			// lod 5 with three shaders starts the search at index 2.
			lod = Mathf.Clamp(lod, 0, shaders.Length - 1);
			
			for(; lod >= 0; lod--) {
				if(shaders[lod] != null && shaders[lod] != string.Empty) {
					return shaders[lod];
				}
			}
			
			return shaders[0];
		}

		public bool IsReady {
			get {
				return lodMesh != null && lodMaterial != null;
			}
		}
	}
}
