/*
 * Times Vector3.Normalize against a hand-written normalize over ten million calls each, logging
 * the clock before, between and after the two loops.
 */
using System;
using UnityEngine;

public class MathTest : MonoBehaviour
{
	public MathTest() {}
	
	void Start() {
		Vector3 test = UnityEngine.Random.onUnitSphere * 1000.0f;
		Debug.Log(Time.realtimeSinceStartup);
		for(int i = 0; i < 10000000; i++) {
			Vector3 cloudlet = new Vector3(test.x, test.y, test.z);
			cloudlet.Normalize();
		}
		Debug.Log(Time.realtimeSinceStartup);
		for(int i = 0; i < 10000000; i++) {
			Vector3 cloudlet = this.Normalize(test);
		}
		Debug.Log(Time.realtimeSinceStartup);
	}
	
	private Vector3 Normalize(Vector3 test) {
		float x2 = test.x * test.x;
		float y2 = test.y * test.y;
		float z2 = test.z * test.z;
		
		// The inverse length is taken in double and cast back, so one multiply per axis replaces
		// three divides.
		float xyz = (float) (1.0 / Math.Sqrt(x2+y2+z2));
		return new Vector3(test.x * xyz, test.y * xyz, test.z * xyz);
	}
}
