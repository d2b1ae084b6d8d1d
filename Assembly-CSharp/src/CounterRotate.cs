/*
 * Each frame sets local rotation to follow's local Euler angles times multiplier, mirroring it by
 * default.
 */
using UnityEngine;

public class CounterRotate : MonoBehaviour
{
	public Transform follow;
	public float multiplier = -1.0f;
	
	private Transform me;
	
	private void Awake()
	{
		me = transform;
	}
	
	private void Update()
	{
		me.localRotation = Quaternion.Euler(multiplier * follow.localEulerAngles);
	}
}
