using System.IO;
using UnityEngine;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
	public class GlobularGameObject : DeepSpaceModelGameObject
	{
		protected override void LoadResources()
		{
			// Globulars share meshes by concentration index, not per object.
			var info = ObjectsDB.GetDSOGlobularInfo(dso.id);
			
			var isEditorMode = Application.platform == RuntimePlatform.OSXEditor;
			var assetPath = isEditorMode ? Utils.StreamingAssetBundlePath : Path.Combine(StoreEntry.StorageDir(), "SWStore.DSO");
			var meshPath = Path.Combine(assetPath, Path.Combine("DSO/Mesh", "Globular_" + info.concentrationIndex));

			var type = LODResourceSourceTypes.LocalAssetBundle;
			var paramsHip = new LODResourceLoadParams();
			paramsHip.LocalAssetBundlePath = meshPath;
			LODResourceLoader.MainLoader.EnqueueLoadMeshAsyncWithParams(type, paramsHip, (noteMesh) =>
			{
				if (noteMesh != null)
				{
					if (meshFilter != null)
					{
						lodMesh = noteMesh;
						meshFilter.mesh = lodMesh.Asset;
						ResourcesLoaded();
					}
				}
			});
		}
	}
}
