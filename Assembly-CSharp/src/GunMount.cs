/*
 * Creates a gun from a prefab at this mount, widens its seat's yaw limit according to the mount's
 * location, and links the seat back to the mount. The mount also sets where a player is placed on
 * leaving the seat.
 */
using UnityEngine;

public class GunMount : MonoBehaviour {

	public Guns.Location location;
	
	private GameObject currentGun = null;
	
	public Vector3 dismountPoint;
	
	public void DismountPlayer(Transform player) {
		// Vector3.up is added in local space before the transform, so the player lands one local
		// unit above the dismount point.
		player.position = transform.TransformPoint(dismountPoint + Vector3.up);
	}
	
	public void Initialize(GameObject gun) {
		//If this mount isn't enabled, this function wasn't called remotely.
		if(enabled) {
			if(currentGun) {
				Destroy(currentGun);
			}
			currentGun = Instantiate(gun, transform.position, transform.rotation) as GameObject;
			currentGun.name = name + "_" + gun.name;
			currentGun.BroadcastMessage("SetGunName", currentGun.name);
			
			// The gun becomes a sibling of the mount, not its child.
			currentGun.transform.parent = transform.parent;
			
			GunSeat seat = currentGun.GetComponentInChildren(typeof(GunSeat)) as GunSeat;
			
			//Hack: foreguns need +30 added, aft guns +45.
			if(location == Guns.Location.Fore) {
				seat.maxAngles.y += 30;
			}
			else if(location == Guns.Location.Aft) {
				seat.maxAngles.y += 45;
			}
			
			seat.mountPoint = this;
			// With the mount disabled, any later Initialize call does nothing.
			enabled = false;
		}
	}
	
	public void OnDrawGizmosSelected() {
		Gizmos.color = Color.yellow;
		Gizmos.DrawRay (transform.position, transform.forward * 5);
		Gizmos.DrawSphere (transform.position, 0.5f);
		Color orange = new Color(1.0f, .5f, 0, 1.0f);
		Gizmos.color = orange;
		Gizmos.DrawSphere(transform.TransformPoint(dismountPoint), 0.5f);
	}
}
