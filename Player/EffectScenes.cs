// The engine's host part for a level's effects: the sun, the clouds, the lightning storm and its
// bolts' trails, explosions, smoke, propellers, motion blur and the small effect components, with
// their inspector values. Added to the level with the ship (LevelScenes.BuildShip), when the level's
// sky and explosion system and the ship's hit zones and camera are in place. The art is blank.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
	public static class EffectScenes
	{
		// The height bands of a cloud's colour, as the renderers' editor defaults give them.
		static CloudTransition[] CloudColors()
		{
			return new CloudTransition[] { new CloudTransition(-30f, Color.black), new CloudTransition(25f, Color.red), new CloudTransition(60f, Color.yellow) };
		}

		public static void Add()
		{
			GameObject cam = Camera.main.gameObject;
			SkyManager sky = (SkyManager)Object.FindObjectOfType(typeof(SkyManager));

			// The sun: it crosses the sky and sets, tinted by the sky's phase.
			GameObject sun = new GameObject("Sun");
			sun.transform.rotation = Quaternion.Euler(0, 30, 0);
			sun.AddComponent<Light>();
			sun.AddComponent<LensFlare>();
			CelestialLight celestial = sun.AddComponent<CelestialLight>();
			celestial.cubemap = new Cubemap();
			celestial.cycleTime = 120;
			celestial.sleepTime = 40;
			celestial.fadeTime = 10;
			celestial.initialTime = 20;

			// A bank of cloudlets ahead, and a layer of cloud particles that keeps around the camera.
			GameObject bank = new GameObject("CloudBank");
			bank.transform.position = new Vector3(0, -40, 600);
			bank.AddComponent<MeshFilter>();
			bank.AddComponent<MeshRenderer>();
			CloudVolume volume = bank.AddComponent<CloudVolume>();
			volume.cloudletCount = 40;
			volume.minSize = 20;
			volume.maxSize = 60;
			volume.ellipsoid = new Vector3(300, 40, 200);
			bank.AddComponent<CloudRenderer>().colors = CloudColors();

			GameObject layer = new GameObject("CloudLayer");
			layer.transform.position = new Vector3(0, -80, 0);
			ParticleEmitter puffs = layer.AddComponent<ParticleEmitter>();
			puffs.minSize = 30;
			puffs.maxSize = 80;
			puffs.minEnergy = 600;
			puffs.maxEnergy = 900;
			puffs.rndVelocity = new Vector3(2, 0, 2);
			puffs.emit = false;
			layer.AddComponent<ParticlePopulator>().initialCount = 30;
			layer.AddComponent<MeshFilter>();
			layer.AddComponent<MeshRenderer>();
			layer.AddComponent<CloudParticleRenderer>().colors = CloudColors();
			layer.AddComponent<MatchPosition>().followed = cam.transform;
			if (sky != null) {
				sky.cloudEmitters = new ParticleEmitter[] { puffs };
				sky.cloudMaterials = new Material[] { bank.GetComponent<MeshRenderer>().material, layer.GetComponent<MeshRenderer>().material };
			}

			// The bolts' trails; a bolt flies at its target, leaves its trail and goes when the trail has.
			GameObject trails = new GameObject("BoltTrails");
			trails.AddComponent<MultiTrailRenderer>().colors = new Color[] { Color.white, new Color(0.6f, 0.7f, 1f, 0.5f), Color.clear };
			GameObject bolt = new GameObject("Bolt");
			Lightning lightning = bolt.AddComponent<Lightning>();
			lightning.speed = 600;
			lightning.minStraight = 0.02f;
			lightning.maxStraight = 0.05f;
			lightning.fireNow = true;
			TrailBuilder trail = bolt.AddComponent<TrailBuilder>();
			trail.time = 0.6f;
			trail.sampleRate = 0.02f;
			trail.maxWidth = 4;
			trail.minWidth = 0.5f;
			trail.autodestruct = true;
			EngineHost.Prefab(bolt);

			GameObject storm = new GameObject("LightningStorm");
			storm.transform.position = new Vector3(0, 250, 300);
			SpawnPoint boltSpawn = storm.AddComponent<SpawnPoint>();
			boltSpawn.spawned = bolt;
			boltSpawn.ellipsoid = new Vector3(20, 0, 20);
			LightningStorm lightningStorm = storm.AddComponent<LightningStorm>();
			lightningStorm.bolt = bolt;
			lightningStorm.boltFrequency = 0.5f;
			lightningStorm.nullTarget = new GameObject("StrikeGround").transform;
			lightningStorm.nullTarget.position = new Vector3(0, -300, 300);

			// Explosions where a pirate or a part of the ship dies, with a flash and a bang.
			GameObject explosion = new GameObject("Explosion");
			explosion.AddComponent<LensFlare>().brightness = 1;
			explosion.AddComponent<ExplosionFlare>();
			ExplosionParticles burst = explosion.AddComponent<ExplosionParticles>();
			burst.minParticles = 3;
			burst.maxParticles = 6;
			burst.minSize = 5;
			burst.maxSize = 15;
			burst.ellipse = new Vector3(4, 4, 4);
			EngineHost.Prefab(explosion);
			foreach (SpawnPoint fleet in Object.FindObjectsOfType(typeof(SpawnPoint))) {
				Target enemy = fleet.spawned != null ? fleet.spawned.GetComponent<Target>() : null;
				if (enemy != null && enemy.side == Allegiance.Pirate && enemy.deathEffect == null)
					enemy.deathEffect = explosion;
			}

			// Smoke from the damaged parts of the ship, a burst of it when one dies.
			GameObject smoke = new GameObject("Smoke");
			ParticleEmitter smokeEmitter = smoke.AddComponent<ParticleEmitter>();
			smokeEmitter.emit = false;
			smokeEmitter.minSize = 2;
			smokeEmitter.maxSize = 4;
			smokeEmitter.minEnergy = 2;
			smokeEmitter.maxEnergy = 4;
			smokeEmitter.minEmission = 5;
			smokeEmitter.localVelocity = new Vector3(0, 3, 0);
			smokeEmitter.rndVelocity = new Vector3(1, 1, 1);
			SmokingTarget smoking = smoke.AddComponent<SmokingTarget>();

			// Motion blur on the camera, for the spinning propellers.
			PerObjectMotionBlur blur = cam.AddComponent<PerObjectMotionBlur>();
			blur.useShader = new Shader();
			LevelScenes.Child(cam, "FadePlane", new Vector3(0, 0, 0.5f)).AddComponent<CameraPlane>();

			foreach (Target part in Object.FindObjectsOfType(typeof(Target))) {
				if (part.side != Allegiance.Icarus)
					continue;
				part.smoker = smoking;
				if (part.deathEffect == null)
					part.deathEffect = explosion;
				part.gameObject.AddComponent<DeathEffect>().explosionSize = 3;
				if (!part.name.StartsWith("engine"))
					continue;
				// An engine's nacelle tips over and turns as it is damaged; its propeller spins with
				// the engine's health.
				GameObject nacelle = LevelScenes.Child(part.gameObject, "Nacelle", Vector3.zero);
				GameObject propeller = LevelScenes.Child(nacelle, "Propeller", new Vector3(0, 0, -2));
				propeller.AddComponent<MeshFilter>().mesh = ExtraScenes.Box(1);
				propeller.AddComponent<MeshRenderer>();
				propeller.AddComponent<MotionBlurObject>();
				Prop prop = new Prop();
				prop.prop = propeller.transform;
				prop.spin = new Vector3(0, 0, 600);
				part.gameObject.AddComponent<Propellors>().props = new Prop[] { prop };
				DamageEffect tilt = part.gameObject.AddComponent<DamageEffect>();
				tilt.affected = nacelle.transform;
				tilt.fixedRotation = new Vector3(0, 0, 20);
				tilt.rotationPerSecond = new Vector3(0, 0, 30);
			}

			// The ship's pennants stream and flutter; the sky dome rolls against the ship's sway.
			GameObject pennant = new GameObject("Pennant");
			pennant.transform.position = new Vector3(0, 18, -12);
			pennant.AddComponent<Sway>().sway = new Vector3(0, 15, 5);
			pennant.AddComponent<Spin>().spin = new Vector3(0, 0, 5);
			GameObject buoy = new GameObject("MarkerBuoy");
			buoy.transform.position = new Vector3(40, 0, 200);
			buoy.AddComponent<PingPong>().width = 6;
			GameObject haze = new GameObject("Haze");
			haze.AddComponent<ParticleEmitter>();
			haze.AddComponent<EmitTimer>().stopAfter = 5;
			if (sky != null) {
				CounterRotate counter = LevelScenes.Child(sky.gameObject, "Horizon", Vector3.zero).AddComponent<CounterRotate>();
				counter.follow = sky.transform;
				counter.multiplier = -0.5f;
			}
		}
	}
}
