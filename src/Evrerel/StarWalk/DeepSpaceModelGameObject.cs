/*
 * Draws a deep-space object as a mesh whose point scale, viewer-relative rotation and colour are
 * pushed to the material every frame from the object's on-screen size. The public
 * brightnessCorrection field scales only the body brightness, so a subclass can set it before
 * calling base Update.
 */
using UnityEngine;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
	public class DeepSpaceModelGameObject : DeepSpaceGameObject
	{
		public MeshFilter meshFilter;
		public float pointSize = 18.0f;
		public float fadeSizeRate = 4.0f;
		public float brightnessCorrection = 1.0f;

		protected LODMesh lodMesh;

		protected override void Start()
		{
			base.Start();
			// The scale is doubled after base start logic has run.
			transform.localScale *= 2.0f;
			renderer.material.SetFloat("_MinScale", StarsScript.MinRadius);
			renderer.material.SetMatrix("_Rotation", Matrix4x4.identity);
		}

		protected override void Update()
		{
			base.Update();

			SkyCore.UpdateMatrix(ref mvp1, Vector3D.zero, transform.localToWorldMatrix, 0.5, 1.0);
			UpdateTransform(renderer);

			float factRes = (dso.PixelSize - (fadePointColorRate + 1) * dso.MinPixelSize) / dso.MinPixelSize;

			// The point scale grows from zero to full over fadeSizeRate units of factRes; e.g.
			// factRes 2 with rate 4 gives half of pointSize.
			float pointSizeCorrection = Mathf.Clamp01(factRes / fadeSizeRate);
			renderer.material.SetFloat("_Scale", pointSizeCorrection * pointSize * Utils.PixelScale(1));

			// Rotation relative to the viewer, so the shader sees the mesh as oriented on screen.
			QuaternionD rotation = QuaternionD.Inverse(SkyCore.skyViewer.Rotation) * (QuaternionD)transform.rotation;
			renderer.material.SetMatrix("_Rotation", Matrix4x4.TRS(Vector3.zero, (Quaternion)rotation, Vector3.one));

			// This local shadows the public field, which is reached through this. only in the
			// final multiplication.
			float brightnessCorrection = Mathf.Clamp01(factRes / fadeColorRate);
			brightnessCorrection *= bodyOpacity;
			bool isBusy = SkyCore.IsBusy(dso);
			float pointBrightness = (isBusy ? 1.0f : Mathf.Clamp01((factRes + fadePointColorRate) / fadePointColorRate)) - brightnessCorrection;
			UpdateColor(color, pointBrightness, brightnessCorrection * this.brightnessCorrection);
		}
	}
}
