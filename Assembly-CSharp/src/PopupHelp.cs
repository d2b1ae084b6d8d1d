/*
 * Shows help either as a one-page tip image that fades and slides in from the right, or as a
 * tutorial window with several pages. One singleton component does both and stays disabled until
 * an event handler enables it. The handlers store the key in showing and the mode in
 * tutorialNumber. OnGUI then draws the matching window, and Update dismisses tips on a click and
 * advances the fade.
 */
using UnityEngine;
using System.Collections;

/// <summary> 
/// Class    : PopupHelp
/// Inherits : MonoBehaviour
/// Summary  : This is a singleton class for providing help windows when mouse hovers over GUI items, if help files exist. 
///
/// </summary>
public class PopupHelp : MonoBehaviour {

  public static PopupHelp Instance;

  public string gameName;
  public string showing;

  public Rect helpWindow;

  public AudioClip openTipSound;

/// <summary>
/// Disabling here keeps OnGUI and Update from running until a handler sets enabled. Tips default to
/// on when no preference is stored.
/// </summary>
public void Awake() {
  Instance = this;
  helpWindow.x = (Screen.width - helpWindow.width) / 2;
  
  showTipsEnabled = PlayerPrefs.GetInt("HelpShowTips",1) > 0;

  this.enabled = false;
}

  /// <summary>
  /// Static, so a one-time tip stays suppressed for the rest of the run even if this component is
  /// recreated.
  /// </summary>
  static Hashtable onetimers = new Hashtable();

  private int winId;

  private bool showTipsEnabled;
  public bool ShowTips {
    get {
       return showTipsEnabled;
    }
    set {
      showTipsEnabled = value;
      PlayerPrefs.SetInt("HelpShowTips", showTipsEnabled ? 1 : 0);
    }
  }

  public static bool ShowingTip {
    get {
      return Instance != null && Instance.showing != "";
    }
  }

int tutorialNumber = 0;

  float fade = 0;

  float startFadingAt;

public void OnGUI() {
  GUI.skin = WinSettings.PrimarySkin;
  if (showing != null && showing != "") {
      if (tutorialNumber > 0) {
        GUI.Window(winId,helpWindow,TutorialWindow,"");      
      } else {
        Color c = new Color(1,1,1,fade);
        GUI.color = c;
        GUI.Window(winId,helpWindow,HelpWindow,"","label");
      } 
      GUI.BringWindowToFront(winId);
  }
}

  public void ClearHelp() {
    showing = "";
  }

  /// <summary>
  /// Called on OnClearGame event.
  /// </summary>  
  public void OnClearGame() {
    showing = "";
  }


public void Update() {

    // Any Fire1 press dismisses a tip (a tutorial's pages are clicked through with its buttons),
    // relocks the cursor and disables the component until the next event.
    if (showing.Length != 0 && tutorialNumber == 0 && Input.GetButtonDown("Fire1")) {
      showing = "";
      Screen.lockCursor = true;
      this.enabled = false;
    } else if (showing.Length != 0 && fade < 1) {
	    // Five times the elapsed seconds, so a tip is fully opaque 0.2 seconds after opening; at
	    // 0.1 seconds fade is 0.5.
	    fade = (Time.realtimeSinceStartup - startFadingAt) * 5;
    }
}

public void HelpWindow(int id) {

  Texture2D tipImage = Images.Get(showing);
  
  // Flush with the right edge once fade reaches 1 and 100 pixels further right at fade 0; at fade
  // 0.5 the offset is 50 pixels.
  helpWindow.x = Screen.width - tipImage.width + MathLib.Clamp01(1-fade) * 100;
  helpWindow.y = (Screen.height - tipImage.height) * 0.5f;
  
  helpWindow.width = tipImage.width;
  helpWindow.height = tipImage.height;

  Rect imgRect = new Rect (0,0,tipImage.width,tipImage.height);
  GUI.DrawTexture(imgRect,tipImage);

  if (Strings.IsString(showing)) {
    GUILayout.Label(Strings.Get(showing));
  }


  if (showing.StartsWith("Repair")) {
    Rect closer = new Rect(255,375,80,45);
    if (GUI.Button(closer,"","CloseHelp")) {
      showing = "";
      Screen.lockCursor = true;
      this.enabled = false;
    }  
  }
}

public void TutorialWindow(int id) {  
  GUILayout.BeginHorizontal();
  GUILayout.Label(Images.Get(showing+tutorialNumber));
  GUILayout.Space(10);

  GUILayout.Label(Strings.Get(showing+tutorialNumber));

  GUILayout.EndHorizontal();
  string next = showing + (tutorialNumber+1);
  // Page n uses key showing+n for image and text. Next shows while the lookup for the following
  // page returns something other than its own key; otherwise the page shows Close.
  if (Strings.Get(next) != next) {   
    if (GUILayout.Button("Next")) {
      tutorialNumber++;
    }
  } else {
    if (GUILayout.Button("Close")) {
      tutorialNumber=0;
      showing="";
    }
  }
}  

/// <summary>
/// Called on OnTutorialEvent event.
/// </summary> 
public void OnTutorialEvent(string show) {
  // A tutorial starts only if its first page text exists, and unlike tips it ignores ShowTips.
  if (Strings.IsString(show+"1")) {    
    showing = show;
    this.enabled = true;
    tutorialNumber = 1;
  }
}

/// <summary>
/// Called on OnHelpEvent event.
/// </summary> 
public void OnHelpEvent(string show) {
  if (ShowTips && Strings.IsString(show)) {
    showing = show;
    this.enabled = true;
    tutorialNumber = 0;
  }
}

/// <summary>
/// Called on OnOnetimeHelpEvent event.
/// </summary> 
public void OnOnetimeHelpEvent(string show) {
  if (ShowTips) {
    if (Strings.IsString(show) || Images.IsImage(show)) {
      // Each key opens at most once; the cursor is unlocked so the tip can be clicked away, and
      // the fade restarts.
      if (!onetimers.ContainsKey(show)) { 
	fade = 0;      
	startFadingAt = Time.realtimeSinceStartup;
        Screen.lockCursor = false;
        if (openTipSound != null) {
          AudioSource.PlayClipAtPoint(openTipSound,Vector3.zero);     
        }
        showing = show;
        onetimers[show] = true;
        tutorialNumber=0;
        this.enabled = true;
      }
    }
  }
}
}
