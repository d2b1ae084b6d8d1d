/*
 * Spawns and replenishes a group of enemies that fly in a shared formation. OnMissionStart creates
 * the formation object ahead of the fleet and sizes its slots. Each spawn reported through OnSpawn
 * is named and sent that formation. OnDeath starts a countdown, after which Update refills the
 * fleet up to enemyCount, limited by maxReinforcements. In network games the local fleet
 * broadcasts each reinforcement, and fleets receiving it spawn the same number at the sent
 * position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemyFleet : MonoBehaviour 
{
	public int enemyCount = 1;
	public float formationDistance = 20;
	public StrafeMode attackBehaviour;
	public float reinforcementDelay = 30;
	public GameObject formation;
	public bool localObject = true;
	public int maxReinforcements = 20;
	
	public bool infiniteEnemies = false;
	
	private List<GameObject> spawned = new List<GameObject>();
	bool reinforcementsNeeded;
	float nextReinforcementsIn;
	SpawnPoint spawnPoint;
	float counter = 0;
	Formation form;
	int reinforcementsUsed = 0;
	int spawnCounter = 0;
	
	void Awake()
	{
		spawnPoint = GetComponent(typeof(SpawnPoint)) as SpawnPoint;
	}
	
	public void OnMissionStart()
	{
        GameObject fleet = Instantiate(formation,transform.position + transform.forward*100,transform.rotation) as GameObject;
		fleet.name = "fleet"+gameObject.name;
        form = fleet.GetComponent(typeof(Formation)) as Formation;
        Strafer circle = fleet.GetComponent(typeof(Strafer)) as Strafer;

        if(infiniteEnemies) {
			// Infinite mode reserves 99 slots, leaving room as InfiniteEnemies raises enemyCount.
			form.Init(99, formationDistance);
        } else {
        	form.Init(enemyCount, formationDistance);
        }
        circle.SetBehaviour(attackBehaviour, spawnPoint.defaultTarget);
        
        if(MultiplayerGame.IsNetworkGame && NetworkObjectManager.Instance != null) {
			NetworkObjectManager.Instance.RegisterObject(gameObject,null,new VWEventDelegate(OnReceiveEvent));
        
			int totalPlayers = MultiplayerGame.Current.Players.Length;
		    // Scaling by player count: with 3 players numByPlayers is 0.5 + 1.5 = 2 and
		    // reinByPlayers is 0.5^2 = 0.25. So 4 enemies become 8, 20 reinforcements become 40,
		    // and a 30 s delay becomes 7.5 s. A single player leaves all of them unchanged.
		    float numByPlayers = 0.5f + totalPlayers*0.5f;
		    float reinByPlayers = 1.0f * Mathf.Pow(0.5f,(totalPlayers-1));
		    enemyCount = (int)(numByPlayers * enemyCount);
		    maxReinforcements = (int)(numByPlayers * maxReinforcements);
		    reinforcementDelay *= reinByPlayers;
		    if(!infiniteEnemies) {
		        // Re-sizes the formation to the scaled count; the int casts truncate, so 3 enemies
		        // with 2 players (1.5x) become 4.
		        form.Init(enemyCount, formationDistance);
		    }
	    }
    }
    
    public void SetLocal(bool local)
    {
    	localObject = local;
    }
    
    public void OnSpawn(GameObject spawn)
    {
    	spawnCounter++;
    	spawned.Add(spawn.gameObject);
    	spawn.gameObject.name = name+"_"+spawnCounter;
    	spawn.SendMessage("SetFormation",form);
    }
    
    public void OnDeath(GameObject spawn)
    {
    	spawned.Remove(spawn);
    	if((localObject) && (!infiniteEnemies)) {
			reinforcementsNeeded = true;
			// Each death restarts the countdown, so several quick losses are refilled together
			// after a single delay.
			nextReinforcementsIn = reinforcementDelay;
		}
    }
    
    public void Update()
    {
    	if(reinforcementsNeeded && localObject) {
	    	if(nextReinforcementsIn > 0) {
	    		nextReinforcementsIn -= Time.deltaTime;
	    	} else {
	    		// Asks for as many spawns as the fleet is short; Reinforce caps the request
	    		// further.
	    		Reinforce(enemyCount - spawned.Count);
			    reinforcementsNeeded = false;
			}
		}
    }
    
    public void Reinforce() {
    	Reinforce(1);
    }
    
    public void Reinforce(int number)
    {
    	// The first Reinforce call in infinite mode starts the growth coroutine, and launched
    	// keeps it from starting twice.
    	if(!launched && infiniteEnemies) {
    		StartCoroutine(InfiniteEnemies());
    	}
    	launched = true;
    	if(!MissionManager.Instance.MissionComplete && (spawned.Count < enemyCount) 
			&& (reinforcementsUsed < maxReinforcements) && spawnPoint)
		{
			// Uses the count as read before spawning. For example, with enemyCount 5, 3 alive and
			// number 4, it spawns at i=0 and i=1 and breaks at i=2, since 3+2 reaches 5.
			int number_of_spawns = spawned.Count;
			for(int i=0;i<number;i++) {
				if(reinforcementsUsed >= maxReinforcements || (number_of_spawns+i>=enemyCount)) {
					break;
				}
				spawnPoint.Spawn();
				reinforcementsUsed++;
			}
			if(localObject && MultiplayerGame.IsNetworkGame) {
				VWEvent evt = new VWEvent("Reinforce",name,VWEvent.Delivery.Verified,
						VWEvent.Caching.NoCache,"");
				Transform me = transform;
				evt.SetVector("p",me.position.x,me.position.y,me.position.z);
				// The event carries the requested number rather than how many were spawned;
				// receivers clamp it to their own free capacity.
				evt.SetInteger("n",number);
				MultiplayerGame.Current.SendEventInGameChannel(evt);
			}
		}
    }
    
    public void OnReceiveEvent(VWEvent evt)
    {
    	// this is false once the component is destroyed, and only events naming this fleet are
    	// handled.
    	if(this && evt.Action == "Reinforce" && evt.Subject == name) {
    		int number = (int)evt.GetInteger("n");
    		// In infinite mode the formation's slot count serves as the capacity instead of
    		// enemyCount.
    		int capacity = (infiniteEnemies && form != null) ? form.points.Length : enemyCount;
    		number = Mathf.Min(number, capacity - spawned.Count);
    		Vector3 pos = UnityEventClient.GetVector3("p",evt);
    		// Moves this fleet, and with it its own spawn point, to the sender's position before
    		// spawning.
    		transform.position = pos;
    		for(int i=0;i<number;i++) {
    			spawnPoint.Spawn();
    		}
    	}
    }
    
    bool launched = false;
    IEnumerator InfiniteEnemies()
    {
    	while(true) {
			yield return new WaitForSeconds(reinforcementDelay);
    		if(launched) {
    			// Every reinforcementDelay after launch, one more enemy is allowed, the budget is
    			// reset to twice the new count, and Update's refill is triggered.
    			// nextReinforcementsIn is not reset here, so the refill waits only if a countdown
    			// is still running.
    			enemyCount++;
    			reinforcementsUsed = 0;
    			maxReinforcements = 2*enemyCount;
    			reinforcementsNeeded = true;
    		}
    	}
    }
}
