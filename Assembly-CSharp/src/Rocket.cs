/*
 * Steers a Bullet toward a random collider on hitMask within sensorRange once grown, sometimes
 * switching to a nearer one, and pushes it forward each physics step with a random wobble.
 */
using UnityEngine;

public class Rocket : Bullet {
	public float impulse = 50f;
	public float sensorRange = 50f;
	public float zigWeight = 0.1f;
	public bool localObject = true;
	
	private Transform seeking;

	private Vector3 zigzag = Vector3.zero;
	public float turnSpeed;
	
	private InterpolatedTransform lerp;
	private long lastTimestamp;
		
	public void Start() {
		lerp = new InterpolatedTransform(transform, 4f);
	}

	public override void FixedUpdate () {	
		base.FixedUpdate();
		if(seeking == null && grown) {
			// The search runs only while no target is held; a destroyed target's Transform
			// compares equal to null, so the search starts again.
			Collider[] c = Physics.OverlapSphere(me.position, sensorRange, (int)hitMask);
			if (c.Length > 0) seeking = c[Random.Range(0, c.Length)].transform;
		}
		
		if(seeking != null) {
			if(Random.value < 0.2) {
				// About one step in five this re-picks among colliders within a third of the
				// range, which pulls the rocket toward closer targets.
				Collider[] c = Physics.OverlapSphere(me.position, sensorRange * .33f, (int)hitMask);
				if (c.Length > 0) seeking = c[Random.Range(0, c.Length)].transform;
			}
			me.forward = Vector3.RotateTowards(me.forward, seeking.position - me.position, turnSpeed, 0.0f);
		}

		
		if (Random.value < 0.2f) {
			// The wobble is rerolled about one step in five and kept between rerolls; its length
			// is at most zigWeight, e.g. 0.1 against a unit forward vector.
			zigzag = Random.insideUnitSphere * zigWeight;
		}
		rigidbody.AddForce((me.forward + zigzag) * impulse * Time.deltaTime);
	}
	
	public void SetLocal(bool local) {
		localObject = local;
	}
}
