/*
 * Builds the shared sky services when the scene wakes, publishes them through static fields, and
 * drives the clock and camera every frame. Awake creates the location manager, gyro-compass,
 * navigator and object catalog, loads saved state, then finds the scene's viewer, interface,
 * selection, solar, satellite and info-camera components by name. Other static members depend on
 * those lookups having run first. Each Update reads the device, moves the Julian date either to
 * real time or by a smoothed and possibly rounded step, keeps the tracked direction at its screen
 * position, and drops faded trajectories. UpdateMatrix builds a double-precision view-projection
 * matrix from the viewer's rotation and field of view.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Evrerel.Lib;
using Evrerel.Space;


namespace Evrerel.StarWalk
{
	public class SkyCore : MonoBehaviour {
		/// <summary>
		/// Shared handles assigned in Awake and read by static members such as IsBusy and
		/// UpdateMatrix; they stay null until this component has awakened.
		/// </summary>
		public static Navigator navigator;  
		public static LocationManager locationManager;
		public static GyroCompassRotation gyroCompass;
		public static Objects objects;
		
		public static float sunIntensity;
		
		public static SkyViewerScript skyViewer;
		public static StarSpotterSwitcher spotterSwitcher;
		public static InterfaceScript interfaceScript;
		public static SelectionScript selection;
		public static SolarScript solar;
		public static SatellitesScript satellites;
		public static InfoCameraScript infoCamera;

		/// <summary>
		/// Navigator look rotation from the previous frame; KeepTrackedDirectionScreenPos applies
		/// the change since then to the viewer.
		/// </summary>
		QuaternionD prevNavigatorRotation = QuaternionD.identity;

    private GooglePlay googlePlay;
    private GameObject googlePlayGameObject;

		private static double _nowJD = AstroConstants.GetNowJD();
		public static double NowJD {get{return _nowJD;}}
		/// <summary>
		/// Per-frame date step read by Update; when it is zero, the smoothed speed and step are
		/// reset to zero instead of decaying.
		/// </summary>
		public static double JDstep = 0;
		
		void Awake () {
			// prevent night shader flickering bug
			Shader.EnableKeyword ("BLUR_OFF");
			Shader.DisableKeyword ("BLUR_ON");			
			
			Dispatcher.EnsureDispatcher ();
			locationManager = new LocationManager ();
			gyroCompass = new GyroCompassRotation();
			navigator = new Navigator();
			navigator.GetObserver().LocationChanged += LocationChanged;
			
			objects = new Objects();
			objects.Fill();

			// States.Load runs before continuousJD is copied from navigator.JD, so the date
			// accumulator starts at the restored date.
			States.Load();
			
			// adjust for time and slider
			continuousJD = navigator.JD;

			DsoAttachments.LoadAttachments();

      googlePlayGameObject = (GameObject) GameObject.Instantiate((GameObject) Resources.Load("Prefabs/Licensing/GooglePlay"));
      googlePlay = googlePlayGameObject.GetComponent<GooglePlay>();
      // The instantiated licensing component is hidden from both the hierarchy and the inspector;
      // Update quits the application if it disappears.
      googlePlay.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
      googlePlay.PublicKey_Modulus_Base64 =
        "YOUR_LICENSE_PUBLIC_KEY_MODULUS";
      googlePlay.PublicKey_Exponent_Base64 = "AQAB";

			// Each lookup throws a null reference if the named object or its component is absent
			// from the scene.
			skyViewer = GameObject.Find("SkyViewer").GetComponent<SkyViewerScript>();
			spotterSwitcher = GameObject.Find("SkyViewer").GetComponent<StarSpotterSwitcher>();
			interfaceScript = GameObject.Find("Interface").GetComponent<InterfaceScript>();
			selection = GameObject.Find("Selection").GetComponent<SelectionScript>();
			solar = GameObject.Find("Sky/Solar").GetComponent<SolarScript>();
			satellites = GameObject.Find("Sky/Satellites").GetComponent<SatellitesScript>();
			infoCamera = GameObject.Find("SkyViewer").GetComponent<InfoCameraScript>();

      // The Santa prefab is created only when the catalog holds a Santa object, and it is parented
      // under this transform.
      if (objects.santa != null) {
        GameObject santa_prefab = Resources.Load("Prefabs/Santa") as GameObject;
        GameObject santa_ = Instantiate(santa_prefab, Vector3.zero, Quaternion.identity) as GameObject;
        santa_.transform.parent = transform;
      }
		}	
		
		void Start () {
			InitRotation();
			Application.targetFrameRate = 60;

			// Start subscribes to location events and requests a fix before placing the camera at
			// the observer's position and look rotation.
			StartLocationManager();	
			gyroCompass.Start();

			skyViewer.ObserverCameraPosition = navigator.GetObserverPosition();
			skyViewer.Rotation = navigator.LookRotation();
		}
		
		float _lastScreenWidth;
		float _lastScreenHeight;
		
		void Update() {			
			UpdateDeviceParams();

      // Checked every frame: quits if the licensing object was destroyed or deactivated, or if its
      // component was disabled.
      if (googlePlayGameObject == null || !googlePlayGameObject.activeInHierarchy || !googlePlay.enabled) {
        Application.Quit();
      }

			// The screen position and navigator rotation are captured before the location, gyro
			// and date updates, so KeepTrackedDirectionScreenPos can compare them with this
			// frame's result.
			ScreenPosKeeper.Remember();
			prevNavigatorRotation = navigator.LookRotation();
			
			locationManager.Update();
			gyroCompass.Update();
			skyViewer.UpdateByGyro();
			
			_nowJD = AstroConstants.GetNowJD();
			
			if (States.isNow)
			{
				quantization = 0;
				filteredJDspeed = 0;
				filteredJDstep = 0;
				continuousJD = NowJD;
				UpdateJD(continuousJD);
			}
			else
			{
				double JDspeed = Math.Abs(interfaceScript.JDspeed);
				// Exponential smoothing with weights 0.8 and 0.2: from 0 at a constant speed of
				// 10, it gives 2, then 3.6, then 4.88.
				filteredJDspeed = (JDspeed == 0 || JDstep == 0)?0: filteredJDspeed*0.8 + JDspeed*0.2;
				filteredJDstep = (JDspeed == 0 || JDstep == 0)?0 : filteredJDstep*0.8 + JDstep*0.2;
				
				const double levelSplit_Second_Day = 1; // seconds
				const double levelSplit_Day_Year = 365.0;//days
				
				// With the target frame rate of 60 set in Start, k1 is about 0.857 and k2 is about
				// 625.7.
				double k1 = Application.targetFrameRate * levelSplit_Second_Day/70;
				double k2 = Application.targetFrameRate * levelSplit_Day_Year/35;
				
				SkyObject tracked = skyViewer.GetTrackedObject;
				bool satelliteTracked = tracked != null && tracked.type == SkyObjectType.Satellite;
				
				// Hysteresis: a faster level is kept until the speed falls below half its entry
				// threshold. At level 1, the speed must drop below about 0.43 to return to
				// continuous time. A tracked satellite always forces continuous time.
				if (quantization == 0 && filteredJDspeed < k1 ||
				    quantization > 0 && filteredJDspeed < k1 / 2 ||
				    satelliteTracked)
				{
					// 1-level
					quantization = 0;
					continuousJD = navigator.JD + filteredJDstep;
					UpdateJD(continuousJD);
				}
				else
				if (quantization <=1 && filteredJDspeed < k2 || quantization > 1 && filteredJDspeed < k2/2)
				{
					// 2-level
					quantization = 1;
					// Day-rounded mode: the accumulator advances by at least a third of a day in
					// the step's direction, and the shown date moves only in whole days. From
					// navigator.JD 100, accumulators of 100.4 and 100.733 give offsets 0 and 1, so
					// the date becomes 101.
					continuousJD += Math.Sign(filteredJDstep) * Math.Max(Math.Abs(filteredJDstep), 1.0/3);
					double offset = Math.Floor(continuousJD - navigator.JD + 0.5);
					UpdateJD(navigator.JD + offset);
				}
				else
				{
					// 3-level
					quantization = 2;
					continuousJD += Math.Sign(filteredJDstep) * Math.Max(Math.Abs(filteredJDstep), 365.0/3);
					// The same rounding in 365-day units, with a minimum advance of 365/3 days.
					double offset = Math.Floor ((continuousJD - navigator.JD) / 365 + 0.5)*365;
					UpdateJD (navigator.JD + offset);
				}
			}

      if (objects.santa != null) {
        objects.santa.Update();
      }
			
			KeepTrackedDirectionScreenPos();
			
			// Faded entries are collected first and removed afterwards, because removing from a
			// dictionary while enumerating it throws.
			List<SkyObject> hidden = new List<SkyObject>();
			foreach (SkyObject obj in trajectories.Keys) {
				Trajectory tr = trajectories[obj];
				tr.Update();
				if (tr.Alpha == 0) {
					hidden.Add(obj);
				}
			}
			foreach (SkyObject obj in hidden) {
				trajectories.Remove(obj);
			}
			
			UpdateNightMode();
		}
		
		void OnApplicationPause(bool pause) {
			// The gyro is reset on both pause and resume; the location is refreshed only on
			// resume, and only when the observer is at the device's own location.
			gyroCompass.Reset();
			if (!pause && States.isHere) {
				locationManager.UpdateLocation();
			}
		}
		
		void UpdateDeviceParams() {
			// The shader global is written only when the screen size changes; because the cached
			// size starts at zero, the first frame always writes it.
			if (_lastScreenWidth != Screen.width || _lastScreenHeight != Screen.height) {
				Shader.SetGlobalVector(
					"_DeviceScreenParams",
					new Vector4(
						Screen.width,
						Screen.height,
						Device.Aspect,
						Utils.PixelScale(1)));
				_lastScreenWidth = Screen.width;
				_lastScreenHeight = Screen.height;
			}
		}
		
		public static bool ProjectionHighQuality {
			get {
				return skyViewer.FieldOfView < 1 || States.infoFade < 1;
			}
		}
		
		private static bool? _lastProjectionHighQuality = null;
		
		void LateUpdate() {
			bool ProjectionHighQ = ProjectionHighQuality;
			// The null initial value forces the first write; after that the global is set only
			// when the quality flag flips.
			if (!_lastProjectionHighQuality.HasValue || ProjectionHighQ != _lastProjectionHighQuality.Value) {
				Shader.SetGlobalInt("_ProjectionQuality", ProjectionHighQuality ? 1 : 0);
				_lastProjectionHighQuality = ProjectionHighQ;
			}
		}
		
		public static QuaternionD GyroRotation {
			get {
				return navigator.LookRotation()*gyroCompass.OutputRotation();
			}
		}
		
		void KeepTrackedDirectionScreenPos() {
			if (skyViewer == null) {
				return;
			}
			// The observer position and direction are left alone while info fade is below 1.
			if (States.infoFade < 1) {
				return;
			}
			skyViewer.ObserverCameraPosition = navigator.GetObserverPosition();
			if (skyViewer.GyroScopeControlling || skyViewer.IsAnimating) {
				// don't change direction with gyroscope
				return;
			}
			QuaternionD newNavigatorRotation = navigator.LookRotation();
			// When ScreenPosKeeper does not restore the view, the viewer is turned by the
			// navigator's rotation change since the last frame, then re-levelled against the
			// observer's up direction.
			if (!ScreenPosKeeper.Apply()) {
				QuaternionD adjust = newNavigatorRotation*QuaternionD.Inverse(prevNavigatorRotation)*skyViewer.Rotation;
				skyViewer.Rotation = QuaternionD.SetVertical(
						adjust, navigator.GetObserverUpDirection());
			}
			prevNavigatorRotation = newNavigatorRotation;
		}

		public static void SetTimeIsNow() {
			States.isNow = true;
			interfaceScript.JDspeed = 0;
			// Reaches the instance through the scene object named "Sky", because this method is
			// static.
			SkyCore sky = GameObject.Find("Sky").GetComponent<SkyCore>();
			sky.UpdateJD(NowJD);
			sky.KeepTrackedDirectionScreenPos();
		}

		void OnDestroy() {
			ObjectsDB.CloseDB();
		}

		void InitRotation()
		{
			Screen.autorotateToLandscapeLeft=true;
			Screen.autorotateToLandscapeRight=true;
			Screen.autorotateToPortrait=true;
			Screen.autorotateToPortraitUpsideDown=true;
			Screen.orientation = ScreenOrientation.AutoRotation;
		}
		
		double continuousJD;
		double filteredJDspeed;
		double filteredJDstep;
		int quantization;

		void UpdateJD(double JD) {
			navigator.JD = JD;
		}

		public static bool IsBusy(SkyObject obj) {
			return obj == selection.GetSelectedObject ||
				obj == skyViewer.GetTrackedObject ||
				obj == infoCamera.skyObject ||
				obj == infoCamera.prevSkyObject;
		}
		
		/// <summary>
		/// One trajectory per sky object; Update removes an entry once its alpha reaches 0, so
		/// hidden trajectories leave the map after fading.
		/// </summary>
		static Dictionary<SkyObject, Trajectory> trajectories = new Dictionary<SkyObject, Trajectory>();
		public static void ShowTrajectory(SkyObject obj, double JD) {
			if (Trajectory.BadObject(obj)) {
				return;
			}
			Trajectory tr;
			if (!trajectories.TryGetValue(obj, out tr)) {
				tr = new Trajectory();
				trajectories[obj] = tr;
			}
			tr.Show(obj, true);
		}
		public static void HideTrajectory(SkyObject obj) {
			Trajectory tr;
			if (trajectories.TryGetValue(obj, out tr)) {
				tr.Hide(true);
			}
		}
		public static void HideTrajectories() {
			foreach (Trajectory tr in trajectories.Values) {
				tr.Hide(true);
			}
		}
		public static int TrajectoryCount() {
			return trajectories.Count;
		}
		
		
		static double[] trans = Identity();
		static double[] rot = Identity();
		static double[] perspective = Identity();

		static double[] worldToCameraMatrix = new double[16];
		static double[] cam = new double[16];
		static double[] mvp = new	double[16];
		
		/// <summary>
		/// Matrices are row-major arrays of 16 entries, where element (r, c) sits at r*4+c; the
		/// result is a*b.
		/// </summary>
		static void MultMatrix(double[] a, double[] b, ref double[] mult) {
			for (int r = 0; r != 4; r++) {
				for (int c = 0; c != 4; c++) {
					double sum = 0;
					for (int i = 0; i != 4; i++) {
						sum += a[r*4+i]*b[c+i*4];
					}
					mult[r*4+c] = sum;
				}
			}
		}
		
		/// <summary>
		/// Reads b through Matrix4x4's [row, column] indexer, so the result matches the array-only
		/// overload.
		/// </summary>
		static void MultMatrix(double[] a, Matrix4x4 b, ref double[] mult) {
			for (int r = 0; r != 4; r++) {
				for (int c = 0; c != 4; c++) {
					double sum = 0;
					for (int i = 0; i != 4; i++) {
						sum += a[r*4+i]*b[i,c];
					}
					mult[r*4+c] = sum;
				}
			}
		}
		
		static double[] Identity() {
			return new double[16] {
				1, 0, 0, 0,
				0, 1, 0, 0,
				0, 0, 1, 0,
				0, 0, 0, 1
			};
		}

		public static void UpdateMatrix(ref Matrix4x4 mvp1, Vector3D observer, Matrix4x4 objectMatrix, double near, double farmnear) {
			// set matrix
			trans[3] = -observer.x;
			// The last column holds the observer's negated position, moving the observer to the
			// origin.
			trans[7] = -observer.y;
			trans[11] = -observer.z;
			
			QuaternionD sr = skyViewer.Rotation;
			// The standard unit-quaternion rotation matrix in transposed form, which is the
			// inverse rotation from world into camera space. Only the 3x3 block is written; the
			// rest stays identity.
			rot[0] = 1-2*(sr.y*sr.y+sr.z*sr.z);
			rot[1] = 2*(sr.x*sr.y+sr.z*sr.w);
			rot[2] = 2*(sr.x*sr.z-sr.y*sr.w);
			rot[4] = 2*(sr.x*sr.y-sr.z*sr.w);
			rot[5] = 1-2*(sr.x*sr.x+sr.z*sr.z);
			rot[6] = 2*(sr.y*sr.z+sr.x*sr.w);
			rot[8] = 2*(sr.x*sr.z+sr.y*sr.w);
			rot[9] = 2*(sr.y*sr.z-sr.x*sr.w);
			rot[10] = 1-2*(sr.x*sr.x+sr.y*sr.y);

			MultMatrix(rot, trans, ref worldToCameraMatrix);
			// Negates the third row, which flips the camera-space z axis.
			for (int i = 8; i != 12; i++) {
				worldToCameraMatrix[i] = -worldToCameraMatrix[i];
			}
			
			double planeFar = skyViewer.Tan;
			double scale = 1/planeFar;
			// Scaling x by height/width corrects the aspect ratio: with Tan 1 on a 1080x1920
			// screen, scaleX is about 1.78 and scale is 1.
			double scaleX = scale*Screen.height/Screen.width;
			
			// Projection
			double far = near/farmnear+1;
			// Row 3 copies -z into w, giving the perspective divide. With near 1 and farmnear 1,
			// far is 2, so entries 10 and 11 are -2 and -2.
			perspective[0]  =  scaleX; perspective[5]  = scale;
			perspective[10] = -far;    perspective[11] = -near*far;
			perspective[14] = -1;      perspective[15] =     0;
			
			MultMatrix(perspective, worldToCameraMatrix, ref cam);
			MultMatrix(cam, objectMatrix, ref mvp);
			// Dividing all entries by the largest magnitude over 1 leaves the ratios after
			// division by w unchanged, and keeps the values small for the float conversion.
			double max = 0;
			for (int i = 0; i != 16; i++) {
				max = Math.Max(max, Math.Abs(mvp[i]));
			}
			if (max > 1) {
				for (int i = 0; i != 16; i++) {
					mvp[i] = mvp[i]/max;
				}
			}
			
			for (int i = 0, u = 0; i != 4; i++) {
				for (int c = 0; c != 4; c++, u++) {
					mvp1[i, c] = (float)mvp[u];
				}
			}
		}
		
		void UpdateNightMode() {
			// The keywords are set every frame, whether or not the mode changed.
			if (States.IsNightMode) {
				Shader.EnableKeyword("NIGHTMODE_ON");
				Shader.DisableKeyword("NIGHTMODE_OFF");
			}
			else {
				Shader.EnableKeyword("NIGHTMODE_OFF");
				Shader.DisableKeyword("NIGHTMODE_ON");
			}
		}
		
		void StartLocationManager() {
			// Handlers are attached before the location request, so the first result or error is
			// received.
			locationManager.Current += NewLocation;
			locationManager.Error += LocationError;
			locationManager.UpdateLocation();
		}
		
		void LocationError(string message) {
			Debug.Log(message);
		}
		
		void NewLocation(Location location) {
			// Fixes are ignored unless the observer is at the device's own location.
			if (States.isHere) {
				Debug.Log("SkyCore.NewLocation: "+location.Latitude+" "+location.Longitude+" "+location.Altitude+", time = "+Time.realtimeSinceStartup);
				navigator.GetObserver().CurrentLocation = location;
			}
		}

		/// <summary>
		/// Raised by the observer subscribed in Awake: re-aims the view for the new position, then
		/// saves the state.
		/// </summary>
		void LocationChanged() {
			Debug.Log ("SkyCore.LocationChanged");
			KeepTrackedDirectionScreenPos();
			States.Save();
		}
	}
}
