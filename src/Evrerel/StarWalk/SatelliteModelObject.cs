/*
 * Shows a satellite as a 3D model loaded through a ResourceLoaderPrefab. Init resolves the model's
 * source path from the satellite database record and hands LoadingComplete to the loader; Load and
 * Unload start and release the resources. Each Update reapplies the projection through the base
 * class and, once the prefab is ready, recomputes the sun direction for its materials. The colour
 * is stored so it can be applied whenever the prefab becomes ready.
 */
using UnityEngine;

using Evrerel.Lib;

namespace Evrerel.StarWalk
{
    public class SatelliteModelObject : SatelliteSurface
    {
        public ResourceLoaderPrefab prefabLoader;

        private SatelliteObject satelliteDBObject;
        private Color color;

        public void Init(Satellite satelliteObject, Transform parent, Camera hudCamera)
        {
            base.Init(satelliteObject, parent, hudCamera);

            // May be null; the path then uses the Default tag and the orientation uses an identity
            // base rotation.
            satelliteDBObject = ObjectsDB.GetSatellite(satelliteObject.noradID);

            prefabLoader.LoadingComplete = LoadingComplete;

            // Only the macOS editor loads from the streaming asset bundle; every other platform
            // reads an absolute path under the store directory.
            bool isEditor = Application.platform == RuntimePlatform.OSXEditor;

            string baseDir = isEditor
                ? System.IO.Path.Combine(Utils.StreamingAssetBundlePath, "Satellites")
                : System.IO.Path.Combine(StoreEntry.StorageDirName, "SWStore.Satellites");

            prefabLoader.sourceType = isEditor ? LODResourceSourceTypes.Bundle : LODResourceSourceTypes.AbsolutePath;

            bool hasTag = satelliteDBObject != null && !string.IsNullOrEmpty(satelliteDBObject.modelTag);
            // The existing sourcePath is nested between baseDir and the tag, so a record without
            // modelTag gives baseDir, then the prior sourcePath, then Default.
            prefabLoader.sourcePath = System.IO.Path.Combine(baseDir, System.IO.Path.Combine(prefabLoader.sourcePath, hasTag ? satelliteDBObject.modelTag : "Default"));
        }

        public float PixelSize
        {
            get
            {
                // The tangent of half the target field of view (converted from degrees), the
                // surface radius and the distance to the observer camera give an on-screen size in
                // pixels.
                double distance = Vector3D.Distance(satelliteObject.position, SkyCore.skyViewer.ObserverCameraPosition);

                double tan = System.Math.Tan(SkyCore.skyViewer.TargetFov(satelliteObject) / 2.0 * (System.Math.PI / 180.0));
                return SkyUtils.PixelSizeByRadius(SkyCore.skyViewer.UniversalHeight, tan, satelliteObject.SurfaceRadius, distance);
            }
        }

        public override void UpdateTransformation()
        {
            QuaternionD baseRotationQuat = satelliteDBObject == null ? QuaternionD.identity : (QuaternionD)satelliteDBObject.baseRotation;
            // A point one thousandth of the trajectory period ahead gives the direction of travel;
            // the model looks along it with its up along the radial direction, then the database
            // base rotation is applied.
            Vector3D pos = satelliteObject.TrajectoryPosition(SkyCore.navigator.JD + satelliteObject.TrajectoryPeriod(false) / 1000.0, false);
            Vector3D dir = pos - satelliteObject.position;

            QuaternionD satelliteOrientation = QuaternionD.LookRotation(dir.normalized, satelliteObject.position.normalized) * baseRotationQuat;
            transform.localRotation = satelliteOrientation;
            // Scaled by SurfaceRadius, so model units map to the satellite's radius.
            transform.localScale = Vector3.one * (float)satelliteObject.SurfaceRadius;

            // Runs after rotation and scale are set, because the base projection reads
            // transform.localToWorldMatrix.
            base.UpdateTransformation();
        }

        protected override void Update()
        {
            base.Update();

            // Lighting is refreshed every frame because the satellite and sun positions change
            // with time.
            if (prefabLoader.IsReady)
            {
                UpdateMaterial();
            }
        }

        public void Load()
        {
            prefabLoader.LoadResources();
        }

        public void Unload()
        {
            prefabLoader.UnloadResources();
        }

        public void LoadingComplete()
        {
            // The loaded object takes this object's layer, and its pose and material are set at
            // once instead of waiting for the next Update.
            prefabLoader.lodGameObject.SetLayerRecursively(gameObject.layer);
            UpdateTransformation();
            UpdateMaterial();
        }

        private void UpdateMaterial()
        {
            // The direction to the sun is converted into the model's local space before being
            // written to every material's _LightDir.
            Vector3D toLight = (SkyCore.navigator.Sun.position - satelliteObject.position).normalized;
            Vector3 invertLight = transform.InverseTransformDirection(toLight);

            prefabLoader.lodGameObject.transform.UpdateMaterialRecursively(x => x.SetVector("_LightDir", invertLight));
            UpdateColor(color);
        }

        public override void UpdateColor(Color color)
        {
            // Stored even before loading, so LoadingComplete and UpdateMaterial can reapply it.
            this.color = color;

            if (prefabLoader.IsReady)
            {
                prefabLoader.lodGameObject.transform.UpdateMaterialRecursively(x => x.SetColor("_Color", color));
            }
        }

        public override bool IsReady
        {
            get
            {
                return prefabLoader.IsReady;
            }
        }
    }
}
