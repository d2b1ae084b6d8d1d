/*
 * An enemy flyer that holds a slot in a fleet's formation and points its turrets at one tagged
 * object. Start registers it with the mission manager, picks a random target and hands it to every
 * child AutoTurret. It also counts picks per target name in a static table shared by all flyers.
 * SetFormation claims a slot, and Update then steers toward that slot's world position each frame
 * before the base seeker logic runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class FormationFlyer : WaypointSeeker 
{
	public static Dictionary<string,int> targetingCounts = new Dictionary<string,int>();
	public static int killed=0;
	
	public string targetTag="AutoTurretTarget";
	
	protected Formation formation;
	protected EnemyFleet fleet;
	/// <summary>
	/// -1 means no slot has been claimed; Update then leaves nextWaypoint to the base class.
	/// </summary>
	protected int slot = -1;
	protected Transform selected;
	
	protected Target myself;

	// Use this for initialization
	public override void Awake ()
	{
		base.Awake();
		speed *= EnemyConstants.BaseSpeed;
	}
	
	public override void Start () 
	{
		base.Start();
		if(MissionManager.Instance) {
			MissionManager.Instance.AddEnemy(typeKey);
		}
		GameObject[] allies = GameObject.FindGameObjectsWithTag(targetTag);
		List<Transform> alliance = new List<Transform>();
		foreach(GameObject g in allies) {
			if(g!=null) {
				alliance.Add(g.transform);
			}
		}
		selected = alliance[Random.Range(0,alliance.Count)];
		
		Component[] turrets = GetComponentsInChildren(typeof(AutoTurret));
		AutoTurret turret;
		foreach(Component t in turrets) {
			turret = (AutoTurret)t;
			turret.target = selected;
		}
		if(targetingCounts.ContainsKey(selected.name)) {
			targetingCounts[selected.name] = targetingCounts[selected.name]+1;
		} else {
			targetingCounts[selected.name] = 1;
		}
		myself = GetComponent(typeof(Target)) as Target;
	}

	void SetSpawnSource(Transform t)
	{
		fleet = t.GetComponent(typeof(EnemyFleet)) as EnemyFleet;
	}

	public void SetFormation(Formation f)
	{
		// Gives the formation's Strafer 90% of this flyer's speed and 110% of its turn rate, with
		// the same waypoint weight, damping and preferred range.
		Strafer circ = f.GetComponent(typeof(Strafer)) as Strafer;
		circ.speed = speed*0.9f;
		circ.turnSpeed = turnSpeed*1.1f;
		circ.waypointWeight = waypointWeight;
		circ.damping = damping;
		circ.preferredRange = preferredRange;
		circ.ResetWaypoints();
		formation = f;
		slot = f.GetEmptySlot();
		if(slot<0) {
			Debug.LogError("FormationFlyer with no formation slot");
		} else
		f.AssignSlot(slot,gameObject);
	}
	
	public override void Update()
	{
		if(formation!=null && slot>=0) {
			nextWaypoint = formation.Tform.TransformPoint(formation.points[slot]);
		}
		base.Update();
	}
	         
	protected void OnDeath()
	{
		killed++;
		alive = false;
		if(MissionManager.Instance) {
			MissionManager.Instance.RemoveEnemy(typeKey);
		}
		if(fleet) {
			// fleet is set only through SetSpawnSource; without it the fleet is not told of this
			// death.
			fleet.OnDeath(gameObject);
		}
	}
}
