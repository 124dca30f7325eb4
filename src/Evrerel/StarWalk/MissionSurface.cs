/*
 * Loads a mission's model prefab from a path built from the parent body's name and the mission's
 * ModelTag. Each frame it lights and shades every material under this transform relative to the
 * Sun and the parent body.
 */
using UnityEngine;
using System.IO;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
	public class MissionSurface : PrefabSurface
	{
		public Vector2 shadowIntensityOnDarkSide  = new Vector2(0.5f, 0.5f);
		public Vector2 shadowIntensityOnLightSide = new Vector2(0.2f, 0.8f);
		
		protected override void ConfigureLoader()
		{
			prefabLoader.LoadingComplete = this.LoadingComplete;
			
			bool isEditorMode = Application.platform == RuntimePlatform.OSXEditor; 
			string storePath = @"SWStore.PlanetsUpgrade";
			string path = "PlanetsUpgrade";
            string dirPath = isEditorMode ? path : Path.Combine(StoreEntry.StorageDirName, storePath);
            LODResourceSourceTypes sourceType = isEditorMode ? LODResourceSourceTypes.RawData : LODResourceSourceTypes.File;
			
			MissionSolarObject mission = (solarObject as MissionSolarObject);
			
			// Appends parent name and ModelTag to the loader's existing sourcePath. The cast above
			// must succeed, otherwise mission is null and this line throws.
			prefabLoader.sourcePath = Path.Combine(dirPath, Path.Combine(prefabLoader.sourcePath, Path.Combine(solarObject.baseObject.parent.Name, mission.ModelTag)));
			prefabLoader.sourceType = sourceType;
		}
		
		protected override void UpdateMaterial()
        {
			Vector3D sunPos  = SkyCore.navigator.Sun.position;
			Vector3D objPos  = solarObject.position;
			
            Vector3D normSun = (sunPos - objPos).normalized;
			Vector3 inverseLight = transform.InverseTransformDirection((Vector3)normSun);
            Utils.UpdateMaterialRecursively(this.transform, delegate (Material x)
            {
				x.SetVector("_LightDir", inverseLight);
            });
			
			Color finalColor = mainColor;
			finalColor.a *= opacity * solarObject.InfoAnimationAlpha;
			UpdateColors(finalColor);
			
			// shadowSun is the direction from the parent body to this object. Its dot product with
			// the object-to-Sun direction is 1 when the object lies between parent and Sun, and -1
			// when it lies behind the parent.
			Vector3D shadowSun = (objPos - solarObject.baseObject.parent.GetPosition(SkyCore.navigator)).normalized;
			
			double shadowIntensity = Vector3D.Dot(normSun, shadowSun);
			
			// The dot product maps through 0.5+dot, clamped: -1 gives the dark-side values, 0
			// gives the midpoint and 1 gives the light-side values.
			Vector2 shadow = Vector2.Lerp(shadowIntensityOnDarkSide, shadowIntensityOnLightSide, (float)(0.5 + shadowIntensity).clamp01());
			
            Utils.UpdateMaterialRecursively(this.transform, delegate (Material x)
            {
				x.SetVector("_ShadowIntensity", shadow);
            });
        }		
	}
}
