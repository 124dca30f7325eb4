using UnityEngine;

/// <summary>
/// Wraps the Java licence-check activity. Results come back through the two string callbacks at the
/// end.
/// </summary>
public class Zirconia : MonoBehaviour {
	public interface ILicenseCheckListener{
		void LicenseCheckedAsInvalid();
		void LicenseCheckedAsValid();
	}
	
	/** Zirconia Java object for using functions in ZirconiaActivity.
	 * : com.samsung.srpol.zirconiaunity.ZirconiaActivity */
	private AndroidJavaObject _Zirconia;
	private ILicenseCheckListener _listener;
	
	void Awake(){
		// Initialize an object of the ZirconiaActivity.
		using (AndroidJavaClass jc = new AndroidJavaClass("com.samsung.srpol.zirconiaunity.ZirconiaActivity")) {
			// Every call below goes through this Java object, so Awake has to have run first, and
			// it works only on Android.
			_Zirconia = jc.CallStatic<AndroidJavaObject>("getInstance");
		}
	}
	
	// Use this function for using a public function of the ZirconiaActivity.
	// This function checks the license of this application.
	public void CheckLicense(bool checkLocalOnly, bool dontUseThread)
	{
		// Starts the check; the result arrives later through a callback, not as a return value.
		_Zirconia.Call("checkLicense", checkLocalOnly, dontUseThread);
	}
	
	// Use this function for using a public function of the ZirconiaActivity.
	// This function is for developers to temporarily set sheudo IMEIs in order to sell in the world.
	public void SetBogusIMEI(string bogusIMEI){
		_Zirconia.Call("setBogusIMEI", bogusIMEI);
	}
	
	// Use this function for using a public function of the ZirconiaActivity.
	// This function sets the thread priority.
	// Android's default thread value is 0, the maximum is -19. Lower number means high priority and less CPU resource consumption.
	public void SetThreadPriority(int priority){
		_Zirconia.Call("setThreadPriority", priority);
	}
	
	// Use this function for using a public function of the ZirconiaActivity.
	// Get an error code.
	public int GetError(){
		return _Zirconia.Call<int>("getError");
	}
	
	// Use this function for using a public function of the ZirconiaActivity.
	// Check about the state of the license check.
	public bool IsWorking(){
		return _Zirconia.Call<bool>("isWorking");
	}
	
	// Use this function for using a public function of the ZirconiaActivity.
	// Delete the whole cache.
	public bool DeleteLicense()
	{
		return _Zirconia.Call<bool>("deleteLicense");
	}
	
	public void setLicenseCheckListener (ILicenseCheckListener listener)
	{
		_listener = listener;
	}
	
	/**
	 * This function will be called back by ZirconiaActivity.
	 * This callback function will be called in case if the license check has been completed and
	 * the result is invalid.
	 */
	void LicenseCheckedAsInvalid (string extras)
	{
		// An invalid licence quits the app at once; extras is ignored.
		Application.Quit ();
	}
	
	/**
	 * This function will be called back by ZirconiaActivity.
	 * This callback function will be called in case if the license check has been completed and
	 * the result is valid.
	 */
	void LicenseCheckedAsValid (string extras)
	{
	}
}
