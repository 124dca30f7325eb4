/*
 * Shows the device camera feed on a screen-filling quad behind the scene. Awake builds a
 * four-vertex quad whose corners stay at the origin until a feed exists. Setting Opened to true
 * asks for webcam permission, starts a WebCamTexture on a back-facing camera (or the first
 * device), puts it on the material and activates the camera and this object. Update then resizes
 * and rotates the quad every frame. Closing the feed, or any application pause, stops the texture
 * and hides both objects.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
	public class RealityPlane : MonoBehaviour
	{
		public Camera realityCamera;

		private WebCamDevice[] devices;
		private string deviceName;
		private WebCamTexture wct;
		private MeshFilter meshFilter;
		private PanelManager panelManager;

		private void Awake()
		{
			var renderer = gameObject.GetComponent<MeshRenderer>();
			if (renderer == null)
			{
				renderer = gameObject.AddComponent<MeshRenderer>();
			}

			meshFilter = gameObject.GetComponent<MeshFilter>();
			if (meshFilter == null)
			{
				meshFilter = gameObject.AddComponent<MeshFilter>();
			}

			if (meshFilter.sharedMesh == null)
			{
				meshFilter.sharedMesh = new Mesh();
			}

			// Corner order matches the uv array: 0 bottom-left, 1 top-left, 2 bottom-right, 3
			// top-right.
			meshFilter.sharedMesh.vertices = new[]
			{
				new Vector3(),
				new Vector3(),
				new Vector3(),
				new Vector3(),
			};
			meshFilter.sharedMesh.uv = new[]
			{
				new Vector2(0, 0),
				new Vector2(0, 1),
				new Vector2(1, 0),
				new Vector2(1, 1),
			};
			meshFilter.sharedMesh.normals = new[]
			{
				-Vector3.forward,
				-Vector3.forward,
				-Vector3.forward,
				-Vector3.forward,
			};
			meshFilter.sharedMesh.triangles = new[] { 0, 1, 2, 2, 1, 3, };
			meshFilter.sharedMesh.RecalculateBounds();

			GetComponent<Renderer>().material = Resources.Load("Materials/SimpleColored") as Material;
		}

		/// <summary>
		/// Reads true only while a WebCamTexture exists.
		/// </summary>
		public bool Opened
		{
			get
			{
				return wct != null;
			}

			set
			{
				if (value)
				{
					Application.RequestUserAuthorization(UserAuthorization.WebCam);

					// If permission is not granted at the moment of this check, only the alert is
					// shown and no texture is created.
					if (Application.HasUserAuthorization(UserAuthorization.WebCam))
					{
						devices = WebCamTexture.devices;
						if (devices.Length == 0)
						{
							ShowAlert();
							return;
						}
						deviceName = devices[0].name;
						// The first non-front-facing device wins; with none, devices[0] is kept.
						foreach (WebCamDevice device in devices)
						{
							if (!device.isFrontFacing)
							{ //Back camera
								deviceName = device.name;
								break;
							}
						}
						// Other code reads wct.width and wct.height rather than this requested
						// 1280x720.
						wct = new WebCamTexture(deviceName, 1280, 720);
						Debug.Log(deviceName);
						wct.Play();
						GetComponent<Renderer>().material.mainTexture = wct;
						realityCamera.gameObject.SetActive(true);
						gameObject.SetActive(true);
						UpdateState();
					}
					else
					{
						ShowAlert();
					}
				}
				else
				{
					if (wct != null)
					{
						wct.Stop();
						wct = null;
					}

					GetComponent<Renderer>().material.mainTexture = null;
					realityCamera.gameObject.SetActive(false);
					gameObject.SetActive(false);
				}
			}
		}

		private void ShowAlert()
		{
			if(null==panelManager) panelManager = GameObject.Find("/PanelManager").GetComponent<PanelManager>();
			panelManager.ShowAlertOk(null, Localization.Localize("CameraUnavaliableText"), null);
		}
		
		private void Update()
		{
			UpdateState();
		}
		
		private void OnApplicationPause(bool pause)
		{
			// Runs on both pausing and resuming, so the feed must be reopened by setting Opened
			// again.
			Opened = false;
		}

		private Vector3[] ScreenQuad()
		{
			float smallInputSize = Mathf.Min(wct.width, wct.height);
			float bigInputSize = Mathf.Max(wct.width, wct.height);

			float smallScreenSize = Mathf.Min(Screen.width, Screen.height);
			float bigScreenSize = Mathf.Max(Screen.width, Screen.height);

			// Takes the larger of the two fit ratios so the quad covers the screen. For a 1280x720
			// feed on a 2400x1080 screen, 1728000 > 1382400 gives scale 1.875, half-sizes 1200 by
			// 675.
			float scale = bigScreenSize * smallInputSize > smallScreenSize * bigInputSize ? bigScreenSize / bigInputSize : smallScreenSize / smallInputSize;
			float width = wct.width * scale / 2;
			float height = wct.height * scale / 2;
			return new[]
			{
				new Vector3(-width, -height, 0),
				new Vector3(-width,  height, 0),
				new Vector3( width, -height, 0),
				new Vector3( width,  height, 0),
			};
		}

		private float CameraAngle
		{
			get
			{
				return wct.videoRotationAngle;
			}
		}

		private void UpdateState()
		{
			// Makes one world unit equal one pixel, matching ScreenQuad's pixel sizes.
			realityCamera.orthographicSize = Screen.height / 2.0f;
			if (wct != null)
			{
				var angle = CameraAngle;
				meshFilter.sharedMesh.vertices = ScreenQuad();
				// Turns the quad against the feed's reported rotation so the image appears
				// upright.
				transform.rotation = Quaternion.AngleAxis(-angle, Vector3.forward);
			}
		}
	}
}
