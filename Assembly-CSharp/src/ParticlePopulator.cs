/*
 * Fills the attached emitter with initialCount particles at start, then cuts each particle's
 * energy to a random 75–100% so they fade out at different times.
 */
using UnityEngine;

public class ParticlePopulator : MonoBehaviour {
	
	private ParticleEmitter emitter;
	public int initialCount = 100;
	
	private void Start() {
		emitter = GetComponent(typeof(ParticleEmitter)) as ParticleEmitter;
		if(emitter) {
			emitter.Emit(initialCount);
			
			Particle[] particles = emitter.particles;
			for(int i = 0; i < particles.Length; i++) {
				particles[i].energy *= Random.Range(0.75f, 1f);
			}
			
			emitter.particles = particles;
		}
	}
}
