// Stand-in for the Unity engine: PlayerPrefs, kept in one text file (EngineHost.PlayerPrefsPath), read lazily, written on Save and on quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs != null) return prefs;
				prefs = new Dictionary<string, object>();
				string path = EngineHost.PlayerPrefsPath;
				if (!File.Exists(path)) return prefs;
				foreach (string line in File.ReadAllLines(path))
				{
					string[] f = line.Split('\t');
					if (f.Length != 3) continue;
					string key = Unescape(f[1]), v = Unescape(f[2]);
					if (f[0] == "i") prefs[key] = int.Parse(v, CultureInfo.InvariantCulture);
					else if (f[0] == "f") prefs[key] = float.Parse(v, CultureInfo.InvariantCulture);
					else prefs[key] = v;
				}
				return prefs;
			}
		}

		/// <summary>
		/// Not a Unity member: drops the in-memory table without saving, so unsaved Set calls are
		/// lost and the next read loads the file again.
		/// </summary>
		internal static void Unload() { prefs = null; }

		static T Get<T>(string key, T defaultValue)
		{
			object v;
			return Prefs.TryGetValue(key, out v) && v is T ? (T) v : defaultValue;
		}

		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static void SetInt(string key, int value) { Prefs[key] = value; }
		public static void SetFloat(string key, float value) { Prefs[key] = value; }
		public static void SetString(string key, string value) { Prefs[key] = value ?? ""; }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { Prefs.Remove(key); }

		public static void Save()
		{
			if (prefs == null) return;
			var sb = new StringBuilder();
			foreach (var p in prefs)
			{
				string type = p.Value is int ? "i" : p.Value is float ? "f" : "s";
				string v = p.Value is float ? ((float) p.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(p.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(p.Key)).Append('\t').Append(Escape(v)).Append('\n');
			}
			string path = EngineHost.PlayerPrefsPath;
			string dir = Path.GetDirectoryName(path);
			if (dir.Length > 0) Directory.CreateDirectory(dir);
			File.WriteAllText(path, sb.ToString());
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
