/*
 * Drives the player ship. At load it scales each Target's life by the campaign armor level and
 * queues any configured starting damage. A coroutine then sums the DamageMotion entries every 0.1
 * s into a rotation, a velocity offset and a height loss, weighting each entry by how much of its
 * Target's life is gone. FixedUpdate eases the ship toward its start height minus that loss, and
 * after death it drops the ship under gravity. In network games the controlling side packs
 * repair-point target state into one event, and the other side copies it back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One damage effect. It applies in full when t is unset, or scaled by the fraction of t's life
/// that is lost; killsShip fires ship death once.
/// </summary>
[Serializable]
public class DamageMotion
{
	public Target t;
	public Vector3 velocity;
	public Vector3 rotation;
	public float lostHeight;
	public bool killsShip;
}

public class ShipManager : MonoBehaviour
{
	/// <summary>
	/// Each armor level adds this fraction of a target's life, so armor level 2 turns life 100 into
	/// 100 + 100 * 2 * 0.25 = 150.
	/// </summary>
	public const float armorHealthIncrease = 0.25f;
		
	public static ShipManager Instance;
	public Transform RespawnPoint;
	public CargoBay cargo;
	public float fullSpeed = 100;
	public DamageMotion[] damageMotions;
	public Vector3 lostShipVelocity;
	public float lostHeight = 0;
	public float wobbleSpeed = .25f;
	
	public float ForwardSpeed { 
		get {
			// lostShipVelocity.z is added to fullSpeed and the result is held within 0..fullSpeed;
			// with fullSpeed 100 and z of -30 the speed is 70.
			return MathLib.Clamp(fullSpeed + lostShipVelocity.z, 0f, fullSpeed);
		}
	}
	
	public bool IsAlive { get { return alive; } }
	bool alive = true;
		
	public List<RepairPoint> repairPoints = new List<RepairPoint>();
	
	bool localObject = true;
	
	public Transform me;
	Quaternion startRotation;
	Quaternion targetRotation;
	Vector3 targetForward;
	Vector3 startPosition;
	void Awake() {
		me = transform;
		// FixedUpdate measures height loss from this captured start height.
		startPosition = me.position;
		startRotation = me.rotation;
		Instance = this;
		cargo = FindObjectOfType(typeof(CargoBay)) as CargoBay;
		
		Component[] targets = GetComponentsInChildren(typeof(Target));
		
		// Armor scaling and the initial upgrade apply only to campaign play outside network games.
		if(Campaign.Instance != null && !MultiplayerGame.IsNetworkGame) { 
			Campaign.Instance.AddUpgrade("initial", Upgrade.InitialGuns);
			
			foreach(Target target in targets) { 
				// Based on player's armor level.
				target.life += target.life * Campaign.Instance.armorLevel * armorHealthIncrease;
			}
		}
		
		foreach(Target target in targets) { 
			if(ShipConfig.Instance != null && ShipConfig.Instance.initialDamage != null 
				&& ShipConfig.Instance.initialDamage.Length > 0) { 
				foreach(DamagedStart start in ShipConfig.Instance.initialDamage) { 
					// Targets are matched by object name, so duplicate entries for one name stack
					// in unappliedDamage.
					if(start.location == target.name) { 
						target.unappliedDamage += start.damage;
					}
				}
			}
		}
	}
	
	VWEvent shipUpdate;
	
	// Use this for initialization
	void Start () {
		
		if(MultiplayerGame.IsNetworkGame) { 
			LockCursor cursor = FindObjectOfType(typeof(LockCursor)) as LockCursor;
			cursor.enablePause = false;
			shipUpdate = new VWEvent("Ship", this.name, VWEvent.Delivery.Unverified, VWEvent.Caching.NoCache, "");
			// shipUpdate is reused for every send; the manager calls OnSendUpdates and
			// OnReceiveEvent.
			NetworkObjectManager.Instance.RegisterObject(this.gameObject, new NetworkObjectManager.EventListDelegate(OnSendUpdates), new VWEventDelegate(OnReceiveEvent));			
		}
		
		if(MissionManager.Instance) { 
			MissionManager.Instance.BroadcastMessage("OnShipLoaded");
		}

		// OnSendUpdates and OnReceiveEvent walk only the repair points found here at Start.
		Component[] components = GetComponentsInChildren(typeof(RepairPoint));
		foreach(RepairPoint repairPoint in components) { 
			repairPoints.Add(repairPoint);
		}
		
		StartCoroutine(DamageCheck());
	}
	
	public long lastRemoteUpdate;
	
	IEnumerator DamageCheck() { 
		while(this.alive) { 
			// Totals are rebuilt from zero on each pass, so repairing a target lowers its share
			// again.
			targetRotation = Quaternion.identity;
			
			lostShipVelocity = Vector3.zero;
			lostHeight = 0;
			
			DamageMotion[] damages = this.damageMotions;
			for(int i = 0, len = damages.Length; i < len; i++) {
				DamageMotion damage = damages[i];
				
				// An entry with no Target applies in full; a death it triggers is broadcast once
				// because the flag is then cleared.
				if(!damage.t) { 
					// Probably something like a cannon.
					targetRotation *= Quaternion.Euler(damage.rotation);
					lostShipVelocity += damage.velocity;
					lostHeight += damage.lostHeight;
					
					if(damage.killsShip) { 
						BroadcastMessage("OnShipDeath", SendMessageOptions.DontRequireReceiver);
						damage.killsShip = false;
					}
					
					continue;
				}
				
				if(damage.t.NormalizedLife < 1f) {
					// Did damage so far.
					float appliedDamage = 1f - damage.t.NormalizedLife;
					
					targetRotation *= Quaternion.Euler(damage.rotation * appliedDamage);
					lostShipVelocity += damage.velocity * appliedDamage;
					lostHeight += damage.lostHeight * appliedDamage;
					
					// Only a fully destroyed target can kill the ship.
					if(damage.t.NormalizedLife <= 0f) { 
						if(damage.killsShip) { 
							BroadcastMessage("OnShipDeath", SendMessageOptions.DontRequireReceiver);
							damage.killsShip = false;
						}
					}
				}
			}
			
			if(damageSmoke) { 
				// Smoke drifts back at a quarter of forward speed plus 4, so at speed 100 its
				// local z velocity is -29.
				damageSmoke.localVelocity = new Vector3(0, 0, -ForwardSpeed * 0.25f - 4);
			}
			
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	public void FixedUpdate() { 
		float height = me.position.y;
		if(height != startPosition.y - lostHeight) { 
			// Positive means the ship sits too low. The clamp limits movement to 1.5 units/s up
			// and 3 units/s down, so with dt 0.02 and the ship 5 too high it drops 0.06.
			float heightDifference = startPosition.y - lostHeight - me.position.y;
			
			me.position += new Vector3(0f, 
				MathLib.Clamp(heightDifference, -3 * Time.deltaTime, 1.5f * Time.deltaTime));
		}
		
		// Gravity is added on top of the clamped height correction.
		if(!alive) { 
			// Fall.
			me.position += Physics.gravity * Time.deltaTime;
		}
	}
	
	/// <summary>
	/// ForwardSpeed becomes 0, DamageCheck stops after its wait, and the extra 1000 height loss
	/// keeps the clamp pulling the ship down; the mission ends one frame later.
	/// </summary>
	public IEnumerator OnShipDeath() { 
		this.fullSpeed = 0f;
		alive = false;
		
		lostHeight += 1000;
		
		yield return 0;
		if(MissionManager.Instance) { 
			MissionManager.Instance.EndMission();
		}
	}
	
	public IEnumerator OnMissionEnd() { 
		this.StartCoroutine(SpriteHUD.Instance.Deactivate());
		IcarusMusic.EndMission(this.alive);
		yield return new WaitForSeconds(1.0f);
		
		PlayerCamera.playerCam.View = PointOfView.Overview;
		
		// The far clip plane is widened to 10000 for the overview camera.
		WinSettings.MainCamera.farClipPlane = 10000;
		
		LockCursor cursor = FindObjectOfType(typeof(LockCursor)) as LockCursor;
		cursor.enablePause = false;
		cursor.enableLock = false;
		Screen.lockCursor = false;

		yield return new WaitForSeconds(10.0f);
	}
	
	public ParticleEmitter damageSmoke;
	
	public void SetLocal(bool local) { 
		localObject = local;
		Debug.Log("SetLocal "+local);
	}
	
	public void OnSendUpdates(List<VWEvent> updates) { 
		// This uses Unity's destroyed-object check, so callbacks that arrive after destruction do
		// nothing.
		if(this == null) { 
			return;
		}
		
		localObject = NetworkObjectManager.Instance.LocalControl;
		if(localObject) { 
			foreach(RepairPoint repairPoint in repairPoints) { 
				if(repairPoint && repairPoint.enabled && repairPoint.repairTarget != null) { 
					// Values are scaled by 100 and truncated, so a life of 37.456 is sent as 3745.
					shipUpdate.SetInteger(repairPoint.name, (long)(repairPoint.repairTarget.unappliedDamage * 100));						
					shipUpdate.SetInteger(repairPoint.name + "_d", (long)(repairPoint.repairTarget.life * 100));						
				}
			}
			
			updates.Add(shipUpdate);
		}
	}

	public void OnReceiveEvent(VWEvent evt) { 
		if(this == null) { 
			return;
		}
		
		if(!localObject) {
			// Only paying attention to the host ship. 
			
			if(evt.Action == "Ship") { 
				foreach(RepairPoint repairPoint in repairPoints) { 
					if(repairPoint && repairPoint.enabled 
						&& repairPoint.repairTarget != null  
						&& evt.Timestamp > repairPoint.repairTarget.restoreTimeout) {
						long armorLife = evt.GetInteger(repairPoint.name + "_d");
						long unappliedDamage = evt.GetInteger(repairPoint.name);
						
						// A destroyed target is restored only when the host reports a life of at
						// least 1.0.
						if(repairPoint.repairTarget.life <= 0 && armorLife >= 100) { 
							// Restore.
							repairPoint.repairTarget.Restore();
						} 
						
						// Dividing by 100 undoes the sender's scaling: 3745 becomes 37.45.
						repairPoint.repairTarget.unappliedDamage = unappliedDamage * 0.01f;
						repairPoint.repairTarget.life = armorLife * 0.01f;
						
						repairPoint.repairTarget.restoreTimeout = evt.Timestamp;
						lastRemoteUpdate = evt.Timestamp;
					}
				}								
			}
		}
	}
}
