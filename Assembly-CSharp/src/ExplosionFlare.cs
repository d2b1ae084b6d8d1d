/*
 * Optionally reports a bang at its position to ExplosionSystem on start, then dims the lens flare
 * by fadeSpeed per second.
 */
using UnityEngine;

public class ExplosionFlare : MonoBehaviour
{
	private LensFlare flare;
	public float fadeSpeed = 4.0f;
	public bool makeNoise = true;

	private void Start()
	{
		flare = GetComponent(typeof(LensFlare)) as LensFlare;
		if (makeNoise)
		{
			ExplosionSystem.Instance.Bang(transform.position);
		}
	}
	
	private void Update()
	{
		if (flare && flare.brightness > 0.0f)
		{
			flare.brightness -= Time.deltaTime * fadeSpeed;
		}
	}
}
