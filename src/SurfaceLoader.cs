/*
 * Maps surface names to Resources paths and caches the prefabs loaded from them, through one
 * lazily created instance. The constructor fills a fixed name-to-path table and a table of mode
 * names to lists of surface names. GetSurfacePrefab loads a prefab on its first request and
 * returns the cached result afterwards. Callers reach both tables through Instance, which builds
 * the object on first access.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Singleton to manage prefabs and store surface names-paths and action relations
/// </summary>
public class SurfaceLoader { 

	private static SurfaceLoader instance = null;
	
	private Dictionary<string, string> resourcePaths;
	/// <summary>
	/// Caches the prefab for each requested name, including null for names with no path or a failed
	/// load, so each name is resolved only once.
	/// </summary>
	private Dictionary<string, GameObject> prefabs;

	private SurfaceLoader() {
		resourcePaths = new Dictionary<string, string>();
		prefabs = new Dictionary<string, GameObject>();
		resourcePaths["Atlas"] =  		"Prefabs/Solar/Surface/AtlasSurface";
		resourcePaths["BumpCloud"] =   		"Prefabs/Solar/Surface/BumpCloudsSurface";
		resourcePaths["Bump"] = 		"Prefabs/Solar/Surface/BumpSurface";
		resourcePaths["Cometl"] =	  	"Prefabs/Solar/Surface/CometlSurface";
		resourcePaths["CometPointTail"] =  	"Prefabs/Solar/Surface/CometPointTailSurface";
		resourcePaths["FakeLand"] =  	"Prefabs/Solar/Surface/FakeLandSurface";
		resourcePaths["Interior"] =  	"Prefabs/Solar/Surface/InteriorSurface";
		resourcePaths["Mission"] =  	"Prefabs/Solar/Surface/MissionSurface";
		resourcePaths["Moon"] = 		"Prefabs/Solar/Surface/MoonSurface";
		resourcePaths["Panorama"] = 	"Prefabs/Solar/Surface/PanoramaSurface";
		resourcePaths["Point"] =  		"Prefabs/Solar/Surface/PointSurface";
		resourcePaths["Ring"] =  		"Prefabs/Solar/Surface/RingSurface";
		resourcePaths["Shadow"] =  		"Prefabs/Solar/Surface/ShadowSurface";
		resourcePaths["Small"] =  		"Prefabs/Solar/Surface/SmallSurface";
		resourcePaths["Solid"] = 		"Prefabs/Solar/Surface/SolidSurface";
		resourcePaths["Sun"] = 			"Prefabs/Solar/Surface/SunSurface";

		resourcePaths["HD"] = 			"Prefabs/Solar/Surface/HDSurface";
		resourcePaths["Missions"] =		"Prefabs/Solar/Surface/MissionsSurface";

		resourcePaths["Saturn"] = 		"Prefabs/Solar/Surface/SaturnSurface";
		resourcePaths["Uranus"] = 		"Prefabs/Solar/Surface/UranusSurface";

		surfaceModes = new Dictionary<string, List<string>>();
		// Mode entries hold surface names, not paths; "Main" has no entry in resourcePaths.
		surfaceModes["BaseMode"] = new List<string>() {"Main"};
		surfaceModes["AtlasMode"] = new List<string>() {"Main", "Atlas", "HD"};
		surfaceModes["InteriorMode"] = new List<string>() {"Interior"};
		surfaceModes["MissionsMode"] = new List<string>() {"Main", "Missions"};

	}

	/// <summary>
	/// Gets the singleton instance.
	/// </summary>
	/// <value>The instance.</value>
	public static SurfaceLoader Instance {
		get {
			if (instance == null) {
				instance = new SurfaceLoader();
			}
			return instance;
		}
	}

	/// <summary>
	/// Gets the prefab, loading it on first request.
	/// </summary>
	/// <returns>The surface prefab.</returns>
	/// <param name="name">Name of required prefan "Main", "Atlas" etc.</param>
	public GameObject GetSurfacePrefab(string name) {
		// The cache is checked first, so a name seen before never reaches Resources.Load again.
		if (!prefabs.ContainsKey(name)) {
			if (resourcePaths.ContainsKey(name)) {
				prefabs[name] = Resources.Load(resourcePaths[name]) as GameObject;
			} else {
				// Unknown names such as "Main" are cached as null, so later calls skip the lookup
				// and also return null.
				prefabs[name] = null;
			}
		}
		// Logs on every request that yields null, whether the null came from this call or from the
		// cache.
		if (prefabs[name] == null) {
			Debug.Log ("NULL is " + name);
		}
		return prefabs[name];
	}

	/// <summary>
	/// Gets or sets the surface modes.
	/// </summary>
	/// <value>The surface modes.</value>
	public Dictionary<string, List<string>> surfaceModes {
		// Assigned only in the constructor, but callers can still change the dictionary's
		// contents.
		get;
		private  set;
	}
}
