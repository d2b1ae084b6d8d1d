using System;

/// <summary>
/// Duck data wrapper for arbitrary events
/// </summary>
public class NetworkEventArgs : System.EventArgs
{
  /// <summary>
  /// Carries one received event to event handlers; the event is kept as given, not copied.
  /// </summary>
  VWEvent data;
  public NetworkEventArgs(VWEvent evt)
  {
    data = evt;
  }
  public VWEvent Event
  {
    get{ return data; }
  }
}

/// <summary>
/// Simple EventArgs implementation to wrap one lobby value.
/// </summary>
public class LobbyEventArgs : System.EventArgs
{
  /// <summary>
  /// Carries one lobby to event handlers unchanged.
  /// </summary>
  MultiplayerLobby lobby;
  public LobbyEventArgs(MultiplayerLobby lobby)
  {
    this.lobby = lobby;
  }
  public MultiplayerLobby Lobby
  {
    get{ return lobby; }
  }
}

/// <summary>
/// Simple EventArgs implementation to wrap one Player value.
/// </summary>
public class PlayerEventArgs : System.EventArgs
{
  /// <summary>
  /// Carries one player to event handlers unchanged.
  /// </summary>
  MultiplayerPlayer player;
  public PlayerEventArgs(MultiplayerPlayer player)
  {
    this.player = player;
  }
  public MultiplayerPlayer Player
  {
    get{ return player; }
  }
}
