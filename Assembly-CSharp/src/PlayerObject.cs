using UnityEngine;

/// <summary>
/// Each player in a network session must have a single PlayerObject. Ownership
/// of updates to the player object is determined by whichever user Id matches
/// MultiplayerManager.instance.Player.User.Id.
///
/// Since each object is derived from the Event struct, any object data can be
/// serialized to the network.
///
/// SendUpdates is the main loop where new data is sent. Must be very concious of
/// potential allocs here, because run on every frame.
///
/// For authoritative servers, see GameDuck and JMELC
/// </summary>
public class PlayerObject : MonoBehaviour
{
  protected MultiplayerPlayer myPlayer;
  public MultiplayerPlayer Player
  {
    get{ return myPlayer; }
  }
  
  protected MultiplayerGame myGame;
  protected bool isLocal;
  
  public virtual void SetMultiplayerPlayer(MultiplayerPlayer p)
  {
    myPlayer = p;
    // The local player is found by reference equality with the manager's player object.
    isLocal = (myPlayer == MultiplayerManager.instance.Player);
  }
  
  public virtual void Awake()
  {
    // cache this object to save a find operation when sending events
    // The object must be added to a Multiplayer game before we try to send.
    myGame = (MultiplayerGame)GameObject.FindObjectOfType(typeof(MultiplayerGame));
  }
  
  /// <summary>
  /// Overload this event callback to see messages that have been sent for this player.
  /// </summary>
  public virtual void OnReceiveEvent(VWEvent evt)
  {
  }

  /// <summary>
  /// Fired around 30x per second. Used to add outgoing events.
  /// </summary>
  public virtual void OnSendUpdates()
  {

  }


  /// <summary>
  /// Helper to send events n a easer manner.
  /// </summary>
  public void SendEvent(VWEvent evt)
  {
    myGame.SendEvent( evt );
  }
}
