/*
 * Wraps an Android Java share plugin behind a lazily created singleton. Each share method resolves
 * the current Unity activity, gets the plugin instance and calls one of its Java methods. Results
 * pass through a SharingDispatcher component on a persistent GameObject. It turns numeric string
 * codes into SharingResult and calls the matching Sharing callback, which raises onSharingFinished
 * with the mode. CaptureScreenshot is a coroutine that writes a PNG under persistentDataPath and
 * passes its path to the plugin; actionWithScreenshot runs an action once that file exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class Sharing
{
	GameObject go;
	SharingDispatcher dispatcher;
	/// <summary>
	/// When null or empty, CaptureScreenshot falls back to the engine's full-screen capture.
	/// Otherwise these cameras are rendered in list order into one texture.
	/// </summary>
	public static List<Camera> screenshotCameras;
	/// <summary>
	/// Set false at the start of CaptureScreenshot and true only after the camera branch has
	/// written its file.
	/// </summary>
	public static bool screenshotReady = false;

	/// <summary>
	/// Runs once through Instance. The dispatcher gets a back reference so its callbacks reach this
	/// object, and DontDestroyOnLoad keeps it alive across scene loads.
	/// </summary>
	private Sharing()
	{
		if(go == null)
		{
			go = new GameObject();
			go.name = "SharingGameObject";
			go.AddComponent<SharingDispatcher>();
			dispatcher = go.GetComponent<SharingDispatcher>();
			dispatcher.sharing = this;
			Object.DontDestroyOnLoad(go);
		}
	}

	private static Sharing instance = null;
	/// <summary>
	/// Created on first access, which also creates a GameObject, so the first access must happen on
	/// Unity's main thread.
	/// </summary>
	public static Sharing Instance
	{
		get
		{
			if(instance == null)
			{
				instance = new Sharing();
			}
			return instance;
		}
	}

	public enum SharingMode
	{
		Email,
		Twitter,
		Facebook,
		Instagram,
		Gallery,
		Activity
	}

	public enum SharingResult
	{
		Success,
		UserCancelled,
		Error
	}

	/// <summary>
	/// Raised with the mode and result by each Sharing*Callback. In this class only the email,
	/// Twitter, Facebook and Instagram methods report back.
	/// </summary>
	public event System.Action<SharingMode, SharingResult> onSharingFinished;

	/**
	 * INTERACTION WITH STORE
	 */
	public void OpenStore(string identifier)
	{
		// Not available on Android
	}

	public void ShareEmail (string message, string attachmentPath, string subject, string addressee)
	{
		string filePath = null;
		if (attachmentPath != null)
		{
			filePath = new System.Uri(attachmentPath).AbsolutePath;
		}

		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

		using(AndroidJavaClass cls = new AndroidJavaClass("com.renranix.common.SharePlugin"))
		{
			using(AndroidJavaObject sharePlugin = cls.CallStatic<AndroidJavaObject>("getInstance", jo))
			{
				sharePlugin.Call("openEmail", message, filePath, subject, addressee);
			}
		}

		// The plugin call returns nothing, so completion is reported immediately as code "0",
		// which the dispatcher maps to Success.
		dispatcher.SharingEmailCallback("0");
	}

	public void SharingEmailCallback(SharingResult result)
	{
		if(onSharingFinished != null)
		{
			onSharingFinished(SharingMode.Email, result);
		}
	}

	public void OpenStoreCallback()
	{
		// Not available on Android
	}


	/**
	 * Share Activity.
	 * @param {string} attachmentPath 
	 */
	public void ShareActivity (string message, string attachmentPath)
	{
		ShareActivity(message, null, attachmentPath);
	}

	public void ShareActivity (string message, string subject, string attachmentPath)
	{
		// Opens the generic share panel with type image/png. No result reaches onSharingFinished
		// from this path.
		ShowShareOtherDialog(message, attachmentPath, "image/png");
	}

	public void SharingActivityCallback(SharingResult result)
	{
		if(onSharingFinished != null)
		{
			onSharingFinished(SharingMode.Activity, result);
		}
	}

	public void ShareTwitter(string message, string attachmentPath, string contentType = "text/plain" )
	{
		string filePath = null;
		if (attachmentPath != null)
		{
			filePath = new System.Uri(attachmentPath).AbsolutePath;
		}

		bool result = false;

		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

		using(AndroidJavaClass cls = new AndroidJavaClass("com.renranix.common.SharePlugin"))
		{
			using(AndroidJavaObject sharePlugin = cls.CallStatic<AndroidJavaObject>("getInstance", jo))
			{
				result = sharePlugin.Call<bool>("openSpecificSharePanel", "twitter", message, filePath, contentType);
			}
		}


		// The plugin returns whether a panel opened. true is sent as "0" (Success) and false as
		// "2" (Error), following the enum order Success, UserCancelled, Error.
		if(result)
		{
			dispatcher.SharingTwitterCallback("0");
		}
		else
		{
			dispatcher.SharingTwitterCallback("2");
		}
	}

	public void SharingTwitterCallback(SharingResult result)
	{
		if(onSharingFinished != null)
		{
			onSharingFinished(SharingMode.Twitter, result);
		}
	}


	public void ShareFacebook(string message, string attachmentPath, string contentType = "text/plain")
	{
		string filePath = null;
		if (attachmentPath != null)
		{
			filePath = new System.Uri(attachmentPath).AbsolutePath;
		}

		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		bool result = false;
		using(AndroidJavaClass cls = new AndroidJavaClass("com.renranix.common.SharePlugin"))
		{
			using(AndroidJavaObject sharePlugin = cls.CallStatic<AndroidJavaObject>("getInstance", jo))
			{
				result = sharePlugin.Call<bool>("openSpecificSharePanel", "facebook", message, filePath, contentType);
			}
		}

		// Same mapping as Twitter: an opened panel reports Success, otherwise Error.
		if(result)
		{
			dispatcher.SharingFacebookCallback("0");
		}
		else
		{
			dispatcher.SharingFacebookCallback("2");
		}
	}

	public void SharingFacebookCallback(SharingResult result)
	{
		if(onSharingFinished != null)
		{
			onSharingFinished(SharingMode.Facebook, result);
		}
	}

	public void ShareInstagram (string message, string attachmentPath)
	{
		string filePath = null;
		if (attachmentPath != null)
		{
			filePath = new System.Uri(attachmentPath).AbsolutePath;
		}

		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

		bool result = false;
		using(AndroidJavaClass cls = new AndroidJavaClass("com.renranix.common.SharePlugin"))
		{
			using(AndroidJavaObject sharePlugin = cls.CallStatic<AndroidJavaObject>("getInstance", jo))
			{
				// Instagram always receives no message text and an image/png file.
				result = sharePlugin.Call<bool>("openSpecificSharePanel", "instagram", null, filePath, "image/png");
			}
		}
		if(result)
		{
			dispatcher.SharingInstagramCallback("0");
		}
		else
		{
			dispatcher.SharingInstagramCallback("2");
		}
	}

	public void SharingInstagramCallback(SharingResult result)
	{
		if(onSharingFinished != null)
		{
			onSharingFinished(SharingMode.Instagram, result);
		}
	}

	public void SaveToGallery (string title, string description, string albumName, string imagePath)
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

		using(AndroidJavaClass cls = new AndroidJavaClass("com.renranix.common.SharePlugin"))
		{
			using(AndroidJavaObject sharePlugin = cls.CallStatic<AndroidJavaObject>("getInstance", jo))
			{
				// imagePath is required here, since new Uri throws on null. No result is reported.
				sharePlugin.Call("saveToGallery", title, description, albumName, new System.Uri(imagePath).AbsolutePath);
			}
		}
	}

	public void SharingGalleryCallback(SharingResult result)
	{
		if(onSharingFinished != null)
		{
			onSharingFinished(SharingMode.Gallery, result);
		}
	}



	/**
	 * Open app page in store.
	 * @param {string} appID
	 */
	public static void OpenRateApp (string appID)
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

		using(AndroidJavaClass cls = new AndroidJavaClass("com.renranix.common.SharePlugin"))
		{
			using(AndroidJavaObject sharePlugin = cls.CallStatic<AndroidJavaObject>("getInstance", jo))
			{
				sharePlugin.Call("openRate", appID);
			}
		}
	}


	/**
	 * Open app page in app.
	 * @param {string} appID
	 */
	public static void OpenGiftApp (string appID)
	{
		// Not available on Android
	}


	/**
	 * Show Share Dialog.
	 */
	public static void ShowShareOtherDialog (string message, string imagePath, string type)
	{	
		string filePath = null;
		if (imagePath != null)
		{
			filePath = new System.Uri(imagePath).AbsolutePath;
		}

		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

		using(AndroidJavaClass cls = new AndroidJavaClass("com.renranix.common.SharePlugin"))
		{
			using(AndroidJavaObject sharePlugin = cls.CallStatic<AndroidJavaObject>("getInstance", jo))
			{
				sharePlugin.Call("openSharePanel", message, filePath, type);
			}
		}
	}

	/// <summary>
	/// Coroutine, to be run with StartCoroutine. A width or height of 0 uses the screen size; for
	/// example, 0 and 0 on a 1080x1920 screen give a 1080x1920 texture.
	/// </summary>
	public static System.Collections.IEnumerator CaptureScreenshot( System.Action<Camera> beforeCameraRendering = null, System.Action<Camera> afterCameraRendering = null, int screenshotWidth = 0, int screenshotHeight = 0 )
	{
		screenshotReady = false;
		// Waits until the frame has finished rendering before capturing.
		yield return new WaitForEndOfFrame();

		var fileName = Path.Combine( Application.persistentDataPath, "screenshot.png" );
		
		Debug.Log( "CaptureScreenshot: " + fileName );
		
		if( screenshotCameras == null || screenshotCameras.Count == 0 )
		{
			// The engine's capture is used in this branch, and screenshotReady stays false.
			Application.CaptureScreenshot( "screenshot.png" );
		}
		else
		{
			var width = screenshotWidth == 0 ? Screen.width : screenshotWidth;
			var height = screenshotHeight == 0 ? Screen.height : screenshotHeight;
			
			var screenshotTexture = new Texture2D( width, height, TextureFormat.RGB24, false );
			
			var renderTexture = RenderTexture.GetTemporary( width, height, 24 );
			
			var oldRenderTextures = new System.Collections.Generic.List<RenderTexture>();
			// Every camera is pointed at the same temporary texture, so later cameras draw over
			// earlier ones. The old targets are recorded in the same order for restoring.
			foreach( var i in screenshotCameras )
			{
				oldRenderTextures.Add( i.targetTexture );
				i.targetTexture = renderTexture;
			}
			
			var oldActive = RenderTexture.active;
			// ReadPixels reads from the active render texture, so this texture must be active
			// before the read.
			RenderTexture.active = renderTexture;
			foreach( var i in screenshotCameras )
			{
				if( beforeCameraRendering != null )
					beforeCameraRendering( i );
				
				i.Render();
				
				if( afterCameraRendering != null )
					afterCameraRendering( i );
			}
			
			screenshotTexture.ReadPixels( new Rect( 0, 0, width, height ), 0, 0 );
			screenshotTexture.Apply();
			
			var data = screenshotTexture.EncodeToPNG();
			
			try
			{
				using( var stream = new FileStream( fileName, FileMode.Create, FileAccess.Write ) )
				{
					var writer = new BinaryWriter( stream );
					
					writer.Write( data );
					writer.Flush();
					writer.Close();
				}
			}
			catch( System.Exception e )
			{
				// A failed write removes any partial file, so actionWithScreenshot finds no file.
				Debug.LogException( e );
				if( File.Exists( fileName ) )
					File.Delete( fileName );
			}
			
			// Restores targets by position, which depends on screenshotCameras keeping the same
			// order since the loop above.
			int j = 0;
			foreach( var i in screenshotCameras )
				i.targetTexture = oldRenderTextures[ j++ ];
			
			RenderTexture.active = oldActive;
			RenderTexture.ReleaseTemporary( renderTexture );
			
			Object.Destroy( screenshotTexture );
			
			screenshotReady = true;
		}
		

		// Runs after both branches, passing the PNG path to the plugin.
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		using(AndroidJavaClass cls = new AndroidJavaClass("com.renranix.common.SharePlugin"))
		{
			cls.CallStatic("updateThumbnail", jo, new System.Uri(fileName).AbsolutePath);
		}
	}
	
	/// <summary>
	/// Coroutine that waits at most one frame when screenshotReady is false. It then runs action
	/// only if screenshotPath exists, and otherwise logs.
	/// </summary>
	public static System.Collections.IEnumerator actionWithScreenshot( System.Action action, string screenshotPath )
	{
		if( !screenshotReady )
				yield return null;
		
		if( File.Exists( screenshotPath ) )
		{
			action.Invoke();
		}
		else
		{
			Debug.Log( "FAIL!" );
		}
	}


}
