/*
 * Base for bodies drawn by one renderer, with meshes and textures loaded per level of detail. The
 * loader asks LODNumber which level is needed and calls LoadingComplete when a material arrives.
 * From then on, each Update sets the light direction, the color and a shadow weight that grows
 * with the body's size on screen. Readiness is read from the loader.
 */
using System;
using UnityEngine;
using Evrerel.Lib;
using Math = System.Math;

namespace Evrerel.StarWalk
{
    public class SolidSurface : BaseSurface
    {
        public static int MAX_LODS = 4;
        public LodResourceLoaderObject lodLoader;
        float _shadow = 0.2f;

        #region Interface

        protected override void ConfigureLoader()
        {
            // Given as a method, not a value, so the level is computed whenever the loader calls
            // it.
            lodLoader.NeededLOD = LODNumber;
            lodLoader.MaterialLoaded = LoadingComplete;
            lodLoader.texturesPath = System.IO.Path.Combine(lodLoader.texturesPath, solarObject.tag);
        }

        protected override void Update()
        {
            base.Update();
            // No material is touched until the loader has something ready.
            if (!lodLoader.IsReady)
                return;
            UpdateMaterial();
        }

        public override void LoadResources()
        {
            lodLoader.LoadResources();
        }

        public override void UnloadResources()
        {
            lodLoader.UnloadResources();
        }

        #endregion

        /// <summary>
        /// The level argument is not used; the current transformation and material are simply
        /// reapplied.
        /// </summary>
        protected void LoadingComplete(int lod)
        {
            UpdateTransformation();
            UpdateMaterial();
        }

        protected override void UpdateMaterial()
        {
            var light = (SkyCore.navigator.Sun.position - solarObject.position).normalized;
            renderer.material.SetVector("_LightDir", transform.InverseTransformDirection(light));
            Color col = mainColor;
            col.a *= opacity;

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
            // A size of 1 pixel or less gives 0.2 and a size equal to divider gives 0.5; the
            // shader receives the weight and its complement.
            _shadow = (float)(0.2 + 0.3 * MathEx.clamp((objectSizeOnTheScreen - 1) / (divider - 1), 0, 1));
            renderer.material.SetVector("_ShadowIntensity", new Vector2(_shadow, 1 - _shadow));
        }

        public float Shadow
        {
            get { return _shadow; }
        }

        protected virtual void UpdateColors(Color color)
        {
            renderer.material.SetColor("_Color", color);
        }



        protected int LODNumber()
        {
            // Passed to the pixel size calculation as the view half-angle tangent.
            var tanFov = Math.Tan(SkyCore.skyViewer.TargetFov(solarObject)/2 * Mathf.Deg2Rad);
            var vpPixels = SkyCore.skyViewer.UniversalHeight;
            // When preloading is supported and the object is selected or is the info camera's
            // current or previous target, half the viewport height is used, which requests the
            // highest level.
            var pixSize = FeatureAvailability.SupportPreloadSelectedObject && (SkyCore.selection.GetSelectedObject == solarObject ||
                SkyCore.infoCamera.skyObject == solarObject || SkyCore.infoCamera.prevSkyObject == solarObject) 
                ? vpPixels / 2 // The maximum LOD
                : SkyUtils.PixelSizeByRadius(vpPixels, tanFov, solarObject.SurfaceRadius, SkyCore.infoCamera.TargetDistance(solarObject));
            // Level is log2 of the power of two nearest twice the pixel size, minus 6, clamped to
            // 0..4. For example, 300 pixels gives 600, nearest 512, log 9, level 3. 540 gives
            // 1024, level 4, and 40 gives 64, level 0.
            return pixSize < 1? 0 : Mathf.Clamp((int)Mathf.Log(Mathf.ClosestPowerOfTwo((int)pixSize*2),2) -6,0,MAX_LODS);
        }

        #region IIsReady

        public override bool IsReady
        {
            get { return lodLoader.IsReady; }
            // Assignments are ignored.
            protected set
            {
            }
        }

        #endregion
    }
}
