// Bullets use this script to move around

using UnityEngine;

public class BulletPhysics : MonoBehaviour
{
	public Vector3 velocity = Vector3.zero;
	public float mass = .01F;
	public bool useGravity = true;
	public static Vector3 gravity;

	private Transform me;

	void Start ()
	{
	}
	
	// Move position by velocity every fixedUpdate
	void FixedUpdate ()
	{
		if (useGravity)
			velocity += gravity * mass * Time.deltaTime;
		
		if (me == null)
			me = transform;
		
		me.position += velocity * Time.deltaTime;
	}
	
	// Set velocity from outside
	public void SetVelocity (Vector3 v)
	{
		velocity = v;
	}
}
