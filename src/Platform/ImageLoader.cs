/*
 * Loads images into textures in two stages. Load asks the platform code to read image data. The
 * data callback, routed by index through a static dictionary, creates a texture of the reported
 * size and has the platform fill it through its native ID. On iOS and Android the handler is then
 * called at once. A GCHandle holds each instance until Destroy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Platform
{
	public class ImageLoader
	{	
		private IImageLoaderImpl _impl;
		private int selfIndex = -1;
		
		public delegate void OnLoadingFinished(Texture2D t);
		private OnLoadingFinished _currentHandler;
		private string            _currentLoadName;
		private Texture2D         _texture;
		private static int instanceCounter = 0;
        private static Dictionary <int, ImageLoader> _instancesDict;
		GCHandle pinned;
		
		public ImageLoader()
		{
			CreateInstance();
			// The index is the counter before it is incremented, so the first loader is 0 and is
			// registered under the same key.
			selfIndex = instanceCounter;
			pinned = GCHandle.Alloc(this, GCHandleType.Normal);
			
			_impl = new Platform.Android.ImageLoaderImpl(selfIndex);
			
			_impl.RegisterOnDataLoadedCallback(selfIndex, pinned, "ReadTextureDataCallback");
			
			_instancesDict.Add(instanceCounter, this);
			
			instanceCounter ++;
		}
		
		static int texCounter = 0;
		
		public static void CreateInstance()
		{	
			if( _instancesDict == null ){
				_instancesDict = new Dictionary <int, ImageLoader> ();		
			}
		}
		
		public void Destroy()
        {
			_impl.Destroy( selfIndex );
			_instancesDict.Remove( selfIndex );
			pinned.Free();
		}
		
		public static void PrintTextureCounter()
		{
            Debug.Log("Print texture counter: " + texCounter);
		}
		
		public bool Load(string name, OnLoadingFinished handler)
		{
			// A load still in progress is only logged; its name and handler are overwritten.
			if(_currentLoadName != null)
			{
				Debug.Log("Image loader error");
			}
			
			_currentLoadName = name;
			_currentHandler  = handler;
			
			_impl.LoadImageData( selfIndex, _currentLoadName );
			return true;
		}
		
		public static bool FreeTextureMemory( int textureID )
		{
			 Android.ImageLoaderImpl.FreeTextureMemory( textureID );
            return false;
		}
		
		public static void DeleteTexture(Texture2D tex)
		{
			FreeTextureMemory(tex.GetNativeTextureID());
			UnityEngine.Object.DestroyImmediate(tex);

            texCounter--;
		}
		
		public static void OnImageDataLoadedStatic(int index, int width, int height, int grayscale)
        {	
			// Throws if no loader with that index exists, for example after Destroy.
			_instancesDict[index].OnImageDataLoadedPrivate(width,height, grayscale);
		}

		public static void OnImageTextureLoadedStatic(int index)
		{
			_instancesDict[index].OnImageTextureLoadedPrivate();
		}
		
		private void OnImageTextureLoadedPrivate()
		{
			// The handler is copied and the state cleared before the call, so the handler may
			// start another Load.
			OnLoadingFinished handler = _currentHandler;
			_currentLoadName      = null;
			_currentHandler       = null;
			handler( _texture );
		}
		
		private void OnImageDataLoadedPrivate (int width, int height, int grayscale)
		{
			
			TextureFormat format = TextureFormat.RGB24;
			// Grayscale images become Alpha8 textures; all others become RGB24.
			if (grayscale == 1)
				format = TextureFormat.Alpha8;

			_texture = new Texture2D( width, height, format, false);
            texCounter++;
			_impl.LoadTexture( selfIndex, _texture.GetNativeTextureID() );
			
			if(UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer || UnityEngine.Application.platform == RuntimePlatform.Android)
			{
				OnImageTextureLoadedPrivate();
           	}
		}
	}
}
