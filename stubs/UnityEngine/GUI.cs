// Stand-in for the Unity engine: GUI, immediate-mode controls that are recorded for the frame and answer the scripted clicks and typing.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public static class GUI
	{
		public delegate void WindowFunction(int id);

		public static bool enabled = true;
		public static Color color = Color.white;
		public static Color contentColor = Color.white;
		public static int depth;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static string tooltip = "";

		static GUISkin currentSkin, defaultSkin;
		public static GUISkin skin
		{
			get { return currentSkin ?? (defaultSkin ?? (defaultSkin = new GUISkin())); }
			set { currentSkin = value; }
		}

		// ---- the passes of a frame and what they drew ----

		sealed class Drawn
		{
			public string kind, text, tooltip, style;
			public bool disabled;
			public override string ToString()
			{
				return kind + "\t" + text + "\t" + tooltip + "\t" + style + (disabled ? "\tdisabled" : "");
			}
		}

		static List<Drawn> drawn = new List<Drawn>();
		static List<Drawn> screen = new List<Drawn>();
		static Vector2 offset;
		static readonly Stack<Vector2> offsets = new Stack<Vector2>();
		static int textFields;
		internal static string pendingClick;
		internal static readonly Dictionary<int, string> pendingType = new Dictionary<int, string>();
		static string activeClick;
		static int activeClickIndex, clicksSeen;
		static Dictionary<int, string> activeType = new Dictionary<int, string>();
		// A window brought to the front that covers the screen takes every click: the one of the last
		// pass (BringWindowToFront comes after GUI.Window), the one of this pass, the window being drawn.
		static int front = -1, nextFront = -1, covering = -1, inWindow = -1;

		internal static void Reset()
		{
			drawn = new List<Drawn>();
			screen = new List<Drawn>();
			pendingClick = activeClick = null;
			pendingType.Clear();
			activeType = new Dictionary<int, string>();
			currentSkin = null;
			defaultSkin = null;
			front = nextFront = -1;
			BeginScript();
			Event.current = null;
		}

		// Unity sets the GUI state back before each script's OnGUI.
		internal static void BeginScript()
		{
			enabled = true;
			color = contentColor = Color.white;
			matrix = Matrix4x4.identity;
			currentSkin = null;
			offsets.Clear();
			offset = Vector2.zero;
		}

		// Layout, then one pass for each input event of the frame, then Repaint.
		internal static void RunPasses(Action onGui)
		{
			activeClick = pendingClick;
			pendingClick = null;
			// `click TEXT #N`: the N-th enabled control of that text, tooltip or style in the pass.
			activeClickIndex = 1;
			int hash = activeClick == null ? -1 : activeClick.LastIndexOf(" #");
			if (hash > 0 && int.TryParse(activeClick.Substring(hash + 2), out activeClickIndex))
				activeClick = activeClick.Substring(0, hash);
			activeType = new Dictionary<int, string>(pendingType);
			pendingType.Clear();
			var events = new List<Event>();
			events.Add(new Event { type = EventType.Layout });
			events.AddRange(Input.guiEvents);
			events.Add(new Event { type = EventType.Repaint });
			foreach (Event e in events)
			{
				Event.current = e;
				drawn = new List<Drawn>();
				textFields = 0;
				GUILayoutUtility.nextX = 0f;
				tooltip = "";
				clicksSeen = 0;
				front = nextFront;
				nextFront = covering = -1;
				onGui();
			}
			screen = drawn;
			if (activeClick != null) Console.WriteLine("click: no enabled control " + activeClick);
			activeClick = null;
		}

		internal static string ScreenListing()
		{
			var sb = new StringBuilder();
			foreach (Drawn d in screen) sb.Append(d).Append('\n');
			return sb.ToString();
		}

		static bool Clickable(string kind)
		{
			return kind == "Button" || kind == "RepeatButton" || kind == "Toggle" || kind == "SelectionGrid";
		}

		// Records a control; answers true if it takes the pending click.
		internal static bool Control(string kind, GUIContent content, GUIStyle style, Rect? rect)
		{
			var d = new Drawn { kind = kind, text = content.text ?? "", tooltip = content.tooltip ?? "", style = style == null ? "" : style.name, disabled = !enabled || front != -1 && inWindow != front };
			drawn.Add(d);
			if (rect.HasValue)
			{
				Rect r = rect.Value;
				Vector2 m = Input.GuiMouse - offset;
				if (m.x >= r.x && m.y >= r.y && m.x < r.x + r.width && m.y < r.y + r.height && d.tooltip.Length > 0) tooltip = d.tooltip;
			}
			if (activeClick == null || d.disabled || !Clickable(kind) || Event.current.type == EventType.Layout) return false;
			if (activeClick != d.text && activeClick != d.tooltip && activeClick != d.style) return false;
			if (++clicksSeen < activeClickIndex) return false;
			activeClick = null;
			return true;
		}

		// Records a text field; the N-th of the pass gives the typed text.
		internal static string TextControl(string kind, string value, string shown, GUIStyle style)
		{
			textFields++;
			string typed;
			if (enabled && activeType.TryGetValue(textFields, out typed)) value = shown = typed;
			drawn.Add(new Drawn { kind = kind, text = shown, tooltip = "", style = style.name, disabled = !enabled });
			return value;
		}

		internal static void Push(Vector2 origin)
		{
			offsets.Push(offset);
			offset += origin;
		}
		internal static void Pop() { if (offsets.Count > 0) offset = offsets.Pop(); }

		// ---- controls ----

		public static void Label(Rect position, string text) { Control("Label", GUIContent.Of(text), skin.GetStyle("label"), position); }
		public static void Label(Rect position, string text, GUIStyle style) { Control("Label", GUIContent.Of(text), style, position); }
		public static void Label(Rect position, Texture image, GUIStyle style) { Control("Label", GUIContent.Of(image), style, position); }

		public static void Box(Rect position, Texture image) { Control("Box", GUIContent.Of(image), skin.GetStyle("box"), position); }

		public static bool Button(Rect position, string text) { return Control("Button", GUIContent.Of(text), skin.GetStyle("button"), position); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Control("Button", GUIContent.Of(text), style, position); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Control("Button", content, style, position); }

		public static bool Toggle(Rect position, bool value, string text)
		{
			return Control("Toggle", GUIContent.Of(text), skin.GetStyle("toggle"), position) ? !value : value;
		}

		public static void DrawTexture(Rect position, Texture image) { }

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return Window(id, clientRect, func, text, skin.GetStyle("window")); }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
		{
			int outer = inWindow;
			inWindow = id;
			if (clientRect.x <= 0 && clientRect.y <= 0 && clientRect.xMax >= Screen.width && clientRect.yMax >= Screen.height) covering = id;
			Control("Window", GUIContent.Of(text), style, null);
			Push(new Vector2(clientRect.x, clientRect.y));
			// Unity calls a window's function apart from the script's own controls, so what it sets
			// (enabled, color) does not reach the controls drawn after the window.
			bool wasEnabled = enabled;
			Color wasColor = color;
			try { func(id); }
			finally { Pop(); enabled = wasEnabled; color = wasColor; inWindow = outer; }
			return clientRect;
		}
		public static void BringWindowToFront(int windowID) { if (windowID == covering) nextFront = windowID; }
		public static void BringWindowToBack(int windowID) { }
		public static void FocusWindow(int windowID) { }

		public static void BeginGroup(Rect position) { Push(new Vector2(position.x, position.y)); }
		public static void BeginGroup(Rect position, GUIStyle style) { Push(new Vector2(position.x, position.y)); }
		public static void EndGroup() { Pop(); }

		public static void EndScrollView() { }
	}
}
