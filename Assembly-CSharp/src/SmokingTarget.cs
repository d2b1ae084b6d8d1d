/*
 * Drives one particle emitter as damage smoke for a list of registered Target objects. Each frame
 * while time runs, more than one target means single particles emitted at damaged targets'
 * emission points. With exactly one damaged target, the emitter's own continuous emission is
 * switched on instead and its minimum energy is scaled. HitEmit and the Emit overloads add
 * particles sized by lost life. Awake saves the emitter's base energies so they can be restored.
 */
using UnityEngine;
using System.Collections.Generic;

public class SmokingTarget : MonoBehaviour {
	public float emitChance = 0.1f;
	public float lifeWeight = 0.01f;
	public float minLifeEmit = 0.75f;
	
	private ParticleEmitter emitter;
	public GameObject deathEffect;
	private int count;
	
	private float baseMinEnergy;
	private float baseMaxEnergy;
	
	private float smokerWeight;

	private List<Target> smokers = new List<Target>();
	
	// Use this for initialization
	void Awake () {
		// A ParticleEmitter must be on this object, since its energies are read right away.
		emitter = GetComponent(typeof(ParticleEmitter)) as ParticleEmitter;
		
		baseMinEnergy = emitter.minEnergy;
		baseMaxEnergy = emitter.maxEnergy;
	}
	
	// Update is called once per frame
	void Update () {
		DoEmission();
	}
	
	public void AddTarget(Target t) {
		smokers.Add(t);
	}
	
	public void RemoveTarget(Target t) {
		smokers.Remove(t);
	}
	
	private void DoEmission() {
		if (Time.timeScale > 0) {		
			bool smoking = false;
			foreach(Target t in smokers) {
				// The branch depends on list size, not on the target: two or more targets get
				// per-target bursts, while a single target drives the emitter itself.
				if (smokers.Count > 1) {
					// Each target below minLifeEmit emits with chance emitChance per frame.
					if (t != null && t.NormalizedLife < minLifeEmit && Random.value < emitChance) {
						Vector3 pos = t.me.position + t.me.TransformDirection(t.damageEmissionCenter) + Random.insideUnitSphere * t.damageEmissionRadius;
						
						Vector3 vel = emitter.worldVelocity + t.me.TransformDirection(emitter.localVelocity) + 
							Vector3.Scale(Random.insideUnitSphere, emitter.rndVelocity);
						float size = Random.Range(emitter.minSize, emitter.maxSize);	
						// Size grows with life lost: MaxLife 100, normalized life 0.25 and
						// lifeWeight 0.01 add 0.75.
						size += (1 - t.NormalizedLife) * t.MaxLife * lifeWeight;
						float energy = Random.Range(emitter.minEnergy, emitter.maxEnergy);
						// Targets still above half of minLifeEmit (0.375 by default) get
						// half-length particles.
						if (t.NormalizedLife > minLifeEmit * 0.5f) energy *= 0.5f;
						emitter.Emit(pos, vel, size, energy, Color.white);					
					}
				} else if (t != null && t.NormalizedLife < minLifeEmit) {
					smoking = true;
					emitter.emit = true;
					// Minimum energy shrinks with remaining life: at life 0.5 it is half the base.
					emitter.minEnergy = baseMinEnergy * (1 - t.NormalizedLife);
				}
			}
			// Without one damaged target the emitter's own emission stops and its energy returns.
			if (!smoking) {
				emitter.emit = false;
				emitter.minEnergy = baseMinEnergy;
			}
		}
		count = emitter.particles.Length;
	}
	
	public void HitEmit() {
		// Random.Range takes floats here, and the count is truncated when used as the loop bound;
		// smokers[0] requires at least one registered target.
		float emitCount = Random.Range(1, emitter.minEmission);
		Vector3 position = this.transform.position;
		for(int n = (int)emitCount;n > 0;n--) {
			Emit(position, emitter.worldVelocity + transform.TransformDirection(emitter.localVelocity) + 
			Vector3.Scale(Random.onUnitSphere, emitter.rndVelocity), smokers[0]);
			
		}
	}
	
	public void Emit(Vector3 p, Vector3 v, Target t) {
		float size = Random.Range(emitter.minSize, emitter.maxSize);	
		size += (1 - t.NormalizedLife) * t.MaxLife * lifeWeight;
		emitter.Emit(p, v, size, Random.Range(emitter.minEnergy, emitter.maxEnergy), Color.white);
	}

	public void Emit(Vector3 position, Transform t, Target tgt) {
		Emit(position, emitter.worldVelocity + t.TransformDirection(emitter.localVelocity) + 
			Vector3.Scale(Random.onUnitSphere, emitter.rndVelocity), tgt);
	}
	
}
