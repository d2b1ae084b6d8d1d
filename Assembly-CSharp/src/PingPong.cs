/*
 * Sets the object's height each frame from a coroutine started in Awake, bouncing it between 0 and
 * width at ten units per second of elapsed time, shifted by a random phase.
 */
using UnityEngine;
using System.Collections;

public class PingPong : MonoBehaviour {
	public float width = 2f;
	private float offset = Random.value;
	// Use this for initialization
	void Awake () {
		StartCoroutine(Pong());
	}
	
	private IEnumerator Pong() {
		while(true) {
			float t = 0;
			while(true) {
				t += Time.deltaTime;
				transform.position = new Vector3(transform.position.x, Mathf.PingPong((t + offset) * 10, width), transform.position.z);
				yield return 0;
			}
		}
	}
}
