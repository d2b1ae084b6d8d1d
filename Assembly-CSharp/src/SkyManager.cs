/*
 * Animates the sky. One coroutine steps through the transitions array, blending dome, cloud,
 * ambient and fog colours from one SkyPhase to the next, and pushes each blend through SetPhase to
 * the material and RenderSettings. A second coroutine re-rolls which cloud emitters are active,
 * and Update sways the rotation. The field t is shared: Update advances it, and TimedTransition
 * resets it per blend and reads it as progress.
 */
using UnityEngine;
using System.Collections;

public class SkyManager : MonoBehaviour
{
	public Vector3 scrollSpeed;
	public Material[] cloudMaterials;
	public SkyPhase[] transitions;
	public TextureWrapMode wrap;
	public ParticleEmitter[] cloudEmitters;
	public float cloudFrequency;
	public float cloudTimer;
	
	public bool fadeFromBlack = true;
	public bool doRotation = true;
	private float shipRoll = 1.0f;
	private float shipPitch = 2.0f;
	private float shipRollSpeed = 0.5f;
	private float shipPitchSpeed = 0.3f;
	public float rollOver = 1.0f;
	public float pitchOver = 2.0f;
	
	public SkyPhase Phase
	{
		get {
			return current;
		}
	}
	
	private SkyPhase current;
	
	private Transform me;
	
	private void Awake()
	{
		me = transform;
		
		// When set, rollOver and pitchOver replace the default sway amplitudes of 1 and 2 degrees.
		if (rotationOverride)
		{
			shipRoll = rollOver;
			shipPitch = pitchOver;
		}

			
		// With no transitions, no colour cycle runs and this class never calls SetPhase.
		if (transitions != null && transitions.Length > 0)
		{
			StartCoroutine(TimedTransition());
		}
		
		
		StartCoroutine(RandomClouds());
	}
	
	private IEnumerator RandomClouds()
	{
		while (true)
		{
			ParticleEmitter[] emitters = cloudEmitters;
			int i = 0;
			int count = emitters.Length;
			while (i < count)
			{
				ParticleEmitter em = emitters[i];
				// Each emitter is on with probability cloudFrequency. For example, 0.3 leaves
				// about three in ten emitting until the next roll.
				if (Random.value < cloudFrequency)
				{
					em.emit = true;
				}
				else
				{
					em.emit = false;
				}
				
				i++;
			}
			
			yield return new WaitForSeconds(Random.Range(cloudTimer, cloudTimer*2.0f));
		}
	}
	
	
	private float t;
	public bool rotationOverride = false;
	
	private void Update()
	{
		t += Time.deltaTime;
		if (doRotation)
		{
			// Rolls up to shipRoll degrees about z and pitches up to shipPitch about x, on sines
			// with periods of about 12.6 s and 21 s.
			me.rotation = Quaternion.Euler(new Vector3(0, 0, shipRoll) * Mathf.Sin(Time.time * shipRollSpeed)) * Quaternion.Euler(new Vector3(shipPitch, 0, 0) * Mathf.Sin(Time.time * shipPitchSpeed));
		}
	}
	
	private IEnumerator TimedTransition()
	{

		SkyPhase first = transitions[0];
		int i = 1;
		// Fading from black blends black into transitions[0] first. Otherwise the first blend runs
		// from transitions[0] to transitions[1].
		if (fadeFromBlack)
		{
			first = SkyPhase.Black();
			i = 0;
		}
		
		current = new SkyPhase(first);
		
		SetPhase(current);
		
		while (i < transitions.Length)
		{
			SkyPhase next = transitions[i];
			// The blend length comes from the phase being left, so Black's 2 seconds governs the
			// fade in.
			float invDuration = 1.0f / current.duration;
			
			t = 0;
			// t advances in Update while this loop polls every 0.05 s. For example, with duration
			// 10, progress is 0.5 once t reaches 5.
			while(t <= current.duration)
			{
				current.Lerp(first, next, t*invDuration);
				SetPhase(current);
				yield return new WaitForSeconds(0.05f);
			}
			

			// The blended colours become the next start, and current snaps to a copy of the phase
			// just reached, so its duration sets the next blend.
			first = new SkyPhase(current);
			current = new SkyPhase(transitions[i]);
			SetPhase(current);
			
			i++;
			// With Repeat the cycle loops forever. Otherwise the coroutine stops on the last
			// phase.
			if (i >= transitions.Length && wrap == TextureWrapMode.Repeat)
			{
				i = 0;
			}
		}
	}

	public void SetPhase(SkyPhase c)
	{
		RenderSettings.ambientLight = c.ambientLight;
		
		renderer.material.SetColor("_TopColor", c.skyDomeTop);
		renderer.material.SetColor("_DomeColor", c.skyDomeMid);
		renderer.material.SetColor("_HazeColor", c.fogColor);
		renderer.material.SetColor("_GroundColor", c.skyDomeGround);
		foreach(Material m in cloudMaterials)
		{
			m.SetColor("_TintColor", c.cloudTint);
			m.SetColor("_Emission", c.cloudTint);
		}

		RenderSettings.fogColor = c.fogColor;
	}
}

[System.Serializable]
public partial class SkyPhase
{
	public Color skyDomeTop;
	public Color skyDomeMid;
	public Color skyDomeGround;
	public Color cloudTint;
	public Color ambientLight;
	public Color fogColor;

	public float duration;

	public SkyPhase()
	{
	}

	/// <summary>
	/// Copies the phase so that blending current never alters the entries stored in transitions.
	/// </summary>
	public SkyPhase(SkyPhase other)
	{
		skyDomeTop = other.skyDomeTop;
		skyDomeMid = other.skyDomeMid;
		skyDomeGround = other.skyDomeGround;
		cloudTint = other.cloudTint;
		ambientLight = other.ambientLight;
		fogColor = other.fogColor;
		duration = other.duration;
	}

	/// <summary>
	/// Only the colours blend, so duration keeps its previous value.
	/// </summary>
	public void Lerp(SkyPhase start, SkyPhase end, float t)
	{
		skyDomeTop = MathLib.LerpColor(start.skyDomeTop, end.skyDomeTop, t);
		skyDomeMid = MathLib.LerpColor(start.skyDomeMid, end.skyDomeMid, t);
		skyDomeGround = MathLib.LerpColor(start.skyDomeGround, end.skyDomeGround, t);
		cloudTint = MathLib.LerpColor(start.cloudTint, end.cloudTint, t);
		ambientLight = MathLib.LerpColor(start.ambientLight, end.ambientLight, t);
		fogColor = MathLib.LerpColor(start.fogColor, end.fogColor, t);
	}
	
	public static SkyPhase Black()
	{
		SkyPhase result = new SkyPhase();
		result.skyDomeTop = Color.black;
		result.skyDomeMid = Color.black;
		result.skyDomeGround = Color.black;
		result.cloudTint = Color.black;
		result.ambientLight = Color.black;
		result.fogColor = Color.black;
		result.duration = 2.0f;
		return result;
	}
}
