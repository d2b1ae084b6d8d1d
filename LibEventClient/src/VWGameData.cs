/*
 * A serializable record of one game, holding its id, channel, name, players, active flag and score
 * id; ids default to -1 and strings to empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class VWGameData {
	public long GameId = -1;
	public string GameChannel = String.Empty;
	public string GameName = String.Empty;
	public IList Players = new ArrayList ();
	public bool Active = true;
	public long ScoreId = -1;

	public VWGameData ()
	{
	}

	public VWGameData (long id, string channel, string name, long scoreId)
	{
		GameId = id;
		GameChannel = channel;
		GameName = name;
		ScoreId = scoreId;
	}
}
