/*
 * Runs the event server on loopback in the test process, connects real VWGameClient instances to
 * it, and checks delivery, channel membership, cached state, control handoff, UDP fallback and
 * reconnection by polling. Clients are made only through Start or Connect, which register them in
 * clients and received. Until is the only place here that calls ReceiveEvents: on each pass it
 * drains every client into received, and the assertions then search that log through Got. Dispose
 * disconnects every client before it disposes the server.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>
/// The event library's jobs through VWGameClient, driven as UnityEventClient and MultiplayerManager
/// drive it, against the event server stand-in on free loopback ports.
/// </summary>
public class EventServerTests : IDisposable
{
	/// <summary>
	/// The ports actually in use are read back through TcpPort and UdpPort, so the zeros only ask
	/// for a pair; each test gets its own server, because xUnit builds a new instance of this class
	/// for every test.
	/// </summary>
	EventServer server = new EventServer(0, 0);
	List<VWGameClient> clients = new List<VWGameClient>();
	/// <summary>
	/// Holds every event each client has handed out so far, appended to only by Until; an event
	/// counts as received once any poll has drained it, even if the condition that poll waited for
	/// was a different one.
	/// </summary>
	Dictionary<VWGameClient, List<VWEvent>> received = new Dictionary<VWGameClient, List<VWEvent>>();

	public void Dispose()
	{
		foreach (VWGameClient client in clients)
			client.Disconnect();
		server.Dispose();
	}

	/// <summary>
	/// As UnityEventClient.ClientConnect: the server's ports, a free local UDP port.
	/// </summary>
	VWGameClient Start(long userId, string application, int remoteUdpPort, params string[] channels)
	{
		// The remote UDP port is a parameter so that the fallback test can aim UDP at a socket
		// that never answers. Channels are joined straight after Connect without waiting. The
		// entry in received must exist before Until runs, because Until indexes it for every
		// client in the list.
		VWGameClient client = new VWGameClient();
		client.TcpPort = server.TcpPort;
		client.RemoteUdpPort = remoteUdpPort;
		client.LocalUdpPort = 0;
		client.Connect(IPAddress.Parse("127.0.0.1"), userId, "user" + userId, application);
		foreach (string channel in channels)
			client.JoinChannel(channel);
		clients.Add(client);
		received[client] = new List<VWEvent>();
		return client;
	}

	VWGameClient Connect(string application, params string[] channels)
	{
		// A user id of -1 lets the server choose one; the first test checks that such a client
		// ends up with a positive id, while a client started with 4242 keeps it.
		VWGameClient client = Start(-1, application, server.UdpPort, channels);
		Ready(client);
		return client;
	}

	/// <summary>
	/// Polls for at most five seconds, pinging as UnityEventClient's ConnectionTest does and reading
	/// events as MultiplayerManager does.
	/// </summary>
	bool Until(Func<bool> done)
	{
		// Gives 100 passes with 50 ms sleeps, so about five seconds plus the time the pings and
		// reads take. done is checked only after every client has been drained, so it always sees
		// this pass's events.
		for (int i = 0; i < 100; i++) {
			foreach (VWGameClient client in clients) {
				client.PingServer();
				received[client].AddRange(client.ReceiveEvents());
			}
			if (done())
				return true;
			Thread.Sleep(50);
		}
		return false;
	}

	/// <summary>
	/// Waits for the echo of a ping and a tcping sent from now on: what the client sent before has
	/// reached the server, and the server knows its UDP address.
	/// </summary>
	void Ready(VWGameClient client)
	{
		// Only echoes created after this moment count, so pings echoed during an earlier Ready or
		// Connect cannot satisfy a later Ready(a) made after new sends.
		long since = VWEvent.EventTimestamp();
		Predicate<VWEvent> ping = e => e.Action == "ping" && e.CreateTime > since;
		Predicate<VWEvent> tcping = e => e.Action == "tcping" && e.CreateTime > since;
		Assert.True(Until(() => received[client].Exists(ping) && received[client].Exists(tcping)));
	}

	VWEvent Got(VWGameClient client, string action, long from)
	{
		// Gives the first matching event in the log, or null if none has arrived; later repeats of
		// the same action are never returned.
		return received[client].Find(e => e.Action == action && e.UserId == from);
	}

	static VWEvent Event(string action, string subject, VWEvent.Delivery delivery, VWEvent.Caching caching)
	{
		// The channel is given as the bare name; the tests then look cached events and control up
		// under the full path, for example /channels/room for the application named channels.
		return new VWEvent(action, subject, delivery, caching, "room");
	}

	[Fact]
	public void ConnectTakesTheServersIdAndSendsVerifiedEventsHeldWhileOffline()
	{
		VWGameClient a = Connect("connect", "room");
		VWGameClient b = Start(4242, "connect", server.UdpPort);
		// b has joined no channel and has not been polled yet, so the event below is sent while it
		// is still offline; it has to be held and sent once the connection comes up.
		Assert.False(b.IsConnected());
		b.SendEvent(Event("hello", "b", VWEvent.Delivery.Verified, VWEvent.Caching.NoCache));

		Assert.True(Until(() => Got(a, "hello", 4242) != null));
		Assert.True(a.UserId > 0);
		Assert.Equal(4242, b.UserId);
		Assert.True(b.IsConnected());
	}

	[Fact]
	public void ChannelMembersSeeJoinAndLeaveAndAJoinerGetsTheCachedState()
	{
		VWGameClient a = Connect("channels", "room");
		VWEvent state = Event("state", "door", VWEvent.Delivery.Verified, VWEvent.Caching.Cache);
		state.Set("open", true);
		a.SendEvent(state);
		// Makes sure the cached door state has reached the server before b joins, so b's join can
		// be answered with it.
		Ready(a);

		VWGameClient b = Connect("channels", "room");
		Assert.True(Until(() => Got(a, "Join", b.UserId) != null));
		VWEvent cached = b.GetLatestEvent("state", "door", "/channels/room");
		Assert.Equal(a.UserId, cached.UserId);
		Assert.Equal(true, cached.Get("open"));

		b.LeaveChannel("room");
		Assert.True(Until(() => Got(a, "Leave", b.UserId) != null));
		// The Leave event carries the full channel path, not the bare name b passed to
		// LeaveChannel.
		Assert.Equal("/channels/room", Got(a, "Leave", b.UserId).Channel);
	}

	[Fact]
	public void VerifiedAndUnverifiedEventsReachTheOthersStampedAndAreNotEchoed()
	{
		VWGameClient a = Connect("events", "room");
		VWGameClient b = Connect("events", "room");
		VWEvent price = Event("price", "ship", VWEvent.Delivery.Verified, VWEvent.Caching.NoCache);
		price.Set("amount", 1.5m);
		a.SendEvent(price);
		a.SendEvent(Event("hit", "ship", VWEvent.Delivery.Verified, VWEvent.Caching.NoCache));
		// Waiting for hit, sent after price, gives a point after which both verified events have
		// reached b.
		Assert.True(Until(() => Got(b, "hit", a.UserId) != null));
		VWEvent first = Event("position", "ship", VWEvent.Delivery.Unverified, VWEvent.Caching.Cache);
		first.SetVector("pos", 1, 2, 3);
		VWEvent second = Event("position", "ship", VWEvent.Delivery.Unverified, VWEvent.Caching.Cache);
		second.SetVector("pos", 4, 5, 6);
		a.SendEvent(first);
		a.SendEvent(second);

		VWEvent latest = null;
		// The two cached position events are sent back to back; the loop ends only when b's cache
		// holds the second one (x equal to 4), so the later event has replaced the earlier.
		Assert.True(Until(() => (latest = b.GetLatestEvent("position", "ship", "/events/room")) != null && latest.GetVector("pos").x == 4));
		VWEvent hit = Got(b, "hit", a.UserId);
		Assert.Equal(a.UserId, latest.UserId);
		Assert.Equal(VWEvent.Delivery.Unverified, latest.DeliveryRule);
		// hit was sent before the position events, so a larger server stamp on the cached position
		// shows the stamps follow sending order.
		Assert.True(hit.Timestamp > 0 && latest.Timestamp > hit.Timestamp);
		// After this the echoes of a's own events would have arrived if the server sent them, so
		// the two null checks below mean something.
		Ready(a);
		Assert.Null(Got(a, "hit", a.UserId));
		Assert.Null(Got(a, "position", a.UserId));
	}

	[Fact]
	public void ACallbackMayAddAnotherAndAnEventNoCallbackMatchesIsIgnored()
	{
		VWEventProcessor processor = new VWEventProcessor();
		int rooms = 0;
		processor.AddCallback("Join", e => processor.AddCallback("Leave", f => rooms++));
		Thread join = new Thread(() => processor.ProcessEvent(Event("Join", "a", VWEvent.Delivery.Verified, VWEvent.Caching.NoCache)));
		join.IsBackground = true;
		join.Start();
		// The join with a five-second limit fails the test if adding a callback from inside a
		// running callback hangs on another thread.
		Assert.True(join.Join(5000));
		processor.ProcessEvents(new List<VWEvent> { Event("Leave", "a", VWEvent.Delivery.Verified, VWEvent.Caching.NoCache), Event("wave", "a", VWEvent.Delivery.Verified, VWEvent.Caching.NoCache) });
		// Leave runs the callback added during Join exactly once, and wave, which no callback
		// matches, changes nothing.
		Assert.Equal(1, rooms);
	}

	[Fact]
	public void TheChannelTreeKeepsItsIndexMembersAndActiveChannelsAsChannelsComeAndGo()
	{
		VWChannel top = new VWChannel("tree-top");
		top.UpdatePath();
		VWChannel parent = new VWChannel("tree-parent");
		parent.Add(new VWChannel("tree-top"));
		Assert.Same(top, top.FindChannel("tree-top"));
		parent.RemoveEmptyChannels();
		// Adding a second channel with the same name under another parent, and then clearing that
		// parent's empty channels, must leave top's lookup pointing at top itself.
		Assert.Same(top, top.FindChannel("tree-top"));

		VWHost host = new VWHost(77, IPAddress.Loopback, null);
		VWChannel child = new VWChannel("tree-child");
		child.AddClient(host);
		Dictionary<long, VWHost> users = new Dictionary<long, VWHost>();
		// Called before child is attached, so it adds nothing; users is passed by ref and is not
		// cleared before the next call.
		parent.CollectUsers(ref users);
		parent.Add(child);
		parent.CollectUsers(ref users);
		Assert.True(users.ContainsKey(77));
		// Clearing Superchannel detaches child, so a fresh collection from parent finds no users.
		child.Superchannel = null;
		users.Clear();
		parent.CollectUsers(ref users);
		Assert.Empty(users);

		VWChannels channels = new VWChannels();
		channels.AddHostToChannel(host, "/tree-app/a");
		channels.AddHostToChannel(host, "/tree-app/b");
		// A host placed in two channels of one application still reports the later channel among
		// its active ones.
		Assert.Contains(channels.GetActiveChannels(77), c => c.Path == "/tree-app/b");
	}

	[Fact]
	public void ControlIsGrantedAndPassesToTheWaitingRequesterOnReleaseOrLeave()
	{
		VWGameClient a = Connect("control", "room");
		VWGameClient b = Connect("control", "room");
		a.RequestControl("door", "room", ControlType.LocalControl);
		Assert.True(Until(() => a.HaveControl("door", "/control/room") && b.GetController("door", "/control/room") == a.UserId));
		// GiveCtrl comes with user id 0 and names the new controller in its controller field.
		Assert.Equal(a.UserId, Got(a, "GiveCtrl", 0).GetInteger("controller"));
		Assert.Equal(a.UserId, a.GetController("door", "/control/room"));

		b.RequestControl("door", "room", ControlType.LocalControl);
		// Waits until b's request has reached the server, so the false check below sees a queued
		// request and not one still in flight.
		Ready(b);
		Assert.False(b.HaveControl("door", "/control/room"));
		a.ReleaseControl("door", "room");
		Assert.True(Until(() => b.HaveControl("door", "/control/room") && a.GetController("door", "/control/room") == b.UserId));

		a.RequestControl("door", "room", ControlType.LocalControl);
		Ready(a);
		b.LeaveChannel("room");
		// a's second request is queued behind b; b leaving the channel hands control to a without
		// any release.
		Assert.True(Until(() => a.HaveControl("door", "/control/room")));
	}

	[Fact]
	public void PingsAreEchoedAndSilentUdpFallsBackToTcp()
	{
		VWGameClient a = Connect("link", "room");
		// A ping echo comes back unverified and a tcping echo verified, matching the two ways they
		// were sent.
		Assert.Equal(VWEvent.Delivery.Unverified, Got(a, "ping", a.UserId).DeliveryRule);
		Assert.Equal(VWEvent.Delivery.Verified, Got(a, "tcping", a.UserId).DeliveryRule);

		// The socket stays bound for the whole test and never reads, so c's UDP traffic goes to a
		// port that answers nothing.
		using (UdpClient nowhere = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) {
			VWGameClient c = Start(-1, "link", ((IPEndPoint)nowhere.Client.LocalEndPoint).Port, "room");
			// TestUdpSilence is called again on every pass until the client reports that it asked
			// for the fallback.
			Assert.True(Until(() => { c.TestUdpSilence(3); return c.RequestedFallback; }));
			// Both events are sent again on every pass, so one lost before the switch to TCP
			// cannot fail the test.
			Assert.True(Until(() => {
				a.SendEvent(Event("wave", "a", VWEvent.Delivery.Unverified, VWEvent.Caching.NoCache));
				c.SendEvent(Event("nod", "c", VWEvent.Delivery.Unverified, VWEvent.Caching.NoCache));
				return Got(c, "wave", a.UserId) != null && Got(a, "nod", c.UserId) != null;
			}));
		}
	}

	[Fact]
	public void LeaversAreAnnouncedAndADroppedClientReconnectsAndRejoins()
	{
		VWGameClient a = Connect("leave", "room");
		VWGameClient b = Connect("leave", "room");
		VWGameClient c = Connect("leave", "room");
		b.Disconnect();
		Assert.True(Until(() => Got(a, "Leave", b.UserId) != null));

		long id = c.UserId;
		server.Drop(id);
		Assert.True(Until(() => {
			// c's first Join came before any Leave, so the last Join must come after the first
			// Leave of that id to show a rejoin after the drop.
			int left = received[a].FindIndex(e => e.Action == "Leave" && e.UserId == id);
			return left >= 0 && received[a].FindLastIndex(e => e.Action == "Join" && e.UserId == id) > left;
		}));
		Assert.True(Until(c.IsConnected));
		// The client rejoins with the id it had before the drop.
		Assert.Equal(id, c.UserId);
	}
}
