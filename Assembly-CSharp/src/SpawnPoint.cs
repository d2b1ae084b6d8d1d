/*
 * Instantiates copies of a prefab on a timer while the spawn flag is set, or on demand through
 * Spawn. FixedUpdate adds up time and spawns once it passes delay. Each copy gets a random
 * position within the ellipsoid, random rotation jitter, and forward speed plus any parent body's
 * velocity. It is also sent messages naming its source, its local flag and the default target.
 * Setting spawn also toggles continuous particles and looping audio.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpawnPoint : MonoBehaviour {
	public GameObject spawned;
	public GameObject spawnEffect;
	public ParticleEmitter spawnParticles;
	public bool emitOnSpawn;
	public bool continuousEmission = true;
	public int spawnAtOnce = 1;
	public float delay;
	public float variance;
	public float initialSpeed;
	public Vector3 ellipsoid = Vector3.zero;
	/// <summary>
	/// Taken from this object's or its parent's Rigidbody so that spawned copies inherit the
	/// carrier's motion.
	/// </summary>
	private Rigidbody parentBody;
	
	private bool _spawn;
	public bool spawn {
		set {
			_spawn = value;
			// The setter acts on every assignment, including repeats of the current value.
			if (spawnParticles && continuousEmission) spawnParticles.emit = value;
			if (audioSrc && continuousAudio) {
				if (value) {
					audioSrc.Play();
				} else {
					audioSrc.Stop();
				}
			}
		}
		get {
			return _spawn;
		}
	}
	public bool startSpawn;
	private float timeSinceSpawn;
	
	private Transform me;
	private int shotsFired = 0;
	public Transform defaultTarget;
	private Vector3 lastPosition;
	private AudioSource audioSrc;
	public bool continuousAudio;
	public bool localObject = true;
	public float RechargeTime {
		get {
			// Seconds until the next timed spawn, clamped at zero; the setter shifts
			// timeSinceSpawn, so RechargeTime = 1 with delay 3 sets it to 2.
			return Mathf.Max(0f, delay - timeSinceSpawn);
		}
		set {
			timeSinceSpawn = delay - value;
		}
	}
	
	// Use this for initialization
	void Awake () {
		audioSrc = GetComponent(typeof(AudioSource)) as AudioSource;
		me = transform;

		if(rigidbody) {
			parentBody = rigidbody;
		} else if(me.parent && me.parent.rigidbody) {
			parentBody = me.parent.rigidbody;
		}
	}
	
	void OnDrawGizmosSelected() {
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, this.ellipsoid.magnitude);
	}
	
	void Start() {
		spawn = startSpawn;
		lastPosition = me.position;
		// Starting at delay makes the first FixedUpdate with spawn on fire at once, since the
		// added deltaTime pushes it past delay.
		timeSinceSpawn = delay;
	}
	public void TimedSpawn(float startAfter, float endAfter) {
		// String-based stop and start let a new window replace a running one.
		StopCoroutine("DoTimedSpawn");
		StartCoroutine("DoTimedSpawn", new Vector2(startAfter, endAfter));
	}
	
	private IEnumerator DoTimedSpawn(Vector2 timing) {
		spawn = false;
		yield return new WaitForSeconds(timing.x);
		spawn = true;
		yield return new WaitForSeconds(timing.y);
		spawn = false;
	}
	
	public void FixedUpdate () {
		timeSinceSpawn += Time.deltaTime;
		// At most one spawn per physics step, so a delay shorter than the fixed timestep cannot
		// raise the rate.
		if (spawn && timeSinceSpawn > delay) {
			Spawn();
		}
		lastPosition = me.position;
	}
	
	public GameObject Spawn () {
		timeSinceSpawn = 0;
		shotsFired++;	
		GameObject spawn = null;
		if (spawned) {
			for (int i = 0; i < spawnAtOnce; i++) {
			
				// Each copy sits at a random point in a unit sphere scaled per axis by ellipsoid;
				// a zero ellipsoid puts every copy at this position.
				spawn = Instantiate(spawned, me.position + Vector3.Scale(ellipsoid, Random.insideUnitSphere), me.rotation) as GameObject;
				spawn.name = spawned.name;
				Transform spawnTrans = spawn.transform;
				Rigidbody spawnBody = spawn.rigidbody;
				if (variance > 0.0f) {
					// Adds up to plus or minus variance degrees on each axis.
					spawnTrans.Rotate(Random.Range(-variance, variance),
						Random.Range(-variance, variance), Random.Range(-variance, variance));
				}
				
				Vector3 vel = spawnTrans.forward * initialSpeed;
				if (parentBody) {
					vel += parentBody.velocity;
				}

				// Kinematic or body-less copies get their velocity through a SetVelocity message
				// instead.
				if (spawnBody != null && !spawnBody.isKinematic) {
					spawnBody.velocity = vel;
				} else {
					spawn.SendMessage("SetVelocity", vel, SendMessageOptions.DontRequireReceiver);
				}
				
				spawn.BroadcastMessage("SetSpawnSource", me, SendMessageOptions.DontRequireReceiver);
				
				spawn.BroadcastMessage("SetLocal", localObject, SendMessageOptions.DontRequireReceiver);
				
				if (defaultTarget != null) {
					spawn.BroadcastMessage("SetSpawnTarget", defaultTarget, SendMessageOptions.DontRequireReceiver);			
				}
			}
			// Only the last copy is passed to OnSpawn receivers on this object and its parents.
			me.SendMessageUpwards("OnSpawn", spawn, SendMessageOptions.DontRequireReceiver);
		}
		
		if (spawnEffect) {
			Instantiate(spawnEffect, me.position, me.rotation);	
		}
		
		if (spawnParticles && emitOnSpawn) {
			spawnParticles.Emit();
		}
		
		if (audioSrc && !continuousAudio) {
			SoundEffects.PlayOneShot(audioSrc.clip, me.position, audioSrc.volume, audioSrc.rolloffFactor);
		}
		// Null when no prefab is set; otherwise the last copy made.
		return spawn;
	}
	
	public void SetLocal(bool local) {
		localObject = local;
	}
}
