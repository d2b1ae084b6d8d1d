/*
 * Rotates the object each frame by spin degrees per second.
 */
using UnityEngine;

public class Spin : MonoBehaviour {
	private Transform me;
	public Vector3 spin = Vector3.zero;
	void Awake() {
		me = transform;
	}
	
	void Update() {
		me.Rotate(spin * Time.deltaTime);
	}	
}
