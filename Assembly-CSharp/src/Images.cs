using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The picture counterpart of Strings: help and tutorial images by key, loaded from Resources
/// (Resources/KEY) the first time they are asked for and kept.
/// </summary>
public static class Images
{
	static Dictionary<string, Texture2D> images = new Dictionary<string, Texture2D>();

	/// <summary>
	/// The image for key, or null when Resources holds no texture of that name (unlike Strings.Get,
	/// there is nothing to fall back on).
	/// </summary>
	public static Texture2D Get(string key)
	{
		Texture2D image;
		if(!images.TryGetValue(key, out image))
		{
			image = Resources.Load(key) as Texture2D;
			// Misses are kept too, so an absent image is looked for only once.
			images[key] = image;
		}
		return image;
	}

	/// <summary>
	/// Whether key has an image.
	/// </summary>
	public static bool IsImage(string key)
	{
		return Get(key) != null;
	}
}
