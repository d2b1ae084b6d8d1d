// Stand-in for the Unity engine: GUIStyle, GUISkin, GUIContent, GUILayoutOption and GUIUtility; styles are known by name.
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIContent
	{
		public string text = "";
		public Texture image;
		public string tooltip = "";

		public GUIContent(string text) { this.text = text ?? ""; }
		public GUIContent(string text, string tooltip) : this(text) { this.tooltip = tooltip ?? ""; }
		public GUIContent(string text, Texture image) : this(text) { this.image = image; }
		public GUIContent(string text, Texture image, string tooltip) : this(text, tooltip) { this.image = image; }
		public GUIContent(Texture image) { this.image = image; }

		internal static GUIContent Of(string text) { return new GUIContent(text); }
		internal static GUIContent Of(Texture image) { return new GUIContent(image); }
	}

	public class GUIStyle
	{
		public string name = "";

		public GUIStyle() { }
		/// <summary>
		/// Copies only the name, while Unity's copy constructor copies every setting of the other
		/// style.
		/// </summary>
		public GUIStyle(GUIStyle other) { name = other.name; }

		static readonly GUIStyle noneStyle = new GUIStyle { name = "none" };
		public static GUIStyle none { get { return noneStyle; } }

		// A string names a style of the current skin.
		public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }

		// Sizes from the text's length: 8 pixels a character, 20 a line.
		public Vector2 CalcSize(GUIContent content)
		{
			float w = content.text.Length * 8f, h = 20f;
			if (content.image != null) { w += content.image.width; h = Mathf.Max(h, content.image.height); }
			return new Vector2(w, h);
		}
	}

	public sealed class GUISkin : Object
	{
		readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

		// Any name gives a style of that name.
		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle s;
			if (!styles.TryGetValue(styleName.ToLowerInvariant(), out s))
				styles[styleName.ToLowerInvariant()] = s = new GUIStyle { name = styleName };
			return s;
		}
	}

	public sealed class GUILayoutOption
	{
		internal readonly string kind;
		internal readonly object value;
		internal GUILayoutOption(string kind, object value) { this.kind = kind; this.value = value; }
	}

	public static class GUIUtility
	{
		public static int hotControl;

		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			Quaternion q = Quaternion.Euler(0f, 0f, angle);
			Vector3 p = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
			GUI.matrix = Matrix4x4.TRS(p, Quaternion.identity, Vector3.one) * Matrix4x4.TRS(Vector3.zero, q, Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}
}
