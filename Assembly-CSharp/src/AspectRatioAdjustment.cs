/*
 * Moves this object's local x as the screen size changes, scaling its starting x offset from
 * relativeTo by (width/840) divided by (height/480).
 */
using UnityEngine;

public class AspectRatioAdjustment : MonoBehaviour
{
	public Transform relativeTo;

	private Transform me;
	private float width;
	private float height;
	private float baseDiff;
	private Vector3 basePosition;
	
	private void Awake()
	{
		me = transform;
		// Starting at 840x480 means Update leaves the position alone until the screen differs from
		// that size.
		width = 840;
		height = 480;
		basePosition = me.localPosition;
		Vector3 v = me.InverseTransformPoint(relativeTo.position);
		baseDiff = v.x - basePosition.x;
	}
	
	private void Update()
	{
		if (width != Screen.width || height != Screen.height)
		{
			width = Screen.width;
			height = Screen.height;
			// For example, at 1680x480 the factor is 2, so x becomes basePosition.x plus twice
			// baseDiff.
			me.localPosition = new Vector3(basePosition.x + (baseDiff * ((float)Screen.width / 840)) / ((float)Screen.height / 480), basePosition.y, basePosition.z);
		}
	}
}
