/*
 * Describes one multiplayer game lobby and carries it over the lobby channel. The owner builds a
 * new lobby with a clock-derived key and a channel of its own. LobbyState packs the fields into a
 * cached event, and other clients build or refresh their copy from that event through UpdateState.
 * AcceptJoin and RejectJoin answer join requests on the lobby's channel. UpdateNextLobby picks a
 * key ahead of time, and NextLobby then builds the follow-on lobby under that key.
 */
using System;
using UnityEngine;

[Serializable]
public class MultiplayerLobby
{
	// Lobby flags
	private const byte IN_GAME_BIT    = 0;
	/// <summary>
	/// These are bit indices for SetFlag and GetFlag. LobbyState and UpdateState must use the same
	/// index for each field.
	/// </summary>
	private const byte GAME_BEGAN_BIT = 1;
	private const byte QUICK_BIT      = 2;
	private const byte PRIVATE_BIT    = 3;
	
	public long ownerId;
	public string ownerName;
	public int uniqueKey;
	public int nextLobby;
	public string channel;
	public string lobbyName;
	public bool isNew;
	public bool isQuick;
	public bool isPrivate;
	public int level;
	public int openSlots;
	public bool inGame = false;
	public bool begun;
	public float timer = 0.0f;
	public long roomId = -1;
	
	public MultiplayerLobby(long oid, string oname, int slots)
	{
		this.ownerId   = oid;
		this.ownerName = oname;
		this.uniqueKey = Int32.Parse(Unique());

		this.channel   = MultiplayerEvents.LobbyChannel + "/game_" + this.uniqueKey;
		this.openSlots = slots;

		isNew = true;

		SetDefaultName();
	}
	
	public MultiplayerLobby(long oid, string oname, int slots, int key, int level)
	{
		this.ownerId   = oid;
		this.ownerName = oname;
		this.uniqueKey = key;
	
		this.channel   = MultiplayerEvents.LobbyChannel + "/game_" + this.uniqueKey;
		this.openSlots = slots;

		isNew = true;
		this.level = level;

		SetDefaultName();
	}
	
	/// <summary>
	/// Only a LobbyState event fills the fields. Any other action leaves them at their defaults,
	/// with roomId at -1.
	/// </summary>
	public MultiplayerLobby(VWEvent evt)
	{
		UpdateState(evt);
		isNew = false;
	}

	public bool Open
	{
		get { return (openSlots > 0) && !inGame; }
	}
	
	public void SetDefaultName()
	{
		this.lobbyName = string.Format("{0}'s Game", ownerName);
	}
	
	public void UpdateState(VWEvent evt)
	{
		if(evt.Action == "LobbyState")
		{
			this.ownerId     = evt.UserId;
			this.ownerName   = evt.UserName;
			this.channel     = evt.Subject;
			this.uniqueKey   = (int)evt.GetInteger("uniqueKey");
			this.lobbyName   = evt.Get("lobbyName") as string;
			this.level       = (int)evt.GetInteger("level");
			this.openSlots   = (int)evt.GetInteger("openSlots");
			this.nextLobby   = (int)evt.GetInteger("nextLobby");
			this.inGame      = evt.GetFlag(IN_GAME_BIT);
			this.begun       = evt.GetFlag(GAME_BEGAN_BIT);
			this.isQuick     = evt.GetFlag(QUICK_BIT);
			this.isPrivate   = evt.GetFlag(PRIVATE_BIT);
			// The timer travels in hundredths: 12.345 goes out as 1234 and comes back as 12.34.
			this.timer       = evt.GetInteger("timer") * 0.01f;
		}
	}
	
	public VWEvent LobbyState()
	{
		VWEvent evt = new VWEvent("LobbyState", channel,
		                          VWEvent.Delivery.Verified,
		                          VWEvent.Caching.Cache,
		                          MultiplayerEvents.LobbyChannel);

		evt.Set("lobbyName", this.lobbyName);
		evt.SetInteger("level", this.level);
		evt.SetInteger("openSlots", this.openSlots);
		evt.SetInteger("uniqueKey", this.uniqueKey);
		evt.SetInteger("nextLobby", this.nextLobby);
		evt.SetFlag(IN_GAME_BIT,    this.inGame);
		evt.SetFlag(GAME_BEGAN_BIT,    this.begun);
		evt.SetFlag(QUICK_BIT,      this.isQuick);
		evt.SetFlag(PRIVATE_BIT,    this.isPrivate);
		evt.SetInteger("timer", Mathf.FloorToInt(this.timer * 100.0f));

		return evt;
	}
	
	public VWEvent RejectJoin(long id, int reason)
	{
		VWEvent evt = new VWEvent("RejectLobbyJoin", channel,
		                          VWEvent.Delivery.Verified,
		                          VWEvent.Caching.NoCache,
		                          channel);

		evt.SetInteger("userId", id);
		evt.SetInteger("reason", reason);
		
		return evt;
	}
	
	public VWEvent AcceptJoin(long id, int playerNum)
	{
		VWEvent evt = new VWEvent("AcceptLobbyJoin", channel,
		                          VWEvent.Delivery.Verified,
		                          VWEvent.Caching.NoCache,
		                          channel);

		evt.SetInteger("userId", id);
		evt.SetInteger("playerNumber", playerNum);
		
		return evt;
	}
	
	public void UpdateNextLobby()
	{
		nextLobby = Int32.Parse(Unique());
	}
	
	/// <summary>
	/// Uses the key set by UpdateNextLobby, or 0 if that was never called, and keeps the owner and
	/// level.
	/// </summary>
	public MultiplayerLobby NextLobby(int slots)
	{
		return new MultiplayerLobby(ownerId, ownerName, slots, nextLobby, level);
	}
	
	private static string Unique()
	{
		// Shifting left 16 and then arithmetically right 32 keeps bits 16 to 47 of the tick count
		// as a signed 32-bit value, so Int32.Parse accepts it. With 100 ns ticks, the value
		// changes about every 6.5 ms.
		long uniq = DateTime.Now.Ticks << 16;
		uniq >>= 32;

		return uniq.ToString();
	}
}
