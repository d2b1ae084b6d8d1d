// Stand-in for the Unity engine: Input, answered from the scripted input (key, button, mouse, press, release), else idle.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// What the next frame brings, queued by EngineHost.Command.
		static readonly List<KeyCode> nextKeys = new List<KeyCode>();
		static readonly List<string> nextButtons = new List<string>();
		static bool nextPress, nextRelease;
		static Vector2 nextMouse = new Vector2(512, 384);

		// The current frame.
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static readonly HashSet<string> buttons = new HashSet<string>();
		static bool mouseHeld, mouseDown, mouseUp;
		static Vector2 mouse = new Vector2(512, 384), mouseDelta;
		internal static readonly List<Event> guiEvents = new List<Event>();

		internal static void Reset()
		{
			nextKeys.Clear(); nextButtons.Clear(); keys.Clear(); buttons.Clear(); guiEvents.Clear();
			nextPress = nextRelease = mouseHeld = mouseDown = mouseUp = false;
			mouse = nextMouse = new Vector2(512, 384);
			mouseDelta = Vector2.zero;
		}

		// The pointer in GUI coordinates (y from the top).
		internal static Vector2 GuiMouse { get { return mouse; } }

		internal static void PressKey(KeyCode k) { nextKeys.Add(k); }
		internal static void PressButton(string name) { nextButtons.Add(name); }
		internal static void MoveMouse(float x, float y) { nextMouse = new Vector2(x, y); }
		internal static void Press() { nextPress = true; }
		internal static void Release() { nextRelease = true; }

		internal static void BeginFrame()
		{
			guiEvents.Clear();
			mouseDelta = new Vector2(nextMouse.x - mouse.x, mouse.y - nextMouse.y);
			mouse = nextMouse;
			if (mouseHeld && mouseDelta != Vector2.zero) guiEvents.Add(GuiEvent(EventType.MouseDrag, KeyCode.None));
			foreach (KeyCode k in nextKeys)
			{
				keys.Add(k);
				int c = (int) k;
				Event e = GuiEvent(EventType.KeyDown, k);
				e.character = k == KeyCode.Return ? '\n' : c >= 32 && c < 127 ? (char) c : '\0';
				guiEvents.Add(e);
			}
			foreach (string b in nextButtons) buttons.Add(b);
			if (nextPress) { mouseHeld = mouseDown = true; guiEvents.Add(GuiEvent(EventType.MouseDown, KeyCode.None)); }
			if (nextRelease) { mouseHeld = false; mouseUp = true; guiEvents.Add(GuiEvent(EventType.MouseUp, KeyCode.None)); }
			nextKeys.Clear(); nextButtons.Clear();
			nextPress = nextRelease = false;
		}

		internal static void EndFrame()
		{
			keys.Clear(); buttons.Clear();
			mouseDown = mouseUp = false;
			mouseDelta = Vector2.zero;
		}

		static Event GuiEvent(EventType type, KeyCode k) { return new Event { type = type, keyCode = k }; }

		// A key pressed by `key NAME` is down, held and released within its one frame.
		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
		public static bool GetKey(string name) { return keys.Contains(ParseKey(name)); }
		public static bool GetKeyDown(string name) { return keys.Contains(ParseKey(name)); }

		/// <summary>
		/// All three button queries are true in the frame a button is pressed, and Fire1 also
		/// follows the mouse; Unity tells down, held and up apart and reads its Input Manager
		/// settings.
		/// </summary>
		public static bool GetButton(string buttonName) { return Button(buttonName) || buttonName == "Fire1" && mouseHeld; }
		public static bool GetButtonDown(string buttonName) { return Button(buttonName) || buttonName == "Fire1" && mouseDown; }
		public static bool GetButtonUp(string buttonName) { return Button(buttonName) || buttonName == "Fire1" && mouseUp; }
		static bool Button(string name) { return buttons.Contains(name) || Axis(name) != 0; }

		/// <summary>
		/// Keyboard axes jump straight to -1, 0 or 1 without smoothing, whereas Unity's GetAxis
		/// moves toward them at the rate its axis settings give.
		/// </summary>
		public static float GetAxis(string axisName)
		{
			if (axisName == "Mouse X") return mouseDelta.x * 0.1f;
			if (axisName == "Mouse Y") return mouseDelta.y * 0.1f;
			return buttons.Contains(axisName) ? 1f : Axis(axisName);
		}
		static float Axis(string name)
		{
			if (name == "Horizontal") return Held(KeyCode.RightArrow, KeyCode.D) - Held(KeyCode.LeftArrow, KeyCode.A);
			if (name == "Vertical") return Held(KeyCode.UpArrow, KeyCode.W) - Held(KeyCode.DownArrow, KeyCode.S);
			return 0f;
		}
		static float Held(KeyCode a, KeyCode b) { return keys.Contains(a) || keys.Contains(b) ? 1f : 0f; }

		/// <summary>
		/// Only the left button (0) is ever reported; Unity also reports the right and middle
		/// buttons.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }

		// Screen pixels with y from the bottom, as in Unity.
		public static Vector3 mousePosition { get { return new Vector3(mouse.x, Screen.height - mouse.y, 0f); } }

		public static void ResetInputAxes()
		{
			keys.Clear(); buttons.Clear();
			mouseDown = mouseUp = false;
			mouseDelta = Vector2.zero;
		}

		// Unity's key names ("a", "1", "[", "left shift", "up", "page down") or a KeyCode name.
		internal static KeyCode ParseKey(string name)
		{
			if (name.Length == 1) return (KeyCode) char.ToLowerInvariant(name[0]);
			string n = name.Replace(" ", "");
			KeyCode k;
			if (Enum.TryParse(n, true, out k) || Enum.TryParse(n + "Arrow", true, out k)) return k;
			if (n.StartsWith("[") && n.EndsWith("]") && Enum.TryParse("Keypad" + n.Trim('[', ']'), true, out k)) return k;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}
	}
}
