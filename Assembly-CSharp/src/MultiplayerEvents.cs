/*
 * Builds the VWEvent messages players exchange: game start, start acknowledgement, random-seed
 * sync and remote SendMessage calls. All are verified and uncached on a channel the caller passes
 * in. Setting AppName also derives the lobby channel path.
 */
using UnityEngine;

// Player events (start game, set random seed, etc)
public class MultiplayerEvents
{
	private static string appName;
	private static string lobbyChannel;

	public MultiplayerEvents()
	{
	}
	
	public static string AppName
	{
		get { return appName; }
		set
		{
			appName = value;
			// For example, an AppName of "Demo" gives "/Demo/Lobbies"; LobbyChannel stays null
			// until AppName has been set.
			lobbyChannel = string.Format("/{0}/Lobbies", appName);
		}
	}
	
	public static string LobbyChannel
	{
		get { return lobbyChannel; }
	}
	
	public static VWEvent StartGame(string channel)
	{
		return new VWEvent("StartGame", channel, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channel);
	}
	
	public static VWEvent AcknowledgeGameStart(string channel)
	{
		return new VWEvent("AcknowledgeStart", channel, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channel);
	}
	
	public static VWEvent SyncRandomSeed(int seed, string channel)
	{
		// The seed travels as the event subject in text form, so 42 is sent as "42".
		return new VWEvent("RandomSeed", seed.ToString(), VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channel);
	}
	
	public static VWEvent RemoteSendMessage(string tformPath, string message, string channel)
	{
		VWEvent evt = new VWEvent("RemoteSendMessage", tformPath, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channel);
		// The target path rides in the subject and the method name in the "message" field, which
		// ProcessEvent in MultiplayerGame reads back.
		evt.Set("message", message);
		
		return evt;
	}
}
