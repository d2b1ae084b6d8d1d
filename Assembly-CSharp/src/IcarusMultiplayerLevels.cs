/*
 * On Awake, fills the sibling MultiplayerManager's available levels from
 * IcarusLevel.OrderedLevels, keeping that order, skipping scenes named in unusable, and using the
 * level icon for both images.
 */
using UnityEngine;
using System.Collections.Generic;

public class IcarusMultiplayerLevels : MonoBehaviour
{
  public string[] unusable = new string[]{
    "clearskies",
    "darkandstormy2",
    "hotday2",
    "sunrise2"
  };
  
  public void Awake()
  {
    MultiplayerManager mp = GetComponent(typeof(MultiplayerManager)) as MultiplayerManager;
    List<MultiplayerLevel> levels = new List<MultiplayerLevel>();
    foreach(IcarusLevel icarusLevel in IcarusLevel.OrderedLevels())
    {
      // Array.IndexOf returns -1 only when no entry equals the scene name exactly, case included.
      if(System.Array.IndexOf(unusable,icarusLevel.sceneName) == -1) {
        MultiplayerLevel level = new MultiplayerLevel();
        level.sceneName = icarusLevel.sceneName;
        level.levelName = icarusLevel.menuName;
        level.levelImage = icarusLevel.icon;
        level.levelImageOff = icarusLevel.icon;
        // levels are disabled if its not the full version and the level isn't --d(emo).
        level.enabled = IcarusLevel.IsFullVersion || IcarusLevel.DemoLevels.Contains(icarusLevel.sceneName);
        levels.Add(level);
      }
    }
    // Replaces the whole array, dropping any levels set beforehand; a missing MultiplayerManager
    // makes mp null and this line throws.
    mp.availableLevels = levels.ToArray();
  }
}
