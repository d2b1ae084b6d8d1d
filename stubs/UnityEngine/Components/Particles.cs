// Stand-in for the Unity engine: legacy particles. Nothing is drawn or moved and nothing is emitted
// on its own: the emitter holds the particles given to Emit, and each one's energy runs down in game
// time (Time.time) until it is gone.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Particle
	{
		public Vector3 position;
		public Vector3 velocity;
		public float size;
		public float energy;
		public Color color;
	}

	public class ParticleEmitter : Component
	{
		public bool emit = true;
		public float minSize = 0.1f;
		public float maxSize = 0.1f;
		public float minEnergy = 3f;
		public float maxEnergy = 3f;
		public float minEmission = 50f;
		public float maxEmission = 50f;
		public Vector3 worldVelocity;
		public Vector3 localVelocity;
		public Vector3 rndVelocity;

		// The emitter's own draws, so that emitting leaves the scripts' Random sequence alone.
		readonly System.Random rng = new System.Random(0);
		List<Particle> live = new List<Particle>();
		float agedAt;

		public Particle[] particles
		{
			get { Age(); return live.ToArray(); }
			set { live = new List<Particle>(value); agedAt = Time.time; }
		}

		// A count drawn between minEmission and maxEmission.
		public void Emit() { Emit((int)Range(minEmission, maxEmission)); }

		// Particles at the emitter's position, with sizes, energies and velocities drawn from its
		// ranges.
		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Vector3 rnd = new Vector3(Range(-1f, 1f) * rndVelocity.x, Range(-1f, 1f) * rndVelocity.y, Range(-1f, 1f) * rndVelocity.z);
				Vector3 vel = worldVelocity + transform.TransformDirection(localVelocity) + rnd;
				Emit(transform.position, vel, Range(minSize, maxSize), Range(minEnergy, maxEnergy), Color.white);
			}
		}

		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color)
		{
			Age();
			Particle p = new Particle();
			p.position = pos;
			p.velocity = velocity;
			p.size = size;
			p.energy = energy;
			p.color = color;
			live.Add(p);
		}

		float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }

		void Age()
		{
			float dt = Time.time - agedAt;
			agedAt = Time.time;
			if (dt <= 0f) return;
			for (int i = live.Count - 1; i >= 0; i--)
			{
				Particle p = live[i];
				p.energy -= dt;
				if (p.energy <= 0f) live.RemoveAt(i);
				else live[i] = p;
			}
		}
	}
}
