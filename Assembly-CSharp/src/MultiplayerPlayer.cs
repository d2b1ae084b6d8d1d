using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Helper object to track player data.
/// </summary>
[System.Serializable]
public class MultiplayerPlayer
{

  /// <summary>
  /// Every player has a ready state.
  /// </summary>
  private const byte READY_BIT = 0x00;
  /// <summary>
  /// Bit indices passed to GetFlag and SetFlag. READY_BIT is index 0, so the three flags use bits
  /// 0, 1 and 2 of the event's flag field.
  /// </summary>
  private const byte STARTED_BIT = 0x01;
  private const byte HAS_LEVEL_BIT = 0x02;
  
  MultiplayerUser user;
  public MultiplayerUser User { get{ return user; } }

  /// <summary>
  /// In a lobby, player 1 is the host player. This is guarenteed
  /// to be consistent for all clients.
  /// </summary>
  public int playerNumber = -1;

  /// <summary>
  /// True if this player has the level data locally.
  /// </summary>
  public bool hasLevel;
  
  /// <summary>
  /// True if this player is ready.
  /// </summary>
  public bool ready;

  /// <summary>
  /// True if this player is started.
  /// </summary>
  public bool started;

  /// <summary>
  /// Loaded icon from the user's MAIL image.
  /// </summary>
  public Texture2D icon;

  /// <summary>
  /// Timestamp of the last applied update. UpdateState ignores events that are not strictly newer,
  /// so stale or repeated events are dropped.
  /// </summary>
  public long lastUpdated;
  
  /// <summary>
  /// Dictionary of additional player state passed by the
  /// network.
  /// </summary>
  private Dictionary<string, long> fields;

  /// <summary>
  /// Reading a field that is unknown returns 0 instead of throwing. Setting a field adds it, and
  /// only fields added this way are read in UpdateState and written in PlayerState.
  /// </summary>
  public long this[string field] 
  { 
    get
    {
      if(fields.ContainsKey(field))
        return fields[field];
      return 0;
    }
    set
    {
      fields[field] = value;
    }
  }
  
  string playerKey;
  
  public MultiplayerPlayer( long uid, string uname )
  {
    user = new MultiplayerUser();
    user.Id = uid;
    SetUserNames( uname );
    started = false;
    ready = false;
    user.IconUrl = "";
    // The key is built from the id, and the Id setter rebuilds it, so the key always matches the
    // current id.
    playerKey = "player_"+user.Id;
    fields = new Dictionary<string, long>();
  }
  
  public long Id
  {
    get{return user.Id;}
    set{
      user.Id = value;
      playerKey = "player_"+user.Id;
    }
  }

  /// <summary>
  /// When we use full names with IM-Duck this pipeline is
  /// in place.
  /// </summary>
  public void SetUserNames( string uname )
  {
    user.Name = uname;
  }
  
  /// <summary>
  /// Downloads and assigns a player icon if the icon url is not empty.
  /// </summary>
  public IEnumerator LoadIcon()
  {
    // Covers both empty and null urls; without a url the current icon stays as it is.
    if( user.IconUrl != "" && user.IconUrl != null )
    {
      WWW www = new WWW( user.IconUrl );
      yield return www;
      if( www.error == null )
      {
        // The old texture is destroyed only after a successful download, so a failed request keeps
        // the previous icon.
        if( icon != null ){
          Texture.DestroyImmediate(icon);
        }
        icon = www.texture;
        // Keeps the icon alive across scene loads, since a player outlives the scene it was loaded
        // in.
        GameObject.DontDestroyOnLoad( icon );
      }
      www.Dispose();
    }
  }
  
  /// <summary>set parameters from server update</summary>
  public void UpdateState( VWEvent evt )
  {
    // Null or out-of-order events leave every value unchanged.
    if( evt != null && evt.Timestamp > lastUpdated )
    {                     
      SetUserNames(evt.UserName);
      ready = evt.GetFlag(READY_BIT);
      started = evt.GetFlag(STARTED_BIT);
      hasLevel = evt.GetFlag(HAS_LEVEL_BIT);
      playerNumber = (int)evt.GetInteger("playerNumber");

      // Less weird and expensive to use the existing Event classes.
      if( evt.Get("iconPath") != null ){
        // Without an iconPath the url is cleared, matching PlayerState, which leaves the key out
        // when the url is empty.
        user.IconUrl = evt.Get("iconPath").ToString();
      }else{
        user.IconUrl = "";
      }

      // handle specific game / lobby vars
      List<string> names = new List<string>(fields.Keys);
      foreach( string name in names )
      {
        fields[name] = evt.GetInteger(name);
      }
      lastUpdated = evt.Timestamp;
    }
  }

  public string PlayerKey
  {
    get { return playerKey; }
  }
  
  /// <summary>
  /// Returns a new Event representing the player's current state.
  /// </summary>
  public VWEvent PlayerState( MultiplayerLobby lobby )
  {
    // The event is keyed by PlayerKey with last-value caching, so each player has one cached state
    // event per lobby channel. The lobby must not be null.
    VWEvent evt = new VWEvent("PlayerState", PlayerKey, VWEvent.Delivery.Verified, VWEvent.Caching.Cache, lobby.channel);
    evt.SetFlag(READY_BIT, ready);
    evt.SetFlag(STARTED_BIT, started);
    evt.SetFlag(HAS_LEVEL_BIT, hasLevel);
    evt.SetInteger("playerNumber", playerNumber );
    if( user.IconUrl != null && user.IconUrl != "" )
      evt.Set("iconPath",user.IconUrl);

    // handle specific game / lobby vars
    foreach( string name in fields.Keys )
    {
      evt.SetInteger( name, fields[name] );
    }      
    return evt;
  }

  public void ClearVars(){
    fields.Clear();
  }

  public void RemoveVar(string field){
    fields.Remove(field);
  }

  /// <summary>
  /// Player part of a MultiplayerGame lobby.
  /// </summary>
  public override string ToString()
  {
    return string.Format("{{ Player {0} {1}({2}) Ready:{3} }}",playerNumber, user.Name, user.Id, ready );
  }

}

public class LobbySorter : IComparer<MultiplayerPlayer>
{
  /// <summary>
  /// Sorting algorithm to guarentee the same order for each user.
  /// </summary>
  public int Compare(MultiplayerPlayer first, MultiplayerPlayer second)
  {
    // Sorts by playerNumber ascending, so the host (player 1) comes first on every client.
    // Subtraction is fine for small player numbers.
    return first.playerNumber - second.playerNumber;
  }
}

public class ScoreSorter : IComparer<MultiplayerPlayer>
{
  public int Compare(MultiplayerPlayer first, MultiplayerPlayer second)
  {
    // Highest score first. A difference beyond int range wraps when cast, which would give the
    // wrong sign.
    return (int)(second["score"] - first["score"]);
  }
}

public class MultiplayerUser
{
  public long Id;
  public string Name;
  public string IconUrl;
}
