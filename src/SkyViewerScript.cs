// The observer's camera on the sky: where it looks (Rotation) and how far it is zoomed (the field of view and its
// scale), moved by the touches, the gyroscope, and animated flights to an object that it then tracks; the cameras
// that draw the sky's layers follow it.
using System;
using UnityEngine;
using Evrerel.Lib;
using Evrerel.StarWalk;

public class SkyViewerScript : MonoBehaviour
{
	/// <summary>
	/// The widest and the narrowest field of view, in degrees across the screen's shorter side.
	/// </summary>
	public const float MaxFov = 90;
	public const float MinFov = 0.05f;

	/// <summary>
	/// Seconds a flight to an object takes.
	/// </summary>
	public float flightTime = 1.5f;

	/// <summary>
	/// The cameras of the sky's layers; the observer camera draws the solar system.
	/// </summary>
	public Camera ObserverCamera;
	public Camera GalaCamera;
	public Camera StarCamera;
	public Camera ConstellationCamera;
	public Camera AmbientCamera;

	/// <summary>
	/// The star trails: their angle is how far the sky turned with the time this frame.
	/// </summary>
	public StarTrails starTrails;
	double trailsJD;

	/// <summary>
	/// Told the new scale whenever the zoom changes.
	/// </summary>
	public Action<float> OnScaleChanged;

	QuaternionD rotation = QuaternionD.identity;
	float universalFov = 60;
	SkyObject tracked;

	// The running flight: from where to what, its progress and its callbacks.
	bool animating;
	float animationTime;
	QuaternionD fromRotation;
	float fromFov, toFov;
	SkyObject target;
	Action<float> onProgress;
	Action onDone;

	#region View

	public QuaternionD Rotation
	{
		get { return rotation; }
		set { rotation = value; }
	}

	public Vector3D ObserverCameraPosition { get; set; }

	/// <summary>
	/// Where the centre of the screen looks.
	/// </summary>
	public Vector3D ObserverDirection { get { return rotation * Vector3D.forward; } }

	/// <summary>
	/// The screen's up in the world.
	/// </summary>
	public Vector3D ObserverUp { get { return rotation * Vector3D.up; } }

	/// <summary>
	/// The field of view across the screen's shorter side, whatever the orientation.
	/// </summary>
	public float UniversalFieldOfView
	{
		get { return universalFov; }
		set
		{
			universalFov = Mathf.Clamp(value, MinFov, MaxFov);
			if (OnScaleChanged != null)
				OnScaleChanged(Scale);
		}
	}

	public double UniversalTan { get { return Math.Tan(universalFov / 2 * MathEx.degToRad); } }

	/// <summary>
	/// Pixels across the screen's shorter side.
	/// </summary>
	public float UniversalHeight { get { return Mathf.Min(Screen.width, Screen.height); } }

	/// <summary>
	/// The vertical field of view and its half tangent, for the screen's height in pixels.
	/// </summary>
	public double Tan { get { return UniversalTan * Height / UniversalHeight; } }

	public float FieldOfView { get { return (float)(2 * Math.Atan(Tan) * MathEx.radToDeg); } }

	public float Height { get { return Screen.height; } }

	/// <summary>
	/// The cosine of the angle from the centre to a corner of the screen: directions with a smaller dot with
	/// ObserverDirection are surely off screen.
	/// </summary>
	public double UniversalDot
	{
		get
		{
			double corner = Tan * Math.Sqrt(Screen.width * (double)Screen.width + Screen.height * (double)Screen.height) / Height;
			return Math.Cos(Math.Atan(corner));
		}
	}

	/// <summary>
	/// 0 zoomed out fully, 1 zoomed in fully.
	/// </summary>
	public float Scale { get { return ScaleByFov(universalFov); } }

	public static float ScaleByFov(double fov)
	{
		return (float)(Math.Log(MaxFov / fov) / Math.Log(MaxFov / MinFov));
	}

	public static double FovByScale(float scale)
	{
		return MaxFov * Math.Pow(MinFov / MaxFov, scale);
	}

	/// <summary>
	/// The field of view that will show the object: its own framing when it is narrower than the view.
	/// </summary>
	public double TargetFov(SkyObject obj)
	{
		return Math.Min(universalFov, obj.TargetFov);
	}

	public void RefreshFov()
	{
		UniversalFieldOfView = universalFov;
	}

	/// <summary>
	/// Whether the direction is on screen, allowing for an object of that many pixels.
	/// </summary>
	public bool IsVisible(Vector3D dir, double pixelSize)
	{
		Vector3D p = MathEx.WorldToScreenCenteredPoint(dir, rotation, Tan);
		return p.z > 0 &&
			Math.Abs(p.x) <= Screen.width / 2.0 + pixelSize &&
			Math.Abs(p.y) <= Screen.height / 2.0 + pixelSize;
	}

	/// <summary>
	/// The point of the world, seen from the camera, on the screen from its centre.
	/// </summary>
	public Vector3D WorldToScreenCenteredPoint(ref Vector3D point)
	{
		return MathEx.WorldToScreenCenteredPoint(point - ObserverCameraPosition, rotation, Tan);
	}

	/// <summary>
	/// The turn of the horizon on the screen, in degrees: captions turn by it to stay upright.
	/// </summary>
	public float ZAngleForCaptions()
	{
		Vector3D up = QuaternionD.Inverse(rotation) * SkyCore.navigator.GetObserverUpDirection();
		return (float)(Math.Atan2(up.x, up.y) * MathEx.radToDeg);
	}

	/// <summary>
	/// How far (radians) the view is lifted past the point where the zenith or the nadir comes on screen.
	/// </summary>
	public double RotationLiftExcess(QuaternionD rot, QuaternionD reference)
	{
		double lift = Math.Abs(MathEx.RotationLiftOverHorizont(rot, reference));
		return Math.Max(0, lift - (Math.PI / 2 - Math.Atan(UniversalTan)));
	}

	public double RotationLiftExcess()
	{
		return RotationLiftExcess(rotation, SkyCore.navigator.LookRotation());
	}

	/// <summary>
	/// Lift excess (radians) beyond which the less lifted of two rotations is preferred.
	/// </summary>
	public double LiftGap { get { return 0.01; } }

	#endregion

	#region Tracking and flights

	/// <summary>
	/// The object the view follows since it flew to it, until the user moves the view.
	/// </summary>
	public SkyObject GetTrackedObject { get { return tracked; } }

	public bool IsAnimating { get { return animating; } }

	/// <summary>
	/// Whether the device's orientation turns the view (the spotter is on and not suspended).
	/// </summary>
	public bool GyroScopeControlling
	{
		get { return SkyCore.spotterSwitcher != null && SkyCore.spotterSwitcher.On && SkyCore.spotterSwitcher.Active; }
	}

	public void SetObserverCamera(SkyObject obj, float scale)
	{
		SetObserverCamera(obj, scale, null, null);
	}

	public void SetObserverCamera(SkyObject obj, float scale, Action done)
	{
		SetObserverCamera(obj, scale, null, done);
	}

	/// <summary>
	/// Flies the view to the object and zooms to the scale (0 keeps the zoom), telling the progress each frame
	/// and done at the end; the view then tracks the object.
	/// </summary>
	public void SetObserverCamera(SkyObject obj, float scale, Action<float> progress, Action done)
	{
		target = obj;
		tracked = obj;
		fromRotation = rotation;
		fromFov = universalFov;
		toFov = scale > 0 ? (float)FovByScale(scale) : universalFov;
		onProgress = progress;
		onDone = done;
		animationTime = 0;
		animating = true;
	}

	/// <summary>
	/// Zooms out (or in) to the field of view without turning.
	/// </summary>
	public void UnZoom(float fov)
	{
		target = null;
		fromRotation = rotation;
		fromFov = universalFov;
		toFov = fov;
		onProgress = null;
		onDone = null;
		animationTime = 0;
		animating = true;
	}

	QuaternionD LookAt(SkyObject obj)
	{
		return QuaternionD.LookRotation(obj.direction, SkyCore.navigator.GetObserverUpDirection());
	}

	void Animate()
	{
		animationTime += Time.deltaTime;
		float t = Mathf.Clamp01(animationTime / flightTime);
		float smooth = t * t * (3 - 2 * t);
		if (target != null)
			rotation = QuaternionD.Slerp(fromRotation, LookAt(target), smooth);
		universalFov = (float)Math.Exp(Mathf.Lerp(Mathf.Log(fromFov), Mathf.Log(toFov), smooth));
		if (onProgress != null)
			onProgress(smooth);
		if (t >= 1)
		{
			animating = false;
			RefreshFov();
			if (onDone != null)
				onDone();
		}
	}

	/// <summary>
	/// The device's orientation turns the view while the spotter is on.
	/// </summary>
	public void UpdateByGyro()
	{
		if (GyroScopeControlling && !animating)
			rotation = SkyCore.GyroRotation;
	}

	#endregion

	#region Touches

	void StopUser()
	{
		tracked = null;
		if (animating && target != null)
			animating = false;
	}

	public void OnBegin(Vector2 pos)
	{
		StopUser();
	}

	public void OnEnd()
	{
	}

	/// <summary>
	/// The sky under the finger follows it; the horizon stays level.
	/// </summary>
	public void OnMove(Vector2 pos, Vector2 deltaPos)
	{
		if (GyroScopeControlling)
			return;
		StopUser();
		Vector3D from = MathEx.ScreenToWorldPoint(pos - deltaPos, rotation, Tan).normalized;
		Vector3D to = MathEx.ScreenToWorldPoint(pos, rotation, Tan).normalized;
		QuaternionD turned = QuaternionD.FromToRotation(to, from) * rotation;
		rotation = QuaternionD.SetVertical(turned, SkyCore.navigator.GetObserverUpDirection());
	}

	/// <summary>
	/// Two fingers pinch the zoom.
	/// </summary>
	public void OnMove2(Vector2[] pos, Vector2[] deltaPos)
	{
		float before = (pos[0] - deltaPos[0] - (pos[1] - deltaPos[1])).magnitude;
		float after = (pos[0] - pos[1]).magnitude;
		if (before > 0 && after > 0)
			UniversalFieldOfView = universalFov * before / after;
	}

	public void OnWheel(float wheel)
	{
		UniversalFieldOfView = universalFov * (float)Math.Exp(-wheel);
	}

	#endregion

	void LateUpdate()
	{
		if (animating)
			Animate();
		else if (tracked != null && !GyroScopeControlling && States.infoFade >= 1)
			rotation = QuaternionD.SetVertical(LookAt(tracked), SkyCore.navigator.GetObserverUpDirection());

		if (starTrails != null)
		{
			// The sky turns 360.9856 degrees a sidereal day.
			starTrails.TailAngle = States.isNow || trailsJD == 0 ? 0 : (float)((SkyCore.navigator.JD - trailsJD) * 360.9856);
			trailsJD = SkyCore.navigator.JD;
		}

		Quaternion rot = (Quaternion)rotation;
		foreach (Camera c in new[] { ObserverCamera, GalaCamera, StarCamera, ConstellationCamera, AmbientCamera })
			if (c != null)
			{
				c.transform.rotation = rot;
				c.fieldOfView = FieldOfView;
			}
		// The observer's camera stands where the viewer is; the others see only directions.
		if (ObserverCamera != null)
			ObserverCamera.transform.position = (Vector3)ObserverCameraPosition;
	}
}
