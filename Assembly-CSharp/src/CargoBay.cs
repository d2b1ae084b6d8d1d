/*
 * Tracks the cargo carried by a Target and sets it to the level's cargo amount in Start. Each hit
 * removes cargo once the target's life is below startLosingAt, and the cargo drops to zero if the
 * ship dies in Survival scoring.
 */
using UnityEngine;

public class CargoBay : MonoBehaviour {

	public int currentCargo;
	public int maxCargo = 1000;

	public int damageLossMultiplier = 15;
	public float startLosingAt = 0.80f;//Don't start losing cargo until target is this damaged.
	
	private Target myTarget;
	
	private float invMax = (float)1 / 1000;
	
	public float PercentCargo {
		get {
			return currentCargo * invMax;	
		}
	}

	// Use this for initialization
	void Awake () {
		currentCargo = maxCargo;
		
		myTarget = GetComponent(typeof(Target)) as Target;
	}
	
	void Start() {
		if(MissionManager.Instance && MissionManager.Instance.Level.cargo > 0) {
			int levelCargo = MissionManager.Instance.Level.cargo;
			maxCargo = levelCargo;
			currentCargo = levelCargo;
		}
		invMax = (float)1 / maxCargo;
	}
	
	private void OnHitBy(DamageSource d){
		if(MissionManager.Instance == null || !MissionManager.Instance.MissionComplete) {
			// The loss rate ramps from 75% to 100% as life falls from startLosingAt to 0. For
			// example, life 0.4 with startLosingAt 0.8 gives 0.5, then 0.875, so 10 damage costs
			// floor(15 × 0.875 × 10) = 131 cargo.
			float startPerc = (startLosingAt - myTarget.NormalizedLife) / startLosingAt;
			
			if(startPerc > 0) {
				
				startPerc *= .25f;
				startPerc += .75f;
				
				currentCargo -= Mathf.FloorToInt(damageLossMultiplier * startPerc * d.damage);
				if(currentCargo < 0) {
					currentCargo = 0;
				}
			}
		}
	}
	
	private void OnShipDeath() {
		if(MissionManager.Instance != null && !MissionManager.Instance.MissionComplete && MissionManager.Instance.Level.scoringMode == ScoringMode.Survival) {
			currentCargo = 0;	
		}
	}
}
