// Stand-in for the Unity engine: Resources.Load from <dataPath>/Resources, and the asset classes it gives (Texture2D, TextAsset, AssetBundle).
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		// NAME.png gives a blank Texture2D of the picture's size; NAME.txt/.json/.bytes a TextAsset; no file gives null.
		public static Object Load(string path)
		{
			string dir = Path.Combine(EngineHost.DataPath, "Resources");
			string baseName = Path.Combine(dir, path);
			string png = baseName + ".png";
			if (File.Exists(png)) return Named(Texture2D.FromImage(File.ReadAllBytes(png)), path);
			foreach (string ext in new[] { ".txt", ".json", ".bytes" })
				if (File.Exists(baseName + ext)) return Named(new TextAsset(File.ReadAllBytes(baseName + ext)), path);
			return null;
		}

		static Object Named(Object o, string path) { o.name = Path.GetFileName(path); return o; }
	}

	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		// A blank texture the size of a PNG (read from its header); anything else gives 8x8.
		internal static Texture2D FromImage(byte[] b)
		{
			if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
				return new Texture2D(b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]);
			return new Texture2D(8, 8);
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] content;
		public TextAsset(string text) { content = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { content = bytes; }

		public string text
		{
			get
			{
				int skip = content.Length >= 3 && content[0] == 0xEF && content[1] == 0xBB && content[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(content, skip, content.Length - skip);
			}
		}
	}

	// A bundle downloaded from a PNG holds a blank Texture2D of its size as its main asset; any other holds none.
	public class AssetBundle : Object
	{
		readonly Object main;
		internal AssetBundle(byte[] b)
		{
			if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') main = Texture2D.FromImage(b);
		}

		public Object mainAsset { get { return main; } }
		public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
	}
}
