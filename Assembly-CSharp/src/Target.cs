using System;
using System.Collections.Generic;
using UnityEngine;

// This component endows its game object with targetable properties as well 
// as destruction properties.
//
// when a GameObject containing one of these components is destroyed, it takes the component with it.
// Effectively the GameObject has died, but also sends OnDeath broadcast messages so that other components 
// daughter to it can affect its death
public class Target : MonoBehaviour {

	#region publics
	public Transform me;
	public SmokingTarget smoker;
	public Transform[] detachOnDeath;
	public float life = 100;
	public Allegiance side = Allegiance.Icarus;
	public bool destroyOnDeath = true;
	public Vector3 damageEmissionCenter = Vector3.zero;
	public float damageEmissionRadius = 5;
	public float damageAppliedPerSecond = 100;
	public float unappliedDamage = 0;
	public GameObject deathEffect;
	public AudioSource healthIndicatorNoise;
	public AudioSource damageIndicatorNoise;
	public string helpKey = ""; // Help ID associated with event when life goes below helpAtHealth
	public long restoreTimeout = 0; // when set to some authoritative time, don't accept remote updates until we're ready...
	public bool localObject = true;
	#endregion
	
	#region privates
	private List<Collider> damagedBy = new List<Collider>();
	
	private static List<Target> all = new List<Target>();
	public static List<Target> AllTargets { get { return all; } }

	/// <summary>
	/// Linear search that returns the first target with that name, or null if none matches.
	/// </summary>
	public static Target ByName(string nm) {
		foreach(Target t in all) if(t.name == nm) return t;
		return null;
	}
	
	private float invMax = 1;
	private float wobbly;
	public float helpAtHealth = 0;
	private float maxLife;
	private bool isDead = false;
	#endregion
	
	#region properties
	public float NormalizedLife { get { return life*invMax; } }
	public float WobblyLife { get { return wobbly*invMax; } }
	public float MaxLife { get { return maxLife;  } }
	#endregion
	
	#region Monobehaviour

	private void Awake() {
		
		// Awake adds the target and OnEnable adds it only if absent, because both run when the
		// target is first enabled. OnDisable removes it, so AllTargets holds only enabled targets.
		all.Add(this);
	}
	private void Start() {
		me = transform;
		maxLife = life;
		wobbly = life;
		// NormalizedLife is life/maxLife, so 40 of 100 gives 0.4.
		invMax = 1/maxLife;
		if (NetworkObjectManager.Instance)
			NetworkObjectManager.Instance.RegisterObject(gameObject, null, new VWEventDelegate(OnReceiveEvent));
	}

	private void OnLevelWasLoaded() {
		// A target that started with positive life returns to full life when a level loads.
		if(maxLife > 0) life = maxLife; // for test objects
	}
	
	// draw gizmos
	public void OnDrawGizmosSelected() {
		Transform t = transform;
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(t.position + t.TransformDirection(damageEmissionCenter), damageEmissionRadius);
	}
	#endregion
	
	private void OnCollisionEnter(Collision c) 		{ ApplyDamageFrom(c.gameObject); }
	private void OnParticleCollision(GameObject other){ ApplyDamageFrom(other); }
	private void OnTriggerEnter(Collider other){ 
		// A trigger deals damage once per entry. Leaving clears it, so entering again deals damage
		// again.
		if(damagedBy.Contains(other)) return;
		ApplyDamageFrom(other.gameObject);
		damagedBy.Add(other);
	}
	private void OnTriggerExit(Collider other){ 
		damagedBy.Remove(other);
	}
	#region public methods
	public void ApplyHealing(float h) {
		if(enabled && !isDead) {
			life += h;
			CheckLife();
		}
	}
	
	public void Restore() {
		restoreTimeout = ShipManager.Instance.lastRemoteUpdate + 5000000;
		isDead = false;
		life = maxLife;
		unappliedDamage = 0;
		CheckLife();
	}
	
	#endregion
	#region Private methods
	void Update() {
		// incrementally apply damage
		if(unappliedDamage > 0 && !isDead) {
			// only while no mission has been completed
			if(MissionManager.Instance == null || !MissionManager.Instance.MissionComplete)
			{
				// Queued damage drains at damageAppliedPerSecond, never more than what is left. At
				// 100 per second and 60 fps, about 1.67 is taken per frame.
				float dt = damageAppliedPerSecond*Time.deltaTime;
				float applied = Mathf.Min(dt, unappliedDamage);
				unappliedDamage -= applied;
				if(unappliedDamage<0) unappliedDamage = 0;
				life -= applied;
				CheckLife();
			}
			
		}
		
		// The display value eases toward real life by the gap times deltaTime each frame. It
		// closes fast at first, then slows.
		if(wobbly != life) wobbly += (life - wobbly)*Time.deltaTime;
	}
	
	private void CheckLife() {
		if(life >= maxLife) life = maxLife; // reduce chances we have target life out of whack with reality.
		SendMessage("OnHealthChange", life, SendMessageOptions.DontRequireReceiver);
		// Each help tip is shown once per helpKey across the campaign, and only outside network
		// games.
		if(helpAtHealth > 0 && NormalizedLife <= helpAtHealth && helpKey.Length > 0 && Campaign.Instance != null && !Campaign.Instance.tipsViewed.Contains(helpKey) && !MultiplayerGame.IsNetworkGame)
		{
			PopupHelp.Instance.OnOnetimeHelpEvent(helpKey);
			Campaign.Instance.tipsViewed.Add(helpKey);
		}
		if(healthIndicatorNoise) {
			if(!healthIndicatorNoise.isPlaying) healthIndicatorNoise.Play();
				// Pitch runs from 0.25 at zero life up to 1 at full life.
				healthIndicatorNoise.pitch = 0.25f+NormalizedLife*0.75f;
		}
		// The warning plays only below half life. Its pitch rises from 0.75 at half life to 1 at
		// zero.
		if(damageIndicatorNoise && NormalizedLife < 0.5f) {
			if(!damageIndicatorNoise.isPlaying) damageIndicatorNoise.Play();
			damageIndicatorNoise.pitch = 0.5f+(1-NormalizedLife)*0.5f;
		} else if(damageIndicatorNoise && damageIndicatorNoise.isPlaying) damageIndicatorNoise.Stop();
		if(life <= 0) {
			if(healthIndicatorNoise)
				healthIndicatorNoise.Stop();
			isDead = true;
			BroadcastMessage("OnDeath", SendMessageOptions.DontRequireReceiver);
			// Destruction waits 0.2 seconds. The OnDeath broadcast above has already run by then.
			if(destroyOnDeath) Destroy(gameObject, 0.2f);
			
			// Detached transforms lose their parent, so they are not destroyed with this object.
			if(detachOnDeath != null && detachOnDeath.Length > 0) {
				foreach(Transform t in detachOnDeath) {
					t.parent = null;
				}
			}
		}
		// Clamping comes after the death check, so a negative life still triggers death first.
		MathLib.RefClamp(ref life, 0, maxLife);
	}
	
	public void OnShipDeath() {
		// apply all remaining damage
		unappliedDamage = life;
	}
	
	public void ApplyDamageFrom(GameObject source) {
		if(enabled) {
			DamageSource ds = source.GetComponent(typeof(DamageSource)) as DamageSource;
			// Only hits from local sources of another side count. Remote hits arrive as TargetHit
			// events.
			if(ds != null && ds.localObject && ds.side != side) {
				if(ds.side == Allegiance.Icarus && ds.showHitsInHUD) {
					SpriteHUD.Instance.FlashWeaponHit(Camera.main.WorldToScreenPoint(me.position));
				}
				// A kill counts only if this hit tips the pending total to life or above. With
				// life 50 and 30 pending, a 25 hit gives 55 and counts. Later hits find pending at
				// or above life and do not count.
				if(unappliedDamage < life && side == Allegiance.Pirate) {
					// This also includes damage that is too small to one-shot with, but would have killed it anyway...
					float pendingDamage = unappliedDamage + ds.damage + ds.percentDamage*maxLife;
					if(pendingDamage >= life && IcarusPlayerObject.LocalPlayer != null) {
						IcarusPlayerObject.LocalPlayer.myKills++;
					}
				}
				
				DamageLog.Record(ds, this, ds.damage + ds.percentDamage*maxLife);
				ApplyDamage(ds.damage, ds.percentDamage);
				ds.SendMessage("OnHit", SendMessageOptions.DontRequireReceiver);
				SendMessage("OnHitBy", ds, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	public void ApplyDamage(float damage, float percentDamage) {
		if(enabled) {
			// percentDamage is a fraction of maxLife, so 0.1 on 200 adds 20.
			unappliedDamage += damage + percentDamage*maxLife;
			// The displayed health drops at once, with random jitter of ±damage. Update then eases
			// it back toward life.
			wobbly -= damage + percentDamage*maxLife + UnityEngine.Random.Range(-damage, damage);
		}
	}
	
	void OnEnable() {
		if(!all.Contains(this)) all.Add(this);
		if(smoker != null)
			smoker.AddTarget(this);
	}
	
	void OnDisable() {
		all.Remove(this);
		if(smoker!=null)
			smoker.RemoveTarget(this);
	}
	
	void OnDeath() {
		if(deathEffect) {
			Instantiate(
				deathEffect,
				me.position + me.rotation*damageEmissionCenter, 
				Quaternion.identity
			);
		}
	}
	
	void OnHitBy(DamageSource d) {
		// Only send events for non-player targets in network games
		if(enabled && side != Allegiance.Icarus && NetworkObjectManager.Instance && MultiplayerGame.IsNetworkGame)
		{
			// Delivery goes only to others because the sender already applied this hit locally.
			VWEvent hitEvent = new VWEvent("TargetHit", name, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, "");
			hitEvent.SetVector("dmg", d.damage, d.percentDamage, 0);
			NetworkObjectManager.Instance.SendEvent(hitEvent);
		}
	}
	
	// handle multiplayer damage and restore events
	void OnReceiveEvent(VWEvent evt) {
		// Unity reports a destroyed object as null, and this callback can still fire after
		// destruction.
		if(this == null) return; // On the way out...
		if(evt.Action == "TargetHit") {
			Vector3 dmg = UnityEventClient.GetVector3("dmg", evt);
			// Goes straight to ApplyDamage, so received hits neither count kills nor get sent
			// again.
			ApplyDamage(dmg.x, dmg.y);
		}
		else if(evt.Action == "TargetRestore")	Restore();
	}
	
	// for helping localize targets...
	void SetLocal(bool local)				{ localObject = local; }
	#endregion
}
