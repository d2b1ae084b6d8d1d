// Stand-in for the Unity engine: Application (levels, platform, paths, browser calls, quitting) as the shipped standalone player.
using System;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5, WindowsEditor = 7 }

	public static class Application
	{
		/// <summary>
		/// Always false in this stub, where Unity gives true when running inside the editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
		public static string dataPath { get { return EngineHost.DataPath; } }
		public static string absoluteURL { get { return EngineHost.AbsoluteURL; } }
		public static string absoluteUrl { get { return EngineHost.AbsoluteURL; } }
		public static bool runInBackground;

		public static string loadedLevelName { get; internal set; }
		internal static int loadedLevel;

		public static void LoadLevel(string name) { Engine.pendingLevel = name; Engine.pendingAdditive = false; }
		public static void LoadLevelAdditive(string name) { Engine.pendingLevel = name; Engine.pendingAdditive = true; }
		public static bool CanStreamedLevelBeLoaded(string levelName) { return Engine.scenes.ContainsKey(levelName); }
		public static float GetStreamProgressForLevel(string levelName) { return 1f; }

		/// <summary>
		/// Only prints the address to the console, where Unity opens it in a browser.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
		public static void ExternalEval(string script) { Console.WriteLine("ExternalEval: " + script); }
		public static void ExternalCall(string functionName, params object[] args)
		{
			Console.WriteLine("ExternalCall: " + functionName + "(" + string.Join(", ", args) + ")");
		}

		// Ends the run after the current frame (OnApplicationQuit, then PlayerPrefs are written).
		public static void Quit() { Engine.quitPending = true; }
	}
}
