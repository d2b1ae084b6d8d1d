/*
 * Orbit camera for an avatar. Right-drag sets yaw and pitch offsets around target, and keypad plus
 * and minus change the distance. At the minimum distance the view switches to first person and the
 * avatar's renderer is hidden. Update reads the mouse and finds the renderer under targetBody,
 * while FixedUpdate places the camera. In third person the yaw offset drifts back toward behind
 * the avatar while it walks, and a linecast keeps the camera in front of walls.
 */
using UnityEngine;

public class VWCamera : MonoBehaviour {
	public Transform target;
	public Transform targetBody;
	public SkinnedMeshRenderer characterRenderer;
	
	private AvatarWalk theWalker;
	private float mouseDeltaX;
	private float mouseDeltaY;
	private float mouseDownX;
	private float mouseDownY;
	private float initialX;
	private float initialY;
	private float yTarget;
	private Transform cameraTransform;
	private Camera theCamera;
	private RaycastHit hitInfo;
	private bool lockedCamera;
	
	private float cameraDistance = 1f;
	public float idealCameraDistance = 3f;
	private float maxCameraDistance = 10f;
	private float minCameraDistance = 0.1f;
	private float rotationScale = 0.2f;
	public bool acceptTurn = true;
	
	public bool autoAlign = true;

	private float smooth = 7f; // How smoothly the camera follows.
	
	private float wallRepel = 0.5f;
	
	
	
	private Quaternion xAngle = Quaternion.identity; // Camera's angle around target character.
	private Quaternion yAngle = Quaternion.identity; // Camera's angle around target character.
	
	public float verticalOffset = -0.3f;
	
	void Start() {
		theCamera = camera;
		cameraTransform = transform;
		// With cameraDistance at 1, this sets the field of view to 58 degrees.
		theCamera.fieldOfView = Mathf.Clamp(61f-cameraDistance*3f, 50f, 60f);
		SetCharacterAsTarget();
	}
	
	void SetCharacterAsTarget() {
		theWalker = (AvatarWalk)targetBody.GetComponent(typeof(AvatarWalk));
	}
	
	public void FaceCharacter() {
		// A 180 degree yaw offset swings the camera round to the avatar's front, at 1.5 units
		// away.
		mouseDeltaX = 180f;
		mouseDeltaY = 0f;
		idealCameraDistance = 1.5f;
	}
	
	void FixedUpdate() {
		if(lockedCamera) {
			return;
		}
		else {
			float zoomDir = 0f;
			if(Input.GetKey(KeyCode.KeypadMinus)) {
				zoomDir = -1f;
			}
			else if(Input.GetKey(KeyCode.KeypadPlus)) {
				zoomDir = 1f;
			}
			if(zoomDir != 0f) {
				// Zoom changes the distance by 2 units per second, clamped to 0.1..10. Because the
				// clamp returns the bound itself, the exact equality test below is met when fully
				// zoomed in.
				idealCameraDistance = Mathf.Clamp(idealCameraDistance-zoomDir*Time.deltaTime*2f, minCameraDistance, maxCameraDistance);
			}
			
			if(idealCameraDistance == minCameraDistance)
				FirstPerson();
			else
				NewThird();
		}
	}
	
	void Update() {
		if(characterRenderer == null) {
			// The lookup repeats each frame until a renderer is found, so an avatar built later is
			// still picked up.
			Transform body = targetBody.Find("MyAvatar/Hips");
			if(body) {
				characterRenderer = (SkinnedMeshRenderer)body.GetComponent(typeof(SkinnedMeshRenderer));
			}
		}
		// When you right click, mouse screen position is recorded.
		// Right click and drag to move camera around the character.
		if(Input.GetMouseButton (1) && (GUIUtility.hotControl == 0)) {
			if(Input.GetMouseButtonDown(1)) {
				mouseDownX = WinSettings.mouseX;
				// initialX stores the offset shifted by -180, so that Repeat(x,360)-180 gives back
				// the same value when there is no drag. E.g. mouseDeltaX 30 gives initialX -150,
				// Repeat(-150,360) is 210, and 210 minus 180 is 30.
				initialX = mouseDeltaX-180f;
				
				mouseDownY = WinSettings.mouseY;
				initialY = mouseDeltaY;
			}
			if(acceptTurn) {
				// This is the difference in mouse screen positions from when you right click to when you drag.
				mouseDeltaX = Mathf.Repeat(initialX + rotationScale*(WinSettings.mouseX-mouseDownX), 360f)-180f;
				// Each unit of mouse movement turns 0.2 degrees. Yaw wraps to -180..180 and pitch
				// is clamped to -50..80; moving the mouse up lowers pitch.
				mouseDeltaY = Mathf.Clamp(initialY - rotationScale*(WinSettings.mouseY-mouseDownY), -50f, 80f);
			}
			else {
				// With turning off, holding the button keeps the offsets at their values from the
				// press.
				mouseDeltaX = Mathf.Repeat(initialX, 360f)-180f;
				mouseDeltaY = Mathf.Clamp(initialY, -50f, 80f);
			}
		}
	}
	
	void FirstPerson() {
		if(characterRenderer)
			characterRenderer.enabled = false;
		// xAngle holds the pitch rotation and yAngle the yaw; both slerp toward their goals at
		// rate smooth.
		float yAngleTemp = Mathf.Clamp((target.eulerAngles.x+mouseDeltaY), -89, 89);
		float xAngleTemp = target.eulerAngles.y+mouseDeltaX;
		Quaternion rotationX = Quaternion.AngleAxis(yAngleTemp, Vector3.right); // Get new Camera rotationX after translations.
		
		if(xAngle != rotationX) {
			xAngle = Quaternion.Slerp(xAngle, rotationX, smooth * Time.deltaTime);
		}
		
		Quaternion rotationY = Quaternion.AngleAxis(xAngleTemp, Vector3.up); // Get new Camera rotationY after translations.
		
		if(yAngle != rotationY) {
			yAngle = Quaternion.Slerp(yAngle, rotationY, smooth * Time.deltaTime);
		}
		
		transform.position = target.position; // Position of camera desired.
		cameraTransform.rotation = target.rotation;
		// While a yaw offset remains, it decays by 10% per fixed step and the camera looks along
		// the orbit. Once under 0.01 it is zeroed, and the camera follows the target's rotation
		// plus pitch.
		if(Mathf.Abs(mouseDeltaX) > 0.01f) {
			mouseDeltaX *= 0.9f;
			cameraTransform.rotation = yAngle * xAngle;
		}
		else {
			mouseDeltaX = 0f;
			cameraTransform.rotation = target.rotation*xAngle;
		}
	}
	
	void NewThird() {
		if(characterRenderer)
			characterRenderer.enabled = true;
		// Third person adds 20 degrees of pitch on top of the first-person value.
		float yAngleTemp = Mathf.Clamp((target.eulerAngles.x+mouseDeltaY+20), -89, 89);
		float xAngleTemp = target.eulerAngles.y+mouseDeltaX;
		Quaternion rotationX = Quaternion.AngleAxis(yAngleTemp, Vector3.right); // Get new Camera rotationX after translations.
		
		if(xAngle != rotationX) {
			xAngle = Quaternion.Slerp(xAngle, rotationX, smooth * Time.deltaTime);
		}
		
		Quaternion rotationY = Quaternion.AngleAxis(xAngleTemp, Vector3.up); // Get new Camera rotationY after translations.
		
		if(yAngle != rotationY) {
			yAngle = Quaternion.Slerp(yAngle, rotationY, smooth * Time.deltaTime);
		}
		
		Matrix4x4 cameraRotation = new Matrix4x4();
		cameraRotation.SetTRS(target.position, yAngle*xAngle, Vector3.one);
		// The ideal spot is idealCameraDistance behind target and verticalOffset up, in the
		// smoothed orbit frame.
		Vector3 idealPosition = cameraRotation.MultiplyPoint3x4(new Vector3(0, verticalOffset, -idealCameraDistance)); // Position of camera desired.
		if(autoAlign && !Input.GetMouseButton (1)) {
			AlignCamera();
		}
		
		// yTarget eases toward the target's height plus verticalOffset, so the look-at point does
		// not jump with vertical motion.
		yTarget += 10f*Time.deltaTime*((target.position.y+verticalOffset)-yTarget);
		
		// If the line from target to the ideal spot hits a collider, the camera heads instead for
		// the hit point pushed 0.5 out along the surface normal.
		if(Physics.Linecast(target.position, idealPosition, out hitInfo)) // Check if line of camera collides with something, if so then...
		{
			transform.position = Vector3.Lerp(transform.position, hitInfo.point + wallRepel*hitInfo.normal, smooth * Time.deltaTime);
			transform.LookAt(new Vector3(target.position.x, yTarget, target.position.z)); // Determines the direction of the camera.
		}
		else {
			transform.position = Vector3.Lerp(transform.position, idealPosition, smooth * Time.deltaTime);
			transform.LookAt(new Vector3(target.position.x, yTarget, target.position.z)); // Determines the direction of the camera.
		}
	}
	
	void AlignCamera() {
		// While the walker's go is non-zero, the yaw offset shrinks by 8% per step, at most 2
		// degrees, and stops inside ±1. E.g. 30 becomes 28, and 10 becomes 9.2.
		if(theWalker.go != 0) {
			if(mouseDeltaX > 1f) {
				mouseDeltaX -= Mathf.Clamp(0.08f*mouseDeltaX, 0f, 2f);
			}
			else if(mouseDeltaX < -1f) {
				mouseDeltaX -= Mathf.Clamp(0.08f*mouseDeltaX, -2f, 0f);
			}
		}
	}
	
	void ResetFloatCamera() {
		// Zeroes the orbit and sets yTarget directly, skipping its easing.
		mouseDeltaY = 0f;
		mouseDeltaX = 0f;
		yTarget = target.position.y+verticalOffset;
	}
}
