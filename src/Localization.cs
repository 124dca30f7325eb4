/*
 * Resolves translated strings for the active language, which is read from Android's default locale
 * as language_country unless it is set. GetTranslations loads and caches one .strings file from
 * streaming assets for each translations ID. Localize looks up a key there and returns the key
 * itself when no translation is found. Setting a different language empties the cache so that the
 * files are read again.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;

public class Localization {
	//get active language Example [ko_KR]
	public static string systemLanguage
	{
		get {
			string lang;
			using (AndroidJavaClass cls = new AndroidJavaClass("java.util.Locale"))
			{
				using (AndroidJavaObject locale = cls.CallStatic<AndroidJavaObject>("getDefault"))
				{
					lang = locale.Call<string>("getLanguage") + "_" + locale.Call<string>("getCountry");
				}
			}
			
			return lang;
		}
	}
	
	static string m_activeLanguage = string.Empty;
	public static string activeLanguage
	{
		get { 
			if(m_activeLanguage.Length == 0) {
				m_activeLanguage = systemLanguage;
			}
			return m_activeLanguage; 
		}
		set {
			if (activeLanguage == value)
				return;
			
			m_activeLanguage = value;
			
			// reset cached translations
			m_allTranslations = new Dictionary<string, StringList>();
		}
	}
	
	public static string activeLanguageShort
	{
		get {
			if(m_activeLanguage.Length == 0) {
				m_activeLanguage = systemLanguage;
			}
			// Takes the first two characters, for example ko from ko_KR.
			return m_activeLanguage.Substring(0, 2);
		}
	}
	
	static string m_activeRegion = null;
	public static string activeRegion
	{
		get { 
			// Fixed to the first activeLanguage value read; later language changes do not update
			// it.
			if(m_activeRegion == null) {
				m_activeRegion = activeLanguage;
			}
			return m_activeRegion; 
		}
	}
	
	static string m_defaultLanguage = "en"; // default language for downloaded data
	
	static string m_shortDateFormat = null;
	public static string shortDateFormat
	{
		get {
			if(m_shortDateFormat == null) {
				m_shortDateFormat = "dd.MM.yyyy";
			}
			return m_shortDateFormat;
		}
	}
	
	static Dictionary<string, StringList> m_allTranslations;
	
	public static StringList GetTranslations(string translationsID)
	{
		if (m_allTranslations == null)
		{
			m_allTranslations = new Dictionary<string, StringList> ();
		}
		
		StringList translations;
		
		if (!m_allTranslations.TryGetValue (translationsID, out translations))
		{
			try
			{
				// For ID foo and language ko_KR, the tries are Localization/ko_KR_foo.strings,
				// then ko_foo.strings, then en_foo.strings; an empty or null ID gives
				// ko_KR.strings and so on.
				string fn = (string.IsNullOrEmpty(translationsID) ? string.Empty : ("_" + translationsID)) + ".strings";  
				string path = "Localization/" + activeLanguage + fn;
				byte[] data = Utils.LoadBinaryFromStreamingAssets(Application.streamingAssetsPath + "/" + path);
				
				if (data == null)
				{
					path = "Localization/" + activeLanguage.Substring(0, 2) + fn;
					data = Utils.LoadBinaryFromStreamingAssets(Path.Combine(Application.streamingAssetsPath, path));
					
					if (data == null)
					{
						path = "Localization/" + m_defaultLanguage + fn;
						data = Utils.LoadBinaryFromStreamingAssets(Path.Combine(Application.streamingAssetsPath, path));
					}
				}
				
				// If all three files are missing, data is null and the MemoryStream constructor
				// throws; the catch logs the exception and returns null.
				using (MemoryStream stream = new MemoryStream (data))
				{
					StreamReader reader = new StreamReader (stream);	
					
					translations = StringList.Read (reader);
				}
			}
			catch (Exception e)
			{
				Debug.LogException (e);
				translations = null;
			}
			
			// Null results are not cached, so a later call for the same ID tries the files again.
			if (translations != null)
			{
				m_allTranslations.Add (translationsID, translations);
			}
		}
		
		return translations;
	}
	
	public static string Localize(string stringToLocalize) {
		return Localize(stringToLocalize, string.Empty);
	}
	
	public static string Localize(string stringToLocalize, string translationsID)
	{
		string result = stringToLocalize;
		
		if (activeLanguage.Length == 0) {
			return null; // cannot get region, view not updated yet
		}
		
		StringList translations = GetTranslations(translationsID);

		// A miss, or a failed load, leaves the original key as the result.
		if(translations != null && translations.TryGetValue(stringToLocalize, out result)) {
			return result;
		}
		
		return stringToLocalize;
	}
}
