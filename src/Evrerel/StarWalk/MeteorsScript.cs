using UnityEngine;
using Evrerel.Lib;
using Evrerel.Space.Planets.Celestia;
using System.Collections;
using System.Collections.Generic;

namespace Evrerel.StarWalk
{
	/// <summary>
	/// Drives meteor-shower streaks: decides each frame which showers are active, spawns and
	/// animates their lights, and recycles finished lights through per-kind pools.
	/// </summary>
	public class MeteorsScript : MonoBehaviour
	{
		// To make stretch coef independend of trajectory's length.
		public static readonly float BIG_METEOR_TRAJECTORY_STRETCH = 100;

		const float FACTOR = 1024f;
		const int CACHE_MAX_SIZE = 30;

		public int limit;
		public float trajectoryOffsetCoef;
		public float lineWidth;
		public float stretchCoef;

		public float maxAngleSimpleMeteor;
		public float minTimeSimpleMeteor;
		public float maxTimeSimpleMeteor;
		public float fadeTimeSimpleMeteor;

		public float minAngleBigMeteor;
		public float maxAngleBigMeteor;
		public float maxPauseTimeBigMeteor;
		public float minTimeBigMeteor;
		public float maxTimeBigMeteor;
		public float fadeTimeBigMeteor;

		public GameObject simpleMeteorLightPrefab;
		public GameObject bigMeteorLightPrefab;

		SelectionScript selection;
		Color baseColor;
		Quaternion navLookRot;
		Quaternion invNavLookRot;
		Queue<BaseMeteorLightScript> cachedSimpleMeteorLights;
		Queue<BaseMeteorLightScript> cachedBigMeteorLights;
		Dictionary<Meteor.Light, BaseMeteorLightScript> lightToMeteorLight;
		Dictionary<Meteor, Meteor.Light> meteorToBigMeteorLight;
		Dictionary<Meteor, float> meteorToBigMeteorPauseTime;

		void Start()
		{
			selection = SkyCore.selection;
			var meteorsStoreEntry = StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.ExtSS");
			StoreChanged(meteorsStoreEntry);
			meteorsStoreEntry.StateChanged += StoreChanged;
			cachedSimpleMeteorLights = new Queue<BaseMeteorLightScript>(CACHE_MAX_SIZE);
			cachedBigMeteorLights = new Queue<BaseMeteorLightScript>();
			lightToMeteorLight = new Dictionary<Meteor.Light, BaseMeteorLightScript>();
			meteorToBigMeteorLight = new Dictionary<Meteor, Meteor.Light>();
			meteorToBigMeteorPauseTime = new Dictionary<Meteor, float>();
		}

		void StoreChanged(StoreEntry obj)
		{
			if(obj.State != StoreItemState.StoreItemBought &&
			   selection.GetSelectedObject != null &&
			   selection.GetSelectedObject.type == SkyObjectType.MeteorShower)
			{
				selection.Unselect();
			}
			
			// The effect object stays active unless the item is in the Stored state.
			gameObject.SetActive(!(obj.State == StoreItemState.Stored));
		}

		void Update()
		{
			baseColor = Styles.Instance.ColorByKey("object");
			navLookRot = (Quaternion)SkyCore.navigator.LookRotation();
			invNavLookRot = Quaternion.Inverse(navLookRot);
			UpdateVisibility();
		}

		BaseMeteorLightScript CreateMeteorLight(bool isBig)
		{
			var meteorLightGO = Instantiate(isBig ? bigMeteorLightPrefab : simpleMeteorLightPrefab) as GameObject;
			return meteorLightGO.GetComponent<BaseMeteorLightScript>();
		}

		BaseMeteorLightScript GetUnusedMeteorLight(bool isBig)
		{
			BaseMeteorLightScript meteorLight;
			var queue = isBig ? cachedBigMeteorLights : cachedSimpleMeteorLights;
			if(queue.Count > 0)
			{
				meteorLight = queue.Dequeue();
				meteorLight.gameObject.SetActive(true);
				// Reused scripts keep their own Meteor.Light, so the dictionary entry from
				// creation remains valid.
				meteorLight.PrepareForReuse();
			}
			else
			{
				meteorLight = CreateMeteorLight(isBig);
				meteorLight.transform.parent = transform;
				var newLight = new Meteor.Light();
				meteorLight.Light = newLight;
				lightToMeteorLight[newLight] = meteorLight;
			}
			return meteorLight;
		}

		void RecycleMeteorLight(BaseMeteorLightScript meteorLight)
		{
			var isBig = meteorLight is BigMeteorLightScript;
			var queue = isBig ? cachedBigMeteorLights : cachedSimpleMeteorLights;
			if(queue.Count >= CACHE_MAX_SIZE)
			{
				lightToMeteorLight.Remove(meteorLight.Light);
				meteorLight.Light = null;
				meteorLight.transform.parent = null;
				Destroy(meteorLight.gameObject);
			}
			else
			{
				meteorLight.gameObject.SetActive(false);
				queue.Enqueue(meteorLight);
			}
		}

		void UpdateMeteorLight(BaseMeteorLightScript meteorLight)
		{
			meteorLight.LineWidth = lineWidth;
			meteorLight.Color = baseColor;
		}

		void UpdateVisibility()
		{
			var navigator = SkyCore.navigator;
			// Get current year.
			var currentDate = new AstroDate(navigator.JD, 0f);
			var currentYear = (double)new AstroDate(currentDate.year, 1, 1);
			var currentYearNextYear = (double)new AstroDate(currentDate.year + 1, 1, 1);
			var currentYearPrevYear = (double)new AstroDate(currentDate.year - 1, 1, 1);
			for(int i = 0; i != SkyCore.objects.meteorShowers.Count; i++)
			{
				var meteor = SkyCore.objects.meteorShowers[i];
				// Update visibility.
				var startDay = currentYear + meteor.startDay;
				var finishDay = currentYear + meteor.finishDay;
				bool isSelected = selection.GetSelectedObject == meteor || SkyCore.infoCamera.skyObject == meteor;
				if(isSelected)
				{
					meteor.visible = true;
				}
				else
				{
					// Check whether meteor started this year.
					meteor.visible = (startDay <= navigator.JD && finishDay > navigator.JD);
					// If meteor will start next year, check whether it is really started
					// or it is night after the start at the end of the year.
					if(finishDay > currentYearNextYear && !meteor.visible)
					{
						// Also check whether meteor started last year.
						meteor.visible =
							(startDay <= navigator.JD && finishDay > navigator.JD) ||
							(currentYear <= navigator.JD && (currentYearPrevYear + meteor.finishDay + 1) >= navigator.JD);
					}
				}
				// Update lights, counted from the start of the year the shower began in: last year for
				// a shower over New Year that has not begun again this year.
				UpdateLights(startDay > navigator.JD ? currentYearPrevYear : currentYear, ref meteor, isSelected);
			}
		}
		
		void UpdateLights(double currentYear, ref Meteor meteor, bool isSelected)
		{
			if(meteor.lights == null)
			{
				meteor.lights = new List<Meteor.Light>();
			}
			
			Meteor.Light mainLight = null;
			meteorToBigMeteorLight.TryGetValue(meteor, out mainLight);

			// number of maximum light trajectories to show
			float t;
			if(isSelected)
			{
				// special for isSelected - on-off shower light trajectories
				t = 1f;
			}
			else
			{
				// Distance from the start day as a fraction of the shower length, so t is 1 at
				// startDay and falls linearly either side; it can go negative, which the clamp
				// below turns into zero lights.
				t = 1 - Mathf.Abs((float)((SkyCore.navigator.JD - (currentYear + meteor.startDay)) / (meteor.finishDay - meteor.startDay)));
			}
			
			// Rounds to nearest: with limit 10 and t 0.34, 3.4 + 0.5 gives 3 lights.
			int newLength = Mathf.Clamp((int)(limit * t + 0.5f), 0, limit);
			
			// Keeps a single streak for small positive t that would otherwise round down to zero.
			if(t > float.Epsilon && newLength == 0)
			{
				// at least one light
				newLength = 1;
			}
			
			if(!States.Meteors.IsUserOn && !isSelected)
			{
				newLength = 0;
			}
			
			if(meteor.visible)
			{
				// Create meteor lights if needed.
				bool creationNeeded = false;
				bool isBig = false;
				if(meteor.lights.Count < newLength)
				{
					// standard initialization
					creationNeeded = true;
				}
				else
				{
					// at least 1 light exists, checking for other lights animation
					if(newLength == limit && mainLight == null)
					{
						// create big meteor light when it's time
						float currentMeteorPauseTime = 0f;
						// A missing entry reads as zero, so the first fireball of a shower is
						// created at once and a random pause is stored for the next one.
						meteorToBigMeteorPauseTime.TryGetValue(meteor, out currentMeteorPauseTime);
						
						currentMeteorPauseTime -= Time.deltaTime;
						creationNeeded = currentMeteorPauseTime <= 0f;
						if(currentMeteorPauseTime <= 0f)
						{
							currentMeteorPauseTime = Random.Range(0f, maxPauseTimeBigMeteor);
						}
						meteorToBigMeteorPauseTime[meteor] = currentMeteorPauseTime;
						
						isBig = true;
					}
				}

				if(creationNeeded)
				{
					// Compute params for new light.
					var latOffset = 0.0f;
					var lonOffset = 0.0f;
					var fov = 1f;
					if(isBig)
					{
						// big, bright, one in newLength meteor
						latOffset = Random.Range(minAngleBigMeteor, maxAngleBigMeteor) * (Random.Range(0, 2) * 2 - 1) / 15f;
						lonOffset = Random.Range(minAngleBigMeteor, maxAngleBigMeteor) * (Random.Range(0, 2) * 2 - 1);
						t = Random.Range(0f, maxTimeBigMeteor - minTimeBigMeteor) + minTimeBigMeteor;
					}
					else
					{
						// small, dim, other in newLength meteors
						fov = SkyCore.skyViewer.FieldOfView * 0.01f * Utils.PixelScale();
						latOffset = Random.Range(-1f, 1f) * maxAngleSimpleMeteor / 15f;
						lonOffset = Random.Range(-1f, 1f) * maxAngleSimpleMeteor;
						latOffset *= fov;
						lonOffset *= fov;
						t = Random.Range(0, maxTimeSimpleMeteor - minTimeSimpleMeteor) + minTimeSimpleMeteor;
					}

					Vector3 finishPosition;
					Vector3 tailPosition;
					var ra = meteor.ra;
					var dec = meteor.dec;
					finishPosition = (Vector3)(SkyUtils.RaDecToWorld(ra, dec) * FACTOR);

					// We can't just generate RaDec somewhere near given meteor's one, because it will not be correct path
					// Or maybe it will, but as we don't know trajectory shape, such slip can not be optimized(on-the-fly).
					// So we do two local-to-unit-sphere-positions conversions
					tailPosition = (Vector3)(SkyUtils.RaDecToWorld(ra + latOffset, dec + lonOffset) * FACTOR);
					if(isBig)
					{
						// Local rotation for correct stretch.
						finishPosition = invNavLookRot * finishPosition;
						finishPosition = finishPosition.normalized;
						// Stretch meteor top meteors more by stretching local finish point of trajectory.
						var localYSignFinish = Mathf.Sign(finishPosition.y);
						finishPosition *= FACTOR * (1 + (1 - localYSignFinish * finishPosition.y) * BIG_METEOR_TRAJECTORY_STRETCH);
						// Rotating global finish point.
						finishPosition = navLookRot * finishPosition;

						// Same rotation for tail.
						tailPosition = invNavLookRot * tailPosition;
						tailPosition = tailPosition.normalized;
						// Same stretch for tail...
						var localYSignTail = Mathf.Sign(tailPosition.y);
						tailPosition = tailPosition.normalized * FACTOR * (1 + (1 - localYSignTail * tailPosition.y) * BIG_METEOR_TRAJECTORY_STRETCH);
						// ...but only for same hemispheres.
						if(localYSignTail != localYSignFinish)
						{
							tailPosition.y *= -1;
						}
						// Rotating global tail point.
						tailPosition = navLookRot * tailPosition;
					}

					var delta = tailPosition - finishPosition;
					// The visible streak starts part way from the radiant; trajectoryOffsetCoef
					// sets where along finish-to-tail it begins, and the streak then travels
					// toward the tail point.
					var startPosition = finishPosition + delta * trajectoryOffsetCoef;
					var vec = (tailPosition - startPosition);
					var len = vec.magnitude;

					// Cut off segments that are too short.
					if(len > 64 * fov)
					{
						// gather light
						var meteorLight = GetUnusedMeteorLight(isBig);
						var light = meteorLight.Light;
						light.time = t;
						light.speed = len / light.time;
						light.finishPosition = tailPosition;
						// The head is advanced by one frame below so head and tail don't coincide
						// and the first frame draws a visible segment.
						light.startPosition = light.tailPosition = light.headPosition = startPosition;
						light.tailToTargetDelta = (light.finishPosition - light.headPosition).normalized;
						light.headToTargetDelta = light.tailToTargetDelta * stretchCoef;

						// Animate initial position
						var dt = light.speed * Time.deltaTime;
						MathEx.go_to(ref light.headPosition, light.finishPosition, light.headToTargetDelta * dt);
						light.alpha = 1f;

						meteor.lights.Add(light);
						if(isBig)
						{
							mainLight = light;
							meteorToBigMeteorLight[meteor] = mainLight;
						}
					}
				}
			}
			else
			{
				// Not visible, remove dependency.
				meteorToBigMeteorPauseTime.Remove(meteor);
			}
			
			// DO ALWAYS
			// Operate all meteor's light trajectories
			for(var i = 0; i != meteor.lights.Count; i++)
			{
				var light = meteor.lights[i];
				light.time = light.time - Time.deltaTime;

				// No before-fade animations for zero brightness
				if(light.alpha <= 0f)
				{
					// Faded lights are skipped here and removed by RemoveAll below.
					continue;
				}

				// Headings
				var speed = light.speed * Time.deltaTime;
				MathEx.go_to(ref light.tailPosition, light.finishPosition, light.tailToTargetDelta * speed);
				MathEx.go_to(ref light.headPosition, light.finishPosition, light.headToTargetDelta * speed);

				// Fading
				var value = Mathf.Clamp01(light.time / (light == mainLight ? fadeTimeBigMeteor : fadeTimeSimpleMeteor));
				value = value * value * value;
				if(!isSelected)
				{
					value *= States.infoFade;
				}
				light.alpha = value;
				// Every light in meteor.lights was created through GetUnusedMeteorLight, which
				// registered it in lightToMeteorLight, so this lookup finds it.
				UpdateMeteorLight(lightToMeteorLight[light]);
			}

			// If main light finished it's fading, remove dependency.
			if((mainLight != null) && (mainLight.alpha <= 0f))
			{
				meteorToBigMeteorLight.Remove(meteor);
			}

			// Remove unused trajectory.
			if(meteor.lights.Count > 0)
			{
				meteor.lights.RemoveAll(RemoveLightHandler);
			}
		}

		bool RemoveLightHandler(Meteor.Light light)
		{
			var faded = light.alpha <= 0f;
			if(faded)
			{
				// Returns the light to its pool or destroys it when the pool already holds
				// CACHE_MAX_SIZE; the Meteor.Light object stays paired with its script while
				// pooled.
				RecycleMeteorLight(lightToMeteorLight[light]);
			}
			return faded;
		}
	}
}
