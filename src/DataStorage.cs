/*
 * Stores and reads string values in PlayerPrefs by key; each put saves PlayerPrefs straight away.
 */
using UnityEngine;

public class DataStorage {
	public static void put(string key, string values){
		PlayerPrefs.SetString (key, values);
		PlayerPrefs.Save ();
	}

	public static string get(string key){
		return PlayerPrefs.GetString(key);
	}

	public static bool exist(string key){
		return PlayerPrefs.HasKey (key);
	}

}
