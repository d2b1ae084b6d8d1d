/*
 * Draws the in-game heads-up display with Unity's immediate-mode GUI. Awake binds each MuseWindow
 * to one of the drawing methods here and sets its anchoring. Update repositions the windows each
 * frame, and OnGUI draws either the in-flight windows or, once the mission is complete, only the
 * end-of-mission score summary. Other objects add and remove radar blips through RegisterBlip and
 * UnregisterBlip, and DidPause toggles the pause notice. The camera transform the radar needs is
 * cached in Awake if a main camera exists, or later by Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class HUD : MonoBehaviour
{
  private MuseWindow radar = new MuseWindow(new Rect(5, 0, 200, 200), "radar");
  private MuseWindow statusWindow = new MuseWindow(new Rect(0, 400, 415, 65));
  private MuseWindow distanceWindow = new MuseWindow(new Rect(190, 440, 180, 40), "graybox");
  private MuseWindow pauseWindow = new MuseWindow(new Rect(0, 0, 840, 480));
  private MuseWindow endWindow = new MuseWindow(new Rect(0, 0, 840, 480));
  private MuseWindow cargoWindow = new MuseWindow(new Rect(0, 0, 500, 24), "graybox");

  public Texture2D radarWedge;
  public Texture2D dialTexture;
  public Texture2D cargoFull;
  public Texture2D cargoEmpty;


  private List<RadarBlip> radarBlips = new List<RadarBlip>();
  /// <summary>
  /// Radar half-width minus half the 8 px blip size, so a blip at zero offset is centred in the
  /// radar.
  /// </summary>
  private int halfOffset;

  private Transform cameraT;

  private int finalScore;
  
  // Use this for initialization
  void Awake ()
  {
    // The main camera may not exist yet; Start keeps polling until it does.
    if (Camera.main) {
      cameraT = Camera.main.transform;
    }
    distanceWindow.Function = DistanceWindow;
    radar.Function = RadarWindow;
    pauseWindow.Function = PauseWindow;
    // Windows start open; the pause notice shows only between DidPause(true) and DidPause(false).
    pauseWindow.Close();
    endWindow.Function = EndWindow;
    cargoWindow.Function = CargoWindow;
    cargoWindow.Horizontal = MuseWindow.Position.Center;
    radar.Vertical = MuseWindow.Position.Maximum;
    statusWindow.Horizontal = MuseWindow.Position.Maximum;
    statusWindow.Vertical = MuseWindow.Position.Maximum;
    distanceWindow.Vertical = MuseWindow.Position.Maximum;
    statusWindow.Function = StatusWindow;
    // With the 200 px radar this is 200 / 2 - 4 = 96.
    halfOffset = (int)radar.windowRect.width / 2 - 4;
  }
  
  /// <summary>
  /// Yields one frame at a time until a main camera exists, then caches its transform. RadarWindow
  /// draws nothing while cameraT is unset.
  /// </summary>
  IEnumerator Start() {
    while (!Camera.main) {
      yield return 0;
    }
    cameraT = Camera.main.transform;
  }
  
  public void RadarWindow(int id) {
    if (cameraT) {
      // Rotates blip offsets by the camera's yaw so the radar turns with the camera.
      Quaternion rot = Quaternion.Euler(0, 0, cameraT.rotation.eulerAngles.y);
      foreach (RadarBlip blip in radarBlips) {
        if (blip != null) {
          Vector3 blipPos = 
            new Vector3((blip.Position.x - cameraT.position.x) * .05f, (blip.Position.z - cameraT.position.z) * .05f, 0);

          blipPos = rot * blipPos;

          // Compares squared length with width * height / 4, which is 10000 for a 200x200 radar, a
          // 100 px radius. Blips beyond it are skipped.
          if (blipPos.sqrMagnitude < radar.windowRect.width * radar.windowRect.height * .25f) {
            // GUI y grows downward, so y is flipped against the window height. A blip at zero
            // offset in a 200-high radar gives x = 96 and y = 200 - 96 - 8 = 96, an 8 px square
            // centred on 100.
            Rect position =
              new Rect(
                blipPos.x + halfOffset,
                radar.windowRect.height - (blipPos.y + halfOffset) - 8,
                8, 8);

            GUI.DrawTexture(position, blip.Blip);
          }
        }
      }
    }
  }
  
  public void DistanceWindow(int id) {
    if (MissionManager.Instance != null) {
      GUILayout.BeginHorizontal();
      GUILayout.FlexibleSpace();
      if (MissionManager.Instance.Level.scoringMode == ScoringMode.Survival) {
        GUILayout.Label (TimeString (MissionManager.Instance.missionTime));
      } else {
        // Distance is multiplied by 1/60 before " km" is appended, so 6000 shows as "100.00 km".
        GUILayout.Label(NumberString(MissionManager.Instance.DistanceToDestination*.016666668f) + " km");
      }
      GUILayout.FlexibleSpace();
      GUILayout.EndHorizontal();
    }
  }

  public void StatusWindow(int id) {
    int start = 32;
    // start advances even for null points, so each dial keeps its own slot: 32, 102, 172 and so
    // on.
    foreach (RepairPoint point in ShipManager.Instance.repairPoints) {
      if (point != null) {
        Vector2 position = new Vector2(start, 32);
        DrawDial (position, (1-point.repairTarget.WobblyLife), point.name);
      }
      start += 70;
    }
    
    GUI.color = Color.white;
  }
  
  public void PauseWindow(int id) {
    GUILayout.BeginHorizontal(new GUILayoutOption[0]);
    GUILayout.FlexibleSpace();
    GUILayout.BeginVertical(new GUILayoutOption[0]);
    GUILayout.FlexibleSpace();
    GUILayout.Label("PAUSED", new GUILayoutOption[0]);
    GUILayout.FlexibleSpace();
    GUILayout.Label("Click to play", new GUILayoutOption[0]);
    GUILayout.Label("Press Esc to pause", new GUILayoutOption[0]);
    GUILayout.FlexibleSpace();
    GUILayout.FlexibleSpace();
    GUILayout.EndVertical();
    GUILayout.FlexibleSpace();
    GUILayout.EndHorizontal();
  }
  
  public void OnGUI() {
    // The skin is set on every OnGUI pass, because GUI.skin only applies to the current call.
    GUI.skin = WinSettings.PrimarySkin;
    // Once the mission is complete, only the end window draws and all in-flight windows disappear.
    if (MissionManager.Instance != null && MissionManager.Instance.MissionComplete) {
      endWindow.Draw ();
    } else {
      DrawGameDisplay ();
    }
  }

  /// <summary>
  /// Draws the in-flight windows: the radar with its view wedge on top, distance (or time), cargo,
  /// the repair dials, and the pause notice while paused.
  /// </summary>
  public void DrawGameDisplay() {
    radar.Draw();
    // The wedge is drawn after the radar window and over the same rect, so it sits on top of the
    // blips.
    if (radarWedge) {
      GUI.DrawTexture(radar.windowRect, radarWedge);
    }
    distanceWindow.Draw();
    if (ShipManager.Instance) {
      if (ShipManager.Instance.cargo) {
        cargoWindow.Draw();
      }
      statusWindow.Draw();
    }
    pauseWindow.Draw();
  }
  
  public void Update() {
    radar.UpdatePosition();
    // Applied after UpdatePosition so the 25 px shift sits on top of the computed anchor position.
    radar.windowRect.y += 25;
    distanceWindow.UpdatePosition ();
    cargoWindow.UpdatePosition ();
    statusWindow.UpdatePosition ();
  }
  
  public void DidPause(bool pause) {
    if (pause) {
      pauseWindow.Open();
    } else {
      pauseWindow.Close();
    }
  }
  
  /// <summary>
  /// Blips stay until unregistered. List.Remove drops only the first match, so a blip added twice
  /// needs two removals.
  /// </summary>
  public void RegisterBlip(RadarBlip t) {
    radarBlips.Add(t);
  }
  
  public void UnregisterBlip(RadarBlip t) {
    radarBlips.Remove(t);
  }

  public void EndWindow(int id) {
    GUILayout.BeginHorizontal();
    // Any distance still left to the destination counts as failure.
    if (MissionManager.Instance.DistanceToDestination > 0) {
      GUILayout.Label("Mission Failed!", GUILayout.ExpandWidth(true));
    } else {
      GUILayout.Label ("Mission Complete!", GUILayout.ExpandWidth(true));
    }
    GUILayout.EndHorizontal();


    GUILayout.BeginHorizontal();
    GUILayout.Label ("Cargo remaining: ", GUILayout.Width(100));
    if (ShipManager.Instance.cargo) {
      GUILayout.Label (ShipManager.Instance.cargo.currentCargo.ToString(), GUILayout.Width(150));
    } else {
      GUILayout.Label ("0", GUILayout.Width (150));
    }
    GUILayout.Label ("x" + Scoring.CargoMultiplier, GUILayout.Width(100));
    // The cargo score is truncated to an int, and a ship with no cargo component scores 0.
    GUILayout.Label (NumberStringNoDecimal((ShipManager.Instance.cargo ? ShipManager.Instance.cargo.currentCargo : 0) * Scoring.CargoMultiplier), GUILayout.Width (100));
    GUILayout.EndHorizontal ();

    GUILayout.Label("Enemies destroyed ", GUILayout.Width(200));

    foreach (string key in MissionManager.Instance.kills.Keys) {
      GUILayout.BeginHorizontal ();
      GUILayout.Space (50);
      GUILayout.Label (key, GUILayout.Width(150));

      GUILayout.Label ("x" + MissionManager.Instance.kills[key].ToString(), GUILayout.Width(100));

      // Each kill key is also looked up in Scoring.EnemyPointValues to price that enemy type.
      GUILayout.Label (NumberStringNoDecimal (Scoring.EnemyPointValues[key] * MissionManager.Instance.kills[key] * Scoring.KillMultiplier), GUILayout.Width(200));
      GUILayout.EndHorizontal ();
    }

    if (MissionManager.Instance.DistanceToDestination <= 0) {
      //Award victory bonus
      GUILayout.BeginHorizontal ();
      GUILayout.Label ("Completion time ", GUILayout.Width(150));
      GUILayout.Label(NumberString (MissionManager.Instance.missionTime), GUILayout.Width(150));
      // The time bonus is the unused time times TimeMultiplier, and it becomes negative if
      // missionTime exceeds MaxTime.
      GUILayout.Label (NumberStringNoDecimal ((MissionManager.Instance.MaxTime - MissionManager.Instance.missionTime) * Scoring.TimeMultiplier), GUILayout.Width(200));
      GUILayout.EndHorizontal ();
    }

    GUILayout.Space (25);
    GUILayout.BeginHorizontal ();
    GUILayout.Label ("Total Score: ");
    // The total recomputes the row values with FloorToInt, while the rows themselves truncate
    // toward zero. For negatives they differ: -2.5 shows as -2 but adds -3.
    int total = 0;

    if (MissionManager.Instance.DistanceToDestination <= 0) {
      total += Mathf.FloorToInt((ShipManager.Instance.cargo ? ShipManager.Instance.cargo.currentCargo : 0) * Scoring.CargoMultiplier);
      total += Mathf.FloorToInt ((MissionManager.Instance.MaxTime - MissionManager.Instance.missionTime) * Scoring.TimeMultiplier);
    }

    foreach (string key in MissionManager.Instance.kills.Keys) 
      total += Mathf.FloorToInt (Scoring.EnemyPointValues[key] * MissionManager.Instance.kills[key] * Scoring.KillMultiplier);

    GUILayout.Label (total.ToString());
    GUILayout.EndHorizontal ();
    GUILayout.FlexibleSpace ();

    string buttonText = MissionManager.Instance.DistanceToDestination > 0 ? "Sorrow!" : "Hooray!";

    if (GUILayout.Button (buttonText)) {
      // Resets the time scale to 1 so the menu scene runs at normal speed whatever the scale was
      // here.
      Time.timeScale = 1;
      Application.LoadLevel("menu");
    }

    GUILayout.FlexibleSpace ();
  }

  /// <summary>
  /// The cast truncates toward zero: 3.9 gives "3" and -3.9 gives "-3".
  /// </summary>
  public string NumberStringNoDecimal(float f) {
    int whole = (int) f;
    return whole.ToString();
  }

  /// <summary>
  /// For 12.345, whole is 12 and fraction is 1234 - 1200 = 34, giving "12.34". A fraction of 5 is
  /// padded to "12.05".
  /// </summary>
  public string NumberString(float f) {
    int whole = (int)f;
    int fraction = (int)(f * 100) - (whole * 100);
    string returnString = whole + ".";

    if (fraction < 10)
      returnString += 0;

    returnString += fraction;
    
    return returnString;
  }

  /// <summary>
  /// For 125.5, min is 2, sec is 5 and fraction is 12550 - 12500 = 50, giving "2:05.50".
  /// </summary>
  public string TimeString(float f) {
    int min = (int)f / 60;
    int sec = (int)f % 60;
    int fraction = (int)(f * 100) - ((int)f * 100);
    string returnString = min + ":";

    if (sec < 10) 
      returnString += 0;

    returnString += sec + ".";

    if (fraction < 10)
      returnString += 0;

    returnString += fraction;

    return returnString;
  }

  public void DrawDial(Vector2 position, float progress, string label) {
    // The dial occupies a 64 px square centred on the given point.
    Rect area = new Rect(position.x - 32, position.y - 32, 64, 64); // Center on the point
    GUILayout.BeginArea(area);

    // Progress from 0 to 1 turns the dial texture from 0 to 180 degrees about the square's centre
    // (32, 32).
    float rotAngle = progress * 180;

    Vector2 center = new Vector2 (32, 32);
    GUIUtility.RotateAroundPivot(rotAngle, center);
    Rect rotatedArea = new Rect(0, 0, 64, 64);
    GUI.DrawTexture(rotatedArea, dialTexture);
    GUI.matrix = Matrix4x4.identity; // Restore rotation
    
    Rect labelRect = new Rect(0, 32, 64, 32);
    // The label covers the lower half of the dial square.
    GUI.Label(labelRect, label, "graybox");
    
    GUILayout.EndArea();
  }
}
