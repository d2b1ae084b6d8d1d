/*
 * Builds and holds the event messages this library passes around. VWCommonEvents is a set of
 * static factories. Each one fills a VWEvent with a fixed action string, a subject, delivery and
 * caching rules and a channel, then adds payload through Set, SetVector or SetInteger. VWEvent
 * keeps its header fields behind properties and its payload in three separate stores: generic
 * objects, vectors and integers. Its property setters and Set methods mark it dirty, and flags are
 * packed as bits into a long kept in the integer store.
 */
using System;
using System.Net;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The constants are the strings the factories below put in VWEvent.Action. VWEventCallback anchors
/// its action pattern with ^ and $, and these names contain no regex metacharacters, so passing one
/// as a pattern matches exactly that action.
/// </summary>
public class VWCommonEvents
{
	public const string SystemChannel = "";
	public const string LoginAction = "Login";
	public const string LogoutAction = "Logout";
	public const string JoinAction = "Join";
	public const string CreateGameAction = "CreateGame";
	public const string LeaveAction = "Leave";
	public const string InviteAction = "Invite";
	public const string QueryChannelAction = "WhoIsHere";
	public const string QueryChannelResponseAction = "WeAreHere";
	public const string QueryLocationAction = "WhereIs";
	public const string QueryLocationResponseAction = "UserAt";
	public const string ConfirmationAction = "Confirm";
	public const string RequestControlAction = "RequestCtrl";
	public const string GiveControlAction = "GiveCtrl";
	public const string ReleaseControlAction = "ReleaseCtrl";
	public const string RemoveAction = "Remove";
	public const string UnusedChannelAction = "UnusedChannel";
	public const string UnusedRequestAction = "UnusedRequest";
	public const string JoinGameAction = "GameRequest";
	public const string JoinGameResponseAction = "GameResponse";
	public const string FallbackAction = "UseTcp";
	
	public const string FriendAlertAction = "FriendAlert";
	
	public const string AvatarAction = "Avatar";
	
	public const string RoomRequestAction = "GetRoomId";
	public const string RoomResponseAction = "RoomIdIs";
	
	public const string BeginTurnAction = "BeginTurn";
	public const string EndTurnAction = "EndTurn";
	public const string BeginGameAction = "BeginGame";
	
	public const string ListGamesAction = "ListMyGames";
	public const string GameListAction = "GameList";
	public const string EndGameAction = "EndGame";
	
	//users
	public static VWEvent Login(string application)
	{
		// The application name serves as both subject and channel. Broadcast caching is used here
		// and for Join and Leave.
		return new VWEvent(VWCommonEvents.LoginAction, application, 
						   VWEvent.Delivery.Verified, VWEvent.Caching.Broadcast, application);
	}
	
	public static VWEvent Logout(string application)
	{
		// The subject names the application while the channel is left empty, unlike Login.
		return new VWEvent(VWCommonEvents.LogoutAction, application, 
						   VWEvent.Delivery.Verified, VWEvent.Caching.Broadcast, string.Empty);
	}
	
	public static VWEvent FriendAlert(long friendId, List<string> channels)
	{
		// The friend id travels as decimal text in the subject. The channel list goes into the
		// generic store as the same List reference, so Get("channels") returns that object.
		VWEvent faEvent = new VWEvent(FriendAlertAction, friendId.ToString(), VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, string.Empty);
		faEvent.Set("channels", channels);
		
		return faEvent;
	}
	
	public static VWEvent AvatarUpdate(long userId, VectorFloat pos, VectorFloat rot, string channel)
	{
		// The subject is built by concatenation, so userId 42 gives "avatar_42". This is the only
		// factory here using Unverified delivery and Cache caching.
		VWEvent event_ = new VWEvent(AvatarAction, "avatar_"+userId, 
			VWEvent.Delivery.Unverified, VWEvent.Caching.Cache, channel);
		
		// Both vectors go into the vector store, so each counts toward its 255-field limit.
		event_.SetVector("position", pos.x, pos.y, pos.z);
		event_.SetVector("rotation", rot.x, rot.y, rot.z);
		
		return event_;
	}
	
	//channels
	public static VWEvent CreateGame(string application, string channelId, int players)
	{
		// The channel id is the subject and the application is the channel. "joined" starts at 1
		// and "players" holds the given capacity, the same keys that JoinGameResponse fills with
		// current and maximum counts.
		VWEvent evt = new VWEvent(VWCommonEvents.CreateGameAction, channelId, 
								  VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, application);
		evt.Set("joined", 1);
		evt.Set("players", players);
		
		return evt;
	}
	public static VWEvent JoinGame(string application, int players)
	{
		// The player count is sent as text in the subject, so 4 becomes "4", rather than as a
		// stored integer.
		return new VWEvent(VWCommonEvents.JoinGameAction, players.ToString(), 
						   VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, application);
	}
	public static VWEvent JoinGameResponse(string gameChannel, int currentPlayers, int maxPlayers)
	{
		// The game channel is used as both the subject and the channel the event is sent on.
		VWEvent evt = new VWEvent(VWCommonEvents.JoinGameResponseAction, gameChannel, 
						   		  VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, gameChannel);
		evt.Set("joined", currentPlayers);
		evt.Set("players", maxPlayers);
		
		return evt;
	}
	
	public static VWEvent UnusedChannelRequest()
	{
		return new VWEvent(VWCommonEvents.UnusedRequestAction, string.Empty, 
						   VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, string.Empty);
	}
	public static VWEvent UnusedChannelResponse(string channelId)
	{
		return new VWEvent(VWCommonEvents.UnusedChannelAction, channelId, 
						   VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, string.Empty);
	}
	
	//rooms
	public static VWEvent UniqueRoomIdRequest(int gameId, int level, string channel)
	{
		// Level and game id go into the integer store, so a reader calling GetInteger gets 0 for
		// either if it was never set.
		VWEvent evt = new VWEvent(RoomRequestAction, string.Empty, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channel);
		evt.SetInteger("level", level);
		evt.SetInteger("gameId", gameId);
		
		return evt;
	}
	
	public static VWEvent UniqueRoomIdResponse(long unique, string channel)
	{
		VWEvent evt = new VWEvent(RoomResponseAction, string.Empty, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channel);
		// The long id is kept in the integer store under "id", with an empty subject.
		evt.SetInteger("id", unique);
		
		return evt;
	}
	
	public static VWEvent JoinChannel(string channelId)
	{
		return new VWEvent(VWCommonEvents.JoinAction, channelId, 
						   VWEvent.Delivery.Verified, VWEvent.Caching.Broadcast, channelId);
	}
	public static VWEvent LeaveChannel(string channelId)
	{
		return new VWEvent(VWCommonEvents.LeaveAction, channelId, 
						   VWEvent.Delivery.Verified, VWEvent.Caching.Broadcast, channelId);
	}
	public static VWEvent InviteToChannel(long inviteeId, string channelId, string applicationChannel)
	{
		// The invitee id is the subject. The channel being offered rides in the "channel" field,
		// while the event itself is sent on applicationChannel.
		VWEvent evt = new VWEvent(VWCommonEvents.InviteAction, inviteeId.ToString(), 
								  VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, applicationChannel);
		evt.Set("channel", channelId);
		return evt;
	}
	public static VWEvent QueryChannel(string channelId)
	{
		return new VWEvent(VWCommonEvents.QueryChannelAction, channelId, 
						   VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channelId);
	}
	public static VWEvent QueryChannelResponse(string channelId, Hashtable userIdsToNames)
	{
		VWEvent evt = new VWEvent(VWCommonEvents.QueryChannelResponseAction, channelId, 
								  VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channelId);
		// The Hashtable is stored by reference, so later changes to it by the caller show through
		// Get("users").
		evt.Set("users", userIdsToNames);
		return evt;
	}
	
	
	public static VWEvent QueryUserChannels(long userId)
	{
		return new VWEvent(VWCommonEvents.QueryLocationAction, userId.ToString(), 
						   VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, string.Empty);
	}
	public static VWEvent QueryUserChannelsResponse(long userId, List<string> channels)
	{
		VWEvent evt = new VWEvent(VWCommonEvents.QueryLocationResponseAction, userId.ToString(), 
								  VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, string.Empty);
		evt.Set("channels", channels);
		return evt;
	}
	
	public static VWEvent ConfirmationResponse(string responseTo, bool accept, string channel)
	{
		VWEvent evt = new VWEvent(VWCommonEvents.ConfirmationAction, responseTo, 
								  VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channel);
		// The bool is boxed into the generic store; Get returns it as object, to be cast back to
		// bool.
		evt.Set("response", accept);
		return evt;
	}
	public static VWEvent ConfirmationResponse(string responseTo, bool accept)
	{
		// Same as the three-argument overload with an empty channel.
		return ConfirmationResponse(responseTo, accept, string.Empty);
	}
	
	//connectives
	public static VWEvent Connect(long userId, string userName)
	{
		// Uses the seven-argument constructor, so the caller's user id and name are carried. Every
		// other factory goes through the five-argument one, which sets UserId 0 and UserName
		// "server".
		return new VWEvent(userId, userName, "connect", string.Empty, 
						   VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, string.Empty);
	}
	
	public static VWEvent ConnectResponse(long userId)
	{
		// "Welcome" is a literal rather than one of the constants above; the user id is sent as
		// text in the subject.
		return new VWEvent("Welcome", userId.ToString(), 
						   VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, string.Empty);
	}
	public static VWEvent TcpFallback()
	{
		return new VWEvent(VWCommonEvents.FallbackAction, string.Empty, 
						   VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, string.Empty);
	}
	
	public static VWEvent RequestControl(string objectId, string channel)
	{
		return new VWEvent(VWCommonEvents.RequestControlAction, objectId, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channel);
	}
	public static VWEvent GiveControl(string objectId, long newControllerId, string channel)
	{
		VWEvent evt = new VWEvent(VWCommonEvents.GiveControlAction, objectId, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channel);
		// The new controller's id goes into the integer store under "controller"; the ControllerId
		// property is left at 0.
		evt.SetInteger("controller", newControllerId);
		return evt;
	}
	public static VWEvent ReleaseControl(string objectId, string channel)
	{
		return new VWEvent(VWCommonEvents.ReleaseControlAction, objectId, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channel);
	}
	public static VWEvent RemoveObject(string objectId, string channel)
	{
		return new VWEvent(VWCommonEvents.RemoveAction, objectId, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channel);
	}
	
	//turns (usually multiplayer games)
	public static VWEvent BeginTurn(string lockName, string channel)
	{
		return new VWEvent(VWCommonEvents.BeginTurnAction, lockName, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channel);
	}
	public static VWEvent EndTurn(string lockName, string channel, long next)
	{
		VWEvent evt = new VWEvent(VWCommonEvents.EndTurnAction, lockName, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channel);
		// The id of the next player is stored as an integer field "next".
		evt.SetInteger("next", next);
		return evt;
	}
	public static VWEvent BeginPersistentGame(string name, string channel, string application)
	{
		VWEvent evt = new VWEvent(VWCommonEvents.BeginGameAction, name, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channel);
		// The application name rides in the generic store, while the game name is the subject.
		evt.Set("application", application);

		return evt;
	}
	public static VWEvent EndPersistentGame(string channel)
	{
		return new VWEvent(VWCommonEvents.EndGameAction, string.Empty, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, channel);
	}
	public static VWEvent ListGames(string application)
	{
		return new VWEvent(VWCommonEvents.ListGamesAction, application, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, string.Empty);
	}
	
	public static VWEvent GameList(string encoded)
	{
		// The already-encoded list is carried whole in the subject; no payload fields are set.
		return new VWEvent(VWCommonEvents.GameListAction, encoded, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, string.Empty);
	}
}

public partial class VWEvent
{
	public enum Caching { Cache, NoCache, Broadcast, UserCache };
	public enum Delivery { Verified, Unverified };
	
	//these are the basic values that are broadcasted between servers.
	//the _ is to prevent conflict with a client-specified userId.
	//userId may be any positive number
	private long _userId;
	private string _userName;
	private string _action;
	private string _subject;
	private string _channel;
	/// <summary>
	/// _createTime is set from EventTimestamp at construction and by ResetCreateTime. _timestamp
	/// starts at 0, has no setter, is copied by the copy constructor and is set to -1 by
	/// ResetTimestamp.
	/// </summary>
	private long _createTime;
	private long _timestamp;
	private long _controllerId;
	private Delivery _deliveryRule;
	private Caching _cachingRule;
	
	/// <summary>
	/// Generic objects, vectors and integers are kept apart; Contains looks only at eventData.
	/// </summary>
	private Hashtable eventData;
	private Hashtable vectorStore;
	private Dictionary<string, long> integerStore;

	/// <summary>
	/// Fills UserId with 0 and UserName with "server" for every event made through this overload.
	/// </summary>
	public VWEvent(string action, string subject,
				   Delivery delivery, Caching caching, string channel) : 
		this(0, "server", action, subject, delivery, caching, channel)
    {}
	
	//this is a convenient way for the client to keep track of who sent the server a message, previously
	//that information was stored as the UserId in the message itself and the server needed to take the IP
	//as the UserId. With this new variable, the client can specify their own UserId when they send packets,
	//knowing that the server will always overwrite whatever UserId the client sets with 0 (empty)
	public IPEndPoint ReceivedFrom = new IPEndPoint(IPAddress.Any, 0);
	
	/// <summary>
	/// A new event starts dirty with an empty serialized buffer. The property setters and Set,
	/// SetVector and SetInteger set dirty again after any change.
	/// </summary>
	private bool dirty = true;
	private byte[] serialized = new byte[0];

	public VWEvent(long userId, string userName, string action, string subject, 
				   Delivery delivery, Caching caching, string channel)
    {
		// Assigning through the properties rather than the fields also sets dirty.
		UserId = userId;
		UserName = userName;
		Action = action;
		Subject = subject;
		DeliveryRule = delivery;
		CachingRule = caching;
		Channel = channel;
		
		// ControllerId and Timestamp start at 0; CreateTime records the current UTC ticks.
		_timestamp = 0;
		_createTime = EventTimestamp();
		_controllerId = 0;
		
		eventData = new Hashtable();
		vectorStore = new Hashtable();
		integerStore = new Dictionary<string, long>();
    }
	
	/// <summary>
	/// The copy gets new stores holding the same entries. Objects such as Lists or Hashtables
	/// placed with Set are therefore shared with the source.
	/// </summary>
	public VWEvent(VWEvent source)
	{
		UserId = source.UserId;
		UserName = source.UserName;
		Action = source.Action;
		Subject = source.Subject;
		DeliveryRule = source.DeliveryRule;
		CachingRule = source.CachingRule;
		Channel = source.Channel;
		
		_timestamp = source.Timestamp;
		_createTime = source.CreateTime;
		_controllerId = source.ControllerId;
		
		eventData = new Hashtable(source.eventData);
		vectorStore = new Hashtable(source.vectorStore);
		integerStore = new Dictionary<string, long>(source.integerStore);
		
		dirty = source.dirty;
		// The serialized bytes are copied into a new array, so the copy and the source do not
		// share a buffer.
		serialized = new byte[source.serialized.Length];
		source.serialized.CopyTo(serialized, 0);
	}
	
	public long UserId
	{
		get { return _userId; }
		set { _userId = value; dirty = true; }
	}
	
	public string UserName
	{
		get { return _userName; }
		set { _userName = value; dirty = true; }
	}
	
	public string Action
	{
		get { return _action; }
		set { _action = value; dirty = true; }
	}
	
	public string Subject
	{
		get { return _subject; }
		set { _subject = value; dirty = true; }
	}
	
	public string Channel
	{
		get { return _channel; }
		set { _channel = value; dirty = true; }
	}
	
	public long CreateTime
	{
		get { return _createTime; }
	}
	
	public long Timestamp
	{
		get { return _timestamp; }
	}
	
	public long ControllerId
	{
		get { return _controllerId;}
		set { _controllerId = value; dirty = true; }
	}
	
	public Delivery DeliveryRule
	{
		get { return _deliveryRule; }
		set { _deliveryRule = value; dirty = true; }
	}
	
	public Caching CachingRule
	{
		get { return _cachingRule; }
		set { _cachingRule = value; dirty = true; }
	}
	
	#region generic data methods
	public void Set(string field, object entry)
	{
		eventData[field] = entry;
		dirty = true;
	}
	
	/// <summary>
	/// A missing field gives null, since a Hashtable indexer returns null for an absent key.
	/// </summary>
	public object Get(string field)
	{
		return eventData[field];
	}
	
	public void SetVector(string field, float x, float y, float z)
	{
		// Only a new key is refused at the limit. With 255 vectors stored, overwriting one of them
		// succeeds, but adding a 256th name throws.
		if(vectorStore.Count >= 255 && !vectorStore.ContainsKey(field))
			throw new ArgumentOutOfRangeException("A maximum of 255 vector fields are supported.");
		
		vectorStore[field] = new VectorFloat(x, y, z);
		dirty = true;
	}
	
	public VectorFloat GetVector(string field)
	{
		// Unboxing a missing entry casts null to a struct, which throws NullReferenceException.
		return (VectorFloat)vectorStore[field];
	}
	
	public long GetInteger(string field)
	{
		// An absent field reads as 0, so an unset integer and a stored 0 look the same.
		if(integerStore.ContainsKey(field))
			return integerStore[field];
		return 0;
	}
	
	public void SetInteger(string field, long val)
	{
		if(integerStore.Count >= 255 && !integerStore.ContainsKey(field))
			throw new ArgumentOutOfRangeException("A maximum of 255 integer fields are supported.");
		
		integerStore[field] = val;
		dirty = true;
	}
	
	/// <summary>
	/// Vector and integer fields, including flags, are not seen by this check.
	/// </summary>
	public bool Contains(string field)
	{
		return eventData.Contains(field);
	}
	#endregion
	
	public void ResetTimestamp()
	{
		// -1 sets the timestamp apart from the 0 given at construction.
		_timestamp = -1;
	}
	
	public void ResetCreateTime()
	{
		_createTime = EventTimestamp();
		dirty = true;
	}
	
	public static long EventTimestamp()
	{
		// Ticks are 100-nanosecond intervals since the start of year 1 in UTC, so later events get
		// larger values.
		return DateTime.UtcNow.Ticks;
	}
	
	public override string ToString()
    {
        // In string.Format, "{{{{" yields "{{" and "}}}}" yields "}}", so the text begins
        // "VWEvent{{ 0(server) subject=".
        return string.Format("VWEvent{{{{ {0}({1}) subject='{2}' action='{3}' channel='{4}' delivery='{5}' caching='{6}' @{7} ({8})}}}}", 
			UserId, UserName, Subject, Action, Channel, DeliveryRule, CachingRule, Timestamp, DataString() );
    }
	
	#region flags
	public bool GetFlag(byte bitPosition)
	{
		// The one-argument flag methods all use the integer field "_flags".
		return GetFlag("_flags", bitPosition);
	}
	public bool GetFlag(string field, byte bitPosition)
	{
		long data = GetInteger(field);
		// The mask is a long shifted left by bitPosition. For bitPosition 3 the mask is 8, so a
		// value of 10 (binary 1010) reads true. C# uses only the low six bits of the shift count,
		// so 64 acts like 0.
		long flag = 1L << bitPosition;
		return ((data & flag) != 0);
	}
	public void SetFlag(byte bitPosition, bool flag)
	{
		SetFlag("_flags", bitPosition, flag);
	}
	public void SetFlag(string field, byte bitPosition, bool flag)
	{
		// A read-modify-write on the integer store, so the first flag set also creates the field
		// and counts toward the 255-field limit.
		long data = GetInteger(field);
		long processed = data;
		long flagValue = 1L << bitPosition;
		
		// Setting ORs the mask in, and clearing ANDs with its complement. Clearing bit 1 of 10
		// gives 10 & ~2 = 8, and setting bit 0 of 8 gives 9.
		if(flag)
			processed = data | flagValue;
		else
			processed = data & (~flagValue);
		
		SetInteger(field, processed);
    }
	#endregion
}
