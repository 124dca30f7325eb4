/*
 * Renders a planet's rings as a separate surface whose alpha fades in and out on show and hide.
 * Each transformation update turns the ring about its up axis toward the sun. It also stretches
 * the shadow texture by how steeply the sun lights the ring plane, then builds the matrix through
 * BaseBody. The loader looks for a mesh named after the tag plus "Rings" and a shadow texture
 * chosen per level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Evrerel.Lib;
using Debug = UnityEngine.Debug;
using Math = System.Math;
using Vector3 = UnityEngine.Vector3;


namespace Evrerel.StarWalk
{
    public class RingSurface : SolidSurface
    {
        /// <summary>
        /// Alpha multiplier for fading. Init starts it at 1 with target 1, so the rings are fully
        /// opaque until Hide or Show animates it.
        /// </summary>
        readonly AnimatedFloat anim = new AnimatedFloat();

        public float animationTime = 0.35f;

        public override void Init(SolarObject solarObject)
        {
            base.Init(solarObject);
            anim.StartAnimation(1, 1, Curve.NonLinear);
        }

        public override void UpdateTransformation(Matrix4x4 mvp1)
        {
            transform.rotation = solarObject.baseObject.GetLocalRotation(SkyCore.navigator.JD);
            Vector3 sunPos = SkyCore.objects.sun.position;
            // The sun is measured in the frame of the body rotation set on the line above, so
            // these two lines must stay in this order.
            Vector3 sunGlobalPos = transform.InverseTransformPoint(sunPos);
            float xAngle = Mathf.Atan2(sunGlobalPos.x, sunGlobalPos.z) * Mathf.Rad2Deg + 180;
            // Tangent of the sun's elevation above the ring plane times 1.5, floored at 0.1. With
            // the sun at y=1 and horizontal distance 3 the scale is 0.5; a sun lying in the ring
            // plane gives 0.1.
            float scale = Mathf.Max(0.1f, Mathf.Abs(sunGlobalPos.y) / Mathf.Sqrt(sunGlobalPos.z * sunGlobalPos.z + sunGlobalPos.x * sunGlobalPos.x) * 1.5f);
            transform.localRotation = Quaternion.AngleAxis(xAngle,Vector3.up);
            renderer.material.SetTextureScale("_ShadowTex", new Vector2(1, scale));


            BaseBody.CalculateMatrix(ref mvp1, solarObject, transform, Vector3D.zero, true);
            this.mvp1 = mvp1;
            UpdateTransformation();
        }

        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();
            if (anim.Processing)
            {
                Color col = renderer.material.color;
                // Applied only while a fade runs, multiplying the alpha already set by
                // base.UpdateMaterial.
                col.a *= anim.Update(Time.deltaTime);
                renderer.material.color = col;
            }
        }

        protected override void ConfigureLoader()
        {
            base.ConfigureLoader();
            lodLoader.meshPath = Path.Combine(lodLoader.meshPath, solarObject.tag + "Rings");
            // The integer argument picks the shadow bundle, capped at 4 and written with two
            // digits: 2 gives Shadow02 and 6 gives Shadow04.
            lodLoader.materialTextureNameParams =
                x =>
                new Dictionary<string, LODMaterialTextureLoadParams>
                {
                    {
                        "Shadow",
                            new LODMaterialTextureLoadParams
                            {
                                StreamingAssetsAssetBundlePath = LODResourceLoader.MainLoader.Helper.
                                     GetAssetBundleStreamingAssetsPath("PlanetRings/Shadow" + Math.Min(4, x).ToString("00"),typeof(Texture))
                            }
                    }
                };
        }

        protected override void Show()
        {
            if (gameObject.activeSelf && !anim.Processing)
            {
                OnShowDone();
                return;
            }

            // Signals done before fading from the current alpha to 1. Clearing OnFinish stops a
            // pending Hide from deactivating the object during the fade-in.
            OnShowDone();
            gameObject.SetActive(true);
            anim.StartAnimation(1, anim.Current, Curve.NonLinear, animationTime);
            anim.OnFinish = null;
            UpdateTransformation();
        }

        protected override void Hide()
        {
            if (!gameObject.activeSelf && !anim.Processing)
            {
                OnHideDone();
                return;
            }
            // Listeners are told at once, before the fade-out; the object is deactivated only when
            // the fade to 0 finishes.
            if (VisibilityChangeFinished != null)
                VisibilityChangeFinished();

            anim.StartAnimation(0, anim.Current, Curve.NonLinear, animationTime);
            anim.OnFinish = () =>
                                {
                                    gameObject.SetActive(false);
                                };
        }
    }
}
