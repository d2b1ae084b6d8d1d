/*
 * Carries a hit's damage and side. On OnHit or OnTimedDestroy it spawns hitEffect at its own pose
 * and hands its localObject flag to the effect through SetLocal.
 */
using UnityEngine;

public class DamageSource : MonoBehaviour
{
	public Allegiance side = Allegiance.Icarus;
	
	public float damage = 1.0f;
	public float percentDamage = 0.0f;
	
	/// <summary>
	/// A negative value means the object is not destroyed on hit. Zero or more is the delay in
	/// seconds before OnHit destroys this object.
	/// </summary>
	public float destroyAfterHit = -1.0f;
	public GameObject hitEffect;
	public bool localObject = true;
	
	public bool showHitsInHUD = false;
	
	public void OnHit()
	{
		if (destroyAfterHit >= 0)
		{
			Destroy(gameObject, destroyAfterHit);
		}
		if (hitEffect != null)
		{
			GameObject o = (GameObject)Object.Instantiate(hitEffect, transform.position, transform.rotation);
			o.SendMessage("SetLocal", localObject, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public void OnTimedDestroy()
	{
		if (hitEffect != null)
		{
			GameObject o = (GameObject)Object.Instantiate(hitEffect, transform.position, transform.rotation);
			o.SendMessage("SetLocal", localObject, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public void SetLocal(bool local)
	{
		localObject = local;
	}
}
