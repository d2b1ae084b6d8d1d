using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IcarusPlayerObject : PlayerObject
{
  /// <summary>
  /// Set by SetMultiplayerPlayer when the player is the manager's local player; it is never cleared
  /// here.
  /// </summary>
  public static IcarusPlayerObject LocalPlayer;

  InterpolatedTransform lerp;
  
  /// <summary>
  /// Avatar associations.
  /// </summary>
  public GameObject hostModel;
  public GameObject guestModel;
  public Texture2D[] playerTextures;
  public Texture2D[] playerNormals;

  /// <summary>
  /// End of mission tracking
  /// </summary>
  public int myKills = 0;
  public float myRepairTime = 0;
  
  /// <summary>
  /// Wrench needs to be made visible based on animation.
  /// </summary>
  Renderer wrench;

  public int correctionsPerSecond = 5;
  
  Transform me;
  long lastTimestamp;
  bool running;
  Vector3 lastPosition;
  VWEvent sent;
  CharacterWalker walker;
  AnimationManager animations;

  public static List<IcarusPlayerObject> AllPlayers = new List<IcarusPlayerObject>();
  /// <summary>
  /// These collections are static and shared by every player object. Each Awake clears Stats, so
  /// stats recorded by earlier objects are dropped.
  /// </summary>
  public static Dictionary<long,IcarusPlayerStats> Stats = new Dictionary<long,IcarusPlayerStats>();
  public static List<IcarusPlayerStats> SortedStats = new List<IcarusPlayerStats>();

  public string playNext = "";
  
  public override void Awake()
  {
    base.Awake();
    
    me = this.transform;

    // isLocal is still false during Awake unless set earlier, so the interpolator is created here.
    // SetMultiplayerPlayer runs after this.
    if(!isLocal){
      lerp = new InterpolatedTransform(me, correctionsPerSecond);
    }else{
      walker = GetComponent(typeof(CharacterWalker)) as CharacterWalker;
    }
    
    animations = GetComponentInChildren(typeof(AnimationManager)) as AnimationManager;
    Debug.Log("Created player");

    Stats.Clear();
  }
  
  void Start()
  {
    // turn off net updates if its not a network game - this is called on DontDestroyOnload transient scene
    // Start here because MulkiplayerManager is guarenteed to be initialized
    if(!MultiplayerGame.IsNetworkGame)
    {
      // Outside a network game the host avatar is used and the component is disabled, so Update
      // and sending stop.
      SetAvatar(hostModel,playerTextures[0],playerNormals[0]);
      this.enabled = false;
    }else{
      // cache
      sent = UnityEventClient.PositionUpdate( name, me, myGame.GameChannel);      
    }
  }
  
  void OnDisable()
  {
    if(AllPlayers.Contains(this))
      AllPlayers.Remove(this);
  }
      
  public override void SetMultiplayerPlayer( MultiplayerPlayer p )
  {
    base.SetMultiplayerPlayer(p);
    if(p == MultiplayerManager.instance.Player)
      LocalPlayer = this;
      
    // record my stats
    AllPlayers.Add(this);
    // Seeded by player number here, but RankPlayers rebuilds the table keyed by user id.
    Stats[p.playerNumber] = new IcarusPlayerStats(p, 0, 0);

    if(p.playerNumber == 1){
      SetAvatar(hostModel,playerTextures[0],playerNormals[0]);
    }else{
      // Guests use texture index playerNumber-1. Example: player 3 uses index 2; numbers past the
      // textures use the last one.
      int clamp = MathLib.Clamp(p.playerNumber-1, 0, playerTextures.Length-1);
      SetAvatar(guestModel,playerTextures[clamp],playerNormals[clamp]);
    }
  }
  
  public void SetAvatar(GameObject model, Texture2D tex, Texture2D normals)
  {
    // cancel walk and fires since they have nothing to respond to once the model loads
    if( animations )
      animations.StopAll();
      
    // we don't take the layer of the character input into account here
    GameObject clone = (GameObject)GameObject.Instantiate(model,Vector3.zero,Quaternion.identity);
    clone.name = "Player";
    clone.transform.parent = this.transform;
    // Places the model's feet 0.931 units below the player object's origin.
    clone.transform.localPosition = new Vector3(0,-0.931f,0);
    clone.transform.localRotation = Quaternion.identity;
    
    SkinnedMeshRenderer srenderer = GetComponentInChildren(typeof(SkinnedMeshRenderer)) as SkinnedMeshRenderer;          
    if(srenderer)
    {
      srenderer.material.mainTexture = tex;
      srenderer.material.SetTexture("_BumpMap", normals);
    }
    // Taken again because the new clone brings its own AnimationManager; only the local avatar
    // reacts to input.
    animations = GetComponentInChildren(typeof(AnimationManager)) as AnimationManager;

    // start up input for our avatar.
    animations.respondToInput = isLocal;
    
    // find the wrench
    if(!isLocal)
    {
      Transform wr = me.Find("Player/Hips/Spine/Spine1/Spine2/Spine3/RightShoulder/RightArm/RightForeArm/RightForeArmRoll/RightHand/Wrench_Model");
      if(wr)
      {
        wrench = (Renderer)wr.GetComponentInChildren(typeof(Renderer));
        wrench.enabled = false;
      }
    }
  }
  
  /// <summary>Process input from other players</summary>
  public override void OnReceiveEvent(VWEvent evt)
  {
    // Applies only remote position events from other users, newest first; older or repeated
    // timestamps are ignored.
    if(!isLocal && myPlayer != null && evt.UserId != myGame.LocalPlayer.User.Id && evt.Action == "position" && evt.Timestamp > lastTimestamp )
    {
      Vector3 pos = UnityEventClient.GetVector3("position", evt);
      Vector3 rot = UnityEventClient.GetVector3("rotation", evt);

      lastPosition = pos;

      string anim = evt.Get("anim") as string;
      if(anim != null && anim != animations.LastPlayed)
      {
        // update the target animation - hopefully FinishedAnimation will cause the crossfade below
        BroadcastMessage("CrossFadeAnimation",anim);
        if(wrench)
        {
          // The wrench shows only for animations whose names start with "wrench".
          if(anim.IndexOf("wrench") == 0)
            wrench.enabled = true;
          else
            wrench.enabled = false;
        }
      }
      
      if(MissionManager.Instance != null && MissionManager.Instance.MissionComplete)
      {
        myKills = (int)evt.GetInteger("k");
        // Repair time is sent in hundredths of a second. Example: 1234 becomes 12.34.
        myRepairTime = ((float)evt.GetInteger("r"))*0.01f;
        RankPlayers();
      }
      
      lastTimestamp = evt.Timestamp;
      // Assumes lerp exists, which only holds for objects that were non-local when Awake ran.
      lerp.AddDataPoint( Quaternion.Euler(rot), pos );
    }
  }

  /// <summary>Send position, animation state.</summary>
  public override void OnSendUpdates()
  {
    if(isLocal && myGame != null && me)
    {
      Profiler.BeginSample("AllocateEvent");
      // Reuses the cached event each frame so no new event is allocated.
      UnityEventClient.SetTransformFields( sent, me );
           
      // set animation mainly for remote viewers, but also so we know BroadcastMessage is done once
      if(animations)
        sent.Set("anim",animations.LastPlayed);
                          
      // rotate the body and head in opposite directions.
      sent.SetVector("rotation", me.localEulerAngles.x, PlayerCamera.playerCam.Tform.localEulerAngles.y, me.localEulerAngles.z );
      
      if(MissionManager.Instance != null && MissionManager.Instance.MissionComplete)
      {
        sent.SetInteger("k",myKills);
        // Converted to hundredths to fit an integer field; the fraction past that is truncated.
        sent.SetInteger("r",(int)(myRepairTime*100));
        if(SortedStats.Count == 0)
          RankPlayers();
      }

      Profiler.EndSample();
      SendEvent( sent );
    }
  }

  public void Update()
  {
    if(!isLocal)
    {
      lerp.Update();
      
      if(playNext != "")
      {
        BroadcastMessage("CrossFadeAnimation",playNext);
        playNext = "";
      }
    }
  }

  /// <summary>
  /// Rebuilds Stats from every live player object, keyed by user id, and sorts it by score, highest
  /// first.
  /// </summary>
  public static void RankPlayers()
  {
    SortedStats.Clear();
    Stats.Clear();
    
    foreach(IcarusPlayerObject ipo in AllPlayers)
    {
      Stats[ipo.Player.User.Id] = new IcarusPlayerStats(ipo.Player, ipo.myKills, ipo.myRepairTime);
    }
    
    foreach(IcarusPlayerStats stats in Stats.Values)
    {
      SortedStats.Add(stats);
    }
    
    SortedStats.Sort(new PlayerRanker(1,1));
  }

  private class PlayerRanker : Comparer<IcarusPlayerStats>
  {
    float killWt = 1;
    float repairWt = 1;

    public PlayerRanker(float killWeight, float repairWeight)
    {
      killWt = killWeight;
      repairWt = repairWeight;
    }

    public override int Compare(IcarusPlayerStats one, IcarusPlayerStats two)
    {
      // Score is kills plus repair time, each weighted and truncated. Example: 3 kills and 2.7 s
      // give 5. Each score is also stored as that stat's rank.
      int byFirst = (int)(one.kills*killWt + one.repairTime*repairWt);
      one.rank = byFirst;
      
      int bySecond = (int)(two.kills*killWt + two.repairTime*repairWt);
      two.rank = bySecond;
      
      if(bySecond == byFirst){
        
        // Equal scores order by playerNumber descending, so the result is deterministic.
        return two.player.playerNumber - one.player.playerNumber;
      }
      else
        return bySecond - byFirst;
    }
  }
}

public class IcarusPlayerStats
{
  public MultiplayerPlayer player;
  public int kills;
  public float repairTime;
  public int rank;
  
  public IcarusPlayerStats(MultiplayerPlayer player, int kills, float repairTime)
  {
    this.player = player;
    this.kills = kills;
    this.repairTime = repairTime;
  }
}
