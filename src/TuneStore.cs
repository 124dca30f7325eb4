/*
 * Reads product settings from TuneStore.json in streaming assets once and builds the store file
 * names and URLs from them. Every public member calls InitStore first, and InitStore returns at
 * once after a successful parse. A parse failure logs an error and leaves the flag false, so the
 * next access tries again. The two file names are built on first use and then cached.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System;
using System.Collections.Generic;
using MiniJSON;
using System.Security.Cryptography;

public static class TuneStore
{
    private static string PlatformSuffix
    {
        get
        {
            return "android";
        }
    }
    
    private static bool _storeInitialized = false;
    private static string _storePrefsName = String.Empty;
    private static string _storeFileName = String.Empty;
    private static Dictionary<string, int> productVersions;
    
    private static string _storeFilesURL = String.Empty;
    private static string _storageURL = String.Empty;
    private static string _productName = String.Empty;
    private static string _productNameSuffix = String.Empty;
    private static string _specialSuffix = String.Empty;
    
    public static bool HasSpecialSuffix
    {
        get
        {
            InitStore ();
            return !String.IsNullOrEmpty (_specialSuffix);
        }
    }
    
    public static string SpecialSuffix
    {
        get
        {
            InitStore ();
            return _specialSuffix;
        }
    }
    
    /// <summary>
    /// Example: ProductName "Demo" with suffix "Lite" gives "DemoLite_StorePrefs_android.json".
    /// Without a suffix it gives "Demo_StorePrefs_android.json".
    /// </summary>
    public static string StorePrefsName
    {
        get
        {
            InitStore ();
            
            if (string.IsNullOrEmpty (_storePrefsName))
            {
                _storePrefsName = _productName;
                
                if (!string.IsNullOrEmpty (_productNameSuffix))
                {
                    _storePrefsName += _productNameSuffix;
                }
                
                _storePrefsName += "_StorePrefs";
                
                _storePrefsName += "_" + PlatformSuffix;
                _storePrefsName += ".json";
            }
            
            return _storePrefsName;
        }
    }
    
    /// <summary>
    /// Uses the same scheme as StorePrefsName, so "Demo" with "Lite" gives
    /// "DemoLite_Store_android.json".
    /// </summary>
    public static string StoreFileName
    {
        get
        {
            InitStore ();
            
            if (string.IsNullOrEmpty (_storeFileName))
            {
                _storeFileName = _productName;
                
                if (!string.IsNullOrEmpty (_productNameSuffix))
                {
                    _storeFileName += _productNameSuffix;
                }
            
                _storeFileName += "_Store";
            
                _storeFileName += "_" + PlatformSuffix;
                _storeFileName += ".json";
            }
            return _storeFileName;
        }
    }

    public static string StoreServerURL
    {
        get
        {
            InitStore ();
            return _storeFilesURL;
        }
    }
    
    public static string StorageURL
    {
        get
        {
            InitStore ();
            return _storageURL;
        }
    }
    
    /// <summary>
    /// Returns -1 for a product ID that is not in the versions object.
    /// </summary>
    public static int GetProductVersion (string productID)
    {
        InitStore ();

        int version = 0;
        
        if (!productVersions.TryGetValue (productID, out version))
        {
            version = -1;
        }
        
        return version;
    }
    
    /// <summary>
    /// Expects ProductName, ProductNameSuffix, StorageURL, StoreFilesURL and a versions object that
    /// maps product IDs to numbers. SpecialSuffix is optional.
    /// </summary>
    public static void InitStore ()
    {
        if (_storeInitialized)
            return;

        string path = Path.Combine (Application.streamingAssetsPath, Path.Combine ("Store", "TuneStore.json"));
        
        string text = Utils.LoadTextFromStreamingAssets (path);
        
        IDictionary	json = Json.Deserialize (text) as Dictionary<string, System.Object>;
        if (json == null)
        {
            Debug.LogError ("Error parsing TuneStore.json");
            return;
        }

        _productName = json ["ProductName"] as string;
        _productNameSuffix = json ["ProductNameSuffix"] as string;
        
        _storageURL = json ["StorageURL"] as string;
        _storeFilesURL = json ["StoreFilesURL"] as string;
        
        if (json.Contains ("SpecialSuffix"))
        {
            // When the key is absent, _specialSuffix stays empty and HasSpecialSuffix returns
            // false.
            _specialSuffix = json ["SpecialSuffix"] as string;
        }
        
        IDictionary versions_json = json ["versions"] as Dictionary<string, System.Object>;
        
        productVersions = new Dictionary<string, int> ();

        foreach (string key in versions_json.Keys)
        {
            int val = Convert.ToInt32 (versions_json [key]);
            productVersions.Add (key, val);
        }
        
        // The flag is set last, so if any earlier step throws, the next access parses the file
        // again.
        _storeInitialized = true;        
    }
}
