/*
 * Runs one multiplayer match scene. On Start it registers itself as the current game and reads
 * spawn points from its child transforms. It then spawns the local and remote player objects,
 * named by player number, waits for a room id and acknowledges the start. Acknowledgements are
 * counted against the lobby player list, and once every player has started, the game owner marks
 * the lobby begun. Incoming events are routed by subject to player objects, and leave or reject
 * notifications from the manager trim the players and their objects. LeaveGame unsubscribes and
 * leaves the lobby.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

// A multiplayer game must know how to set up the game (players, positions, current state)

// Games should have a disable dependency on their counterpart, as they handle the deletion of necessary game objects
public class MultiplayerGame : MonoBehaviour
{
	/// <summary>
	/// Set in Start and cleared in OnDisable; InProgress and Current read it.
	/// </summary>
	private static MultiplayerGame lastGame;
	
	public GameObject remotePlayerObject;
	public GameObject localPlayerObject;
	public bool waitForScoringId = true;
	public float waitTime = 5.0f;
	
	/// <summary>
	/// Starts empty, so counts and loops work before Start fills it from the lobby; offline it
	/// stays empty.
	/// </summary>
	private MultiplayerPlayer[] players = new MultiplayerPlayer[0];
	public Vector3[] playerStartPositions;
	public Vector3[] playerStartFacings;
	public string playerNameFormat = "player_{0}";
	public MultiplayerManager mgr;
	
	private string localName = "";
	/// <summary>
	/// Keyed by names built from playerNameFormat, such as "player_2"; ProcessEvent routes events
	/// whose Subject matches a key.
	/// </summary>
	private Dictionary<string, GameObject> playerObjects;
	
	/// <summary>
	/// Compared with players.Length by AllAcknowledged; most paths recount it from each player's
	/// started flag instead of incrementing it.
	/// </summary>
	private int acknowledgedPlayers = 0;
	private int sent = 0;
	
	/// <summary>
	/// Events stamped earlier than this are dropped as leftovers from a previous game.
	/// </summary>
	public long startTime;
	
	public static bool InProgress
	{
		get { return lastGame != null; }
	}
	
	public static bool IsNetworkGame
	{
		get { return MultiplayerManager.instance != null; }
	}
	
	public string GameChannel
	{
		get
		{
			if(mgr == null || mgr.Lobby == null) return "";
			return mgr.Lobby.channel;
		}
	}
	
	public bool AllAcknowledged
	{
		get { return (acknowledgedPlayers == players.Length); }
	}
	
	public bool Begun
	{
		// With no manager, the game counts as begun at once.
		get { return (mgr == null || (mgr.IsInLobby && mgr.Lobby.begun)); }
	}
	
	public MultiplayerPlayer[] Players
	{
		get { return players; }
	}
	
	public MultiplayerLobby Lobby
	{
		get { return mgr.Lobby; }
	}
	
	public MultiplayerPlayer[] Leaderboard
	{
		get
		{
			// Sorts a copy so that the order of players is left untouched.
			MultiplayerPlayer[] leaderboard = new MultiplayerPlayer[players.Length];
			players.CopyTo(leaderboard, 0);
			Array.Sort(leaderboard, new ScoreSorter());
			return leaderboard;
		}
	}
	
	public MultiplayerPlayer LocalPlayer
	{
		get { return mgr.Player; }
	}

	public static MultiplayerGame Current
	{
		get { return lastGame; }
	}

	private void Awake()
	{
		mgr = MultiplayerManager.instance;
		Debug.Log(mgr);

		if(mgr)
		{
			this.startTime = mgr.lastGameStart;
		}
	}
	
	IEnumerator Start()
	{
		lastGame = this;

		// The manager is looked up again here, and startTime is re-read after SwitchToGame.
		mgr = FindObjectOfType(typeof(MultiplayerManager)) as MultiplayerManager;
		if(mgr)
		{
			mgr.SwitchToGame(this);
			startTime = mgr.lastGameStart;
		}
		
		// Spawn slot i is the i-th child transform, in hierarchy order.
		playerStartPositions = new Vector3[transform.childCount];
		playerStartFacings = new Vector3[transform.childCount];
		
		int i = 0;
		foreach(Transform child in transform)
		{
			playerStartFacings[i] = child.forward;
			playerStartPositions[i] = child.position;
			i++;
		}

		playerObjects = new Dictionary<string, GameObject>();
		GameObject playerObject = (GameObject)GameObject.Instantiate(localPlayerObject);
		
		if(mgr)
		{
			players = mgr.GetLobbyPlayers();
			playerObject.SendMessage("SetMultiplayerPlayer", mgr.Player);
			
			// With the default format, player number 2 gives "player_2"; remote objects use the
			// same format, so all players share one key space.
			string name = string.Format(playerNameFormat, mgr.Player.playerNumber);
			playerObject.name = name;
			localName = name;
		}
		else
		{
			// Offline, the single player takes the first spawn slot.
			playerObject.transform.parent = transform.parent;
			playerObject.transform.position = playerStartPositions[0];
			playerObject.transform.forward = playerStartFacings[0];
		}
		
		playerObjects[playerObject.name] = playerObject;
		
		foreach(MultiplayerPlayer player in players)
		{
			// The local player's object already exists, so only the other players are spawned.
			if(player.Id != mgr.Player.Id && player.playerNumber != mgr.Player.playerNumber)
			{
				GameObject remotePlayer  = (GameObject)GameObject.Instantiate(remotePlayerObject);
				remotePlayer.SendMessage("SetMultiplayerPlayer", player);
				remotePlayer.name = string.Format(playerNameFormat, player.playerNumber);
				playerObjects[remotePlayer.name] = remotePlayer;
			}
			
			// Player numbers are 1-based, so player 1 takes slot 0; there must be at least as many
			// children as the highest player number.
			playerObjects[string.Format(playerNameFormat, player.playerNumber)].transform.position = playerStartPositions[player.playerNumber - 1];
			playerObjects[string.Format(playerNameFormat, player.playerNumber)].transform.forward = playerStartFacings[player.playerNumber - 1];
			playerObjects[string.Format(playerNameFormat, player.playerNumber)].transform.parent = transform.parent;
		}
		
		if(mgr)
		{
			mgr.PlayerJoin += OnPlayerJoin;
			mgr.PlayerLeave += OnPlayerLeave;
			mgr.PlayerRejected += OnPlayerRejected;

			// The acknowledgement goes out only once the room id arrives or the wait runs out.
			yield return StartCoroutine(WaitForRoomId());

			mgr.AcknowledgeStart(LocalPlayer);
			acknowledgedPlayers++;

			if(AllAcknowledged && mgr.IsGameOwner)
			{
				mgr.Lobby.begun = true;
				mgr.UpdateLobbyState();
			}

			// The owner gives every player 10 seconds to acknowledge before kicking stragglers.
			if(mgr.IsGameOwner)
				StartCoroutine(OnAckTimeout(10.0f));
		}
	}
	
	IEnumerator OnAckTimeout(float time)
	{
		Debug.Log("OnAckTimeout");
		yield return new WaitForSeconds(time);
		Debug.Log("Timeout");
		
		foreach(MultiplayerPlayer player in players)
		{
			if(!player.started && player != LocalPlayer)
			{
				mgr.KickUser(player.User.Id, KickReason.Timeout);
			}
		}
		
		// After the kicks, the started players are recounted, and the owner may begin the lobby.
		if(!mgr.Lobby.begun)
		{
			acknowledgedPlayers = 0;

			foreach(MultiplayerPlayer player in players)
			{
				if(player.started)
				{
					acknowledgedPlayers++;
				}
			}
			if(AllAcknowledged && mgr.IsGameOwner)
			{
				mgr.Lobby.begun = true;
				mgr.UpdateLobbyState();
			}
		}
		yield break;
	}
	
	IEnumerator WaitForRoomId()
	{
		float time = 0.0f;
		// A negative roomId means not yet known. Polling runs every 0.25 s, so the default
		// waitTime of 5 allows at most 20 polls; if waitForScoringId is false, the loop is
		// skipped.
		while(mgr.Lobby.roomId < 0 && waitForScoringId && time < waitTime)
		{
			yield return new WaitForSeconds(0.25f);
			time += 0.25f;
		}
		
		Debug.Log("Received room id from lobby owner: " + mgr.Lobby.roomId);

		yield break;
	}
	
	public void OnPlayerJoin(object src, PlayerEventArgs args)
	{
	}
	
	public void OnPlayerRejected(object src, PlayerEventArgs args)
	{
		// Unity's bool conversion is false once this component is destroyed, while the handler can
		// still be subscribed.
		if(!this)
		{
			Debug.LogWarning("OnPlayerRejected: Game destroyed");
			return;
		}
		Debug.Log("OnPlayerRejected");
		if(args.Player == LocalPlayer)
		{
			LeaveGame();
		}
		else
		{
			if(args.Player != null)
			{
				Debug.Log(args.Player.User.Name + " has been kicked.");
				players = mgr.GetLobbyPlayers();
				// Recounts only while the start is still incomplete, since players removed by a
				// kick may have been the last ones unacknowledged.
				if(!AllAcknowledged || !mgr.Lobby.begun)
				{
					acknowledgedPlayers = 0;
					foreach(MultiplayerPlayer p in players)
					{
						if(p.started)
						{
							acknowledgedPlayers++;
						}
					}
					if(AllAcknowledged && mgr.IsGameOwner)
					{
						mgr.Lobby.begun = true;
						mgr.UpdateLobbyState();
					}
				}
			}
		}
	}
	
	public void OnPlayerLeave(object src, PlayerEventArgs args)
	{
		if(!this)
		{
			Debug.LogWarning("OnPlayerLeave: Game destroyed");
			return;
		}
		if(args.Player != null)
		{
			Debug.Log(args.Player.User.Name + " has disconnected");
			
			List<string> playerKeys = new List<string>();
			
			// Disable the player's game object
			foreach(GameObject obj in playerObjects.Values)
			{
				// Each tracked player object is expected to carry a PlayerObject component.
				PlayerObject playerObj = obj.GetComponent(typeof(PlayerObject)) as PlayerObject;
				if(playerObj.Player == args.Player)
				{
					GameObject.Destroy(obj);
					playerKeys.Add(obj.name);
				}
			}
			
			// Remove them from the hashmap this way
			// Can't modify hashmap while iterating it
			foreach(string playerKey in playerKeys)
			{
				playerObjects.Remove(playerKey);
			}
			// The manager still lists the leaver while it raises PlayerLeave.
			players = Array.FindAll(mgr.GetLobbyPlayers(), p => p != args.Player);
			// Tells the other components on this GameObject which user id left.
			SendMessage("OnUserLeft", args.Player.User.Id);
		}
		else
		{
			Debug.LogWarning("null player left - whut?");
		}
	}
	
	public void UpdatePlayerState()
	{
		mgr.UpdatePlayerState();
	}
	
	public void ProcessEvent(VWEvent evt)
	{
		if(playerObjects.ContainsKey(evt.Subject))
		{
			// An event for a known player object is delivered only if it belongs to this game.
			if(evt.Timestamp >= this.startTime) // Timestamp to handle delayed events from last game
			{
				playerObjects[evt.Subject].SendMessage("OnReceiveEvent", evt);
			}
		}
		else if(evt.Action == "PlayerState" && !AllAcknowledged)
		{
			// A PlayerState event not aimed at a player object triggers a recount while the start
			// is incomplete.
			acknowledgedPlayers = 0;
			foreach(MultiplayerPlayer p in players)
			{
				if(p.started)
				{
					acknowledgedPlayers++;
				}
			}
			if(AllAcknowledged && mgr.IsGameOwner)
			{
				mgr.Lobby.begun = true;
				mgr.UpdateLobbyState();
			}
		}
		else if(evt.Action == "RemoteSendMessage")
		{
			// The subject is used as a GameObject.Find path, and a missing receiver or message is
			// ignored.
			GameObject receiver = GameObject.Find(evt.Subject);
			string message = evt.Get("message") as string;
			
			if(receiver != null && message != null)
				receiver.SendMessage(message);
		}
		else
		{
			// Any other event goes to this GameObject's own components, with no receiver required.
			if(evt.Timestamp >= this.startTime)
			{
				SendMessage("OnReceiveEvent", evt, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public void SendUpdates()
	{
		sent = 0;
		foreach(GameObject playerObject in playerObjects.Values)
		{
			// Each player object is asked to send its updates, then the game's own components.
			playerObject.SendMessage("OnSendUpdates");
		}
		
		SendMessage("OnSendUpdates", SendMessageOptions.DontRequireReceiver);
	}
	
	public void SendEvent(VWEvent evt)
	{
		mgr.SendEvent(evt);
	}
	
	public void SendEventInGameChannel(VWEvent evt)
	{
		if(mgr.Lobby != null)
		{
			// Overwrites whatever channel the event carried with the lobby's channel.
			evt.Channel = GameChannel;
			mgr.SendEvent(evt);
		}
	}
	
	public void OnDisable()
	{
		// The manager is cleaned up only while this game is still current, but lastGame is always
		// cleared.
		if(mgr != null && lastGame != null)
		{
			if(mgr.IsInLobby)
			{
				mgr.events.Client.RemoveObject(localName, mgr.Lobby.channel);
				mgr.EndGame();
				mgr.SwitchToGame(null);
			}
		}

		lastGame = null;
	}
	
	public void LeaveGame()
	{
		if(mgr != null)
		{
			if(mgr.Lobby != null)
			{
				// Removes the local player's object from the lobby channel before the game ends.
				mgr.events.Client.RemoveObject(localName, mgr.Lobby.channel);
			}
			mgr.EndGame();
			
			// Unsubscribes before leaving, so that the manager no longer calls into this game.
			mgr.PlayerLeave -= OnPlayerLeave;
			mgr.PlayerJoin -= OnPlayerJoin;
			mgr.PlayerRejected -= OnPlayerRejected;
			mgr.LeaveLobby();
		}
	}
}
