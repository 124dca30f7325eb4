// The satellites on the sky ("Sky/Satellites"): those the user picked in the search, each drawn by a copy of the
// satellite prefab while it is on screen at a time its orbit is valid for, as a model once the satellites' pack is
// installed; the captions read which are on screen.
using System.Collections.Generic;
using UnityEngine;
using Evrerel.StarWalk;

public class SatellitesScript : MonoBehaviour
{
	/// <summary>
	/// The prefab of a satellite on the sky (a SatelliteGameObject).
	/// </summary>
	public GameObject prefab;
	public Camera mainCamera;
	public Camera hudCamera;

	readonly List<Satellite> satellites = new List<Satellite>();
	readonly Dictionary<Satellite, SatelliteGameObject> gameObjects = new Dictionary<Satellite, SatelliteGameObject>();
	bool night;

	/// <summary>
	/// Shows the satellite on the sky (the search adds the one it selects).
	/// </summary>
	public void AddSatellite(Satellite satellite)
	{
		if (satellite == null || satellites.Contains(satellite))
			return;
		satellites.Add(satellite);
		SkyCore.objects.map[SkyObjectType.Satellite].Add(satellite);
		if (prefab != null)
		{
			SatelliteGameObject obj = ((GameObject)Instantiate(prefab)).GetComponent<SatelliteGameObject>();
			obj.transform.parent = transform;
			obj.Create(satellite, mainCamera, hudCamera);
			UpdateColors(obj);
			gameObjects[satellite] = obj;
		}
	}

	void Update()
	{
		List<Satellite> onScreen = SkyCore.objects.satellitesOnScreen;
		onScreen.Clear();
		bool bought = StoreProvider.Instance.ItemInstalled("SWStore.Satellites");
		bool nightChanged = night != States.IsNightMode;
		night = States.IsNightMode;
		foreach (Satellite satellite in satellites)
		{
			if (States.isSatellitesVisible && satellite.IsValidTime && satellite.IsVisible)
				onScreen.Add(satellite);
			SatelliteGameObject obj;
			if (gameObjects.TryGetValue(satellite, out obj))
			{
				if (nightChanged)
					UpdateColors(obj);
				obj.bought = bought;
				obj.UpdateVisibility();
			}
		}
	}

	/// <summary>
	/// The style's colours of the point, the trail and the model (night mode's while it is on).
	/// </summary>
	static void UpdateColors(SatelliteGameObject obj)
	{
		obj.UpdateColors(Styles.Instance.ColorByKey("satellitePoint"), Styles.Instance.ColorByKey("satelliteTail"), Styles.Instance.ColorByKey("satelliteModel"));
	}
}
