/*
 * Collects the zeppelin's Targets and checks every 0.25 s whether any still has life. Once none
 * does and a hull is set, the hull is handed to physics and checking stops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Zeppelin : MonoBehaviour {
	public GameObject hull;
	
	List<Target> hitboxes;
	
	public void Awake() { 
		hitboxes = new List<Target>();
		
		Component[] components = GetComponentsInChildren(typeof(Target));
		foreach(Target hitbox in components) { 
			hitboxes.Add(hitbox);
		}
		
		StartCoroutine(ZepCheck());
	}
	
	IEnumerator ZepCheck() {
		bool checking = true;
		while(checking) {
			bool stillAlive = false;
			
			foreach(Target hitbox in hitboxes) {
				stillAlive |= (hitbox.NormalizedLife > 0);
			}
			
			// With no hitboxes the hull drops on the first check; without a hull the loop keeps
			// polling.
			if(!stillAlive) {
				if(hull != null) {
					checking = false;
					
					hull.rigidbody.useGravity = true;
					hull.rigidbody.isKinematic = false;
				
				}
			}
			
			yield return new WaitForSeconds(0.25f);
		}
	}
	
	public void OnDisable() { 
		Debug.Log("Game ends. "+Strafer.killed+" enemies destroyed.");
	}
}
