/*
 * Loads a JSON object of key/value text into a static table on Awake and answers lookups from it,
 * returning the key itself when no entry exists.
 */
using UnityEngine;
using System.Collections.Generic;
using Jayrock.Json.Conversion;

public class Strings : MonoBehaviour {
	public TextAsset sourceFile;
	static Dictionary<string, string> strings;
	
	public void Awake(){
		strings = new Dictionary<string, string>();
		if(sourceFile != null){
			var table = JsonConvert.Import(sourceFile.text) as System.Collections.IDictionary;
			foreach(string key in table.Keys)
			{
				// Values that are not strings are stored as their ToString text.
				strings[key] = table[key].ToString();
			}
		}
	}
	
	public static string Get(string key){
		var val = default(string);
		if(!strings.TryGetValue(key, out val)){
			// A missing key is returned unchanged.
			val = key;
		}
		return val;
	}
	
	public static bool IsString(string key){
		return strings.ContainsKey(key);
	}
	
}
