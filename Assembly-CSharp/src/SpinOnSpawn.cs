using UnityEngine;

public class SpinOnSpawn : MonoBehaviour {
	public Transform rotated;
	public Vector3 spin;
	
	public Renderer barrelRenderer;
	public Texture onTexture, offTexture;
	
	float spinDown = 0.01f;
	
	SpawnPoint spawnPoint;
	
	// Use this for initialization
	void Awake () {
		spawnPoint = GetComponent(typeof(SpawnPoint)) as SpawnPoint;
	}
	
	float increment;
	float spinning = 0f;
	bool flash = false;
	
	void OnSpawn() { 
		// The spin rate is scaled by the inverse of the spawn delay, so a longer delay gives a
		// slower spin; a delay under one fixed step still spawns once a step.
		increment = 1f / Mathf.Max(spawnPoint.delay, Time.fixedDeltaTime);
		spinning = 1f;
		
		if(barrelRenderer) { 
			barrelRenderer.material.mainTexture = onTexture;
			flash = true;
		}
	}
	
	void Update () {
		if(spinning > 0) { 
			rotated.localRotation *= Quaternion.Euler(spin * spinning * increment * Time.deltaTime);
			
			if(spawnPoint.spawn == false) { 
				// Spin-down is proportional to the current spin, so it eases off toward zero
				// without reaching it; it only starts once spawning stops.
				spinning -= Time.deltaTime * (spinDown * spinning * 2);
			}
		} 
		
		// The barrel shows the on texture just until spin drops under 0.9 after a spawn.
		if(barrelRenderer && flash && spinning < 0.9f) { 
			barrelRenderer.material.mainTexture = offTexture;
			flash = false;
		}
	}
}
