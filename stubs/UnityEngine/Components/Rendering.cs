// Stand-in for the Unity engine: renderers, materials, shaders, meshes and render settings. Nothing
// is drawn: each holds the values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		Material own;

		// As in Unity, the first read gives this renderer its own copy of the shared material (a copy
		// of the renderer made by Instantiate makes its own again).
		public Material material
		{
			get
			{
				if (own == null || own.owner != this)
				{
					own = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
					own.owner = this;
					sharedMaterial = own;
				}
				return own;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public Transform[] bones = new Transform[0];
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		internal Renderer owner;

		public Material() { }
		public Material(Material source)
		{
			name = source.name;
			foreach (KeyValuePair<string, object> p in source.values) values[p.Key] = p.Value;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetColor(string property, Color value) { values[property] = value; }
		public Color GetColor(string property) { object v; return values.TryGetValue(property, out v) && v is Color ? (Color)v : new Color(0f, 0f, 0f, 0f); }
		public void SetFloat(string property, float value) { values[property] = value; }
		public void SetMatrix(string property, Matrix4x4 value) { values[property] = value; }
		public void SetTexture(string property, Texture value) { values[property] = value; }
		public Texture GetTexture(string property) { object v; return values.TryGetValue(property, out v) ? v as Texture : null; }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

		/// <summary>
		/// Always true in this stub, where Unity reports whether the shader can run on the current
		/// graphics hardware.
		/// </summary>
		public bool isSupported { get { return true; } }

		public static void SetGlobalColor(string property, Color value) { globals[property] = value; }
		public static void SetGlobalFloat(string property, float value) { globals[property] = value; }
		public static void SetGlobalVector(string property, Vector4 value) { globals[property] = value; }
		public static void SetGlobalMatrix(string property, Matrix4x4 value) { globals[property] = value; }
		public static void SetGlobalTexture(string property, Texture value) { globals[property] = value; }
	}

	public struct BoneWeight
	{
		public float weight0, weight1, weight2, weight3;
		public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
	}

	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		readonly List<int[]> subMeshes = new List<int[]> { new int[0] };
		readonly List<int[]> strips = new List<int[]> { new int[0] };

		public Vector3[] normals = new Vector3[0];
		public Vector4[] tangents = new Vector4[0];
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv1 = new Vector2[0];
		public Color[] colors = new Color[0];
		public BoneWeight[] boneWeights = new BoneWeight[0];
		public Bounds bounds;

		public Vector3[] vertices { get { return verts; } set { verts = value ?? new Vector3[0]; } }
		public int vertexCount { get { return verts.Length; } }

		// All submeshes' triangles in one list; setting it leaves one submesh.
		public int[] triangles
		{
			get { List<int> all = new List<int>(); foreach (int[] t in subMeshes) all.AddRange(t); return all.ToArray(); }
			set
			{
				subMeshes.Clear(); subMeshes.Add(value ?? new int[0]);
				strips.Clear(); strips.Add(new int[0]);
			}
		}

		public int[] GetTriangles(int submesh) { return (int[])subMeshes[submesh].Clone(); }

		// The strip that was set for the submesh; empty when it was given as a triangle list.
		public int[] GetTriangleStrip(int submesh) { return (int[])strips[submesh].Clone(); }

		// Stores the strip and its triangles: every three running indices, turning every other one,
		// with triangles that repeat an index (joins between strips) dropped.
		public void SetTriangleStrip(int[] strip, int submesh)
		{
			while (subMeshes.Count <= submesh) { subMeshes.Add(new int[0]); strips.Add(new int[0]); }
			List<int> tris = new List<int>();
			for (int i = 0; i + 2 < strip.Length; i++)
			{
				int a = strip[i], b = strip[i + 1], c = strip[i + 2];
				if (a == b || b == c || a == c) continue;
				if (i % 2 == 0) tris.AddRange(new int[] { a, b, c });
				else tris.AddRange(new int[] { b, a, c });
			}
			subMeshes[submesh] = tris.ToArray();
			strips[submesh] = (int[])strip.Clone();
		}

		public void Clear()
		{
			verts = new Vector3[0];
			normals = new Vector3[0];
			tangents = new Vector4[0];
			uv = new Vector2[0];
			uv1 = new Vector2[0];
			colors = new Color[0];
			boneWeights = new BoneWeight[0];
			triangles = new int[0];
		}

		public void RecalculateBounds()
		{
			if (verts.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Bounds b = new Bounds(verts[0], Vector3.zero);
			foreach (Vector3 v in verts) b.Encapsulate(v);
			bounds = b;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		/// <summary>
		/// Each call makes a new texture and ignores the depth-buffer argument, where Unity hands
		/// out pooled textures with the requested depth buffer.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
		{
			RenderTexture t = new RenderTexture();
			t.width = width;
			t.height = height;
			return t;
		}

		/// <summary>
		/// Empty in this stub, so nothing goes back to a pool, unlike Unity, which keeps the
		/// texture for reuse by a later request.
		/// </summary>
		public static void ReleaseTemporary(RenderTexture temp) { }

		public void SetGlobalShaderProperty(string propertyName) { Shader.SetGlobalTexture(propertyName, this); }
	}

	public class Cubemap : Texture { }

	public class GUIText : Behaviour { }

	public class GUITexture : Behaviour { }

	public class LensFlare : Behaviour
	{
		public float brightness;
		public Color color;
	}

	public static class RenderSettings
	{
		public static Color ambientLight;
		public static Color fogColor;
	}

	public enum QualityLevel { Fastest, Fast, Simple, Good, Beautiful, Fantastic }

	public static class QualitySettings
	{
		public static QualityLevel currentLevel = QualityLevel.Good;
	}

	public static class SystemInfo
	{
		/// <summary>
		/// Always true in this stub, where Unity answers from the graphics hardware.
		/// </summary>
		public static bool supportsImageEffects { get { return true; } }
	}

	public enum BlendMode { Copy, AlphaBlend }

	// The engine's standard image-effect helpers: nothing is drawn.
	public static class ImageEffects
	{
		public static void Blit(RenderTexture source, RenderTexture dest) { }
		public static void Blit(RenderTexture source, RenderTexture dest, BlendMode blendMode) { }
	}

	public static class Gizmos
	{
		public static Color color;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
