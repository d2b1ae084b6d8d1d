/*
 * Periodically fires short bursts at a randomly chosen tagged object. AutoTarget waits startDelay,
 * takes the SpawnPoint as the gun, and then loops while alive. In that loop it picks a target when
 * needed, fires through BurstFire when the target is within range and (unless freeRotate) in front
 * of the turret, and then pauses. FixAim runs alongside in freeRotate mode, and OnDeath or
 * OnMissionEnd end both loops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AutoTurret : MonoBehaviour
{
	public float startDelay = 30;
	public float minTime = 2;
	public float maxTime = 5;
	public float burstTime = 0.5f;
	public float range = 200.0f;
	public string targetTag = "AutoTurretTarget";
	public Transform target;
	public bool freeRotate=false;
	
	Transform me;
	RadarBlip myBlip;
	SpawnPoint gun;
	
	bool alive = true;
	bool retarget = false;

	// Use this for initialization
	public void Start ()
	{
		me = transform;
		myBlip = GetComponent(typeof(RadarBlip)) as RadarBlip;
		
		StartCoroutine(AutoTarget());
		if(freeRotate) {
			StartCoroutine(FixAim());
		}
	}
	
	public IEnumerator AutoTarget() 
	{
		yield return new WaitForSeconds(startDelay);
    	gun = GetComponent(typeof(SpawnPoint)) as SpawnPoint;
    	gun.spawn = false;
    	while(alive) {
			if(retarget || target==null) {
				GetTarget();
			}
			if(target!=null) {
				float dist = Vector3.Distance(target.position,me.position);
				// Dot > 0 means the target lies in the half-space ahead of the turret's forward
				// axis; a free-rotating turret skips this test.
				if(dist < range && (freeRotate || Vector3.Dot(target.position-me.position,me.forward) > 0)) {
					if(!freeRotate) {
						me.LookAt(target.position);
					}
		    		yield return StartCoroutine(BurstFire());
					if(!freeRotate) {
			    		// Restores the local rotation to zero after each aimed burst, so the next
			    		// front-half test uses the rest orientation.
			    		me.localEulerAngles = new Vector3(0,0,0);
					}
		    		yield return new WaitForSeconds(Random.Range(minTime,maxTime));
		    	} else {
		    		yield return new WaitForSeconds(0.25f);
		    	}
		    } else {
		    	yield return new WaitForSeconds(0.25f);
		    }
    	}
	}
	
	public IEnumerator FixAim() 
	{
    	while(alive) {
    		// gun stays null until AutoTarget finishes its startDelay wait, so nothing turns
    		// before then, and afterwards aiming happens only while a burst is firing.
    		if(gun!=null && gun.spawn && target!=null) {
		    	me.LookAt(target.position);
		    }
		    yield return 0;
    	}
	}
	
	public void OnDeath()
	{
		alive = false;
	}
	public void OnMissionEnd()
	{
		alive = false;
	}
	
	public IEnumerator BurstFire() 
	{
		gun.spawn = true;
		if(myBlip) {
			myBlip.isActive = true;
		}
		yield return new WaitForSeconds(burstTime);
		gun.spawn = false;
		if(myBlip) {
			myBlip.isActive = false;
		}
	}
	
	void GetTarget()
	{
		GameObject[] allies = GameObject.FindGameObjectsWithTag(targetTag);
		List<Transform> alliance = new List<Transform>();
		foreach(GameObject g in allies) {
			if(g!=null) {
				alliance.Add(g.transform);
			}
		}
		// With no tagged objects the current target is left as it was, and AutoTarget polls again
		// every quarter second while it is null.
		if(alliance.Count > 0) {
			int targInd = Random.Range(0, alliance.Count);
			target = alliance[targInd];
			Debug.Log("targeting "+target.name);
		}
	}
}
