/*
 * Turns a dying object into a tumbling wreck and then removes it. OnDeath lets the rigidbody fall
 * without colliding and sets dying, so Update pushes it with a fixed random force each frame.
 * After half a second it hides every child mesh and schedules Cleanup, which stops the push and
 * destroys the object. With the defaults, destruction comes about 0.5 + 2 + 2 = 4.5 seconds after
 * death.
 */
using UnityEngine;
using System.Collections;

public class DeathSpiral : MonoBehaviour 
{
	public float destroyAfter = 2;
	public float deathForceMaxMagnitude = 10;
	public float deathForceDistance = 10;
	
	public bool dying = false;
	Vector3 deathForce;
	Vector3 deathForcePoint; 

	Transform me;
	
	// Use this for initialization
	public void Awake ()
	{
		me = transform;
	}

	public IEnumerator OnDeath()
	{
		dying = true;
		if(rigidbody) {
			rigidbody.useGravity = true;
			rigidbody.isKinematic = false;
			rigidbody.detectCollisions = false;
			deathForce = (Random.insideUnitSphere) * deathForceMaxMagnitude;
			deathForcePoint = (Random.insideUnitSphere) * deathForceDistance;
			// Setting the push point's height to deathForceDistance applies the force above the
			// centre, which adds spin as the object falls.
			deathForcePoint.y = deathForceDistance;
		}
		yield return new WaitForSeconds(0.5f);
		
		Component[] wingRenderers = GetComponentsInChildren(typeof(MeshRenderer));
		int w=0,wsize=wingRenderers.Length;
		MeshRenderer wing;
		while(w<wsize) {
			wing = (MeshRenderer)wingRenderers[w];
			wing.enabled = false;
			++w;
		}
		Invoke("Cleanup",destroyAfter);
	
	}
	
	public void Update()
	{
		if(dying && rigidbody) {
			rigidbody.AddForceAtPosition(deathForce,me.position+deathForcePoint);
		}
	}

	public void Cleanup()
	{
		dying = false;
		SmokingTarget smoker = GetComponentInChildren(typeof(SmokingTarget)) as SmokingTarget;
		smoker.enabled = false;
		if(rigidbody) {
			rigidbody.velocity = Vector3.zero;
			rigidbody.useGravity = false;
		}
		Destroy(gameObject,destroyAfter);
	}
}
