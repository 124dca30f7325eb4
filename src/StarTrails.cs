using UnityEngine;
using Evrerel.Lib;
using Evrerel.Space;
using Evrerel.StarWalk;

/// <summary>
/// Draws star trails while the sky rotates; the trail angle is smoothed
/// and the object is hidden once the angle settles at zero.
/// </summary>
public class StarTrails : MonoBehaviour {
	/// <summary>
	/// Used for filtering rotation 
	/// </summary>
	private const float TailFilter = 0.95f;
	/// <summary>
	/// TailAngle tracking the angle after applying manual surve
	/// returns the smoothed angle to use it on screen
	/// </summary>
	private float tailAngle;
	/// <summary>
	/// The angular size of the trail 
	/// </summary>
	public float baseWidth = 4f;
	/// <summary>
	/// To use in Inspector to tweek preformance: better to turn Star Trails off
	/// </summary>
	public float transparency = 1f;
	/// <summary>
	/// Maximum values to protect too long trails
	/// </summary>
	public float maxTailAngle = 4;

	/// <summary>
	/// Gets or sets the angle of trail
	/// </summary>
	/// <value>TailAngle of trail</value>
	public float TailAngle {
		get { 
			return tailAngle; 
		}
		set {
			// The input is clamped to ±maxTailAngle and its sign is flipped before filtering.
			value = - Mathf.Clamp(value, -maxTailAngle, maxTailAngle);
			// Exponential smoothing: each set moves 5% toward the target, e.g. 0 toward -4 gives
			// -0.2.
			tailAngle = tailAngle * TailFilter + value * (1 - TailFilter);

			bool snapped = false;

			// Within 0.0005 the angle snaps to the target so it can reach exactly zero.
			if (Mathf.Abs (tailAngle - value) < .0005f) {
				tailAngle = value;
				snapped = true;
			}
				
			if (value != 0 && !this.gameObject.activeSelf) {
				this.gameObject.SetActive(true);
			} else if (value == 0 && snapped) {
				if (this.gameObject.activeSelf) {
					this.gameObject.SetActive(false);
				}
			}
		}
	}

	private void OnWillRenderObject() {
		// Width sign follows the trail direction; it is scaled to pixels per screen height for the
		// shader.
		float width = (this.tailAngle < 0) ? -baseWidth : baseWidth;
		width *= Utils.PixelScale(1);
		renderer.sharedMaterial.SetFloat("_TanCamera", (float)(width * SkyCore.skyViewer.Tan / Camera.current.pixelHeight));
	}

	/// <summary>
	/// Rotates the trails into the J2000 equatorial frame
	/// </summary>
	void Start () {
		// The inverse of the J2000 equator frame rotation aligns the trails with the equatorial
		// frame.
		transform.rotation = Mathfx.Conjugate(AstroConstants.J2000EquatorFrameRot);
	}
	
	/// <summary>
	/// Update transparency and rotation of the trail material
	/// </summary>
	void LateUpdate () {
		renderer.material.SetFloat("_Transparency", transparency);
		renderer.material.SetFloat("_Rotation", tailAngle * Mathf.Deg2Rad);
	}
}
