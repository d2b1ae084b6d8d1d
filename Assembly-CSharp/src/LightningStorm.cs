using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LightningStorm : MonoBehaviour {
	
	public float boltSpacing = 3f;
	public float boltFrequency = 0.25f;
	/// <summary>
	/// Applies only once a bolt fires; a miss strikes empty ground through nullTarget.
	/// </summary>
	public float strikeFrequency = 0.5f; //chance to strike => play SFX + random target selection
	public float icarusHit = 0.333f; //Odds of Icarus being hit (chance of cobra)
	public float startAfter = 10f;
	
	public GameObject bolt;
	
	public Transform nullTarget;
	
	private Transform me;
	
	private SpawnPoint boltSpawn;
	
	private Vector3 original;
	
	public bool localObject = true;
	
	private void Awake() {
		me = transform;
		original = transform.position;
		
		boltSpawn = GetComponent(typeof(SpawnPoint)) as SpawnPoint;
		
		// Registration happens only if the manager exists when Awake runs; otherwise this storm
		// never sends or receives bolts.
		if(NetworkObjectManager.Instance) {
			NetworkObjectManager.Instance.RegisterObject(gameObject, OnSendUpdates, OnReceiveEvent);
		}
	}
	
	private void Start () {
		StartCoroutine(Bolts());
	}
	
	//NETWORKING
	
	public void SetLocal(bool local) {
		this.localObject = local;
	}
	
	
	//Bolts of lightning - the heart of the lightning system
	private IEnumerator Bolts() {
		yield return new WaitForSeconds(startAfter);
		
		// MissionManager.Instance must exist once startAfter has passed, or this loop throws.
		while(!MissionManager.Instance.MissionComplete) {

			// Waits between half and twice boltSpacing, so 3 gives 1.5 to 6 seconds.
			yield return new WaitForSeconds(boltSpacing * Random.Range(0.5f, 2.0f));
			
			// Only the local owner rolls for bolts; remote copies act solely on received events.
			if(localObject && Random.value < boltFrequency) {
				if(Random.value < strikeFrequency) {
					//Figure out what we can strike
					Allegiance allegiance = Random.value < icarusHit ? Allegiance.Icarus : Allegiance.Pirate;
					List<Target> candidates = new List<Target>();
					foreach(Target t in Target.AllTargets) {
						if(t.side == allegiance) {
							candidates.Add(t);
						}
					}
					
					Target[] possibles = candidates.ToArray();
					
					if(possibles.Length > 0) {
						Target strike = possibles[Random.Range(0, possibles.Length)];
						
						if(strike.side == Allegiance.Icarus) {
							//Snag all children
							Component[] colliders = strike.gameObject.GetComponentsInChildren(typeof(Collider));
							// Assumes the target has at least one collider; with none, indexing an
							// empty array throws.
							Component struck = colliders[Random.Range(0, colliders.Length)];
							
							boltSpawn.defaultTarget = struck.transform;
						} else {
							boltSpawn.defaultTarget = strike.me;
						}
						
						//Maximum distance, just basically stay around the original position
						me.position = Vector3.Scale(Random.insideUnitSphere, boltSpawn.ellipsoid) + original;
						
						//Networking
						if(strike!=null) {
							SendNetworkBolt();
							//New Lightning system
							boltSpawn.Spawn();
							ExplosionSystem.Instance.Thunder();
						}
					}
				}
				else if(nullTarget) {
					Vector3 pos = Vector3.Scale(Random.insideUnitSphere, boltSpawn.ellipsoid) + original;
	
					//Move lightning sources to our strike location
					transform.position = pos;
					
					//Move null target onto the floor in a place we can see it occur
					nullTarget.position =  new Vector3(pos.x, nullTarget.position.y, pos.z) + Vector3.Scale(Random.insideUnitSphere, new Vector3(100f, 0, 100f));
					boltSpawn.defaultTarget = nullTarget;
					
					//networking
					SendNetworkBolt();
					
					//New lightning system
					boltSpawn.Spawn();
					ExplosionSystem.Instance.Thunder();
				}
			}
		}
	}
	
	//NETWORKING
	private void SendNetworkBolt() {
		if(MultiplayerGame.IsNetworkGame && NetworkObjectManager.Instance) {
			// Not cached: a bolt is a one-shot strike, and cached events are handed out again on every read.
			VWEvent evt = new VWEvent("Bolt", name, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, "");
			evt.Set("target", boltSpawn.defaultTarget.name);
			evt.SetVector("pos", me.position.x, me.position.y, me.position.z);
			// Sent even for real targets, whenever a nullTarget is set.
			if(nullTarget) {
				evt.SetVector("npos", nullTarget.position.x, nullTarget.position.y, nullTarget.position.z);
			}
			
			NetworkObjectManager.Instance.SendEvent(evt);
		}
	}
	
	
	
	public void OnSendUpdates(List<VWEvent> events) {
		//No updates needed
	}
	
	//Spawn bolts
	public void OnReceiveEvent(VWEvent evt) {
		// "this" is false once destroyed, since the network callback can outlive the object.
		if(this && !localObject) {
			if(evt.Action == "Bolt") {
				Vector3 pos = UnityEventClient.GetVector3("pos", evt);
				
				me.position = pos;
				// npos comes only from a storm with a nullTarget, as this copy of it has.
				if(nullTarget) {
					nullTarget.position = UnityEventClient.GetVector3("npos", evt);
				}
				
				string target = evt.Get("target") as string;
				// Names are matched on receipt, so the target's name must be unique for
				// GameObject.Find to resolve it.
				if(nullTarget && target==nullTarget.name) {
					boltSpawn.defaultTarget = nullTarget;
					boltSpawn.Spawn();
					ExplosionSystem.Instance.Thunder();
				}
				else if(target!=null) {
					GameObject targetGameObject = GameObject.Find(target);
					if(targetGameObject) {
						boltSpawn.defaultTarget = targetGameObject.transform;
						boltSpawn.Spawn();
						ExplosionSystem.Instance.Thunder();
					}
				}	
			}
		}
	}
	
}
