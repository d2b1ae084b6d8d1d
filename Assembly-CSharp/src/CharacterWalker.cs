using UnityEngine;
using System.Collections;

/// <summary>
/// Walks the local player about the deck from the input axes: Vertical forward and back,
/// Horizontal sideways (MouseLook turns the player). A GunSeat sets seated while the player mans
/// its gun, and nothing walks then. Moves through the CharacterController when the player has one.
/// </summary>
public class CharacterWalker : MonoBehaviour
{
	public float speed = 4f;
	/// <summary>
	/// The AnimationManager entry played while repairing; names that start with "wrench" also show
	/// the wrench on remote copies (IcarusPlayerObject).
	/// </summary>
	public string repairAnimation = "wrench";
	public bool seated;

	CharacterController controller;
	float forwardDistance;
	RepairPoint repairing;
	AnimationManager repairAnimations;

	/// <summary>
	/// Distance walked along the player's forward in the last frame: negative when backing up and 0
	/// while seated. The third-person camera pulls back with it.
	/// </summary>
	public float ForwardDistance
	{
		get { return forwardDistance; }
	}

	void Awake()
	{
		controller = GetComponent(typeof(CharacterController)) as CharacterController;
	}

	void Update()
	{
		if(repairing != null && RepairPoint.Manned != repairing)
			EndRepairAnimation();

		forwardDistance = 0f;
		if(seated)
			return;

		Vector3 input = new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical"));
		// Walking diagonally is no faster than walking straight.
		if(input.sqrMagnitude > 1f)
			input = input.normalized;
		Transform me = transform;
		Vector3 motion = me.TransformDirection(input) * (speed * Time.deltaTime);
		if(controller)
			controller.Move(motion);
		else
			me.position += motion;
		forwardDistance = Vector3.Dot(motion, me.forward);
	}

	/// <summary>
	/// Sent by the RepairPoint the player starts repairing at (RepairPoint.UseTest): plays the repair
	/// animation and keeps the idle animation from replacing it until that repair ends, finished or
	/// left by walking off the point (RepairPoint.Manned no longer names it). Walking plays the walk
	/// animation over it as usual.
	/// </summary>
	public void AnimateRepair(RepairPoint point)
	{
		// Looked up here, since SetAvatar replaces the model and its AnimationManager.
		repairAnimations = GetComponentInChildren(typeof(AnimationManager)) as AnimationManager;
		if(repairAnimations)
		{
			repairAnimations.AllowIdle(false);
			repairAnimations.CrossFadeAnimation(repairAnimation);
		}
		repairing = point;
	}

	void EndRepairAnimation()
	{
		if(repairAnimations)
			repairAnimations.AllowIdle(true);
		repairAnimations = null;
		repairing = null;
	}
}
