/*
 * Draws a satellite as a screen-facing point with a fixed 8-pixel size. Each frame, the base
 * update applies the projection and then the shared material's _Scale is set; because the material
 * is shared, that value applies to every renderer using it.
 */
using UnityEngine;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
    public class SatellitePointObject : SatelliteSurface
    {
        public float PixelSize
        {
            get { return 8.0f; }
        }

        void Start()
        {
            IsReady = true;
        }

        protected override void Update()
        {
            base.Update();

            UpdateMaterial();
        }

        private void UpdateMaterial()
        {
            renderer.sharedMaterial.SetFloat("_Scale", PixelSize * Utils.PixelScale(1) / Screen.height);
        }

        /// <summary>
        /// Scale comes from the satellite's PixelSize times 4, converted to a world radius at the
        /// current camera distance; UpdateSurface sets that PixelSize to the point or model size.
        /// </summary>
        public override void UpdateTransformation()
        {
            // set orientation
            transform.localRotation = QuaternionD.LookRotation(satelliteObject.direction, Vector3D.up);

            // update scale
            UpdateScale();

            base.UpdateTransformation();
        }

        private void UpdateScale()
        {
            // size ~ alt
            Size = SkyUtils.RadiusByPixelSize(SkyCore.skyViewer.Height, SkyCore.skyViewer.Tan, Vector3D.Distance(satelliteObject.position, SkyCore.skyViewer.ObserverCameraPosition), satelliteObject.PixelSize * 4.0f);
            transform.localScale = Vector3.one * Size;
        }
    }
}
