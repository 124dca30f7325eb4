/*
 * MonoBehaviour that Sharing attaches to its persistent GameObject. Each method takes a numeric
 * result code as a string, logs, and converts it with Convert.ToInt16 to SharingResult ("0"
 * Success, "1" UserCancelled, "2" Error). It then forwards to the same-named Sharing method. A
 * non-numeric code throws FormatException.
 */
using UnityEngine;

public class SharingDispatcher : MonoBehaviour {

	/// <summary>
	/// Assigned by the Sharing constructor; every callback dereferences it.
	/// </summary>
	public Sharing sharing;

	public SharingDispatcher()
	{
	}

	public void SharingEmailCallback(string result)
	{
		Debug.Log("SharingEmailCallback");
		sharing.SharingEmailCallback((Sharing.SharingResult)System.Convert.ToInt16(result));
	}

	public void SharingTwitterCallback(string result)
	{
		Debug.Log("SharingTwitterCallback");
		sharing.SharingTwitterCallback((Sharing.SharingResult)System.Convert.ToInt16(result));
	}

	public void SharingFacebookCallback(string result)
	{
		Debug.Log("SharingFacebookCallback");
		sharing.SharingFacebookCallback((Sharing.SharingResult)System.Convert.ToInt16(result));
	}

	public void SharingInstagramCallback(string result)
	{
		Debug.Log("SharingInstagramCallback");
		sharing.SharingInstagramCallback((Sharing.SharingResult)System.Convert.ToInt16(result));
	}

	public void SharingGalleryCallback(string result)
	{
		Debug.Log("SharingGalleryCallback");
		sharing.SharingGalleryCallback((Sharing.SharingResult)System.Convert.ToInt16(result));
	}

	public void SharingActivityCallback(string result)
	{
		Debug.Log("SharingActivityCallback");
		sharing.SharingActivityCallback((Sharing.SharingResult)System.Convert.ToInt16(result));
	}

	public void OpenStoreCallback(string result)
	{
		Debug.Log("OpenStoreCallback");
		sharing.OpenStoreCallback();
	}
}
