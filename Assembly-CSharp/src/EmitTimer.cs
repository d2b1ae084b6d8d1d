/*
 * If startAfter is positive, turns the particle emitter on after that delay and off stopAfter
 * seconds later. Otherwise it only switches emission off after stopAfter.
 */
using UnityEngine;

public class EmitTimer : MonoBehaviour
{
	private ParticleEmitter emitter;
	public float startAfter = 0;
	public float stopAfter = 1.0f;
	
	private void Awake()
	{
		emitter = GetComponent(typeof(ParticleEmitter)) as ParticleEmitter;
		if (startAfter > 0)
		{
			Invoke("StartEmitter", startAfter);
		}
		else
		{
			Invoke("StopEmitter", stopAfter);
		}
	}
	
	private void StartEmitter()
	{
		emitter.emit = true;
		Invoke("StopEmitter", stopAfter);
	}
	
	private void StopEmitter()
	{
		emitter.emit = false;
	}
}
