/*
 * Draws a star as a standalone component. It starts inactive; each frame it scales itself to Size
 * and scrolls two detail textures in opposite directions. LoadResources fetches a mesh and
 * material for the level its on-screen size calls for, one asynchronous request at a time, guarded
 * by isLoading. targetLOD is the requested level and currentLOD the applied one. UnloadResources
 * clears everything, but only while inactive, and resets both levels to -1 so the next
 * LoadResources requests again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class StarSurface : MonoBehaviour
    {
        public SkyObject skyObject;
        public MeshRenderer meshRenderer;
        public MeshFilter meshFilter;
        public string meshPrefix;
        public string textureName;

        /// <summary>
        /// Loaded from Resources on the first material update and dropped by UnloadResources.
        /// </summary>
        private Texture2D gradientTexture;
        public Color color = Color.white;
        protected LODMesh lodMesh;
        protected LODMaterial lodMaterial;
        protected bool isLoading;

        public float Size = 0.001f;

        public static int MAX_LODS = 4;
        protected Matrix4x4 mvp1 = Matrix4x4.identity;
        /// <summary>
        /// Shader names by level; empty entries fall back to a lower level through ResourcesByLOD.
        /// </summary>
        public string[] shaders = new string[MAX_LODS];

        public float Speed=0.3f;

        /// <summary>
        /// -1 means nothing applied or requested.
        /// </summary>
        protected int currentLOD = -1;
        protected int targetLOD = -1;

        public virtual void Start()
        {
            gameObject.SetActive(false);
        }

        void OnWillRenderObject()
        {
            // The anti-aliasing factor rises from 3 to 6 as the star grows toward full screen
            // height; a star half the screen high gives 4.5.
            float aaFactor = Mathf.Clamp01(PixelSize/Screen.height);
            renderer.material.SetFloat("_AAFactor", Mathf.Lerp(3, 6, aaFactor));
        }

        void Update()
        {
            SurfaceUpdate();
        }

        protected virtual void SurfaceUpdate()
        {
            UpdateTransformation();
            UpdateMaterial();
        }

        protected virtual void UpdateMaterial()
        {
            if (null == gradientTexture)
                gradientTexture = Resources.Load("Textures/Gradient") as Texture2D;
            renderer.material.SetTexture("_LightTex", gradientTexture);
            double timeSec = Time.timeSinceLevelLoad/20;
            // IEEERemainder keeps the offset within [-0.5, 0.5]. After 40 seconds timeSec is 2, so
            // Speed*timeSec is 0.6 and the offset is -0.4.
            var timeShift = (float)Math.IEEERemainder(Speed * timeSec,1);
            renderer.material.SetTextureOffset("_DetailLTex", new Vector2(timeShift,0));
            renderer.material.SetTextureOffset("_DetailRTex", new Vector2(- timeShift, 0));
            renderer.material.SetColor("_Color", color * Styles.Instance.ColorByKey("starMultiplier"));
        }

        protected virtual void UpdateMesh(LODMesh newLodMesh)
        {
            lodMesh = newLodMesh;
            meshFilter.mesh = lodMesh.Asset;
        }

        public virtual float PixelSize
        {
            // Size times screen height over the view tangent: Size 0.001, height 1080 and tangent
            // 0.01 give 108 pixels.
            get { return (float)(Screen.height * Size / SkyCore.skyViewer.Tan);}
        }
        public virtual void LoadResources()
        {
            var newLOD = LODNumber;
            // A request is made only when the level changed and none is pending; a call during a
            // load is dropped, not queued.
            if (newLOD != targetLOD && !isLoading)
            {
                isLoading = true;
                targetLOD = newLOD;
                Debug.Log("StarSurface LOD: " + targetLOD);

                var loader = LODResourceLoader.MainLoader;
                var shaderName = ResourcesByLOD(targetLOD, shaders);
                var texture1Name = textureName;
                var meshName = meshPrefix;
                var lod = (int?)targetLOD;

                // The callback reads the targetLOD field when it runs. If UnloadResources reset it
                // to -1 during a load, the returned material is not adopted.
                Action<LODMesh, LODMaterial> callback = (meshRes, matRes) =>
                    {
                        Debug.Log("StarSurface Loaded: " + meshRes + " " + matRes);
                        if (matRes != null && meshRes != null)
                        {
                            // The material is adopted only if it matches the level still wanted.
                            if (matRes.LOD == targetLOD)
                            {
                                lodMaterial = matRes;
                                meshRenderer.material = lodMaterial.Asset;
                                UpdateTransformation();
                                UpdateMaterial();
                            }
                            // The mesh is applied whenever some material is present, which may be
                            // one kept from an earlier load.
                            if (lodMaterial != null)
                            {
                                UpdateMesh(meshRes);
                                currentLOD = targetLOD;
                                IsReady = true;
                            }
                        }
                        // A null result takes the wanted LOD back to the current one, and the flag is
                        // cleared, so a later call can retry.
                        else
                            targetLOD = currentLOD;
                        isLoading = false;
                    };
                // Detail bundle names use the level capped at 2 and are fixed when the request is
                // queued; level 3 asks for StarDetailL02 and StarDetailR02.
                loader.EnqueueLoadMeshAndMaterialAsync(shaderName,
                                                       texture1Name,
                                                       meshName, lod,
                                                       callback, LODResourceSourceTypes.StreamingAssetsAssetBundle,
                                                       LODResourceSourceTypes.StreamingAssetsAssetBundle,
                                                       null, null, new Dictionary<string, LODMaterialTextureLoadParams>
                                                                      {
                                                                          {
                                                                              "DetailL",
                                                                              new LODMaterialTextureLoadParams()
                                                                                  {
                                                                                      StreamingAssetsAssetBundlePath =
                                                                                          LODResourceLoader.MainLoader.Helper.
                                                                                          GetAssetBundleStreamingAssetsPath(
                                                                                              "Stars/Detail/StarDetailL" +
                                                                                              Math.Min(2, targetLOD).ToString(
                                                                                                  "00"),typeof(Texture))
                                                                                  }
                                                                          },
                                                                          {
                                                                              "DetailR",
                                                                              new LODMaterialTextureLoadParams()
                                                                                  {
                                                                                      StreamingAssetsAssetBundlePath = LODResourceLoader.MainLoader.Helper.
                                                                             GetAssetBundleStreamingAssetsPath("Stars/Detail/StarDetailR" +
                                                                                 Math.Min(2, targetLOD).ToString("00"),typeof(Texture))
                                                                                  }
                                                                          }
                                                                      });
            }
        }

        protected virtual int LODNumber
        {
            get
            {
                // With preloading supported, half the larger screen side is used regardless of
                // distance. The same log2 rule follows: 108 pixels gives 216, nearest 256, log 8,
                // level 2.
                float pixelSize = FeatureAvailability.SupportPreloadSelectedObject ? Mathf.Max(Screen.width,Screen.height) / 2 : PixelSize;
                return pixelSize < 1 ? 0 : Mathf.Clamp((int)Mathf.Log(Mathf.ClosestPowerOfTwo((int)pixelSize * 2), 2) - 6, 0, MAX_LODS);
            }
        }

        public virtual void UnloadResources()
        {
            // Active stars keep their resources; unloading happens only once hidden.
            if (gameObject.activeSelf)
                return;
            meshRenderer.material = null;
            lodMaterial = null;

            meshFilter.mesh = null;
            lodMesh = null;
            gradientTexture = null;
            currentLOD = targetLOD = -1;
            IsReady = false;
        }

        protected string ResourcesByLOD(int lod, string[] resoures)
        {
            // Walks down from the clamped level to the first name that is neither null nor empty:
            // with {"A", null, "C", ""} and level 3 it returns "C". If none is set it returns
            // index 0, so the array needs at least one element.
            lod = Mathf.Clamp(lod, 0, resoures.Length - 1);
            while (lod >= 0)
            {
                if (resoures[lod] != null && resoures[lod] != string.Empty)
                    return resoures[lod];
                --lod;
            }
            return resoures[0];
        }

        #region IIsReady

        public virtual bool IsReady { get; protected set; }

        #endregion

        public virtual void UpdateTransformation()
        {
            transform.localScale = Vector3.one * Size;
        }
    }
}
