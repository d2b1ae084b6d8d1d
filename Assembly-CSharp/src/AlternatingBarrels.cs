/*
 * Plays a recoil animation on a set of barrels in turn, one per spawn event, timed by the
 * SpawnPoint's delay times the barrel count. Awake stores each barrel's rest position and a
 * retracted position pulled back along local forward by distance. OnSpawn picks the next barrel
 * round-robin and starts a coroutine that moves it between the two.
 */
using UnityEngine;
using System.Collections;

public class AlternatingBarrels : MonoBehaviour {
	public Transform[] barrels;
	
	private SpawnPoint spawnPoint;
	private int i;
	
	public float distance = 1.25f;
	
	private Vector3[] inPosition;
	private Vector3[] outPosition;
	
	private void Awake() {
		spawnPoint = GetComponent(typeof(SpawnPoint)) as SpawnPoint;
		inPosition = new Vector3[barrels.Length];
		outPosition = new Vector3[barrels.Length];
		for(int i = 0; i < barrels.Length; i++) {
			inPosition[i] = barrels[i].localPosition - Vector3.forward * distance;
			outPosition[i] = barrels[i].localPosition;
		}
	}
	
	
	
	private void OnSpawn() {
		StartCoroutine(AnimateBarrel(i));
		if(i < barrels.Length - 1) {
			i++;
		}
		else {
			i = 0;
		}
	}
	
	/// <summary>
	/// A cycle lasts delay × barrel count; e.g. delay 0.5 with 3 barrels gives 1.5 s: retract over
	/// 5% (0.075 s), hold for 15% (0.225 s), return over 75% (1.125 s).
	/// </summary>
	private IEnumerator AnimateBarrel(int i) {
		float sec = spawnPoint.delay * barrels.Length;
		
		float perc = 0;
		
		Vector3 inTarget = barrels[i].localPosition;
		float innerSpeed = 1 / (sec * 0.05f);
		while(perc < 1) {
			perc += Time.deltaTime * innerSpeed;
			barrels[i].localPosition = MathLib.Lerp3(outPosition[i], inPosition[i], perc);
			yield return 0;
		}
		
		float waitTimer = 0;
		while(waitTimer < (sec * 0.15f)) {
			waitTimer += Time.deltaTime;
			yield return 0;
		}
		
		float outerSpeed = 1 / (sec * 0.75f);
		while(perc > 0) {
			perc -= Time.deltaTime * outerSpeed;
			barrels[i].localPosition = MathLib.Lerp3(outPosition[i], inPosition[i], perc);
			yield return 0;
		}	
	}
}
