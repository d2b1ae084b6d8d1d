/*
 * Keeps one persistent Unity component that connects to an event server, tracks the lobbies
 * announced on a shared lobby channel and the players in the lobby this client has entered, and
 * drives creating, joining, quick-match search, ownership handoff and game start. Start fills in
 * the connection settings and launches MultiplayerUpdate, which polls every updateInterval
 * seconds. Each poll builds the local player once connected, honours a pending join key, and
 * passes received events through ReadEvents, which routes each one by its Action string. The lobby
 * owner (ownerId equal to the local user id) accepts or rejects joins, numbers players and runs
 * the timed quick start. Other clients mirror the state it broadcasts.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MultiplayerManager : MonoBehaviour {
	
	/// <summary>
	/// Set by the first Awake; any later copy destroys itself, so static users always reach the
	/// first manager.
	/// </summary>
	public static MultiplayerManager instance;
	public MultiplayerLevel[] availableLevels;
	
	public int minPlayersPerGame = 2;
	/// <summary>
	/// Lobby capacity; open slots are playersPerGame minus players.Count, e.g. 8 - 3 = 5.
	/// </summary>
	public int playersPerGame = 8;
	public float updateInterval = 0.1f;
	public bool autoStartQuickGames = true;
	public float timeToStart = 10f;
	/// <summary>
	/// Seconds of empty quick-match searching before this client creates its own quick lobby.
	/// </summary>
	public float lobbySearchTimer = 2f;
	public event EventHandler<NetworkEventArgs> ReceiveEvent;
	public event EventHandler<LobbyEventArgs> LobbyEnter;
	public event EventHandler<LobbyEventArgs> LobbyExit;
	public event EventHandler<PlayerEventArgs> PlayerJoin;
	public event EventHandler<PlayerEventArgs> PlayerLeave;
	public event EventHandler<PlayerEventArgs> PlayerRejected;
	
	public UnityEventClient events;
	
	private bool connected;
	private MultiplayerGame game;
	private MultiplayerPlayer localPlayer;
	private MultiplayerLobby currentLobby;
	/// <summary>
	/// Keyed by user id; while in a lobby this also holds the local player, so counts include this
	/// client.
	/// </summary>
	private Dictionary<long, MultiplayerPlayer> players;
	/// <summary>
	/// Keyed by lobby channel: CreateLobby stores by channel and ReadEvents stores by the event's
	/// Subject.
	/// </summary>
	private Dictionary<string, MultiplayerLobby> lobbies;
	private MultiplayerPlayer[] playerDebug;
	
	/// <summary>
	/// User ids that sent Leave during the current ReadEvents pass; it is cleared at the start of
	/// each pass and stops a later PlayerState in the same batch from re-adding them.
	/// </summary>
	private List<long> justLeft;
	
	private bool trying;
	/// <summary>
	/// Set when this client's place in a lobby is confirmed, either by creating it or by an
	/// AcceptLobbyJoin; QuickJoinLoop waits on it.
	/// </summary>
	private bool accepted;
	private float timer;
	/// <summary>
	/// True while a quick-start countdown runs, locally or as mirrored from the owner's LobbyState
	/// broadcasts.
	/// </summary>
	private bool starting;
	
	public bool IsConnected {
		get { return connected; }
	}
	
	public float StartTimerRemaining {
		// Returns -1 when no countdown runs; otherwise with timeToStart 10 and a lobby timer of
		// 3.5 it returns 6.5.
		get { return starting ? timeToStart - currentLobby.timer : -1f; }
	}
	
	public bool GameStarted {
		get { return gameStarted; }
	}
	
	public bool IsInLobby {
		get { return currentLobby != null; }
	}
	
	public bool HasMinimumPlayers {
		get { return IsInLobby && players.Count >= minPlayersPerGame; }
	}
	
	public bool TryingToJoin {
		get { return trying; }
	}
	
	public bool IsGameOwner {
		get { return currentLobby != null && currentLobby.ownerId == events.userId; }
	}
	
	public bool IsReady {
		// A positive player number only comes from the owner's acceptance or from creating the
		// lobby; leaving or rejection sets it to -1.
		get { return localPlayer != null && localPlayer.ready && localPlayer.playerNumber > 0; }
	}
	
	/// <summary>
	/// An empty player set counts as all ready, because the loop never runs.
	/// </summary>
	public bool AllReady {
		get {
			bool ready = true;
			foreach(MultiplayerPlayer player in players.Values) {
				ready &= player.ready;
				ready &= player.playerNumber > 0;
			}
			return ready;
		}
	}
	
	/// <summary>
	/// Like AllReady, this is true when no players are held.
	/// </summary>
	public bool AllStarted {
		get {
			bool started = true;
			foreach(MultiplayerPlayer player in players.Values) {
				started &= player.started;
			}
			return started;
		}
	}
	
	public bool AnyStarted {
		get {
			bool started = false;
			foreach(MultiplayerPlayer player in players.Values) {
				started |= player.started;
			}
			return started;
		}
	}
	
	public MultiplayerPlayer Player {
		get { return localPlayer; }
	}
	
	public MultiplayerLobby Lobby {
		get { return currentLobby; }
	}
	
	/// <summary>
	/// Newest event timestamp seen by ReadEvents, or 0 when no manager exists.
	/// </summary>
	public static long LastServerTime {
		get { return instance ? instance.lastPing : 0; }
	}
	
	public bool IsPlayerConnected(long userId) {
		return players.ContainsKey(userId);
	}
	
	/// <summary>
	/// The editor lowers the minimum to 1 so a single editor client can start a quick game.
	/// </summary>
	void Awake() {
		justLeft = new List<long>();
		if(instance == null) {
			instance = this;
			players = new Dictionary<long, MultiplayerPlayer>();
			lobbies = new Dictionary<string, MultiplayerLobby>();
			events = (UnityEventClient)GetComponent(typeof(UnityEventClient));
			MultiplayerEvents.AppName = events.application;
			
			DontDestroyOnLoad(this);
			
			if(Application.isEditor) {
				minPlayersPerGame = 1;
			}
		} else {
			DestroyImmediate(gameObject);
			return;
		}
	}
	
	/// <summary>
	/// Re-keys the local player in players under the new id, and re-adds and re-broadcasts it only
	/// while in a lobby.
	/// </summary>
	private void SetUserId(long id) {
		if(localPlayer != null) {
			if(players.ContainsKey(localPlayer.Id)) {
				players.Remove(localPlayer.Id);
			}
			localPlayer.Id = id;
			if(currentLobby != null) {
				players[localPlayer.Id] = localPlayer;
				UpdatePlayerState();
			}
		}
	}
	
	// Connect to event server
	void Start () {
		// User identity is copied into the event client before ClientConnect, and server address
		// and ports only when a non-empty IP is configured.
		if(MelbeTix.SolraLio.User != null && MelbeTix.SolraLio.User.Name != null && MelbeTix.SolraLio.User.Name != "") {
			Debug.Log("MP User: " + MelbeTix.SolraLio.User.Name);
			events.userId = MelbeTix.SolraLio.User.Id;
			events.userName = MelbeTix.SolraLio.User.Name;
		}
		
		if(MelbeTix.SolraLio.Setting != null && MelbeTix.SolraLio.Setting.EventServerIp != null &&
			MelbeTix.SolraLio.Setting.EventServerIp.Length > 0) {
			events.serverIp = MelbeTix.SolraLio.Setting.EventServerIp;
			events.TcpPort = MelbeTix.SolraLio.Setting.EventServerTcpPort;
			events.RemoteUdpPort = MelbeTix.SolraLio.Setting.EventServerUdpPort;
		}
		// An invite code only records the join key; the join itself happens in MultiplayerUpdate
		// once a lobby with that key has been announced.
		if(InviteCodeHandler.inviteCode != null && InviteCodeHandler.inviteCode.Length > 0) {
			JoinGameByKey(InviteCodeHandler.inviteCode);
		}
		events.ClientConnect();
		StartCoroutine(MultiplayerUpdate());
	}
	
	public string joinKey;
	/// <summary>
	/// Only stores the key; MultiplayerUpdate compares it against each lobby's
	/// uniqueKey.ToString().
	/// </summary>
	public void JoinGameByKey(string key) {
		joinKey = key;
	}
	
	/// <summary>
	/// Needs localPlayer, which exists only after the first connected tick of MultiplayerUpdate.
	/// </summary>
	public void ChangeUserName(string newName) {
		events.Client.UserName = newName;
		events.userName = newName;
		localPlayer.SetUserNames(newName);
		UpdatePlayerState();
	}
	
	public bool debugEvents = false;
	/// <summary>
	/// Runs for the component's lifetime; joining the lobby channel first is what brings LobbyState
	/// announcements into lobbies.
	/// </summary>
	public IEnumerator MultiplayerUpdate() {
		events.Client.JoinChannel(MultiplayerEvents.LobbyChannel);
		while(true) {
			connected = events.Client.IsConnected();
			if(connected) {
				// The local player is created lazily from the user id and name that Start put into
				// the event client.
				if(localPlayer == null) {
					localPlayer = new MultiplayerPlayer(events.userId, events.userName);
					if(MelbeTix.SolraLio.User != null && MelbeTix.SolraLio.User.IconUrl != null) {
						localPlayer.User.IconUrl = MelbeTix.SolraLio.User.IconUrl;
						StartCoroutine( localPlayer.LoadIcon() );
					}
				}
				
				// Joins the first joinable lobby whose key matches, then clears the key so the
				// join is not repeated.
				if(!IsInLobby && joinKey != "") {
					
					foreach(MultiplayerLobby mpLobby in lobbies.Values) {
						if(CanJoin(mpLobby) && mpLobby.uniqueKey.ToString() == joinKey) {
							JoinLobby(mpLobby);
							joinKey = "";
						}
					}
					
				}
				
				// Events are read before the game sends updates, so game state reflects this
				// tick's input.
				ReadEvents();
				if(game != null) game.SendUpdates();
			}
			if(Application.isEditor) playerDebug = new List<MultiplayerPlayer>(players.Values).ToArray();
			yield return new WaitForSeconds(updateInterval);
		}
	}
	
	public void JoinQuickGame() {
		StartCoroutine(QuickJoinLoop());
	}
	
	public bool CanJoin(MultiplayerLobby game) {
		return ( game != null && game.Open );
	}
	
	/// <summary>
	/// Waits each frame until connected, then searches until a lobby accepts this client or it
	/// creates its own; the outer loop ends after one search.
	/// </summary>
	private IEnumerator QuickJoinLoop() {
		while(true) {  
			if(lobbies != null && IsConnected) {
				trying = true;
				accepted = false;
				float searchTime = 0;
				while(trying && !accepted) { 
					MultiplayerLobby lobby = null;
					if(lobbies.Count > 0) {
						foreach(MultiplayerLobby sessionGame in lobbies.Values) {
							// Takes the first quick lobby that is open and has a free slot, in
							// dictionary order.
							if(sessionGame.isQuick && sessionGame.Open && sessionGame.openSlots > 0) {
								lobby = sessionGame;
								break;
							}
						}
					}
					if(lobby != null) {
						searchTime = 0;
						JoinLobby(lobby);
						
						// Polls once a second until accepted, or until currentLobby is cleared (a
						// rejection calls LeaveLobby); if not accepted the search resumes.
						while(!accepted && currentLobby != null) {
							yield return new WaitForSeconds(1f);
						}
					} else {
						// The checked time rises by 0.25 per pass, so with lobbySearchTimer 2 the
						// tenth empty pass (2.25) creates a lobby; CreateLobby sets accepted and
						// ends the search.
						if(searchTime > lobbySearchTimer) CreateLobby(true);
					}
					searchTime += 0.25f;
					yield return new WaitForSeconds(0.25f);
				}
				break;
			}
			yield return 0;
		}
	}

   /// <summary>
   /// Removes a cached subject from the current lobby's channel; outside a lobby it does nothing.
   /// </summary>
   public void ClearReceivedData(string subject) 
   {
   	 if (this.currentLobby != null) events.Client.RemoveFromCache (subject, this.currentLobby.channel);
 	}
	
	/// <summary>
	/// Drains every received event, updates lobbies and players, answers joins when owner, and lets
	/// the owner recheck the quick start at the end.
	/// </summary>
	private void ReadEvents() {
		justLeft.Clear();
		foreach(VWEvent evt in events.Client.ReceiveEvents()) {
			if(evt == null){ continue; }
			// Editor-only verified-event logging, skipping pings and printing a
			// subject/action/channel key only when its timestamp is newer than the last one
			// logged.
			if(!evt.Action.EndsWith("ping") && debugEvents && Application.isEditor && evt.DeliveryRule == VWEvent.Delivery.Verified) {
				string log = evt.Subject + ":" + evt.Action + ":" + evt.Channel;
				if(!debugTimes.ContainsKey(log) || debugTimes[log] < evt.Timestamp) {
					Debug.Log(evt.ToString());
				}
				debugTimes[log] = evt.Timestamp;
			}
			if(evt.Timestamp > lastPing) {
				lastPing = evt.Timestamp;
			}
			
			// Listeners and the running game see every event before the manager's own handling
			// below.
			if(ReceiveEvent != null) {
				ReceiveEvent(this, new NetworkEventArgs(evt));
			}
			
			if(game != null) {
				game.ProcessEvent(evt);
			}
			
			// Unknown lobbies are added from any sender, but known ones are updated only by the
			// client the server reports as the channel's controller.
			if(evt.Action == "LobbyState") {
				if(lobbies.ContainsKey(evt.Subject)) {
					if(evt.UserId == events.Client.GetController(evt.Subject, evt.Channel)) { 
						lobbies[evt.Subject].UpdateState(evt);
					}
				} else {
					lobbies[evt.Subject] = new MultiplayerLobby(evt);
				}
				// Mirrors the owner's countdown: a quick lobby with a positive timer and enough
				// players counts as starting, and falling below the minimum clears it.
				if(currentLobby != null && currentLobby.timer > 0 && currentLobby.isQuick && HasMinimumPlayers) {
					starting = true;
				} else if(currentLobby != null && currentLobby.isQuick && !HasMinimumPlayers) {
					starting = false;
				}
			} else if(evt.Action == "PlayerState" && currentLobby != null && evt.Channel == currentLobby.channel && 
				evt.UserId != localPlayer.Id && !justLeft.Contains(evt.UserId)) {
				if(players.ContainsKey(evt.UserId)) {
					players[evt.UserId].UpdateState(evt);
				} else {
					players[evt.UserId] = new MultiplayerPlayer(evt.UserId, evt.UserName);
					players[evt.UserId].UpdateState(evt);
					// An icon is loaded only when none exists and the player has a non-empty icon
					// URL.
					if(players[evt.UserId].icon == null && players[evt.UserId].User.IconUrl != "") {
						StartCoroutine( players[evt.UserId].LoadIcon() );
					}
					if(PlayerJoin != null) {
						PlayerJoin(this, new PlayerEventArgs(players[evt.UserId]));
					}
				}
				
			} else if(evt.Action == "StartGame") {
				// Only the lobby owner can start the game.
				if(currentLobby != null && evt.UserId == currentLobby.ownerId) {
					StartCoroutine( OnStartGame() );
					lastGameStart = evt.Timestamp;
				}
			} else if(evt.Action == "Remove" ) {
				// A removal of the lobby this client is in is ignored; any other known lobby is
				// dropped from the list.
				if(currentLobby != null && evt.Subject == currentLobby.channel) {
					Debug.Log("Caught innappropriate lobby remove");
				} else	if(lobbies.ContainsKey(evt.Subject)) {
					lobbies.Remove(evt.Subject);
				}
			} else if (evt.Action == "RoomIdIs") {
				// Only a positive room id is stored.
				var value = evt.GetInteger("id");
				if(value > 0 && currentLobby != null) {
					currentLobby.roomId = value;
					Debug.Log("Received room id from server: " + value);
				} else {
					Debug.LogWarning("Received room id, but have no room");
				}
			} else if(currentLobby != null && events.Client.IsSubchannelOf( currentLobby.channel, evt.Channel ) ) {
				if(evt.Action == "Leave") {
					RemoveSenderFromLobby(evt);
				} else if(evt.Action == "Join") {
					if(IsGameOwner) {
						if(currentLobby.Open) {
							SetOpenSlots();
							UpdateLobbyState();
							// The new number is one past the occupied slots: with 8 per game and
							// three entries in players, openSlots becomes 5 and the joiner gets 4.
							SendEvent(currentLobby.AcceptJoin(evt.UserId, playersPerGame - currentLobby.openSlots + 1));
						} else if(players.ContainsKey(evt.UserId)) {
							if(players[evt.UserId].playerNumber > 0) {
								SendEvent(currentLobby.AcceptJoin(evt.UserId, players[evt.UserId].playerNumber));
							} else {
								SendEvent(currentLobby.RejectJoin(evt.UserId, (int)KickReason.Full));
							}
						} else {
							SendEvent(currentLobby.RejectJoin(evt.UserId, (int)KickReason.Full));
						}
					} else {
						// Non-owners only track the slot count; the owner's next LobbyState
						// corrects it.
						currentLobby.openSlots--;
					}
				} else if(evt.Action == "GiveCtrl" && evt.Subject == currentLobby.channel) {
					var newOwner = evt.GetInteger("controller");
					currentLobby.ownerId = newOwner;
					
					// A game that has begun without a room id needs the new owner to request one.
					if(currentLobby.inGame && currentLobby.begun && currentLobby.roomId < 0) {
						RequestRoomId();
					}
					
					// A new local owner renames the lobby, takes number 1 and renumbers the others
					// 2, 3, ... in dictionary order, re-sending each acceptance.
					if(newOwner == events.userId) {
						currentLobby.ownerName = events.userName;
						currentLobby.SetDefaultName();
						UpdateLobbyState(); 
						
						localPlayer.playerNumber = 1;
						UpdatePlayerState();
						
						var nextNumber = 1;
						foreach(MultiplayerPlayer player in players.Values) { 
							if( player != localPlayer) { 
								nextNumber++;
								player.playerNumber = nextNumber;
								SendEvent( currentLobby.AcceptJoin(player.Id, player.playerNumber) );
							}
						}
					}
				} else if(currentLobby != null && evt.Action == "RejectLobbyJoin") {
					// Records the kick reason only when it targets this client, shows the rejected
					// player with number -1, then leaves if it was this client.
					long joinRejectId = evt.GetInteger("userId");
					if(joinRejectId == localPlayer.Id) {
						kickedFor = (KickReason)(int)evt.GetInteger("reason");
					}
					if(PlayerRejected != null && players.ContainsKey(joinRejectId)) {
						var pevt = new PlayerEventArgs(players[joinRejectId]);
						if(pevt.Player != null) pevt.Player.playerNumber = -1;
						PlayerRejected(this, pevt);
					}
					if(joinRejectId == localPlayer.Id){
						LeaveLobby();
					}
				} else if(evt.Action == "AcceptLobbyJoin"){
					var joinAcceptId = evt.GetInteger("userId");
					Debug.Log(joinAcceptId + " accepted");
					// Ends the quick-join wait and takes the number the owner assigned.
					if(joinAcceptId == localPlayer.Id) {
						accepted = true;
						localPlayer.playerNumber = (int)evt.GetInteger("playerNumber");
						UpdatePlayerState();
					}
				}
			}
		}
		// Runs after the whole batch so the player count is settled.
		if(IsGameOwner) QuickStartCheck();
	}
	
	/// <summary>
	/// Counts every entry in players, the local player included.
	/// </summary>
	public void SetOpenSlots() {
		currentLobby.openSlots = playersPerGame - players.Count;
	}
	
	/// <summary>
	/// Acts only on a known player whose Leave is newer than their last update, but always marks
	/// the id in justLeft.
	/// </summary>
	public void RemoveSenderFromLobby(VWEvent evt) {
		if(players.ContainsKey(evt.UserId) && evt.Timestamp > players[evt.UserId].lastUpdated) {
			// Players behind the leaver move up one place: local number 3 becomes 2 when player 2
			// leaves.
			if(players[evt.UserId].playerNumber > 0  && players[evt.UserId].playerNumber < localPlayer.playerNumber) {
				localPlayer.playerNumber--;
				UpdatePlayerState();
			}
			events.Client.RemoveObject(players[evt.UserId].PlayerKey, currentLobby.channel);
			currentLobby.openSlots ++;
			
			if(PlayerLeave != null) {
				// PlayerLeave is raised before RemovePlayer, so handlers still see the player's
				// data and icon.
				PlayerLeave(this, new PlayerEventArgs(players[evt.UserId]));
			}
			RemovePlayer(evt.UserId);
			if(IsGameOwner) {
				QuickStartCheck();
				SetOpenSlots();
				UpdateLobbyState();
			}
			
			// If the owner left, this client asks for control of the lobby channel; GiveCtrl then
			// names the new owner.
			if(evt.UserId == currentLobby.ownerId) {
				events.Client.RequestControl(currentLobby.channel, MultiplayerEvents.LobbyChannel, ControlType.LocalControl);
			}
		}
		justLeft.Add(evt.UserId);
	}
	
	/// <summary>
	/// Destroys the player's icon texture before dropping the entry.
	/// </summary>
	public void RemovePlayer(long id) {
		if(players.ContainsKey(id)) {
			if(players[id].icon != null) {
				DestroyImmediate(players[id].icon);
			}
			players.Remove(id);
		}
	}
	
	/// <summary>
	/// Set from a RejectLobbyJoin aimed at this client.
	/// </summary>
	public KickReason kickedFor = KickReason.None;
	
	/*
	 * Kick a user by his user id.
	 * reason is one of the values in KickReason
	 */
	public void KickUser(long id, KickReason reason) {
		// Needs a current lobby; the rejection is broadcast and the player is shown locally with
		// number -1.
		SendEvent( currentLobby.RejectJoin(id, (int)reason) );
		if(PlayerRejected != null && players.ContainsKey(id)) {
			var pevt = new PlayerEventArgs(players[id]);
			if(pevt.Player != null) pevt.Player.playerNumber = -1;
			PlayerRejected(this, pevt);
		}
		MelbeTix.ChatManager.RemoveUser( id, currentLobby.uniqueKey );
	}
	
	/*
	 * Update player's state via network.
	 */	
	public void UpdatePlayerState() {
		if(localPlayer != null && currentLobby != null) {
			SendEvent( localPlayer.PlayerState(currentLobby) );
		}
	}
	
	/*
	 * Update state of lobby via network.
	 */
	public void UpdateLobbyState() {
		// Only the client holding control of the lobby within the lobby channel broadcasts lobby
		// state.
		if(currentLobby != null && events.Client.HaveControl(currentLobby.channel, MultiplayerEvents.LobbyChannel) ) {
			SetOpenSlots();
			SendEvent( currentLobby.LobbyState() );
		}
	}
	
	public void SendEvent(VWEvent evt) {
		Profiler.BeginSample("LibrarySendEvent");
		// The create time is reset just before sending, so an event built earlier goes out with
		// the send time.
		evt.ResetCreateTime();
		events.Client.SendEvent(evt);
		Profiler.EndSample();
		
	}
	
	/*
	 * Create a lobby for other users to join.
	 */
	public void CreateLobby(bool quick) {
		// Leaves any current lobby first, then registers the new one locally before its state is
		// broadcast.
		LeaveLobby();
		currentLobby = new MultiplayerLobby(events.userId, events.userName, playersPerGame);
		currentLobby.isQuick = quick;
		lobbies[currentLobby.channel] = currentLobby;
		events.Client.RequestControl(currentLobby.channel, MultiplayerEvents.LobbyChannel, ControlType.LocalControl);
		
		if(quick) {
			// Random.Range with int bounds excludes the upper bound, giving a valid index into
			// availableLevels.
			currentLobby.level = UnityEngine.Random.Range(0, availableLevels.Length);
		} else {
			currentLobby.inGame = true;
		}
		
		events.Client.JoinChannel(currentLobby.channel);
		if(LobbyEnter != null) {
			LobbyEnter(this, new LobbyEventArgs(currentLobby));
		}
		
		players[localPlayer.Id] = localPlayer;
		
		SetOpenSlots();
		
		SendEvent(currentLobby.LobbyState());
		
		// The creator is player 1 and ready at once, and counts as accepted for QuickJoinLoop.
		localPlayer.playerNumber = 1;
		localPlayer.ready = true;
		
		UpdatePlayerState();
		
		accepted = true;
		LobbyScreen.LogMessage = "";
		
		MelbeTix.ChatManager.JoinGameChat( currentLobby.uniqueKey );
	}
	
	/*
	 * Request to join a different lobby
	 */
	public void JoinLobby(MultiplayerLobby lobby) {
		// The local player is ready but keeps number -1 until the owner's AcceptLobbyJoin arrives.
		LeaveLobby();
		events.Client.JoinChannel(lobby.channel);
		currentLobby = lobby;
		players[localPlayer.Id] = localPlayer;
		
		localPlayer.ready = true;
		
		UpdatePlayerState();
		
		LobbyScreen.LogMessage = "You've joined " + lobby.lobbyName;
		
		events.Client.RequestControl(currentLobby.channel, MultiplayerEvents.LobbyChannel, ControlType.LocalControl);
		
		if(LobbyEnter != null) {
			LobbyEnter(this, new LobbyEventArgs(lobby));
		}
		
		MelbeTix.ChatManager.JoinGameChat( lobby.uniqueKey );
	}
	
	/*
	 * Leave the current lobby.
	 */
	public void LeaveLobby() {
		LeaveLobby(false);
	}
	
	/// <summary>
	/// With quit true the general chat is not rejoined, as when the application closes.
	/// </summary>
	public void LeaveLobby(bool quit) {
		
		if(currentLobby != null && events.Client != null) {
			if(localPlayer != null) { 
				localPlayer.started = false;
				events.Client.RemoveObject(localPlayer.PlayerKey, currentLobby.channel);
			}
			// The last player removes the lobby object entirely; otherwise control is released so
			// another client can own it.
			if(players.Count == 1) {
				events.Client.RemoveObject(currentLobby.channel, MultiplayerEvents.LobbyChannel);
				lobbies.Remove(currentLobby.channel);
			} else if(events.Client.HaveControl(currentLobby.channel, MultiplayerEvents.LobbyChannel)){
				events.Client.ReleaseControl(currentLobby.channel, MultiplayerEvents.LobbyChannel);
			}
			events.Client.LeaveChannel(currentLobby.channel);
			if(!quit) 
				MelbeTix.ChatManager.JoinChat();
			localPlayer.playerNumber = -1;
			players.Clear();
			// LobbyExit is raised after the state is cleared, with the lobby that was left.
			MultiplayerLobby left = currentLobby;
			currentLobby = null;
			starting = false;
			
			if(LobbyExit != null) {
				LobbyExit(this, new LobbyEventArgs(left));
			}
		} else {
			// Before the first connected tick there is no local player yet.
			if(localPlayer != null) localPlayer.playerNumber = -1;
			players.Clear();
			currentLobby = null;
			starting = false;
		}
	}
	
	/*
	 * Begin a game with all players in lobby.
	 */
	public void StartGame() {
		// Marks the lobby in game and broadcasts it, requests a room id, sends StartGame to the
		// others, then loads locally.
		if(IsGameOwner) {
			lastGameStart = lastPing;
			currentLobby.inGame = true;
			currentLobby.UpdateNextLobby();
			UpdateLobbyState();
			RequestRoomId();
			SendEvent(MultiplayerEvents.StartGame(currentLobby.channel));
			StartCoroutine(OnStartGame());
		}
	}
	
	private void RequestRoomId() {
		Debug.Log("Requesting room id");
		// The room request identifies the level by looking up the current level's scene name in
		// Levels.ByName.
		SendEvent(VWCommonEvents.UniqueRoomIdRequest(Levels.GameId, 
			Levels.ByName[availableLevels[currentLobby.level].sceneName], currentLobby.channel));
	}
	
	private bool gameStarted = false;
	public long lastGameStart = 0;
	private long lastPing;
	/// <summary>
	/// Waits until the scene can be loaded, reports hasLevel, then waits until every player reports
	/// it; it abandons the start if this client's number drops to zero or below.
	/// </summary>
	private IEnumerator OnStartGame() {
		gameStarted = true;
		LobbyScreen.LogMessage = "The game has begun!";
		while(!Application.CanStreamedLevelBeLoaded( availableLevels[currentLobby.level].sceneName ) ) {
			yield return new WaitForSeconds(0.25f);
		}
		localPlayer.hasLevel = true;
		UpdatePlayerState();
		Debug.Log ("Waiting for downloads"); 
		var ready = false;
		while(!ready && localPlayer.playerNumber > 0) {
			yield return new WaitForSeconds(0.25f);
			ready = true;
			foreach(MultiplayerPlayer p in players.Values) {
				if(p != null) ready &= p.hasLevel;
			}
		}
		Debug.Log ("Done waiting");
		if(localPlayer.playerNumber > 0) {
			Application.LoadLevel( availableLevels[currentLobby.level].sceneName );
		} else {
			LeaveLobby();
		}
	}
	
	public void SwitchToGame(MultiplayerGame g) {
		// Once set, ReadEvents forwards each event to this game and MultiplayerUpdate calls its
		// SendUpdates.
		this.game = g;
	}
	
	/*
	 * Set player's ready status.
	 */
	public void SetReady(bool ready) {
		localPlayer.ready = ready;
		UpdatePlayerState();
	}
	
	/*
	 * Set the current level on the lobby.
	 */
	public void SetLevel(int index) {
		// Only the owner changes the level; others would be overwritten by the owner's LobbyState.
		if(currentLobby.ownerId == events.userId) {
			currentLobby.level = index;
			UpdateLobbyState();
		}
	}
	
	/*
	 * Get an array of all lobbies
	 */
	public MultiplayerLobby[] GetLobbies() {
		List<MultiplayerLobby> lobbyList = new List<MultiplayerLobby>();
		foreach(MultiplayerLobby lobby in lobbies.Values) {
			lobbyList.Add(lobby);
		}
		return lobbyList.ToArray();
	}
	
	/*
	 * Get an array of all public lobbies that are not quick games
	 */
	public MultiplayerLobby[] GetPublicGames() {
		List<MultiplayerLobby> lobbyList = new List<MultiplayerLobby>();
		foreach(MultiplayerLobby lobby in lobbies.Values) {
			// Public games are neither quick nor private and have a level index below
			// availableLevels.Length.
			if(!lobby.isQuick && !lobby.isPrivate && IsValidLevel(lobby.level)) {
				lobbyList.Add(lobby);
			}
		}
		return lobbyList.ToArray();
	}
	
	public MultiplayerLobby[] GetOpenQuickGames() {
		List<MultiplayerLobby> lobbyList = new List<MultiplayerLobby>();
		foreach(MultiplayerLobby lobby in lobbies.Values) {
			if(lobby.isQuick && lobby.Open && IsValidLevel(lobby.level)) {
				lobbyList.Add(lobby);
			}
		}
		return lobbyList.ToArray();
	}
	
	public MultiplayerLobby[] GetQuickGames() {
		List<MultiplayerLobby> lobbyList = new List<MultiplayerLobby>();
		foreach(MultiplayerLobby lobby in lobbies.Values) {
			if(lobby.isQuick && IsValidLevel(lobby.level)) {
				lobbyList.Add(lobby);
			}
		}
		return lobbyList.ToArray();
	}
	
	public bool IsValidLevel(int levelNumber) {
		// Checks only that the index is below the array length.
		return (levelNumber < availableLevels.Length);
	}
	
	/*
	 * Get an array of all players in the lobby, exclusing those
	 * who have been rejected.
	 */
	public MultiplayerPlayer[] GetLobbyPlayers() {
		List<MultiplayerPlayer> playerList = new List<MultiplayerPlayer>();
		
		foreach(MultiplayerPlayer player in players.Values) {
			if(player.playerNumber > 0) {
				playerList.Add(player);
			}
		}
		
		playerList.Sort(new LobbySorter());
		
		return playerList.ToArray();
	}
	
	private Dictionary<string, long> debugTimes = new Dictionary<string, long>();
	
	public void AcknowledgeStart(MultiplayerPlayer p) {
		// Broadcasts the given player's started flag as part of that player's state on the lobby
		// channel.
		p.started = true;
		if(currentLobby != null) {
			SendEvent( p.PlayerState(currentLobby) );
		}
	}
	
	public void ExitMultiplayer() {
		OnApplicationQuit();
		GameObject.Destroy(gameObject);
	}
	
	/// <summary>
	/// Destroys player icons, leaves the lobby without rejoining chat, then disconnects.
	/// </summary>
	public void OnApplicationQuit() {
		foreach(MultiplayerPlayer p in players.Values) {
			if(p != null && p.icon != null){
				DestroyImmediate(p.icon);
			}
		}
		LeaveLobby(true);
		events.Client.Disconnect();
	}
	
	/// <summary>
	/// Resets this client's start flags; the owner also chooses the next level and broadcasts it.
	/// </summary>
	public void EndGame() {
		gameStarted = false;
		if(currentLobby != null) {
			localPlayer.started = false;
			localPlayer.hasLevel = false;
			UpdatePlayerState();
			currentLobby.roomId = -1;
			if(IsGameOwner) {
				currentLobby.begun = false;
				if(currentLobby.isQuick) {
					currentLobby.level = UnityEngine.Random.Range(0, availableLevels.Length);				
				} else {
					// Advances cyclically and skips disabled levels: with 3 levels at index 2 and
					// level 0 disabled, it wraps to 0 and then stops at 1.
					do {
						currentLobby.level ++;
						if(currentLobby.level >= availableLevels.Length) {
							currentLobby.level = 0;
						}
					} while(!availableLevels[currentLobby.level].enabled);
				}
				
				UpdateLobbyState();
			}
			// A lobby with a nextLobby value moves everyone into its successor lobby.
			if(currentLobby.nextLobby != 0) {
				MultiplayerLobby nextLobby = currentLobby.NextLobby(playersPerGame);
				lobbies[nextLobby.channel] = nextLobby;
				JoinLobby(nextLobby);
			}
		}
	}
	
	/// <summary>
	/// Only before the game and while no player has started: a quick lobby reaching the minimum
	/// begins the countdown, and dropping below it cancels and broadcasts a zero timer.
	/// </summary>
	public void QuickStartCheck() {
		if(IsInLobby && !currentLobby.inGame && !AnyStarted) {
			if(!starting && IsInLobby && currentLobby.isQuick && HasMinimumPlayers) {
				// Started by name so that StopCoroutine("TimedStart") can cancel it.
				StartCoroutine("TimedStart", timeToStart);
			} else if(starting && !HasMinimumPlayers) {
				StopCoroutine("TimedStart");
				starting = false;
				timer = 0;
				currentLobby.timer = 0;
				UpdateLobbyState();
			}
		} else {
			starting = false;
		}
	}
	/// <summary>
	/// Steps 0.25 seconds at a time, so timeToStart 10 takes 40 broadcasts; each broadcast lets
	/// other clients' StartTimerRemaining count down.
	/// </summary>
	public IEnumerator TimedStart(float seconds) {
		timer = 0;
		starting = true;
		while(currentLobby != null && starting && timer < timeToStart) {
			timer += 0.25f;
			currentLobby.timer = timer;
			UpdateLobbyState();
			yield return new WaitForSeconds(0.25f);
		}
		if(starting && currentLobby != null && !currentLobby.inGame) {
			StartGame();
			starting = false;
			timer = 0;
		}
		yield break;
	}
}
