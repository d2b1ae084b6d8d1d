/*
 * Drives a light, an optional lens flare and global cubemap shader values from a normalized phase
 * t, where 0 to 1 is the lit arc and 1 to 2 the sleep period. Start converts durations into phase
 * rates and launches Cycle, which advances t and sets lightColor. Update rotates the object from t
 * each frame, and FadeIn ramps the intensity that UpdateShaderParameters reads.
 */
using UnityEngine;
using System.Collections;

public class CelestialLight : MonoBehaviour {
	public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
	public Cubemap cubemap;
	public float ascension = 45f;
	public float intensity = 0.5f;
	public float cycleTime = 60f;
	public float sleepTime = 60f;
	public float fadeTime = 10f;
	public float initialTime = 0f;
	public Color horizonColor = Color.red;
	public Color zenithColor = Color.white;
	public bool fadeIn = true;
	private SkyManager sky;
	private Transform me;
	private float declination;
	public bool freeze = false;
	private float t, increment, sleepIncrement, fadeIncrement;
	private Quaternion asc; // descends from zenith to horizon
	private Color lightColor;
	private LensFlare flare;

	// Use this for initialization
	void Start () {
		sky = (SkyManager)FindObjectOfType (typeof(SkyManager));

		me = transform;
		asc = me.rotation;
		declination = 0f;

		// t is a phase, not seconds: initialTime 30 with cycleTime 60 starts halfway, and each
		// increment is the phase gained per second.
		t = initialTime/cycleTime;
		increment = 1 / cycleTime;
		sleepIncrement = 1 / sleepTime;
		fadeIncrement = 1 / fadeTime;

		flare = (LensFlare)GetComponent (typeof(LensFlare));

		if(flare) {
			flare.brightness = intensity;
		}

		if(light) light.intensity = intensity;

		if(fadeIn) StartCoroutine (FadeIn ());

		StartCoroutine(Cycle());
	}

	/// <summary>
	/// Takes about two seconds, since the local t grows at half of deltaTime; it does nothing if
	/// intensity starts at zero.
	/// </summary>
	IEnumerator FadeIn() {
		float max = intensity;
		intensity = 0f;

		for(float t = 0f; intensity < max; t += Time.deltaTime * 0.5f) {
			intensity = Mathf.Lerp (0f, max, t);

			if(flare)
				flare.brightness = intensity;
			if(light) light.intensity = intensity;

			yield return 0;
		}

		intensity = max;

		if(flare)
			flare.brightness = intensity;
		if(light) light.intensity = intensity;
	}

	public void Update() {
		if(t <= 1.0) declination = 90f - 180f * MathLib.Hermite(0f, 1f, t);
		else declination = 90f - 180f * MathLib.Hermite (1f, 2f, t - 1f);
		me.rotation = asc * Quaternion.Euler (new Vector3 (declination, 0f, 0f));
	}

	IEnumerator Cycle() {
		bool cycling = true;

		while(cycling) {
			lightColor = horizonColor;

			if(light) {
				light.color = lightColor;
				light.enabled = true;
			}

			if(flare) {
				flare.enabled = true;
			}

			while(t <= 1.0f) {
				if(!freeze) {
					t += Time.deltaTime * increment;
				}

				// h is 0 for t in 0.25..0.75 and rises toward 1 at either end; t = 0.9 gives (0.8
				// - 0.5) * 2 = 0.6 before Hermite, tinting toward horizonColor.
				float h = MathLib.Hermite (0f, 1f, MathLib.Clamp01 (Mathf.Abs (t - 0.5f) * 2f - 0.5f) * 2f);

				lightColor = MathLib.LerpColor (zenithColor, horizonColor, h);

				if(sky != null) {
					// UpdateShaderParameters adds the ambient back after scaling by intensity.
					lightColor -= sky.Phase.ambientLight;
				}

				if(light) {
					light.color = lightColor;
				}

				if(flare) {
					flare.color = lightColor;
				}

				UpdateShaderParameters();

				yield return 0;
			}

			switch(wrapMode) {
			// Clamp stops after one lit pass; every other mode sleeps, resets t and repeats.
			case TextureWrapMode.Clamp:
				cycling = false;
				break;
			default:
				while(t < 2.0f) {
					// (t - 1) * sleepTime is seconds into sleep. The first fadeTime seconds fade
					// out and switch off at h <= 0.25 (7.5 s when fadeTime is 10). The last
					// fadeTime seconds fade back in, and nothing changes between them.
					if((t - 1) * sleepTime <= fadeTime) {
						float h = MathLib.Clamp01 (1 - ((t - 1) * sleepTime * fadeIncrement));
						lightColor = horizonColor * h;

						if(sky != null) {
							lightColor -= sky.Phase.ambientLight;
						}

						if(h <= 0.25f) {
							if(light) {
								light.color = lightColor;
								light.enabled = false;
							}
							if(flare) {
								flare.enabled  = false;
							}
						}

						UpdateShaderParameters();
					} else if((t - 1) * sleepTime > sleepTime - fadeTime) { // fade in the light
						if(light) {
							light.enabled = true;
						}

						if(flare) {
							flare.enabled  = true;
						}

						float h = ((t - 1) * sleepTime - (sleepTime - fadeTime)) * fadeIncrement;
						lightColor = horizonColor * h;

						if(sky != null) {
							lightColor -= sky.Phase.ambientLight;
						}

						if(light) {
							light.color = lightColor;
						}

						UpdateShaderParameters();
					}

					if(!freeze) t += Time.deltaTime * sleepIncrement;

					yield return 0;
				}

				t = 0f; // wrap
				break;
			}

			yield return 0;
		}
	}

	void UpdateShaderParameters() {
		if(Camera.main && sky) {
			// Clearing both translation columns keeps only rotation, so the products map
			// camera-space directions into the light's local frame.
			Matrix4x4 normal = Camera.main.cameraToWorldMatrix;
			normal.SetColumn(3, new Vector4(0,0,0,1));
			
			Matrix4x4 inverse = me.worldToLocalMatrix;
			inverse.SetColumn(3, new Vector4(0,0,0,1));
			
			Shader.SetGlobalColor("_CubemapTint", lightColor * intensity + sky.Phase.ambientLight);
			Shader.SetGlobalMatrix("_CubeViewOrientation", inverse * normal);

			Shader.SetGlobalMatrix("_CubeViewInverse", Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 180, 0), Vector3.one) * inverse * normal);
			Shader.SetGlobalMatrix("_CubemapOrientation", inverse);
			Shader.SetGlobalTexture("_DiffuseCube", cubemap);
		}
	}
}
