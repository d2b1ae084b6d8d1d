/*
 * Turns the transform from mouse input averaged over the last four frames. Yaw and pitch angles
 * are accumulated, clamped and applied on top of the rotation captured in Start. The axes mode
 * picks yaw only, pitch only or both, and only the yaw-only mode also reads the keyboard Turn
 * axis. Rotate adds angles from outside and Clear zeroes them; both take effect on the next
 * unpaused Update. A DidPause message freezes updates.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Camera-Control/Mouse Look")]
public class MouseLook : MonoBehaviour
{
	public enum RotationAxes {
		MouseXAndY = 0,
		MouseX = 1,
		MouseY = 2
	}
	public RotationAxes axes = RotationAxes.MouseXAndY;
	
	public float sensitivityX = 15F;
	public float sensitivityY = 15F;

	public float minimumX = -360F;
	public float maximumX = 360F;

	public float minimumY = -60F;
	public float maximumY = 60F;

	public float degreesPerSecond = 60;
	public float keyboardSensitivity = 3;

	
	/// <summary>
	/// These two stay paired: a weight of 0.25 over four samples makes the sum an average.
	/// </summary>
	private int samplesRequired = 4;
	private float sampleWeight = 0.25f;
	private List<Vector3> mouseSamples = new List<Vector3>();
	
	private float targetRotationX = 0.0f;
	private float targetRotationY = 0.0f;
	private float rotationX = 0.0f;
	private float rotationY = 0.0f;

	private Quaternion originalRotation;
	
	private bool paused = false;
	public bool acceptKeyboardInput = false;
	
	public bool invertY = false;
		
	public void Clear ()
	{
		// With zeroed angles the transform returns to originalRotation on the next Update.
		rotationX = 0.0f;
		rotationY = 0.0f;		
	}
	
	void Update () 
	{
		if (!paused) {
		
			Vector3 inputRotation = this.SmoothedInput();
		
			if (axes == RotationAxes.MouseXAndY)
			{				 
				rotationX += inputRotation.x * sensitivityX;
				if(invertY) {
					rotationY -= inputRotation.y * sensitivityY;
				} else {
					rotationY += inputRotation.y * sensitivityY;
				}
	
				
				rotationX = ClampAngle (rotationX, minimumX, maximumX);
				rotationY = ClampAngle (rotationY, minimumY, maximumY);			
 			
		        Quaternion xQuaternion = Quaternion.AngleAxis (rotationX, Vector3.up);
		        Quaternion yQuaternion = Quaternion.AngleAxis (rotationY, Vector3.left);
        
		        // Yaw is composed before pitch, both relative to originalRotation, so pitch tilts
		        // around the already turned side axis.
		        transform.localRotation = originalRotation * xQuaternion * yQuaternion;				
			}
			else if (axes == RotationAxes.MouseX)
			{
				rotationX += inputRotation.x * sensitivityX;			
			
				if (acceptKeyboardInput) {
                    rotationX+=Input.GetAxis("Turn") * keyboardSensitivity;
				}
					
				rotationX = ClampAngle (rotationX, minimumX, maximumX);
	
				Quaternion xQuaternion = Quaternion.AngleAxis (rotationX, Vector3.up);
				transform.localRotation = originalRotation * xQuaternion;	
			}
			else
			{
				if(invertY) {
					rotationY -= inputRotation.y * sensitivityY;
				} else {
					rotationY += inputRotation.y * sensitivityY;
				}

				
				rotationY = ClampAngle (rotationY, minimumY, maximumY);
	
				Quaternion yQuaternion = Quaternion.AngleAxis (rotationY, Vector3.left);
				transform.localRotation = originalRotation * yQuaternion;
			}
		}
	}
	
	public void Rotate (Vector3 degrees)
	{
	    // Only stores the angles; the transform changes on the next Update, and not while paused.
	    if (axes == RotationAxes.MouseX || axes == RotationAxes.MouseXAndY) {
			rotationX+=degrees.x;					
			rotationX = ClampAngle (rotationX, minimumX, maximumX);
	    }
	
	    if (axes == RotationAxes.MouseY || axes == RotationAxes.MouseXAndY) {
			rotationY+=degrees.y;
			
			rotationY = ClampAngle (rotationY, minimumY, maximumY);
	    }
	}
	
		
	private Vector3 SmoothedInput ()
	{
		Vector3 mouseSample = new Vector3(
				Input.GetAxis("Mouse X") * WinSettings.mouseScaling.x,
				Input.GetAxis("Mouse Y") * WinSettings.mouseScaling.y,
				0.0f
			);
		
		mouseSamples.Add(mouseSample);
		
		// Until four samples exist, the raw sample is returned unsmoothed.
		if (mouseSamples.Count < samplesRequired) {
			return mouseSample;
		}
		
		Vector3 sum = Vector3.zero;
		foreach (Vector3 sample in mouseSamples) {
			sum += sample * this.sampleWeight;
		}
		
		// Dropping the oldest sample leaves three between frames, so each later call averages the
		// newest four. For x samples 0, 0, 0 and 4, the result is 1.
		mouseSamples.RemoveAt(0);
		
		return sum;
	}
	
	
	private void DidPause (bool p)
	{
		this.paused = p;
	}
	
	void Start ()
	{
		// Read from the same InvertY key that the options panel saves.
		this.invertY = PlayerPrefs.GetInt("InvertY", 0) > 0;
		
	    // Make the rigid body not change rotation
	    if (rigidbody)
			rigidbody.freezeRotation = true;
		
		originalRotation = transform.localRotation;
	}
	
	public static float ClampAngle (float angle, float min, float max)
	{
		// Wraps at most one turn before clamping. With limits -60 and 60, 370 becomes 10 and stays
		// 10, while 500 becomes 140 and clamps to 60.
		if (angle < -360.0f) {
			angle += 360f;
		}
		if (angle > 360f) {
			angle -= 360f;
		}
		return Mathf.Clamp (angle, min, max);
	}
	

}
