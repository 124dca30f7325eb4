/*
 * Adds mission objects around a body when this surface is enabled and removes them when it is
 * disabled. Trajectories are drawn for the missions unless the info camera is animating.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
	public class MissionsSurface : BaseSurface
	{
		public override void OnEnableSurface()
		{
			Debug.Log("OnEnableMissionsSurface: " + this.solarObject.name);
			
			// The mission list is filled only when empty, so one already filled is reused.
			if(SkyCore.objects.missionObjects.Count == 0)
			{
				SkyCore.objects.FillMissionObjects(this.solarObject);
			}
			
			SkyObject sel = SkyCore.selection.GetSelectedObject;
			
			foreach(MissionSolarObject mission in SkyCore.objects.missionObjects)
			{
				// A mission whose tag matches the selected object's is skipped. The Exists check
				// keeps a mission from getting a second game object.
				if(sel == null || sel.tag != mission.tag)
				{
					if(SkyCore.solar.gameObjects.Exists(x => x.solarObject == mission) == false)
						SkyCore.solar.gameObjects.Add(SkyCore.solar.CreateSolarGameObject(mission));
				}
			}
			
			Debug.Log("OnEnableMissionsSurface: FillMissionObjects result = " + SkyCore.objects.missionObjects.Count);
			
			if(SkyCore.infoCamera.IsAnimating == false)
			{
				foreach(MissionSolarObject mission in SkyCore.objects.missionObjects)
				{
					SkyCore.ShowTrajectory(mission, SkyCore.navigator.JD);
				}
			}				
		}
		
		public override void OnDisableSurface()
		{
			Debug.Log("OnDisableMissionsSurface: " + this.solarObject.name);
			
			SkyObject sel = SkyCore.selection.GetSelectedObject;
			
			// Skipped when the surface's own object is a mission. Otherwise every mission game
			// object is destroyed, its trajectory hidden, the selection cleared if it was that
			// mission, and the list emptied.
			if(solarObject.type != SkyObjectType.Mission)
			{
				if(SkyCore.objects.missionObjects.Count != 0)
				{
	                Debug.Log("Remove Missions");
	                SkyCore.solar.gameObjects.RemoveAll(delegate(SolarGameObject gameObj)
					{
						if(gameObj && gameObj.solarObject.type == SkyObjectType.Mission)
                        {
							Destroy(gameObj.gameObject);
							SkyCore.HideTrajectory(gameObj.solarObject);
							if(sel == gameObj.solarObject) SkyCore.selection.Unselect();
							return true;
						}
						return false;
					}); 
					
					SkyCore.objects.ClearMissionObjects(this.solarObject);
				}
			}
		}
		protected override void UpdateTransformation() { }
        public override bool IsReady
        {
            // No resources to load, so the surface is always ready.
            get { return true; } protected set {}
        }
	}
}
