/*
 * Runs the front-end menu as one Unity component. OnGUI draws four MuseWindow panels: main, level
 * select (the map), level splash and credits. Most moves between screens close one panel and send
 * the camera along a spline, and the callback that runs when the move ends opens the next panel.
 * Awake connects each window to its draw method and builds the unlocked list from the saved
 * campaign, and Start uses the static InCampaign flag to choose the first screen. Picking a route
 * goes either through the ship customizer or straight to OpenLevel, which shows the splash and
 * waits for a click before LoadLevel loads the scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MelbeTix;

/// <summary>
/// InCampaign and initialAwake are static, so they keep their values when the menu scene is loaded
/// again, while Instance is reassigned by each Awake.
/// </summary>
public class Menu : MonoBehaviour {
    /// <summary>
    /// Awake overwrites this with IcarusLevel.AllLevels(), so any value set in the Inspector is
    /// replaced.
    /// </summary>
    public IcarusLevel[] levels;
    public AnimationManager character;
    public SpinOnCommand wheel;
    /// <summary>
    /// Each spline is a camera path passed to cameraSpline.ChangeRoot; the code uses
    /// mainToMapSpline for main-to-map moves, and so on.
    /// </summary>
    public GameObject mainToMapSpline;
    public GameObject mapToMainSpline;
    public GameObject mapToCustomizeSpline;
    public GameObject customizeToMainSpline;
    public GameObject customizeToMapSpline;
    /// <summary>
    /// In LevelButton, newLevel tints unlocked levels not yet beaten, beatenLevel tints levels in
    /// Campaign.Instance.unlocked, and rollover tints the hovered one; lockedLevel tints the lines
    /// of levels not in unlocked.
    /// </summary>
    public Color newLevel = Color.red;
    public Color beatenLevel = Color.blue;
    public Color lockedLevel = Color.gray;
    public Color rollover = Color.green;

    public Texture2D creditsScreen;
    
    private IcarusLevel selectedLevel;
    /// <summary>
    /// All four windows start at 840x480, and Update resizes them to the screen.
    /// </summary>
    private MuseWindow levelSelect = new MuseWindow(new Rect(0,0,840,480));
    private MuseWindow levelSplash = new MuseWindow(new Rect(0,0,840,480));
    /// <summary>
    /// Set true only after FadeInSplash finishes, and cleared on the continue click, so one click
    /// starts LoadLevel only once.
    /// </summary>
    private bool allowContinue = false;
    private MuseWindow main = new MuseWindow(new Rect(0,0,840,480),"MainWindow");
    private MuseWindow credits = new MuseWindow(new Rect(0,0,840,480));
    private SplineController cameraSpline;

    private OptionsWindow controlsWindow;
    private ShipCustomizer customizer;

    /// <summary>
    /// Stays true until the first Start that is not returning to the campaign, so the level-set
    /// update in Awake and the version check run only once per process.
    /// </summary>
    private static bool initialAwake = true;
    /// <summary>
    /// False while AnimateMap slides the map in; LevelSelectWindow disables and fades the map
    /// controls until it becomes true.
    /// </summary>
    private bool showLevelButtons = false;
    /// <summary>
    /// Editor-only toggle; while it is on, clicking a route adds it to the campaign's unlocked list
    /// instead of opening it.
    /// </summary>
    private bool unlockMode = false;
    private bool breachUnlocked = false;
    /// <summary>
    /// True while LoadLobby runs; the main window disables its controls while it is set.
    /// </summary>
    private bool loading = false;
    /// <summary>
    /// -1 means no delete prompt is showing; otherwise it holds the save slot waiting for
    /// confirmation.
    /// </summary>
    private int deletionCandidate = -1;
    /// <summary>
    /// Slide-in progress of the map, from 0 up to at least 1, written by AnimateMap and read by
    /// LevelSelectWindow.
    /// </summary>
    private float mapSlide = 0;


    /// <summary>
    /// Scene names the map treats as open to play, rebuilt by BuildUnlocked whenever the campaign
    /// changes.
    /// </summary>
    public string[] unlocked;

    public static bool InCampaign;

    [HideInInspector]
    public static Menu Instance;
    /// <summary>
    /// Gates the multiplayer button; VersionTest sets it false before its request and keeps it
    /// false if the request fails.
    /// </summary>
    private bool upToDate = true;

    
    /// <summary>
    /// Filled once by CacheStyles in Start, so MainWindow does not look up styles by name on every
    /// GUI pass.
    /// </summary>
    private GUIStyle styleTitleBox;
    private GUIStyle styleTitleLogo;
    private GUIStyle styleSinglePlayer;
    private GUIStyle styleMultiPlayer;
    private GUIStyle styleBreachLock;
    private GUIStyle styleBottomBox;
    private GUIStyle styleExit;
    private GUIStyle styleOptions;
    private GUIStyle styleBuyNow;
    private GUIStyle styleCredits;
    private GUIStyle styleNotTheFuture;
    private GUIStyle styleBuildNumber;
    
    void CacheStyles()
    {
        styleTitleBox = WinSettings.PrimarySkin.GetStyle("TitleBox");
        styleTitleLogo = WinSettings.PrimarySkin.GetStyle("TitleLogo");
        styleSinglePlayer = WinSettings.PrimarySkin.GetStyle("SinglePlayer");
        styleMultiPlayer = WinSettings.PrimarySkin.GetStyle("MultiPlayer");
        styleBreachLock = WinSettings.PrimarySkin.GetStyle("BreachLock");

        styleBottomBox = WinSettings.PrimarySkin.GetStyle("BottomBox");
        styleExit = WinSettings.PrimarySkin.GetStyle("Exit");
        styleOptions = WinSettings.PrimarySkin.GetStyle("Options");
        styleBuyNow = WinSettings.PrimarySkin.GetStyle("BuyNow");
        styleCredits = WinSettings.PrimarySkin.GetStyle("Credits");
        styleNotTheFuture = WinSettings.PrimarySkin.GetStyle("NotTheFuture");

        styleBuildNumber = WinSettings.PrimarySkin.GetStyle("BuildNumber");
    }
    
    /// <summary>
    /// Campaign.LoadFromPrefs must run before BuildUnlocked, because BuildUnlocked reads
    /// Campaign.Instance.
    /// </summary>
    void Awake() {
        if (DistributionConfig.NetworkEnabled)
        {
            Debug.Log(SolraLio.Setting.BasePath);
        }
        Instance = this;
        
        // Only on the first Awake of a standalone run is the level set switched between full and
        // demo versions.
        if (initialAwake && MideRex.IsStandalone) {
            IcarusLevel.IsFullVersion = !MideRex.PlayDemo;
            IcarusLevel.UpdateLevelSet();
        }
        // A user Id of 0 or more is treated as logged in, so the purchase test runs at once.
        if (SolraLio.User != null && SolraLio.User.Id >= 0) 
            OnLoginSuccess();              

        // Read after UpdateLevelSet so that the list matches the full/demo flag set just above.
        levels = IcarusLevel.AllLevels();
        
        controlsWindow = GetComponent(typeof(OptionsWindow)) as OptionsWindow;
        customizer = GetComponent(typeof(ShipCustomizer)) as ShipCustomizer;
        cameraSpline = Camera.main.GetComponent(typeof(SplineController)) as SplineController;
       

        // Each window's Function is its draw callback, assigned before Open so that the first Draw
        // has something to call.
        levelSelect.Function = LevelSelectWindow;
        levelSplash.Function = LevelSplashWindow;
        main.Function = MainWindow;
        main.Open();
        levelSelect.Close();
        levelSplash.Close();
        credits.Function = CreditsWindow;
        credits.Close();
        // Credits open on top of the main window, which stays open, so it is layered in front.
        credits.layering = MuseWindow.Depth.Front;
        Campaign.LoadFromPrefs();
        BuildUnlocked();
    }

    private IcarusLevel hovered;

    private string hover = "";

    /// <summary>
    /// Uses this rule: every completed level is unlocked, and so are its leads, unless one of its
    /// leads is itself completed and has leads of its own. In that case only the leads that have no
    /// leads are added. Example: A is completed with leads B and C, and B leads to D. If B is not
    /// completed, both B and C are unlocked. If B is completed, the pass over A adds only C, B
    /// comes in as a completed level, and D comes in through B.
    /// </summary>
    void BuildUnlocked()
    {
        // The dictionary works as a set, so a level reached from several completed levels appears
        // only once.
        Dictionary<string, string> unl = new Dictionary<string,string>();
        unl["clearskies"] = "clearskies"; //always have clearskies
        if (Campaign.Instance != null) {
            foreach (string name in Campaign.Instance.unlocked) { //Campaign.Instance.unlocked contains sceneNames belonging to levels completed
                // An IcarusLevel is built from the scene name only so that its leads can be read.
                IcarusLevel level = new IcarusLevel(name);
                unl[level.sceneName] = level.sceneName; //add name of completed level to unl
                bool hasLeadWithLeads = false; //use boolean so that if any lead on level has multiple then call all of them
                if (level.leads != null) {
                    foreach (string lead in level.leads) {
                        IcarusLevel newLevel = new IcarusLevel(lead);
                        if ((Campaign.Instance.unlocked.Contains(lead)) && (newLevel.leads != null) && (newLevel.leads.Length > 0))
                        {
                            hasLeadWithLeads = true;
                        }
                    }
                    foreach (string lead in level.leads)
                    {
                        IcarusLevel newLevel = new IcarusLevel(lead);
                        if((!hasLeadWithLeads) || (newLevel.leads == null) || (newLevel.leads.Length == 0))
                        {
                            unl[lead] = lead; //if level has leads then add them to unl
                        }                           
                    }
                }
            }
        }
        unlocked = new List<string>(unl.Values).ToArray(); //returns values array
    }

    /// <summary>
    /// Switches to the demo level set and rebuilds unlocked; levels is not reloaded here.
    /// </summary>
    public void PlayDemoVersion() {
        IcarusLevel.IsFullVersion = false;
        IcarusLevel.UpdateLevelSet();
        BuildUnlocked();
    }
	
	/// <summary>
	/// When returning from a level with InCampaign set, the main window is skipped and the camera
	/// flies to the map, where OnMenuCamera slides the map in.
	/// </summary>
	public void Start() {
        CacheStyles();
	    if (InCampaign) {
            main.Close();
            cameraSpline.ChangeRoot(mainToMapSpline, 1.5f);
            cameraSpline.FollowSpline(OnMenuCamera);
	    }
        else if (initialAwake) {
            if (MideRex.IsStandalone && DistributionConfig.NetworkEnabled) {
                upToDate = false;
                StartCoroutine(VersionTest());
            }
            else {
                upToDate = true;
            }
            initialAwake = false;
        }
	}
    
    /// <summary>
    /// upToDate is changed only when the response has data and no error, so a failed request leaves
    /// multiplayer disabled. When the update check reports an old version, the user is asked
    /// whether to open the store page.
    /// </summary>
    IEnumerator VersionTest() {
        WWW www = StoreManager.IsFullVersionUpdated(MideRex.VersionNumber);
        Debug.Log(www.url);
        yield return www;
        if (www.data != null && www.error == null) {
            upToDate = StoreManager.ParseFullVersionUpdated(www);
            if (!upToDate) {
                ModalConfirmation.Confirm("A new version is available. \nMultiplayer will be disabled until you update.", "Download", "Later", this.ConfirmGetNewVersion);
            }
        }
    }

    private void ConfirmGetNewVersion(bool get) {
        if (get) {
            Application.OpenURL(DistributionConfig.MuseStoreUrl);
        }
    }

    /// <summary>
    /// Also runs when MuseLoginWindow.CannotConnect is set, so the purchase test is started even
    /// without a connection.
    /// </summary>
    public void OnLoginSuccess() {
        Debug.Log("OnLoginSuccess");
        if ((SolraLio.User != null && SolraLio.User.Id >= 0) || MuseLoginWindow.CannotConnect) {
            StartCoroutine(IcarusLevel.PurchaseTest());
        }
    }
    
    /// <summary>
    /// The skin is set again on every GUI pass before the windows are drawn in the order main,
    /// select, splash, credits.
    /// </summary>
    public void OnGUI() {
        GUI.skin = WinSettings.PrimarySkin;
        
        main.Draw();
        levelSelect.Draw();
        levelSplash.Draw();
        credits.Draw();
    }
    
    public void Open() {
        main.Open();
    }
    
    /// <summary>
    /// Chooses the return spline by which screen is showing: if the map is open the camera leaves
    /// from the map, otherwise it leaves from the customizer. Then it closes every other panel and
    /// reopens main.
    /// </summary>
    public void OpenMainMenu() {
        InCampaign = false;
        if (levelSelect.IsOpen) {
            cameraSpline.ChangeRoot(mapToMainSpline, 1.5f);
        }
        else {
            cameraSpline.ChangeRoot(customizeToMainSpline, 1.5f);
        }
        cameraSpline.FollowSpline();
        Camera.main.orthographic = false;
        MuseLoginWindow loginWindow = GetComponent(typeof(MuseLoginWindow)) as MuseLoginWindow;
        loginWindow.showLoginButton = true;
        controlsWindow.Close(false);
        customizer.Close();
        levelSelect.Close();
        levelSplash.Close();
        main.Open();
    }

    /// <summary>
    /// Leaves the customizer for the map; OnMenuCamera then replays the map slide-in.
    /// </summary>
    public void BackToMap() {
        cameraSpline.ChangeRoot(customizeToMapSpline, 0.5f);
        cameraSpline.FollowSpline(OnMenuCamera);
        customizer.Close();
        Camera.main.orthographic = false;
    }

    /// <summary>
    /// GUI.enabled is switched between sections: everything is disabled while loading, and
    /// multiplayer has extra conditions.
    /// </summary>
    private void MainWindow(int id) {

        Rect buildRect = new Rect(2,2,96,12);
        GUI.Label(buildRect, "build " + MideRex.BuildNumber, styleBuildNumber);
        
        // The build label is drawn before GUI.enabled is set, so it is drawn regardless of
        // loading.
        GUI.enabled = !loading;
        GUILayout.BeginHorizontal(styleTitleBox);
            GUILayout.FlexibleSpace();
            GUILayout.Space(40);
            GUILayout.Label("", styleTitleLogo);
            GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        if (GUILayout.Button("", styleSinglePlayer))
        {
            MenuSounds.Instance.PlayClick();
            main.Close();
            cameraSpline.ChangeRoot(mainToMapSpline, 1.5f);
            cameraSpline.FollowSpline(OnMenuCamera);
            MuseLoginWindow loginWindow = GetComponent(typeof(MuseLoginWindow)) as MuseLoginWindow;
            loginWindow.showLoginButton = false;
        }

        GUILayout.BeginHorizontal();
        // Multiplayer is disabled while loading, when the login window cannot connect, or when the
        // version is out of date.
        GUI.enabled = !loading && !MuseLoginWindow.CannotConnect && upToDate;
        // Because of the short-circuit, the multiplayer button is not drawn at all when the
        // network is disabled.
        if (DistributionConfig.NetworkEnabled &&
            GUILayout.Button("", styleMultiPlayer))
        {
            StartCoroutine(LoadLobby());
        }
        // Re-enables the rest of the window after the multiplayer button.
        GUI.enabled = !loading;
        GUILayout.FlexibleSpace();
        GUILayout.Label("THIS IS NOT THE FUTURE I EXPECTED...",styleNotTheFuture);
        GUILayout.EndHorizontal();
        if (MideRex.IsStandalone && Screen.height >= 512) {
            GUILayout.Space(30);
        }

        // The Breach shortcut appears only in the full version once "thebreach" is unlocked;
        // otherwise a lock image takes its place.
        if ((Array.IndexOf(unlocked, "thebreach") != -1) && IcarusLevel.IsFullVersion) {
            if (GUILayout.Button("", "Breach")) {
                MenuSounds.Instance.PlayClick();
                main.Close();
                selectedLevel = new IcarusLevel("thebreach");
                // Goes straight to the customizer, passing 0 where other moves pass 0.5 or 1.5,
                // and OnCustomizer opens it when the move ends.
                cameraSpline.ChangeRoot(mapToCustomizeSpline, 0);
                cameraSpline.FollowSpline(OnCustomizer);
            }
        }
        else {
            GUILayout.Label("", styleBreachLock);
        }

        GUILayout.FlexibleSpace();

        if (MideRex.IsStandalone) {
            if (GUILayout.Button("", styleExit))
            {
                MenuSounds.Instance.PlayClick();
                ModalConfirmation.Confirm("Are you sure you want to quit?", "Quit", "Keep Playing", this.OnQuitConfirm);
            }
            GUILayout.FlexibleSpace();
        }
        
        GUILayout.BeginHorizontal(styleBottomBox); //the empty spaces are bottom box elements

        // Because of the short-circuit, the buy button is drawn only in the demo version.
        if (!IcarusLevel.IsFullVersion && GUILayout.Button("", styleBuyNow)) {
            MenuSounds.Instance.PlaySmallClick();
            Application.OpenURL(DistributionConfig.StoreUrl);
        }

        
        GUILayout.FlexibleSpace();
        
        if (GUILayout.Button("", styleOptions)) {
            MenuSounds.Instance.PlaySmallClick();
            controlsWindow.Open();
            main.Close();
        }
        
        if (GUILayout.Button("", styleCredits)) {
            MenuSounds.Instance.PlaySmallClick();
            credits.Open();
        }
        
        GUILayout.EndHorizontal();
        
    }
    
    private void OnQuitConfirm(bool confirmed) {
        if (confirmed) {
            Application.Quit();
        }
    }

    /// <summary>
    /// A full-screen borderless button is drawn first, so any click on the credits closes them.
    /// Flexible spaces centre the credits image.
    /// </summary>
    private void CreditsWindow(int id) {
        credits.windowRect.height = Screen.height;
        credits.windowRect.width = Screen.width;
        Rect closeRect = new Rect(0,0,Screen.width,Screen.height);
        if (GUI.Button(closeRect,"","label")) {
            credits.Close();
        }
        GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
                GUILayout.BeginVertical();
                    GUILayout.FlexibleSpace();
                        GUILayout.Label(creditsScreen);
                    GUILayout.FlexibleSpace();
                GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }
    
    /// <summary>
    /// A null validation request skips the session check and goes straight to waiting for the lobby
    /// scene to stream. Otherwise the lobby is loaded only if the server accepts the session. An
    /// invalid session sends LogoutInvalidSession to this GameObject, and a connection error only
    /// logs.
    /// </summary>
    IEnumerator LoadLobby() {
        loading = true;
        WWW validationRequest = AccountManager.ValidateSession();
        if (validationRequest == null) {
            // Yields a frame at a time until the streamed lobby scene can be loaded.
            while (!Application.CanStreamedLevelBeLoaded("lobby")) {
                yield return 0;
            }
            Application.LoadLevel("lobby");    
        }
        else {
            yield return validationRequest;
            if (validationRequest.error == null) {
                Debug.Log(validationRequest.data);
                if (AccountManager.IsSessionValid(validationRequest)) {
                    while (!Application.CanStreamedLevelBeLoaded("lobby")) {
                        yield return 0;
                    }
                    Application.LoadLevel("lobby");    
                }
                else {
                    Debug.Log("invalid session");
                    SendMessage("LogoutInvalidSession");
                    
                }
                
            }
            else {
                Debug.Log("can't connect for session check");
            }
        }
        loading = false;
    }
    
    /// <summary>
    /// Called when a camera move to the map finishes.
    /// </summary>
    void OnMenuCamera() {
        StartCoroutine(AnimateMap());
    }
    
    /// <summary>
    /// Called when the move to the customizer finishes; it needs selectedLevel to be set before the
    /// move begins.
    /// </summary>
    void OnCustomizer() {
        Camera.main.orthographic = true;
        customizer.selectedLevel = selectedLevel.sceneName;
        customizer.Open();        
    }
    
    /// <summary>
    /// Waits 0.5 s, then opens the map and raises mapSlide. The level buttons stay disabled until
    /// the slide finishes.
    /// </summary>
    private IEnumerator AnimateMap() {
        showLevelButtons = false;
        yield return new WaitForSeconds(0.5f);
        levelSelect.Open();
        levelSelect.windowRect.x = 0;
        mapSlide = 0;
        // At 4 per second, mapSlide reaches 1 after about 0.25 s. showLevelButtons is only set once the
        // slide has finished.
        while (mapSlide < 1) {
            mapSlide += Time.deltaTime * 4;
            yield return 0;
        }
        showLevelButtons = true;
    }

    /// <summary>
    /// Scales the map to fit a 1920x1200 reference and anchors it to the bottom-right. Example: on
    /// a 1280x800 screen mapScale = min(0.667, 0.667) ≈ 0.667, so the map is 1000x683 at mapX = 280
    /// and mapY ≈ 117 once the slide is done.
    /// </summary>
    private void LevelSelectWindow(int id) {
        GUI.enabled = showLevelButtons;
        // During the slide-in the buttons are disabled and faded in by the same mapSlide that drives the
        // slide.
        if (!GUI.enabled) GUI.color = new Color(1,1,1,mapSlide);
        Vector2 mouse = Input.mousePosition;
        // Input.mousePosition counts y from the bottom, while GUI space counts from the top.
        mouse.y = Screen.height - mouse.y;
        float mapScale = Mathf.Min(Screen.width / 1920.0f, Screen.height / 1200.0f);
        float mapX = Screen.width - (1500)*mapScale;
        // While mapSlide rises from 0 to 1 the map slides up from half a screen below its resting place.
        // At mapSlide = 0 the offset is 0.5 * Screen.height.
        float mapY = Screen.height - (1024)*mapScale + Screen.height * MathLib.Clamp01(1 - mapSlide) * 0.5f;
        
        GUI.BeginGroup(new Rect(mapX,mapY,1500*mapScale,1024*mapScale), new GUIStyle("MapBackground"));


        // The level hovered on the last pass is drawn first, and it is drawn again after the hit
        // boxes so that it appears above the others.
        if (hovered != null) {
            LevelButton(hovered, mapScale, mapX, mapY, mouse);
        }
        
        // Locked routes are drawn first, in lockedLevel, so unlocked routes drawn later sit above
        // them.
        foreach (IcarusLevel lvl in levels) {
            if ((lvl.line != null) && Array.IndexOf(unlocked,lvl.sceneName) == -1) {
                
                GUI.color = lockedLevel;
                Rect lineRect = new Rect(lvl.linePosition.x * mapScale, lvl.linePosition.y * mapScale, lvl.line.width * mapScale, lvl.line.height * mapScale);
                GUI.Label(lineRect, lvl.line, GUIStyle.none);
            }
        }

        // The hovered level is skipped here because it is drawn last.
        foreach (IcarusLevel lvl in levels) {
            if ((lvl.line != null) && Array.IndexOf(unlocked,lvl.sceneName) >= 0) {
                
                if (lvl.sceneName == hover) {
                    hovered = lvl;
                }
                else {
                    LevelButton(lvl,mapScale, mapX, mapY, mouse);
                }
            }
        }

        // show this level on top
        foreach (IcarusLevel lvl in levels) {
            // These are unlocked routes not yet beaten. This pass follows the one above, so they
            // are drawn a second time over the beaten ones.
            if ((Array.IndexOf(unlocked,lvl.sceneName) >= 0) && (!Campaign.Instance.unlocked.Contains(lvl.sceneName)) && (lvl.line != null)) {
                if (lvl.sceneName == hover) {
                    hovered = lvl;
                }
                else {
                   LevelButton(lvl,mapScale, mapX, mapY, mouse);
                }
            }
        }

        // Invisible HoverBox buttons over each unlocked level's mapPosition carry its scene name
        // as a tooltip. Levels with zero width or height get no hit box.
        foreach (IcarusLevel lvl in levels) {
            if ((Array.IndexOf(unlocked,lvl.sceneName) >= 0) && (lvl.mapPosition.width > 0) && (lvl.mapPosition.height > 0)) {

                Rect hitRect = new Rect(lvl.mapPosition.x * mapScale, lvl.mapPosition.y * mapScale, lvl.mapPosition.width * mapScale, lvl.mapPosition.height * mapScale);
                GUI.Button(hitRect, new GUIContent("",lvl.sceneName),"HoverBox");
                // GUI.tooltip is read only during Repaint, where it gives the scene name under the
                // mouse, or an empty string, which clears hovered.
                if(Event.current.type == EventType.Repaint)
                {
                    hover = GUI.tooltip;
                    hovered = null;
                    if (hover.Length > 0) {
                        // A linear search by scene name; if names repeat, the last match wins.
                        foreach (IcarusLevel test in levels) {
                            if (test.sceneName == hover)
                            {
                                hovered = test;
                            }
                        }
                    }
                }
            }
        }
        
        if (hovered != null) {
            LevelButton(hovered, mapScale, mapX, mapY, mouse);
        }

        GUI.color = Color.white;

        if (hovered != null) {
            // The label is centred under the map at reference point (750, 1000), and its 200x40
            // size is not scaled.
            Rect diffRect = new Rect(750 * mapScale - 100, 1000 * mapScale - 30, 200, 40);
            GUI.Label(diffRect, hovered.menuName+" ("+hovered.difficulty+")","Difficulty");
        }

        GUI.EndGroup();

        Rect titleRect1 = new Rect(0,24,300,64);
        GUI.Label(titleRect1, "Select A Route", "MapTitle");

        Rect titleRect2 = new Rect(0,Screen.height * 0.175f,250,300);
       GUILayout.BeginArea(titleRect2);
            GUILayout.Label("Your Campaigns", "CampaignHeading");
                // Shows at most three campaigns. CampaignList holds save slot numbers, shown
                // one-based, and the current slot is not indented.
                for (int i = 0; i < 3; i++) {
                    if (i < Campaign.CampaignList.Count) {
                        int slot = Campaign.CampaignList[i];
                        string currentStyle = (slot == Campaign.SaveSlot)?"MapCurrentCampaign":"MapCampaign";
                        GUILayout.BeginHorizontal();
                            if (slot != Campaign.SaveSlot) GUILayout.Space(12);
                            GUILayout.BeginVertical(currentStyle);
                                GUILayout.BeginHorizontal(GUILayout.Width(175), GUILayout.Height(12));
                                GUILayout.FlexibleSpace();

                                // The X is hidden when only one campaign is left, so the last one
                                // cannot be deleted from here.
                                if ((Campaign.CampaignList.Count > 1) && GUILayout.Button("X", "CampaignClose")) {
                                     deletionCandidate = slot;   
                                }

                                GUILayout.EndHorizontal();
                                // Switching campaigns sets the slot, loads it and recalculates
                                // upgrades before BuildUnlocked reads the newly loaded
                                // Campaign.Instance.
                                if (GUILayout.Button("Campaign " + (slot+1), currentStyle+"Txt")) {
                                    MenuSounds.Instance.PlaySmallClick();
                                    Campaign.SaveSlot = slot;
                                    Campaign.LoadFromPrefs();
                                    Campaign.Instance.CalculateUpgrades();
                                    BuildUnlocked();
                                }
                            GUILayout.EndVertical();
                        GUILayout.EndHorizontal();
                    }
                }

            // The delete prompt stays under the list until Cancel or Delete puts deletionCandidate
            // back to -1.
            if (deletionCandidate >= 0) {
                GUILayout.Space(10);
                GUILayout.BeginHorizontal();
                GUILayout.Space(24);
                GUILayout.BeginVertical("CampaignDelPromptBg",GUILayout.Width(175));
                    GUILayout.Label("Are you sure you want to delete?", "CampaignDelPrompt");
                    GUILayout.BeginHorizontal();
                    if (GUILayout.Button("Cancel", "CampaignDelButton")) {
                        MenuSounds.Instance.PlaySmallClick();
                        deletionCandidate = -1;
                    }
                    GUILayout.FlexibleSpace();
                    if (GUILayout.Button("Delete", "CampaignDelButton")) {
                        MenuSounds.Instance.PlaySmallClick();
                        Campaign.DeleteCampaign(deletionCandidate);
                        deletionCandidate = -1;
                        // Rebuilt from whatever Campaign.Instance holds after the deletion.
                        BuildUnlocked();
                    }
                    GUILayout.EndHorizontal();
                GUILayout.EndVertical();
                GUILayout.EndHorizontal();
                GUILayout.Space(10);
            }

            // The add button is offered only while there are fewer than three campaigns.
            if (Campaign.CampaignList.Count < 3) {
                GUILayout.BeginHorizontal();
                GUILayout.Space(24);
                if (GUILayout.Button("+ Add A Campaign", "AddCampaign")) {
                    MenuSounds.Instance.PlaySmallClick();
                    Campaign.AddCampaign();
                    BuildUnlocked();
                }
                GUILayout.EndHorizontal();
            }
        GUILayout.EndArea();

        // The back button's hit area is sized to its text with CalcSize.
        GUIStyle backButtonStyle = new GUIStyle("MenuBack");
        GUIContent lblContent = new GUIContent("Back to Main Menu");
        Vector2 lblSize = backButtonStyle.CalcSize(lblContent);
        Rect lblHit = new Rect(5,5,lblSize.x,lblSize.y);
        
        if (GUI.Button(lblHit, lblContent, backButtonStyle)) {
            MenuSounds.Instance.PlaySmallClick();
            OpenMainMenu();
        }
        
        // Editor-only tools: reset the campaign, add the test loadout, or toggle unlockMode.
        if (Application.isEditor) {
            Rect unlockLabel = new Rect(10,420,120,24);
            GUI.Label(unlockLabel, "Cheat!");
            Rect resetHit = new Rect(10,450,90,24);
            if (GUI.Button(resetHit,"reset")) {
                MenuSounds.Instance.PlaySmallClick();
                Campaign.Reset();
                BuildUnlocked();
            }
            Rect upgradeHit = new Rect(110,450,90,24);
            if (GUI.Button(upgradeHit,"upgrade")) {
                MenuSounds.Instance.PlaySmallClick();
                Campaign.Instance.AddUpgrades("debug", Upgrade.TestLoadout);
            }
            Rect unlockHit = new Rect(210,450,90,24);
            unlockMode = GUI.Toggle(unlockHit,unlockMode,"unlock");
        }
        
    }

    /// <summary>
    /// Picks the tint in priority order: hovered, then beaten, then new. In the demo, levels
    /// outside DemoLevels are drawn at half alpha with a "Full Version" label and no button, and
    /// the method returns early without updating hover. Otherwise a clicked line either unlocks the
    /// level in unlockMode, or selects it and goes to the customizer or straight to OpenLevel.
    /// </summary>
    public void LevelButton(IcarusLevel lvl, float mapScale, float mapX, float mapY, Vector2 mouse) {
        Texture2D lineImage;
        if (hover == lvl.sceneName) {
            GUI.color = rollover;
            lineImage = lvl.lineSelect;
        }
        else if (Campaign.Instance.unlocked.Contains(lvl.sceneName)) {
            GUI.color = beatenLevel;
            lineImage = lvl.line;
        }
        else {
            GUI.color = newLevel;
            lineImage = lvl.line;
        }

        if (!IcarusLevel.IsFullVersion && !IcarusLevel.DemoLevels.Contains(lvl.sceneName)) {
            GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, 0.5f);
            Rect lineRect = new Rect(lvl.linePosition.x * mapScale, lvl.linePosition.y * mapScale, lvl.line.width * mapScale, lvl.line.height * mapScale);
            GUI.Label(lineRect, lvl.line, GUIStyle.none);
            GUI.color = Color.white;

            // Centres the 120-wide label across the line: x is the line's middle minus 60, and y
            // starts at the line's vertical middle.
            Rect fullRect = new Rect(lvl.linePosition.x * mapScale + (lvl.line.width*0.5f*mapScale)-60, lvl.linePosition.y * mapScale + lvl.line.height * mapScale * 0.5f, 120, 24);
            GUI.Label(fullRect, "Full Version", "LockedLevel");
            return;
        }

        Rect hitRect = new Rect(lvl.linePosition.x * mapScale, lvl.linePosition.y * mapScale, lvl.line.width * mapScale, lvl.line.height * mapScale);
        if (GUI.Button(hitRect, new GUIContent("",lineImage,lvl.sceneName),GUIStyle.none)) {
            MenuSounds.Instance.PlaySmallClick();
            if (unlockMode) {
                Campaign.Instance.unlocked.Add(lvl.sceneName);
                BuildUnlocked();
            }
            else {
                selectedLevel = lvl;
                if (lvl.allowCustomizer) {
                    levelSelect.Close();
                    cameraSpline.ChangeRoot(mapToCustomizeSpline, 0.5f);
                    cameraSpline.FollowSpline(OnCustomizer);
                }
                else {
                    // With no customizer step, upgrades are calculated here for the path to this
                    // level before it opens.
                    Campaign.Instance.CalculateUpgrades(Campaign.Instance.BuildPath(lvl.sceneName));
                    StartCoroutine(OpenLevel(lvl));
                }
            }
        }
        GUI.color = Color.white;
        // Same Repaint-only hover update as the map hit boxes, using the line's tooltip.
        if(Event.current.type == EventType.Repaint)
        {
            hover = GUI.tooltip;
            hovered = null;
            if (hover.Length > 0) {
                foreach (IcarusLevel test in levels) {
                    if (test.sceneName == hover)
                    {
                        hovered = test;
                    }
                }
            }
        }
    }
    
    
    /// <summary>
    /// Leaves the customizer view with a perspective camera and opens the level stored in
    /// selectedLevel.
    /// </summary>
    public void ProceedToLevel() {
        Camera.main.orthographic = false;
        cameraSpline.ChangeRoot(customizeToMapSpline, 0.5f);
        cameraSpline.FollowSpline();
        StartCoroutine(OpenLevel(selectedLevel));
    }
    
    /// <summary>
    /// Setting InCampaign makes Start return to the map the next time the menu scene loads. With a
    /// character, the wheel spin adds 0.15 s before the common 0.6 s wait. Then the splash fades
    /// in, about 1.33 s at 1.5 per second for each layer, before a click is accepted.
    /// </summary>
    IEnumerator OpenLevel(IcarusLevel lvl) {
        InCampaign = true;
        selectedLevel = lvl;
        levelSelect.Close();
        if (character) {
            character.CrossFadeAnimation("wheelspin");
            yield return new WaitForSeconds(0.15f);
            StartCoroutine(wheel.Spin());
        }
        yield return new WaitForSeconds(0.6f);
        levelSplash.Open();
        yield return StartCoroutine(FadeInSplash());
        allowContinue = true;
    }

    /// <summary>
    /// Does nothing unless the splash is open and the scene can be loaded; otherwise it fades the
    /// splash out and then loads the scene.
    /// </summary>
    IEnumerator LoadLevel(IcarusLevel lvl) {
        if (levelSplash.IsOpen && Application.CanStreamedLevelBeLoaded(lvl.sceneName)) {
            yield return StartCoroutine(FadeOutSplash());
            Application.LoadLevel(lvl.sceneName);
        }
    }
    
    /// <summary>
    /// Fades the black backdrop in fully before the image, each at 1.5 per second, so about 0.67 s
    /// each. Both values are then fixed at exactly 1.
    /// </summary>
    IEnumerator FadeInSplash() {
        splashBlack = 0;
        splashImage = 0;
        while (splashBlack <= 1) {
            splashBlack += Time.deltaTime * 1.5f;
            yield return 0;
        }
        splashBlack = 1;
        while (splashImage <= 1) {
            splashImage += Time.deltaTime * 1.5f;
            yield return 0;
        }
        splashBlack = 1;
        splashImage = 1;
    }
    
    /// <summary>
    /// Fades only the image out, at 2 per second, so about 0.5 s, and leaves the black backdrop
    /// opaque.
    /// </summary>
    IEnumerator FadeOutSplash() {
        splashImage = 1;
        splashBlack = 1;
        while (splashImage >= 0) {
            splashImage -= Time.deltaTime * 2f;
            yield return 0;
        }
        splashImage = 0;
    }

    /// <summary>
    /// Alpha values from 0 to 1, written by the fade coroutines and read by LevelSplashWindow.
    /// </summary>
    private float splashBlack;
    private float splashImage;
    
    /// <summary>
    /// Draws the splash texture stretched over the whole screen, tinted black at splashBlack alpha,
    /// as a backdrop. The same texture is drawn centred at 840x480 with splashImage alpha. Below it
    /// shows the stream progress, or a full-screen continue button once the scene can load and
    /// allowContinue is set.
    /// </summary>
    private void LevelSplashWindow(int id) {
        if (selectedLevel != null) {
            if (selectedLevel.splashScreen != null) {
                Color splashColor = new Color(0,0,0,splashBlack);
                GUI.color = splashColor;
                Rect blackRect = new Rect(0,0,Screen.width,Screen.height);
                GUI.DrawTexture(blackRect, selectedLevel.splashScreen);
                Color imgColor = new Color(1,1,1,splashImage);
                GUI.color = imgColor;
                Rect imageRect = new Rect(Screen.width * 0.5f - 420, Screen.height * 0.5f - 240, 840, 480);
                GUI.DrawTexture(imageRect, selectedLevel.splashScreen);
                GUI.color = Color.white;
            }
            Rect progressRect = new Rect(Screen.width * 0.5f - 420, Screen.height * 0.5f - 240, 840, 480);
            GUILayout.BeginArea(progressRect);
            float progress = Application.GetStreamProgressForLevel(selectedLevel.sceneName);
            GUILayout.Space(5f);
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (progress < 1.0f) {
                // Progress is shown as a whole percentage; for example 0.427 shows "42%".
                GUILayout.Label("Downloading '"+selectedLevel.menuName+"': "+(int)(progress*100)+"%");
            }
            else if (Application.CanStreamedLevelBeLoaded(selectedLevel.sceneName) && allowContinue) {
                GUILayout.Label("Click to continue", "SplashContinue");
                Rect clickCont = new Rect(0,0,Screen.width,Screen.height);
                if (GUI.Button(clickCont,"","label")) {
                    MenuSounds.Instance.PlaySmallClick();
                    allowContinue = false;
                    StartCoroutine(LoadLevel(selectedLevel));
                }
            }
            GUILayout.Space(15f);
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }
    }

    /// <summary>
    /// Only levelSplash's size is checked, but it stands for all four windows, since they are
    /// always resized together to the screen.
    /// </summary>
    public void Update() {
        if (Screen.width != levelSplash.windowRect.width || Screen.height != levelSplash.windowRect.height) { //levelSplash refers to full size window that hold screens when transitioning to level
            levelSplash.windowRect.width = Screen.width;
            levelSplash.windowRect.height = Screen.height;
            levelSelect.windowRect.width = Screen.width;
            levelSelect.windowRect.height = Screen.height;
            main.windowRect.width = Screen.width;
            main.windowRect.height = Screen.height;
            credits.windowRect.width = Screen.width;
            credits.windowRect.height = Screen.height;
        }
    }
}
