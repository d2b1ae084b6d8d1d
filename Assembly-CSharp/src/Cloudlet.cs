/*
 * One cloud quad: position and size, a normal pointing away from the volume centre, and a view
 * depth for sorting.
 */
using UnityEngine;

[System.Serializable]
public class Cloudlet {
	public Vector3 position;
	public Vector3 normal;
	public Quaternion rotation;
	public float size;
	
	public float depth = 0;
	
	public Cloudlet(Vector3 p, float s) {
		position = p;
		normal = Vector3.Normalize(p);
		size = s;
		rotation = Quaternion.identity;
		depth = 0;
	}
}
