// Stand-in for the Unity engine: GUILayout, the same recorded controls without fixed places; areas, groups and scroll views only nest.
namespace UnityEngine
{
	// Nothing is laid out: the rects asked for in a pass sit side by side from the origin, in the order asked.
	public static class GUILayoutUtility
	{
		internal static float nextX;

		/// <summary>
		/// Always the same unit rect at the origin, unlike Unity, which gives the rect of the last
		/// control laid out.
		/// </summary>
		public static Rect GetLastRect() { return new Rect(0f, 0f, 1f, 1f); }
		/// <summary>
		/// Style and options are ignored and the height is returned as asked, where Unity fits the
		/// rect to the style, the options and its enclosing group.
		/// </summary>
		public static Rect GetRect(float width, float height, GUIStyle style, params GUILayoutOption[] options)
		{
			nextX += width;
			return new Rect(nextX - width, 0f, width, height);
		}
	}

	public static class GUILayout
	{
		static GUIStyle Skin(string name) { return GUI.skin.GetStyle(name); }

		public static void Label(string text, params GUILayoutOption[] options) { GUI.Control("Label", GUIContent.Of(text), Skin("label"), null); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Control("Label", GUIContent.Of(text), style, null); }
		public static void Label(Texture image, params GUILayoutOption[] options) { GUI.Control("Label", GUIContent.Of(image), Skin("label"), null); }
		public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { GUI.Control("Label", GUIContent.Of(image), style, null); }
		public static void Label(GUIContent content, params GUILayoutOption[] options) { GUI.Control("Label", content, Skin("label"), null); }
		public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { GUI.Control("Label", content, style, null); }

		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Control("Box", GUIContent.Of(text), style, null); }

		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Control("Button", GUIContent.Of(text), Skin("button"), null); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Control("Button", GUIContent.Of(text), style, null); }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUI.Control("Button", content, style, null); }

		public static bool RepeatButton(string text, params GUILayoutOption[] options) { return GUI.Control("RepeatButton", GUIContent.Of(text), Skin("button"), null); }

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return Toggle(value, GUIContent.Of(text), Skin("toggle"), options); }
		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return Toggle(value, GUIContent.Of(text), style, options); }
		public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options)
		{
			return GUI.Control("Toggle", content, style, null) ? !value : value;
		}

		public static string TextField(string text, params GUILayoutOption[] options) { return GUI.TextControl("TextField", text, text, Skin("textfield")); }
		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.TextControl("TextField", text, text, style); }
		/// <summary>
		/// maxLength is ignored by this overload and by PasswordField, so longer text is kept,
		/// while Unity cuts the text to that length.
		/// </summary>
		public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options) { return GUI.TextControl("TextField", text, text, style); }
		public static string PasswordField(string password, char maskChar, int maxLength, GUIStyle style, params GUILayoutOption[] options)
		{
			return GUI.TextControl("PasswordField", password, new string(maskChar, password.Length), style);
		}
		public static string TextArea(string text, params GUILayoutOption[] options) { return GUI.TextControl("TextArea", text, text, Skin("textarea")); }

		// Each cell is recorded; a click on one selects it.
		public static int SelectionGrid(int selected, GUIContent[] contents, int xCount, GUIStyle style, params GUILayoutOption[] options)
		{
			for (int i = 0; i < contents.Length; i++)
				if (GUI.Control("SelectionGrid", contents[i], style, null)) selected = i;
			return selected;
		}

		// Counted with the text fields: `type N NUMBER` moves it to that value (kept between its ends).
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			string typed = GUI.TextControl("HorizontalSlider", null, value.ToString(System.Globalization.CultureInfo.InvariantCulture), Skin("horizontalslider"));
			float v;
			if (typed != null && float.TryParse(typed, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v))
				value = Mathf.Clamp(v, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
			return value;
		}

		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) { return GUI.Window(id, screenRect, func, text); }
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Window(id, screenRect, func, text, style); }

		/// <summary>
		/// Only the area's corner is used, to offset later controls; its size, text and style are
		/// ignored, while Unity clips controls to the area and draws its background.
		/// </summary>
		public static void BeginArea(Rect screenRect) { GUI.Push(new Vector2(screenRect.x, screenRect.y)); }
		public static void BeginArea(Rect screenRect, string text, GUIStyle style) { GUI.Push(new Vector2(screenRect.x, screenRect.y)); }
		public static void EndArea() { GUI.Pop(); }

		/// <summary>
		/// Groups, Space and FlexibleSpace do nothing here, while in Unity they arrange and space
		/// the controls inside them.
		/// </summary>
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		/// <summary>
		/// The position comes back unchanged because nothing scrolls; in Unity, scrolling by the
		/// user changes it.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }

		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }

		public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption("MinWidth", minWidth); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption("MaxWidth", maxWidth); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption("MinHeight", minHeight); }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption("MaxHeight", maxHeight); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("ExpandWidth", expand); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption("ExpandHeight", expand); }
	}
}
