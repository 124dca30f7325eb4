/*
 * Base class for a satellite's visual surfaces. Init stores the satellite and HUD camera and
 * parents the object. After that, Unity's Update calls UpdateTransformation every frame, and
 * subclasses extend it. With high-quality projection on, it builds a per-object matrix, mvp1, from
 * the observer camera and the satellite's distance and writes it to every material under the
 * transform. IsVisible and Size are plain stored values that other code reads and writes.
 */
using UnityEngine;


using Evrerel.Lib;
using Evrerel.Space;

namespace Evrerel.StarWalk
{
    public class SatelliteSurface : MonoBehaviour
    {
        protected Satellite satelliteObject;
        protected Camera hudCamera;

        protected bool _isVisible;
        protected float _size;

        protected Matrix4x4 mvp1 = Matrix4x4.identity;

        public void Init(Satellite satelliteObject, Transform parent, Camera hudCamera)
        {
            this.satelliteObject = satelliteObject;
            this.hudCamera = hudCamera;

            transform.parent = parent;
        }

        public virtual bool IsReady
        {
            get;
            protected set;
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }

            set
            {
                _isVisible = value;
            }
        }

        public float Size
        {
            get
            {
                return _size;
            }

            set
            {
                _size = value;
            }
        }
        protected virtual void Update()
        {
            SurfaceUpdate();
        }

        public virtual void UpdateColor(Color color)
        {
            // renderer.material gives this renderer its own material instance, unlike the
            // sharedMaterial used by the point.
            renderer.material.SetColor("_Color", color);
        }

        private void SurfaceUpdate()
        {
            UpdateTransformation();
        }

        public virtual void UpdateTransformation()
        {
            // Nothing is written when high-quality projection is off, so materials keep their last
            // mvp1.
            if (!SkyCore.ProjectionHighQuality) return;

            // to planet projection offset
            Vector3D localToSatelliteOffset = (satelliteObject.position - (Vector3D)transform.position);

            // real target position
            Vector3D targetPosition = satelliteObject.position;

            // virtual observer distance
            double dist1 = Vector3D.Distance(targetPosition, SkyCore.skyViewer.ObserverCameraPosition);

            // some magic with deg fov adaption for screen
            double dfov = SkyCore.skyViewer.FieldOfView * System.Math.PI / 360.0 * System.Math.Max(1.0, (double) Screen.width / Screen.height);
            // Half the field of view in radians, widened by the aspect ratio when the screen is
            // wider than tall: 60° at 16:9 gives about 0.524 × 1.778 ≈ 0.931 rad, cos ≈ 0.597, so
            // dist1 = 100 yields dist2 ≈ 59.7.
            double dist2 = dist1 * System.Math.Cos(dfov);
            // Before the near-plane clamp, d2 below works out to dist2 − 5·radius and d2 + dist3
            // to dist1 + 5·radius.
            double dist3 = dist1 - dist2 + satelliteObject.SurfaceRadius * 10.0f;

            // some magic
            double d2 = System.Math.Max(SkyCore.skyViewer.ObserverCamera.nearClipPlane, (dist1 + dist2) / 2 - dist3 / 2);

            // The camera position is shifted by the offset between the satellite's true position
            // and the transform's world position.
            SkyCore.UpdateMatrix(ref mvp1, SkyCore.skyViewer.ObserverCameraPosition - localToSatelliteOffset, transform.localToWorldMatrix, d2, dist3);

            transform.UpdateMaterialRecursively(x => x.SetMatrix("mvp1", mvp1));
        }
    }
}
