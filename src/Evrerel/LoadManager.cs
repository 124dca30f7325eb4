/*
 * Loads asset bundles for any caller and runs the loads as coroutines on one hidden component,
 * created on first use. LoadAsset checks that the file exists, creates the component and queue if
 * needed, prefixes the path and enqueues it under a lock. Each frame, Update starts one Load
 * coroutine per queued entry and clears the queue under the same lock. Load fetches the bundle
 * with WWW and hands it to the caller's delegate, or hands it null on error.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Evrerel
{
	public class LoadManager : MonoBehaviour {
		public delegate void CompleteDelegate(AssetBundle assetBundle);
		
		static LoadManager instance = null;
		static Queue<PathObject> actions;
		
		private struct PathObject {
			public string path;
			public CompleteDelegate complete;
			
			public PathObject(string path, CompleteDelegate complete) {
				this.path = path;
				this.complete = complete;
			}
		}
		
		static void Instantiate()
		{
			if(null == instance)
			{
				GameObject g = new GameObject("[LoadManager]");
				g.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable;
				instance = g.AddComponent<LoadManager>();
				actions = new Queue<PathObject>(); 
			}
		}
		
		public static void LoadAsset(string path, CompleteDelegate complete)
		{
			// The lambda given to the check completes the caller with null; when the check returns
			// false, nothing is queued.
			if(Utils.IsFileExists(path, ()=>complete(null)) == false)
				return;
			
			Instantiate();
			path = Utils.AddAssetBundlePrefix(path);
			Add(path, complete);
		}
		
		static void Add(string path, CompleteDelegate complete)
		{
			lock (actions)
			{
				actions.Enqueue(new PathObject(path, complete));
			}
		}
		
		IEnumerator Load(string path, CompleteDelegate complete)
		{
			WWW www = new WWW(path);
			yield return www;
			
			if(null == www.error)
			{
				AssetBundle bundle = www.assetBundle;
				complete(bundle);
			}
			else
			{
				complete(null);
			}
			// The download's data is freed now; a bundle taken from it stays loaded.
			www.Dispose();
			
			yield break;
		}
		
		void Update()
		{
			if(null == actions)
				return;
			
			lock (actions)
			{
				foreach(var pathObj in actions)
				{
					StartCoroutine(Load(pathObj.path, pathObj.complete));
				}
				
				actions.Clear();
			}
		}
	}
}
