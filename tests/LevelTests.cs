using System;
using System.IO;
using System.Linq;
using MelbeTix;
using Microsoft.AspNetCore.Builder;
using Portal;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// A level played in the Player's level and ship scenes: the mission, damage and repair, the guns,
/// the tips, the pause and end windows. The player walks, aims and fires as a user does; a ram is a
/// pirate put where it touches a hit zone, and the engine reports the contact.
/// </summary>
public class LevelTests
{
	// From the menu (as the map does) into the level; the ship loads into it the next frame.
	static void Play(string level, string prefs = null)
	{
		PlayerStartTests.Fresh(prefs);
		Player.Scenes.Register();
		EngineHost.LoadFirstScene(Player.Scenes.First);
		PlayerStartTests.Until(() => Application.loadedLevelName == "upsellScreen" || Application.loadedLevelName == "menu");
		if (Application.loadedLevelName == "upsellScreen") {
			EngineHost.Step(3);
			EngineHost.Command("click > or continue to the lite version <");
		}
		EngineHost.Step(1);
		Assert.Equal("menu", Application.loadedLevelName);
		Application.LoadLevel(level);
		EngineHost.Step(0.5f);
		Assert.Equal(level, Application.loadedLevelName);
		Assert.True(ShipManager.Instance && MissionManager.Instance.MissionStarted);
	}

	static T Named<T>(string name) where T : Component
	{
		return Object.FindObjectsOfType(typeof(T)).Cast<T>().First(c => c.name == name);
	}

	// A pirate flown into a hit zone and back out, as its ram does in flight.
	internal static void Ram(Target zone, Component pirate)
	{
		Vector3 was = pirate.transform.position;
		for (int i = 0; i < 4; i++) {
			pirate.transform.position = i < 2 ? zone.transform.position : was;
			EngineHost.Frame();
		}
	}

	// Walks the player toward the spot, one `key` a frame as a user types them, until done.
	static void WalkTo(Vector3 spot, Func<bool> done)
	{
		Transform player = GameObject.FindWithTag("Player").transform;
		for (int i = 0; i < 400 && !done(); i++) {
			Vector3 d = player.InverseTransformPoint(spot);
			EngineHost.Command("key " + (d.x > 0.1f ? "d " : d.x < -0.1f ? "a " : "") + (d.z > 0.1f ? "w" : "s"));
			EngineHost.Frame();
		}
		Assert.True(done());
	}

	static void Seat(GunSeat gun)
	{
		WalkTo(gun.collider.bounds.center, () => GunSeat.Usable == gun);
		EngineHost.Command("button Use");
		EngineHost.Step(0.1f);
		Assert.True(gun.InUse);
	}

	// The player at the gun of that name, its tip closed.
	static GunSeat Gunner(string name)
	{
		GunSeat gun = Named<GunSeat>(name);
		Seat(gun);
		EngineHost.Step(0.5f);
		EngineHost.Command("button Fire1");
		EngineHost.Step(0.2f);
		return gun;
	}

	// Walking off leaves the seat.
	static void LeaveSeat()
	{
		EngineHost.Command("key w");
		EngineHost.Step(0.2f);
		EngineHost.Command("key w");
		EngineHost.Step(0.2f);
	}

	// Aims the seated gun with the mouse at a pirate before it (the one nearest its sight), leading it
	// by its shots' flight, and holds the trigger (letting go to reload once it is empty and no arc is
	// live; closing a repair tip that pauses the flight) until a pirate is down.
	static void Shoot(GunSeat gun, float speed = 400)
	{
		Transform barrel = gun.GetComponentInChildren(typeof(SpawnPoint)).transform;
		int kills = MissionManager.Instance.kills.Values.Sum();
		Vector2 mouse = new Vector2(512, 384);
		Transform pirate = null;
		Vector3 last = Vector3.zero;
		for (int i = 0; i < 1200 && MissionManager.Instance.kills.Values.Sum() == kills; i++) {
			Vector3 lead = Vector3.zero;
			if (pirate != null && Vector3.Dot(gun.transform.forward, (pirate.position - barrel.position).normalized) > 0.5f)
				lead = (pirate.position - last) * (Vector3.Distance(pirate.position, barrel.position) / speed / 0.1f);
			else
				pirate = Object.FindObjectsOfType(typeof(FormationFlyer)).Cast<Component>().Select(f => f.transform)
					.OrderBy(f => Vector3.Dot(gun.transform.forward, (barrel.position - f.position).normalized)).First();
			Vector3 seen = pirate.position;
			last = seen;
			Vector3 want = Quaternion.Inverse(barrel.rotation) * (seen + lead - barrel.position);
			mouse += new Vector2((float)Math.Atan2(want.x, want.z), -(float)Math.Atan2(want.y, new Vector2(want.x, want.z).magnitude) / 0.8f) * Mathf.Rad2Deg * 0.5f;
			EngineHost.Command("mouse " + (int)mouse.x + " " + (int)mouse.y);
			EngineHost.Command(Counter(false) > 0 || Object.FindObjectsOfType(typeof(LightningArc)).Length > 0 ? "press" : "release");
			PlayOn(0.1f);
		}
		EngineHost.Command("release");
		EngineHost.Step(0.1f);
		Assert.True(MissionManager.Instance.kills.Values.Sum() > kills);
	}

	static UISprite[] Hud(Sprite shows)
	{
		UISpriteManager ui = (UISpriteManager)Object.FindObjectOfType(typeof(UISpriteManager));
		return ui.UISprites.Where(s => s.Sprite == shows || shows == null).ToArray();
	}

	// A HUD counter read from its digit sprites, left to right: the distance counter sits at y -18,
	// the ammunition counter next to the reticle.
	static int Counter(bool distance)
	{
		return Hud(null).Where(s => s.Active && Array.IndexOf(HUDSprites.SmallDigits, s.Sprite) >= 0 && (s.position.y == -18) == distance)
			.OrderBy(s => s.position.x).Aggregate(0, (n, s) => n * 10 + Array.IndexOf(HUDSprites.SmallDigits, s.Sprite));
	}

	// Plays on until done.
	static void Until(Func<bool> done, float seconds)
	{
		for (float t = 0; t < seconds && !done(); t += 0.5f)
			PlayOn(0.5f);
		Assert.True(done());
	}

	// Closes a repair tip that pauses the flight, as a user would, and plays on.
	static void PlayOn(float seconds)
	{
		if (PopupHelp.ShowingTip)
			EngineHost.Command("click CloseHelp");
		EngineHost.Step(seconds);
	}

	static WWW Done(WWW www)
	{
		PlayerStartTests.Until(() => www.isDone);
		Assert.Null(www.error);
		return www;
	}

	[Fact]
	public void MissionFlownToItsDistanceEndsInTheEndWindowSavesTheCampaignAndPostsScoreAndAchievements()
	{
		WebApplication portal = PortalApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
		portal.StartAsync().Wait();
		string proxy = Environment.GetEnvironmentVariable("http_proxy");
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		try {
			Environment.SetEnvironmentVariable("http_proxy", portal.Urls.First());
			EngineHost.Reset();
			string prefs = Path.GetTempFileName();
			EngineHost.PlayerPrefsPath = prefs;
			Assert.True(SolraLio.Init(Done(SolraLio.Load()).data));
			Assert.True(AccountManager.IsLoginSuccess(Done(AccountManager.Login("pilot", "skyward"))));
			PlayerPrefs.Save();
			Console.SetOut(log);
			Play("clearskies", prefs);

			// The intro hints come up one after another and are all gone again after 20 s.
			EngineHost.Step(1);
			Assert.True(Hud(HUDSprites.Welcome).Single().Active);
			Until(() => Object.FindObjectsOfType(typeof(FormationFlyer)).Length == 4, 10);
			int ahead = Counter(true);
			float from = Time.time;
			Assert.Equal(Mathf.FloorToInt(MissionManager.Instance.DistanceToDestination), ahead);

			// The player walks to a gatling, takes it and shoots down a pirate of the fleet closing in;
			// the ship flies on at its speed meanwhile.
			Shoot(Gunner("ForeLeftMount_Gatling"));
			Assert.Equal(1, MissionManager.Instance.kills["PirateDuster"]);
			EngineHost.Step(14);
			// Pirates that fly through the ship may have slowed it.
			Assert.InRange(ahead - Counter(true), (Time.time - from) * 50, (Time.time - from) * 100 + 2);
			EngineHost.Step(1);
			Assert.DoesNotContain(Hud(null).Where(s => s.Active), s => s.Sprite == HUDSprites.Welcome || s.Sprite == HUDSprites.CountMeters);

			// Hits on the engines slow the ship down on the way.
			Until(() => MissionManager.Instance.MissionComplete, 300);
			Assert.True(MissionManager.Instance.DestinationReached);
			EngineHost.Step(1);
			CargoBay cargo = ShipManager.Instance.cargo;
			// Rounds still flying after the first kill may have downed more pirates.
			int kills = MissionManager.Instance.kills["PirateDuster"];
			int score = Mathf.FloorToInt((MissionManager.Instance.MaxTime - MissionManager.Instance.missionTime) * 8) + 40 * 2 * kills + cargo.currentCargo / 4;
			Assert.Equal(score, Scoring.FinalScore);
			string end = EngineHost.Command("screen");
			foreach (string shown in new[] { "You Survived", cargo.currentCargo + "/2000 kilos", "Armor", "Super Gatling x2", "PirateDuster", "x" + kills, "Time spent", "Total Score", score.ToString(), "Replay level", "Next level" })
				Assert.Contains(shown, end);
			Assert.DoesNotContain("Return to map", end);

			// The score and the kills (Gunner) reach the portal.
			PlayerStartTests.Until(() => log.ToString().Contains("Unlocked Gunner"));
			Gamer best = (Gamer)ScoreAction.ParseGamers(Done(ScoreAction.GetTop10(MissionManager.Instance.Level.levelNumber)).data)[0];
			Assert.Equal("pilot", best.Name);
			Assert.Equal(score, best.Score);

			// Trading the cargo for armour and going on: the map shows the level beaten and its leads open.
			EngineHost.Command("click Armor");
			EngineHost.Frame();
			EngineHost.Command("click Next level");
			EngineHost.Step(1);
			Assert.Equal("menu", Application.loadedLevelName);
			// The menu has read the campaign back from the PlayerPrefs.
			Assert.Contains("clearskies", Campaign.Instance.unlocked);
			Assert.Equal(1, Campaign.Instance.armorLevel);
			Assert.Equal(Mathf.FloorToInt(cargo.PercentCargo * 100), Campaign.Instance.cargoPercent["clearskies"]);
			string[] map = ((Menu)Object.FindObjectOfType(typeof(Menu))).unlocked;
			Assert.Contains("sunset", map);
			Assert.Contains("gathering", map);
		}
		finally {
			Console.SetOut(console);
			Environment.SetEnvironmentVariable("http_proxy", proxy);
			portal.StopAsync().Wait();
		}
	}

	[Fact]
	public void ArmedPiratesOpenFireOnTheShipAfterTheirTurretsDelayAndItsHitZonesLoseLife()
	{
		Play("clearskies");
		int hits;
		DamageLog.hits.TryGetValue("PirateRound", out hits);
		EngineHost.Step(25);
		Assert.DoesNotContain(Object.FindObjectsOfType(typeof(DamageSource)).Cast<Component>(), d => d.name == "PirateRound");
		Target[] zones = Object.FindObjectsOfType(typeof(Target)).Cast<Target>().Where(t => t.side == Allegiance.Icarus).ToArray();
		float life = zones.Sum(z => z.life);
		Until(() => DamageLog.hits.ContainsKey("PirateRound") && DamageLog.hits["PirateRound"] > hits, 40);
		EngineHost.Step(1);
		Assert.True(zones.Sum(z => z.life) < life);
	}

	[Fact]
	public void ACustomizedLoadoutMountsItsCannonAndTeslaAndEachDownsAPirate()
	{
		// The loadout as the customizer saves it: a cannon fore left, the tesla fore.
		EngineHost.Reset();
		string prefs = Path.GetTempFileName();
		EngineHost.PlayerPrefsPath = prefs;
		PlayerPrefs.SetString("IcarusShipData_0", "{\"selectedGuns\":{\"night\":{\"ForeLeft\":\"Cannon\",\"Fore\":\"Lightning\"}},\"upgrades\":[],\"unlocked\":[],\"tipsViewed\":[],\"cargoPercent\":{}}");
		PlayerPrefs.Save();
		Play("night", prefs);
		Assert.DoesNotContain(Object.FindObjectsOfType(typeof(GunSeat)).Cast<Component>(), g => g.name.EndsWith("Gatling"));
		Until(() => Object.FindObjectsOfType(typeof(FormationFlyer)).Length > 0, 10);

		// The tesla's arcs and the cannon's blast reach the pirates at once.
		Shoot(Gunner("ForeMount_Tesla"), float.PositiveInfinity);
		LeaveSeat();
		Seat(Named<GunSeat>("ForeLeftMount_Cannon"));
		Shoot(Named<GunSeat>("ForeLeftMount_Cannon"), float.PositiveInfinity);
	}

	[Fact]
	public void ShipLostEndsTheMissionAsFailedWithoutSavingItAndLogsTheDamageOfEachSourceThatHit()
	{
		Play("sunset");
		EngineHost.Step(7);
		FormationFlyer ram = (FormationFlyer)Object.FindObjectOfType(typeof(FormationFlyer));
		Target gasBag = Named<Target>("zeppelin_hitbox");
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try {
			for (int i = 0; i < 6; i++)
				Ram(gasBag, ram);
			Until(() => MissionManager.Instance.MissionComplete, 5);
		}
		finally {
			Console.SetOut(console);
		}
		// The ship's DamageLog logs each source's hits at the mission's end.
		string source = ram.name;
		Assert.Contains("DamageLog.OnDisable:\n", log.ToString());
		Assert.Contains(source + " " + DamageLog.hits[source] + " hits for " + DamageLog.damage[source] + "\n" + source + " dps: ", log.ToString());
		Assert.False(ShipManager.Instance.IsAlive);
		Assert.Equal(0, ShipManager.Instance.ForwardSpeed);
		EngineHost.Step(2);
		Assert.Equal(PointOfView.Overview, PlayerCamera.playerCam.View);
		Assert.Equal(Mathf.FloorToInt(ShipManager.Instance.cargo.currentCargo * 0.25f), Scoring.FinalScore);
		string end = EngineHost.Command("screen");
		Assert.Contains("You Perished", end);
		Assert.DoesNotContain("Time spent", end);
		Assert.DoesNotContain("Next level", end);

		EngineHost.Command("click Return to map");
		EngineHost.Step(1);
		Assert.Equal("menu", Application.loadedLevelName);
		Assert.DoesNotContain("sunset", Campaign.Instance.unlocked);
	}

	[Fact]
	public void SurvivalScoresTheDistanceFlownAndTheKillsButNoCargoOnceTheShipIsLost()
	{
		Play("thebreach");
		Until(() => Object.FindObjectsOfType(typeof(FormationFlyer)).Length > 0, 10);
		GunSeat gun = Gunner("ForeLeftMount_Gatling");
		Shoot(gun);
		// A living pirate behind the gun, out of the way of the rounds still flying.
		Component ram = Object.FindObjectsOfType(typeof(FormationFlyer)).Cast<Component>().Where(f => f.GetComponent<Target>().life > 0)
			.OrderBy(f => Vector3.Dot(gun.transform.forward, f.transform.position - gun.transform.position)).First();
		Target gasBag = Named<Target>("zeppelin_hitbox");
		Assert.Equal(1, MissionManager.Instance.kills["PirateDuster"]);
		Assert.Equal(Mathf.FloorToInt(MissionManager.Instance.distanceTraveled), Counter(true));

		for (int i = 0; i < 6; i++)
			Ram(gasBag, ram);
		Until(() => MissionManager.Instance.MissionComplete, 5);
		float flown = MissionManager.Instance.distanceTraveled;
		Assert.Equal(0, ShipManager.Instance.cargo.currentCargo);
		// Rounds still flying after the first kill may have downed more pirates.
		Assert.Equal(Mathf.FloorToInt(flown * 0.25f) + 40 * 2 * MissionManager.Instance.kills["PirateDuster"], Scoring.FinalScore);
		EngineHost.Step(1);
		string end = EngineHost.Command("screen");
		Assert.Contains(" meters", end);
		Assert.Contains("Distance", end);
		Assert.Contains("Return to map", end);
	}

	[Fact]
	public void DamageSlowsTheShipAndMovesItsDialAndARepairPointRestoresIt()
	{
		Play("night");
		EngineHost.Step(7);
		FormationFlyer ram = (FormationFlyer)Object.FindObjectOfType(typeof(FormationFlyer));
		Target engine = Named<Target>("engine_right_hitbox");
		UISprite dial = Hud(HUDSprites.Dial)[0];
		float needle = dial.rotation.eulerAngles.z;
		for (int i = 0; i < 3; i++)
			Ram(engine, ram);
		EngineHost.Step(1);

		// Below half its life the engine brings up the one-time tip on repairs; it pauses the game
		// until closed.
		Assert.Equal("RepairTip", PopupHelp.Instance.showing);
		Assert.Equal(0, Time.timeScale);
		EngineHost.Command("click CloseHelp");
		EngineHost.Step(0.5f);
		Assert.False(PopupHelp.ShowingTip);
		Assert.Equal(1, Time.timeScale);
		Assert.Equal(0.4, engine.NormalizedLife, 3);
		float slowed = ShipManager.Instance.ForwardSpeed;
		Assert.True(slowed < 80);
		Assert.NotEqual(needle, dial.rotation.eulerAngles.z);
		// A part taken out of play hides its dial, which comes back with the part.
		engine.enabled = false;
		EngineHost.Step(0.5f);
		Assert.False(dial.Active);
		engine.enabled = true;
		EngineHost.Step(0.5f);
		Assert.True(dial.Active);

		// The player steps onto the engine's repair point and uses it: the repair meter shows until
		// the engine is whole again.
		RepairPoint station = Named<RepairPoint>("R. Engine");
		// Its indicator glows toward red while the engine is damaged, green once it is whole.
		Material glow = ((Renderer)station.GetComponentInChildren(typeof(Renderer))).material;
		Assert.True(glow.GetColor("_TintColor").r > glow.GetColor("_TintColor").g && glow.GetColor("_TintColor").a > 0);
		WalkTo(station.transform.position, () => RepairPoint.Usable == station);
		Assert.True(Hud(HUDSprites.ClickToRepair)[0].Active);
		EngineHost.Command("button Use");
		EngineHost.Step(1);
		Assert.True(Hud(HUDSprites.RepairMeter)[0].Active);
		Until(() => engine.NormalizedLife == 1, 10);
		EngineHost.Step(1);
		Assert.True(glow.GetColor("_TintColor").g > glow.GetColor("_TintColor").r);
		Assert.True(ShipManager.Instance.ForwardSpeed > slowed);
		Assert.False(Hud(HUDSprites.Repairing)[0].Active);
		Assert.True(RepairPoint.AnyRepairPointUsed);

		// Hits on a damaged hull cost cargo, and the cargo bar shrinks with it.
		Target hull = Named<Target>("hull_hitbox");
		for (int i = 0; i < 2; i++) {
			Ram(hull, ram);
			EngineHost.Step(1);
		}
		int cargo = ShipManager.Instance.cargo.currentCargo;
		Ram(hull, ram);
		EngineHost.Step(1);
		Assert.True(ShipManager.Instance.cargo.currentCargo < cargo);
		Assert.Equal(95 * ShipManager.Instance.cargo.currentCargo / 5000.0, Hud(HUDSprites.RedBar)[0].scale.x, 3);
	}

	[Fact]
	public void GunSeatTakesThePlayerWhoAimsFiresFromTheMuzzleAndReloadsWhenEmpty()
	{
		Play("night");
		GunSeat gun = Named<GunSeat>("ForeLeftMount_Gatling");
		GameObject player = GameObject.FindWithTag("Player");
		// Far from every seat, Use does nothing; walked into a seat's area, the player may take it.
		EngineHost.Command("button Use");
		EngineHost.Step(0.1f);
		Assert.DoesNotContain(Object.FindObjectsOfType(typeof(GunSeat)).Cast<GunSeat>(), g => g.InUse);
		WalkTo(gun.collider.bounds.center, () => Hud(HUDSprites.ClickToMountGun)[0].Active);
		EngineHost.Command("button Use");
		EngineHost.Step(0.1f);
		Assert.True(gun.InUse);
		Assert.Equal(PointOfView.First, PlayerCamera.playerCam.View);
		Assert.True(player.GetComponent<CharacterWalker>().seated);
		Assert.False(Hud(HUDSprites.ClickToMountGun)[0].Active);

		// The gun's one-time tip (once a run: an earlier test may have shown it); a click closes it,
		// and the magazine is full again before the gunner fires.
		EngineHost.Step(0.5f);
		Assert.Contains("GatlingTip", Campaign.Instance.tipsViewed);
		EngineHost.Command("button Fire1");
		EngineHost.Step(3.5f);
		Assert.False(PopupHelp.ShowingTip);
		Assert.Equal(50, Counter(false));

		// The mouse swings the gun to the right, as far as it turns.
		Transform yaw = gun.transform.Find("Yaw");
		EngineHost.Command("mouse 700 384");
		EngineHost.Step(1);
		Assert.InRange(yaw.localEulerAngles.y, 45, 50);

		Transform barrel = gun.GetComponentInChildren(typeof(SpawnPoint)).transform;
		EngineHost.Command("press");
		EngineHost.Step(1);
		BulletPhysics round = (BulletPhysics)Object.FindObjectOfType(typeof(BulletPhysics));
		Assert.True(Vector3.Dot(round.velocity.normalized, barrel.forward) > 0.999f);
		Assert.InRange(Counter(false), 30, 45);
		EngineHost.Step(7);
		Assert.True(Hud(HUDSprites.Reloading)[0].Active);
		EngineHost.Command("release");
		EngineHost.Step(3.5f);
		Assert.False(Hud(HUDSprites.Reloading)[0].Active);
		Assert.Equal(50, Counter(false));

		// Walking off leaves the seat; at the next gun of the kind the tip does not come again.
		LeaveSeat();
		Assert.False(gun.InUse);
		Assert.Equal(PointOfView.Third, PlayerCamera.playerCam.View);
		GunSeat next = Named<GunSeat>("ForeRightMount_Gatling");
		WalkTo(next.collider.bounds.center, () => GunSeat.Usable == next);
		EngineHost.Command("button Use");
		EngineHost.Step(0.5f);
		Assert.True(next.InUse);
		Assert.False(PopupHelp.ShowingTip);
	}

	[Fact]
	public void TeslaSeatChargesOnATargetThenReleasesItsArcsAndCoolsDown()
	{
		Play("night");
		GunSeat tesla = Gunner("ForeMount_Tesla");
		Assert.False(PopupHelp.ShowingTip);

		// A pirate straight ahead of the gunner.
		GameObject dummy = new GameObject("TargetDummy");
		dummy.transform.position = PlayerCamera.Main.transform.position + PlayerCamera.Main.transform.forward * 100;
		dummy.AddComponent<Target>().side = Allegiance.Pirate;
		dummy.AddComponent<CapsuleCollider>().radius = 3;
		EngineHost.Step(0.5f);

		ParticleEmitter charge = (ParticleEmitter)tesla.GetComponentInChildren(typeof(ParticleEmitter));
		EngineHost.Command("press");
		EngineHost.Step(1);
		Assert.True(charge.emit);
		Assert.Empty(Object.FindObjectsOfType(typeof(LightningArc)));
		EngineHost.Step(1.5f);
		Assert.False(charge.emit);
		LightningArc[] arcs = Object.FindObjectsOfType(typeof(LightningArc)).Cast<LightningArc>().ToArray();
		Assert.Equal(3, arcs.Length);
		Assert.All(arcs, a => Assert.Equal(Allegiance.Pirate, a.end.GetComponent<Target>().side));

		EngineHost.Command("release");
		EngineHost.Step(0.5f);
		Assert.Empty(Object.FindObjectsOfType(typeof(LightningArc)));
		Assert.Contains(Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>(), a => a.isPlaying && a.clip.name == "thunder");
		Assert.True(Hud(HUDSprites.Reloading)[0].Active);
		// Held some 2.5 s, the arcs reload in 1 + 2.5 / 4 seconds.
		EngineHost.Step(1.5f);
		Assert.False(Hud(HUDSprites.Reloading)[0].Active);
		Assert.Equal(1, Counter(false));
	}

	[Fact]
	public void EscapePausesTheGameWithRestartAndReturnToMenu()
	{
		Play("clearskies");
		EngineHost.Step(2);
		EngineHost.Command("key Escape");
		EngineHost.Step(0.5f);
		Assert.Equal(0, Time.timeScale);
		float flown = MissionManager.Instance.distanceTraveled;
		EngineHost.Step(1);
		Assert.Equal(flown, MissionManager.Instance.distanceTraveled);
		string paused = EngineHost.Command("screen");
		foreach (string shown in new[] { "Paused", "(Press Esc to pause)", "Return to Menu", "Restart Level" })
			Assert.Contains(shown, paused);

		EngineHost.Command("click Restart Level");
		EngineHost.Step(1);
		Assert.Equal("clearskies", Application.loadedLevelName);
		Assert.Equal(1, Time.timeScale);
		Assert.True(MissionManager.Instance.distanceTraveled < flown);

		EngineHost.Command("key Escape");
		EngineHost.Step(0.5f);
		EngineHost.Command("click Return to Menu");
		EngineHost.Step(0.5f);
		Assert.Contains("Are you sure you want to leave?", EngineHost.Command("screen"));
		EngineHost.Command("click Leave");
		EngineHost.Step(1);
		Assert.Equal("menu", Application.loadedLevelName);
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void AHeadThatOnlyLooksUpAndDownFollowsTheSavedInvertedY()
	{
		Play("night");
		// Inverted Y as the options save it; the body turns sideways, its head up and down.
		PlayerPrefs.SetInt("InvertY", 1);
		EngineHost.Command("mouse 512 384");
		EngineHost.Frame();
		GameObject head = new GameObject("Head");
		head.transform.parent = GameObject.FindWithTag("Player").transform;
		head.AddComponent<MouseLook>().axes = MouseLook.RotationAxes.MouseY;
		EngineHost.Frame();
		// The mouse moved up looks down.
		EngineHost.Command("mouse 512 284");
		EngineHost.Step(0.2f);
		Assert.True((head.transform.localRotation * Vector3.forward).y < -0.5f);
	}

	// Runs frames on another thread, so that a frame that never ends fails the test instead of hanging it.
	static void StepWithin(float seconds, int timeout)
	{
		Assert.True(System.Threading.Tasks.Task.Run(() => EngineHost.Step(seconds)).Wait(timeout * 1000));
	}

	[Fact]
	public void APirateTurretWithNothingToAimAtWaitsForATargetWithoutFreezingTheGame()
	{
		PlayerStartTests.Fresh();
		GameObject turret = new GameObject("Turret");
		AutoTurret aim = turret.AddComponent<AutoTurret>();
		aim.startDelay = 0.5f;
		turret.AddComponent<SpawnPoint>();
		StepWithin(1, 20);
		Assert.Null(aim.target);
		GameObject zone = new GameObject("hull_hitbox");
		zone.tag = "AutoTurretTarget";
		StepWithin(1, 20);
		Assert.Equal(zone.transform, aim.target);
	}

	[Fact]
	public void ShipGunsMountTheirGunsPassingOverAGunPrefabWithoutASeat()
	{
		PlayerStartTests.Fresh();
		// No campaign of an earlier run: the ship's own list is mounted.
		Campaign.Instance = null;
		GameObject ship = new GameObject("Ship");
		Guns guns = ship.AddComponent<Guns>();
		GameObject crate = new GameObject("Crate");
		new GameObject("Lid").transform.parent = crate.transform;
		GameObject gatling = new GameObject("Gatling");
		gatling.AddComponent<GunSeat>().gunType = Guns.Type.Gatling;
		guns.gunPrefabs = new GameObject[] { EngineHost.Prefab(crate), EngineHost.Prefab(gatling) };
		Guns.Pair pair = new Guns.Pair();
		pair.location = Guns.Location.ForeLeft;
		pair.type = Guns.Type.Gatling;
		guns.mounted = new Guns.Pair[] { pair };
		GameObject mount = new GameObject("ForeLeftMount");
		mount.transform.parent = ship.transform;
		mount.AddComponent<GunMount>().location = Guns.Location.ForeLeft;
		StepWithin(0.1f, 20);
		Assert.NotNull(GameObject.Find("ForeLeftMount_Gatling"));
	}

	[Fact]
	public void GatlingBarrelsSpinOnAMuzzleLeftAtTheDefaultDelay()
	{
		PlayerStartTests.Fresh();
		GameObject muzzle = new GameObject("Muzzle");
		SpawnPoint point = muzzle.AddComponent<SpawnPoint>();
		point.spawned = EngineHost.Prefab(new GameObject("GatlingRound"));
		point.startSpawn = true;
		SpinOnSpawn spin = muzzle.AddComponent<SpinOnSpawn>();
		spin.rotated = new GameObject("Barrels").transform;
		spin.rotated.parent = muzzle.transform;
		spin.spin = new Vector3(0, 0, 360);
		EngineHost.Step(0.5f);
		Quaternion was = spin.rotated.localRotation;
		EngineHost.Frame();
		Quaternion now = spin.rotated.localRotation;
		Assert.False(float.IsNaN(now.x + now.y + now.z + now.w));
		Assert.NotEqual(was, now);
	}

	[Fact]
	public void APirateFormationTakesTheTagOfASourceWithoutASpawnPoint()
	{
		PlayerStartTests.Fresh();
		GameObject formation = new GameObject("PirateFormation");
		Strafer strafer = formation.AddComponent<Strafer>();
		GameObject source = new GameObject("Fleet");
		source.tag = "Pirates";
		strafer.SetSpawnSource(source.transform);
		Assert.Equal("Pirates", formation.tag);
	}

	[Fact]
	public void APartsSmokeStopsOnceItIsNoLongerTheEmittersOnlyDamagedPart()
	{
		PlayerStartTests.Fresh();
		GameObject smoke = new GameObject("Smoke");
		ParticleEmitter emitter = smoke.AddComponent<ParticleEmitter>();
		emitter.emit = false;
		emitter.minEnergy = 2;
		emitter.maxEnergy = 4;
		SmokingTarget smoking = smoke.AddComponent<SmokingTarget>();
		Target part = new GameObject("engine_left_hitbox").AddComponent<Target>();
		part.enabled = false;
		part.smoker = smoking;
		part.enabled = true;
		part.ApplyDamage(70, 0);
		EngineHost.Step(1.5f);
		Assert.True(emitter.emit);
		Assert.True(emitter.minEnergy < 2);
		part.enabled = false;
		EngineHost.Step(0.1f);
		Assert.False(emitter.emit);
		Assert.Equal(2, emitter.minEnergy);
	}

	[Fact]
	public void ADamagedEngineOnATurnedShipSettlesBackAtItsFacingOnTheShipOnceRepaired()
	{
		PlayerStartTests.Fresh();
		GameObject ship = new GameObject("Ship");
		GameObject engine = new GameObject("engine_left_hitbox");
		engine.transform.parent = ship.transform;
		Transform nacelle = new GameObject("Nacelle").transform;
		nacelle.parent = engine.transform;
		ship.transform.rotation = Quaternion.Euler(0, 90, 0);
		Quaternion facing = nacelle.localRotation;
		engine.active = false;
		Target part = engine.AddComponent<Target>();
		DamageEffect tilt = engine.AddComponent<DamageEffect>();
		tilt.affected = nacelle;
		tilt.fixedRotation = new Vector3(0, 0, 20);
		tilt.rotationPerSecond = new Vector3(0, 0, 30);
		engine.active = true;
		part.ApplyDamage(60, 0);
		EngineHost.Step(2);
		Assert.NotEqual(facing, nacelle.localRotation);
		part.ApplyHealing(60);
		EngineHost.Step(1);
		Assert.Equal(facing, nacelle.localRotation);
	}
}
