using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public partial class MultiTrailRenderer : MonoBehaviour 
{
	/// <summary>
	/// The number of steps between segments.
	/// </summary>
	private const int GRADIENT_COUNT = 256;

	/// <summary>
	/// The maintained local C# representation of the vertex colour buffer.
	/// </summary>
	private Color[] vcolors = new Color[0];
	
	/// <summary>
	/// The maintained local C# representation of the vertex postion buffer.
	/// </summary>
	private Vector3[] vertices = new Vector3[0];
	
	/// <summary>
	/// The maintained local C# representation of the vertex uv buffer.
	/// </summary>
	private Vector2[] uvs = new Vector2[0];
	
	/// <summary>
	/// The maintained local C# representation of the triangle buffer.
	/// </summary>
	private int[] triangles = new int[0];
	
	public static Dictionary<string, MultiTrailRenderer> Renderers = new Dictionary<string, MultiTrailRenderer>();
	
	/// <summary>
	/// The name used to refer to this renderer.
	/// </summary>
	public string identifier = "mtr";
	
	/// <summary>
	/// The mode in which colours interpolate between segments.
	/// </summary>
	public GradientType gradientMode = GradientType.Quadratic;
	private MeshFilter mf;
	
	/// <summary>
	/// The colours desired by the user.
	/// </summary>
	public Color[] colors;
	
	/// <summary>
	/// The hot cache of calculated interpolation colours.
	/// </summary>
	private Color[] cachedColors;
	private Vector3 lastCameraPosition;
	
	/// <summary>
	/// List in to which new trails are placed.
	/// </summary>
	private List<TrailBuilder> newTrails = new List<TrailBuilder>();
	private TrailBuilder[] trails = new TrailBuilder[0];
	private int f;
	private Transform mainCameraTransform;
	
	/// <summary>
	/// Gets called on launch by Unity.
	/// </summary>
	private void Awake() 
	{
		// A later renderer with the same identifier replaces the earlier one in Renderers.
		Renderers[identifier] = this;
		mf = GetComponent<MeshFilter>();
		mf.mesh = new Mesh();
		// Holds 256 steps per pair of neighbouring colors, plus one final entry. Three colors give
		// 2*256+1 = 513 entries. At least one color is required.
		cachedColors = new Color[(colors.Length - 1)  * GRADIENT_COUNT + 1];
		for (int ci = 0; ci < colors.Length; ci++) {
			Color c0 = colors[ci];
			Color c1 = Color.clear;
			if (ci != colors.Length-1) {
				int steps = GRADIENT_COUNT;
				float ss = 1.0f/steps;
				c1 = colors[ci+1];
				for (int i = 0; i < steps; i++) {
					// k runs from 0 to 255/256 and never reaches 1. Quadratic and cubic stay near
					// c0 longer, and InverseQuadratic moves toward c1 sooner.
					float k = i * ss;
					if (gradientMode == GradientType.Quadratic) {
						k *= k;
					} else if (gradientMode == GradientType.Cubic) {
						k *= k * k;
					} else if (gradientMode == GradientType.InverseQuadratic) {
						k = Mathf.Sqrt(k);
					}
					cachedColors[ci * steps + i] =  MathLib.LerpColor(c0, c1, k);
				}
			}
		}
		// The last entry is set to the exact final color, since no step reaches k = 1.
		cachedColors[cachedColors.Length-1] = colors[colors.Length - 1];
	}
	
	void Reset() {
		// Editor default: white fading to clear.
		colors = new Color[2];
			colors[0] = Color.white;
			colors[1] = Color.clear;
	}

	/// <summary>
	/// Gets called by Unity.
	/// </summary>
	public void Update() 
	{
		// The camera transform is looked up once found. No mesh is built until a player camera
		// exists.
		if (mainCameraTransform == null && PlayerCamera.Main != null) { 
			mainCameraTransform = PlayerCamera.Main.transform;
		}
		if (mainCameraTransform != null) {
			UpdateMesh(PlayerCamera.Main);
		}
	}

	/// <summary>
	/// Rebuilds the shared mesh when a trail changed, went away or the camera moved: one strip per
	/// trail of two or more samples, two vertices per sample, spread across the trail and the line of
	/// sight so the strip faces the camera. uvX runs from 1 at the oldest sample to 0 at the newest,
	/// which gets maxWidth and the first colour; the oldest gets minWidth and the last colour.
	/// </summary>
	private void UpdateMesh(Camera cam)
	{
		Vector3 camPos = cam.transform.position;
		bool dirty = camPos != lastCameraPosition;
		List<TrailBuilder> live = new List<TrailBuilder>();
		int vcount = 0;
		int tcount = 0;
		foreach (TrailBuilder trail in trails) {
			if (trail != null) {
				live.Add(trail);
				dirty |= trail.meshOutOfDate;
				if (trail.samples.Count > 1) {
					vcount += trail.samples.Count * 2;
					tcount += (trail.samples.Count - 1) * 6;
				}
			}
		}
		if (!dirty && live.Count == trails.Length) {
			return;
		}
		trails = live.ToArray();
		lastCameraPosition = camPos;
		if (vertices.Length != vcount) {
			vertices = new Vector3[vcount];
			vcolors = new Color[vcount];
			uvs = new Vector2[vcount];
		}
		if (triangles.Length != tcount) {
			triangles = new int[tcount];
		}
		Transform me = transform;
		int v = 0;
		int t = 0;
		foreach (TrailBuilder trail in trails) {
			trail.meshOutOfDate = false;
			List<TrailSample> samples = trail.samples;
			if (samples.Count < 2) {
				continue;
			}
			for (int i = 0; i < samples.Count; i++) {
				TrailSample s = samples[i];
				Vector3 along = samples[Mathf.Min(i + 1, samples.Count - 1)].position - samples[Mathf.Max(i - 1, 0)].position;
				float k = Mathf.Clamp01(s.uvX);
				Vector3 side = Vector3.Cross(along, camPos - s.position).normalized * (Mathf.Lerp(trail.maxWidth, trail.minWidth, k) * 0.5f);
				vertices[v] = me.InverseTransformPoint(s.position + side);
				vertices[v + 1] = me.InverseTransformPoint(s.position - side);
				vcolors[v] = vcolors[v + 1] = cachedColors[(int)(k * (cachedColors.Length - 1))];
				uvs[v] = new Vector2(s.uvX, 0);
				uvs[v + 1] = new Vector2(s.uvX, 1);
				if (i > 0) {
					// Two clockwise triangles, as seen from the camera, join this pair to the last.
					triangles[t++] = v - 2;
					triangles[t++] = v;
					triangles[t++] = v - 1;
					triangles[t++] = v;
					triangles[t++] = v + 1;
					triangles[t++] = v - 1;
				}
				v += 2;
			}
		}
		Mesh mesh = mf.mesh;
		mesh.Clear();
		mesh.vertices = vertices;
		mesh.colors = vcolors;
		mesh.uv = uvs;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
	}

	public void AddTrail(TrailBuilder trail) {
		newTrails.Add(trail);
		// Rebuilds the array with new trails first, followed by the existing ones, and drops null
		// entries.
		List<TrailBuilder> allTrails = new List<TrailBuilder>();
		if (newTrails.Count > 0) {
			allTrails.AddRange(newTrails);
			newTrails.Clear();
			for (int i = 0; i < trails.Length; i++) {
				if (trails[i] != null) {
					allTrails.Add(trails[i]);
				}
			}
			trails = allTrails.ToArray();
		}
	}

	/// <summary>
	/// The interpolation functions.
	/// </summary>
	public enum GradientType 
	{
		/// <summary>
		/// The linear interpolation.
		/// </summary>
		Linear,
		/// <summary>
		/// The quadratic.
		/// </summary>
		Quadratic,
		/// <summary>
		/// The cubic.
		/// </summary>
		Cubic,
		/// <summary>
		/// The inverse quadratic.
		/// </summary>
		InverseQuadratic
	}
}
