/*
 * Fuses gyroscope attitude and a compass-plus-gravity rotation into one output rotation and a
 * smoothed heading. Start must run once before Update, which runs every frame. Each source is read
 * into a rotation and then Slerp-smoothed. The compass-to-gyro difference is smoothed, and only
 * its yaw is applied to the gyro rotation. Magnetic declination is then added on top. For a few
 * frames after a screen rotation, cached rotations are turned by the change in screen angle
 * instead of being read again.
 */
using System;
using UnityEngine;
using Evrerel.Lib;

namespace Evrerel.StarWalk {
    public class GyroCompassRotation {
        #region Private Variables
        
        /// <summary>
        /// Each filter is multiplied by a frame or sample interval and capped at 1 to form an
        /// interpolation factor. For example, 4.0 × 0.025 s gives 0.1 per frame.
        /// </summary>
        const double GyroFilter = 4.0; //4
        const double RateFilter = 4.0; //4
        /// <summary>
        /// Compared against the magnitude of the smoothed rotation rate to decide whether the
        /// correction may keep converging.
        /// </summary>
        const double RateThreshold = 1.0; // 1.0 deg/s
        const double CompassFilter = 4.0;
        const double CorrectionFilter = 0.5; //0.5

        private ScreenOrientation _orientation = ScreenOrientation.Portrait;
        /// <summary>
        /// Set to 4 on the frame the orientation changes, then decremented every Update. It is
        /// above 0 for four frames (4, 3, 2, 1), which use cached rotations, and at or above 0 for
        /// five frames, which skip smoothing.
        /// </summary>
        private int _orientationChanged = 0;
    
        private Vector3 _compassRawVector = Vector3.zero;
        /// <summary>
        /// Counts compass samples. Below 10 samples values are used unsmoothed, and below 100 the
        /// correction blends regardless of rotation rate.
        /// </summary>
        private int _compasStarted = 0;
        private float _compassTime = 0;
        private float _compassTimestamp = 0;
        private Quaternion _compassOrientation = Quaternion.identity;
        private Vector3 _rotationRate = Vector3.zero;
    
        private Quaternion _gyroOrientation = Quaternion.identity;
    
        /// <summary>
        /// Screen angle of the last settled frame. It is not updated during a transition, so every
        /// transitional frame applies the full angle change.
        /// </summary>
        private float _screenAngleCache = 0;
    
        /// <summary>
        /// Smoothed correction, whose yaw is applied to the gyro rotation.
        /// </summary>
        private Quaternion _correction = Quaternion.identity;
        /// <summary>
        /// Latest raw compass-times-inverse-gyro difference, refreshed only when a new compass
        /// sample arrives.
        /// </summary>
        private Quaternion correction = Quaternion.identity;

        private Quaternion _output = Quaternion.identity;
    
        private Quaternion _gyroCache = Quaternion.identity;
        private Quaternion _compassCache = Quaternion.identity;
    
        private float _heading;

        AndroidJavaObject sensorPluginObj;

        bool needToRemapOrientation;
        #endregion
        #region Public Static Functions
        /// <summary>
        /// Any orientation not listed, LandscapeLeft included, falls through to 90.
        /// </summary>
        public static int AngleByScreen(ScreenOrientation orientation){
            if (orientation == ScreenOrientation.Portrait ||
                orientation == ScreenOrientation.Unknown) {
                return 0;
            }

            if (orientation == ScreenOrientation.PortraitUpsideDown) {
                return 180;
            }

            if (orientation == ScreenOrientation.LandscapeRight) {
                return -90;
            } else {
                return 90;
            }
    
        }
        /// <summary>
        /// Wraps an angle toward the −180..180 range. For example, 190 becomes 370 mod 360 = 10,
        /// minus 180, giving −170.
        /// </summary>
        public static float to180(float x) {
            return (float)MathEx.Remainder(x + 180f, 360.0) - 180f;
        }
        #endregion
        #region Public Functions
        public Quaternion OutputRotation() {
            return this._output;
        }
        public float Heading() {
            return this._heading;
        }
        /// <summary>
        /// Turns the gyro off when the device model, OS and graphics vendor strings all match. It
        /// also asks the Android sensor plugin whether magnetometer axes need remapping.
        /// </summary>
        public void Start() {
            Input.gyro.enabled = !
                (SystemInfo.deviceModel.Contains("SM-N900") &&
                SystemInfo.operatingSystem.Contains("OS 4.4.2") &&
                SystemInfo.graphicsDeviceVendor.Contains("Qualcomm"));
            Input.compass.enabled = true;
            sensorPluginObj = new AndroidJavaObject("com.vitotechnology.plugin.SensorPlugin");
            needToRemapOrientation = sensorPluginObj.Call<bool>("NeedToRemapOrientation");
            _orientation = Screen.orientation;
        }
        /// <summary>
        /// Clearing the timestamp and raw vector makes the next compass reading register as a new
        /// sample. It also restarts the unsmoothed start-up phase.
        /// </summary>
        public void Reset() {
            this._orientationChanged = 0;
            this._compasStarted = 0;
            this._compassTimestamp = 0;
            this._compassRawVector = Vector3.zero;
        }

        /// <summary>
        /// Caps only from above, so the factor never overshoots its target.
        /// </summary>
        float Clamp(double d) {
            return (float)Math.Min(d, 1.0);
        }

        public void Update() {
            bool gyroAvailable = Input.gyro.enabled;
            // Falls back to the accelerometer when the gyro is off or reports zero gravity.
            Vector3 grav =  gyroAvailable && Input.gyro.gravity.sqrMagnitude > 0 ? Input.gyro.gravity : Input.acceleration;
            _orientationChanged = (_orientation != Screen.orientation) ? 4 : _orientationChanged - 1;
            _orientation = Screen.orientation; // Screen.orientation or Portrait
            
            bool setValue = _orientationChanged >= 0;
            bool directValue = _compasStarted < 10 || !SkyCore.spotterSwitcher.On;

            // Caps the step at 0.025 s so a long frame cannot push the filters straight to their
            // targets.
            float gyroSpeed = Mathf.Min(Time.deltaTime, 0.025f);
            float screenAngle = AngleByScreen(Screen.orientation);
            double deltaScreenAngle = MathEx.toPI((-screenAngle + _screenAngleCache) * MathEx.degToRad);
        
            if (gyroAvailable) {
                // Gyro processing
                // таким образом мы получаем еще и скорость изменения ротации по осям!
                _rotationRate = Vector3.Lerp(_rotationRate, Input.gyro.rotationRate, Clamp(GyroFilter * gyroSpeed));
     
                Quaternion gyroRotation = Quaternion.identity;
                // The stored gyro rotation is turned about its own forward axis by the
                // screen-angle change. The cache is not refreshed here, so the turn is not applied
                // twice.
                if (_orientationChanged > 0) {
                    QuaternionD q = QuaternionD.AngleAxis(deltaScreenAngle, ((QuaternionD)_gyroCache * Vector3D.forward));
                    gyroRotation = (Quaternion)(q * (QuaternionD)_gyroCache);
                } else {
                    // получаем ротацию из гироскопа
                    gyroRotation = this.gyroRotation();
                    // эта информация нам пригодится.
                    _gyroCache = gyroRotation;
                }
                // GyroFilter = 4.0 если SLERP - сферическая интерполяция то это хорошо
                // при больших значениях GyroFilter тормозит а как только мы снижаем значение GyroFilter то гироскоп ПОЙДЕТ ВРАЗНОС
                _gyroOrientation = (setValue || directValue) ? gyroRotation : (Quaternion)QuaternionD.Slerp((QuaternionD)_gyroOrientation, (QuaternionD)gyroRotation, Clamp(GyroFilter * gyroSpeed));
            }
            // Compass Processing
            float compassTimestamp = (float)Input.compass.timestamp;
            // A sample counts as new when either the timestamp or the raw vector differs from the
            // stored one.
            if (_compassTimestamp != compassTimestamp || _compassRawVector != Input.compass.rawVector) {
                _compassTimestamp = compassTimestamp;
                _compassRawVector = Input.compass.rawVector;
                // Seconds since the previous sample, used as the compass filter interval. For
                // example, 0.05 s × 4 gives a factor of 0.2.
                double compassSpeed = Time.realtimeSinceStartup - _compassTime;
                _compassTime = Time.realtimeSinceStartup;
                
                _compasStarted = _compasStarted + 1;
                // получаем ротацию из компаса
                Quaternion compassRotation = _compassCache;
                if (_orientationChanged > 0) {
                    QuaternionD q = QuaternionD.AngleAxis(deltaScreenAngle, ((QuaternionD)_compassCache * Vector3D.forward));
                    compassRotation = (Quaternion)(q * (QuaternionD)_compassCache);
                } else {
                    // If the rotation cannot be built, the return value is ignored and ret keeps
                    // the cached rotation.
                    this.compassRotation(grav, ref compassRotation);
                    _compassCache = compassRotation;
                }
                // CompassFilter = 4.0 если SLERP - сферическая интерполяция то это хорошо
                _compassOrientation = (setValue || directValue) ? compassRotation : (Quaternion)QuaternionD.Slerp((QuaternionD)_compassOrientation, (QuaternionD)compassRotation, Clamp(CompassFilter * compassSpeed));
                
                if (gyroAvailable) {
                    // correction есть разница между компасом и гироскопом!
                    // нам нужно скорректировать полученную разницу в зависимости от скорости ротации
                    // Две ротации умноженные получается третья!
                    correction = _compassOrientation * Quaternion.Inverse(_gyroOrientation);
                }
            }
            if (gyroAvailable) {
                if (directValue) {
                    _correction = correction;
                } else if (_rotationRate.magnitude > RateThreshold || _compasStarted < 100) {
                    float yawGap = Mathf.Abs(to180(_correction.eulerAngles.y - correction.eulerAngles.y));
                    // The step is capped at 1/yawGap, so large gaps close slowly. For a 20° gap
                    // the cap is 0.05, while 0.5 × 0.025 = 0.0125 wins. Gaps under 1° leave the
                    // cap at 1.
                    float lerpValue = Mathf.Min(Clamp(CorrectionFilter * gyroSpeed), 1f / Mathf.Max(1f, yawGap));
                    _correction = (Quaternion)QuaternionD.Slerp((QuaternionD)_correction, (QuaternionD)correction, lerpValue);
                }
            }
            
            // Only yaw comes from the correction; pitch and roll stay purely gyro. Without a gyro,
            // the compass rotation is used alone.
            Quaternion targetRotation = gyroAvailable ? Quaternion.Euler(Vector3.up * _correction.eulerAngles.y) * _gyroOrientation : _compassOrientation;

            // here is an offset by magnetic declination! The East Is Least
            targetRotation = Quaternion.Euler(Vector3.up * SkyCore.locationManager.MagneticDeclination) * targetRotation;

            _output = targetRotation;

            if (_orientationChanged <= 0) {
                _screenAngleCache = screenAngle;
            }

            Vector3 euler = _output.eulerAngles;
            // Heading is yaw minus roll of the output rotation, wrapped.
            float heading = to180(euler.y-euler.z);

            // The wrapped difference makes 179 to -179 a 2 degree step, not 358; the result is
            // wrapped too.
            _heading = setValue ? heading : to180(_heading + to180(heading - _heading) * Clamp(2.0 * gyroSpeed));
        }
        #endregion
        #region Rotations
        /// <summary>
        /// Projects the magnetic field onto the plane perpendicular to gravity to get horizontal
        /// north. It builds a look rotation from north and up, inverts it, and wraps it in a 180°
        /// camera flip about x and a screen-roll term. It returns false and leaves ret unchanged
        /// when the input is degenerate. The field comes from _compassRawVector, not from a
        /// parameter.
        /// </summary>
        public bool compassRotation(Vector3 grav, ref Quaternion ret) {
            QuaternionD cameraRotation = (QuaternionD)Quaternion.Euler(180f, 0f, 0f);
            QuaternionD q = (QuaternionD)Quaternion.identity;
            QuaternionD q2 = (QuaternionD)Quaternion.identity;
            // Orientations not listed leave both q and q2 as identity.
            if (Screen.orientation == ScreenOrientation.LandscapeLeft) {
                q2 = (QuaternionD)Quaternion.Euler(0f, 0f, 270f);
                q = (QuaternionD)Quaternion.Euler(0f, 0f, 90f);
            }else if (Screen.orientation == ScreenOrientation.LandscapeRight) {
                q2 = (QuaternionD)Quaternion.Euler(0f, 0f, 90f);
                q = (QuaternionD)Quaternion.Euler(0f, 0f, 270f);
            }else if (Screen.orientation == ScreenOrientation.Portrait) {
                q2 = (QuaternionD)Quaternion.Euler(0f, 0f, 0f);
                q = (QuaternionD)Quaternion.Euler(0f, 0f, 180f);
            }else if (Screen.orientation == ScreenOrientation.PortraitUpsideDown) {
                q2 = (QuaternionD)Quaternion.Euler(0f, 0f, 180f);
                q = (QuaternionD)Quaternion.Euler(0f, 0f, 0f);
            }
            Vector3D gravity = (Vector3D)grav;
            gravity = q2 * gravity;

            double gravityMagnitude = gravity.magnitude;
            if (gravityMagnitude <= 0.0) {
                return false;
            }

            gravity = gravity / gravityMagnitude;
            Vector3 mRav = _compassRawVector;
            if (needToRemapOrientation) {
                // Swaps axes as (x, y, z) → (y, −x, z), a quarter turn about z, when the plugin
                // requests it.
                mRav = new Vector3(mRav.y, -mRav.x, mRav.z);
            }
            
            Vector3D field = (Vector3D)mRav;
            Vector3D north = field - Vector3D.Dot(gravity, field) * gravity;
            double northMagnitude = north.magnitude;
            if (northMagnitude <= 0.0) {
                return false;
            }
            north = north / northMagnitude;
            Vector3D up = -gravity;
            // After projection, north should be perpendicular to gravity. A dot product of
            // magnitude 1 would make LookRotation degenerate.
            if (Math.Abs(Vector3D.Dot(north, gravity)) >= 1.0) {
                return false;
            }
            QuaternionD q3 = QuaternionD.Inverse(QuaternionD.LookRotation(north, up));
            double squaredNorm = Math.Pow(q3.x, 2.0) + Math.Pow(q3.y, 2.0) + Math.Pow(q3.z, 2.0) + Math.Pow(q3.w, 2.0);
            // Rejects a zero or implausibly large quaternion before it reaches the output.
            if (squaredNorm <= 0.0 || squaredNorm > 10.0) {
                return false;
            }
            ret = (Quaternion)(cameraRotation * q3 * q);
            return true;
        }


        /// <summary>
        /// Converts attitude by pre-multiplying by 90° about x and post-multiplying by 180° about
        /// z.
        /// </summary>
        public Quaternion gyroRotation() {
            QuaternionD attitude = (QuaternionD)Input.gyro.attitude;
            QuaternionD cameraRotation = (QuaternionD)Quaternion.Euler(new Vector3(90f, 0f, 0f));
            QuaternionD q2 = (QuaternionD)Quaternion.Euler(new Vector3(0f, 0f, 180f));
            return (Quaternion)(cameraRotation * attitude * q2);
        }
        #endregion
        /// <summary>
        /// Returns the same smoothed magnitude that is compared with RateThreshold.
        /// </summary>
        public float RotationRate() {
            return _rotationRate.magnitude;
        }
    }
}
