// The engine's host part for the levels: the objects of every level scene that IcarusLevel names (one
// builder serves them all; MissionManager reads the level's own values from IcarusLevel) and of "ship",
// the player's airship that ShipLoader loads additively into each of them. The art is blank.
using System;
using UnityEngine;

namespace Player
{
	public static class LevelScenes
	{
		// Where the ship scene puts the airship: the level's fleets aim at a stand-in object here.
		static readonly Vector3 shipPosition = Vector3.zero;

		internal static GameObject Child(GameObject parent, string name, Vector3 localPosition)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent.transform;
			go.transform.localPosition = localPosition;
			return go;
		}

		static AudioClip Clip(string name, float length)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.length = length;
			return clip;
		}

		// ---- the level ----

		public static void BuildLevel()
		{
			IcarusLevel level = new IcarusLevel(Application.loadedLevelName);

			new GameObject("ShipLoader").AddComponent<ShipLoader>();
			new GameObject("ShipConfig").AddComponent<ShipConfig>();
			GameObject course = new GameObject("ShipCourse");
			course.transform.position = shipPosition;

			GameObject formation = new GameObject("PirateFormation");
			formation.AddComponent<Formation>();
			formation.AddComponent<Strafer>().preferredRange = 150;
			EngineHost.Prefab(formation);
			GameObject enemy = Enemy("PirateDuster", 30, Round("PirateRound", Allegiance.Pirate, 1, 300));

			GameObject mission = new GameObject("Mission");
			MissionManager manager = mission.AddComponent<MissionManager>();
			manager.waveSpacing = 30;
			// Harder levels send bigger fleets; the survival level's fleet grows without end.
			int fleetSize = Math.Min(2 + (int)level.difficulty, 6);
			SpawnPoint first = Fleet(mission, "Fleet1", new Vector3(0, 20, 800), enemy, formation, course.transform, fleetSize, StrafeMode.Circular, level);
			SpawnPoint second = Fleet(mission, "Fleet2", new Vector3(300, 40, 700), enemy, formation, course.transform, fleetSize, StrafeMode.Triangular, level);
			manager.waves = new Wave[] { Wave(first, 5, 0), Wave(second, 10, 5) };
			manager.upgrades1 = new Upgrade[] { new Upgrade(UpgradeType.Gun, Guns.Type.Cannon, 2), new Upgrade(UpgradeType.Armor, Guns.Type.None, 1) };
			manager.upgrades2 = new Upgrade[] { new Upgrade(UpgradeType.Gun, Guns.Type.SuperGatling, 2), new Upgrade(UpgradeType.Gun, Guns.Type.SuperLightning, 1) };
			Child(mission, "Tutorial", Vector3.zero).AddComponent<SpriteTutorial>();

			GameObject sky = new GameObject("Sky");
			sky.AddComponent<MeshRenderer>();
			SkyManager skyManager = sky.AddComponent<SkyManager>();
			SkyPhase day = new SkyPhase();
			day.skyDomeTop = new Color(0.2f, 0.4f, 0.8f, 1f);
			day.skyDomeMid = new Color(0.5f, 0.7f, 0.9f, 1f);
			day.skyDomeGround = new Color(0.6f, 0.5f, 0.4f, 1f);
			day.cloudTint = Color.white;
			day.ambientLight = new Color(0.5f, 0.5f, 0.5f, 1f);
			day.fogColor = new Color(0.7f, 0.8f, 0.9f, 1f);
			day.duration = 60;
			skyManager.transitions = new SkyPhase[] { day };
			skyManager.cloudTimer = 5;

			GameObject music = new GameObject("Music");
			music.AddComponent<MusicManager>().tracks = new AudioClip[] { Clip("flight", 180), Clip("survived", 30), Clip("lost", 30) };
			IcarusMusic cues = music.AddComponent<IcarusMusic>();
			cues.sceneTrack = "flight";
			cues.survivedSequence = new int[] { 1 };
			cues.lostSequence = new int[] { 2 };

			new GameObject("SoundEffects").AddComponent<SoundEffects>();
			GameObject explosions = new GameObject("Explosions");
			explosions.AddComponent<ParticleEmitter>().emit = false;
			ExplosionSystem boom = explosions.AddComponent<ExplosionSystem>();
			boom.nearExplosion = Clip("explosionNear", 2);
			boom.nearRolloff = 0.002f;
			boom.distantExplosion = Clip("explosionFar", 3);
			boom.distantRolloff = 0.0005f;
			boom.thunderclap = Clip("thunder", 3);

			// The tesla gun's arcs are drawn by the trail renderer named "lit".
			GameObject trails = new GameObject("LightningTrails");
			MultiTrailRenderer lit = trails.AddComponent<MultiTrailRenderer>();
			lit.identifier = "lit";
			lit.colors = new Color[] { Color.white, new Color(0.5f, 0.6f, 1f, 0f) };

			new GameObject("PopupHelp").AddComponent<PopupHelp>().helpWindow = new Rect(0, 0, 340, 420);
			new GameObject("LockCursor").AddComponent<LockCursor>();
			Scenes.Confirmation();
			new GameObject("Achievements").AddComponent<Achievements>().gameId = Levels.GameId;
		}

		// The layer the pirates fly on, that the guns' sensors look for.
		internal const int PirateLayer = 8;

		static GameObject Enemy(string type, float life, GameObject shot)
		{
			GameObject enemy = new GameObject(type);
			FormationFlyer flyer = enemy.AddComponent<FormationFlyer>();
			flyer.typeKey = type;
			flyer.speed = 1;
			flyer.turnSpeed = 1;
			flyer.damping = 1;
			flyer.useGravity = false;
			Target target = enemy.AddComponent<Target>();
			target.side = Allegiance.Pirate;
			target.life = life;
			// A dying craft spirals down, trailing smoke, and is taken away by its DeathSpiral.
			target.destroyOnDeath = false;
			enemy.AddComponent<DeathSpiral>();
			GameObject smoke = Child(enemy, "Smoke", Vector3.zero);
			smoke.AddComponent<ParticleEmitter>().emit = false;
			target.smoker = smoke.AddComponent<SmokingTarget>();
			enemy.layer = PirateLayer;
			enemy.AddComponent<CapsuleCollider>().radius = 3;
			// Flown by its script, so its body only reports the contacts.
			enemy.AddComponent<Rigidbody>().isKinematic = true;
			DamageSource ram = enemy.AddComponent<DamageSource>();
			ram.side = Allegiance.Pirate;
			ram.damage = 20;
			// Its gun bursts at the ship's hit zones after the turret's start delay; its blip shows on
			// the radar.
			GameObject turret = Child(enemy, "Turret", Vector3.zero);
			AutoTurret aim = turret.AddComponent<AutoTurret>();
			aim.minTime = 4;
			aim.maxTime = 8;
			SpawnPoint gun = turret.AddComponent<SpawnPoint>();
			gun.spawned = shot;
			gun.delay = 0.1f;
			gun.initialSpeed = 300;
			RadarBlip blip = turret.AddComponent<RadarBlip>();
			blip.activeTexture = new Texture2D(8, 8);
			blip.inactiveTexture = new Texture2D(8, 8);
			return EngineHost.Prefab(enemy);
		}

		static SpawnPoint Fleet(GameObject mission, string name, Vector3 position, GameObject enemy, GameObject formation, Transform target, int size, StrafeMode attack, IcarusLevel level)
		{
			GameObject go = Child(mission, name, position);
			go.transform.rotation = Quaternion.Euler(0, 180, 0);
			SpawnPoint spawn = go.AddComponent<SpawnPoint>();
			spawn.spawned = enemy;
			spawn.defaultTarget = target;
			spawn.ellipsoid = new Vector3(30, 10, 30);
			EnemyFleet fleet = go.AddComponent<EnemyFleet>();
			fleet.enemyCount = size;
			fleet.formation = formation;
			fleet.attackBehaviour = attack;
			fleet.maxReinforcements = 2 * size;
			fleet.infiniteEnemies = level.scoringMode == ScoringMode.Survival;
			return spawn;
		}

		static Wave Wave(SpawnPoint fleet, float preWaveDelay, float activateDelay)
		{
			Wave wave = new Wave();
			wave.activated = new SpawnPoint[] { fleet };
			wave.activateDelays = new float[] { activateDelay };
			wave.preWaveDelay = preWaveDelay;
			wave.spawnTime = 30;
			return wave;
		}

		// ---- the ship ----

		public static void BuildShip()
		{
			GameObject player = new GameObject("PlayerCharacter");
			player.tag = "Player";
			player.AddComponent<CharacterController>();
			player.AddComponent<CharacterWalker>();
			player.AddComponent<MouseLook>().axes = MouseLook.RotationAxes.MouseX;
			// Fallen off the ship, the player is put back on deck.
			player.transform.position = new Vector3(0, 1, 6);
			player.AddComponent<FallRecovery>().triggerHeight = -50;
			EngineHost.Prefab(player);

			GameObject round = Round("GatlingRound", Allegiance.Icarus, 10, 400);
			GameObject heavyRound = Round("SuperGatlingRound", Allegiance.Icarus, 20, 400);

			GameObject arc = new GameObject("TeslaArc");
			arc.AddComponent<LightningArc>();
			arc.AddComponent<ContinuousDamage>();
			arc.AddComponent<DamageSource>().damage = 15;
			EngineHost.Prefab(arc);

			// The cannon's shot: a cone hit test along the barrel, made once by the shot's own spawner.
			GameObject flash = EngineHost.Prefab(new GameObject("CannonFlash"));
			GameObject blast = Blast("CannonBlast", 60, flash);
			GameObject heavyBlast = Blast("SuperCannonBlast", 100, flash);
			GameObject rocket = Rocket("Rocket", 25);
			GameObject heavyRocket = Rocket("SuperRocket", 40);

			GameObject ship = new GameObject("Ship");
			ship.transform.position = shipPosition;
			ShipManager manager = ship.AddComponent<ShipManager>();
			// Logs the damage by source at the mission's end and when the level unloads.
			ship.AddComponent<DamageLog>();
			Guns guns = ship.AddComponent<Guns>();
			guns.gunPrefabs = new GameObject[] {
				Gatling("Gatling", Guns.Type.Gatling, round, 50, 0.1f), Gatling("SuperGatling", Guns.Type.SuperGatling, heavyRound, 100, 0.07f),
				Cannon("Cannon", Guns.Type.Cannon, blast, 6), Cannon("SuperCannon", Guns.Type.SuperCannon, heavyBlast, 10),
				Tesla("Tesla", Guns.Type.Lightning, arc, 3), Tesla("SuperTesla", Guns.Type.SuperLightning, arc, 5),
				Rockets("Rockets", Guns.Type.Rocket, rocket, 12), Rockets("SuperRockets", Guns.Type.SuperRocket, heavyRocket, 20)
			};
			guns.mounted = new Guns.Pair[] {
				Pair(Guns.Location.ForeLeft, Guns.Type.Gatling), Pair(Guns.Location.ForeRight, Guns.Type.Gatling),
				Pair(Guns.Location.AftLeft, Guns.Type.Gatling), Pair(Guns.Location.AftRight, Guns.Type.Gatling),
				Pair(Guns.Location.Fore, Guns.Type.Lightning)
			};
			Mount(ship, Guns.Location.ForeLeft, new Vector3(-4, 1, 10), -45);
			Mount(ship, Guns.Location.ForeRight, new Vector3(4, 1, 10), 45);
			Mount(ship, Guns.Location.AftLeft, new Vector3(-4, 1, -10), -135);
			Mount(ship, Guns.Location.AftRight, new Vector3(4, 1, -10), 135);
			Mount(ship, Guns.Location.Fore, new Vector3(0, 1, 14), 0);
			Mount(ship, Guns.Location.Aft, new Vector3(0, 1, -14), 180);

			// The hit zones under the names the HUD's dials look for, each with its repair point
			// on the deck under the name the HUD labels it by.
			// A half-lost engine brings up the tip on repairs.
			Target leftEngine = HitZone(ship, "engine_left_hitbox", new Vector3(-8, 0, -5), "L. Engine", new Vector3(-6, 1, -5), "RepairTip");
			Target rightEngine = HitZone(ship, "engine_right_hitbox", new Vector3(8, 0, -5), "R. Engine", new Vector3(6, 1, -5), "RepairTip");
			Target zeppelin = HitZone(ship, "zeppelin_hitbox", new Vector3(0, 12, 0), "Zeppelin", new Vector3(3, 1, 2), "");
			Target rigging = HitZone(ship, "rigging_hitbox", new Vector3(0, 6, 0), "Rigging", new Vector3(-3, 1, 2), "");
			Target hull = HitZone(ship, "hull_hitbox", new Vector3(0, -2, 0), "Cargo Bay", new Vector3(0, 1, -5), "");
			hull.gameObject.AddComponent<CargoBay>();
			// Lost engines slow the ship and tip it; a lost gas bag brings it down.
			manager.damageMotions = new DamageMotion[] {
				Motion(leftEngine, new Vector3(0, 0, -35), new Vector3(0, 0, 5), 5, false),
				Motion(rightEngine, new Vector3(0, 0, -35), new Vector3(0, 0, -5), 5, false),
				Motion(zeppelin, new Vector3(0, 0, -10), Vector3.zero, 20, true),
				Motion(rigging, new Vector3(0, 0, -10), new Vector3(3, 0, 0), 0, false),
				Motion(hull, Vector3.zero, Vector3.zero, 5, false)
			};
			manager.RespawnPoint = Child(ship, "Respawn", new Vector3(0, 1, 0)).transform;
			// The airship's hull drops once every hit zone is lost.
			Rigidbody hullBody = Child(ship, "Hull", Vector3.zero).AddComponent<Rigidbody>();
			hullBody.isKinematic = true;
			hullBody.useGravity = false;
			ship.AddComponent<Zeppelin>().hull = hullBody.gameObject;

			GameObject crew = Child(ship, "Crew", Vector3.zero);
			Child(crew, "Start1", new Vector3(0, 1, 6));
			crew.AddComponent<MultiplayerGame>().localPlayerObject = player;
			LobbyScenes.BuildGame(crew);

			GameObject cam = Scenes.Camera();
			cam.transform.position = new Vector3(0, 3, -6);
			PlayerCamera view = cam.AddComponent<PlayerCamera>();
			view.overviewFocusWin = Child(ship, "OverviewWin", new Vector3(0, 30, 80)).transform;
			view.overviewFocusLose = Child(ship, "OverviewLose", new Vector3(0, -40, 60)).transform;

			GameObject hud = new GameObject("HUD");
			hud.AddComponent<UISpriteManager>();
			hud.AddComponent<HUDSprites>();
			hud.AddComponent<SpriteHUD>();

			GameObject windows = new GameObject("GameWindows");
			IcarusGameWindows end = windows.AddComponent<IcarusGameWindows>();
			end.armorIcon = new Texture2D(64, 64);
			end.selectionGlow = new Texture2D(64, 64);
			windows.AddComponent<GuiControl>();
			EffectScenes.Add();
		}

		// A shot flown straight by its script, so its body only reports the contacts; a hit takes it away.
		static GameObject Shot(string name, Allegiance side, float damage)
		{
			GameObject shot = new GameObject(name);
			shot.AddComponent<BulletPhysics>().useGravity = false;
			DamageSource bullet = shot.AddComponent<DamageSource>();
			bullet.side = side;
			bullet.damage = damage;
			bullet.destroyAfterHit = 0;
			bullet.showHitsInHUD = side == Allegiance.Icarus;
			shot.AddComponent<Rigidbody>().isKinematic = true;
			return shot;
		}

		// A round: as Bullet grows its own, the trigger spans two physics steps of travel behind it.
		static GameObject Round(string name, Allegiance side, float damage, float speed)
		{
			GameObject round = Shot(name, side, damage);
			CapsuleCollider roundCollider = round.AddComponent<CapsuleCollider>();
			roundCollider.isTrigger = true;
			roundCollider.radius = 0.5f;
			roundCollider.direction = 2;
			roundCollider.height = speed * 0.02f * 2;
			roundCollider.center = new Vector3(0, 0, -roundCollider.height * 0.5f);
			return EngineHost.Prefab(round);
		}

		static GameObject Blast(string name, float damage, GameObject flash)
		{
			GameObject blast = new GameObject(name);
			blast.AddComponent<DamageSource>().damage = damage;
			blast.AddComponent<HitCone>();
			SpawnPoint once = blast.AddComponent<SpawnPoint>();
			once.spawned = flash;
			once.startSpawn = true;
			once.delay = 1000;
			return EngineHost.Prefab(blast);
		}

		// A rocket: it grows its trigger, sweeps its path and seeks on the pirates' layer.
		static GameObject Rocket(string name, float damage)
		{
			GameObject rocket = Shot(name, Allegiance.Icarus, damage);
			rocket.AddComponent<Rocket>().hitMask = 1 << PirateLayer;
			return EngineHost.Prefab(rocket);
		}

		// A gatling: its barrels spin while it fires.
		static GameObject Gatling(string name, Guns.Type type, GameObject round, int ammunition, float delay)
		{
			SpawnPoint muzzle;
			GunSeat gatling = Gun<GunSeat>(name, type, round, "GatlingTip", out muzzle);
			gatling.ammunition = ammunition;
			gatling.reloadTime = 3;
			gatling.shake = 0.2f;
			muzzle.delay = delay;
			muzzle.initialSpeed = 400;
			SpinOnSpawn spin = muzzle.gameObject.AddComponent<SpinOnSpawn>();
			spin.rotated = Child(muzzle.transform.parent.gameObject, "Barrels", new Vector3(0, 0, 1)).transform;
			spin.spin = new Vector3(0, 0, 360);
			return EngineHost.Prefab(gatling.gameObject);
		}

		// A cannon: one shot a press from its two barrels in turn.
		static GameObject Cannon(string name, Guns.Type type, GameObject blast, int ammunition)
		{
			SpawnPoint muzzle;
			GunSeat cannon = Gun<GunSeat>(name, type, blast, "", out muzzle);
			cannon.networkSingleShots = true;
			cannon.ammunition = ammunition;
			cannon.reloadTime = 4;
			cannon.shake = 1;
			muzzle.delay = 0.8f;
			GameObject pitch = muzzle.transform.parent.gameObject;
			muzzle.gameObject.AddComponent<AlternatingBarrels>().barrels = new Transform[] {
				Child(pitch, "BarrelLeft", new Vector3(-0.5f, 0, 1)).transform, Child(pitch, "BarrelRight", new Vector3(0.5f, 0, 1)).transform
			};
			return EngineHost.Prefab(cannon.gameObject);
		}

		// A tesla: it charges on a target, then arcs to pirates about it.
		static GameObject Tesla(string name, Guns.Type type, GameObject arc, int arcs)
		{
			SpawnPoint muzzle;
			LightningGunSeat tesla = Gun<LightningGunSeat>(name, type, arc, "TeslaTip", out muzzle);
			tesla.ammunition = 1;
			tesla.reloadTime = 2;
			tesla.reticleType = GunSeat.ReticleType.Circle;
			tesla.numArcs = arcs;
			tesla.arcLayers = 1 << PirateLayer;
			muzzle.continuousEmission = false;
			muzzle.spawnParticles = muzzle.gameObject.AddComponent<ParticleEmitter>();
			muzzle.spawnParticles.emit = false;
			return EngineHost.Prefab(tesla.gameObject);
		}

		static GameObject Rockets(string name, Guns.Type type, GameObject rocket, int ammunition)
		{
			SpawnPoint muzzle;
			GunSeat pod = Gun<GunSeat>(name, type, rocket, "", out muzzle);
			pod.ammunition = ammunition;
			pod.reloadTime = 5;
			muzzle.delay = 0.25f;
			muzzle.initialSpeed = 150;
			return EngineHost.Prefab(pod.gameObject);
		}

		// A gun: the seat's box at its root, turning on a yaw and a pitch joint, the muzzle and the
		// gunner's view on the pitch joint.
		static T Gun<T>(string name, Guns.Type type, GameObject shot, string tip, out SpawnPoint muzzle) where T : GunSeat
		{
			GameObject gun = new GameObject(name);
			GameObject yaw = Child(gun, "Yaw", new Vector3(0, 1, 0));
			GameObject pitch = Child(yaw, "Pitch", Vector3.zero);
			muzzle = Child(pitch, "Muzzle", new Vector3(0, 0, 2)).AddComponent<SpawnPoint>();
			muzzle.spawned = shot;
			GameObject focus = Child(pitch, "Focus", new Vector3(0, 0.5f, -1));
			T seat = gun.AddComponent<T>();
			seat.gunType = type;
			seat.yawTransform = yaw.transform;
			seat.pitchTransform = pitch.transform;
			seat.focus = focus.transform;
			seat.maxAngles = new Vector3(25, 50, 0);
			seat.invert = 1;
			seat.tipKey = tip;
			CapsuleCollider area = gun.GetComponent<CapsuleCollider>();
			area.isTrigger = true;
			area.center = new Vector3(0, 1, -1.5f);
			area.radius = 1.5f;
			return seat;
		}

		static Guns.Pair Pair(Guns.Location location, Guns.Type type)
		{
			Guns.Pair pair = new Guns.Pair();
			pair.location = location;
			pair.type = type;
			return pair;
		}

		static void Mount(GameObject ship, Guns.Location location, Vector3 position, float heading)
		{
			GameObject go = Child(ship, location + "Mount", position);
			go.transform.localRotation = Quaternion.Euler(0, heading, 0);
			GunMount mount = go.AddComponent<GunMount>();
			mount.location = location;
			mount.dismountPoint = new Vector3(0, 0, -2.5f);
		}

		static Target HitZone(GameObject ship, string name, Vector3 position, string repairName, Vector3 repairPosition, string tip)
		{
			GameObject zone = Child(ship, name, position);
			zone.tag = "AutoTurretTarget";
			Target target = zone.AddComponent<Target>();
			target.helpKey = tip;
			target.helpAtHealth = 0.5f;
			CapsuleCollider box = zone.AddComponent<CapsuleCollider>();
			box.isTrigger = true;
			box.radius = 3;

			GameObject station = Child(ship, repairName, repairPosition);
			station.AddComponent<RepairPoint>().repairTarget = target;
			CapsuleCollider area = station.AddComponent<CapsuleCollider>();
			area.isTrigger = true;
			area.radius = 1;
			Child(station, "Indicator", Vector3.zero).AddComponent<MeshRenderer>();
			// Its hatch swings open while the repair runs.
			OpenOnRepair hatch = station.AddComponent<OpenOnRepair>();
			hatch.opened = Child(station, "Hatch", Vector3.zero).transform;
			hatch.rotation = new Vector3(-90, 0, 0);
			return target;
		}

		static DamageMotion Motion(Target target, Vector3 velocity, Vector3 rotation, float lostHeight, bool killsShip)
		{
			DamageMotion motion = new DamageMotion();
			motion.t = target;
			motion.velocity = velocity;
			motion.rotation = rotation;
			motion.lostHeight = lostHeight;
			motion.killsShip = killsShip;
			return motion;
		}
	}
}
