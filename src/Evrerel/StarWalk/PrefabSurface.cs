/*
 * Draws a body from a loaded prefab hierarchy rather than a single renderer. The prefab loader is
 * pointed at a folder named after the object's tag. When loading completes, the hierarchy is moved
 * to this object's layer, and every material in it receives the matrix, light direction, color and
 * shadow weight. Per-frame material updates wait until the loader is ready, and readiness is read
 * from the loader rather than stored here.
 */
using System.IO;
using UnityEngine;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
    public class PrefabSurface : BaseSurface
    {
        public ResourceLoaderPrefab prefabLoader;
        /// <summary>
        /// Last shadow weight, exposed through Shadow; it starts at 0.2, the lower end of the range
        /// set in UpdateShadowIntensity.
        /// </summary>
        float _shadow = 0.2f;

        #region Interface

        protected override void ConfigureLoader()
        {
            prefabLoader.sourcePath = Path.Combine(prefabLoader.sourcePath, solarObject.tag);
            prefabLoader.LoadingComplete = LoadingComplete;
        }

        protected override void Update()
        {
            base.Update();
            // Material updates need the loaded hierarchy, so nothing is set until the loader
            // reports ready.
            if (!prefabLoader.IsReady)
                return;
            UpdateMaterial();
        }

        public override void LoadResources()
        {
            prefabLoader.LoadResources();
        }

        public override void UnloadResources()
        {
            Debug.Log("Prefab UnloadResources");
            prefabLoader.UnloadResources();
        }

        #endregion


        protected void LoadingComplete()
        {
            // Moves the whole loaded hierarchy to this surface's layer, so cameras that cull by
            // layer treat it the same as this object.
            prefabLoader.lodGameObject.SetLayerRecursively(gameObject.layer);
            UpdateTransformation();
            UpdateMaterial();
        }

        protected override void UpdateTransformation()
        {
            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x=>
                {
                    x.SetMatrix("mvp1", mvp1);
                });
        }

        protected override void UpdateMaterial()
        {
            var light = (SkyCore.navigator.Sun.position - solarObject.position).normalized;
            // The sun direction is expressed in this transform's local space before the shaders
            // receive it as _LightDir.
            var invertLight = transform.InverseTransformDirection(light);
            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x =>
                {
                    x.SetVector("_LightDir", invertLight);
                });
            Color col = mainColor;
            col.a *= opacity;

            // The info animation fades the alpha unless the object has a landing mission for the
            // info camera's current or previous target.
            if (!solarObject.HasLandingMission(SkyCore.infoCamera.skyObject) &&
                !solarObject.HasLandingMission(SkyCore.infoCamera.prevSkyObject))
                col.a *= solarObject.InfoAnimationAlpha;
            
            UpdateColors(col);

            UpdateShadowIntensity(solarObject.baseObject, SkyCore.skyViewer.ObserverCameraPosition);
        }

        protected void UpdateShadowIntensity(BaseSolarObject obj, Vector3D observer)
        {
            var skyViewerTan = States.isInfoMode ? SkyCore.infoCamera.SmartTan(0.5) : SkyCore.skyViewer.UniversalTan;
            var objectSizeOnTheScreen = SkyUtils.PixelSizeByRadius(InfoCameraScript.ScreenGap(), skyViewerTan, obj.Radius,
                                                                   Vector3D.Distance(observer, obj.GetPosition(SkyCore.navigator)));
            var divider = InfoCameraScript.MagicMissionDistance;
            // Maps on-screen size to a weight between 0.2 and 0.5. A size of 1 pixel or less gives
            // 0.2, and a size equal to divider gives 0.5. For example, with divider 101 and size
            // 51, (51-1)/(101-1)=0.5, so the weight is 0.35.
            _shadow =(float)(0.2 + 0.3 * MathEx.clamp((objectSizeOnTheScreen - 1) / (divider - 1), 0, 1));
            var shadowIntensity = new Vector2(_shadow, 1 - _shadow);
            // The vector is built once and then set on every material in the hierarchy, as the
            // weight and its complement.
            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x =>
                {
                    x.SetVector("_ShadowIntensity", shadowIntensity);
                });
        }

        public float Shadow
        {
            get { return _shadow; }
        }

        protected virtual void UpdateColors(Color color)
        {
            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x =>
                {
                    x.SetColor("_Color", color);
                });
        }

        #region IIsReady

        public override bool IsReady
        {
            get { return prefabLoader.IsReady; }
            // Assignments are ignored, so readiness always mirrors the loader.
            protected set
            {
            }
        }

        #endregion
    }
}
