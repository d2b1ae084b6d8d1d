/*
 * After SetSpawnTarget supplies a target, sends ApplyDamageFrom up that target's hierarchy every
 * rate seconds, skipping ticks while the target is destroyed.
 */
using UnityEngine;
using System.Collections;

public class ContinuousDamage : MonoBehaviour
{
	public float rate = 0.5f;
	
	private Transform hitting;
	
	private void SetSpawnTarget(Transform t)
	{
		hitting = t;
		
		StartCoroutine(DoDamage());
	}
	
	private IEnumerator DoDamage()
	{
		while (true)
		{
			yield return new WaitForSeconds(rate);
			if (hitting)
			{
				hitting.SendMessageUpwards("ApplyDamageFrom", gameObject, SendMessageOptions.DontRequireReceiver);
			}
		}
			
	}
}
