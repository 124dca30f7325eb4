// The host's part of the "Sky" level that no script finds by name: the sky's layers drawn over the stars (meteor
// showers, ecliptic, horizon, star trails), the renderers of the Milky Way and the stars, and the interface's labels (compass letters, captions), with the values
// the level's scene gives them. They are added once the level's objects are awake, as the scene's execution order
// has it (the sky core before the scripts that read it).
using UnityEngine;
using Evrerel.StarWalk;

public static class SkyLayers
{
    public static void Create()
    {
        GameObject sky = GameObject.Find("Sky");
        GameObject interfaceObject = GameObject.Find("Interface");

        MeteorsScript meteors = Layer<MeteorsScript>(sky, "Meteors");
        meteors.limit = 10;
        meteors.trajectoryOffsetCoef = 0.3f;
        meteors.lineWidth = 2;
        meteors.stretchCoef = 1;
        meteors.maxAngleSimpleMeteor = 20;
        meteors.minTimeSimpleMeteor = 0.3f;
        meteors.maxTimeSimpleMeteor = 0.8f;
        meteors.fadeTimeSimpleMeteor = 0.2f;
        meteors.minAngleBigMeteor = 10;
        meteors.maxAngleBigMeteor = 30;
        meteors.maxPauseTimeBigMeteor = 5;
        meteors.minTimeBigMeteor = 1;
        meteors.maxTimeBigMeteor = 2;
        meteors.fadeTimeBigMeteor = 0.5f;
        meteors.simpleMeteorLightPrefab = (GameObject)Resources.Load("Prefabs/Meteors/SimpleMeteorLight");
        meteors.bigMeteorLightPrefab = (GameObject)Resources.Load("Prefabs/Meteors/BigMeteorLight");

        // The ecliptic: its points are ecliptic longitudes, which the line turns into the scene itself.
        EclipticLine ecliptic = Layer<EclipticLine>(sky, "Ecliptic");
        ecliptic.eclipticPoints = 360;
        ecliptic.material = (Material)Resources.Load("Materials/Ecliptic");
        Layer<HorizonLine>(sky, "Horizon").material = (Material)Resources.Load("Materials/Horizon");

        StarTrails trails = Layer<StarTrails>(sky, "StarTrails");
        trails.gameObject.AddComponent<MeshRenderer>().material = (Material)Resources.Load("Materials/StarTrails");
        SkyCore.skyViewer.starTrails = trails;

        // The Milky Way and the star field are drawn by their renderers.
        sky.transform.Find("Gala").gameObject.AddComponent<MeshRenderer>().material = (Material)Resources.Load("Materials/Gala");
        sky.transform.Find("Stars").gameObject.AddComponent<MeshRenderer>().material = (Material)Resources.Load("Materials/Stars");

        Layer<CardinalLabelsScript>(interfaceObject, "CardinalLabels");
        Layer<CaptionsScript>(interfaceObject, "Captions");

        foreach (string name in new[] { "Meteors", "Ecliptic", "Horizon", "StarTrails" })
            sky.transform.Find(name).gameObject.SetActive(true);
        foreach (string name in new[] { "CardinalLabels", "Captions" })
            interfaceObject.transform.Find(name).gameObject.SetActive(true);
    }

    /// <summary>A child made inactive, so that its values are set before it wakes.</summary>
    static T Layer<T>(GameObject parent, string name) where T : Component
    {
        GameObject obj = new GameObject(name);
        obj.SetActive(false);
        obj.transform.parent = parent.transform;
        return obj.AddComponent<T>();
    }
}
