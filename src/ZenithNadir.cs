/*
 * Each frame, places a marker at the screen projection of the zenith or the nadir (chosen by the
 * serialized _isZenith flag). The marker is turned so it points along the screen direction from
 * that point toward the north pole. It fades in with how far the view is lifted past its rotation
 * limit relative to the field of view, times the info fade. It is hidden whenever the projected
 * point has z of 0 or less.
 */
using UnityEngine;
using Evrerel.Interface;
using Sprite = Evrerel.Interface.Sprite;
using Evrerel.Lib;
using Evrerel.StarWalk;

public class ZenithNadir : Control {
	[SerializeField]
	bool _isZenith;
	public bool IsZenith { get { return _isZenith; } }
	public bool IsNadir { get { return !_isZenith; } }
	Sprite _sprite;
	Navigator _navigator;
	SkyViewerScript _skyViewer;
	Camera _camera;
	
	void Start() {
		_sprite = this.GetChild<Sprite>("Sprite");
		_skyViewer = SkyCore.skyViewer;
		_camera = _skyViewer.ObserverCamera;
		_navigator = SkyCore.navigator;
	}
	
	void Update() {
		// The pole offset is added to the up or down vector, so projecting the sum gives a second
		// screen point that shows which way north lies from the marker.
		var point = _navigator.GetNorthPolePosition().normalized;
		var up = _navigator.GetObserverUpDirection().normalized;
		var center = MathEx.WorldToScreenCenteredPoint(up * (IsZenith ? 1 : -1), _skyViewer.Rotation, _skyViewer.Tan);
		var pole = _camera.WorldToScreenCenteredPoint(up * (IsZenith ? 1 : -1) + point);
		// atan2 of (dx, dy) measures the angle from the screen's vertical axis; 180 − angle then
		// turns the sprite to match that direction.
		var angle = Mathf.Atan2((float)(pole.x - center.x), (float)(pole.y - center.y)) * Mathf.Rad2Deg;
		_sprite.transform.rotation = Quaternion.AngleAxis(180 - angle, Vector3.forward);
		_sprite.transform.position = new Vector3((float)center.x, (float)center.y, 100);
		// Alpha grows with the lift excess and shrinks as the field of view widens. It can exceed
		// 1 before any clamping done by the sprite.
		_sprite.alpha = 300 * (float)_skyViewer.RotationLiftExcess() / _skyViewer.UniversalFieldOfView * States.infoFade;
		_sprite.SetActive(center.z > 0);
	}
}
