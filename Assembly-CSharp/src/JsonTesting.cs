/*
 * Exports an empty dictionary keyed by GunLocation to a JSON string with Jayrock and logs it. It
 * then imports that string back as an IDictionary of the same types. Any exception from either
 * step is logged as an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Jayrock.Json.Conversion;

using UnityEngine;

public class JsonTesting : MonoBehaviour {
	void Start () 
	{
		try
		{
		Dictionary<GunLocation, GunType> values = new Dictionary<GunLocation, GunType>();
		
		string output = Jayrock.Json.Conversion.JsonConvert.ExportToString(values);
		
		Debug.Log(output);
		
		Dictionary<GunLocation, GunType> loaded = Jayrock.Json.Conversion.JsonConvert.Import(typeof(IDictionary<GunLocation, GunType>), output) as Dictionary<GunLocation, GunType>;
		}
		catch(Exception e)
		{
			Debug.LogError(e);
		}
	}
}
