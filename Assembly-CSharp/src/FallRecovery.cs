/*
 * Once the object's world height falls below triggerHeight, sends StopFall to its components and
 * snaps it back to its starting local position.
 */
using UnityEngine;

public class FallRecovery : MonoBehaviour{
	
	public float triggerHeight;
	private Transform me;
	private Vector3 start;
	public int shipLayer;
	
	public FallRecovery() {
	}
	
	private void Awake () {
		me = transform;
		start = me.localPosition;
	}

	private void FixedUpdate () {
		if(me.position.y < triggerHeight) {
			SendMessage("StopFall", SendMessageOptions.DontRequireReceiver);
			me.localPosition = start;
		}
	}
	
	
}
