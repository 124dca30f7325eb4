/*
 * Draws the sun on the solid-surface loader with its own material: a gradient light texture and
 * two detail layers scrolling in opposite directions. A glow object fades in when sunIntensity is
 * 0.001 or below and fades out above it. While visible, the glow is placed between the sun and the
 * camera and scaled to the visible disc. The material update replaces the base one, so no light
 * direction or shadow weight is set here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class SunSurface : SolidSurface
    {
        public float Speed=0.3f;
        public Transform glowTransform;
        /// <summary>
        /// Fade of the glow. Its target is checked so that a fade starts once per change, not every
        /// frame.
        /// </summary>
        private AnimatedFloat crownVisibility = new AnimatedFloat();

        Texture2D gradientTexture;

        public override void Init(SolarObject solarObject)
        {
            base.Init(solarObject);
            gradientTexture  = Resources.Load("Textures/Gradient") as Texture2D;
        }

        protected override void ConfigureLoader()
        {
            base.ConfigureLoader();
            // Detail bundles follow the level capped at 2, so levels 2 and above share the 02
            // textures.
            lodLoader.materialTextureNameParams =
                x =>
                new Dictionary<string, LODMaterialTextureLoadParams>
                {
                    {
                        "DetailL",
                        new LODMaterialTextureLoadParams
                            {
                                StreamingAssetsAssetBundlePath =
                                    LODResourceLoader.MainLoader.Helper.
                                    GetAssetBundleStreamingAssetsPath("Stars/Detail/StarDetailL" +
                                        Math.Min(2, x).ToString("00"),typeof(Texture))
                            }
                    },
                    {
                        "DetailR",
                        new LODMaterialTextureLoadParams
                            {
                                StreamingAssetsAssetBundlePath =
                                    LODResourceLoader.MainLoader.Helper.
                                    GetAssetBundleStreamingAssetsPath("Stars/Detail/StarDetailR" +
                                        Math.Min(2, x).ToString("00"),typeof(Texture))
                            }
                    }
                };
        }

        void OnWillRenderObject()
        {
            float pixSize = solarObject.PixelSize;
            // The anti-aliasing factor runs from 1 to 6 by the sun's pixel size relative to the
            // rendering camera's height.
            var aaFactor = Mathf.Clamp01(pixSize / Camera.current.pixelHeight);
            renderer.material.SetFloat("_AAFactor", Mathf.Lerp(1,6,aaFactor));
        }

        protected override void UpdateTransformation()
        {
            base.UpdateTransformation();
            if (glowTransform != null)
            {
                if (SkyCore.sunIntensity <= 0.001f && crownVisibility.target != 1)
                    crownVisibility.StartAnimation(1, crownVisibility.Current, Curve.NonLinear, 0.5f);
                if (SkyCore.sunIntensity > 0.001f && crownVisibility.target != 0)
                    crownVisibility.StartAnimation(0, crownVisibility.Current, Curve.NonLinear, 0.5f);
                if (crownVisibility.Current > 0f)
                {
                    var rad = (float)solarObject.SurfaceRadius;
                    var cameraPosition = SkyCore.skyViewer.ObserverCamera.transform.position;
                    var cameraDistance = Vector3.Distance(cameraPosition, transform.position);
                    // The glow sits on a sphere of 0.925 surface radius and is pulled 0.4 radius
                    // toward the camera.
                    PlaceObjectBeforeCamera(rad * 0.925f, rad * 0.4f,
                                            cameraPosition,
                                            cameraDistance,
                                            transform.position,
                                            glowTransform);
                }
            }
        }

        private void OnEnable()
        {
            // Sets the material as soon as the object is enabled, before the next Update.
            UpdateMaterial();
        }

        protected override void UpdateMaterial()
        {
            renderer.material.SetTexture("_LightTex", gradientTexture);
            double timeSec = Time.timeSinceLevelLoad / 20;
            var timeShift = (float) Math.IEEERemainder(Speed*timeSec, 1);
            renderer.material.SetTextureOffset("_DetailLTex", new Vector2(timeShift, 0));
            renderer.material.SetTextureOffset("_DetailRTex", new Vector2(-timeShift, 0));

            Color col = mainColor;
            col.a *= opacity;

            // Fades with SolarScript.infoFade unless the sun is the info camera's object.
            if (SkyCore.infoCamera.skyObject != solarObject)
                col.a *= SolarScript.infoFade;
            renderer.material.SetColor("_Color", col);

            if (glowTransform != null)
            {
                // The animation advances here, so the glow fade progresses only while
                // UpdateMaterial runs.
                col.a *= crownVisibility.Update(Time.deltaTime);
                glowTransform.renderer.material.SetColor("_Color", col);
            }

        }

        private static void PlaceObjectBeforeCamera(float radius, float shift,
            Vector3 cameraPosition, float cameraDistance, Vector3 basePosition,
            Transform transformObject)
        {
            // Guards the divisions by cameraDistance below.
            if (cameraDistance <= 0)
                return;

            // b is the distance from the center to the plane where lines from the camera touch the
            // sphere, a is that circle's radius and d is the camera's distance to that plane.
            // Moving the plane shift closer scales a by (d-shift)/d. For radius 1, distance 2 and
            // shift 0.4: b=0.5, a≈0.866, d=1.5, res≈0.635, offset 0.9.
            var rSq = radius*radius;
            var b = rSq/cameraDistance;
            var a = Mathf.Sqrt(rSq - b*b);
            var d = cameraDistance - b;
            var res = a*(d - shift)/d;
            res /= radius;
            var offsetDir = (cameraPosition - basePosition).normalized*(b + shift);

            // With the camera inside the radius, b exceeds the radius and the root is NaN; the
            // glow is left unchanged.
            if (float.IsNaN(res))
            {
                Debug.LogError("PlaceObjectBeforeCamera error (" + transformObject.name + ")");
                return;
            }
            transformObject.localScale = new Vector3(res, res, res);
            transformObject.position = basePosition + offsetDir;
            // Points forward toward the center, away from the camera, then tilts 90 degrees about
            // x.
            transformObject.rotation = Quaternion.LookRotation(-offsetDir)*Quaternion.AngleAxis(90, Vector3.right);
        }
    }
}
