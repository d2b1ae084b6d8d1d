/*
 * Bends a transform away from its resting local rotation in proportion to the life lost: a fixed
 * tilt toward fixedRotation plus a spin that builds up at rotationPerSecond, with both scaled by
 * that fraction.
 */
using UnityEngine;

public class DamageEffect : MonoBehaviour {
	public Transform affected;
	
	public Vector3 fixedRotation;
	public Vector3 rotationPerSecond;
	
	Quaternion baseRotation;
	
	Target target;
	
	Quaternion appliedSpin  = Quaternion.identity;
	
	public DamageEffect() {
	}
	
	// Use this for initialization
	void Awake () {
		target = GetComponent(typeof(Target)) as Target;
		baseRotation = affected.localRotation;
	}
	
	void FixedUpdate () {
		if(target.NormalizedLife < 1) {
			float perc = 1 - target.NormalizedLife;
			
			Quaternion fixedEnd = Quaternion.Euler(MathLib.Lerp3(Vector3.zero, fixedRotation, perc));
			
			appliedSpin *= Quaternion.Euler(MathLib.Lerp3(Vector3.zero, rotationPerSecond, perc) * Time.deltaTime);
			
			affected.localRotation = baseRotation * appliedSpin * fixedEnd;
		}
		else {
			// At full life only the forward direction is eased back toward rest, by at most 0.25
			// radians per physics step, and the built-up spin is kept.
			if(affected.localRotation != baseRotation) {
				affected.localRotation = Quaternion.LookRotation(Vector3.RotateTowards(affected.localRotation * Vector3.forward, (baseRotation * Vector3.forward), .25f, .1f));
			}
		}
	}
}
