/*
 * Once fired, flies this object forward at speed. The Jag coroutine, every minStraight to
 * maxStraight seconds, turns it partly toward the target and then kicks it off course at random.
 * Update handles the fireNow and stopNow flags, moves the object and snaps it to targetPoint on
 * arrival; when idle it sits on targetBody if one is set.
 */
using UnityEngine;
using System;
using System.Collections;

public class Lightning : MonoBehaviour 
{
	public Transform targetBody;
	public Vector3 targetPoint;
	
	public float speed = 10;
	public float chaos = 1;
	public float minStraight = 0.1f;
	public float maxStraight = 0.2f;
	
	public bool fireNow = false;
	public bool stopNow = false;
	
	private float _speed;
	
	private Quaternion startR;
	private Vector3 startP;

	private Transform me;
	private Vector3 velocity;
	
	public void SetSpawnTarget(Transform t) {
		this.targetBody = t;
	}
	
	public void Awake() {
		me = transform;
		startR = me.rotation;
		startP = me.position;
		
		// A zero targetPoint counts as unset and becomes a point 500 units ahead.
		if(targetPoint == Vector3.zero) {
			targetPoint = me.position + me.forward * 500f;
		}
	}

	public void Fire() {
		// start from scratch
		me.rotation = startR;
		me.position = startP;
		
		// start movement
		_speed = speed;
		
		StopCoroutine("Jag");
		StartCoroutine("Jag");
	}

	public void Update()
	{
		if(fireNow) {
			Fire();
			fireNow = false;
			stopNow = false;
		}
		
		if(stopNow || There()){
			stopNow = false;
			fireNow = false;
			// done
			StopCoroutine("Jag");
			_speed = 0;
			me.position = targetPoint;
		}

		if(_speed > 0) {
			me.position += me.forward * _speed * Time.deltaTime;
		} else
		// not moving: follow the target body
	    if(targetBody != null)
		{
			// track the target
			me.position = targetBody.position;
		}
	}
	
	IEnumerator Jag()
	{
		while(true)
		{
			// get heading each time (targetPoints helps when crossing targets)
			if(targetBody != null)
			{
				targetPoint = targetBody.position;
			}
			Vector3 idealHeading = targetPoint - me.position;
			idealHeading.Normalize();
			
			float towardDot = Vector3.Dot(idealHeading,me.forward);
			// Swerve grows the more the object already points at the target: with chaos 1 and
			// heading straight at it, each axis gets a random turn of up to ±45°.
			float swerve = towardDot * chaos;

			// point forward then miss
			me.forward = Vector3.RotateTowards(me.forward, idealHeading, 0.5f, 15);
			
			me.Rotate(
				swerve*90*(UnityEngine.Random.value-0.5f),
				swerve*90*(UnityEngine.Random.value-0.5f),
				swerve*90*(UnityEngine.Random.value-0.5f)
			);

			// wait before jag
			yield return new WaitForSeconds(UnityEngine.Random.Range(minStraight,maxStraight));
		}
	}
	
	/// <summary>
	/// Worked: speed 10 and a 0.02 s frame give a threshold of 2, so arrival triggers within about
	/// 1.41 units.
	/// </summary>
	private bool There() {
		// we will cross target in next frame!
		return ((me.position - targetPoint).sqrMagnitude < speed*speed*Time.deltaTime);
	}
}
