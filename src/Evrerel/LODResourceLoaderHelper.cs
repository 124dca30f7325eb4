using UnityEngine;
using System;
using System.IO;
using System.Resources;

namespace Evrerel
{
	/// <summary>
	/// Builds the names, paths and server URIs used to look up LOD meshes and textures. Every path
	/// helper first moves the file into a "Mesh" or "Prefab" subfolder when the type asks for it.
	/// </summary>
	public class LODResourceLoaderHelper {
		/// <summary>
		/// Construct with default settings.
		/// </summary>
		public LODResourceLoaderHelper() {
			// The order of entries is the lookup order, and the first source that yields the mesh
			// ends the search. Null is not supported; an empty array turns lookup off.
			MeshSourceTypePriorityList = new LODResourceSourceTypes[] { // default: preloaded > downloaded > local
				LODResourceSourceTypes.UnityResource,
				LODResourceSourceTypes.StreamingAssetsAssetBundle,
				LODResourceSourceTypes.LocalAssetBundle
			};
			
			// Textures also try plain files, both in StreamingAssets and in local storage. Meshes
			// only come from resources or bundles.
			TextureSourceTypePriorityList = new LODResourceSourceTypes[] { // default: preloaded > native > downloaded > local
				LODResourceSourceTypes.UnityResource,
				LODResourceSourceTypes.StreamingAssetsAssetBundle,
				LODResourceSourceTypes.StreamingAssetsFile,
				LODResourceSourceTypes.LocalAssetBundle,
				LODResourceSourceTypes.LocalFile
			};
			
			DefaultMeshSourceType = null;
			DefaultTextureSourceType = null;
			DefaultServerPrefix = "http://static.example";
			// Platforms not listed leave the default texture format empty. Callers there get no
			// per-platform extension unless they pass their own format.
			string format = string.Empty;
			switch(Application.platform) {
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					format = "dds";
					break;
				case RuntimePlatform.IPhonePlayer:
				case RuntimePlatform.Android:
					format = "pvr";
					break;
			}
			DefaultTextureFileFormat = format;
			ResourceLODLookupEnabled = true;
			// These are the fallback LODs 0 to 16, tried in ascending order.
			ResourceLookupSortedLODList = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
			MaterialTextureNames = new string[] { "Main", "Night", "Clouds", "Bump", "Gloss", "Detail", "DetailL", "DetailR", "Shadow" }; // most of these are standard names
			DefaultMaterialTextureOffset = null;
			DefaultMaterialTextureScale = null;
		}

		#region Config
		/// <summary>
		/// Default mesh source type to use if a required mesh is not found in any of the allowed sources or no allowed sources have been specified.
		/// If you set to a specific source type then you should be sure the required mesh can be found on that source type.
		/// Otherwise set to null to throw a warning in the editor or silently drop the mesh.
		/// </summary>
		public LODResourceSourceTypes? DefaultMeshSourceType { get; set; }
		/// <summary>
		/// Default texture source type to use if a required texture is not found in any of the allowed sources or no allowed sources have been specified.
		/// If you set to a specific source type then you should be sure the required texture can be found on that source type.
		/// Otherwise set to null to throw a warning in the editor or silently drop the texture.
		/// </summary>
		public LODResourceSourceTypes? DefaultTextureSourceType { get; set; }
		/// <summary>
		/// Default server prefix for resources that are located on websites.
		/// </summary>
		public string DefaultServerPrefix { get; set; }
		/// <summary>
		/// Default texture file format. For example png, jpg, etc.
		/// </summary>
		public string DefaultTextureFileFormat { get; set; }
		/// <summary>
		/// Whether to load the level of detail that is closest to and less than equal the needed level of detail. 
		/// False will mean the above will not be tried and instead only the LOD that matches the needed LOD will be loaded. 
		/// LODs that are not found will be searched/loaded according to the next property.
		/// </summary>
		public bool ResourceLODLookupEnabled { get; set; }
		/// <summary>
		/// Specifies the order of the other levels of detail that should be tried if the level of detail that is closest to and less than equal the needed
		/// level of detail is not found. If the array has a null value then all levels of detail will be tried in all sources in the order they exist
		/// in. Levels that do not exist will be ignored. Example: { 1, 3, 2, 0}. Note: The above is ignored if ResourceLookupEnabled is true.
		/// </summary>
		public int[] ResourceLookupSortedLODList { get; set; }
		public string[] MaterialTextureNames { get; set; }
		/// <summary>
		/// Default mesh source types to use for meshes if no sources are specified when a mesh is being requested.
		/// These are sources that can be used for lookup. Order is important as it specifies the order in which sources should be looked-up.
		/// If a mesh is loaded in the prefered source then it will not be looked-up in subsequent specified sources. Null is NOT supported. You can use an empty array to disable lookup.
		/// </summary>
		public LODResourceSourceTypes[] MeshSourceTypePriorityList { get; set; }
		/// <summary>
		/// Default texture source types to use for textures if no sources are specified when a texture is being requested.
		/// These are sources that can be used for lookup. Order is important as it specifies the order in which sources should be looked-up.
		/// If a texture is loaded in the perfered source then it will not be looked-up in subsequent specified sources. Null is NOT supported. You can use an empty array to disable lookup.
		/// </summary>
		public LODResourceSourceTypes[] TextureSourceTypePriorityList { get; set; }
		public Vector2? DefaultMaterialTextureOffset { get; set; }
		public Vector2? DefaultMaterialTextureScale { get; set; }
		#endregion

		#region LODResourceLoader Implementation

		/// <summary>
		/// Appends the LOD as at least two digits. "Earth" with LOD 3 gives "Earth03" and LOD 12
		/// gives "Earth12"; a null LOD leaves the name unchanged. t is not used.
		/// </summary>
		public string CombineNameWithLOD(string name, int? lod, Type t = null) {
			if(lod != null)
				name += ((int)lod).ToString("00");
			return name;
		}
		/// <summary>
		/// Always passes null as the type, so resource paths never get a Mesh or Prefab folder,
		/// whatever t is.
		/// </summary>
		public string GetUnityResourcePath(string name, Type t = null) {
			return InsertResourceTypeBeforeLastIfNeeded(name, null);
		}
		public string GetAssetBundleStreamingAssetsPath(string name, Type t = null) {
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);
			string path = Utils.GetAssetBundlesPath(name);
			return path;
		}
		public string GetFileStreamingAssetsPath(string name, string format, Type t = null) {
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);
			string path = null;
			// Mobile players resolve against streamingAssetsPath. Every other platform, the editor
			// included, resolves against the editor assets folder.
			switch(Application.platform) {
				case RuntimePlatform.Android:
				case RuntimePlatform.IPhonePlayer:
				case RuntimePlatform.WP8Player:
					path = Application.streamingAssetsPath;
					path = Path.Combine(path, name);
					break;
				default: // windows, mac os x
					string assetsPath = Utils.EditorAssetsPath();
					path = Path.Combine(assetsPath, name);
					break;
			}
			if(path != null)
				path = Utils.ChangeExtension(path, format ?? DefaultTextureFileFormat);
			return path;
		}
		/// <summary>
		/// Gives prefix/AssetBundles/name with no extension change. For example, "Planets/Earth" as
		/// a Mesh gives prefix/AssetBundles/Planets/Mesh/Earth.
		/// </summary>
		public string GetAssetBundleServerUri(string name, string serverPrefix = null, Type t = null) {
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);
			string path = Path.Combine(serverPrefix ?? DefaultServerPrefix, "AssetBundles");
			path = Path.Combine(path, name);
			return path;
		}
		/// <summary>
		/// Unlike the bundle URI, this has no "AssetBundles" segment, and the texture extension is
		/// applied.
		/// </summary>
		public string GetFileServerUri(string name, string format, string serverPrefix = null, Type t = null) {
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);
			string path = serverPrefix ?? DefaultServerPrefix;
			path = Path.Combine(path, name);
			path = Utils.ChangeExtension(path, format ?? DefaultTextureFileFormat);
			return path;
		}
		/// <summary>
		/// Bundles in persistent data always end in ".unity3d". The download and local paths both
		/// resolve here, so they name the same file.
		/// </summary>
		private string GetAssetBundleInPersistentDataPath(string name, Type t = null) {
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);
			string path = Path.Combine(Application.persistentDataPath, name);
			path = Utils.ChangeExtension(path, "unity3d");
			return path;
		}
		private string GetFileInPersistentDataPath(string name, string format, Type t = null) {
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);
			string path = Path.Combine(Application.persistentDataPath, name);
			path = Utils.ChangeExtension(path, format ?? DefaultTextureFileFormat);
			return path;
		}
		public string GetAssetBundleDownloadPath(string name, Type t = null) {
			return GetAssetBundleInPersistentDataPath(name, t);
		}
		public string GetFileDownloadPath(string name, string format, Type t = null) {
			return GetFileInPersistentDataPath(name, format, t);
		}
		public string GetAssetBundleLocalPath(string name, Type t = null) {
			return GetAssetBundleInPersistentDataPath(name, t);
		}
		public string GetFileLocalPath(string name, string format, Type t = null) {
			return GetFileInPersistentDataPath(name, format, t);
		}
		/// <summary>
		/// The material texture name becomes a folder: "Planets/Earth" with "Night" gives
		/// "Planets/Night/Earth".
		/// </summary>
		public string CombineMaterialTextureName(string name, string materialTextureName, Type t = null) {
			return InsertItemBeforeLast(name, materialTextureName);
		}
		#endregion
		private string InsertResourceTypeBeforeLastIfNeeded(string path, Type t = null) {
			if(t == typeof(Mesh))
				return InsertItemBeforeLast(path, "Mesh");
			if(t == typeof(GameObject))
				return InsertItemBeforeLast(path, "Prefab");
			return path;
		}
		/// <summary>
		/// Drops the extension of the last part and puts itemToInsert as a folder in front of it.
		/// "Planets/Earth.png" with "Mesh" gives "Planets/Mesh/Earth", and a bare "Earth" gives
		/// "Mesh/Earth".
		/// </summary>
		private string InsertItemBeforeLast(string path, string itemToInsert) {
			string filename = System.IO.Path.GetFileNameWithoutExtension(path);
			path = System.IO.Path.GetDirectoryName(path);
			path = Path.Combine(path, itemToInsert);
			path = Path.Combine(path, filename);
			return path;
		}

		/// <summary>
		/// "Night" gives "_NightTex".
		/// </summary>
		public string GetShaderTextureName(string materialTextureName) {
			return "_" + materialTextureName + "Tex"; 
		}
		/// <summary>
		/// The LOD number is used as the size as is.
		/// </summary>
		public int LODToDesiredSize(int lod) {
			// note: if you used different asset sizes then do not forget to modify this function
			return lod;
		}
	}
}
