/*
 * Shows two interior models, o1 and o2, on top of a body's main surface. o2 turns open by `angle`
 * degrees while the light direction swings from the Sun towards the observer. Init finds the owner
 * surface, and InitSurfaces copies the owner's material onto both models. LoadResources fetches
 * two meshes and one texture asynchronously and counts them up to 3 for IsReady; UnloadResources
 * resets the count so that late callbacks are ignored. Each frame, Update advances o2's rotation
 * and calls UpdateMaterial to push scale, colour and light direction. UpdateTransformation scrolls
 * texture offsets by rotation and time and sets mvp1 on every child material.
 */
using UnityEngine;
using System;
using System.IO;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
	// Additional surface with models of interiors.
    public class InteriorSurface : BaseSurface
    {		
        public BaseSurface owner;
		
        public GameObject o1;
        public GameObject o2;

        protected LODMesh mesh1 = null;
        protected LODMesh mesh2 = null;
        protected LODTexture tex1 = null;
        protected LODTexture tex2 = null;

        private bool shown = false;
        private bool hasEffect = false;

        public float angle = 100;
        public float animationTime = 2.0f;
		
        private AnimatedQuaternion rotAnim = new AnimatedQuaternion();
        private AnimatedVector3 posAnim = new AnimatedVector3();

        // Count of loaded resources.
        // -1 - Resources was not loaded.
        //  3 - Resources fully loaded.
        private int countLoaded = -1;
        // Number of the latest load; the callbacks of an earlier one are dropped.
        private int loadNumber = 0;

        /// <summary>
        /// Needs owner set, and needs o1 to carry an EffectSun component whenever the sun effect is
        /// supported. Show calls this again each time, so the materials follow the owner's current
        /// material.
        /// </summary>
        private void InitSurfaces()
        {
            o1.renderer.material = owner.meshRenderer.sharedMaterial;
            o2.renderer.material = owner.meshRenderer.sharedMaterial;

            // Only o2's material gets these offset values (factor 1, units 1000); o1 keeps
            // whatever the owner's material has.
            float offset = 1000;
            o2.renderer.material.SetFloat("_OffsetFactor", 1);
            o2.renderer.material.SetFloat("_OffsetUnits", offset);

            // hasEffect stays false when the feature is unavailable, which also turns off the
            // detail-texture scrolling in UpdateTransformation.
            if (FeatureAvailability.SupportSunEffect == true)
            {
                hasEffect = owner.GetComponent<EffectSun>() != null;
                if (hasEffect)
                    o2.renderer.material.shader = Shader.Find("SunSurface2");
                
                o1.GetComponent<EffectSun>().enabled = hasEffect;
            }

            o1.renderer.material.SetTexture("shadowTexture", null);
            o2.renderer.material.SetTexture("shadowTexture", null);
        }

        public override void Init(SolarObject solarObject)
        {
            base.Init(solarObject);

            // The owner is looked up only if it was not already assigned: it becomes the parent
            // BaseBody's first main surface. Without a parent BaseBody, owner stays null and the
            // next line throws.
            if (owner == null)
            {
				BaseBody body = this.transform.parent.GetComponent<BaseBody>();
				if (body != null)
				{
					owner = body.GetSurface(body.mainSurfaceNames[0]);
					InitSurfaces();
				}
            }

            this.mainColor = owner.mainColor; 
        }
		
		// Transforms a point on a surface to the screen space
		// centered on the observer's view.
		public Vector2 LocalPointToScreenCentered(Vector3 w)
		{
			// Goes from local space to double-precision world space (solarObject.position,
			// rotation, lossy scale), then relative to the observer camera, then projects with the
			// viewer's rotation and Tan.
			Vector3D pos = MathEx.TransformPoint((Vector3D)w, solarObject.position, transform.rotation, transform.lossyScale); 
			return (Vector2)(Vector3)MathEx.WorldToScreenCenteredPoint(pos - SkyCore.skyViewer.ObserverCameraPosition, SkyCore.skyViewer.Rotation, SkyCore.skyViewer.Tan);
		}
		
		public Vector3D TransformPoint(Vector3 w)
		{
			return MathEx.TransformPoint((Vector3D)w, solarObject.position, transform.rotation, transform.lossyScale);
		}
		
		public Vector3D InverseTransformPoint(Vector3 w)
		{
			return MathEx.InverseTransformPoint((Vector3D)w, solarObject.position, transform.rotation, transform.lossyScale);
		}
		
		protected override void Show()
        {			
            // Already active with no rotation running means the open state is reached, so
            // completion is reported without restarting the animations.
            if (gameObject.activeSelf == true && rotAnim.Processing == false)
            {
                OnShowDone();
                return;
            }
			
            gameObject.SetActive(true);
			
            shown = true;
			
            InitSurfaces();
			
            // Starts from o2's current rotation, so a Show that interrupts a Hide turns back from
            // wherever o2 is.
            rotAnim.StartAnimation(Quaternion.Euler(0, angle, 0), o2.transform.localRotation, Curve.NonLinear, animationTime);
			
            Vector3 target = (SkyCore.navigator.Sun.position - this.solarObject.position).normalized;
			
            Vector3 observerDirection = (SkyCore.skyViewer.ObserverCameraPosition - this.solarObject.position).normalized;
			
            // If the light animation is still running, for example after an interrupted Hide, it
            // continues from its current value. Otherwise it starts at the Sun direction. Either
            // way it lasts half the rotation time.
            if (posAnim.Processing == true)
            {
                posAnim.StartAnimation(observerDirection, posAnim.Update(Time.deltaTime), Curve.NonLinear, animationTime / 2);
            }
            else
            {
                posAnim.StartAnimation(observerDirection, target, Curve.NonLinear, animationTime / 2);
            }
						
            rotAnim.OnFinish = delegate()
            {
                OnShowDone();
            };
			
            // Applies the texture offsets at once rather than waiting for the next refresh.
            UpdateTransformation();
        }
        protected override void Hide()
        {
            // Inactive with no rotation running means already hidden, so completion is reported at
            // once.
            if (gameObject.activeSelf == false && rotAnim.Processing == false)
            {
                OnHideDone();
                return;
            }
            shown = false;
            rotAnim.StartAnimation(Quaternion.Euler(0, 0, 0), o2.transform.localRotation, Curve.NonLinear, animationTime);
            Vector3 target = (SkyCore.navigator.Sun.position - this.solarObject.position).normalized;
            // The light goes back from its current value to the Sun direction.
            posAnim.StartAnimation(target, posAnim.Update(Time.deltaTime), Curve.NonLinear, animationTime / 2);
            rotAnim.OnFinish = this.OnHideDone;
        }
		
		protected override void UpdateMaterial()
		{
			// The selected object uses its maximum default size. _Scale is then pixelSize /
			// Screen.height, e.g. 540 px on a 1080 px screen gives 0.5.
			float pixelSize = SkyCore.selection.GetSelectedObject == this.solarObject ? solarObject.MaxDefaultSize : solarObject.PixelSize;

            Color mainColor = this.mainColor;
            mainColor.a *= this.opacity;
            // Fades by infoFade unless this object is the info camera's subject.
            if (SkyCore.infoCamera.skyObject != solarObject)
            {
                mainColor.a *= SolarScript.infoFade;
            }

            if (shown)
            {
			    // While shown, the light target follows the observer every frame, so camera moves
			    // keep the light on the viewer's side.
			    posAnim.target = (SkyCore.skyViewer.ObserverCameraPosition - solarObject.position).normalized;
            }
            Vector3 lightDirInWorld = this.posAnim.Update(Time.deltaTime);
			
			MeshRenderer[] renderers = gameObject.GetComponentsInChildren<MeshRenderer>(); 
			foreach(MeshRenderer r in renderers)
            {
				// The world light direction is converted into each renderer's own space before it
				// is set on that renderer's materials.
				Vector3 lightDirInObject = r.gameObject.transform.InverseTransformDirection(lightDirInWorld);
				foreach(Material m in r.sharedMaterials)
                {
                    m.SetFloat("_Scale", pixelSize / Screen.height);
                    m.SetColor("_Color", mainColor);
                    m.SetVector("_LightDir", lightDirInObject);
                }
			}
		}
		
		protected override void Update()
        {
            base.Update();
            o2.transform.localRotation = rotAnim.Update(Time.deltaTime);

            UpdateMaterial();
        }
        public override bool IsReady
        {
            // Ready only after both meshes and the texture have arrived; a failed or dropped
            // callback keeps it false.
            get { return countLoaded == 3; } protected set {}
        }
        public override void LoadResources()
        {
            // Runs only from the unloaded state (-1); calls made while loading or after loading do
            // nothing.
            if (countLoaded < 0)
            {
                countLoaded = 0;
                // Captured by the callbacks below, so they can tell whether they still belong to
                // the current load.
                int load = ++loadNumber;
                // True only in the OSX editor, where raw data under "PlanetsUpgrade" is read
                // instead of files in the store directory.
                bool isEditorMode = Application.platform == RuntimePlatform.OSXEditor;
                
				string storePath = @"SWStore.PlanetsUpgrade";
				string path = "PlanetsUpgrade";
                string dirPath = isEditorMode ? path : Path.Combine(StoreEntry.StorageDirName, storePath);
                LODResourceSourceTypes sourceType = isEditorMode ? LODResourceSourceTypes.RawData : LODResourceSourceTypes.File;
				
				// Meshes are named after the solar object plus "0" for o1 and "1" for o2.
				LODResourceLoader.MainLoader.EnqueueLoadMeshAsync(Path.Combine(dirPath, Path.Combine("Interiors", solarObject.name+"0")), null, delegate(LODMesh meshRes) 
				{
				    // Callbacks that arrive after UnloadResources (countLoaded reset to -1), that
				    // belong to an earlier load or that carry a failed load are dropped, so the
				    // count never reaches 3 from stale data.
				    if (countLoaded < 0 || load != loadNumber || meshRes == null) return;

					mesh1 = meshRes;
					o1.GetComponent<MeshFilter>().mesh = meshRes.Asset; 
                    ++countLoaded;
				}, sourceType);
				
				LODResourceLoader.MainLoader.EnqueueLoadMeshAsync(Path.Combine(dirPath, Path.Combine("Interiors", solarObject.name+"1")), null, delegate(LODMesh meshRes) 
				{
                    if (countLoaded < 0 || load != loadNumber || meshRes == null) return;

					mesh2 = meshRes;
					o2.GetComponent<MeshFilter>().mesh = meshRes.Asset;
                    ++countLoaded;
				}, sourceType);
				
				LODResourceLoader.MainLoader.LoadTextureAsync(Path.Combine(dirPath, Path.Combine("Interiors/Textures", solarObject.name)), null, delegate(LODTexture textureRes) 
				{ 
                    if (countLoaded < 0 || load != loadNumber || textureRes == null) return;
					
					tex1 = textureRes;
					// Material slot 1 of both models takes the texture, so each renderer needs at
					// least two materials; o1 also fills slot 2 when it has one.
					o1.renderer.materials[1].mainTexture = textureRes.Asset; 
					o2.renderer.materials[1].mainTexture = textureRes.Asset;
					
					if (o1.renderer.materials.Length > 2)
					{
						o1.renderer.materials[2].mainTexture = textureRes.Asset; 
					}

                    ++countLoaded;
				}, sourceType); 			
            }
        }
        public override void UnloadResources()
        {
            // Resetting to -1 makes IsReady false and makes pending callbacks drop their results.
            // The next LoadResources bumps loadNumber.
            countLoaded = -1;

            mesh1 = null;
            mesh2 = null;
            tex1 = null;
            tex2 = null;            
        }

        public override void UpdateTransformation(Matrix4x4 mvp)
        {
            UpdateTransformation();
        }
		
		protected override void UpdateTransformation()
        {
            // The texture offset follows o2's yaw: a yaw of 100° gives -0.278, so the texture
            // turns with the model.
            float offset = o2.transform.localRotation.eulerAngles.y / -360.0f;
            o2.renderer.materials[0].mainTextureOffset = new Vector2(offset, 0);

            if(hasEffect == true)
            {
				float timeScale  = 0.3f;
				double timeOffset = Time.timeSinceLevelLoad / 20.0d;
				// IEEERemainder keeps dtime within [-0.5, 0.5]. For example, 50 s gives 0.3·2.5 =
				// 0.75, and 0.75 − 1 = -0.25. The L and R detail textures scroll in opposite
				// directions.
				float dtime      = (float)System.Math.IEEERemainder(timeScale * timeOffset, 1);

                o2.renderer.materials[0].SetTextureOffset("_DetailLTex", new Vector2(offset + dtime, 0));
                o2.renderer.materials[0].SetTextureOffset("_DetailRTex", new Vector2(offset - dtime, 0));

                o1.renderer.materials[0].SetTextureOffset("_DetailLTex", new Vector2(dtime, 0));
                o1.renderer.materials[0].SetTextureOffset("_DetailRTex", new Vector2(-dtime, 0));
            }
						
			float cloudsScale  = 0.07f;
			double cloudsOffset = Time.timeSinceLevelLoad / 20.0d;
			// Clouds drift more slowly: after 100 s, 0.07·5 = 0.35.
			float cloudsDtime  = (float)System.Math.IEEERemainder(cloudsScale * cloudsOffset, 1);

            o2.renderer.materials[0].SetTextureOffset("_CloudsTex", new Vector2(offset + cloudsDtime, 0));
            o1.renderer.materials[0].SetTextureOffset("_CloudsTex", new Vector2(cloudsDtime, 0));
						
			MeshRenderer[] renderers = gameObject.GetComponentsInChildren<MeshRenderer>(); 
			foreach(MeshRenderer r in renderers)
            {
				// mvp1 is recomputed for each child renderer from its own transform and then set
				// on every one of its materials.
				BaseBody.CalculateMatrix(ref mvp1, solarObject, r.gameObject.transform, Vector3D.zero, false);
				foreach(Material m in r.materials)
				{
					m.SetMatrix("mvp1", mvp1);					
				}
			}
        }
    }
}
