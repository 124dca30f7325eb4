/*
 * Renders a deep-space object as a flat image whose colour and alpha textures load asynchronously
 * from an asset bundle, after a custom shader is swapped in. Each frame it blends a point into the
 * image as the object's on-screen size grows. It also dims the image as the field of view widens,
 * but only once the main texture exists. Textures reach the material only after both loads have
 * finished.
 */
using System.IO;
using UnityEngine;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
	public class DeepSpaceImageGameObject : DeepSpaceGameObject
	{
		/// <summary>
		/// Field-of-view dimming: (fov − 40) / 40, clamped to 0..0.7, is taken off brightness; fov
		/// 60 gives 0.5 and fov 80 clamps to 0.7, leaving 0.3.
		/// </summary>
		public float fadeFovRate = 40.0f;
		public float fadeFovMax = 0.7f;

		protected LODTexture lodTexture;
		protected LODTexture lodAlphaTexture;

		protected override void Start()
		{
			var shader = Resources.Load("Shaders/ProjColorDeepTextureAlpha") as Shader;
			renderer.material.shader = shader;
			base.Start();
		}

		protected override void Update()
		{
			base.Update();

			SkyCore.UpdateMatrix(ref mvp1, Vector3D.zero, transform.localToWorldMatrix, 0.5, 1.0);
			UpdateTransform(renderer);

			// factRes counts MinPixelSize units beyond (fadePointColorRate + 1) × MinPixelSize;
			// e.g. PixelSize 100, MinPixelSize 20 and a rate of 1 give (100 − 40) / 20 = 3.
			float factRes = (dso.PixelSize - (fadePointColorRate + 1) * dso.MinPixelSize) / dso.MinPixelSize;
			float brightnessCorrection = Mathf.Clamp01(factRes / fadeColorRate);
			brightnessCorrection *= bodyOpacity;
			bool isBusy = SkyCore.IsBusy(dso);
			// The point fades as the body brightens, because the body share is subtracted; a busy
			// object starts the point from full brightness.
			float pointBrightness = (isBusy ? 1.0f : Mathf.Clamp01((factRes + fadePointColorRate) / fadePointColorRate)) - brightnessCorrection;

			// Until the main texture has loaded, no field-of-view dimming is applied.
			float fovBrightnessCorrection = lodTexture == null ? 1.0f : 1.0f - Mathf.Clamp((SkyCore.skyViewer.UniversalFieldOfView - fadeFovRate) / fadeFovRate, 0.0f, fadeFovMax);
			UpdateColor(color, pointBrightness * fovBrightnessCorrection, brightnessCorrection * fovBrightnessCorrection);
		}

		public override void Rotate(QuaternionD rotation)
		{ }

		protected override void LoadResources()
		{
			var isEditorMode = Application.platform == RuntimePlatform.OSXEditor;
			var assetPath = isEditorMode ? Utils.StreamingAssetBundlePath : Path.Combine(StoreEntry.StorageDir(), "SWStore.DSO");
			var texturePath = Path.Combine(assetPath, Path.Combine("DSO/Main", dso.name));

			var type = LODResourceSourceTypes.LocalAssetBundle;
			var paramsTexture = new LODResourceLoadParams();
			paramsTexture.LocalAssetBundlePath = texturePath;
			// Only the first non-null texture is kept, and the result is dropped when point is
			// null.
			LODResourceLoader.MainLoader.EnqueueLoadTextureAsyncWithParams(type, paramsTexture, (texture) =>
			{
				if (texture != null && lodTexture == null)
				{
					if (point != null)
					{
						lodTexture = texture;
						UpdateTextures();
					}
				}
			});

			var texturePathAlpha = Path.Combine(assetPath, Path.Combine("DSO/Alpha", dso.name));
			var paramsTextureAlpha = new LODResourceLoadParams();
			paramsTextureAlpha.LocalAssetBundlePath = texturePathAlpha;
			LODResourceLoader.MainLoader.EnqueueLoadTextureAsyncWithParams(type, paramsTextureAlpha, (texture) =>
			{
				if (texture != null && lodAlphaTexture == null)
				{
					if (point != null)
					{
						lodAlphaTexture = texture;
						UpdateTextures();
					}
				}
			});
		}

		protected void UpdateTextures()
		{
			// Whichever of the two loads finishes second sets both material textures and signals
			// ResourcesLoaded.
			if (lodTexture != null && lodAlphaTexture != null)
			{
				renderer.material.SetTexture("_MainTex", lodTexture.Asset);
				renderer.material.SetTexture("_AlphaTex", lodAlphaTexture.Asset);
				ResourcesLoaded();
			}
		}
	}
}
