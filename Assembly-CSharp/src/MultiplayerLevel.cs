/*
 * Serializable record of a level's scene name, display name, two images and enabled flag.
 */
using UnityEngine;

[System.Serializable]
public class MultiplayerLevel
{
  public string sceneName;
  public string levelName;
  public Texture levelImageOff;
  public Texture levelImage;
  public bool enabled = true;
  
  public MultiplayerLevel() {
    sceneName = "";
    levelName = "";
    levelImage = null;
  }
}
