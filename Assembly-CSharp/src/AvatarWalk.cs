using UnityEngine;
using System.Collections;

/// <summary>
/// Walks the avatar that VWCamera follows: Vertical walks forward and back, Horizontal turns.
/// </summary>
public class AvatarWalk : MonoBehaviour
{
	public float walkSpeed = 2f;
	public float turnSpeed = 90f;

	/// <summary>
	/// The Vertical axis of this frame: non-zero while the avatar walks (negative backwards).
	/// VWCamera swings back behind the avatar while it is non-zero.
	/// </summary>
	public float go;

	void Update()
	{
		go = Input.GetAxis("Vertical");
		Transform me = transform;
		me.rotation *= Quaternion.Euler(0f, Input.GetAxis("Horizontal") * turnSpeed * Time.deltaTime, 0f);
		me.position += me.forward * (go * walkSpeed * Time.deltaTime);
	}
}
