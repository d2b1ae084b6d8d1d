/*
 * Runs one crewed gun turret: a player who stands in its trigger and presses Use is seated, and
 * from then on mouse input swings a camera focus, the yaw and pitch transforms follow it within
 * maxAngles, and Fire1 drives the child SpawnPoint while ammunition lasts. Update sends each frame
 * down LocalUpdate when this client controls the gun, or down RemoteUpdate, which replays
 * rotations that another player's client sent. In a network game, OnSendUpdates and OnReceiveEvent
 * trade a cached GState event (angles, firing flag, ammunition, controller id) and decide through
 * SetLocalControl which client owns the gun. The static Usable lets only one seat at a time offer
 * the Use prompt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(CapsuleCollider))]
public class GunSeat : MonoBehaviour
{
	/// <summary>
	/// Magazine size; LocalUpdate refills currentAmmunition to this value all at once after
	/// reloadTime seconds without firing.
	/// </summary>
	public int ammunition = 1;
	public float reloadTime;
	public enum ReticleType
	{
		Cross,
		Circle
	}
	/// <summary>
	/// The seat whose Use prompt is showing; only one is offered at a time.
	/// </summary>
	public static GunSeat Usable;
	/// <summary>
	/// Player collider inside the trigger, set only while this seat is Usable.
	/// </summary>
	private Collider touching;
	public GunSeat.ReticleType reticleType;
	public float sightRatio = 0.05f;
	public Vector3 maxAngles = Vector3.zero;
	public Vector3 screenPosition = Vector3.zero;
	/// <summary>
	/// Smoothed viewport position of the aim point, handed to the HUD every frame while seated.
	/// </summary>
	protected Vector3 reticle = Vector3.zero;
	public float shake;
	public float fovChange;
	protected int currentAmmunition;
	/// <summary>
	/// Seconds since the trigger was last held; firing sets it back to zero every frame.
	/// </summary>
	protected float reloadingFor;
	protected float reloadSpeed;
	protected SpawnPoint shooter;
	protected Transform barrel;
	protected Transform sitsT;
	protected Transform me;
	/// <summary>
	/// Seconds seated; in the first half second MoveSeatedPlayer always pins the player to the
	/// seat.
	/// </summary>
	protected float seatedTime;
	protected CharacterController controller;
	protected CharacterWalker walker;
	protected Camera cam;
	protected Transform camT;
	protected Transform target;
	protected Rect sightRect;
	protected Rect crosshairRect;
	/// <summary>
	/// Seconds until the next target search; a search that finds a target sets it to one second.
	/// </summary>
	protected float timeToTarget;
	/// <summary>
	/// View offset in degrees (x pitch, y yaw) between the focus and the barrel; LockAngles turns
	/// the gun to use it up.
	/// </summary>
	protected Vector2 lookAway = Vector2.zero;
	/// <summary>
	/// Euler shake added to the focus, decaying toward zero.
	/// </summary>
	protected Vector3 shaky = Vector3.zero;
	/// <summary>
	/// Rest pose: pitch from pitchTransform, yaw from yawTransform, both local Euler angles.
	/// </summary>
	private Vector3 startAngles;
	public float effectiveRange = 1500f;
	public bool locksOn;
	public Guns.Type gunType;
	public GunMount mountPoint;
	public string tipKey = "";
	public bool networkSingleShots;
	public bool localObject = true;
	private long lastTimestamp = 0L;
	private InterpolatedQuaternion lerp;
	public Transform pitchTransform;
	public Transform yawTransform;
	public Transform focus;
	private Quaternion originalFocusR;
	private Vector3 originalFocusP;
	/// <summary>
	/// Bounds for lookAway, taken from maxAngles in Awake.
	/// </summary>
	private Vector2 lookAwayLimit;
	private Vector3 playerReturn;
	private Vector3 colliderCenter;
	public int invert;
	/// <summary>
	/// User id of the player controlling the gun in a network game, or zero when it is free.
	/// </summary>
	private long controllerId;
	/// <summary>
	/// Last non-zero controller; only that client keeps sending GState, so the release
	/// (controllerId zero) still goes out.
	/// </summary>
	private long lastControllerId = 0L;
	/// <summary>
	/// Timestamp of the last GState applied; events that are not newer are ignored.
	/// </summary>
	protected long lastRemoteUpdate;
	/// <summary>
	/// CreateTime of the last remote state applied; zero after a change of controller.
	/// </summary>
	private long lastDataTime = 0L;
	/// <summary>
	/// Time.time when remote data last advanced; RemoteUpdate takes control back three seconds
	/// after it.
	/// </summary>
	private float lastNewDataReceived;
	/// <summary>
	/// Time.time of the last seated frame; OnSendUpdates keeps broadcasting for one second after
	/// it.
	/// </summary>
	private float lastSeatedAt;
	private bool registered;
	private VWEvent evt;
	private VWEvent fireEvent;
	/// <summary>
	/// Window of the latest mouse deltas averaged by SmoothedInput.
	/// </summary>
	private List<Vector2> mouseSamples = new List<Vector2>();
	/// <summary>
	/// Set once movement keys are let go while seated, so that a key held when sitting down does
	/// not eject the player.
	/// </summary>
	private bool released = false;
	private uint count = 0u;
	/// <summary>
	/// Previous reticle value, the base of the low-pass filter in LockAngles.
	/// </summary>
	private Vector3 lastRet = Vector3.zero;
	private string controllerStr = "";
	private string lastControllerStr = "";

	private const float NoDataControlTimeout = 3f;
	private const int samplesRequired = 4;
	/// <summary>
	/// Weight of each sample, so that four samples give their mean.
	/// </summary>
	private const float sampleWeight = 0.25f;

	public bool InUse
	{
		get
		{
			// A gun under remote control counts as in use even with nobody seated here.
			return this.sitsT != null || !this.localObject;
		}
	}

	public float ReloadPercent
	{
		get
		{
			// Zero just after firing, reaching one as the magazine refills.
			return this.reloadingFor / this.reloadTime;
		}
	}

	private void Awake()
	{
		this.me = base.transform;
		// The barrel is the first SpawnPoint under this object; Awake relies on one being there.
		this.shooter = base.GetComponentInChildren(typeof(SpawnPoint)) as SpawnPoint;
		this.barrel = this.shooter.transform;
		// Pitch is read from the pitch transform's x and yaw from the yaw transform's y, even when
		// both are the same transform.
		this.startAngles = new Vector3(this.pitchTransform.localEulerAngles.x, this.yawTransform.localEulerAngles.y, 0f);
		this.originalFocusR = this.focus.localRotation;
		this.originalFocusP = this.focus.localPosition;
		// The view may look away from the barrel as far as the gun itself can turn.
		this.lookAwayLimit = new Vector2(this.maxAngles.x, this.maxAngles.y);
		this.currentAmmunition = this.ammunition;
		// Kept as a rate; reloadingFor itself counts up in seconds.
		this.reloadSpeed = 1f / this.reloadTime;
		// Targets are sought in a box about the centre of the view, sightRatio of the screen each way.
		this.sightRect = new Rect(Screen.width * (0.5f - this.sightRatio), Screen.height * (0.5f - this.sightRatio), Screen.width * this.sightRatio * 2f, Screen.height * this.sightRatio * 2f);
		// The interpolator starts at the rest pose, so a remote gun shows that pose until data
		// arrives.
		this.lerp = new InterpolatedQuaternion(Quaternion.Euler(this.startAngles), 4f);
	}

	private void Update()
	{
		this.UseTest();
		if (this.localObject)
		{
			this.LocalUpdate();
			if (this.sitsT != null)
			{
				SpriteHUD.Instance.SetReticle(Color.white, this.reticleType, this.reticle, this.currentAmmunition, this.ammunition, this.ReloadPercent);
				// Tracked only while seated here; OnSendUpdates uses it to keep sending for a
				// second after leaving.
				this.lastSeatedAt = Time.time;
			}
		}
		else
		{
			this.RemoteUpdate();
		}
	}

	/// <summary>
	/// Also sets the object name, which serves as its network key for ClearReceivedData and
	/// RemoveObject.
	/// </summary>
	private void SetGunName(string gunName)
	{
		base.name = gunName;
		// The registered flag makes renaming again keep the first events and callbacks.
		if (MultiplayerGame.IsNetworkGame && !this.registered)
		{
			// Gun state goes unverified and cached, while Fire below goes verified and uncached,
			// so that single shots are not dropped or replayed.
			this.evt = new VWEvent("GState", base.name, VWEvent.Delivery.Unverified, VWEvent.Caching.Cache, "");
			this.fireEvent = new VWEvent("Fire", base.name, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, "");
			NetworkObjectManager.Instance.RegisterObject(base.gameObject, this.OnSendUpdates, this.OnReceiveEvent);
			this.registered = true;
		}
	}

	public virtual void RemoteUpdate()
	{
		// Only yaw's y and pitch's x are taken from the interpolated rotation; the other axes of
		// each transform are kept.
		this.lerp.Update();
		Vector3 eulerAngles = this.lerp.Value.eulerAngles;
		this.yawTransform.localRotation = Quaternion.Euler(this.yawTransform.localRotation.eulerAngles.x, eulerAngles.y, this.yawTransform.localRotation.eulerAngles.z);
		this.pitchTransform.localRotation = Quaternion.Euler(eulerAngles.x, this.pitchTransform.localRotation.eulerAngles.y, this.pitchTransform.localRotation.eulerAngles.z);
		// When the controlling client goes silent for three seconds, this client takes the gun
		// back.
		if (Time.time > this.lastNewDataReceived + NoDataControlTimeout)
		{
			this.SetLocalControl(true);
		}
	}

	public virtual void LocalUpdate()
	{
		// Nothing is aimed or fired while paused (timeScale zero) or before SeatPlayer has set the
		// camera.
		if (this.sitsT != null && this.cam != null && Time.timeScale > 0f)
		{
			this.seatedTime += Time.deltaTime;
			if (this.timeToTarget > 0f)
			{
				this.timeToTarget -= Time.deltaTime;
			}
			else
			{
				this.target = null;
				// Takes the first target whose screen point is in front of the camera (z above
				// zero), closer than effectiveRange along the view and inside sightRect; the list
				// order decides ties.
				foreach (Target target in Target.AllTargets)
				{
					if (target != null && target.me != null)
					{
						Vector3 vector = this.cam.WorldToScreenPoint(target.me.position);
						if (vector.z > 0f && vector.z < this.effectiveRange)
						{
							if (this.sightRect.Contains(vector))
							{
								this.target = target.me;
								// A hit is kept one second before the next search; with no hit the
								// timer stays at or below zero and the search runs every frame.
								this.timeToTarget = 1f;
								break;
							}
						}
					}
				}
			}
			if (this.currentAmmunition > 0)
			{
				if (Input.GetButton("Fire1"))
				{
					this.shooter.defaultTarget = this.target;
					// Single-shot guns fire one round per SpawnPoint recharge and tell other
					// clients with a Fire event; other guns only hold the spawn flag, which is
					// also mirrored through GState.
					if (this.networkSingleShots)
					{
						if (this.shooter.RechargeTime <= 0f)
						{
							this.shaky += UnityEngine.Random.insideUnitSphere * this.shake;
							if (this.fovChange != 0f)
							{
								// Kicks the camera: for example fovChange 10 drops the view to 50
								// degrees and pulls the focus back by 0.5 units, both eased back
								// in LockAngles.
								PlayerCamera.Main.fieldOfView = 60f - this.fovChange;
								this.focus.position -= this.focus.forward * this.fovChange * 0.05f;
							}
							this.shooter.Spawn();
							if (MultiplayerGame.IsNetworkGame && NetworkObjectManager.Instance)
							{
								NetworkObjectManager.Instance.SendEvent(this.fireEvent);
							}
						}
					}
					else
					{
						// Continuous fire adds shake in proportion to time, not per shot.
						this.shaky += UnityEngine.Random.insideUnitSphere * this.shake * Time.deltaTime;
						this.shooter.spawn = true;
					}
					// Holding the trigger keeps the reload from finishing.
					this.reloadingFor = 0f;
				}
				else
				{
					this.shooter.spawn = false;
				}
			}
			if (Input.GetButtonUp("Fire1"))
			{
				this.shooter.spawn = false;
				this.target = null;
				this.shooter.defaultTarget = null;
			}
			this.LockAngles();
		}
		else
		{
			this.ResetAngles();
		}
		// Runs whether seated or not, so an empty or abandoned gun stops firing and still reloads.
		if (this.currentAmmunition <= 0)
		{
			this.shooter.spawn = false;
		}
		this.reloadingFor += Time.deltaTime;
		// For example, with reloadTime 2 and ammunition 30, a gun with 5 rounds left is full again
		// two seconds after the trigger is released.
		if (this.reloadingFor >= this.reloadTime && this.currentAmmunition < this.ammunition)
		{
			this.reloadingFor = 0f;
			this.currentAmmunition = this.ammunition;
		}
	}

	public void DidPause(bool pause)
	{
		if (pause)
		{
			this.shooter.spawn = false;
		}
	}

	public void OnSpawn()
	{
		// Each call uses one round; LocalUpdate stops the spawn flag at zero.
		this.currentAmmunition--;
	}

	/// <summary>
	/// Eases the gun toward its rest pose by a deltaTime fraction each frame, so the approach slows
	/// as it nears.
	/// </summary>
	public void ResetAngles()
	{
		Vector3 yawAngles = this.yawTransform.localEulerAngles;
		if (yawAngles.y != this.startAngles.y)
		{
			this.yawTransform.localRotation = Quaternion.Lerp(this.yawTransform.localRotation, Quaternion.Euler(this.yawTransform.localEulerAngles.x, this.startAngles.y, this.yawTransform.localEulerAngles.z), Time.deltaTime);
		}
		Vector3 pitchAngles = this.pitchTransform.localEulerAngles;
		if (pitchAngles.x != this.startAngles.x)
		{
			this.pitchTransform.localRotation = Quaternion.Lerp(this.pitchTransform.localRotation, Quaternion.Euler(this.startAngles.x, this.pitchTransform.localEulerAngles.y, this.pitchTransform.localEulerAngles.z), Time.deltaTime);
		}
	}

	/// <summary>
	/// Mouse input moves the view (focus) first, within lookAwayLimit, and the gun then swings
	/// toward the view at a capped rate, taking the turn it made off lookAway so that view and
	/// barrel meet.
	/// </summary>
	public void LockAngles()
	{
		Vector2 mouseMove = this.SmoothedInput();
		float yawDelta = 10f;
		float pitchDelta = 8f;
		yawDelta *= mouseMove.x;
		// Scale of ten degrees per unit of yaw input and eight per unit of pitch; invert sets the
		// sign of pitch, and zero blocks pitch.
		pitchDelta *= -mouseMove.y * this.invert;
		this.focus.localPosition = MathLib.Lerp3(this.focus.localPosition, this.originalFocusP, Time.deltaTime * 2f);
		this.lookAway.y += yawDelta;
		this.lookAway.y = MathLib.Clamp(this.lookAway.y, -this.lookAwayLimit.y, this.lookAwayLimit.y);
		this.lookAway.x += pitchDelta;
		this.lookAway.x = MathLib.Clamp(this.lookAway.x, -this.lookAwayLimit.x, this.lookAwayLimit.x);
		this.focus.localRotation = this.originalFocusR * Quaternion.Euler(this.lookAway.x, this.lookAway.y, 0f);
		// Looking along its own forward drops any roll the composed rotation held.
		this.focus.LookAt(this.focus.position + this.focus.forward);
		this.focus.localRotation *= Quaternion.Euler(this.shaky);
		this.shaky = MathLib.Lerp3(this.shaky, Vector3.zero, Time.deltaTime * 2f);
		if (this.fovChange != 0f)
		{
			PlayerCamera.Main.fieldOfView = Mathf.Lerp(PlayerCamera.Main.fieldOfView, 60f, Time.deltaTime);
		}
		// Offsets from rest are brought from 0..360 into (-180, 180]; for example 350 becomes -10.
		float pitchAngle = this.pitchTransform.localEulerAngles.x - this.startAngles.x;
		float yawAngle = this.yawTransform.localEulerAngles.y - this.startAngles.y;
		if (pitchAngle > 180f)
		{
			pitchAngle = -(360f - pitchAngle);
		}
		if (yawAngle > 180f)
		{
			yawAngle = -(360f - yawAngle);
		}
		// With one transform for both axes, both angles are clamped and written in one rotation so
		// neither write wipes out the other.
		if (this.yawTransform == this.pitchTransform)
		{
			this.pitchTransform.localRotation = Quaternion.Euler(this.startAngles.x + MathLib.Clamp(pitchAngle, -this.maxAngles.x, this.maxAngles.x), this.startAngles.y + MathLib.Clamp(yawAngle, -this.maxAngles.y, this.maxAngles.y), this.yawTransform.localEulerAngles.z);
		}
		else
		{
			this.yawTransform.localRotation = Quaternion.Euler(this.yawTransform.localEulerAngles.x, this.startAngles.y + MathLib.Clamp(yawAngle, -this.maxAngles.y, this.maxAngles.y), this.yawTransform.localEulerAngles.z);
			this.pitchTransform.localRotation = Quaternion.Euler(this.startAngles.x + MathLib.Clamp(pitchAngle, -this.maxAngles.x, this.maxAngles.x), this.pitchTransform.localEulerAngles.y, this.pitchTransform.localEulerAngles.z);
		}
		// Turn rate is six times the offset per second, capped at 90 degrees per second of pitch
		// and 120 of yaw; for example lookAway.y 30 at deltaTime 0.02 gives 3.6, capped to 2.4.
		yawDelta = this.lookAway.y * Time.deltaTime * 6f;
		pitchDelta = this.lookAway.x * Time.deltaTime * 6f;
		MathLib.RefClamp(ref pitchDelta, -90f * Time.deltaTime, 90f * Time.deltaTime);
		MathLib.RefClamp(ref yawDelta, -120f * Time.deltaTime, 120f * Time.deltaTime);
		yawAngle += yawDelta;
		pitchAngle += pitchDelta;
		if (pitchAngle > 180f)
		{
			pitchAngle = -(360f - pitchAngle);
		}
		if (yawAngle > 180f)
		{
			yawAngle = -(360f - yawAngle);
		}
		Quaternion yawRotation = this.yawTransform.localRotation;
		Quaternion pitchRotation = this.pitchTransform.localRotation;
		// An axis turns only while strictly inside its limit; at the limit lookAway keeps its
		// remainder and the view stays off the barrel.
		if (yawAngle > -this.maxAngles.y && yawAngle < this.maxAngles.y)
		{
			yawRotation = this.yawTransform.localRotation * Quaternion.Euler(0f, yawDelta, 0f);
			this.lookAway.y -= yawDelta;
		}
		if (pitchAngle > -this.maxAngles.x && pitchAngle < this.maxAngles.x)
		{
			pitchRotation = this.pitchTransform.localRotation * Quaternion.Euler(pitchDelta, 0f, 0f);
			this.lookAway.x -= pitchDelta;
		}
		this.yawTransform.localRotation = Quaternion.Lerp(this.yawTransform.localRotation, yawRotation, 0.25f);
		this.pitchTransform.localRotation = Quaternion.Lerp(this.pitchTransform.localRotation, pitchRotation, 0.25f);
		this.yawTransform.localRotation = yawRotation;
		this.pitchTransform.localRotation = pitchRotation;
		// The aim point is effectiveRange ahead of the barrel; each frame the reticle moves a
		// quarter of the way to it.
		this.reticle = this.lastRet + 0.25f * (PlayerCamera.Main.WorldToViewportPoint(this.barrel.position + this.barrel.forward * this.effectiveRange) - this.lastRet);
		this.lastRet = this.reticle;
		this.MoveSeatedPlayer();
	}

	private void OnTriggerStay(Collider other)
	{
		// A seat is offered only when no other seat is Usable and this one is empty and not
		// already touched.
		if (GunSeat.Usable == null && this.sitsT == null && this.touching == null && other.gameObject.CompareTag("Player"))
		{
			GunSeat.Usable = this;
			this.touching = other;
			SpriteHUD.Instance.ShowUseGun();
		}
	}

	private void UseTest()
	{
		// Fires on the Use press alone; a player already seated or outside the trigger is ignored.
		if (base.enabled && this.sitsT == null && Time.timeScale > 0f && Input.GetButtonDown("Use") && this.touching != null && this.touching.gameObject.CompareTag("Player"))
		{
			// Clears input so the same Use press and axes are not read again this frame.
			Input.ResetInputAxes();
			if (MultiplayerGame.IsNetworkGame)
			{
				// In a network game a seat controlled by someone else (non-zero controllerId)
				// cannot be taken.
				if (this.controllerId == 0L)
				{
					this.sitsT = this.touching.transform;
					this.SeatPlayer();
					if (MultiplayerGame.IsNetworkGame && MultiplayerGame.Current != null)
					{
						long id = MultiplayerGame.Current.LocalPlayer.User.Id;
						this.controllerId = id;
						this.lastControllerId = id;
						this.SetLocalControl(true);
						// Pending data for this gun is discarded and only later events are
						// applied.
						MultiplayerManager.instance.ClearReceivedData(base.name);
						this.lastRemoteUpdate = MultiplayerManager.LastServerTime;
					}
				}
			}
			else
			{
				this.sitsT = this.touching.transform;
				this.SeatPlayer();
			}
		}
	}

	private void OnMissionEnd()
	{
		this.UnseatPlayer();
		base.enabled = false;
	}

	private void OnShipDeath()
	{
		this.UnseatPlayer();
		base.enabled = false;
	}

	private void MoveSeatedPlayer()
	{
		// The player's controller is moved each frame by the gap to the seat centre (the collider
		// centre in world terms), so the player sits there until real movement input comes.
		if (this.seatedTime < 0.5f || (Input.GetAxis("Vertical") == 0f && Input.GetAxis("Horizontal") == 0f))
		{
			CapsuleCollider capsuleCollider = base.collider as CapsuleCollider;
			Vector3 seatOffset = this.me.TransformDirection(capsuleCollider.center);
			Vector3 motion = new Vector3(this.me.position.x - this.sitsT.position.x + seatOffset.x, this.me.position.y - this.sitsT.position.y + seatOffset.y, this.me.position.z - this.sitsT.position.z + seatOffset.z);
			if (this.controller)
			{
				this.controller.Move(motion);
			}
		}
		else if (this.released && (Input.GetButtonDown("Vertical") || Input.GetButtonDown("Horizontal")))
		{
			this.UnseatPlayer();
			Input.ResetInputAxes();
			this.released = false;
		}
		else if (Input.GetButtonUp("Vertical") || Input.GetButtonUp("Horizontal"))
		{
			Input.ResetInputAxes();
			this.released = true;
		}
	}

	/// <summary>
	/// Assumes the seated transform carries a CharacterWalker, which is set to seated without a
	/// check.
	/// </summary>
	private void SeatPlayer()
	{
		SpriteHUD.Instance.HideUseGun();
		PlayerCamera.playerCam.SetView(PointOfView.First);
		PlayerCamera.playerCam.focus = this.focus;
		this.walker = (this.sitsT.GetComponent(typeof(CharacterWalker)) as CharacterWalker);
		this.controller = (this.sitsT.GetComponent(typeof(CharacterController)) as CharacterController);
		SkinnedMeshRenderer skinnedMeshRenderer = this.sitsT.GetComponentInChildren(typeof(SkinnedMeshRenderer)) as SkinnedMeshRenderer;
		if (skinnedMeshRenderer)
		{
			skinnedMeshRenderer.enabled = false;
		}
		AnimationManager animationManager = this.sitsT.GetComponentInChildren(typeof(AnimationManager)) as AnimationManager;
		if (animationManager)
		{
			animationManager.CrossFadeAnimation("gunner");
			animationManager.respondToInput = false;
		}
		this.walker.seated = true;
		this.cam = PlayerCamera.playerCam.camera;
		this.camT = this.cam.transform;
		this.lookAway = Vector2.zero;
		// Tips appear only offline, a short delay after sitting, and at most once for each tipKey
		// in the campaign.
		if (this.tipKey != "" && !MultiplayerGame.IsNetworkGame)
		{
			base.Invoke("TryShowHelp", 0.2f);
		}
	}

	private void TryShowHelp()
	{
		if (Campaign.Instance != null && !Campaign.Instance.tipsViewed.Contains(this.tipKey))
		{
			PopupHelp.Instance.OnOnetimeHelpEvent(this.tipKey);
			Campaign.Instance.tipsViewed.Add(this.tipKey);
		}
	}

	/// <summary>
	/// Undoes SeatPlayer and clears targeting and the focus pose; nothing happens when no one is
	/// seated.
	/// </summary>
	private void UnseatPlayer()
	{
		if (this.sitsT)
		{
			this.seatedTime = 0f;
			if (PlayerCamera.playerCam.View == PointOfView.First)
			{
				PlayerCamera.playerCam.SetView(PointOfView.Third);
			}
			PlayerCamera.playerCam.focus = this.sitsT;
			PlayerCamera.Main.fieldOfView = 60f;
			if (this.walker)
			{
				this.walker.seated = false;
			}
			SkinnedMeshRenderer skinnedMeshRenderer = this.sitsT.GetComponentInChildren(typeof(SkinnedMeshRenderer)) as SkinnedMeshRenderer;
			if (skinnedMeshRenderer)
			{
				skinnedMeshRenderer.enabled = true;
			}
			AnimationManager animationManager = this.sitsT.GetComponentInChildren(typeof(AnimationManager)) as AnimationManager;
			if (animationManager)
			{
				animationManager.respondToInput = true;
			}
			this.mountPoint.DismountPlayer(this.sitsT);
			this.sitsT = null;
			this.cam = null;
			this.camT = null;
			this.shooter.spawn = false;
			this.target = null;
			this.shooter.defaultTarget = null;
			SpriteHUD.Instance.HideReticle();
			this.focus.localRotation = this.originalFocusR;
			this.focus.localPosition = this.originalFocusP;
			if (this.localObject && MultiplayerGame.IsNetworkGame)
			{
				// Sets the gun free for others; OnSendUpdates keeps sending for a second after
				// lastSeatedAt, so the zero reaches them.
				this.controllerId = 0L;
			}
		}
	}

	/// <summary>
	/// The first three calls return raw input; after that it returns the mean of the last four
	/// samples, for example 1, 2, 3 and 4 give 2.5, and drops the oldest so the window stays at
	/// four.
	/// </summary>
	private Vector2 SmoothedInput()
	{
		Vector2 input = new Vector2(Input.GetAxis("Mouse X") * WinSettings.mouseScaling.x, Input.GetAxis("Mouse Y") * WinSettings.mouseScaling.y);
		this.mouseSamples.Add(input);
		if (this.mouseSamples.Count < samplesRequired)
		{
			return input;
		}
		Vector2 mean = Vector3.zero;
		foreach (Vector2 sample in this.mouseSamples)
		{
			mean += sample * sampleWeight;
		}
		this.mouseSamples.RemoveAt(0);
		return mean;
	}

	private void OnTriggerExit(Collider other)
	{
		// Unseats only when the collider leaving is the seated player.
		if (this.sitsT && other.gameObject.tag == "Player" && this.sitsT == other.transform)
		{
			this.UnseatPlayer();
		}
		if (GunSeat.Usable == this)
		{
			GunSeat.Usable = null;
			this.touching = null;
			SpriteHUD.Instance.HideUseGun();
		}
	}

	/// <summary>
	/// Unity's == also holds for a destroyed component, so callbacks that arrive after destruction
	/// do nothing.
	/// </summary>
	public virtual void OnSendUpdates(List<VWEvent> events)
	{
		if (this == null)
		{
			return;
		}
		this.count += 1u;
		// A gun shown as remote whose controller is now the local player is made local.
		if (this.controllerId == MultiplayerGame.Current.LocalPlayer.User.Id && !this.localObject)
		{
			this.SetLocalControl(true);
		}
		// Only the last local controller sends, and only within a second of being seated, so idle
		// clients stay quiet.
		if (this.localObject && this.lastControllerId == MultiplayerGame.Current.LocalPlayer.User.Id && this.lastSeatedAt + 1f > Time.time)
		{
			Vector3 yawAngles = this.yawTransform.localRotation.eulerAngles;
			Vector3 pitchAngles = this.pitchTransform.localRotation.eulerAngles;
			this.evt.SetVector("r", pitchAngles.x, yawAngles.y, 0f);
			this.evt.SetFlag(0, this.shooter.spawn);
			this.evt.SetInteger("a", this.currentAmmunition);
			this.evt.SetInteger("c", this.controllerId);
			events.Add(this.evt);
		}
	}

	public void SetLocalControl(bool local)
	{
		if (Application.isEditor)
		{
			Debug.Log(base.name + " SetLocalControl " + local);
		}
		this.localObject = local;
		// The SpawnPoint is told by message whether it acts locally.
		this.shooter.SendMessage("SetLocal", local);
		// Losing control while seated ejects the local player and withdraws the Use prompt.
		if (!local && this.sitsT != null)
		{
			this.UnseatPlayer();
			if (GunSeat.Usable == this)
			{
				GunSeat.Usable = null;
			}
			if (this.touching != null)
			{
				this.touching = null;
			}
		}
		else if (local && this.sitsT == null)
		{
			this.controllerId = 0L;
		}
		// Events stamped before this moment are ignored from here on.
		this.lastRemoteUpdate = MultiplayerManager.LastServerTime;
	}

	public virtual void OnReceiveEvent(VWEvent evt)
	{
		if (this == null)
		{
			return;
		}
		// Older GState events are dropped by Timestamp; Fire and ReleaseCtrl are handled in the
		// branches below.
		if (evt.Action == "GState" && evt.Timestamp > this.lastRemoteUpdate)
		{
			// When the local player is not the controller, the sender's word on the controller is
			// taken: the sender itself becomes remote owner, and the local player named means
			// taking control.
			if (this.controllerId != MultiplayerGame.Current.LocalPlayer.User.Id)
			{
				long sentController = evt.GetInteger("c");
				if (sentController != this.controllerId)
				{
					this.controllerId = sentController;
					if (this.controllerId != 0L)
					{
						this.lastControllerId = this.controllerId;
						this.lastDataTime = 0L;
					}
					if (this.controllerId == evt.UserId)
					{
						this.SetLocalControl(false);
					}
					else if (this.controllerId == MultiplayerGame.Current.LocalPlayer.User.Id)
					{
						this.SetLocalControl(true);
					}
				}
			}
			else
			{
				// When the local player holds the gun, a newer claim by someone else wins and this
				// client gives way; otherwise it confirms local control.
				long sentController = evt.GetInteger("c");
				if (sentController != 0L && evt.CreateTime > this.lastDataTime)
				{
					this.controllerId = sentController;
					this.lastControllerId = this.controllerId;
					this.lastDataTime = 0L;
					this.SetLocalControl(false);
				}
				else if (this.controllerId == MultiplayerGame.Current.LocalPlayer.User.Id)
				{
					this.SetLocalControl(true);
				}
			}
			// A controller that is no longer connected frees the gun and hands it to this client.
			if (this.controllerId != 0L)
			{
				if (!MultiplayerManager.instance.IsPlayerConnected(this.controllerId))
				{
					this.controllerId = 0L;
					Debug.Log("Disconnected controller");
					this.SetLocalControl(true);
				}
			}
			if (this.lastControllerId != 0L)
			{
				if (!MultiplayerManager.instance.IsPlayerConnected(this.lastControllerId))
				{
					this.lastControllerId = 0L;
					Debug.Log("Disconnected lastController");
				}
			}
			if (!this.localObject)
			{
				Vector3 angles = UnityEventClient.GetVector3("r", evt);
				Quaternion q = Quaternion.Euler(angles);
				this.lerp.AddDataPoint(q);
				// The firing flag is mirrored only for continuous guns, because single shots come
				// as Fire events.
				this.shooter.spawn = !this.networkSingleShots && evt.GetFlag(0);
				this.currentAmmunition = (int)evt.GetInteger("a");
				// The timeout clock moves only when the sender's CreateTime advances, so repeated
				// cached state does not keep a silent controller alive.
				if (evt.CreateTime > this.lastDataTime)
				{
					this.lastNewDataReceived = Time.time;
				}
				this.lastDataTime = evt.CreateTime;
			}
			this.lastRemoteUpdate = evt.Timestamp;
		}
		else if (!this.localObject && this.networkSingleShots && evt.Action == "Fire")
		{
			this.shooter.Spawn();
		}
		else if (evt.Action == "ReleaseCtrl")
		{
			this.shooter.spawn = false;
		}
	}

	/// <summary>
	/// A player who leaves no longer counts as controller or last controller.
	/// </summary>
	public void OnUserLeft(long userId)
	{
		if (this.controllerId == userId)
		{
			this.controllerId = 0L;
		}
		if (this.lastControllerId == userId)
		{
			this.lastControllerId = 0L;
		}
	}

	public void OnDisable()
	{
		// Only the owning client takes the gun off the network manager, using its name.
		if (NetworkObjectManager.Instance != null && this.localObject)
		{
			NetworkObjectManager.Instance.RemoveObject(base.name);
		}
	}
}
