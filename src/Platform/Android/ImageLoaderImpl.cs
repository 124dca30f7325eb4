/*
 * Android side of the image loader. Each instance makes a persistent, uniquely named GameObject
 * carrying the dispatcher that receives plugin messages, gets the plugin singleton and forwards
 * load, texture and destroy calls to it.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace Platform.Android
{
	public class ImageLoaderImpl : IImageLoaderImpl
	{
		private string gameObjectName = "HDLoaderGameObject";
		public GameObject go = null;
		
		AndroidJavaObject HDSurfaceLoaderPlugin = null;
		
		public ImageLoaderImpl (int loaderIndex)
		{
			if( go == null )
			{	
				go = new GameObject();
				// The index suffix gives each loader its own message target, e.g. index 2 gives
				// "HDLoaderGameObject2".
				gameObjectName = gameObjectName + loaderIndex;
				go.name = gameObjectName;
				go.AddComponent<HDSurfaceLoaderDispatcher>();
				GameObject.DontDestroyOnLoad(go);
			}
			
			using (AndroidJavaClass jc = new AndroidJavaClass("com.renranix.solarwalk.HDSurfaceLoader")) 
			{     
                HDSurfaceLoaderPlugin = jc.CallStatic<AndroidJavaObject>("instance");                
            }
			
			HDSurfaceLoaderPlugin.Call("CreateImageLoader", loaderIndex);
		}
		
		public static bool FreeTextureMemory( int textureID )
		{
			return true;
		}
		
		public void Destroy( int index )
		{
			HDSurfaceLoaderPlugin.Call( "Destroy", index );
		}
		
		/// <summary>
		/// Returns immediately; the result arrives later through the registered data callback.
		/// </summary>
		public bool LoadImageData( int index, string textureName )
		{
			HDSurfaceLoaderPlugin.Call( "LoadImageData", index, textureName );			
			
			return true;
		}
		
		public bool LoadTexture( int index, int textureID )
		{
			HDSurfaceLoaderPlugin.Call( "LoadImageTexture", index, textureID );
			return true;
		}
		
		public bool FreeTexture( int textureID )
		{
			HDSurfaceLoaderPlugin.Call( "FreeImageTexture" );
            return true;
		}
		
		public void RegisterOnDataLoadedCallback( int index, GCHandle handle, string delegateFunction)
		{
            // The plugin is told this loader's GameObject name and the method to call when image
            // data is read.
            HDSurfaceLoaderPlugin.Call("SetDataLoadedCallback", gameObjectName, delegateFunction);
		}
		
		public void RegisterOnTextureLoadedCallback( int index, GCHandle handle, string delegateFunction)
		{
		}
	}
}
