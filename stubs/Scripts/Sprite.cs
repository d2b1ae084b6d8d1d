// Plain stand-in for the HUD's sprite package (Sprite): one picture of the HUD atlas, of which only the size in pixels is kept; nothing is drawn.
using UnityEngine;
using System.Collections;

public class Sprite
{
	public int pWidth;
	public int pHeight;
}
