using UnityEngine;

// this script makes an enemy shoot at the player while flying around in one of many ways

public class Strafer : WaypointSeeker
{
	public static int killed = 0;	// how many have been killed
	public StrafeMode behaviour = StrafeMode.Triangular;	// how to fly
	public string targetTag = "AutoTurretTarget";	// tag to shoot at
	public float runDistance = 200;					// how far to fly in meters
	protected EnemyFleet fleet;						// fleet this enemy belongs to
	private Transform lastTarget;					// last target, used to recalculate the waypoints
	private Vector3 initialForward;					// so that it can calculate the first waypoints
	private Vector3 initialRight;					// sideways direction at the start
	private Vector3 initialPosition;				// where it started
	
	public override void Awake()
	{
		base.Awake();
		// Waypoints are laid out from the spawn facing, not the current heading, so later rebuilds
		// keep the same axes.
		initialForward = me.forward;				// save the initial directions for calculating waypoints
		initialRight = me.right;
		initialPosition = me.position;
	}

	private void SetSpawnTarget(Transform t)					// spawner should call this after SetSpawn if the enemy has a target other than player
	{
		SetBehaviour(behaviour, t);
	}
	
	public void SetBehaviour(StrafeMode b, Transform t)			// set a new flying algorithm, takes different arguments for circular ships
	{
		lastTarget = t;

		behaviour = b;
		waypoints.Clear();
		// The target's height is replaced by our own, so only the Vertical mode leaves the plane.
		Vector3 targetPosition = new Vector3(t.position.x, me.position.y, t.position.z);	// don't try to fly above the player, only in the axis of the level
		switch (behaviour)
		{
		case StrafeMode.Triangular:				// fly in front of the target
			// This works out to 0.125 run lengths behind the target, e.g. -25 m for a 200 m run.
			Vector3 center = targetPosition + initialForward * runDistance * .125f - initialForward * runDistance * .25f;
			waypoints.Add(center + initialRight * preferredRange * 1.5f);
			waypoints.Add(targetPosition + initialForward * runDistance * .75f);
			waypoints.Add(center - initialRight * preferredRange * 1.5f);
			break;
		case StrafeMode.Flank:					// fly to the side
			waypoints.Add(targetPosition - initialForward * preferredRange * .6f - initialRight * preferredRange);
			waypoints.Add(targetPosition - initialForward * preferredRange * .6f + initialRight * preferredRange);
			waypoints.Add(targetPosition - initialForward * runDistance * .75f);
			break;
		case StrafeMode.Circular:				// fly in a square on the horizontal axis around the target
			waypoints.Add(targetPosition - initialForward * preferredRange);
			waypoints.Add(targetPosition - initialRight * preferredRange);
			waypoints.Add(targetPosition + initialForward * preferredRange);
			waypoints.Add(targetPosition + initialRight * preferredRange);
			break;
		case StrafeMode.CounterCircular:		// fly in a backwards square around the target
			waypoints.Add(targetPosition - initialForward * preferredRange);
			waypoints.Add(targetPosition + initialRight * preferredRange);
			waypoints.Add(targetPosition + initialForward * preferredRange);
			waypoints.Add(targetPosition - initialRight * preferredRange);
			break;
		case StrafeMode.Vertical:				// fly across the vertical axis
			waypoints.Add(targetPosition - initialForward * preferredRange * .5f);
			waypoints.Add(targetPosition - initialForward * preferredRange * .5f + Vector3.up * preferredRange);
			waypoints.Add(targetPosition - initialForward * runDistance);
			break;
		case StrafeMode.Line:					// fly along the horizontal axis in front of or behind the target
			Vector3 left = targetPosition - initialRight * preferredRange * .25f;
			Vector3 right = targetPosition + initialRight * preferredRange * .25f;
			Vector3 directionLeft = me.position - left;
			// The line is flown on whichever side, 0.25 preferred ranges off the target, is nearer
			// the enemy's current position.
			if (directionLeft.sqrMagnitude < (me.position - right).sqrMagnitude)	// fly in the closer direction
			{
				waypoints.Add(left - initialForward * runDistance * .75f);
				waypoints.Add(left);
				waypoints.Add(left + initialForward * runDistance * .75f);
				waypoints.Add(left + initialForward * runDistance * .75f - initialRight * preferredRange * .25f);
				waypoints.Add(left - initialForward * runDistance * .75f - initialRight * preferredRange * .25f);
			}
			else
			{
				waypoints.Add(right - initialForward * runDistance * .75f);
				waypoints.Add(right);
				waypoints.Add(right + initialForward * runDistance * .75f);
				waypoints.Add(right + initialForward * runDistance * .75f + initialRight * preferredRange * .25f);
				waypoints.Add(right - initialForward * runDistance * .75f + initialRight * preferredRange * .25f);
			}
			break;
		}
	}

	public void ResetWaypoints()						// when target switches since this needs a transform
	{
		if (lastTarget != null)
			SetBehaviour(behaviour, lastTarget);
	}
	
	public void SetSpawnSource(Transform t)				// take over the spawner's tag and target
	{
		SpawnPoint p = t.GetComponent(typeof(SpawnPoint)) as SpawnPoint;
		fleet = t.GetComponent(typeof(EnemyFleet)) as EnemyFleet;
		
		gameObject.tag = t.tag;							// get the spawner's properties
		if (fleet != null && p != null)					// if part of a fleet, use its attack behaviour
		{
			SetBehaviour(fleet.attackBehaviour, p.defaultTarget);	// to move in formation

		}
	}
	
	public void OnMissionEnd()							// fly away into the distance
	{
		waypoints.Clear();
		// A random point 10000 m away in any direction, including up or down.
		waypoints.Add(Random.onUnitSphere * 10000);
	}
}
