/*
 * Runs the pre-level screen where earned guns are dragged from an inventory onto the ship's gun
 * mounts. Initialize rebuilds it from Campaign: stock per gun type, one GunSlot drop target per
 * GunMount in the scene, and the level's saved mounts. GunSlot and DraggableGun callbacks move
 * counts between inventory entries and mounted copies and record each change in the static
 * newConfig. The Start Level button writes newConfig back to Campaign and then sends
 * ProceedToLevel.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShipCustomizer : MonoBehaviour 
{
  public static ShipCustomizer Instance;
  /// <summary>
  /// Location-to-gun edits for the level being equipped. It is cleared whenever the screen is
  /// rebuilt and copied into Campaign only on proceeding.
  /// </summary>
  public static Dictionary<Guns.Location, Guns.Type> newConfig = new Dictionary<Guns.Location, Guns.Type>();

  Rect inventoryRect;

  public void Awake() {
    Instance = this;
    newConfig.Clear();

    if (Campaign.Instance == null)
      Campaign.Instance = new Campaign();
    
    Initialize();
  }
  
  // The basic guns, then their Super versions: the types that Campaign's upgrades count.
  Guns.Type[] firstRow = new Guns.Type[] {
    Guns.Type.Gatling, 
    Guns.Type.Cannon, 
    Guns.Type.Lightning, 
    Guns.Type.Rocket};

  Guns.Type[] secondRow = new Guns.Type[] {
    Guns.Type.SuperGatling, 
    Guns.Type.SuperCannon, 
    Guns.Type.SuperLightning, 
    Guns.Type.SuperRocket,
  };
  public Dictionary<Guns.Type, DraggableGun> draggables = new Dictionary<Guns.Type, DraggableGun>();
  public List<DropTarget> targets = new List<DropTarget>();
  Dictionary<Guns.Location, Transform> gunLocations = new Dictionary<Guns.Location, Transform>();
  /// <summary>
  /// Per-mount copies with available fixed at 1, drawn at their slot rectangle instead of through
  /// layout.
  /// </summary>
  public Dictionary<Guns.Location, DraggableGun> mountedGuns = new Dictionary<Guns.Location, DraggableGun>();
  public bool IsOpen = false;

  public string selectedLevel;

  void Initialize() {
    Debug.Log("* "  + selectedLevel);

    // CalculateUpgrades runs over the path before the stock counts are read from earnedGuns below.
    string[] path = Campaign.Instance.BuildPath(selectedLevel);
    Campaign.Instance.CalculateUpgrades(path);
    
    draggables.Clear();
    gunLocations.Clear();
    mountedGuns.Clear();
    newConfig.Clear();

    this.targets.Clear();

    foreach (Guns.Type t in firstRow) {
      draggables.Add(t, new DraggableGun(t));
      if (Campaign.Instance.earnedGuns.ContainsKey(t)) {
        draggables[t].available = Campaign.Instance.earnedGuns[t];
      }
    }
    
    foreach (Guns.Type t in secondRow) {
      draggables.Add(t, new DraggableGun(t));
      if (Campaign.Instance.earnedGuns.ContainsKey(t))
        draggables[t].available = Campaign.Instance.earnedGuns[t];
    }
    
    GunMount[] mounts = GameObject.FindObjectsOfType(typeof(GunMount)) as GunMount[];
    IDictionary<Guns.Location,Guns.Type> mounted = Campaign.Instance.GetGuns(selectedLevel);
    // If the level has no saved guns, the levels along its path are tried in order, and the first
    // non-empty loadout is used.
    for (int i=0;mounted.Count == 0 && i<path.Length;i++) {
      mounted = Campaign.Instance.GetGuns(path[i]);
    }
    foreach (GunMount mount in mounts) {
      gunLocations[mount.location] = mount.transform;
      GunSlot slot = new GunSlot(mount.location);
      Guns.Type type = Guns.Type.None;
      if (mounted.ContainsKey(mount.location)) {
        type = mounted[mount.location];
      }
      // A saved gun is restored only while stock remains, and each restore uses one. With 2
      // Cannons earned and three mounts saved as Cannon, the third mount found stays empty. None
      // is never restored because it has no inventory entry.
      if (mounted.ContainsKey(mount.location) && draggables.ContainsKey(type) && draggables[type].available > 0) {
        newConfig[mount.location] = mounted[mount.location];
        slot.usedBy = mounted[mount.location];
        if (draggables.ContainsKey(slot.usedBy))          
          draggables[slot.usedBy].available --;
        mountedGuns[mount.location] = new DraggableGun(slot.usedBy);  
        mountedGuns[mount.location].available = 1;
        mountedGuns[mount.location].layout = false;
        // The slot still has its placeholder rectangle here; Update moves both to the mount's
        // screen position.
        mountedGuns[mount.location].initialRect = slot.dropRect;
        mountedGuns[mount.location].currentRect = slot.dropRect;
      }
      targets.Add(slot);
    }
  }

  public void OnGUI() 
  {
    if (IsOpen) {
      GUI.skin = WinSettings.PrimarySkin;
        
      foreach (DropTarget slot in targets) {
      	 slot.OnGUI();
      }
      
      foreach (Draggable g in mountedGuns.Values) {
        g.OnGUI();
      }

      InventoryWindow(0);

      Rect waterMarkRect = new Rect(0,24,300,60);

      GUI.Label(waterMarkRect,"EQUIP YOUR SHIP","CustomizerTitle");

      Rect helpRect = new Rect(435,100,200,200);

      GUILayout.BeginArea(helpRect);
  

      GUILayout.Label("Drag & drop selections to rearrange your gun configuration","CustomizerInstructions");
      GUILayout.EndArea();

      Rect proceedRect = new Rect(Screen.width - 310, Screen.height - 80,300,80);

      GUILayout.BeginArea(proceedRect);
      GUILayout.FlexibleSpace();
      GUILayout.BeginHorizontal();
      GUILayout.FlexibleSpace();

      // Equivalent to either dictionary being non-empty.
      GUI.enabled = (newConfig.Count > 0 || (newConfig.Count == 0 && mountedGuns.Count > 0) );
      GUILayout.BeginVertical();

      // Either button proceeds. The stored loadout is cleared, refilled from newConfig, saved for
      // this level and for targetPractice, and persisted before closing and sending
      // ProceedToLevel.
      if (GUILayout.Button("Start Level","ProceedText") ||
          GUILayout.Button("cancel1"       ,"CustomizerProceed")) {
    	   MenuSounds.Instance.PlaySmallClick();
           IDictionary<Guns.Location,Guns.Type> mount = Campaign.Instance.GetGuns(selectedLevel);
           mount.Clear();

           foreach (KeyValuePair<Guns.Location,Guns.Type> c in newConfig) {
             mount[c.Key] = c.Value;
           }

           Campaign.Instance.SetGuns(selectedLevel,mount); 
           Campaign.Instance.SetGuns("targetPractice",mount);
           Campaign.Instance.SaveToPrefs();
           Close();

           SendMessage("ProceedToLevel");         

      }
    
      GUILayout.EndVertical();

      GUILayout.EndHorizontal();

      GUILayout.EndArea();
      // Reset before the Back button so it stays clickable when proceeding is disabled.
      GUI.enabled = true;

      GUIStyle back = new GUIStyle("MenuBack");
      GUIContent label = new GUIContent("Back to Map");
      Vector2 labelSize = back.CalcSize(label);
      
      Rect backRect = new Rect(5,5,labelSize.x,labelSize.y);
      if (GUI.Button(backRect,label,back)) {
       MenuSounds.Instance.PlaySmallClick();
       Menu.Instance.BackToMap();
      }

    }

  }

  public void Update() {
    if (IsOpen) {
      foreach (DraggableGun g in draggables.Values ) {
        g.Update(targets);
      }   

      // Updating a mounted copy can drop or release it, which replaces or removes entries in
      // mountedGuns, so the loop runs over a snapshot list.
      List<Draggable> mounts = new List<Draggable>();
      foreach (DraggableGun g in mountedGuns.Values) {
        mounts.Add(g);
      }
      
      foreach (Draggable g in mounts) {
        g.Update(targets);
      }


      foreach (GunSlot slot in targets) {
	if (gunLocations.ContainsKey(slot.location)) {
          Vector3 gunPos = gunLocations[slot.location].position;
          gunPos = Camera.main.WorldToScreenPoint(gunPos);
          slot.dropRect.x = gunPos.x - 32;
          // The 64-pixel rectangle is centred on the mount. GUI y runs downward while screen-point
          // y runs upward, so a mount at (400, 300) on a 768-pixel-high screen gives a rectangle
          // at (368, 436). A mounted copy being dragged keeps its own position.
          slot.dropRect.y = Screen.height - gunPos.y - 32;
          if (mountedGuns.ContainsKey(slot.location) && !mountedGuns[slot.location].drag) { 
            mountedGuns[slot.location].initialRect = slot.dropRect;
            mountedGuns[slot.location].currentRect = slot.dropRect;
          }
        }
      }
    }    
  }

  public void InventoryWindow(int id) {
    GUILayout.Space(80);
    GUILayout.BeginHorizontal("CustomizerPaper",GUILayout.Width(300));
    GUILayout.BeginVertical(GUILayout.ExpandHeight(true));

    GUILayout.BeginHorizontal();
    GUILayout.Label("GUN INVENTORY","CustomizerHeading");
    GUILayout.EndHorizontal();

    if (Campaign.Instance!=null) {
      GUILayout.BeginHorizontal();    
      GUILayout.FlexibleSpace(); 
  
      foreach (Guns.Type t in firstRow) {
        GUILayout.BeginVertical();
        draggables[t].OnGUI();
        GUILayout.Label(Strings.Get("gun"+t),"CustomizerWeapon",GUILayout.MinWidth(90));
        GUILayout.FlexibleSpace();
        GUILayout.Label("x"+draggables[t].available,"CustomizerQuantity");
        GUILayout.EndVertical();

        GUILayout.FlexibleSpace();
      }
      
      GUILayout.EndHorizontal();
      GUILayout.BeginHorizontal();    
      GUILayout.FlexibleSpace();      
      foreach (Guns.Type t in secondRow) {
        GUILayout.BeginVertical();
        draggables[t].OnGUI();
        GUILayout.Label(Strings.Get("gun"+t),"CustomizerWeapon",GUILayout.MinWidth(90));
        GUILayout.FlexibleSpace();
        GUILayout.Label("x"+draggables[t].available,"CustomizerQuantity");
        GUILayout.EndVertical();

      
        GUILayout.FlexibleSpace();
      }

      GUILayout.EndHorizontal();
    }

    GUILayout.Label("Armor Upgrades","CustomizerHeading");
    GUILayout.BeginHorizontal();
    GUILayout.FlexibleSpace();

    // One unlocked box per armor level, then locked boxes up to three; armorLevel 1 gives one
    // unlocked and two locked.
    for (int i=0;i<Campaign.Instance.armorLevel;i++) {
      GUILayout.Box("","ArmorUnlocked",GUILayout.MinWidth(48),GUILayout.MinHeight(48));
    }

    for (int i=Campaign.Instance.armorLevel; i<3;i++) {
      GUILayout.Box("","ArmorLocked",GUILayout.MinWidth(48),GUILayout.MinHeight(48));
    }

    GUILayout.FlexibleSpace();
    GUILayout.EndHorizontal(); 


    GUILayout.FlexibleSpace();
    GUILayout.EndVertical();

    GUILayout.EndHorizontal();
  }

  /// <summary>
  /// Inventory counts are left alone; the caller returns the gun to stock.
  /// </summary>
  public void EmptySlot(Guns.Location slot) {
    mountedGuns.Remove(slot);
    ShipCustomizer.newConfig.Remove(slot);

    foreach (GunSlot dropSlot in targets) {
      if (dropSlot.location == slot) {
        dropSlot.Empty();
      }
    }
  }

  public void Open() {
    IsOpen = true;
    // Rebuilt on every open, so changes not confirmed with Start Level are discarded.
    Initialize();
  }

  public void Close() {
    IsOpen = false;
  }

}

public partial class GunSlot : DropTarget {
  public Guns.Type usedBy = Guns.Type.None;
  public Guns.Location location;

    // The 64-pixel drop area is placed over the mount's screen point by ShipCustomizer.Update.
    public GunSlot(Guns.Location l) : base(new Rect(0, 0, 64, 64)) {
      location = l;
      OnGUI = _OnGUI;
      OnDrop = _OnDrop;
    }

    void _OnGUI() {
      GUI.Label(dropRect,"","CustomizerGunSlot");
    }

    public void Empty() {
      usedBy = Guns.Type.None;
    }

    /// <summary>
    /// Accepts only an inventory entry with stock or a mounted copy. A gun already in this slot
    /// goes back to stock unless the dropped item is this slot's own copy. Then one of the dropped
    /// type leaves stock and a fresh copy is mounted here. A copy from another slot also gets its
    /// release handler's refund, so the move balances.
    /// </summary>
    void _OnDrop(Draggable dropped) {
      DraggableGun d = dropped as DraggableGun;
      if (d != null && d.available > 0) {
        if (ShipCustomizer.Instance.draggables.ContainsKey(this.usedBy) &&
            ShipCustomizer.Instance.mountedGuns[location] != dropped) {
            DraggableGun g = ShipCustomizer.Instance.draggables[this.usedBy];
            g.available ++;
        }
        this.usedBy = d.type;
        
        ShipCustomizer.Instance.draggables[d.type].available --;
        ShipCustomizer.newConfig[location] = d.type;
        ShipCustomizer.Instance.mountedGuns[location] = new DraggableGun(d.type);
        ShipCustomizer.Instance.mountedGuns[location].available = 1;
        ShipCustomizer.Instance.mountedGuns[location].layout = false;
        ShipCustomizer.Instance.mountedGuns[location].initialRect = dropRect;
        ShipCustomizer.Instance.mountedGuns[location].currentRect = dropRect;
      }
    }
} // GunSlot

public partial class DraggableGun : Draggable {
  public int available;
  public string style;
  public Texture2D icon;
  public Guns.Type type;
  public bool layout = true;

  public DraggableGun(Guns.Type t) : base(new Rect(0, 0, 64, 64)) {
    type = t;
    style = "CustomizerGun";
    icon = Guns.GunIcon[t];
    OnGUI = _OnGUI;
    OnGrab = _OnGrab;
    OnRelease = _OnRelease;
  }

  void _OnGUI() {
    // Inventory entries take their place from the layout; mounted copies keep the slot rectangle.
    if (layout) LayoutGUI();
      // Ties the base enabled flag to stock. An empty entry draws at half opacity, and the colour
      // is reset to white so later controls draw normally.
      this.enabled = (available > 0);

      if (available < 1) {
        Color c = new Color(1,1,1,.5f);
        GUI.color = c;
      }
      GUI.Label(currentRect,icon,style);
      
      Color white = new Color(1,1,1,1);
      GUI.color = white;
  }

  public void LayoutGUI() {
    // The rectangle is reserved on every pass so the row keeps its shape; while dragging,
    // currentRect is left to follow the drag.
    Rect r = GUILayoutUtility.GetRect (currentRect.width,currentRect.height,style,GUILayout.MinWidth (64),GUILayout.MinHeight(64));
    if (!drag) {
      initialRect = r;
      currentRect = r;
    }
  }

  void _OnGrab() {
    MenuSounds.Instance.PlayClick();
  }

  void _OnRelease(DropTarget drop) {
    MenuSounds.Instance.PlayClick();
    // Only a mounted copy differs from the inventory entry for its type. Releasing one returns it
    // to stock and empties the slot that holds it.
    if (this != ShipCustomizer.Instance.draggables[type]) {
      ShipCustomizer.Instance.draggables[type].available ++;

      // unmount it from the other slot.
      Dictionary<Guns.Location,DraggableGun> mounted = new Dictionary<Guns.Location, DraggableGun>(ShipCustomizer.Instance.mountedGuns);
      foreach ( Guns.Location location in mounted.Keys) {
	if (this == mounted[location]) {
		ShipCustomizer.Instance.EmptySlot(location);
	}
      }
    }
  }

} // DraggableGun
