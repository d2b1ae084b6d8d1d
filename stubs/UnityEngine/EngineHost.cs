// Stand-in for the Unity engine: EngineHost, the host side that only the stand-in has (scenes, frames, scripted input, settings).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

namespace UnityEngine
{
	public static class EngineHost
	{
		static string dataPath, prefsPath, absoluteUrl;

		// Application.dataPath: env UNITY_DATA_PATH, else ./Assets.
		public static string DataPath
		{
			get { return dataPath ?? (dataPath = Path.GetFullPath(Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? "Assets")); }
			set { dataPath = value == null ? null : Path.GetFullPath(value); }
		}

		// The PlayerPrefs file: env UNITY_PLAYERPREFS, else ~/.unity-standin/playerprefs.txt.
		public static string PlayerPrefsPath
		{
			get
			{
				return prefsPath ?? (prefsPath = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS")
					?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".unity-standin", "playerprefs.txt"));
			}
			set { prefsPath = value; PlayerPrefs.Unload(); }
		}

		// Application.absoluteURL: env UNITY_ABSOLUTE_URL, else "".
		public static string AbsoluteURL
		{
			get { return absoluteUrl ?? (absoluteUrl = Environment.GetEnvironmentVariable("UNITY_ABSOLUTE_URL") ?? ""); }
			set { absoluteUrl = value; }
		}

		public static void RegisterScene(string name, Action build)
		{
			if (!Engine.scenes.ContainsKey(name)) Engine.sceneNames.Add(name);
			Engine.scenes[name] = build;
		}

		public static void LoadFirstScene(string name)
		{
			Screen.Restore();
			Engine.LoadLevel(name, false, true);
		}

		// Makes a built object a prefab, as the assets a scene refers to are: it and its children stay
		// inactive (no messages, not found), and Instantiate makes active copies of them.
		public static GameObject Prefab(GameObject go)
		{
			go.prefab = true;
			go.active = false;
			foreach (Transform child in go.transform.children.ToArray()) Prefab(child.gameObject);
			return go;
		}

		public static void Frame() { Engine.Frame(); }

		// Runs frames (1/60 s each, unscaled) until that much time has passed, or the run has quit.
		public static void Step(float seconds)
		{
			int frames = (int) Math.Ceiling(seconds * 60f - 0.001f);
			for (int i = 0; i < frames && !Engine.quitDone; i++) Engine.Frame();
		}

		// Clears every object, scene, clock, input, recorded GUI and pending load.
		public static void Reset()
		{
			Engine.Reset();
			Coroutines.Reset();
			Time.Reset();
			Input.Reset();
			GUI.Reset();
			Screen.Reset();
			PlayerPrefs.Unload();
			Application.loadedLevelName = null;
			Application.loadedLevel = 0;
			GUIUtility.hotControl = 0;
		}

		// Applies one line of scripted input; hands back (and prints) what it prints.
		public static string Command(string line)
		{
			string output = "";
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return output;
			int sp = line.IndexOf(' ');
			string verb = sp < 0 ? line : line.Substring(0, sp);
			string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
			try { output = Apply(verb, rest); }
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
			{
				output = "bad command: " + line + "\n";
			}
			if (output == null) output = "unknown command: " + line + "\n";
			Console.Write(output);
			return output;
		}

		static string Apply(string verb, string rest)
		{
			string output = "";
			switch (verb)
			{
				case "screen": output = GUI.ScreenListing(); break;
				case "click": GUI.pendingClick = rest; break;
				case "type":
				{
					int s2 = rest.IndexOf(' ');
					int n = int.Parse(s2 < 0 ? rest : rest.Substring(0, s2), CultureInfo.InvariantCulture);
					GUI.pendingType[n] = s2 < 0 ? "" : rest.Substring(s2 + 1);
					break;
				}
				case "key":
				{
					// Names separated by spaces (`key s ] ``) are held down together in one frame, when the
					// whole text names no single key.
					string[] names = { rest };
					try { Input.ParseKey(rest); }
					catch (ArgumentException) { names = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries); }
					foreach (string n in names) Input.PressKey(Input.ParseKey(n));
					break;
				}
				case "button": Input.PressButton(rest); break;
				case "mouse":
				{
					string[] xy = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					Input.MoveMouse(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
					break;
				}
				case "press": Input.Press(); break;
				case "release": Input.Release(); break;
				case "wait": Step(float.Parse(rest, CultureInfo.InvariantCulture)); break;
				case "quit": Application.Quit(); break;
				default: return null;
			}
			return output;
		}

		// The real-time loop: 60 frames a second; each input line is applied after the frame in which it
		// arrives (one input-changing line a frame); `wait` holds the lines back; quit or end of input ends it.
		public static void Run(TextReader input)
		{
			var lines = new BlockingCollection<string>();
			var reader = new Thread(() =>
			{
				string l;
				while ((l = input.ReadLine()) != null) lines.Add(l);
				lines.CompleteAdding();
			});
			reader.IsBackground = true;
			reader.Start();

			var clock = Stopwatch.StartNew();
			double next = 0;
			int holdUntil = 0;
			while (!Engine.quitDone)
			{
				Engine.Frame();
				string line;
				while (Time.frameCount >= holdUntil && lines.TryTake(out line))
				{
					string t = line.Trim();
					if (t.StartsWith("wait "))
					{
						holdUntil = Time.frameCount + (int) Math.Ceiling(float.Parse(t.Substring(5), CultureInfo.InvariantCulture) * 60f - 0.001f);
						continue;
					}
					Command(line);
					if (t.Length > 0 && !t.StartsWith("#") && !t.StartsWith("screen")) break;
				}
				if (lines.IsCompleted && Time.frameCount >= holdUntil && !Engine.quitPending) Application.Quit();
				next += 1000.0 / 60.0;
				double ahead = next - clock.Elapsed.TotalMilliseconds;
				if (ahead > 0) Thread.Sleep((int) ahead);
				else if (ahead < -250) next = clock.Elapsed.TotalMilliseconds;
			}
		}
	}
}
