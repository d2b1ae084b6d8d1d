/*
 * Builds and drives a sprite-based HUD through the UISpriteManager on the same object: dials for
 * ship parts, digit counters, border prompts, a radar with blips, a gun reticle with ammo and
 * reload display, repair alerts, gun lead markers, and cargo and score bars. Awake publishes the
 * Instance singleton and collects the scene's RepairPoints. Start then creates every sprite once,
 * one repair arrow per collected point, and activates only the always-on elements. Each Update
 * redoes layout when the screen size changes and then refreshes the per-frame elements. Other
 * objects drive the rest through the public Show/Hide, SetReticle, FlashWeaponHit and Register
 * methods, and the lists those Register methods fill are read on every frame.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpriteHUD : MonoBehaviour
{
	/// <summary>
	/// Needle dial for one Target's life, paired with a pulsing critical marker. If the target is
	/// missing or disabled when the dial is built, the blank dial sprite is used instead.
	/// </summary>
	private class Dial
	{
		public UISprite dial;
		public UISprite critical;
		public Target target;
		/// <summary>
		/// Starts at 1 to match the -90 degree rotation set in the constructor, which is the
		/// full-life position, so a full-life target needs no first update.
		/// </summary>
		private float lastLife = 1;
		public Dial(Sprite dial, UISpriteManager manager, Target shown)
		{
			if (shown && shown.enabled)
				this.dial = manager.AddSprite(false, Vector2.zero, new Vector2(1, 1), dial);
			else 
				this.dial = manager.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.BlankDial);
			this.dial.Activate(1);
			this.dial.rotation = Quaternion.Euler(0, 0, -90);
			target = shown;
			this.critical = manager.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.Critical);
			critical.Depth = 10;
		}
		public Vector2 position {
			get { return dial.position; }
			set { 
				dial.position = value;
				// The critical marker always follows the dial at this fixed offset, so moving a
				// dial through this setter moves both sprites.
				critical.position = value + new Vector2(-4, -66);
			}
		}
		public void Update() 
		{
			// Nothing is refreshed when there is no target, so a dial built without one stays
			// blank and unchanged.
			if (target) {
				// An inactive dial comes back when its target is enabled again.
				if (!dial.Active && target.enabled) {
					dial.Activate(1);
				} else if (dial.Active && !target.enabled) {
					dial.Deactivate(1);
				}
				// Rotation and the critical check run only when WobblyLife changes. At life 1 the
				// needle sits at -90 degrees and at life 0 at 180. For example, life 0.5 gives -90
				// + 0.5*270 = 45 degrees.
				if (target.WobblyLife != lastLife) {
					dial.rotation = Quaternion.Euler(0, 0, -90 + (1-target.WobblyLife) * 270);
					lastLife = target.WobblyLife;
					// Hysteresis: the marker turns on below 0.2 NormalizedLife and off only above
					// 0.25, so a value of 0.22 keeps whatever state it had and the marker doesn't
					// flicker at one threshold.
					if (!critical.Active && target.NormalizedLife < 0.2f) {
						critical.Activate(0);
						critical.PhaseAlpha(0.5f);
					} else if (critical.Active && target.NormalizedLife > 0.25f) { 
						critical.Deactivate(0);
					}
				}
			} 
		}
		public void FixSize() 
		{
			dial.FixSize();
		}
	}
	
	/// <summary>
	/// Fixed-width number display made of one digit sprite per place. The digits array is indexed
	/// by digit value, so it needs entries 0 through 9.
	/// </summary>
	private class Counter 
	{
		UISprite[] sprites;
		Sprite[] myDigits;
		bool _active = false;
		public int spacing = 20;
		public float fade = 0.5f;
		/// <summary>
		/// Every place starts out showing digits[0].
		/// </summary>
		public Counter(int length, UISpriteManager ui, Sprite[] digits) 
		{
			sprites = new UISprite[length];
			myDigits = digits;
			for (int i=0; i<length; i++) {
				sprites[i] = ui.AddSprite(false, new Vector2(0,0), new Vector2(1, 1), digits[0]);
			}
		}
		public bool active {
			get { return _active; }
			set { 
				// Acts only when the value changes, so setting the same value on every frame
				// restarts no fades.
				if (_active != value) {
					_active = value;
					if (active) {
						for (int i=0; i<sprites.Length; i++) {
							sprites[i].Activate(fade);
						}
					} else {
						for (int i=0; i<sprites.Length; i++) {
							sprites[i].Deactivate(fade);
						}
					}
				}
			}
		}
		/// <summary>
		/// Places are laid out left to right, spacing pixels apart. Set spacing before assigning
		/// the position, because the position setter reads it.
		/// </summary>
		public Vector2 position {
			get { return sprites[0].position; }
			set { 
				for (int i=0; i<sprites.Length; i++) {
					sprites[i].position = new Vector2(value.x + spacing*i, value.y);
				}
			}
		}
			
		/// <summary>
		/// Fills places from the rightmost one leftward and keeps zero padding. With 3 places, 42
		/// shows as 042, and 1234 shows as 234 because only the lowest places fit.
		/// </summary>
		public void Update(int display) 
		{
			for (int i=sprites.Length-1; i>=0 && i<sprites.Length; i--) {
				int digit = display%10;
				sprites[i].SwapEqualSprite(myDigits[digit]);
				display = display/10;
			}
			
		}
		
		public void FixSize() 
		{
			foreach (UISprite sprite in sprites) {
				sprite.FixSize();
			}
		}
	}
	
	/// <summary>
	/// Four edge strips plus a centred prompt, all shown, hidden and pulsed together.
	/// </summary>
	private class ScreenBorder
	{
		private UISprite left;
		private UISprite right;
		private UISprite top;
		private UISprite bottom;
		private UISprite center;
		private float cWidth;
		private float cHeight;
		private float height;
		private float width;
		
		public ScreenBorder(Sprite l, Sprite r, Sprite t, Sprite b, Sprite ctr, UISpriteManager sprites) 
		{
			this.left = sprites.AddSprite(false, new Vector2(0,0), new Vector2(1,1), l);
			this.right = sprites.AddSprite(false, new Vector2(0,0), new Vector2(1,1), r);
			this.top = sprites.AddSprite(false, new Vector2(0,0), new Vector2(1,1), t);
			this.bottom = sprites.AddSprite(false, new Vector2(0,0), new Vector2(1,1), b);
			// The side strip's height and the top strip's width are stored so that FitToScreen can
			// stretch them to any resolution.
			height = l.pHeight;
			width = t.pWidth;
			this.cWidth = ctr.pWidth;
			this.cHeight = ctr.pHeight;
			this.center = sprites.AddSprite(false, new Vector2(0,0), new Vector2(1,1), ctr);
		}
		
		public void Activate(float t) 
		{
			this.left.Activate(t);
			this.right.Activate(t);
			this.top.Activate(t);
			this.bottom.Activate(t);
			this.center.Activate(t);
		}
		
		public void Deactivate(float t) 
		{
			this.left.Deactivate(t);
			this.right.Deactivate(t);
			this.top.Deactivate(t);
			this.bottom.Deactivate(t);
			this.center.Deactivate(t);
		}
		
		public void PhaseAlpha(float t) 
		{
			this.left.PhaseAlpha(t);
			this.right.PhaseAlpha(t);
			this.top.PhaseAlpha(t);
			this.bottom.PhaseAlpha(t);
			this.center.PhaseAlpha(t);
		}
		
		/// <summary>
		/// Stretches the side strips over the screen height and the top and bottom strips over its
		/// width. For example, a height of 768 with a 32-pixel strip gives a yScale of -24. The
		/// minus sign follows the negative y used for HUD positions throughout this class. The
		/// prompt is centred horizontally: with width 1024 and cWidth 200 its x is 412.
		/// </summary>
		public void FitToScreen() {
			float yScale = -Screen.height/height;
			float xScale = Screen.width/width;
			left.scale = new Vector2(1, yScale);
			left.position = new Vector2(0,0);
			right.scale = new Vector2(1, yScale);
			right.position = new Vector2(Screen.width-18, 0);
			top.scale = new Vector2(xScale, 1);
			top.position = new Vector2(18, -Screen.height+15);
			bottom.scale = new Vector2(xScale, 1);
			bottom.position = new Vector2(18, 0);
			center.position = new Vector2((Screen.width-cWidth)*0.5f, (-Screen.height+cHeight)*0.35f);
			left.FixSize();
			right.FixSize();
			top.FixSize();
			bottom.FixSize();
			center.FixSize();
		}
	}
		
	private int halfOffset;
	private Transform cameraT;
	private UISpriteManager ui;
	/// <summary>
	/// Filled by RegisterBlip and UnregisterBlip and read each frame to place radar markers.
	/// </summary>
	private List<RadarBlip> radarBlips = new List<RadarBlip>();
	/// <summary>
	/// Index i here matches index i in gunSprites, because RegisterGun adds to both together.
	/// </summary>
	private List<GunSeat> guns = new List<GunSeat>();
	/// <summary>
	/// Collected in Awake. Start adds one alert arrow per entry in the same order, and Update looks
	/// the arrows up by the same index.
	/// </summary>
	private List<RepairPoint> repairPoints = new List<RepairPoint>();
	public static SpriteHUD Instance;
	public bool hudActive = true;
	private UISprite radarSprite;
	private UISprite tinyBoat;
	private UISprite labels;
	private Dial rEngine;
	private Dial lEngine;
	private Dial cargoBay;
	private Dial zeppelin;
	private Dial rigging;
	private UISprite cargoDisplay;
	private UISprite cargoBar;
	private UISprite reticleCross;
	private UISprite reticleCircle;
	private UISprite reloadProgress;
	private UISprite reload;
	private UISprite repairMeter;
	private UISprite repairBar;
	private UISprite repairBarFull;
	private UISprite repairPoint1;
	private UISprite repairPoint2;
	private UISprite repairPoint3;
	private UISprite repairPoint4;
	private UISprite repairLabel;
	/// <summary>
	/// A pool of flash sprites. At most ten hit flashes can show at once.
	/// </summary>
	private UISprite[] flashCrosses = new UISprite[10];
	private List<UISprite> blipSprites = new List<UISprite>();
	private List<UISprite> repairAlerts = new List<UISprite>();
	private List<UISprite> repairLabels = new List<UISprite>();
	private List<UISprite> gunSprites = new List<UISprite>();
	private ScreenBorder useGun;
	private ScreenBorder useRepair;
	private Counter distance;
	private Counter ammo;
	/// <summary>
	/// Starts at zero so the first Update always runs the layout pass.
	/// </summary>
	private Vector2 screenSize = Vector2.zero;
	public AudioClip fullyRepairedSound;
	
	void Awake () 
	{
	    Instance = this;
		ui = GetComponent(typeof(UISpriteManager)) as UISpriteManager;
		// Runs in Awake so that the list is complete before Start creates one alert sprite per
		// point.
		foreach (RepairPoint point in FindObjectsOfType(typeof(RepairPoint))) {
			repairPoints.Add(point);
		}
		if (Campaign.Instance == null) {
			Campaign.Instance = new Campaign();
		}
	}

    void Start() {

		// Set up the HUD sprites.
		radarSprite = ui.AddSprite(false, Vector2.zero, new Vector2(1,1), HUDSprites.Radar);
		cargoBar = ui.AddSprite(false, Vector2.zero, new Vector2(90,2), HUDSprites.RedBar);
		cargoDisplay = ui.AddSprite(false, Vector2.zero, new Vector2(1,1), HUDSprites.Cargo);
		labels = ui.AddSprite(false, Vector2.zero, new Vector2(1,1), HUDSprites.Labels);

		rEngine = new Dial(HUDSprites.Dial, ui, Target.ByName("engine_right_hitbox"));
		lEngine = new Dial(HUDSprites.Dial, ui, Target.ByName("engine_left_hitbox"));
		zeppelin = new Dial(HUDSprites.Dial, ui, Target.ByName("zeppelin_hitbox"));
		rigging = new Dial(HUDSprites.Dial, ui, Target.ByName("rigging_hitbox"));
		cargoBay = new Dial(HUDSprites.Dial, ui, Target.ByName("hull_hitbox"));
		reticleCross = ui.AddSprite(false, Vector2.zero, new Vector2(1,1), HUDSprites.ReticleCross);
		for (int i = 0; i < flashCrosses.Length; i++) {
			flashCrosses[i] = ui.AddSprite(false, Vector2.zero, new Vector2(1,1), HUDSprites.ReticleCrossFlash);
		}
		reticleCircle = ui.AddSprite(false, Vector2.zero, new Vector2(1,1), HUDSprites.ReticleCircle);
		reloadProgress = ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.GreenBar);
		reload = ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.Reloading);
		repairBar = ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.RedBar);
		repairBarFull = ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.RepairedBar);
		repairMeter = ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.RepairMeter);
	    repairPoint1 = ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.RepairPointer);
		repairPoint2 = ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.RepairPointer);
		repairPoint3 = ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.RepairPointer);
		repairPoint4 = ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.RepairPointer);
		repairLabel = ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.Repairing);
		
		distance = new Counter(6, ui, HUDSprites.SmallDigits);
		distance.spacing = 19;
		distance.active = true;
		ammo = new Counter(3, ui, HUDSprites.SmallDigits);
		ammo.active = false;
		ammo.spacing = 12;
		useGun = new ScreenBorder(HUDSprites.UseGunL, HUDSprites.UseGunR, HUDSprites.UseGunT, HUDSprites.UseGunB, HUDSprites.ClickToMountGun, ui);
		useRepair = new ScreenBorder(HUDSprites.UseRepairL, HUDSprites.UseRepairR, HUDSprites.UseRepairT, HUDSprites.UseRepairB, HUDSprites.ClickToRepair, ui);
		tinyBoat = ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.TinyBoat);
        // A fixed pool of 50 markers. Radar blips beyond this count are not drawn.
        for (int i = 0; i < 50; i++) {
            this.blipSprites.Add(ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.TinyPlane));
        }
		foreach (RepairPoint point in repairPoints) {
			repairAlerts.Add(ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.RedArrow));
			// Each point's name selects its label sprite.
			switch (point.name) {
				case "Zeppelin":
					repairLabels.Add(ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.Zeppelin));
				break;
				case "R. Engine":
					repairLabels.Add(ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.REngine));
				break;
				case "L. Engine":
					repairLabels.Add(ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.LEngine));
				break;
				case "Rigging":
					repairLabels.Add(ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.Rigging));
				break;
				case "Cargo Bay":
					repairLabels.Add(ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.CargoBay));
				break;
			}
		}
		
		// HUD should start activated.
		labels.Activate(1.0f);
		radarSprite.Activate(1.0f);
        tinyBoat.Activate(1.0f);
		cargoDisplay.Activate(1.0f);
		cargoBar.Activate(1.0f);
    }
    
    /// <summary>
    /// Must be started as a coroutine to have any effect. After hiding the grouped elements, it
    /// fades out every sprite that is still active over one second. Clearing hudActive stops Update
    /// from showing anything again.
    /// </summary>
    public IEnumerator Deactivate() {
		HideUseRepair();
		HideUseGun();
		HideCargo();
		HideRepair();
		HideReticle();

		foreach (UISprite sprite in ui.UISprites) {
			if (sprite.Active) {
				sprite.Deactivate(1);
			}
		}
		hudActive = false;
		yield return 0;
    }

	public void SetReticle(Color reticleColor, GunSeat.ReticleType type, Vector2 viewPos, int ammoCount, int maxAmmo, float reloadingProgress) {
		UISprite reticle = null;
		float offset = 8;
		// Cross and Circle both use a 32-pixel offset, and each hides the other shape so that only
		// one reticle shows.
		switch (type) {
			case GunSeat.ReticleType.Cross:
				offset = 32;
				reticle = reticleCross;
				reticleCircle.Deactivate(0);
			break;
			case GunSeat.ReticleType.Circle:
				offset = 32;
				reticle = reticleCircle;
				reticleCross.Deactivate(0);
			break;
		}
		// With an empty magazine the ammo counter is hidden and the reload label and bar are
		// shown. The bar width is 24 times the progress, so progress 0.5 gives 12. This branch
		// moves the reticle but does not activate it.
		if (ammoCount == 0) {
			offset = 32;
			reload.Activate(0);
			reloadProgress.Activate(0);
			// The other reticle stays hidden because the switch above deactivated it.
			reloadProgress.scale = new Vector2(24*reloadingProgress, 2);
			reticle.position = new Vector2(viewPos.x * Screen.width - offset, -viewPos.y * Screen.height + offset);
			reload.position = new Vector2(viewPos.x * Screen.width - 65, -viewPos.y * Screen.height + offset*2);
			reloadProgress.position = new Vector2(viewPos.x * Screen.width - 50, -viewPos.y * Screen.height + offset + 6);

			ammo.active = false;
		} else {
			reloadProgress.Deactivate(0);
			reload.Deactivate(0);
			reticle.Activate(0);
			reticle.FadeColor(reticleColor, 0);
			reticle.position = new Vector2(viewPos.x * Screen.width - offset, -viewPos.y * Screen.height + offset);
			ammo.active = true;
			// Clamped to 0–999 because the ammo counter has three places. The counter then sits at
			// 2*offset right of the reticle, which is 64 pixels for both reticle types.
			ammo.Update(MathLib.Clamp(ammoCount, 0, 999));
			ammo.position = reticle.position + new Vector2(2*offset, -offset);
		}
	}
	
	public void HideReticle() {
		reticleCircle.Deactivate(0);
		reticleCross.Deactivate(0);
		reload.Deactivate(0);
		reloadProgress.Deactivate(0);
		ammo.active = false;
	}
	
	/// <summary>
	/// p is a screen point. Its y is negated to give the HUD position. The first idle flash sprite
	/// is used, and if all ten are busy this hit shows no flash.
	/// </summary>
	public void FlashWeaponHit(Vector3 p) {
		for (int i = 0; i < flashCrosses.Length; i++) {
			if (!flashCrosses[i].Active) {
				flashCrosses[i].position = new Vector2(p.x - 32, -(p.y - 32));
				StartCoroutine(FlashWeaponHitRoutine(flashCrosses[i]));
				break;
			}
		}
	}
	
	/// <summary>
	/// The loop body runs once because of the break. The sprite fades in over a random 0.025–0.06
	/// s, holds for that time plus 0.025 s, and then fades out over a new random time.
	/// </summary>
	IEnumerator FlashWeaponHitRoutine(UISprite flashCross) {
		float time = 0;
		while(true) {
			time = UnityEngine.Random.Range(0.025f, 0.06f);
			flashCross.Activate(time);
			yield return new WaitForSeconds(time + 0.025f);
			time = UnityEngine.Random.Range(0.025f, 0.06f);
			flashCross.Deactivate(time);
			break;
		}
	}

	// Update is called once per frame
	void Update () 
    {
		if (hudActive) { // This flag is set to false upon level exit.
			// Check for ever-shifting camera.
			if (cameraT == null && PlayerCamera.Main != null) {
				cameraT = PlayerCamera.Main.transform;
			}
			
			// Fit HUD elements to correct location.
			if (screenSize.x != Screen.width || screenSize.y != Screen.height) {
				radarSprite.position = new Vector2(0, 0);
				distance.position = new Vector2(191, -18); // HACK hard-coded values
				cargoDisplay.position = new Vector2((Screen.width-510)*0.5f, -Screen.height + 29);
				repairMeter.position = new Vector2((Screen.width-260)*0.5f, -Screen.height*0.5f);
				repairPoint1.position = new Vector2((Screen.width-260)*0.5f +24 + 158.4f-7, -Screen.height*0.5f -12);
				repairPoint2.position = new Vector2((Screen.width-260)*0.5f +24 + 118.800f-7, -Screen.height*0.5f -12);
				repairPoint3.position = new Vector2((Screen.width-260)*0.5f +24 + 69.300f-7, -Screen.height*0.5f -12);
				repairPoint4.position = new Vector2((Screen.width-260)*0.5f +24 , -Screen.height*0.5f -12);
				repairLabel.position = new Vector2((Screen.width-111)*0.5f, -Screen.height*0.5f -28);
				labels.position = new Vector2(Screen.width - 385, 0);
				labels.Depth = 1;
				lEngine.position = new Vector2(Screen.width-367, -8);
				rEngine.position = new Vector2(Screen.width-297, -8);
				cargoBay.position = new Vector2(Screen.width-226, -8);
				zeppelin.position = new Vector2(Screen.width-156, -8);
				rigging.position = new Vector2(Screen.width-86, -8);

				labels.FixSize();
				radarSprite.FixSize();
				distance.FixSize();
				cargoDisplay.FixSize();
				lEngine.FixSize();
				rEngine.FixSize();
				cargoBay.FixSize();
				zeppelin.FixSize();
				rigging.FixSize();
				
				reticleCircle.FixSize();
				reticleCross.FixSize();
				reload.FixSize();
				reloadProgress.FixSize();
				ammo.FixSize();
				
				repairMeter.FixSize();
				repairLabel.FixSize();
				repairPoint1.FixSize();
				repairPoint2.FixSize();
				repairPoint3.FixSize();
				repairPoint4.FixSize();
				
				useGun.FitToScreen();
				useRepair.FitToScreen();
				foreach (UISprite blip in blipSprites) {
					blip.FixSize();
				}
                tinyBoat.FixSize();
				foreach (UISprite flashCross in flashCrosses) {
					flashCross.FixSize();
				}
				
				screenSize.x = Screen.width;
				screenSize.y = Screen.height;
			}
			
			// Repair alerts.
			for (int i = 0; i < repairPoints.Count; i++) {
				RepairPoint point = repairPoints[i];
				// The arrow and label start pulsing only when danger begins, which keeps the fade
				// and the pulse from restarting on every frame.
				if (point.InDanger) {
					if (!repairAlerts[i].Active) {
						repairAlerts[i].Activate(0.25f);
						repairAlerts[i].PhaseAlpha(0.5f);
						repairLabels[i].Activate(0.25f);
						repairLabels[i].PhaseAlpha(0.5f);
					}
				} else if (!point.InDanger) {
					if (repairAlerts[i].Active) {
						repairAlerts[i].Deactivate(0.25f);
						repairLabels[i].Deactivate(0.25f);
					}
				}
				// Damaged points are placed each frame from the camera's screen projection. pos.z
				// is depth, and z <= 0 means the point is behind the camera.
				if (point.Damaged) {
					Vector3 pos = PlayerCamera.Main.WorldToScreenPoint(point.me.position);
					
						if (pos.z > 0 && pos.x > 0 && pos.x < Screen.width && pos.y > 0 && pos.y < Screen.height) {
							// Point is on the screen, the pointer should be shown and scaled to the distance.
							if (pos.z > 30) {
								repairAlerts[i].scale = new Vector2(0.5f, 0.5f);
							} else if (pos.z < 10) {
								repairAlerts[i].scale = new Vector2(1, 1);
							} else {
								float ratio = (1-((pos.z-10.0f)*0.025f));
								repairAlerts[i].scale = new Vector2(ratio, ratio);
							}
							repairAlerts[i].rotation = Quaternion.Euler(0, 0, 0);
							repairAlerts[i].position = new Vector2(pos.x-32, -(pos.y+32));
						} else {
							// Point is not on the screen.
							repairAlerts[i].scale = new Vector2(0.5f, 0.5f);
							// In front of the camera but off screen, the arrow is clamped to the
							// screen edges at half size.
							if (pos.z > 0) {
								repairAlerts[i].position = new Vector2(MathLib.Clamp(pos.x, -16, Screen.width - 48), -MathLib.Clamp(pos.y, 0, Screen.height - 48));
							} else {
								// Behind the camera the x is mirrored and the arrow is pinned to
								// one horizontal edge, with the edge chosen by which half of the
								// screen the projected y falls in.
								repairAlerts[i].position = new Vector2(Screen.width - (MathLib.Clamp(pos.x, 0, Screen.width) - 32), 0);
								if (pos.y < Screen.height*0.5f) {
									repairAlerts[i].position = new Vector2(repairAlerts[i].position.x, -Screen.height + 32);
								}
							}
						}
						// The label follows the arrow, with its offset and size scaled the same
						// way.
						repairLabels[i].position = repairAlerts[i].position + new Vector2(64*repairAlerts[i].scale.x, -21*repairAlerts[i].scale.y);
						repairLabels[i].scale = repairAlerts[i].scale;
				}
			}
			
			// Gun lead indicators.
			for (int i = 0; i < gunSprites.Count; i++) {
				GunSeat gun = guns[i];
				// Destroyed or missing guns are skipped and their sprite keeps its last state.
				if (gun != null) {
					UISprite sprite = gunSprites[i];
					Vector3 pos = gun.screenPosition;
					if (pos.z > 0) {
						if (!sprite.Active) {
							sprite.Activate(0); 
						}
						// Scale is 1 at depth 5 and shrinks 0.025 per unit, reaching 0.5 at z 25
						// and its floor of 0.25 from z 35. Alpha falls twice as fast, reaching 0.5
						// at z 15 and its floor of 0.25 from z 20.
						float scale = MathLib.Clamp(1-((pos.z-5.0f)*0.025f), 0.25f, 1f);
						float alpha = MathLib.Clamp(1-((pos.z-5.0f)*0.05f), 0.25f, 1f);
						sprite.FadeAlpha(alpha, 0);
						sprite.scale = new Vector2(scale, scale);
						sprite.position = new Vector2(pos.x-32, -pos.y);
					} else {
						if (sprite.Active) { 
							sprite.Deactivate(0);
						}
					}
				}
			}
			
			lEngine.Update();
			rEngine.Update();
			cargoBay.Update();
			zeppelin.Update();
			rigging.Update();
			
			// Blip generation - draw a marker on the radar for each of the tracked units' positions.
			int boatCount = 0;
			if (cameraT != null) {
				// Only the camera's yaw is used, so the radar turns with the view heading.
				Quaternion cameraRot = Quaternion.Euler(0, 0, cameraT.rotation.eulerAngles.y);
				// Every marker is turned off first and only the ones reused below are turned on
				// again, so markers for blips that have gone simply disappear.
				foreach (UISprite sprite in blipSprites) {
					if (sprite.Active) {
						// Deactivate all sprites before repositioning so that unused sprites fade away.
						sprite.Deactivate(0);
					}
				}
				tinyBoat.rotation = cameraRot;
				tinyBoat.position = new Vector2(92-3, -77+5);
				foreach (RadarBlip blip in radarBlips) {
					if (blip != null && boatCount < blipSprites.Count) {
						
						// World offsets on x and z are scaled by 0.05 and rotated by the camera
						// heading. A blip 600 units away maps to 30 pixels from the radar centre.
						Vector3 pos = cameraRot*new Vector3((blip.Position.x- cameraT.position.x)*0.05f, (blip.Position.z - cameraT.position.z)*0.05f, 0);
						// 5625 is 75 squared, so only blips within 1500 world units, which is 75
						// pixels, are shown.
						if (pos.sqrMagnitude < 5625) { // 75 is a max unit offset
							UISprite boatSprite = blipSprites[boatCount];
							boatSprite.position = new Vector2(91 + pos.x, -77 - pos.y);
							
							boatSprite.rotation = cameraRot*Quaternion.Euler(0, 0, blip.Rotation.y);
							boatSprite.Activate(0);
							boatCount++;
						}
					}
				}
			}
				
			// Update the repair progress bars.
			if (RepairPoint.Manned != null) {
				// The bar grows as TimeToRepair falls. With 10 seconds of repair done its width is
				// 49.5. Both the plain bar and the full bar are sized the same, so either can be
				// shown at the right length.
				repairBar.scale = new Vector2((RepairPoint.FullRepairTime-RepairPoint.Manned.TimeToRepair)*4.95f, 4f);
				repairBar.position = new Vector2((Screen.width-260)*0.5f +24, -Screen.height*0.5f -15);
				repairBarFull.scale = new Vector2((RepairPoint.FullRepairTime-RepairPoint.Manned.TimeToRepair)*4.95f, 4f);
				repairBarFull.position = new Vector2((Screen.width-260)*0.5f +24, -Screen.height*0.5f -15);
			}
			
			// Update the cargo level.
			if (ShipManager.Instance.cargo != null) {
				// The width is PercentCargo times 95, so a value of 0.5 gives 47.5.
				cargoBar.scale = new Vector2(ShipManager.Instance.cargo.PercentCargo*95, 1);
				cargoBar.position = new Vector2((Screen.width-400)*0.5f +83, -Screen.height+18);
			}

			// Update the score display.
			if (MissionManager.Instance != null) {
				// Distance mode shows the remaining distance to the destination and Survival mode
				// shows the distance travelled. Both are floored to whole units, and only the
				// lowest six digits fit the counter.
				if (MissionManager.Instance.Level.scoringMode == ScoringMode.Distance) {
					this.distance.Update(Mathf.FloorToInt((MissionManager.Instance.DistanceToDestination)));
				} else if (MissionManager.Instance.Level.scoringMode == ScoringMode.Survival) {
					this.distance.Update(Mathf.FloorToInt((MissionManager.Instance.distanceTraveled)));
				}
			}
		}
	}
	
	public void ShowUseRepair() {
		useRepair.Activate(0.1f);
	}
	
	public void ShowUseGun() {
		useGun.Activate(0.1f);
	}
	
	public void HideUseRepair() {
		useRepair.Deactivate(0.1f);
	}
	
	public void HideUseGun() {
		useGun.Deactivate(0.1f);
	}
	
	/// <summary>
	/// The label pulses while the meter, pointers and bar fade in over 0.1 s. The full bar is left
	/// to ShowFullyRepaired.
	/// </summary>
	public void ShowRepair() {
		repairLabel.Activate(0);
		repairLabel.PhaseAlpha(0.5f);
		repairMeter.Activate(0.1f);
		repairPoint1.Activate(0.1f);
		repairPoint2.Activate(0.1f);
		repairPoint3.Activate(0.1f);
		repairPoint4.Activate(0.1f);
		repairBar.Activate(0.1f);
	}
	
	public void HideRepair() {
		repairLabel.Deactivate(0);
		repairPoint1.Deactivate(0.1f);
		repairPoint2.Deactivate(0.1f);
		repairPoint3.Deactivate(0.1f);
		repairPoint4.Deactivate(0.1f);
		repairBar.Deactivate(0.1f);
		repairMeter.Deactivate(0.1f);
	}
	
	/// <summary>
	/// Must be run as a coroutine. The loop body runs once. It shows the meter and the full bar,
	/// plays the optional clip at the world origin, and fades both sprites out after 0.25 s.
	/// </summary>
	public IEnumerator ShowFullyRepaired() {
		while (true) {
			repairMeter.Activate(0);
			repairBarFull.Activate(0);
			if (fullyRepairedSound) { AudioSource.PlayClipAtPoint(fullyRepairedSound, Vector3.zero); }
			yield return new WaitForSeconds(0.25f);
			repairBarFull.Deactivate(0.1f);
			repairMeter.Deactivate(0.1f);
			break;
		}
	}
	
	/// <summary>
	/// This changes alpha over one second instead of deactivating, so the sprites stay active and
	/// ShowCargo can fade them back in.
	/// </summary>
	public void HideCargo() {
		cargoBar.FadeAlpha(0, 1);
		cargoDisplay.FadeAlpha(0, 1);
	}

	public void ShowCargo() {
		cargoBar.FadeAlpha(1, 1);
		cargoDisplay.FadeAlpha(1, 1);
	}
	
	/// <summary>
	/// Duplicates are ignored, so a blip registered twice is drawn once.
	/// </summary>
	public void RegisterBlip(RadarBlip blip) {
		if (!this.radarBlips.Contains(blip)) {
			this.radarBlips.Add(blip);
		}
	}
	
	public void UnregisterBlip(RadarBlip blip) {
		this.radarBlips.Remove(blip);
	}
	
	/// <summary>
	/// There is no duplicate check, so a gun registered twice gets a second lead marker.
	/// </summary>
	public void RegisterGun(GunSeat gun) {
		this.guns.Add(gun);
		UISprite sprite = ui.AddSprite(false, Vector2.zero, new Vector2(1, 1), HUDSprites.YellowCircle);
		gunSprites.Add(sprite);
	}
	
}
