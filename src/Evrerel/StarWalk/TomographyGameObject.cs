/*
 * Shows a deep sky object's tomography render while info mode is on, cross-fading it with the
 * object's ordinary image. Entering info mode starts an asynchronous asset bundle load.
 * CheckInfoBody then steps frame by frame through configuring the tomography camera, waiting until
 * it reports ready and showing infoBody; on leaving info mode it fades out and releases
 * everything. fade drives the cross-fade in UpdateColor, and Rotate feeds the camera material's
 * rotation matrix.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Lib;

namespace Evrerel.StarWalk {
	
	public class TomographyGameObject : DeepSpaceImageGameObject {
		
		private LODMaterial lodMaterial;
		private LODMesh lodMesh;
		
		private bool lastIsInfoMode;
		public DSONebulaInfo info;
		public TomographyCamera tomographyCamera;
		public GameObject infoBody;
		public RenderTexture renderTexture;
		
		Quaternion tomographyRotation;
		
		bool showTomography;
		public float fade; // 0..1
		
		
		protected override void Start() {
			base.Start();
		}
		
		protected override void Update() {
			
			// This runs before CheckInfoBody, so a change to showTomography moves fade from the
			// next frame on.
			MathEx.go_to(ref fade, showTomography ? 1f : 0f, Time.deltaTime / 2f);
			if(FeatureAvailability.SupportTomography) {
				CheckInfoBody();
			}
			
			base.Update();
			if(infoBody.gameObject.activeSelf) {
				// infoBody gets its own mvp1 with near 0.5 and far 1.0, computed after
				// base.Update.
				SkyCore.UpdateMatrix(ref mvp1, Vector3D.zero, infoBody.transform.localToWorldMatrix, 0.5, 1.0);
				UpdateTransform(infoBody.renderer);
				UpdateTomographyRotation();
			}
		}
		
		public override void Rotate(QuaternionD rotation) {
			if(info != null) {
				// Stores the rotation relative to this object's own transform, with the nebula's
				// base rotation removed through its conjugate; it is ignored until info is loaded.
				tomographyRotation = Quaternion.Inverse(transform.rotation) * (Quaternion)rotation * 
					Mathfx.Conjugate(info.BaseRotation);
			}
		}
		
		private void UpdateTomographyRotation() {
			Matrix4x4 modelRotation = Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(tomographyRotation), Vector3.one);
			tomographyCamera.material.SetMatrix("_Rotation", modelRotation);
		}
		
		void CheckInfoBody() {
			// Loading starts only on the transition into info mode, not every frame.
			if(States.isInfoMode != lastIsInfoMode) {
				lastIsInfoMode = States.isInfoMode;
				if(States.isInfoMode) {
					LoadInfoResources();
				}
			}
			
			// First stage: resources have arrived but the camera is still inactive, so a fresh
			// render texture is made and the camera is activated, with isReady cleared here and
			// awaited below.
			if(States.isInfoMode && lodMaterial != null && !tomographyCamera.gameObject.activeSelf) {
				if(info == null) {
					info = ObjectsDB.GetDSONebulaInfo(dso.id);
				}
				
				tomographyRotation = Mathfx.Conjugate(info.BaseRotation);
				
                // The side is 256 with full texture support and 128 otherwise, with no depth
                // buffer.
                int size = FeatureAvailability.SupportFullTomographyTexture ? 256 : 128;                 
                 	
                renderTexture = new RenderTexture(size, size, 0); 
				
				tomographyCamera.material = lodMaterial.Asset;
				tomographyCamera.mesh = lodMesh.Asset;
				tomographyCamera.renderTexture = renderTexture;
				tomographyCamera.isReady = false;
				// With the full grid the fade value is halved, so info.fade 0.8 becomes 0.4.
				tomographyCamera.material.SetFloat("_Fade", FeatureAvailability.SupportFullTomographyGrid ? info.fade / 2f : info.fade);
				UpdateTomographyRotation();
				tomographyCamera.gameObject.SetActive(true);
			}
			
			// Second stage: once the camera is ready, infoBody is shown with the rendered texture.
			// It starts fully transparent so that UpdateColor can fade it in.
			if(States.isInfoMode && lodMaterial != null && tomographyCamera.gameObject.activeSelf 
				&& !infoBody.gameObject.activeSelf && tomographyCamera.isReady) {
				
				infoBody.renderer.material.SetTexture("_MainTex", renderTexture);
				
				infoBody.transform.localScale = Vector3.one * info.scale;
				infoBody.transform.position = info.position;
				
				infoBody.renderer.material.SetColor("_Color", Color.clear);
				infoBody.gameObject.SetActive(true);
				
				showTomography = true;
			}
			
			// Leaving info mode turns the fade target back to zero; cleanup waits until fade
			// reaches zero.
			if(!States.isInfoMode && fade != 0 && showTomography) {
				showTomography = false;
			}
			
			// Once fully faded, destroys the render texture and drops every reference so the next
			// info mode entry reloads and rebuilds from scratch.
			if(!States.isInfoMode && fade == 0 && !showTomography) {
				lodMaterial = null;
				lodMesh = null;
				infoBody.gameObject.SetActive(false);
				infoBody.renderer.material.SetTexture("_MainTex", null);
					
				tomographyCamera.gameObject.SetActive(false);
				tomographyCamera.material = null;
				tomographyCamera.mesh = null;
				tomographyCamera.renderTexture = null;
				
				if(renderTexture != null)
					Destroy(renderTexture);
				renderTexture = null;
			}
		}
		
		public override void UpdateColor(Color color, float pointAlpha, float bodyAlpha) {
			base.UpdateColor(color, pointAlpha, bodyAlpha);
			if(lodMaterial != null && tomographyCamera.gameObject.activeSelf) {
				tomographyCamera.material.SetColor("_Color", color);
				// Cross-fade: at fade 0.25 infoBody gets alpha 0.25 times color, and once the
				// camera is ready the ordinary image gets 0.75.
				infoBody.renderer.material.SetColor("_Color", new Color(1, 1, 1, fade) * color);
				if(tomographyCamera.isReady) {
					renderer.material.SetColor("_Color", new Color(1, 1, 1, 1 - fade) * color);
				}
			}
		}
		
		private void LoadInfoResources() {				
			// Only the macOS editor reads bundles from the streaming assets path; every other
			// platform reads from the store's storage directory.
			bool isEditor = Application.platform == RuntimePlatform.OSXEditor;
			
			string baseBundlesPath = isEditor ? Utils.StreamingAssetBundlePath : 
				Path.Combine(StoreEntry.StorageDir(), "SWStore.DSO");
			
			// The texture bundle is chosen by object name, while the mesh bundle is shared: Grid
			// or GridFull.
			string mainAssetBundleId = Path.Combine("DSOTomography/Main", dso.name);
			string meshAssetBundleId = Path.Combine("DSOTomography/Mesh", "Grid" + 
				(FeatureAvailability.SupportFullTomographyGrid ? "Full" : string.Empty));
				
			string modelBundleId = "TomographyModel";
			
			Dictionary<string, LODMaterialTextureLoadParams> matTextureBundleIds = 
			new Dictionary<string, LODMaterialTextureLoadParams>();
			
			LODResourceLoadParams meshLoadParams;
			LODResourceSourceTypes sourceType = LODResourceSourceTypes.LocalAssetBundle;
			
			matTextureBundleIds["Main"] = new LODMaterialTextureLoadParams() {
				LocalAssetBundlePath = Path.Combine(baseBundlesPath, mainAssetBundleId),
			};	
			
			meshLoadParams = new LODResourceLoadParams() {
				LocalAssetBundlePath = Path.Combine(baseBundlesPath, meshAssetBundleId),
			};
			
			LODResourceLoader.MainLoader.EnqueueLoadMeshAndMaterialAsyncWithParams(
				modelBundleId,
			    sourceType,
			    meshLoadParams,
			    matTextureBundleIds, (meshRes, matRes) => {
					// Results are kept only if both loads succeeded, point still exists and info
					// mode is still on. Otherwise they are dropped, and the next entry into info
					// mode loads again.
					if(matRes != null && meshRes != null &&
						point != null && States.isInfoMode) {
						lodMaterial = matRes;
						lodMesh = meshRes;
					}
				});
		}
	}
}
