// this is just one spawn wave
using UnityEngine;

// a mission is made up of one or more waves. the waves for each mission are predefined
[System.Serializable]
public class Wave
{
	public SpawnPoint[] activated;		// different spawn points to start waiting for

	/// <summary>
	/// Indexed to match activated; missing entries mean no delay.
	/// </summary>
	public float[] activateDelays;		// one per spawnpoint
	/// <summary>
	/// Waited before the wave's spawn points start, on top of the previous wave's spacing.
	/// </summary>
	public float preWaveDelay;			// extra time before all points start waiting for enemies
	public float spawnTime;				// the length of time this wave goes before next one in message
}
