/*
 * Once Grow has run after growAfter seconds, the bullet carries a trigger capsule stretched along
 * its travel. Each physics step it then linecasts from its current position back to its previous
 * one against hitMask, and sends OnTriggerEnter to whatever it hits.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
	public LayerMask hitMask;

	public float growAfter = 0.2f;
	public float growRadius = 1.0f;
	public Vector3 velocity;
	
	protected bool grown;
	
	protected Transform me;
	protected Rigidbody myBody;
	
	protected Vector3 lastPosition;
	
	private void Awake()
	{
		me = transform;
		Invoke("Grow", growAfter);
		lastPosition = me.position;
	}

	private void Grow()
	{
		CapsuleCollider cc = gameObject.AddComponent(typeof(CapsuleCollider)) as CapsuleCollider;
		if (cc != null)
		{
			grown = true;
			// The capsule spans two physics steps of travel behind the bullet. For example, speed
			// 100 with a 0.02 s step gives height 4, centred 2 units back along local z.
			cc.height = rigidbody.velocity.magnitude * Time.fixedDeltaTime * 2;
			cc.center = new Vector3(0, 0, -cc.height * 0.5f);
			cc.direction = 2;
			cc.radius = growRadius;
			cc.isTrigger = true;
			Collider[] close = Physics.OverlapSphere(transform.position, cc.height + cc.radius, ~(int)hitMask);
			foreach (Collider col in close)
			{
				if (collider != col)
				{
					Physics.IgnoreCollision(col, collider, true);
				}
			}
		}
		
		myBody = rigidbody;
		
		lastPosition = myBody.position;
	}
	
	public virtual void FixedUpdate()
	{
		// myBody stays null until Grow runs, so there is no linecast before then.
		if (myBody != null)
		{
			RaycastHit hit;
			if (Physics.Linecast(me.position, lastPosition, out hit, (int)hitMask))
			{
				hit.transform.SendMessage("OnTriggerEnter", collider, SendMessageOptions.DontRequireReceiver);
			}
			lastPosition = me.position;
		}
	}
}
