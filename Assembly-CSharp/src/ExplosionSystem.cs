/*
 * Emits explosion particles, plays distance-delayed explosion sounds and plays thunder, all
 * reached through the static Instance that Awake sets. Bang measures the main camera's distance to
 * the blast and hands it to the DelayedBang coroutine, which waits in proportion to that distance
 * and then picks the near or the distant clip.
 */
using UnityEngine;
using System.Collections;

public class ExplosionSystem : MonoBehaviour {
	
	public static ExplosionSystem Instance;
	public AudioClip nearExplosion;
	public float nearRolloff;
	public AudioClip distantExplosion;
	public float distantRolloff;
	public AudioClip thunderclap;
	
	private ParticleEmitter emitter;
	
	private void Awake() {
		Instance = this;
		
		emitter = GetComponent(typeof(ParticleEmitter)) as ParticleEmitter;
	}
	
	public float Boom(Vector3 position, float size) {
		float energy = Random.Range(emitter.minEnergy, emitter.maxEnergy);
		emitter.Emit(position, Vector3.zero, size, energy, Color.white);
		return energy;
	}
	
	public void Bang(Vector3 position) {
		Vector3 diff = Camera.main.transform.position - position;
		StartCoroutine(DelayedBang(position, diff.magnitude));
	}
	
	public void Thunder() {
		AudioSource source = SoundEffects.PlayOneShot(thunderclap, Vector3.zero, 1f, 0f);
		source.volume = Random.Range(0.9f, 1.1f);
		source.pitch = Random.Range(0.9f, 1.1f);
	}
	
	private IEnumerator DelayedBang(Vector3 position, float distance) {
		// At 100 units this gives 0.2915, which is halved below to about 0.146 seconds.
		float delay = distance * 0.002915f;
		delay *= 0.5f;
		
		yield return new WaitForSeconds(delay);
		
		AudioSource source = null;
		
		// The near clip wins while distance * nearRolloff stays under 1. Past both limits no sound
		// plays and source stays null.
		if(nearExplosion && distance * nearRolloff < 1f)
			source = SoundEffects.PlayOneShot(nearExplosion, position, 1f, nearRolloff);
		else if(distantExplosion && distantRolloff * distance < 1f)
			source = SoundEffects.PlayOneShot(distantExplosion, position, 1f, distantRolloff);
		
		if(source) {
			source.pitch = Random.Range(0.8f, 1.2f);
			source.volume = 1f;
		}
		
	}
	
}
