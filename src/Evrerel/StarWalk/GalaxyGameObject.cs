/*
 * Galaxy mesh renderer. It reads the galaxy record by id before base start logic runs and halves
 * the scale that base start doubled. Each frame it sets the brightness multiplier from the galaxy
 * type and viewing angle before base Update applies it. The mesh is picked by the galaxy type
 * string.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Evrerel.Lib;
using UObject = UnityEngine.Object;

namespace Evrerel.StarWalk
{
	public class GalaxyGameObject : DeepSpaceModelGameObject
	{
		DSOGalaxyInfo info;
		
		protected override void Start()
		{
			info = ObjectsDB.GetDSOGalaxyInfo(dso.id);
			base.Start();
			transform.localScale /= 2.0f;
		}

		protected override void Update()
		{
			// Relies on enum order. Types outside E0–E3 dim toward edge-on, with floor 0.2; types
			// above E3 also scale by the right-axis dot, with floor 0.45.
			float c1 = 1.0f;

			if (info.Type < DSOGalaxyInfo.GalaxyType.E0 || info.Type > DSOGalaxyInfo.GalaxyType.E3)
			{
				float dot1 = Vector3.Dot((Vector3)dso.position.normalized, transform.localRotation * Vector3.up);
				c1 = Mathf.Max(Mathf.Abs(dot1), 0.2f);
			}

			if (info.Type > DSOGalaxyInfo.GalaxyType.E3)
			{
				float dot2 = Vector3.Dot((Vector3)dso.position.normalized, transform.localRotation * Vector3.right);
				c1 = Mathf.Max(c1 * Mathf.Abs(dot2), 0.45f);
			}

			// E.g. Sb with up-dot 0.6 gives 0.6 × 5 × 0.1 = 0.3; E5 with dots 0.5 and 0.4 gives
			// max(0.2, 0.45) = 0.45, times 2.5 × 0.1 = 0.1125.
			float c2 = info.Type > DSOGalaxyInfo.GalaxyType.SBc && info.Type < DSOGalaxyInfo.GalaxyType.Irr ? 2.5f : 5.0f;
			brightnessCorrection = c1 * c2 * 0.1f;

			base.Update();
		}

		protected override void LoadResources()
		{
			var isEditorMode = Application.platform == RuntimePlatform.OSXEditor;
			var assetPath = isEditorMode ? Utils.StreamingAssetBundlePath : Path.Combine(StoreEntry.StorageDir(), "SWStore.DSO");
			// E.g. type "Sb" loads the bundle at DSO/Mesh/Galaxy_Sb.
			var meshPath = Path.Combine(assetPath, Path.Combine("DSO/Mesh", "Galaxy_" + info.type));

			var type = LODResourceSourceTypes.LocalAssetBundle;
			var paramsMesh = new LODResourceLoadParams();
			paramsMesh.LocalAssetBundlePath = meshPath;
			LODResourceLoader.MainLoader.EnqueueLoadMeshAsyncWithParams(type, paramsMesh, (mesh) =>
			{
				// ResourcesLoaded is signalled only when both the mesh and the mesh filter exist.
				if (mesh != null)
				{
					if (meshFilter != null)
					{
						lodMesh = mesh;
						meshFilter.mesh = lodMesh.Asset;
						ResourcesLoaded();
					}
				}
			});
		}
	}
}
