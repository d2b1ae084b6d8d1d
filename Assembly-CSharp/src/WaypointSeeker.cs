/*
 * Steers an object by blending a pull toward the current waypoint, a push away from nearby
 * colliders and a pull toward same-tagged neighbours, and can mirror its motion over the network.
 * The Think coroutine recomputes the unit direction next ten times a second. Each frame,
 * LocalUpdate turns heading toward next, builds velocity and moves. Remote copies also run
 * RemoteUpdate, which pulls them toward data from OnReceiveEvent, while local copies publish their
 * state through OnSendUpdates once Start registers them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WaypointSeeker : MonoBehaviour {
	public enum SeekerGoal {Seek, Evade};

	public float preferredRange = 100f; // range for which seeker is most relevant
	public float avoidRange = 50f; // personal space
	public float speed = 25f; // desired speed
	public float turnSpeed = 0.2f; // max radians per second turn
	public float damping = 0.1f; // counteracts acceleration
	public bool useGravity = true; // true if gravity should be added
	public float waypointWeight = 0.5f;
	public float avoidanceWeight = 0.25f;
	public float groupWeight = 0.25f;
	public float evadeTime = 1f; // how long to keep up the trajectory when a hit occurs
	public bool localObject = true; // true if movement is controlled here
	public string typeKey = "";
	public LayerMask avoidLayers = -1;
	public bool alwaysUpright = false;

	protected float invSqrAvoidRange;
	protected Vector3 next = Vector3.forward; // upcoming trajectory
	public Vector3 velocity = new Vector3(); // movement vector
	public SeekerGoal goal = SeekerGoal.Seek;
	protected Vector3 nextWaypoint;

	protected float remainingEvadeTime;
	protected Vector3 heading = Vector3.forward;
	protected Transform me;
	protected Vector3 avoid;
	protected Vector3 group;
	/// <summary>
	/// Starts at -1 so the first advance selects waypoints[0].
	/// </summary>
	protected int waypointIndex = -1; // next waypoint from waypoint list
	protected List<Vector3> waypoints = new List<Vector3>();
	protected bool alive = true;

	// Drones for local and remote calculate their movement differently
	protected InterpolatedVector remotePosition;
    protected InterpolatedQuaternion remoteRotation;
    protected Vector3 networkHeading;
    protected long lastTimestamp;

	private VWEvent evt;

	virtual public void Awake() {
		me = transform;
		heading = me.forward;
		invSqrAvoidRange = 1.0f / (avoidRange * avoidRange);
		remotePosition = new InterpolatedVector(me.position, 4.0f);
		remoteRotation = new InterpolatedQuaternion(me.localRotation, 4.0f);
	}

	virtual public void Start() {
		// Seeding nextWaypoint with the current position makes the first LocalUpdate with a
		// non-empty list switch straight to a waypoint when speed is non-zero.
		nextWaypoint = me.position;
		velocity = me.forward * speed;

		if(NetworkObjectManager.Instance) {
			NetworkObjectManager.Instance.RegisterObject(gameObject, OnSendUpdates, OnReceiveEvent);
			evt = new VWEvent("Seeker", name, VWEvent.Delivery.Unverified, VWEvent.Caching.Cache, ""); 
		}

		StartCoroutine(Think());
	}

	// Debugging aids
	virtual public void OnDrawGizmosSelected() {
		Gizmos.color = Color.green;
		Vector3 previous = Vector3.zero;
		// Starting from the last point closes the drawn loop, matching the index wrap in
		// LocalUpdate.
		if(waypoints.Count > 0)
			previous = waypoints[waypoints.Count - 1];
		foreach(Vector3 next in waypoints) {
			Gizmos.DrawSphere(next, 3f);
			Gizmos.DrawLine (previous, next);
			previous = next;
		}

		Gizmos.color = Color.blue;
		if(me) {
			Gizmos.DrawLine(me.position, nextWaypoint);
			Gizmos.color = Color.white;
			Gizmos.DrawLine(me.position, me.position + velocity * 4f);
		}

		if(remotePosition != null) {
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(remotePosition.Value, 5f);
		}
	}

	// Map out a path to be taken.
	virtual public IEnumerator Think() {
		while(alive) {
			if(goal == SeekerGoal.Seek) {
				Vector3 v = nextWaypoint - me.position;
				next = v.normalized * waypointWeight;
			} else if(remainingEvadeTime < 0f) {
				remainingEvadeTime = 0f;
				goal = SeekerGoal.Seek;
			} else if(Random.value < 0.1f) {
				next = Random.onUnitSphere;
			}

			Collider[] things;

			// find nearby objects to avoid
			if(avoidanceWeight > 0f) {
				things = Physics.OverlapSphere(me.position, avoidRange, avoidLayers);
				avoid = Vector3.zero;

				foreach(Collider thing in things) {
					if(thing != collider && thing.transform.parent != me) {
						Vector3 v = thing.transform.position - me.position;
						// Scales the offset to length avoidRange / distance, so closer colliders
						// push harder: with avoidRange 50, one at 10 units pushes 5 and one at 50
						// pushes 1.
						v *= avoidRange / v.sqrMagnitude;
						avoid -= v;
					}
				}

				if(avoid.sqrMagnitude > 1f) avoid.Normalize();
				next += avoid * avoidanceWeight;
			}

			// find nearby objects headed same way
			if(groupWeight > 0f) {
				things = Physics.OverlapSphere(me.position, avoidRange);

				group = Vector3.zero;
				foreach(Collider thing in things) {
					if(thing != collider && thing.tag == gameObject.tag) {
						Vector3 v = thing.transform.position - me.position;
						// The length becomes distance cubed over avoidRange squared, so farther
						// neighbours dominate; only the direction of the sum is used.
						v *= v.sqrMagnitude * invSqrAvoidRange;
						group += v;
					}
				}

				next += group.normalized * groupWeight;
			}

			next.Normalize();

			yield return new WaitForSeconds(0.1f);
		}
	}

	virtual public void Update() {
		LocalUpdate();

		if(!localObject) {
			RemoteUpdate();
		}
	}

	/// <summary>
	/// Extrapolates the last received position along the sender's next direction at speed, for the
	/// time since that data arrived.
	/// </summary>
	private void RemoteUpdate() {
		remotePosition.Update();
		remoteRotation.Update();
		
		Vector3 correctedPosition = remotePosition.Value + networkHeading * speed * remotePosition.TimeSinceData;

		Vector3 dif = (correctedPosition - me.position) * MathLib.Clamp01(1 - remotePosition.LerpWeight * 0.5f);

		float sqrDistance = dif.sqrMagnitude;
		
		// If we're off by a huge amount
		if(sqrDistance > speed * speed * 20f * 20f) {
			// A gap of more than 20 * speed (500 units at speed 25) snaps to the raw received
			// position.
			me.position = remotePosition.Value;
			return;
		}
		
		// Otherwise each axis of the correction is clamped to speed / 2 and applied per second.
		float t = speed * 0.5f;
		dif = new Vector3(MathLib.Clamp(dif.x, -t, t), 
		                  MathLib.Clamp(dif.y,-t, t), 
		                  MathLib.Clamp(dif.z, -t, t));
		
		me.position += dif * Time.deltaTime;
	}

	/// <summary>
	/// Runs for every copy, local or remote. The turn toward next is limited to turnSpeed * dt * (1
	/// - dp): zero when aligned, turnSpeed * dt at 90 degrees and twice that when facing away.
	/// </summary>
	private void LocalUpdate() {
		// First rotate towards the next thing we want to see
		float dp = Vector3.Dot(heading, next);

		// Adjust the heading towards the upcoming trajectory
		if(next != Vector3.zero && dp < 1.0f) 
			heading = Vector3.RotateTowards(heading, next, turnSpeed * Time.deltaTime * (2 - (1 + dp)), turnSpeed * Time.deltaTime);

		// With damping, the added speed balances the loss velocity * damping at speed / damping,
		// e.g. 25 / 0.1 = 250 units per second.
		if(alive) velocity += heading * (speed * Time.deltaTime);
		if(useGravity) velocity += Physics.gravity * Time.deltaTime * 0.5f;

		Vector3 v = nextWaypoint - me.position;

		if(waypoints.Count > 0) {
			// Switches once the waypoint is closer than four seconds of travel at the current
			// velocity; the index wraps, so the list loops.
			if(v.sqrMagnitude < (velocity * 4f).sqrMagnitude) {
				waypointIndex++;
				if(waypointIndex >= waypoints.Count) waypointIndex = 0;
				nextWaypoint = waypoints[waypointIndex];
			}
		}

		me.position = me.position + velocity * Time.deltaTime;

		// When a ShipManager exists, half its forward speed is subtracted along z each frame for
		// moving seekers.
		if(ShipManager.Instance && speed > 0f) 
			me.position -= new Vector3(0f, 0f, ShipManager.Instance.ForwardSpeed * Time.deltaTime * 0.5f);
		if(damping > 0f)
			velocity -= velocity * Time.deltaTime * damping;	

		// Only counts down; Think sees the negative value on its next tick and returns to Seek.
		if(goal == SeekerGoal.Evade && remainingEvadeTime >= 0f)
			remainingEvadeTime -= Time.deltaTime;

		if(alwaysUpright) {
			me.LookAt(me.position + new Vector3(heading.x, 0f, heading.z));
		} else {
			me.forward = heading;
		}
	}

	virtual public void OnHitBy(DamageSource d) {
		if(localObject && evadeTime > 0f) {
			next = Random.onUnitSphere;
			remainingEvadeTime = evadeTime;
			goal = SeekerGoal.Evade;
		}
	}

	public void OnSendUpdates(List<VWEvent> events) {
		// Unity's overloaded comparison treats a destroyed component as null, guarding callbacks
		// the network manager still holds.
		if(this == null)
			return;
		if(!localObject)
			return;

		Profiler.BeginSample("AllocateEvent");
		Vector3 angles = me.localEulerAngles;

		// The single event built in Start is refilled and appended on each call.
		evt.SetVector("p", me.localPosition.x, me.localPosition.y, me.localPosition.z);
		evt.SetVector("r", angles.x, angles.y, angles.z);
		evt.SetVector("n", next.x, next.y, next.z);
		Profiler.EndSample();

		events.Add(evt);
	}
	
	public void OnReceiveEvent(VWEvent evt) {
		if(this == null)
			return;
		if(localObject)
			return;
		if(evt.Action != "Seeker")
			return;

		// Drops repeated or out-of-order updates.
		if(evt.Timestamp <= lastTimestamp) {
			return;
		}

		Vector3 position = UnityEventClient.GetVector3("p", evt);
		Vector3 rotation = UnityEventClient.GetVector3("r", evt);
		Vector3 newNext = UnityEventClient.GetVector3("n", evt);

		// The received next becomes the direction RemoteUpdate extrapolates along.
		networkHeading = newNext;
		remotePosition.AddDataPoint(position);
		remoteRotation.AddDataPoint(Quaternion.Euler(rotation));
		lastTimestamp = evt.Timestamp;
	}

	public void SetLocal(bool local) {
		this.localObject = local;
	}
}
