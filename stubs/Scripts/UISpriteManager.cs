// Plain stand-in for the HUD's sprite package (UISpriteManager): the component that holds a scene's HUD sprites; nothing is drawn.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class UISpriteManager : MonoBehaviour
{
	List<UISprite> sprites = new List<UISprite>();
	bool depthSortPending;

	/// <summary>
	/// Every sprite added, in drawing order.
	/// </summary>
	public List<UISprite> UISprites
	{
		get { return sprites; }
	}

	public UISprite AddSprite(bool active, Vector2 position, Vector2 scale, Sprite sprite)
	{
		UISprite added = new UISprite(sprite, position, scale, active);
		sprites.Add(added);
		return added;
	}

	/// <summary>
	/// Puts the sprites in Depth order (lowest first, equal depths as they were) at the end of the
	/// frame.
	/// </summary>
	public void FlagForDepthSort()
	{
		depthSortPending = true;
	}

	void LateUpdate()
	{
		if(depthSortPending)
		{
			sprites = sprites.OrderBy(s => s.Depth).ToList();
			depthSortPending = false;
		}
	}
}
