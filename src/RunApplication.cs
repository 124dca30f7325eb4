/*
 * Drives the loading screen. Awake spawns the loading camera, initializes Facebook and allows all
 * screen orientations. Start registers the instance, lowers the frame rate and background-loading
 * priority, counts the first loading step and then loads the "Sky" scene additively. Other code
 * calls Step as its own loading stages finish. When the count of steps reaches stepsCount, the
 * loading camera is hidden and this component is destroyed.
 */
using UnityEngine;
using System.Collections;
using Facebook;

public class RunApplication : MonoBehaviour
{
	static InitDelegate st;
    int stepsCount = 2; // 2 by default

    static RunApplication instance = null;

    int currentStep = 0;

	void Awake() {
		// We should call it before any Flurry events
		AppsFlyer.trackAppLaunch ();

        GameObject cam = (GameObject)GameObject.Instantiate(Resources.Load("LoadingScreen/LoadingCamera"));
        cam.name = "LoadingCamera";

		FB.Init(() => {
			FB.ActivateApp ();
		});

        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.orientation = ScreenOrientation.AutoRotation;
    }

    public static bool IsActive()
    {
        return instance != null;
    }

    /// <summary>
    /// Only counts if called before the steps already taken reach the total. Adding 1 to the
    /// default of 2 means one more Step call is needed.
    /// </summary>
    public void AddStepsCount(int count)
    {
        stepsCount += count;
    }

    /// <summary>
    /// Ignored before Start has set the instance and after loading has finished. With the default
    /// of 2, Start's own call makes 1 and the next call elsewhere completes loading.
    /// </summary>
    public static void Step()
    {   
        if (instance == null)
            return;

        instance.currentStep++;
        
        if (instance.currentStep >= instance.stepsCount)
        {
            GameObject loadingCamera = GameObject.Find("LoadingCamera");
            if (loadingCamera != null)
                loadingCamera.SetActive(false);

            DestroyImmediate(instance);
            instance = null;
        }
    }

    IEnumerator Start()
    {
        Debug.Log("RunApplication Start");
        instance = this;

        Application.backgroundLoadingPriority = ThreadPriority.Low;
        // Keeps the loading screen cheap while the scene loads.
        Application.targetFrameRate = 10;
        Step();

        // Lets the loading screen render one frame before the scene load begins.
        yield return new WaitForEndOfFrame ();
        StartCoroutine (LoadLevel ());
    }

    IEnumerator LoadLevel() {
    	// Only starts the asynchronous load and does not wait for it; the coroutine ends at once.
    	Application.LoadLevelAdditiveAsync ("Sky");
    	yield break;
    }
}
