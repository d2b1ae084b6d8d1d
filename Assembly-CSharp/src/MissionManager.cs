using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MissionManager : MonoBehaviour
{
	public static MissionManager Instance;		// we will need this in other scripts, so a static instance is used
	private IcarusLevel level;					// information about this mission
	public Wave[] waves;						// this mission's waves
	public float waveSpacing;					// how much to delay the start of the next wave
	public float distanceTraveled;				// how far into the mission we are, in meters
	public float missionTime;					// how long into the mission we are in seconds
	private float maxTime;						// in case the ship is stopped, the mission will complete after a time
	private int waveNumber;						// current wave
	private float waveTime;						// how long into the current wave we are in seconds
	private bool launching;						// currently launching a wave
	private bool complete;						// true when the trip is over
	private bool missionStarted;				// true when mission has begun
	public bool begin;							// true if scene should start with mission immediately
	public Dictionary<string, int> enemyList = new Dictionary<string, int>();
	public Dictionary<string, int> kills = new Dictionary<string, int>();
	private long lastEventUpdate;				// used to ignore older updates when getting them
	private float hostAlive;					// time when host state last updated
	private long lastCreateTime;				// last recorded creation time of network event to notice the host leaving the scene
	
	private bool localObject = true;			// used for networking
	private VWEvent mission;					// pending update to missions state
	private const byte flagComplete = 0;		// flag holding the mission's completion state
	
	public Upgrade[] upgrades1;
	public Upgrade[] upgrades2;
	
	public IcarusLevel Level						// information about this mission
	{
		get { return level; }
	}
	
	public bool MissionStarted						// whether the mission has begun or not
	{
		get { return missionStarted; }
	}

	public bool MissionComplete						// end of the mission if destination was reached
	{
		get { return complete; }
	}

	public bool DestinationReached					// helper
	{
		// level is read before the null check, so a null level throws here rather than returning
		// false.
		get { return distanceTraveled >= level.distance && level != null && level.scoringMode == ScoringMode.Distance; }
	}
	
	public float DistanceToDestination				// another helper
	{
		get { return level.distance - distanceTraveled; }
	}
	
	public long LastNetworkUpdate					// for telling time between remote events
	{
		get { return lastEventUpdate; }
	}
	
	public bool MissionLag							// used to notice the host leaving the game
	{
		// A client treats the host as gone after 5 seconds with no new create time.
		get { return MultiplayerGame.IsNetworkGame && !localObject && Time.time > hostAlive + 5.0f; }
	}

	
	public void AddEnemy(string type)				// called by waypoints to expect an enemy to spawn
	{
		if (enemyList.ContainsKey(type))
			enemyList[type] += 1;
		else
			enemyList[type] = 1;
	}

	public void RemoveEnemy(string type)			// called by health when one dies
	{
		if (enemyList.ContainsKey(type))
			enemyList[type] -= 1;
		
		if (kills.ContainsKey(type))
			kills[type] += 1;
		else
			kills[type] = 1;
		
		if (!MultiplayerGame.IsNetworkGame)
			frameKills++;
	}

	
	public float NextWaveIn							// returns time until next wave spawns
	{
		get
		{
			// Returns -1 once the last wave has launched. waveNumber starts at -1, so before the
			// first wave only that wave's pre-delay counts.
			if (waveNumber == waves.Length - 1)
				return -1f;
			else if (waveNumber == -1)
				return waves[0].preWaveDelay - waveTime;
			else
				return waveSpacing + waves[waveNumber + 1].preWaveDelay - waveTime;
		}
	}

	public float MaxTime {
		get { return maxTime; }
	}

	void Awake()
	{
		Instance = this;
		level = new IcarusLevel(Application.loadedLevelName);
		name = level.sceneName + "Mission";
		foreach (Upgrade up in upgrades1)
			up.name = Application.loadedLevelName;
		foreach (Upgrade up in upgrades2)
			up.name = Application.loadedLevelName;
		waveNumber = -1;
		missionTime = 0f;
		// At 25 per second, a 50000 m level gives a 2000 second limit.
		maxTime = level.distance / 25f; // give a little extra time just in case
	}
	
	IEnumerator OnShipLoaded()
	{
		while (MultiplayerGame.Current == null || !MultiplayerGame.Current.Begun)	// wait until the game has begun
			yield return 0;
		
		missionStarted = true;
		Scoring.InitializeScore();
		
		if (NetworkObjectManager.Instance)											// if we are online
		{
			NetworkObjectManager.Instance.RegisterObject(gameObject, OnSendUpdates, 		// let other clients know about this object
				OnReceiveEvent);
			mission = new VWEvent("Mission", name, VWEvent.Delivery.Unverified, VWEvent.Caching.Cache, "");
		}
		
		StartCoroutine("LaunchWaves");												// begin the first wave
	}
	
	
	void OnDisable()
	{
		if (localObject && NetworkObjectManager.Instance != null)						// stop sending updates
			NetworkObjectManager.Instance.RemoveObject(gameObject.name);
		
		
		StopCoroutine("LaunchWaves");
	}
	
	
	IEnumerator LaunchWaves()										// spawn enemy fleets on schedule
	{
		BroadcastMessage("OnMissionStart");
		// waveNumber is advanced only after the pre-delay, so during that wait it still points at
		// the previous wave.
		while (waveNumber < waves.Length - 1)						// check if more waves remain
		{
			// Each wave waits for its pre-delay and then for waveSpacing after it launches, so the
			// two delays add up.
			yield return new WaitForSeconds(waves[waveNumber + 1].preWaveDelay);// wait for the specified time to spawn
			launching = false;
			waveNumber++;
			BroadcastMessage("OnWaveStart", waveNumber, SendMessageOptions.DontRequireReceiver);
			waveTime = 0.0f;
			launching = true;
			for (int i = 0; i < waves[waveNumber].activated.Length; i++)
			{
				Wave wave = waves[waveNumber];
				EnemyFleet fleet = wave.activated[i].GetComponent(typeof(EnemyFleet)) as EnemyFleet;
				
				// Only fleets owned here run reinforcement timers, so remote copies do not spawn
				// enemies twice.
				if (fleet.localObject)										// only run timer for local (host) objects
				{
					// Spawn points without a matching delay entry reinforce at once.
					if (i < wave.activateDelays.Length)
						StartCoroutine(TimedReinforce(wave.activateDelays[i], fleet.enemyCount, fleet));
					else
						StartCoroutine(TimedReinforce(0, fleet.enemyCount, fleet));
				}
			}
			yield return new WaitForSeconds(waveSpacing);				// wait until next wave
		}
	}

	
	IEnumerator TimedReinforce(float delay, int count, EnemyFleet fleet)		// respawn enemies equal to the fleet's enemy count
	{
		yield return new WaitForSeconds(delay);								// wait for respawn period
		
		for (int i = 0; i < count; i++)										// respawn all destroyed enemies in this fleet
			fleet.Reinforce();
	}
	private int frameKills = 0;
	
	void Update()
	{
		if (begin)
		{
			StartCoroutine("LaunchWaves");
			begin = false;
		}
		if (MissionStarted)
		{
			waveTime += Time.deltaTime;											// advance wave timer
			if (!MissionComplete && MultiplayerGame.InProgress)					// mission is running
				if (!MultiplayerGame.IsNetworkGame || MultiplayerGame.Current.Begun)// in single player or multiplayer has started
					missionTime += Time.deltaTime;								// advance mission timer
			if (ShipManager.Instance)												// if ship has been loaded
			{
				// Distance grows whenever the ship exists, even after completion, which is why
				// EndMission clamps it.
				distanceTraveled += ShipManager.Instance.ForwardSpeed * Time.deltaTime;// update distance traveled
				if (!MissionComplete)											// check if end of trip
				{
					// Survival missions never end by distance, only through an outside call to
					// EndMission.
					if (level.scoringMode != ScoringMode.Survival)			// if we're not surviving, then there may be an end
						if (distanceTraveled >= level.distance)					// end of trip?
							EndMission();										// end of mission
				}
			}
		}
		UpdateAchievementKills();
	}

	public void EndMission()															// called by Update or from outside
	{
		complete = true;																// mark the end
		// The equality case is skipped, so reaching the distance exactly saves no cargo result.
		if (distanceTraveled > level.distance && level.scoringMode == ScoringMode.Distance)	// only do if destination
		{
			distanceTraveled = level.distance;											// bind the ship onto the level distance
			if (Campaign.Instance != null && ShipManager.Instance != null)				// must save percent of cargo into campaign profile 
			{
				if (!Campaign.Instance.cargoPercent.ContainsKey(level.sceneName))			// first time at this location
				{
					// Cargo is floored to a whole percent, so 0.876 is stored as 87.
					Campaign.Instance.cargoPercent[level.sceneName] = Mathf.FloorToInt(ShipManager.Instance.cargo.PercentCargo * 100);
				}
				else if (Campaign.Instance.cargoPercent[level.sceneName] < ShipManager.Instance.cargo.PercentCargo*100) // replace old level data if new is better
				{
					Campaign.Instance.cargoPercent[level.sceneName] = Mathf.FloorToInt(ShipManager.Instance.cargo.PercentCargo * 100);
				}
			}
		}

		StopCoroutine("LaunchWaves");													// end battle
		foreach(WaypointSeeker wps in FindObjectsOfType(typeof(WaypointSeeker)))
			wps.BroadcastMessage("OnMissionEnd", SendMessageOptions.DontRequireReceiver);
		UpdateAchievements();
		if (localObject && MultiplayerGame.IsNetworkGame)								// update all clients of the mission status
		{
			VWEvent evtChange = new VWEvent("End", name, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, "");
			// Distance goes over the network in thousandths of a meter as an integer.
			evtChange.SetInteger("d", (long) (distanceTraveled * 1000));
			NetworkObjectManager.Instance.SendEvent(evtChange);
		}
	
		// This assumes a ship exists and throws if EndMission runs before one is loaded.
		ShipManager.Instance.BroadcastMessage("OnMissionEnd");						// tell the ship
		Scoring.CalculateScore();
		Scoring.SaveFinalScore();
	}

	public void UpdateAchievementKills() {
		if (ShipManager.Instance != null && level != null && !MultiplayerGame.IsNetworkGame) {
			// Kills are sent in batches of more than five, and any remainder is flushed once the
			// mission is complete.
			if (frameKills > 5 || complete && frameKills > 0) {
				if(Achievements.Instance!=null) {
					Achievements.Advance("Gunner", "plansKilled", frameKills);
				}
				frameKills = 0;
			}
			// Unlocks only in the frame where the next step would cross 30000 m, so it fires once.
			if (level.sceneName == "thebreach" && distanceTraveled < 30000 && distanceTraveled + ShipManager.Instance.ForwardSpeed * Time.deltaTime >= 30000) {
				Achievements.Unlock("Diehard");
			}
		}
	}


	public void UpdateAchievements()// end of mission achievements
	{
		if (!MultiplayerGame.IsNetworkGame && DestinationReached)
		{
			if (Guns.AllTesla && level.difficulty == Difficulty.Hard)
			{
				Achievements.Unlock("Nikola");
			}
			if (!RepairPoint.AnyRepairPointUsed && level.difficulty == Difficulty.Hard) {
				Achievements.Unlock("Berserker");
			}
			
			// Only levels leading to "thebreach" check the campaign-wide cargo results.
			if (level.leads != null && System.Array.IndexOf(level.leads, "thebreach") >= 0)
			{
				bool helmsman = true;
				bool ace = true;

				// Every stored level must have at least 80 percent for Helmsman and 100 percent
				// for Ace. An empty record unlocks both.
				foreach(KeyValuePair<string, int> kvp in Campaign.Instance.cargoPercent)
				{
					string sceneName = kvp.Key;
					int percent = kvp.Value;

					Debug.Log(sceneName+":"+percent);
					if (percent < 100)
						ace = false;
					if (percent < 80)
						helmsman = false;
				}

				if(helmsman) {
					Achievements.Unlock("Helmsman");
				}
				if(ace) {
					Achievements.Unlock("Ace");
				}
			}
		}
	}

	public void SetLocal(bool local)	// host game
	{
		localObject = local;
	}

	
	public void OnSendUpdates(List<VWEvent> events)						// update other clients
	{
		// The implicit bool check skips a destroyed component that is still registered.
		if (this && localObject)
		{
			mission.SetInteger("c", ShipManager.Instance.cargo.currentCargo);
			mission.SetInteger("d", (long) (distanceTraveled * 1000));
			mission.SetInteger("t", (long) (missionTime * 1000));
			mission.SetFlag(flagComplete, complete);
			events.Add(mission);
		}
	}


	public void OnReceiveEvent(VWEvent evt)							// update this client
	{
		if (!this)
			return;
		// Updates at or before the last timestamp are dropped, so out-of-order packets cannot roll
		// state back.
		if (!localObject && evt.Action == "Mission" && evt.Timestamp > lastEventUpdate)
		{
			long distance = evt.GetInteger("d");
			long time = evt.GetInteger("t");
			long cargo = evt.GetInteger("c");
			complete = evt.GetFlag(flagComplete);
			ShipManager.Instance.cargo.currentCargo = (int) cargo;
			// Time, distance and cargo are stored in thousandths and scaled back here.
			missionTime = time * .001f;
			distanceTraveled = distance * .001f;
			lastEventUpdate = evt.Timestamp;
			
			// A host that keeps resending the same cached event does not count as alive.
			if (evt.CreateTime != lastCreateTime)							// if host still updated then he is alive
			{
				hostAlive = Time.time;
				lastCreateTime = evt.CreateTime;
			}
		}
		else if (!localObject && evt.Action == "End" && MultiplayerGame.Current != null && evt.UserId == MultiplayerGame.Current.Lobby.ownerId)
		{
			long distance = evt.GetInteger("d");
			distanceTraveled = distance * .001f;
			EndMission();
		}
	}
	

}
