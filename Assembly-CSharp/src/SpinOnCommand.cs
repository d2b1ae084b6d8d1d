/*
 * Each click adds spinAmount degrees of pending rotation, worked off by one coroutine that turns
 * three quarters of the remainder per second.
 */
using UnityEngine;
using System.Collections;

public class SpinOnCommand : MonoBehaviour {
	public Vector3 spinAmount;
	private Vector3 remaining;
	
	void OnMouseDown () {
		if(remaining != Vector3.zero) {
			remaining += spinAmount;
		} else {
			StartCoroutine(Spin());
		}
	}
	
	public IEnumerator Spin() {
		remaining += spinAmount;
		Vector3 amt;
		while(remaining != Vector3.zero) {
			amt = remaining * 0.75f * Time.deltaTime;
			remaining -= amt;
			transform.Rotate(amt);
			yield return 0;
		}
	}
}
