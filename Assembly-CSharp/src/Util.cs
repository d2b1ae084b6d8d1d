/*
 * Holds two static sprite fields, Null and Radar, and lists three target platforms.
 */
using UnityEngine;

public static class SpriteList
{
    public static Sprite Null;
	public static Sprite Radar;
}

public enum TargetPlatform
{
  OSX,
  Windows,
  Web
}
