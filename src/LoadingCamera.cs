/*
 * Each frame, sizes the orthographic camera to half the screen height and re-runs layout.
 */
using UnityEngine;
using Evrerel.Interface;

public class LoadingCamera : Control {
	void Update() {
		camera.orthographicSize = Screen.height / 2f;
		camera.transform.position = new Vector3(0, 0, 0);
		Layout();
	}
}
