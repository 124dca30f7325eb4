/*
 * Loads a globular cluster mesh from the asset bundle, picked by the cluster's concentration
 * index, and hands it to the mesh filter. Otherwise it renders exactly as the model base class
 * does.
 */
using System.IO;
using UnityEngine;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
	public class GlobularGameObject : DeepSpaceModelGameObject
	{
		protected override void LoadResources()
		{
			// The record is read at load time; e.g. index 3 loads DSO/Mesh/Globular_3.
			var info = ObjectsDB.GetDSOGlobularInfo(dso.id);
			
			var isEditorMode = Application.platform == RuntimePlatform.OSXEditor;
			var assetPath = isEditorMode ? Utils.StreamingAssetBundlePath : Path.Combine(StoreEntry.StorageDir(), "SWStore.DSO");
			var meshPath = Path.Combine(assetPath, Path.Combine("DSO/Mesh", "Globular_" + info.concentrationIndex));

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
