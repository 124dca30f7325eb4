/*
 * Feeds the Moon shader. Before each camera render it sets anti-aliasing, shadow strength and a
 * landing factor. In UpdateMaterial it places Earth's shadow at the Moon's distance, with umbra
 * and penumbra radii derived from Sun, Earth and Moon radii and positions, and sets bump strength
 * from a level-of-detail coefficient.
 */
using UnityEngine;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
	public class MoonSurface : SolidSurface
	{
		Texture2D earthShadowTexture;
		Texture2D gradientTexture;
		
		private void OnWillRenderObject()
        {
			float pixelSize = solarObject.PixelSize;
			// The anti-alias factor runs from 3 to 6 as the Moon fills the camera height.
			float alpha = Mathf.Clamp01 (pixelSize / Camera.current.pixelHeight);
			renderer.material.SetFloat("_AAFactor", Mathf.Lerp(3.0f, 6.0f, alpha));
						
			// Shadow strength falls from 0.2 at infoFade 0 to 0 at infoFade 1.
			float shadowIntensity = Mathf.Lerp(0.2f, 0, SolarScript.infoFade);
			renderer.material.SetVector("_ShadowIntensity", new Vector2(shadowIntensity, 1 - shadowIntensity));
			
			double dist = Vector3D.Distance(solarObject.position, SkyCore.skyViewer.ObserverCameraPosition);
			// 0 at the surface, 0.5 at 1.5 radii from the centre, 1 at 2 radii or more.
			float landing = (float)(dist / solarObject.SurfaceRadius - 1.0).clamp01();
			renderer.material.SetFloat("_Landing", landing);
        }
		
		public override void Init(SolarObject solarObject)
		{
			base.Init (solarObject);
			earthShadowTexture 	  = Resources.Load("Textures/Planets/Sprites/Earth-shadow") as Texture2D;
			gradientTexture    	  = Resources.Load("Textures/Gradient") as Texture2D;
		}
		
		protected override void UpdateMaterial()
		{						
			base.UpdateMaterial();
						
			float alpha = LODCoef();
			
			renderer.material.SetTexture("_ShadowTex", earthShadowTexture);
			renderer.material.SetTexture("_LightTex", gradientTexture);
			renderer.material.SetFloat("_PhaseAlpha", 0.03f);
			renderer.material.SetFloat("_SoftShadow", 2 - alpha);
			renderer.material.SetFloat("_ShiftShadow", 0.5f);
			renderer.material.SetFloat("_Brightness", 1.0f);
			
			SolarObject sun    = SkyCore.objects.sun;
			SolarObject moon   = SkyCore.objects.moon;
            SolarObject earth  = SkyCore.objects.earth;
			
			// fake size
			renderer.material.SetFloat("_FakeSize", (float)(this.solarObject.SurfaceRadius / moon.baseObject.Radius));
			
			float sunRadius   = (float)sun.baseObject.Radius;
			float moonRadius  = (float)moon.baseObject.Radius;
			float earthRadius = (float)earth.baseObject.Radius;
				
			Vector3 posSun    = (Vector3)sun.position;
			Vector3 posEarth  = (Vector3)earth.position;
			Vector3 posMoon   = (Vector3)moon.position;
			
			float d1 = Vector3.Distance(posSun, posEarth); 
			float d2 = Vector3.Distance(posMoon, posEarth);
			
			// Half-angle of the umbra cone. Dx1 is the cone's length from Earth, using the
			// small-angle form radius/angle, and L1 is the cone's radius where the Moon's near
			// side sits.
			float angle1 = Mathf.Asin((sunRadius - earthRadius) / d1);
			float Dx1    = earthRadius / angle1;
            float L1     = Mathf.Abs(Dx1 - (d2 - moonRadius)) * Mathf.Tan(angle1);
			
            // The penumbra widens with the angle from the summed radii, starting at Earth's
            // radius: R1 = earthRadius + d2·tan(r1).
            float r1 = Mathf.Atan((sunRadius + earthRadius) / d1);
            float R1 = earthRadius + d2 * Mathf.Tan(r1);
			
			// A point on the Sun–Earth axis, d2 beyond Earth on the side away from the Sun.
			Vector3 eshadow = posEarth + (posEarth - posSun).normalized * d2;
			
			
			renderer.material.SetVector("_EarthShadowPoint", eshadow);
			renderer.material.SetFloat("_Umbra", L1);
			renderer.material.SetFloat("_Penumbra", R1);
			renderer.material.SetFloat("_UmbraK", 0.6f / L1);
			renderer.material.SetFloat("_PenumbraK", 0.4f / (R1 - L1));
			
			// Squaring softens bump detail at low LOD; _SoftShadow above goes from 2 to 1 over the
			// same range.
			renderer.material.SetFloat("_BumpIntensity", alpha * alpha);
		}
		
		float LODCoef()
		{
			double slopeFactor = System.Math.Tan(SkyCore.skyViewer.TargetFov(solarObject) / 2 * MathEx.degToRad);
			float hUniversal   = SkyCore.skyViewer.UniversalHeight;
			float pixelSize    = SkyUtils.PixelSizeByRadius(hUniversal, slopeFactor, solarObject.SurfaceRadius, SkyCore.infoCamera.TargetDistance(solarObject)); 
			
			float lowestLOD   = 2;
			// log2(2·pixelSize) − 6, clamped to [2, MAX_LODS] and normalised to [0, 1]. For
			// example, 32 px gives 0, which clamps to 2 and returns 0.
			float alpha       = Mathf.Log(pixelSize * 2, 2) - 6;
			alpha             = Mathf.Clamp(alpha, lowestLOD, MAX_LODS);
			alpha             = (alpha - lowestLOD) / (MAX_LODS - lowestLOD);
			return alpha;						
		}
	}
}
