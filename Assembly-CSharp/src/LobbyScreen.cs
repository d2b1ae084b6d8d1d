/*
 * Builds the multiplayer lobby menu with Unity's immediate-mode GUI: a list of joinable games, a
 * big join-next button, the current lobby's players and match status, and a slide-in panel for
 * creating or editing a game. Awake creates the windows and subscribes to the MultiplayerManager's
 * lobby enter, exit and rejection events, and those events start coroutines that slide windows on
 * or off screen. Every frame OnGUI draws the windows, whose callbacks read lobby state from the
 * manager and write player choices back through it. The animating flag is shared by all four slide
 * coroutines, so only one of them moves windows at a time and the window callbacks disable their
 * controls meanwhile. The cached level buttons in levelContent must be rebuilt whenever the
 * selected level or lobby changes.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class LobbyScreen : MonoBehaviour
{
	public GUISkin skin;
	
	/// <summary>
	/// Top y of the game list, lobby and details windows when they rest on screen; the slide
	/// coroutines use it as their target.
	/// </summary>
	const int WindowsStartY = 30;
		
	private MuseWindow gameLink;
	private MuseWindow gameInvite;
	private MuseWindow gameList;
	private MuseWindow gameLobby;
	private MuseWindow gameDetails;
	private MuseWindow joinNext;
	
	private MultiplayerManager mgr;
	/// <summary>
	/// Holds one entry per mgr.availableLevels, at the same index, so a lobby's level number picks
	/// its button text and image.
	/// </summary>
	private GUIContent[] levelContent;
	
	private float theWidth;
	private float theHeight;
	
	/// <summary>
	/// timeSinceFade is reset to zero after a join or create, and Update turns it into fade, which
	/// goes from 0 to 1 over half a second and dims player rows as they appear.
	/// </summary>
	private float timeSinceFade;
	private float fade;
	
	private bool loading = false;
	private string loadingText = "loading...";
	
	public Color guiColor = Color.white;
	public Color disabledColor = Color.gray;
	
	public bool open;
	
	public Texture overlay;
	
	private float runningTime;
	
	public bool alwaysReady = true;
	
	public static String LogMessage = "";
	
	public string gameName = "";
	public string gameUrlName = "";
	
	public float quickGameStart = 10.0f;
	
	public int playerBlockWidth;
	
	public int totalWidth;
	
	/// <summary>
	/// Set while a slide coroutine runs. The coroutines wait on it, and the window callbacks use it
	/// to disable their controls.
	/// </summary>
	private bool animating;
	
	/// <summary>
	/// True while the create or details panel should be shown. OpenDetails and CloseDetails only
	/// act when it agrees with them.
	/// </summary>
	private bool viewDetails;
	
	public GameDetailsDelegate gameDetailsCallback;

	/// <summary>
	/// Groups the details, link and invite windows, so one Draw or Close call applies to all three.
	/// </summary>
	private MuseWindowGroup gameDetailWindows = new MuseWindowGroup();
	private DropDownData mapSelData;

	private Vector2 gameScroll;
	private Vector2 levelScroll;
	
	/// <summary>
	/// Scores lobby readiness for the status bar, which is 3.2 pixels per point. For example, with
	/// 4 players per game, 1 open slot and a non-quick lobby whose level has half streamed, the
	/// score is 20 + 5*3 + 0.5*60 = 65, and the bar is 208 pixels wide.
	/// </summary>
	public int LobbyProgress 
	{
		get 
		{
			int progress = 0;
			if (mgr != null && mgr.Lobby != null) 
			{
				progress += 20;
				// Adds 5 points for each filled slot.
				progress += (5 * (mgr.playersPerGame - mgr.Lobby.openSlots));
				if (mgr.Lobby.isQuick) 
				{
					if (mgr.StartTimerRemaining > -1) 
					{
						progress += (int)((mgr.timeToStart - mgr.StartTimerRemaining) * 5);
					}
					// A quick lobby also earns 5 points for each second of its start countdown
					// that has passed, but only 10 for level streaming. For example, with
					// timeToStart 10 and 4 seconds remaining, it gains 30.
					progress += (int)(Application.GetStreamProgressForLevel(mgr.availableLevels[mgr.Lobby.level].sceneName) * 10);
				} 
				else 
				{
					progress += (int)(Application.GetStreamProgressForLevel(mgr.availableLevels[mgr.Lobby.level].sceneName) * 60);
				}
			}
			return progress;
		}
	}

	void Awake()
	{
		timeSinceFade = 0.0f;
		mgr = (MultiplayerManager)FindObjectOfType(typeof(MultiplayerManager));
		// Opens the screen if the player is already in a lobby when it loads, even if the
		// inspector left it closed.
		open |= mgr.IsInLobby;
		
		BuildLevelGuiContents();
		
		Rect r = new Rect(430, 410, 340, 64);
		gameLink = new MuseWindow(r, "GreenArrowBox");
		
		r = new Rect(430, 150, 340, 250);
		gameInvite = new MuseWindow(r, "InviteBox");
		
		r = new Rect(10, WindowsStartY, 300, 440);
		gameList = new MuseWindow(r, "gamelistbox");
		gameList.Function = GameListWindow;
		
		r = new Rect(320, 1000, 430, 400);
		gameLobby = new MuseWindow(r, "gameInfoBox");
		gameLobby.Function = GameLobbyWindow;
		gameLobby.layering = MuseWindow.Depth.Back;
		
		r = new Rect(10, WindowsStartY, 400, 450);
		gameDetails = new MuseWindow(r, "CreateBox");
		gameDetails.Function = CreateGameWindow;
		
		gameLink.Function = LinkWindow;
		gameLink.layering = MuseWindow.Depth.Back;
		gameInvite.Function = InviteWindow;
		gameInvite.layering = MuseWindow.Depth.Back;
		r = new Rect(350, 25, 410, 130);
		joinNext = new MuseWindow(r, "label");
		joinNext.Function = JoinNextWindow;
		joinNext.layering = MuseWindow.Depth.Back;

		// Only these three windows go into the group. The list, lobby and join-next windows are
		// opened and closed on their own by the slide coroutines.
		gameDetailWindows.Add(gameDetails);
		gameDetailWindows.Add(gameLink);
		gameDetailWindows.Add(gameInvite);
		
		gameList.Open();
		joinNext.Open();
		gameLink.Close();
		gameInvite.Close();
		gameLobby.Close();
		gameDetailWindows.Close();
		
		// Ties this component to the manager's lobby events. The handlers check `this`, so they do
		// nothing once the component has been destroyed.
		mgr.LobbyExit += OnLobbyExit;
		mgr.LobbyEnter += OnLobbyEnter;
		mgr.PlayerRejected += OnPlayerRejected;
		mapSelData = new DropDownData(WinSettings.NextWinId, 0, false);
	}
		
	/// <summary>
	/// Rebuilds the level buttons against the manager's current lobby. If a lobby already exists,
	/// it replays OnLobbyEnter so the lobby window slides in as though the event had just fired.
	/// </summary>
	public void Start()
	{
		BuildLevelGuiContents();
		if (mgr != null && mgr.Lobby != null) 
		{
			OnLobbyEnter(mgr, new LobbyEventArgs(mgr.Lobby));
		}
	}
	
	protected virtual void OnLobbyEnter(object source, LobbyEventArgs args)
	{	
		// A destroyed Unity object compares false here, so a handler that is still subscribed does
		// nothing after this screen is gone.
		if (this)
		{
			Debug.Log("OnLobbyEnter ");
			if (args.Lobby != null)
			{
				Debug.Log("Joined " + args.Lobby.uniqueKey);
			}
			
			if (args.Lobby != null && args.Lobby.uniqueKey > 0)
			{
				// Runs script in the hosting web page so that the browser's address moves to this
				// lobby's link. A uniqueKey of 0 or less skips this.
				Application.ExternalEval("window.location='" + GameUrl(args.Lobby) + "'");
			}
			
			StartCoroutine(OpenLobby());
		}
	}
	
	protected virtual void OnLobbyExit(object source, LobbyEventArgs args)
	{
		if (this)
		{
			StartCoroutine(CloseLobby());
		}
	}
	
	protected virtual void OnPlayerRejected(object source, PlayerEventArgs args)
	{			
		// Only reacts when the rejected player is the local one. The alert message depends on
		// mgr.kickedFor, and any other reason keeps the generic disconnect text.
		if (this && args.Player == mgr.Player) 
		{
			string message = "Sorry, unexpected disconnect.";
			if (mgr != null) 
			{
				switch (mgr.kickedFor) 
				{
					case KickReason.Full:
						message = "Can't join game: no space left.";
						break;
					
					case KickReason.Host:
						message = "The lobby owner has ejected you.";
						break;
					
					case KickReason.Timeout:
						message = "Failed to connect to the game.";
						break;
					
					default:
						break;
				}
			}
			ModalConfirmation.Alert(message, "Continue", OnKickAlert);
		}	
	}

	private void OnKickAlert(bool confirmed)
	{
	}
	
	private void GameListWindow(int id)
	{
		// Turns off every control drawn after this line while windows slide, so clicks can't start
		// a second transition.
		GUI.enabled = !animating;
		DrawGamesBlock();
	}
	
	private void GameDetailsWindow(int id)
	{
		GUI.enabled = !animating;
		
		
			
		GUILayout.BeginHorizontal();
		GUILayout.Label("Game Details", "gamelisttitle");
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("cancel ", "glCloseIcon"))
		{
			MenuSounds.Instance.PlaySmallClick();
			// Cancelling leaves the lobby before the panel slides away, so the lobby window is not
			// reopened by CloseDetails.
			mgr.LeaveLobby();
			viewDetails = false;
			StartCoroutine(CloseDetails(gameDetails));
		}			
		GUILayout.EndHorizontal();
		
		DrawDetailsBlock();
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Apply Changes", "CreateFinal"))
		{	
			if (MenuSounds.Instance)
				MenuSounds.Instance.PlaySmallClick();
			
			viewDetails = false;
			StartCoroutine(CloseDetails(gameDetails));
		}			
		GUILayout.EndHorizontal();
	}
	
	private void CreateGameWindow(int id)
	{
		GUI.enabled = !animating;
		
		
			
		GUILayout.BeginHorizontal();
		GUILayout.Label("Create Game", "CreateTitle");
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("cancel ", "glCloseIcon"))
		{
			MenuSounds.Instance.PlaySmallClick();
			mgr.LeaveLobby();
			viewDetails = false;
			StartCoroutine(CloseDetails(gameDetails));
		}			
		GUILayout.EndHorizontal();

		DrawDetailsBlock();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Create Game", "CreateFinal"))
		{	
			if (MenuSounds.Instance)
				MenuSounds.Instance.PlaySmallClick();
			
			viewDetails = false;
			// DrawGamesBlock sets inGame to true when it creates the lobby. Confirming clears it
			// and pushes the state through UpdateLobbyState.
			mgr.Lobby.inGame = false;
			mgr.UpdateLobbyState ();
			StartCoroutine(CloseDetails(gameDetails));
		}			
		GUILayout.EndHorizontal();
	}
	
	private void GameLobbyWindow(int id)
	{
		// Lobby controls also stay off while disconnected or while a join is pending.
		GUI.enabled = !animating && mgr.IsConnected && !mgr.TryingToJoin;
		if (mgr.Lobby != null)
		{	
			DrawTitleBlock();
			DrawPlayerBlock();
			DrawMatchBlock();
		}
	}
	
	private void LinkWindow(int id)
	{	
		GUILayout.Label("Link to this game lobby", "GATitle");
		GUILayout.TextField(GameUrl(mgr.Lobby), "GATextBar");
	}
	
	private void InviteWindow(int id)
	{	
		GUILayout.Label("Would you like to invite some friends?", "InviteTitle");
		
		GUILayout.TextArea("enter emails separated by commas", GUILayout.MinHeight(75));
		GUILayout.Label("Your Message");	
		GUILayout.TextArea("Boy, I sure love " + gameName + ", and I'm sure you will, too!  Come join me!", GUILayout.MinHeight(100));
		
		GUILayout.FlexibleSpace();
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Invite to this Game"))
		{	
			MenuSounds.Instance.PlaySmallClick();
			Debug.LogError("Not yet implemented");
		}			
		GUILayout.EndHorizontal();
	}
	
	
	private void JoinNextWindow(int id)
	{
		GUI.enabled = !animating && mgr.IsConnected && !mgr.TryingToJoin;
		GUILayout.BeginVertical();
		var lobbies = mgr.GetLobbies();

		MultiplayerLobby bestLobby = null;
		// Keeps the last lobby that CanJoin accepts, in the order GetLobbies returns them.
		foreach (var lobby in lobbies) 
		{
			if (mgr.CanJoin(lobby)) 
			{
				bestLobby = lobby;
			}
		}
		
		if (GUILayout.Button("", "JoinGiantBox"))
		{	
			MenuSounds.Instance.PlaySmallClick();
			if (bestLobby != null) 
			{
				mgr.JoinLobby (bestLobby);
			} 
			else 
			{
				// With no joinable lobby, the button creates a new quick lobby instead.
				JoinPhonyQuickGame();
			}
		}

		GUILayout.Label("PLAY NOW!", "JoinGiantText");
		GUILayout.Label("JOIN NEXT AVAILABLE GAME", "JoinSmallText");

		GUILayout.EndVertical();
	}
	
	void Update()
	{
		timeSinceFade += Time.deltaTime;
		// For example, 0.25 seconds after a reset, fade is 0.5. From 0.5 seconds on, it stays at
		// 1.
		fade = Mathf.Clamp01(timeSinceFade * 2);
			
		if (theWidth != Screen.width || theHeight != Screen.height)
		{
			FixResolution();
		}	

		if (mgr.IsInLobby && !mgr.IsGameOwner) 
		{
			// Players who don't own the game get the owner's map choice copied into the dropdown
			// each frame.
			if (mgr.Lobby.level != mapSelData.selected)
				mapSelData.selected = mgr.Lobby.level;
		}
	}
	
	private void FixResolution()
	{	
		theWidth = Screen.width;
		theHeight = Screen.height;
		
		// Only these three windows are repositioned after a resolution change.
		gameList.UpdatePosition();
		gameLobby.UpdatePosition();
		gameDetails.UpdatePosition();
	}
	
	private void BuildLevelGuiContents() 
	{
		levelContent = new GUIContent[mgr.availableLevels.Length];
		for (int i = 0; i < levelContent.Length; i++)
		{
			MultiplayerLevel level = mgr.availableLevels[i];
			// Uses the lit image for the selected level, or for level 0 when there is no lobby.
			// Non-owners get the lit image for every level, and the owner gets the off image on
			// unselected levels.
			if ((mgr.Lobby == null && i == 0) || (mgr.Lobby != null && mgr.Lobby.level == i) || (!mgr.IsGameOwner))
			{
				// this level is selected, or we are not the game owner
				levelContent[i] = new GUIContent(level.levelName, level.levelImage, level.levelName);
			}
			else
			{
				// this level is not selected
				levelContent[i] = new GUIContent(level.levelName, level.levelImageOff, level.levelName);
			}
		}
		
	}
		
	private void OnGUI()
	{
		if (open)
		{
			GUI.skin = skin;
			GUI.contentColor = guiColor;
			
			
			GUIStyle returnButtonStyle = new GUIStyle("MenuBack");
			GUIContent content = new GUIContent("Back to Main Menu");
			Vector2 textMetrics = returnButtonStyle.CalcSize(content);
			Rect buttonRect = new Rect(2, 2, textMetrics.x, textMetrics.y);
			// Leaves multiplayer through the manager first, then loads the main menu scene.
			if (GUI.Button (buttonRect, content, returnButtonStyle))
			{
				mgr.ExitMultiplayer();
				Application.LoadLevel("menu");
			}

			// The windows draw only while open is true. Each window's Draw runs its assigned
			// Function callback.
			gameLobby.Draw();
			gameList.Draw();
			gameDetailWindows.Draw();
			joinNext.Draw();
		}
	}

	private void DrawTitleBlock()
	{
		if (mgr.IsInLobby && mgr.Lobby != null)
		{
			Rect r = new Rect(0, 32, 8, 24);
			GUI.Label(r, "","giBlackTriangle");
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("YOU ARE CURRENTLY PLAYING:", "giHeaderTitle", GUILayout.ExpandWidth(true));
			GUILayout.FlexibleSpace();
			// Returns early after leaving, but still closes the horizontal group, because
			// GUILayout's Begin and End calls must stay balanced.
			if (GUILayout.Button ("leave ", "glCloseIcon"))
			{
				if (MenuSounds.Instance)
					MenuSounds.Instance.PlaySmallClick();
				
				mgr.LeaveLobby();
				// The lobby is gone, so the rest of the block is not drawn.
				GUILayout.EndHorizontal();
				return;
			}
			GUILayout.EndHorizontal();
			
			GUILayout.BeginVertical("giTitleBar");
			GUILayout.BeginHorizontal();
		
			GUILayout.Label(mgr.Lobby.ownerName + "'s Game", "giGameName", GUILayout.ExpandWidth(false));
			
			GUILayout.FlexibleSpace();
			
			string gameKind = "PUBLIC";
			if (mgr.Lobby.isPrivate)
			{
				gameKind = "PRIVATE";
			}
			else if (mgr.Lobby.isQuick)
			{
				gameKind = "QUICK";
			}
			
			GUILayout.BeginVertical();
			GUI.color = new Color(0.406f, 0.53125f, 0.5f, 1);
			GUILayout.Label(gameKind + " GAME", "giGameType");
			
			// Resets the tint so later labels are not colored.
			GUI.color = Color.white;
			
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			if (mgr.IsGameOwner && !mgr.Lobby.isQuick)
			{
				// Only the owner of a non-quick game gets the dropdown. Everyone else sees the map
				// name as a plain label.
				mapSelData = GUIExtension.DropDown(new Rect(500, 100, 260, 200), levelContent, mapSelData, "giMapName", "giMapDropDown", "giMapDropDown");
				if(mapSelData.changeSeleceted) 
				{
					// A pick of a disabled level is rolled back to the lobby's level. An enabled
					// pick is written to the lobby and pushed with UpdateLobbyState.
					if (mgr.availableLevels[mapSelData.selected].enabled) 
					{
						mgr.Lobby.level = mapSelData.selected;
						mgr.UpdateLobbyState();
					} 
					else 
					{
						mapSelData.selected = mgr.Lobby.level;
					}
					// Clears the flag so the same change is not handled again next frame.
					mapSelData.changeSeleceted = false;
				}
			} 
			else 
			{
				GUILayout.Label("Map: " + levelContent[mgr.Lobby.level].text, "giMapName");
			}
			
			
			
			GUILayout.Label("", "DDArrow");			

			
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
			
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label(mgr.Lobby.openSlots + "", "giSpotsNumber");
			GUILayout.Label(" spots left!", "giSpotsText");
		    GUILayout.FlexibleSpace();
			
			// The owner of a non-quick game can edit the details. Other players can only view
			// them.
			string buttonText = (mgr.IsGameOwner && !mgr.Lobby.isQuick) ? "Edit" : "See";
			if (GUILayout.Button(buttonText + " game details", "giDetails", GUILayout.ExpandWidth(false)))
			{
				MenuSounds.Instance.PlaySmallClick();
				viewDetails = true;
				// Reuses the gameDetails window, but gives it the details view instead of the
				// create view.
				gameDetails.Function = GameDetailsWindow;
				StartCoroutine(OpenDetails(gameDetails));
			}
			GUILayout.EndHorizontal();
			
			GUILayout.EndVertical();
		}
	}
	
	IEnumerator LevelLoading()
	{
		var dt = 0.5f; // seconds
		loading = true;
		// Cycles the status text through dot counts, pausing half a second between steps, for as
		// long as loading stays true.
		while (loading)
		{
			loadingText = "downloading level";
			yield return new WaitForSeconds (dt);
			
			loadingText = "downloading level.";
			yield return new WaitForSeconds (dt);
			
			loadingText = "downloading level..";
			yield return new WaitForSeconds (dt);
			
			loadingText = "downloading level...";
		}
	}
	
	private void DrawOverlay()
	{
		//	Only do this if the screen is wider than the width of the overlay:
		if (Screen.width > overlay.width)
		{
			// Scales the whole GUI so the overlay texture spans the screen width.
			GUI.matrix = Matrix4x4.TRS (Vector3.zero, Quaternion.identity, Vector3.one * (float)Screen.width / (float)overlay.width);
		}
		
		Rect r = new Rect (0, 0, theWidth, theWidth);
		GUI.Box (r, overlay);
	}

	public virtual void DrawPlayerBlock()
	{		
		GUILayout.BeginVertical();
		
		MultiplayerPlayer[] players = mgr.GetLobbyPlayers();
		// Loops over every slot, but only draws the slots that have a player. The content color is
		// faded on each pass.
		for (int i = 0; i < mgr.playersPerGame; i++)
		{
			if (i < players.Length)
			{
				MultiplayerPlayer p = players[i];
				
				DrawPlayer(p);
			}
			
			GUI.contentColor = guiColor * fade;
		}
		
		// The invite strip with the game link only shows while slots are open.
		if (mgr.Lobby != null && mgr.Lobby.openSlots > 0)
		{	
			GUILayout.BeginHorizontal("giInviteBox", GUILayout.Height(42));
			
			GUILayout.Label(mgr.Lobby.openSlots + "", "giSpotsLeft");
			GUILayout.Label(" SPOTS LEFT", "giInviteInfo");
			GUILayout.FlexibleSpace();
			
			GUILayout.Label("GAME LINK", "giInviteInfo");
			GUILayout.TextField(GameUrl(mgr.Lobby), "giURLBox");
					
			GUILayout.EndHorizontal();
		}
		
		GUILayout.EndVertical();
	}
	
	/// <summary>
	/// Builds the lobby link as BasePath/gameUrlName#uniqueKey. For example, key 42 ends with
	/// "#42". A null game gives the link without a fragment.
	/// </summary>
	public string GameUrl(MultiplayerLobby game)
	{	
		string url = MelbeTix.SolraLio.Setting.BasePath + "/" + gameUrlName;
		if (game != null)
		{
			url += "#" + game.uniqueKey;
		}
		
		return url;
	}
	
	public virtual IEnumerator OpenLobby()
	{
		// Waits one frame at a time until no other transition is running, then claims the
		// animating flag.
		while (animating)
		{
			yield return 0;
		}
		animating = true;
		
		// The lobby window slides in only when there is a lobby and the details panel is not
		// covering the screen.
		if (mgr.IsInLobby && !viewDetails)
		{
			mapSelData.selected = mgr.Lobby.level;
			yield return StartCoroutine(joinNext.SlideTo(new Vector2(10, 35), 1500));

			joinNext.Close();
	
			// An open lobby window first slides off to the left. A closed one is placed off-screen
			// on the left before it opens, so both cases slide in from the same side.
			if (gameLobby.IsOpen)
			{
				yield return StartCoroutine(gameLobby.SlideTo(new Vector2(-gameLobby.windowRect.width, 10), 1500));
			}
			else
			{
				gameLobby.windowRect.x = -gameLobby.windowRect.width;
				gameLobby.windowRect.y = 10;
				
				gameLobby.Open();
			}
			yield return StartCoroutine(gameLobby.SlideTo(new Vector2(320, WindowsStartY), 1500));	
		}
		
		animating = false;
	}
	
	public virtual IEnumerator CloseLobby()
	{		
		while (animating)
		{
			yield return 0;
		}
		animating = true;
		
		// Only slides the lobby out if the player really has no lobby by the time this coroutine
		// gets its turn.
		if (!mgr.IsInLobby)
		{
			if (gameLobby.IsOpen)
			{
				yield return StartCoroutine(gameLobby.SlideTo(new Vector2(-gameLobby.windowRect.width, WindowsStartY), 1500));
				gameLobby.Close();
			}
			
	    	joinNext.Open();
			// Puts join-next to the right of the game list. With the list's width of 300, it goes
			// to x = 350, the spot Awake gave it.
			yield return StartCoroutine(joinNext.SlideTo(new Vector2(gameList.windowRect.width + 50, 35), 1500));
		}
		
		animating = false;
	}

	/// <summary>
	/// Moves the list and lobby windows up off the top of the screen while the details, link and
	/// invite windows rise from below.
	/// </summary>
	public virtual IEnumerator OpenDetails(MuseWindow details)
	{
		while (animating)
		{
			yield return 0;
		}
		animating = true;
		
		if (viewDetails)
		{
			if (joinNext.IsOpen)
			{
				yield return StartCoroutine(joinNext.SlideTo(new Vector2(10, 35), 1500));
				joinNext.Close();
			}
			
			// Starts the incoming windows below the screen, so their slide begins out of view.
			details.windowRect.y = Screen.height + 20;
			details.Open();
			gameLink.windowRect.y = Screen.height + 410;
			gameLink.Open();
			gameInvite.windowRect.y = Screen.height + 150;
	
			StartCoroutine(gameList.SlideTo(new Vector2(10, -gameList.windowRect.height), 1500));
			StartCoroutine(gameLobby.SlideTo(new Vector2(320, -gameLobby.windowRect.height), 1500));
			StartCoroutine(details.SlideTo(new Vector2(10, WindowsStartY), 1500));
			
			StartCoroutine(gameLink.SlideTo(new Vector2(gameLink.windowRect.x, 410), 1500));
			// All five slides run at once, and the coroutine waits only on the invite slide before
			// closing the windows that moved away.
			yield return StartCoroutine(gameInvite.SlideTo(new Vector2(gameInvite.windowRect.x, 150), 1500));

			gameList.Close();
			gameLobby.Close();
			
			animating = false;
		}
	}
	
	public virtual IEnumerator CloseDetails(MuseWindow details)
	{
		while (animating)
		{
			yield return 0;
		}
		animating = true;
		
		if (!viewDetails)
		{
			// Reverses OpenDetails: the list and lobby start above the screen and slide back down,
			// while the details windows drop below it.
			gameList.windowRect.y = -gameList.windowRect.height;
			gameLobby.windowRect.y = -gameLobby.windowRect.height;
			gameList.Open();
			// Reopens the lobby window if the player is in a lobby, or else brings back join-next.
			if (mgr.IsInLobby)
			{
				gameLobby.Open();
			}
			else
			{
				joinNext.Open();
				StartCoroutine(joinNext.SlideTo(new Vector2(320, 35), 1500));
			}
		
			StartCoroutine(gameList.SlideTo(new Vector2(10, WindowsStartY), 1500));
			StartCoroutine(gameLobby.SlideTo(new Vector2(320, WindowsStartY), 1500));
			
			StartCoroutine(gameLink.SlideTo(new Vector2(gameLink.windowRect.x, Screen.height + 75), 1500));
			StartCoroutine(gameInvite.SlideTo(new Vector2(gameInvite.windowRect.x, Screen.height + 150), 1500));
			
			// Waits on the details slide before closing the three detail windows.
			yield return StartCoroutine(details.SlideTo(new Vector2(10, Screen.height + 20), 1500));	
			
			gameLink.Close();
			gameInvite.Close();
				
			details.Close();
		}
		
		animating = false;
	}

	public virtual void DrawListGame(MultiplayerLobby game)
	{		
		// Lists only games the player can join, plus the player's own lobby.
		if (mgr.CanJoin(game) || game == mgr.Lobby)
		{	

			// The row style is picked in priority order: own lobby, then private, then quick, then
			// normal.
			if (game == mgr.Lobby)
			{
				GUILayout.BeginVertical("gamelistselected", GUILayout.Height(64), GUILayout.ExpandHeight(false));
			}
			else if (game.isPrivate)
			{
				GUILayout.BeginVertical("gamelistprivate", GUILayout.Height(64), GUILayout.ExpandHeight(false));
			}
			else if (game.isQuick)
			{
				GUILayout.BeginVertical("gamelistquick", GUILayout.Height(64), GUILayout.ExpandHeight(false));
			}
			else
			{		
				GUILayout.BeginVertical("gamelistnormal", GUILayout.Height(64), GUILayout.ExpandHeight(false));
			}
			
			GUILayout.BeginHorizontal();
			GUILayout.Label(game.ownerName + "'s Game", "glGameTitle", GUILayout.ExpandWidth(false));

			string gameKind = "PUBLIC";
			if (game.isPrivate)
			{
				gameKind = "PRIVATE";
			}
			else if (game.isQuick)
			{
				gameKind = "QUICK";
			}
			
			GUILayout.FlexibleSpace();
			
			if (game == mgr.Lobby)
			{
				GUI.color = new Color(0.406f, 0.53125f, 0.5f, 1);
			}
			else if (game.isPrivate)
			{
				GUI.color = new Color(0.65f, 0.605f, 0.559f, 1);
			}
			else
			{
				GUI.color = new Color(0.58f, 0.58f, 0.58f, 1);
			}
			
			GUILayout.BeginVertical();
			GUILayout.Label(gameKind + " GAME", "glGameTypeSelected");
			GUI.color = Color.white;
			
			// The game's level must be a valid index into levelContent.
			GUILayout.Label("Map: " + levelContent[game.level].text, "glMapName");
			GUILayout.EndVertical();
			
			GUILayout.EndHorizontal();
			
			GUILayout.FlexibleSpace();
			
			GUILayout.BeginHorizontal();
			
			GUILayout.BeginVertical();
			GUILayout.FlexibleSpace();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label(game.openSlots + "", "GLSpotsNumber");
			GUILayout.Label(" spots open!", "GLSpotsText");
			GUILayout.EndHorizontal();
			
			GUILayout.EndVertical();
			
			GUILayout.FlexibleSpace();
			
			GUILayout.BeginVertical();
			GUILayout.FlexibleSpace();
			if (mgr.Lobby == game)
			{
				GUILayout.Label("SELECTED", "glSelected");	
			}
			else if (GUILayout.Button("JOIN", "GLCornerBox", GUILayout.ExpandWidth(false)))
			{			
				if (MenuSounds.Instance)
					MenuSounds.Instance.PlaySmallClick();
				
			 	// After joining, it rebuilds the level images for the new lobby and restarts the
			 	// fade.
			 	mgr.JoinLobby(game);
				BuildLevelGuiContents();
				timeSinceFade = 0;
			}
			GUILayout.EndVertical();
			
			GUILayout.EndHorizontal();
			
			GUILayout.EndVertical();
		}
	}
	
	public virtual void DrawPhonyQuickGame()
	{		
		GUILayout.BeginVertical("gamelistquick", GUILayout.MinHeight(65));
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Quick Game", "glGameTitle", GUILayout.ExpandWidth(false));
		
		GUILayout.FlexibleSpace();
		
		GUI.color = new Color(0.58f, 0.58f, 0.58f, 1);

		GUILayout.Label("QUICK GAME", "glGameTypeSelected");

		GUI.color = Color.white;
		
		GUILayout.EndHorizontal();
		
		GUILayout.FlexibleSpace();
		
		GUILayout.BeginHorizontal();
		
		GUILayout.BeginVertical();
		GUILayout.FlexibleSpace();
		
		GUILayout.BeginHorizontal();
		// Shows every slot as open, because the lobby does not exist yet.
		GUILayout.Label(mgr.playersPerGame + "", "GLSpotsNumber");
		GUILayout.Label(" spots open!", "GLSpotsText");
		GUILayout.EndHorizontal();
		
		GUILayout.EndVertical();
		
		GUILayout.FlexibleSpace();
		
		GUILayout.BeginVertical();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("JOIN", "GLCornerBox", GUILayout.ExpandWidth(false)))
		{			
			MenuSounds.Instance.PlaySmallClick();
			
			JoinPhonyQuickGame();
		}
		GUILayout.EndVertical();
		
		GUILayout.EndHorizontal();
		
		GUILayout.EndVertical();
	}

	private void JoinPhonyQuickGame() 
	{
		// Creates the lobby with true, where the create button passes false, then pushes its state
		// and refreshes the level images.
		mgr.CreateLobby(true);
		mgr.UpdateLobbyState();
		BuildLevelGuiContents();
		timeSinceFade = 0;
	}
	
	public virtual void DrawGamesBlock()
	{
			
		GUILayout.BeginHorizontal();
		GUILayout.Label("AVAILABLE GAMES", "gamelisttitle");
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		
		GUILayout.BeginVertical();
		if (mgr.IsConnected && !mgr.TryingToJoin)
		{
			GUILayout.BeginVertical();
			
			gameScroll = GUILayout.BeginScrollView(gameScroll, GUILayout.ExpandHeight(true));

			// The order is the player's own lobby, then quick games (or the placeholder when there
			// are none), then public games. The later loops skip the own lobby so it appears only
			// once.
			if (mgr.IsInLobby)
			{
				DrawListGame(mgr.Lobby);
			}
					
			MultiplayerLobby[] lobbies = mgr.GetOpenQuickGames();
			if (lobbies.Length == 0) 
			{
				DrawPhonyQuickGame();
			}

			foreach(MultiplayerLobby game in lobbies)
			{
				if (game != mgr.Lobby)
				{
					DrawListGame(game);
				}
			}

			foreach(MultiplayerLobby game in mgr.GetPublicGames())
			{
				if (game != mgr.Lobby)
				{
					DrawListGame(game);
				}
							
			}
			GUILayout.Label("", "glBackground", GUILayout.ExpandHeight(true), GUILayout.ExpandWidth(true));
			GUILayout.EndVertical();

			GUILayout.EndScrollView();
			
			if (GUILayout.Button("CREATE A GAME", "glCreateGame", GUILayout.MaxWidth(gameList.windowRect.width - 10)))
			{		
				if (MenuSounds.Instance)
					MenuSounds.Instance.PlaySmallClick();
				
				viewDetails = true;
				// Creates a lobby, marks it inGame until the create panel is confirmed, then opens
				// that panel.
				mgr.CreateLobby(false);
				mgr.Lobby.inGame = true;
				// Picks the first enabled level. If none is enabled, the level stays as
				// CreateLobby set it.
				for (int i = 0; i < mgr.availableLevels.Length; i++) 
				{
					if (mgr.availableLevels[i].enabled) 
					{
						mgr.Lobby.level = i;
						mapSelData.selected = i;
						break;
					}
				}
				BuildLevelGuiContents();
				timeSinceFade = 0;
				gameDetails.Function = CreateGameWindow;
				StartCoroutine(OpenDetails(gameDetails));
			}
			GUILayout.Label("", "glCreateTriangle");
		}
		else
		{
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("connecting to Muse...", "bigText");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.FlexibleSpace();
		}
		
		GUILayout.EndVertical();
	}
		
	public virtual void DrawPlayer(MultiplayerPlayer p)
	{			
		
		GUILayout.BeginHorizontal("giPlayerBox", GUILayout.Height(42));
		
		GUILayout.Label("" + p.playerNumber);
		
		GUILayout.Label(p.icon, "giPlayerIcon");
		
		GUILayout.Label(p.User.Name, "giPlayerName");

		if (p.Id == mgr.Player.Id)
		{
			GUI.color = new Color(0.57f, 0.57f, 0.57f, 0.57f);
			GUILayout.Label(" (YOU)", "giPlayerName");
			GUI.color = Color.white;
		}
		
		if (mgr.Lobby != null && p.Id == mgr.Lobby.ownerId)
		{
			GUI.color = new Color(0.57f, 0.57f, 0.57f, 0.57f);
			GUILayout.Label(" (HOST)", "giPlayerName");
			GUI.color = Color.white;
		}

		GUILayout.FlexibleSpace();
		if (p.Id == mgr.Player.Id)
		{
			if (GUILayout.Button("Leave", "giLeaveKick", GUILayout.ExpandWidth(false)))
			{
				if (MenuSounds.Instance)
					MenuSounds.Instance.PlaySmallClick();
					
				mgr.LeaveLobby();
			}
		} 
		else if (mgr.IsGameOwner && !mgr.Lobby.isQuick && p.Id != mgr.Player.Id && GUILayout.Button("kick", "giLeaveKick", GUILayout.ExpandWidth(false))) 
		{
			MenuSounds.Instance.PlaySmallClick();
			mgr.KickUser (p.Id, KickReason.Host);
		}
		GUILayout.EndHorizontal();
	}
	
	public virtual void DrawMatchBlock()
	{
		GUILayout.Label("", "giBackground", GUILayout.ExpandHeight(true), GUILayout.ExpandWidth(true));
			
		GUILayout.BeginHorizontal();
		
		DrawMapSelector();
		if (mgr.IsInLobby)
		{
			// The first match wins: the loading text, then quick-game status, then the owner's
			// Start button, then the waiting status for other players.
			if (loading)
			{
				GUILayout.Label(loadingText);
			}
			else if (mgr.Lobby.isQuick)
			{
				GUILayout.BeginVertical();
				GUILayout.BeginHorizontal();
				
				GUILayout.FlexibleSpace();
				GUILayout.Label("Game Status");
				GUILayout.FlexibleSpace();
				
				GUILayout.EndHorizontal();
				
				GUILayout.Label("", "LoadingBar", GUILayout.Width(320));
				// At 100 points the overlay fills the 320-pixel bar. Nothing clamps the score, so
				// the width follows it directly.
				GUILayout.Label("", "OverLoadingBar", GUILayout.Width(3.2F * LobbyProgress));	
				
				if (mgr.StartTimerRemaining > 0)
				{		
					GUILayout.BeginHorizontal();
					GUILayout.FlexibleSpace();
					// Floors the countdown, so 7.8 seconds remaining shows "starts in 7 seconds".
					GUILayout.Label("starts in " + Mathf.FloorToInt(mgr.StartTimerRemaining) + " seconds", "StatusInfoText");
					GUILayout.EndHorizontal();
				}
				else
				{
					GUILayout.Label("Waiting for players");
				}
	
				GUILayout.EndVertical();
			}
			else if (mgr.IsGameOwner)
		    {
				GUILayout.FlexibleSpace();
				
				// Start is only clickable while connected, with every player ready, enough
				// players, and no game started.
				GUI.enabled = (mgr.IsConnected && mgr.AllReady && mgr.HasMinimumPlayers && !mgr.AnyStarted);
			    if (GUILayout.Button("Start!", "StartButton"))
				{	
					if (MenuSounds.Instance)
						MenuSounds.Instance.PlaySmallClick();
					
					mgr.StartGame();	
					StartCoroutine(LevelLoading());
				}
				GUI.enabled = true;
		    }
		    else if (mgr.IsInLobby)
		    {
		        GUILayout.BeginVertical();
		        
				GUILayout.BeginHorizontal();
				
				GUILayout.FlexibleSpace();
				GUILayout.Label("Game Status");
				GUILayout.FlexibleSpace();
				
				GUILayout.EndHorizontal();
				
				GUILayout.Label("", "LoadingBar", GUILayout.Width(320));
				GUILayout.Label("", "OverLoadingBar", GUILayout.Width(3.2F * LobbyProgress));
				
				GUILayout.BeginHorizontal();
				
				GUILayout.FlexibleSpace();
		        if (!mgr.GameStarted)
				    GUILayout.Label("waiting for host to start...", "StatusInfoText");
		        else
				    GUILayout.Label(loadingText, "StatusInfoText");
				
				GUILayout.EndHorizontal();
				
				GUILayout.EndVertical();
		    }
		}
		
		GUILayout.EndHorizontal();
	}
	
	public virtual void DrawMapSelector()
	{
		if (levelContent.Length > 1 && mgr.IsInLobby)
		{
		}
	}
	
	public virtual void DrawDetailsBlock()
	{
		if (mgr.IsInLobby)
		{
			GUILayout.Label("Game Mode", "CreateSubHeading");
			GUILayout.BeginVertical("CreateBackground");
			if (mgr.Lobby.isQuick)
			{	
				GUILayout.Label("Quick game");
				if (mgr.StartTimerRemaining > 0)
				{		
					GUILayout.BeginHorizontal();
					GUILayout.FlexibleSpace();
					GUILayout.Label("starts in " + Mathf.FloorToInt(mgr.StartTimerRemaining) + " seconds");
					GUILayout.EndHorizontal();
				}
				else if (mgr.HasMinimumPlayers)
				{
					GUILayout.Label("Loading level...");
				}
				else
				{
					GUILayout.Label("Waiting for players");
				}
			}
			else
			{
			
				bool privateGame;
				// Anyone can click the toggle, but only the owner's change is written and pushed.
				// Other players' clicks disappear on the next frame.
				privateGame = GUILayout.Toggle(mgr.Lobby.isPrivate, "Private game");
				
				if (mgr.IsGameOwner && (privateGame != mgr.Lobby.isPrivate))
				{
					mgr.Lobby.isPrivate = privateGame;
					
					mgr.UpdateLobbyState();
				}
			}
			GUILayout.EndVertical();	
			
			// Lets other code draw extra controls for the current lobby inside this panel.
			if (gameDetailsCallback != null)
			{
				GUILayout.BeginVertical();
				gameDetailsCallback(mgr.Lobby);
				GUILayout.EndVertical();
			}
						
			GUILayout.Label("Map Selection", "CreateSubHeading");
			levelScroll = GUILayout.BeginScrollView(levelScroll);
			GUILayout.BeginVertical("CreateBackground");
			
			

			
			if (mgr.IsGameOwner && !mgr.Lobby.isQuick)
			{
				// Starts from the lobby's level, so with no click the check below finds no change.
				int newSelection = mgr.Lobby.level;
				
				if (levelContent.Length > 1) 
				{
					for (int i = 0; i < levelContent.Length; i++)
					{
						// Lays out the map tiles three to a row; the last tile closes a short row.
						if (i % 3 == 0)
						{
							GUILayout.BeginHorizontal(GUILayout.Height(98));
						}
	
						GUI.enabled = mgr.availableLevels[i].enabled;
						// A toggle returns true for the current tile and for a newly clicked one.
						// Because newSelection updates as the loop runs, the clicked tile wins.
						// For example, with the current level 1 and tile 4 clicked, tile 1 matches
						// newSelection, and tile 4 then sets it to 4.
						bool selected = GUILayout.Toggle(newSelection == i, levelContent[i], "select");
						if (selected && newSelection != i) 
						{
							newSelection = i;	
						}
						
						// For example, with 7 levels, rows open at 0, 3 and 6 and close at 2, 5
						// and 6.
						if (i % 3 == 2 || i == levelContent.Length - 1) 
						{
							GUILayout.EndHorizontal();
						}
					}
				}
									
				if (newSelection != mgr.Lobby.level) 
				{	
					if (mgr.availableLevels[newSelection].enabled)
					{
						mapSelData.selected = newSelection;
						mgr.SetLevel(newSelection);
					} else {
						// A disabled level can't be chosen, so the selection goes back to the
						// lobby's level.
						int lobbyLevel = mgr.Lobby.level;
						mapSelData.selected = lobbyLevel;
						newSelection = lobbyLevel;
					}
					// Rebuilds the images so the lit tile follows the new selection.
					BuildLevelGuiContents();
				}
				GUI.enabled = true;
			}
			else if (mgr.Lobby != null)
			{
				// Non-owners and quick games only see the chosen map.
				GUILayout.Label(levelContent[mgr.Lobby.level]);
			}
			GUILayout.EndVertical();
			GUILayout.EndScrollView();

			GUILayout.EndVertical();
		}
	}
	
	/// <summary>
	/// Signature for gameDetailsCallback, which receives the current lobby while the details panel
	/// draws.
	/// </summary>
	public delegate void GameDetailsDelegate(MultiplayerLobby game);
}
