/*
 * Times five million calls each of a direct method call, SendMessage with and without a required
 * receiver, BroadcastMessage, and SendMessage to a name with no receiver, logging the real time
 * since startup between batches.
 */
using UnityEngine;

public class MessageTest : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// One count is shared by every batch, so each logged interval covers the same number of
		// calls.
		int calls = 5000000;
		Debug.Log(Time.realtimeSinceStartup);
		for(int n=0;n<calls;n++) {
			Message();
		}
		Debug.Log(Time.realtimeSinceStartup);
		for(int n=0;n<calls;n++) {
			SendMessage("Message");
		}
		Debug.Log(Time.realtimeSinceStartup);
		for(int n=0;n<calls;n++) {
			SendMessage("Message", SendMessageOptions.DontRequireReceiver);
		}	
		for(int n=0;n<calls;n++) {
			BroadcastMessage("Message", SendMessageOptions.DontRequireReceiver);
		}	
		Debug.Log(Time.realtimeSinceStartup);
		for(int n=0;n<calls;n++) {
			SendMessage("NoMessage", SendMessageOptions.DontRequireReceiver);
		}	
		Debug.Log(Time.realtimeSinceStartup);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void Message() {
		float f = Random.value;
	}
}
