/*
 * Draws the in-mission overlay windows: the pause screen, a connection panel for network games,
 * and the end-of-mission results screen with its upgrade choice, stats and scores. Update decides
 * each frame which windows are open and resizes them, and OnGUI draws them through the callbacks
 * that Awake assigns to each MuseWindow. Start caches the skin styles and builds the upgrade
 * button contents that the draw methods read. DrawUpgradeBlock keeps the chosen upgrade in two
 * index fields, and SaveAndReturn reads those fields to record the upgrade and unlock the level in
 * Campaign before loading the next scene. In network games a rejection event for the local player
 * shows an alert that leads back to the lobby.
 */
using UnityEngine;

public class IcarusGameWindows : MonoBehaviour {
    private MuseWindow pauseWindow;

    private MuseWindow endWindow;

    private MuseWindow connectionError;

    private GUIContent[] upgradeButtons1;
    private GUIContent[] upgradeButtons2;

    /// <summary>
    /// Index into upgradeButtons1 and MissionManager upgrades1 of the chosen level 1 upgrade, or -1
    /// for none. DrawUpgradeBlock keeps at most one of the two selections at or above 0.
    /// </summary>
    private int selectedUpgrade1 = -1;
    private int selectedUpgrade2 = -1;

    public Texture2D armorIcon;
    public Texture2D selectionGlow;

    /// <summary>
    /// Seconds since MissionComplete became true. It only grows while the end window is up, and it
    /// drives the automatic return to the lobby in network games.
    /// </summary>
    private float returnTimer = 0.0f;
    /// <summary>
    /// Delay in seconds after mission completion before a network game loads the lobby on its own.
    /// </summary>
    private static float exitMultiplayerAfter = 15.0f;
    private static float hostExitMultiplayerAfter = 14.0f;


    #region Styles
    private GUIStyle styleScoreTextBlackSm;
    private GUIStyle styleScoreTextRed;
    private GUIStyle styleScoreTextWhite;
    private GUIStyle styleScoreTextBlack;
    private GUIStyle styleScoreTextWhiteLg;
    private GUIStyle styleScoreTextGiantWhite;
    private GUIStyle styleConnectionInfo;
    private GUIStyle styleConnectionError;
    private GUIStyle stylePlayerConnectionStatus;
    #endregion

    /// <summary>
    /// Creates the three windows with default rects. The pause and end windows are later stretched
    /// to the screen size every frame in Update, and the connection window's height is set each
    /// time it is opened.
    /// </summary>
    public IcarusGameWindows(){
        pauseWindow = new MuseWindow( new Rect( 0, 0, 840, 480  ));
        endWindow = new MuseWindow( new Rect( 0, 0, 840, 480 )); 
        connectionError = new MuseWindow( new Rect( 0, 0, 300, 80 ));
    }

    /// <summary>
    /// Binds each window to its draw callback. The pause and connection windows start closed. The
    /// end window is left as constructed, and OnGUI draws it only after the mission is complete.
    /// </summary>
    void Awake(){
        returnTimer = 0;
        
        pauseWindow.Function = PauseWindow;
        pauseWindow.Close();

        endWindow.Function = EndWindow;

        connectionError.Function = ConnectionWarning;
        connectionError.Close();

        // Placement modes for the connection panel. Update calls UpdatePosition while the panel is
        // open once the mission has started.
        connectionError.Horizontal = MuseWindow.Position.Maximum;
        connectionError.Vertical = MuseWindow.Position.Fixed;
    }

    /// <summary>
    /// Looks up styles by name in the primary skin once, so the per-frame GUI code does not repeat
    /// the string lookups. Some draw calls still pass style names directly.
    /// </summary>
    void CacheStyles(){
        styleScoreTextBlackSm = WinSettings.PrimarySkin.GetStyle( "ScoreTextBlackSm" );
        styleScoreTextRed = WinSettings.PrimarySkin.GetStyle( "ScoreTextRed" );
        styleScoreTextWhite = WinSettings.PrimarySkin.GetStyle( "ScoreTextWhite" );
        styleScoreTextBlack = WinSettings.PrimarySkin.GetStyle( "ScoreTextBlack" );
        styleScoreTextWhiteLg = WinSettings.PrimarySkin.GetStyle( "ScoreTextWhiteLg" );
        styleScoreTextGiantWhite = WinSettings.PrimarySkin.GetStyle( "ScoreTextGiantWhite" );
        styleConnectionInfo = WinSettings.PrimarySkin.GetStyle( "ConnectionInfo" );
        styleConnectionError = WinSettings.PrimarySkin.GetStyle( "ConnectionError" );
        stylePlayerConnectionStatus = WinSettings.PrimarySkin.GetStyle( "PlayerConnectionStatus" );
    }

    /// <summary>
    /// CacheStyles and BuildUpgradeButtons must run before the first OnGUI, because the draw
    /// callbacks read the cached styles and button arrays.
    /// </summary>
    public void Start(){
        CacheStyles();
        BuildUpgradeButtons();

        if(MultiplayerGame.IsNetworkGame){
            MultiplayerManager.instance.PlayerRejected += OnPlayerRejected;
        }
    }

    /// <summary>
    /// Unsubscribes whenever the manager still exists, even if Start never subscribed. Removing a
    /// handler that was never added is a no-op for C# events.
    /// </summary>
    void OnDestroy(){
        if(MultiplayerManager.instance != null){
            MultiplayerManager.instance.PlayerRejected -= OnPlayerRejected;
        }
    }

    void OnPlayerRejected(object src, PlayerEventArgs args){
        // The implicit bool check on this skips the alert if this component has already been
        // destroyed.
        if(this && args.Player == MultiplayerGame.Current.LocalPlayer){
            // The Leave button routes through the same handler as leaving from the pause menu.
            ModalConfirmation.Alert("You have been disconnected.","Leave",OnConfirmedMultiplayerMenu);
        }
    }

    /// <summary>
    /// A completed mission counts as open because OnGUI draws the end window whenever
    /// MissionComplete is true.
    /// </summary>
    public bool IsAnyOpen(){
        return pauseWindow.IsOpen || 
            ( MissionManager.Instance != null && MissionManager.Instance.MissionComplete ) || 
            connectionError.IsOpen;
    }
    
    public void Update(){
        // The end window tracks the current screen size, and the return timer uses scaled
        // deltaTime, so it does not advance while Time.timeScale is 0.
        if( MissionManager.Instance != null && MissionManager.Instance.MissionComplete){
            endWindow.windowRect.width = Screen.width;
            endWindow.windowRect.height = Screen.height;

            returnTimer += Time.deltaTime;
        }
        if( MultiplayerGame.IsNetworkGame){
            // Network games assume MissionManager.Instance exists here. Before the mission starts,
            // the panel lists player readiness, which is why it is opened taller (150) than the
            // lag-only version (80).
            if(!MissionManager.Instance.MissionStarted){
                // Waiting to connect
                if(!connectionError.IsOpen){
                    connectionError.windowRect.height = 150;
                    connectionError.Open();
                }
            }else{
                // Hysteresis on the TCP ping: the panel opens above 2500 and closes only once the
                // ping is under 1500 with no host lag. For example, a ping of 2000 leaves the
                // panel in whatever state it already has.
                if(connectionError.IsOpen){
                    connectionError.UpdatePosition();
                    if( NetworkObjectManager.Instance.TcpPingDelay < 1500 && !MissionManager.Instance.MissionLag ){
                        connectionError.Close();
                    }
                }else{
                    if(NetworkObjectManager.Instance.TcpPingDelay > 2500 || MissionManager.Instance.MissionLag){
                        connectionError.windowRect.height = 80;
                        connectionError.Open();
                    }
                }
            }
            // With a 15 second exit delay, a network game loads the lobby on the first frame after
            // returnTimer passes 15.
            if( MissionManager.Instance.MissionComplete && returnTimer > exitMultiplayerAfter){
                Application.LoadLevel("lobby");
            }
        }
        if( pauseWindow.IsOpen ){
            pauseWindow.windowRect.width = Screen.width;
            pauseWindow.windowRect.height = Screen.height;
        } else if( SpriteHUD.Instance.hudActive && Input.GetMouseButtonDown(0) ){
            Screen.lockCursor = true;
        }
    }

    /// <summary>
    /// Draw callback for the connection panel. Flexible space at both ends centres the content
    /// vertically in whatever height Update gave the window.
    /// </summary>
    public void ConnectionWarning(int id){
        GUILayout.FlexibleSpace();
        if(MissionManager.Instance && !MissionManager.Instance.MissionStarted){
            MultiplayerPlayer p;
            MultiplayerPlayer[] pl = MultiplayerGame.Current.Players;
            // One row per player in MultiplayerGame.Current.Players, tinted green for started
            // players and yellow otherwise. GUI.color is reset to white after each row so the tint
            // does not carry over to later labels.
            for(int i=0; i<pl.Length; i++ ){
                p = pl[i];
                GUILayout.BeginHorizontal();
                    GUILayout.Space(25);
                    GUILayout.Label( p.User.Name + ":", stylePlayerConnectionStatus, GUILayout.Width(200) );
                    if(p.started){
                        GUI.color = Color.green;
                        GUILayout.Label(" OK", stylePlayerConnectionStatus, GUILayout.Width(50) );
                    } else {
                        GUI.color = Color.yellow;
                        GUILayout.Label(" WAITING", stylePlayerConnectionStatus, GUILayout.Width(50) );
                    }
                    GUI.color = Color.white;
                GUILayout.EndHorizontal();
            }   
            
        }
        // Only one warning shows. A TCP ping above 1500 takes precedence over the host lag flag.
        if( NetworkObjectManager.Instance.TcpPingDelay > 1500 ){
            GUILayout.Label("Possible lag detected", styleConnectionError);
        } else if( MissionManager.Instance.MissionLag ){
            GUILayout.Label( "Host is lagging", styleConnectionError);
        }
        
        GUILayout.Label("Press 'Esc' to leave", styleConnectionInfo);
        GUILayout.FlexibleSpace();
    }

    /// <summary>
    /// Draw callback for the pause window. Everything is wrapped in flexible spaces on both axes to
    /// centre the block in the full-screen window.
    /// </summary>
    public void PauseWindow(int id){
        bool didSelectButton = false;
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
            GUILayout.BeginVertical();
            GUILayout.FlexibleSpace();
                // The "Paused" heading appears only while Time.timeScale is below 1, so the same
                // window can be open without that heading.
                if(Time.timeScale < 1){
                    GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    GUILayout.Label( "Paused", styleScoreTextGiantWhite );
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                    
                    // Don't show pause instructions while showing tips
                    if(!PopupHelp.ShowingTip){
                        GUILayout.BeginHorizontal();
                        GUILayout.FlexibleSpace();
                        GUILayout.Label( "(Press Esc to pause)", styleScoreTextWhite);
                        GUILayout.FlexibleSpace();
                        GUILayout.EndHorizontal();
                    }
                }
                GUILayout.Space(25);
                GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    GUILayout.Label("* Click to continue *", styleScoreTextWhiteLg);
                    GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.Space(25);
                // While PopupHelp is showing a tip, the leave and restart buttons are hidden, and
                // the window only offers click-to-continue.
                if(!PopupHelp.ShowingTip){
                    GUILayout.BeginHorizontal();
                        GUILayout.FlexibleSpace();
                        // Network games only get a leave option. Single-player gets Return to Menu
                        // plus Restart Level, and both ask for or apply Time.timeScale = 1 before
                        // loading.
                        if( MultiplayerGame.IsNetworkGame ){
                            if( GUILayout.Button("Leave this game")){
                                didSelectButton = true;
                                ModalConfirmation.Confirm( "Are you sure you want to leave?", "Leave", "Stay", OnConfirmedMultiplayerMenu);
                            }
                        }else if( GUILayout.Button("Return to Menu", GUILayout.Width(230)) ){
                            didSelectButton = true;
                            ModalConfirmation.Confirm( "Are you sure you want to leave?", "Leave", "Stay", OnConfirmedMenu);
                        }
                        GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                        GUILayout.FlexibleSpace();
                        if( !MultiplayerGame.IsNetworkGame && GUILayout.Button("Restart Level", GUILayout.Width(230))){ 
                            didSelectButton = true;
                            Time.timeScale = 1;
                            Application.LoadLevel( Application.loadedLevelName );
                        }
                        GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                }
                GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        // An invisible full-window button catches any click and relocks the cursor. It is drawn
        // after the layout buttons, and IMGUI gives a mouse-down to the first control that uses
        // it, so those buttons keep their own clicks.
        Rect bounds = new Rect( 0,0,pauseWindow.windowRect.width, pauseWindow.windowRect.height );
        if(GUI.Button(bounds,"","label")){
            Screen.lockCursor = true;
        }


        // Ping readouts are pinned to the top-right corner. The UDP value is shown only while the
        // client has not requested fallback.
        if(MultiplayerGame.IsNetworkGame){
            if(!MultiplayerManager.instance.events.Client.RequestedFallback){
                Rect r = new Rect( Screen.width - 96,0,96,24 );
                GUI.Label(r, "udp: "+(NetworkObjectManager.Instance.UdpPingDelay).ToString(),"ConnectionInfo");
            }
            Rect r2 = new Rect( Screen.width - 96,24,96,24 );
            GUI.Label(r2, "tcp: "+(NetworkObjectManager.Instance.TcpPingDelay).ToString(),"ConnectionInfo");
        }
    }
    
    /// <summary>
    /// Time.timeScale survives scene loads, so it is set back to 1 before the menu loads from a
    /// paused state.
    /// </summary>
    public void OnConfirmedMenu(bool confirmed){
        if(confirmed){
            Time.timeScale = 1;
            Application.LoadLevel("menu");
        }
    }

    /// <summary>
    /// Leaves the multiplayer session when one exists, then always loads the lobby.
    /// </summary>
    public void OnConfirmedMultiplayerMenu(bool confirmed){
        if(confirmed){
            if( MultiplayerGame.Current != null ){
                MultiplayerGame.Current.LeaveGame();
            }
            Application.LoadLevel("lobby");
        }
    }

    /// <summary>
    /// Sets the shared skin before any window draws. The end window is drawn only after completion,
    /// so IsAnyOpen mirrors this condition.
    /// </summary>
    void OnGUI(){
        GUI.skin = WinSettings.PrimarySkin;
        pauseWindow.Draw();
        connectionError.Draw();
        if( MissionManager.Instance != null && MissionManager.Instance.MissionComplete ){
            endWindow.Draw();
        }
    }

    /// <summary>
    /// Opens or closes the pause window to match the pause state passed in.
    /// </summary>
    public void DidPause(bool pause){
        if(pause){
            pauseWindow.Open();
        }else{
            pauseWindow.Close();
        }
    }

    /// <summary>
    /// Draw callback for the results screen. It has two headers: distance scoring, or no mission
    /// manager, shows perished or survived, and other modes show the distance reached. The upgrade,
    /// stats, score and navigation blocks are then added below.
    /// </summary>
    public void EndWindow( int id ){
        if( MissionManager.Instance == null || MissionManager.Instance.Level.scoringMode == ScoringMode.Distance ){

            Rect bounds = new Rect( 10, 10, 840, 120 );
            GUILayout.BeginArea( bounds );
                GUILayout.BeginHorizontal();
                // In the distance header, survival adds the cargo trade hint only in
                // single-player, matching where DrawUpgradeBlock is shown.
                if( !MissionManager.Instance.DestinationReached ){
                    GUILayout.Label( "You Perished",styleScoreTextGiantWhite, GUILayout.ExpandWidth(true) );
                }else{
                    GUILayout.BeginVertical();
                        GUILayout.Label( "You Survived", styleScoreTextGiantWhite, GUILayout.ExpandWidth(true) );
                        GUILayout.BeginHorizontal();
                            GUILayout.Space(32);
                            if( !MultiplayerGame.IsNetworkGame ){
                                GUILayout.Label("Trade your cargo for one of the following ship upgrades:", styleScoreTextWhite, GUILayout.MaxWidth(350) );
                            }
                        GUILayout.EndHorizontal();
                    GUILayout.EndVertical();
                }
                GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }else{
            Rect bounds = new Rect( 0, 0, 840, Screen.height * 0.5f );
            GUILayout.BeginArea( bounds );
            GUILayout.BeginVertical();
                GUILayout.Label( NumberString(MissionManager.Instance.distanceTraveled)+" meters", "BreachPerished", GUILayout.ExpandWidth(false) );
                GUILayout.Space(25);
                GUILayout.BeginHorizontal();
                    GUILayout.Label("  You survived ", styleScoreTextWhite, GUILayout.ExpandWidth(false));
                    GUILayout.Label( NumberString(MissionManager.Instance.distanceTraveled), "ScoreTextRedLg", GUILayout.ExpandWidth(false));
                    GUILayout.Label("  meters of pirates...", styleScoreTextWhite, GUILayout.ExpandWidth(false));
                GUILayout.EndHorizontal();
                GUILayout.Space(10);
                GUILayout.Label("  ...before the Icarus fell burning to earth.", styleScoreTextWhite);
            GUILayout.EndVertical();
            GUILayout.EndArea();
        }

        // Upgrades are offered only for a successful single-player run. Network games show crew
        // stats instead, and every game shows the score block.
        if( MissionManager.Instance.DestinationReached && !MultiplayerGame.IsNetworkGame ){
            DrawUpgradeBlock();
        }
        if( MultiplayerGame.IsNetworkGame ){
            DrawStatsBlock();
        } 
        DrawScoreBlock();

        // Success or any network game puts the buttons bottom-right. A failed single-player run
        // instead gets a vertical Replay / Return to map column at the left.
        if( MissionManager.Instance.DestinationReached || MultiplayerGame.IsNetworkGame ){
            Rect bounds = new Rect( Screen.width-425, Screen.height-60, 425, 60 );
            GUILayout.BeginArea( bounds );
            GUILayout.BeginHorizontal();
                if(MultiplayerGame.IsNetworkGame){
                    if(GUILayout.Button("Return to Lobby", "NextButton")){
                        Application.LoadLevel("lobby");
                    }
                } else {
                    if(GUILayout.Button("Replay level", "ReplayButton")){
                        // Replay goes through SaveAndReturn too, so a successful run still records
                        // its upgrade and unlock before the level reloads.
                        SaveAndReturn( Application.loadedLevelName );
                    }
                    if( MissionManager.Instance.DestinationReached && GUILayout.Button("Next level", "NextButton")){
                        Time.timeScale = 1; 
                        SaveAndReturn( "menu" );
                    }
                }
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }else{
            Rect bounds = new Rect( 50, 240, 300, 200 );
            GUILayout.BeginArea( bounds );
            GUILayout.BeginVertical();
            if( MultiplayerGame.IsNetworkGame ){
                if(GUILayout.Button("Return to Lobby", "NextButton")){
                    Application.LoadLevel("lobby");
                }
            }else{
                if(GUILayout.Button("Replay level", "ReplayButton")){
                    SaveAndReturn( Application.loadedLevelName );
                }
                GUILayout.Space(32);
                if(GUILayout.Button("Return to map", "NextButton")){
                    SaveAndReturn( "menu" );
                }
            }
            GUILayout.EndVertical();
            GUILayout.EndArea();
        } 
    }

    /// <summary>
    /// Builds the button contents in the same index order as MissionManager upgrades1 and
    /// upgrades2. SaveAndReturn relies on that to map a selected button back to its Upgrade. A null
    /// list or a missing MissionManager yields an empty array, so the draw loops simply show
    /// nothing.
    /// </summary>
    public void BuildUpgradeButtons(){
        if(MissionManager.Instance == null){
            upgradeButtons2 = upgradeButtons1 = new GUIContent[]{};
            return;
        }

        int i;
        if( MissionManager.Instance.upgrades1 != null ){
            upgradeButtons1 = new GUIContent[MissionManager.Instance.upgrades1.Length];
            for( i = 0; i < MissionManager.Instance.upgrades1.Length; i++ ){
                if( MissionManager.Instance.upgrades1[i].type == UpgradeType.Gun ){
                    Guns.Type gunType = MissionManager.Instance.upgrades1[i].gun;
                    // Gun buttons take a localized name keyed by "gun" plus the gun type, the
                    // count, and the gun's icon. A count of 2 ends the label with " x2".
                    upgradeButtons1[i] = new GUIContent( Strings.Get("gun"+gunType) + " x" + MissionManager.Instance.upgrades1[i].count, Guns.GunIcon[gunType] );
                }else if( MissionManager.Instance.upgrades1[i].type == UpgradeType.Armor ){
                    // Armor buttons use the armorIcon texture assigned on this component.
                    upgradeButtons1[i] = new GUIContent( "Armor", armorIcon );
                }
            }
        } else {
            upgradeButtons1 = new GUIContent[]{};
        }
        if( MissionManager.Instance.upgrades2 != null ){
            upgradeButtons2 = new GUIContent[MissionManager.Instance.upgrades2.Length];
            for( i = 0; i < MissionManager.Instance.upgrades2.Length; i++ ){
                if( MissionManager.Instance.upgrades2[i].type == UpgradeType.Gun ){
                    Guns.Type gunType = MissionManager.Instance.upgrades2[i].gun;
                    upgradeButtons2[i] = new GUIContent( Strings.Get("gun"+gunType) + " x" + MissionManager.Instance.upgrades2[i].count, Guns.GunIcon[gunType] );
                }else if( MissionManager.Instance.upgrades2[i].type == UpgradeType.Armor ){
                    upgradeButtons2[i] = new GUIContent( "Armor", armorIcon );
                }
            }
        } else {
            upgradeButtons2 = new GUIContent[]{};
        }
    }

    /// <summary>
    /// Draws the cargo summary and the two upgrade rows. It reads and writes selectedUpgrade1 and
    /// selectedUpgrade2, which SaveAndReturn consumes later.
    /// </summary>
    public void DrawUpgradeBlock(){
        // Picks a default when nothing is chosen yet. For example, 90% cargo selects the first
        // level 2 upgrade, and 60% selects the first level 1 upgrade. At 40% or less nothing is
        // preselected.
        if( selectedUpgrade1 == -1 && selectedUpgrade2 == -1 && ShipManager.Instance.cargo.PercentCargo > 0.4f ){
            if( ShipManager.Instance.cargo.PercentCargo > 0.8f){
                selectedUpgrade2 = 0;
            }else if( ShipManager.Instance.cargo.PercentCargo > 0.4f){
                selectedUpgrade1 = 0;
            }
        }

        Rect bounds = new Rect( -10, Screen.height - 375, 330, 400);
        GUILayout.BeginArea( bounds, "", "CustomizerPaper");
        GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
                GUILayout.Space(4);
                GUILayout.Label("Cargo Remaining", styleScoreTextRed);
                GUILayout.Label( ShipManager.Instance.cargo.currentCargo+"/"+ShipManager.Instance.cargo.maxCargo+" kilos", styleScoreTextBlack);
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            // The percentage is truncated, not rounded, so 0.999 cargo shows as 99%.
            GUILayout.Label( NumberStringNoDecimal(ShipManager.Instance.cargo.PercentCargo*100.0f )+"%", "ScoreTextGiantRed");
        GUILayout.EndHorizontal();
        // Level 1 toggles accept input only above 40% cargo, and level 2 toggles only above 80%
        // further down. GUI.enabled is restored to true at the end of the method.
        GUI.enabled = ShipManager.Instance.cargo.PercentCargo > 0.4f;
        GUILayout.Space(16);
        GUILayout.BeginHorizontal();
        GUILayout.Space( 16 );
        GUILayout.BeginVertical();
        // Working copies of the selections. The loops update them from the toggles, and they are
        // committed after the layout closes.
        int selection1 = selectedUpgrade1;
        int selection2 = selectedUpgrade2;
        GUILayout.Label("Upgrade Level 1", styleScoreTextRed );
        GUILayout.Label("40-80% Cargo Remaining", styleScoreTextBlack );
        GUILayout.BeginHorizontal(GUILayout.ExpandWidth(false));
        for(int i=0; i< upgradeButtons1.Length; i++ ){
            GUIContent button = upgradeButtons1[i];
            GUILayout.BeginVertical(GUILayout.ExpandWidth(false));
            // The selected toggle keeps returning true, so a click on it does not clear it. A
            // click on another toggle also returns true, and because it comes later or earlier in
            // the loop, the last true index wins.
            bool didSelect = GUILayout.Toggle(selection1 == i, button, "ScoreRewardChoice", GUILayout.ExpandWidth(false));
            if( didSelect ){
                selection1 = i;
            }
            if( selection1 == i ){
                Rect r = GUILayoutUtility.GetLastRect();
                // Pulses the glow alpha between 0.25 and 1.25 with a one-second cycle, because
                // PingPong of time times 2 over length 1 repeats every second.
                Color c = new Color( 1,1,1,(Mathf.PingPong( Time.time*2.0f, 1.0f ) + 0.25f ));
                GUI.color = c;
                    GUI.Label( r, selectionGlow, "RewardSelectedGlow");
                GUI.color = Color.white;
            }
            GUILayout.Label(button, "ScoreRewardChoiceText", GUILayout.ExpandWidth(false) );
            GUILayout.EndVertical();
        }
        GUILayout.EndHorizontal();

        GUI.enabled = ShipManager.Instance.cargo.PercentCargo > 0.8f;
        GUILayout.Label("Upgrade Level 2", styleScoreTextRed );
        GUILayout.Label("> 80% Cargo Remaining", styleScoreTextBlack );
        GUILayout.BeginHorizontal(GUILayout.ExpandWidth(false));
        for(int i=0; i< upgradeButtons2.Length; i++ ){
            GUIContent button = upgradeButtons2[i];
            GUILayout.BeginVertical(GUILayout.ExpandWidth(false));
            bool didSelect = GUILayout.Toggle(selection2 == i, button, "ScoreRewardChoice", GUILayout.ExpandWidth(false));
            if( didSelect ){
                selection2 = i;
            }
            if( selection2 == i ){
                Rect r = GUILayoutUtility.GetLastRect();
                Color c = new Color( 1,1,1,(Mathf.PingPong( Time.time*2.0f, 1.0f ) + 0.25f ));
                GUI.color = c;
                    GUI.Label( r,selectionGlow, "RewardSelectedGlow");
                GUI.color = Color.white;
            }
            GUILayout.Label(button, "ScoreRewardChoiceText", GUILayout.ExpandWidth(false) );
            GUILayout.EndVertical();
        }
        GUILayout.EndHorizontal();

        GUILayout.Space(50);
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
        GUILayout.EndArea();

        // Commits a new level 1 choice and clears level 2, or otherwise a new level 2 choice and
        // clears level 1. This keeps at most one upgrade selected, with level 1 winning if both
        // changed in the same frame.
        if( selection1 != selectedUpgrade1 && selection1 >= 0 ){
            selectedUpgrade1 = selection1;
            selectedUpgrade2 = -1;
        }else if( selection2 != selectedUpgrade2 && selection2 >= 0 ){
            selectedUpgrade2 = selection2;
            selectedUpgrade1 = -1;
        }
        GUI.enabled = true;
    }

    /// <summary>
    /// Lists each non-null entry in IcarusPlayerObject.SortedStats in its given order, with the
    /// player name, kills and repair time in seconds.
    /// </summary>
    public void DrawStatsBlock(){
        Rect bounds = new Rect( -10, Screen.height - 275, 380, 300);
        GUILayout.BeginArea( bounds, "", "CustomizerPaper");
        GUILayout.Label( "CREW PERFORMANCE", "ScoreTextRedLg", GUILayout.Width(250));
        GUILayout.BeginHorizontal();
        GUILayout.Space(5);
        GUILayout.Label( "Player", styleScoreTextBlack, GUILayout.Width(150));
        GUILayout.Space(10);
        GUILayout.Label( "Kills", styleScoreTextBlack, GUILayout.Width(75));
        GUILayout.Label( "Repairs", styleScoreTextBlack, GUILayout.Width(100));
        GUILayout.EndHorizontal();
        

        foreach(IcarusPlayerStats s in IcarusPlayerObject.SortedStats ){
            if(s != null){
                GUILayout.BeginHorizontal();
                    GUILayout.Space(5);
                    GUILayout.Label(s.player.User.Name, styleScoreTextRed, GUILayout.Width(150));
                    GUILayout.Space(10);
                    GUILayout.Label(s.kills.ToString(), styleScoreTextBlackSm, GUILayout.Width(75));
                    GUILayout.Label(s.repairTime+" sec", styleScoreTextBlackSm, GUILayout.Width(100));
                GUILayout.EndHorizontal();
            }
        }
        GUILayout.EndArea();
    }

    /// <summary>
    /// Draws the score table in the top-right corner: a cargo row, one row per enemy kind killed,
    /// kill totals, an optional time or distance row, and Scoring.FinalScore.
    /// </summary>
    public void DrawScoreBlock(){
        Rect bounds = new Rect( Screen.width-340, -10, 360, 250);
        GUILayout.BeginArea( bounds, "", "CustomizerPaper");

        GUILayout.BeginHorizontal();
        GUILayout.Label("STATS", styleScoreTextBlack, GUILayout.Width(250));
        GUILayout.Label("SCORE", styleScoreTextBlack, GUILayout.Width(75));
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Cargo remaining: ", styleScoreTextRed, GUILayout.Width(175));
        // The cargo reference is tested with Unity's implicit bool, and a plain "0" label in the
        // skin's default style is shown when it is missing or destroyed.
        if(ShipManager.Instance.cargo){
            GUILayout.Label( ShipManager.Instance.cargo.currentCargo.ToString(), styleScoreTextBlack, GUILayout.Width(75));
        }else{
            GUILayout.Label( "0", GUILayout.Width(75));
        }
        GUILayout.Label( NumberStringNoDecimal(Scoring.GetCargoScore()), styleScoreTextBlackSm, GUILayout.Width(75));
        GUILayout.EndHorizontal();

        GUILayout.Label("Kills ", styleScoreTextRed);

        int nKills = 0;
        int killScore = 0;
        // Sums the kill counts and kill scores across enemy kinds. Kills of {a: 3, b: 1} give a
        // total of x4. killScore adds the value of GetKillScoreFor once per kind.
        foreach( string enemy in MissionManager.Instance.kills.Keys ){ 
            GUILayout.BeginHorizontal();
            GUILayout.Label( Strings.Get(enemy), styleScoreTextBlackSm, GUILayout.Width(175));
            GUILayout.Label( "x"+ MissionManager.Instance.kills[enemy], styleScoreTextBlackSm, GUILayout.Width(75));
            nKills += MissionManager.Instance.kills[enemy];
            GUILayout.Label( NumberStringNoDecimal(Scoring.GetKillScoreFor( enemy ) ), styleScoreTextBlackSm, GUILayout.Width(75));
            killScore += Scoring.GetKillScoreFor( enemy );
            GUILayout.EndHorizontal();
        }
        GUILayout.BeginHorizontal();
        GUILayout.Label("Total kills", styleScoreTextBlackSm, GUILayout.Width(175));
        GUILayout.Label("x"+nKills, styleScoreTextBlackSm, GUILayout.Width(75));
        GUILayout.Label( killScore.ToString(), styleScoreTextBlackSm, GUILayout.Width(75));
        GUILayout.EndHorizontal();

        // A successful distance-mode run shows time spent, and survival mode shows distance. Both
        // use GetTimeScore, and any other case shows neither row.
        if( MissionManager.Instance.DestinationReached && MissionManager.Instance.Level.scoringMode == ScoringMode.Distance ){
            GUILayout.BeginHorizontal();
            GUILayout.Label("Time spent", "ScoreTextRedSm", GUILayout.Width(175));
            GUILayout.Label( NumberString( MissionManager.Instance.missionTime ), styleScoreTextBlackSm, GUILayout.Width(75));
            GUILayout.Label( NumberStringNoDecimal(Scoring.GetTimeScore()), styleScoreTextBlackSm, GUILayout.Width(75));
            GUILayout.EndHorizontal();
        }else if(MissionManager.Instance.Level.scoringMode == ScoringMode.Survival){
            GUILayout.BeginHorizontal();
            GUILayout.Label("Distance", "ScoreTextRedSm", GUILayout.Width(175));
            GUILayout.Label( NumberString( MissionManager.Instance.distanceTraveled ), styleScoreTextBlackSm, GUILayout.Width(75));
            GUILayout.Label( NumberStringNoDecimal(Scoring.GetTimeScore()), styleScoreTextBlackSm, GUILayout.Width(75));
            GUILayout.EndHorizontal();
        }

        GUILayout.Space(15);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Total Score", styleScoreTextRed, GUILayout.Width(250));
        GUILayout.Label( Scoring.FinalScore.ToString(), styleScoreTextRed, GUILayout.Width(75));
        GUILayout.EndHorizontal();

        GUILayout.EndArea();
    }
    

    /// <summary>
    /// Only a successful run writes to Campaign. It records the chosen upgrade under the current
    /// level name, preferring a level 2 selection, adds the level to unlocked once, and saves to
    /// prefs. The requested scene is loaded either way.
    /// </summary>
    public void SaveAndReturn( string nextLevel){
        if(MissionManager.Instance.DestinationReached){
            Upgrade u = null;
            string level = Application.loadedLevelName;
            if( selectedUpgrade2 >= 0 && MissionManager.Instance.upgrades2.Length > 0){
                u = MissionManager.Instance.upgrades2[ selectedUpgrade2 ];
            } else if( selectedUpgrade1 >= 0 && MissionManager.Instance.upgrades1.Length > 0){
                u = MissionManager.Instance.upgrades1[ selectedUpgrade1 ];
            } 
            if(u != null){
                Campaign.Instance.AddUpgrade(level, u);
            }

            if(!Campaign.Instance.unlocked.Contains( Application.loadedLevelName ) )
                Campaign.Instance.unlocked.Add( Application.loadedLevelName );
            Campaign.Instance.SaveToPrefs();
        }

        Application.LoadLevel( nextLevel ); 
    }

    /// <summary>
    /// Truncates toward zero: 99.9 gives "99".
    /// </summary>
    public string NumberStringNoDecimal( float f ){
        int d = (int)f;
        return d.ToString();
    }

    /// <summary>
    /// Formats a non-negative value with two truncated decimals. For 4.0625: d = 4, r = 406 - 400 =
    /// 6, which is padded to "4.06". For 7.5: r = 50, giving "7.50".
    /// </summary>
    public string NumberString( float f ){
        int d = (int)f;
        int r = (int)(f*100.0f) - (d*100);
        string s = d+".";
        if( r < 10){
            s+= 0;
        }
        s+= r;
        return s;
    }
}
