/*
 * Runs a zip extraction on a background thread while a Unity coroutine polls for the end, so
 * onFinish runs on the main thread. Extract creates a hidden host object once to own the
 * coroutines. ExtractCoroutine starts a worker and waits through WaitForComplete, which yields
 * once per frame until _isDone is set. ExtractCoroutine uses that host, so Extract must have run
 * at least once before ExtractCoroutine is called directly.
 */
using Evrerel;
using System.Collections;
using System.Threading;
using System;
using UnityEngine;

public class ThreadedExtractor
{
    public enum ExtractMode
    {
        FileMode = 0,
        FolderMode = 1,
    }

    /// <summary>
    /// Written by the worker thread and polled each frame by WaitForComplete on the main thread.
    /// </summary>
    private bool _isDone;
    private Exception _error;
    
    public ThreadedExtractor (string srcPath, string dstPath, ExtractMode mode)
    {
        // The worker starts as soon as the object is constructed. Nothing joins it, and its end is
        // seen only through _isDone.
        Thread thread = new Thread(new ThreadStart(() =>
                                                   {
                                                       try
                                                       {
                                                           // FolderMode calls ExtractFiles and FileMode calls
                                                           // UnzipFile.
                                                           if (mode == ExtractMode.FolderMode)
                                                               Zip.ExtractFiles(srcPath, dstPath);
                                                           else
                                                               Zip.UnzipFile(srcPath, dstPath);
                                                       }
                                                       catch (Exception e)
                                                       {
                                                           _error = e;
                                                       }
                                                       // Set after a return or a throw. A Zip failure is
                                                       // kept and raised on the main thread instead of
                                                       // onFinish.
                                                       _isDone = true;
                                                   }
                                                  ));

        thread.Start ();
    }
    
    static MonoBehaviour _instance = null;

    /// <summary>
    /// An empty component whose only job is to run coroutines.
    /// </summary>
    class Host : MonoBehaviour { }
    
    /// <summary>
    /// Creates the host object on first use and reuses it for later calls, then starts one
    /// coroutine per extraction.
    /// </summary>
    public static void Extract(string srcPath, string dstPath, ExtractMode mode, Action onFinish)
    {
        if (_instance == null)
        {
            GameObject ge = new GameObject ();
            _instance = ge.AddComponent<Host> ();
            
            ge.name = "Extractor";
            ge.hideFlags = HideFlags.HideInInspector;
        }
        
        _instance.StartCoroutine (ExtractCoroutine (srcPath, dstPath, mode, onFinish));
    }
    
    /// <summary>
    /// onFinish must not be null; it is called with no check once the thread is done, if the
    /// extraction succeeded. A failed extraction is thrown here, on the main thread, instead.
    /// </summary>
    public static IEnumerator ExtractCoroutine(string srcPath, string dstPath, ExtractMode mode, Action onFinish)
    {
        ThreadedExtractor extractAction = new ThreadedExtractor (srcPath, dstPath, mode);
        yield return _instance.StartCoroutine (extractAction.WaitForComplete ());
        if (extractAction._error != null)
            throw extractAction._error;
        onFinish ();
    }
    
    /// <summary>
    /// Yields null, which waits one frame, until the worker has set _isDone.
    /// </summary>
    public IEnumerator WaitForComplete ()
    {
        while (!_isDone)
        {
            yield return null;
        }
    }
}
