/*
 * Scatters a random number of explosion bursts inside an ellipsoid around the object and fires one
 * bang at its centre. It then destroys the object after the longest delay Boom returned.
 */
using UnityEngine;

public class ExplosionParticles : MonoBehaviour {
	public int minParticles = 1;
	public int maxParticles = 1;
	public float minSize = 1f;
	public float maxSize = 1f;
	public Vector3 ellipse = Vector3.zero;

	void Start () {
		int n = Random.Range (minParticles, maxParticles);
		float delay = 0f;
		Vector3 p = transform.position;

		for(int i = 0; i < n; i++) {
			float newDelay = ExplosionSystem.Instance.Boom (p + Vector3.Scale(ellipse, Random.insideUnitSphere), Random.Range (minSize, maxSize));
			if(newDelay > delay)
				delay = newDelay;
		}

		ExplosionSystem.Instance.Bang (p);
		Destroy (gameObject, delay);
	}
}
