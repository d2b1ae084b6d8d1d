/*
 * Builds a table from each level's scene name to its level number the first time Levels is used,
 * and answers whether a name or a number is in that table.
 */
using System.Collections.Generic;

public class Levels
{
    public static int GameId = 6;
	/// <summary>
	/// Lookup level numbers by names
	/// </summary>
	public static Dictionary<string,int> ByName = Levels.LevelTable();
    static Dictionary<string, int> LevelTable()
    {
        Dictionary<string, int> levels = new Dictionary<string, int>();
        foreach (IcarusLevel level in IcarusLevel.AllLevels())
        {
            // If a scene name repeats, the level listed last sets its number.
            levels[level.sceneName] = level.levelNumber;
        }
        return levels;
    }

	public static bool IsValid(int levelNumber)
	{
		// This scans every value, while the name lookup is a direct key check.
		return Levels.ByName.ContainsValue(levelNumber);
	}
	
	public static bool IsValid(string lvl)
	{
		return Levels.ByName.ContainsKey(lvl);
	}
}
