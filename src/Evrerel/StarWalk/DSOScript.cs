/*
 * Each frame walks every deep-space object, creates a prefab instance for each one that becomes
 * visible, and fades out and then destroys each one that stops being visible. Live instances are
 * kept in a dictionary keyed by object id. A store entry's install state gates the whole process:
 * a change in it destroys all instances, and later frames rebuild them as needed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.StarWalk
{
	public class DSOScript : MonoBehaviour
	{
		/// <summary>
		/// Holds at most one instance per object id; an entry leaves only once its fade-out
		/// completes or on reset.
		/// </summary>
		Dictionary<int, DeepSpaceGameObject> gameObjects = new Dictionary<int, DeepSpaceGameObject>();

		Dictionary<DeepSpaceObject.InfoType, string> prefabMap = new Dictionary<DeepSpaceObject.InfoType, string>()
		{
			{ DeepSpaceObject.InfoType.Globular, "Prefabs/DSO/Globular" },
			{ DeepSpaceObject.InfoType.Galaxy, "Prefabs/DSO/Galaxy" },
			{ DeepSpaceObject.InfoType.NoModel, "Prefabs/DSO/Image" },
			{ DeepSpaceObject.InfoType.Tomography, "Prefabs/DSO/Tomography" },
		};

		string pointPrefabPath = "Prefabs/DSO/Point";

		/// <summary>
		/// Starts true, so Start's first state check resets objects only when the entry is not
		/// installed.
		/// </summary>
		bool _isBought = true;
		public bool IsBought
		{
			get { return _isBought; }
			set
			{
				if (value == _isBought) return;
				_isBought = value;
				ResetObjects();
			}
		}

		void Start()
		{
			// The current state is applied once before subscribing, so the flag is correct before
			// the first Update.
			var storeEntry = StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.DSO");
			HandleStateChanged(storeEntry);
			storeEntry.StateChanged += HandleStateChanged;
		}

		private void HandleStateChanged(StoreEntry obj)
		{
			IsBought = obj.State == StoreItemState.Installed;
		}

		void Update()
		{
			if (!IsBought) return;

			// Pixels per unit of field of view; e.g. height 1000 over field 50 gives 20, which
			// IsVisibleFunc compares with each object's threshold.
			float resolution = SkyCore.skyViewer.Height / SkyCore.skyViewer.FieldOfView;
			int dsoCount = SkyCore.objects.deepSpaceObjects.Count;
			for (int i = 0; i != dsoCount; ++i)
			{
				DeepSpaceObject dso = SkyCore.objects.deepSpaceObjects[i];
				// A busy object is always kept visible; otherwise info mode hides everything, and
				// the cheap direction test runs before the size test.
				bool isObjectVisible = SkyCore.IsBusy(dso) || (!States.isInfoMode && dso.IsFastVisible && dso.IsVisibleFunc(resolution));

				DeepSpaceGameObject dsoGameObject;
				bool hasDsoObject = gameObjects.TryGetValue(dso.id, out dsoGameObject);

				if (isObjectVisible)
				{
					if (!hasDsoObject)
					{
						// The prefab is picked by infoType; every InfoType value has an entry in
						// prefabMap.
						dsoGameObject = CreateDSOGameObject(dso, IsBought ? prefabMap[dso.infoType] : pointPrefabPath);
						gameObjects[dso.id] = dsoGameObject;
					}
                    else
                    {
                        dsoGameObject.ShowVisibily(true);
                    }
				}

				if (!isObjectVisible && hasDsoObject)
				{
					// Called every frame while hidden; it returns true only once the fade
					// finishes, so an object that reappears mid-fade keeps its instance.
					bool hasFullyFaded = dsoGameObject.ShowVisibily(false);
					if (hasFullyFaded)
					{
						gameObjects.Remove(dso.id);
						Destroy(dsoGameObject.gameObject);
					}
				}
			}
		}

		DeepSpaceGameObject CreateDSOGameObject(DeepSpaceObject dso, string prefabPath)
		{
			// The prefab is loaded from Resources by path and must carry a DeepSpaceGameObject
			// component.
			DeepSpaceGameObject dsoGo = (Instantiate(Resources.Load(prefabPath)) as GameObject).GetComponent<DeepSpaceGameObject>();
			dsoGo.name = dso.name;
			dsoGo.dso = dso;
			dsoGo.transform.parent = transform;
			Debug.Log(dso.name + " created");
			return dsoGo;
		}

		/// <summary>
		/// Destroys every live instance and empties the map; visible objects are recreated on the
		/// next Update.
		/// </summary>
		void ResetObjects()
		{
			foreach (DeepSpaceGameObject go in gameObjects.Values)
			{
				Destroy(go.gameObject);
			}
			gameObjects.Clear();
		}
	}
}
