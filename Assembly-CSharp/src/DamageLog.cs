/*
 * Keeps static tallies of hit count and total damage for each DamageSource name. It logs both,
 * along with damage divided by Time.time, at mission end or when the component is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageLog : MonoBehaviour
{
	public static Dictionary<string, int> hits = new Dictionary<string, int>();
	public static Dictionary<string, float> damage = new Dictionary<string, float>();
	
	public static void Record(DamageSource d, Target t, float dealt)
	{
		// The key is the source object's name, so separate sources that share a name are pooled
		// together.
		string key = d.name;
		if (hits.ContainsKey(key))
		{
			hits[key] += 1;
		}
		else
		{
			hits[key] = 1;
		}
		
		if (damage.ContainsKey(key))
		{
			damage[key] += dealt;
		}
		else
		{
			damage[key] = dealt;
		}
	}
	
	public void OnMissionEnd()
	{
		string log = "DamageLog.OnDisable:\n";
		foreach(string key in hits.Keys)
		{
			log += key + " " + hits[key] + " hits for " + damage[key] + "\n";
			// Time.time counts from game start, so this rate is averaged over the whole run, not
			// just the fight.
			log += key + " dps: " + (damage[key] / Time.time) + "\n";
		}
		Debug.Log(log);
	}
	
	public void OnDisable()
	{
		string log = "DamageLog.OnDisable:\n";
		foreach(string key in hits.Keys)
		{
			log += key + " " + hits[key] + " hits for " + damage[key] + "\n";
			log += key + " dps: " + (damage[key] / Time.time) + "\n";
		}
		Debug.Log(log);
	}
}
