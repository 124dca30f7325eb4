/*
 * Receives plugin messages addressed by GameObject name and forwards a space-separated "index
 * width height grayscale" message to ImageLoader.
 */
using UnityEngine;
using System;

public class HDSurfaceLoaderDispatcher : MonoBehaviour
{   
	public HDSurfaceLoaderDispatcher ()
	{
	}
	
	public void LoadedTextureCallback(string msg)
	{

	}
	
	public void ReadTextureDataCallback(string msg)
	{
		// Each field must fit in a 16-bit integer.
		int index 		= Convert.ToInt16(msg.Split()[0]);
		int width 		= Convert.ToInt16(msg.Split()[1]);
		int height 		= Convert.ToInt16(msg.Split()[2]);
		int grayscale 	= Convert.ToInt16(msg.Split()[3]);
		
        Platform.ImageLoader.OnImageDataLoadedStatic(index, width, height, grayscale);        
	}
}
