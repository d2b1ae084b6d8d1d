/*
 * Drives the player's camera in one of five modes chosen by pov: first person, third person with
 * mouse pitch and walking sway, a drift toward a win or lose overview point, a backward pull while
 * falling, and a slow push toward the respawn point. Start waits until an object tagged Player
 * exists, then takes its CharacterWalker, and Update does nothing until both are found. Awake
 * exposes this component and its Camera through static fields.
 */
using UnityEngine;
using System.Collections;

public class PlayerCamera : MonoBehaviour {

	public static PlayerCamera playerCam;
	public Transform focus;
	public Transform overviewFocusWin;
	public Transform overviewFocusLose;
	public float idealCameraDistance;
	public LayerMask cameraIgnore;
	public PointOfView initialPov = PointOfView.Third;
	public float firstPersonDistance = 0.1f;
	public float thirdPersonDistance = 4f;
	public float wallSkimDistance = 0.3f;
	public float transitionSpeed = 5f;

	private const float xOffset = 0.4f;
	private const float yOffset = 0.75f;
	private const float xGunOffset = 0f;
	private const float yGunOffset = 0f;
	
	private static Camera main;
	private Transform me;
	private CharacterWalker theControl;
	private float yDelta;
	private float xMod;
	private float addDistance;
	private PointOfView pov = PointOfView.Third;
	private Quaternion wantedRotation;
	private float respawnedAt;
	
	public bool invertY;
	public float ySensitivity = 200f;
	private float zoom = 0f;
	
	public PointOfView View {
		get {
			return pov;
		}
		set {
			pov = value;
		}
	}
	
	public Vector3 AimDirection {
		get {
			return wantedRotation * Vector3.forward;
		}
	}
	
	public Quaternion TargetRotation {
		get {
			return wantedRotation;
		}
	}
	
	public Transform Tform {
		get {
			return me;
		}
	}
	
	public void SetView(PointOfView v) {
		View = v;
		// Third person stores its distance as a negative value. Respawn records the time that
		// Respawn() measures its push from. Overview and Fall change only the mode.
		switch(pov) {
		case PointOfView.First:
			idealCameraDistance = firstPersonDistance;
			break;
		case PointOfView.Third:
			idealCameraDistance = -thirdPersonDistance;
			break;
		case PointOfView.Respawn:
			respawnedAt = Time.time;
			break;
		}
	}
	
	void Awake() {
		playerCam = this;
		main = camera;
		// Any stored InvertY value greater than 0 turns inversion on.
		invertY = PlayerPrefs.GetInt("InvertY", 0) > 0;
	}
	
	public static Camera Main {
		get {
			return main;
		}
	}
	
	IEnumerator Start() {
		me = transform;
		View = initialPov;
		WinSettings.MainCamera = camera;
		// Polls every 0.1 seconds for the Player tag; the loop ends once focus is set, either here
		// or beforehand in the Inspector.
		while(focus == null) {
			GameObject player = GameObject.FindWithTag("Player");
			if(player) {
				focus = player.transform;
			}
			else {
				yield return new WaitForSeconds(0.1f);
				continue;
			}
		}
		
		theControl = (CharacterWalker)focus.GetComponent(typeof(CharacterWalker));
	}
	
	void Update() {
		if(focus && theControl) {
			switch(pov)
			{
			case PointOfView.First:
				FirstPerson();
				break;
			case PointOfView.Third:
				ThirdPerson();
				break;
			case PointOfView.Overview:
				Overview();
				break;
			case PointOfView.Fall:
				Falling();
				break;
			case PointOfView.Respawn:
				Respawn();
				break;
			}
		}
	}
	
	void FirstPerson() {
		me.position = focus.position;
		wantedRotation = focus.rotation;
		me.rotation = Quaternion.Lerp(me.rotation, wantedRotation, 8f*Time.deltaTime);
		// After easing toward the focus rotation, the camera sits 1 unit ahead of the focus along
		// its own forward direction.
		me.position += me.rotation*new Vector3(0f, 0f, 1f);
	}
	
	void ThirdPerson() {
		zoom = Mathf.Clamp(zoom, -3, 3);
		
		float yPull = Input.GetAxis("Mouse Y");
		int invert = (invertY) ? -1 : 1;
		
		// Pitch input away from zero is damped by a gain of ySensitivity/(0.2*|yDelta|) passed to
		// MathLib.Clamp with bounds 0 and ySensitivity. With ySensitivity 200 and yDelta 20 the
		// gain is 50, a quarter of full speed. Pulling back toward zero uses the full
		// ySensitivity.
		if(yDelta >= 0) {
			if(yPull > 0f) {
				float dampen = MathLib.Clamp((ySensitivity)/(0.2f*yDelta), 0, ySensitivity);
				yDelta += dampen*Time.deltaTime*yPull;
			}
			else {
				yDelta += ySensitivity*Time.deltaTime*yPull;
			}
		}
		else {
			if(yPull < 0f) {
				float dampen = MathLib.Clamp((-ySensitivity)/(0.2f*yDelta), 0, ySensitivity);
				yDelta += dampen*Time.deltaTime*yPull;
			}
			else {
				yDelta += ySensitivity*Time.deltaTime*yPull;
			}
		}
		MathLib.RefClamp(ref yDelta, -45f, 30f);
		
		xMod += 0.5f*Input.GetAxis("Mouse X");
		MathLib.RefClamp(ref xMod, -5f, 5f);
		xMod *= (1f-5f*Time.deltaTime);
		
		wantedRotation = focus.rotation;
		// While either movement axis is held, a small sine wobble in pitch and roll is added;
		// standing still uses the plain pitch.
		if(Mathf.Abs(Input.GetAxis("Vertical")) > 0f || Mathf.Abs(Input.GetAxis("Horizontal")) > 0f) {
			wantedRotation = focus.rotation*Quaternion.Euler(invert*-yDelta+0.5f*Mathf.Sin(16f*Time.time), 0f, 0.5f*Mathf.Sin(8f*Time.time));
		}
		else {
			wantedRotation *= Quaternion.Euler(-yDelta*invert, 0f, 0f);
		}
		me.rotation = Quaternion.Lerp(me.rotation, wantedRotation, 8f*Time.deltaTime);
		
		// addDistance eases toward three times the walker's ForwardDistance at rate 4 per second,
		// so the camera pulls back further as that value grows.
		addDistance += 4f*Time.deltaTime*(theControl.ForwardDistance*3f-addDistance);
		me.position = focus.position;
		// The offset is in camera space: 0.4 right, 0.75 up, and back by addDistance plus
		// thirdPersonDistance, less zoom.
		me.position += me.rotation*new Vector3(xOffset, yOffset, -addDistance-thirdPersonDistance+zoom);
	}
	
	void Overview() {
		me.LookAt(focus);
		Transform post = overviewFocusLose;
		// The win post is used only when a MissionManager exists and reports the destination
		// reached.
		if(MissionManager.Instance != null && MissionManager.Instance.DestinationReached)
			post = overviewFocusWin;
		Vector3 delta = me.position-post.position;
		if(delta != Vector3.zero) {
			me.position = MathLib.Lerp3(me.position, post.position, Time.deltaTime);
		}
	}
	
	void Falling() {
		me.LookAt(focus.position+new Vector3(xOffset, yOffset, 0f));
		// Backs away at 10 units per second along the camera's own backward direction while
		// looking at a point offset from the focus.
		me.position += me.forward*-10f*Time.deltaTime;
	}
	
	void Respawn() {
		Transform point = ShipManager.Instance.RespawnPoint;
		// Starts 2 back and 0.5 up from the respawn point, then moves 0.875 forward and 0.0625 up
		// per second. E.g. 4 seconds after SetView(Respawn) it is 1.5 ahead and 0.75 up, facing
		// back along -point.forward.
		me.position = point.position + (point.forward*-2f+point.up*0.5f) + (point.forward*3.5f+point.up*0.25f)*(Time.time-respawnedAt)*0.25f;
		me.forward = -point.forward;
	}
}
