// Stand-in for the game's event server, built on the event library's own server-side classes.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Welcomes clients over TCP, keeps channel membership, the latest cached events and who controls
/// what, and passes each event on to the other members of its channel, stamped with the sender's id
/// and a rising timestamp. Usage: EventServer TCP_PORT UDP_PORT (0 lets the system choose).
/// </summary>
public class EventServer : IDisposable
{
	// One lock for every server in the process, since VWChannel keeps its path index in a static
	// table. All server state changes under it.
	static readonly object gate = new object();

	class Control
	{
		public string Subject, Channel;
		public long Holder;
		public List<long> Waiting = new List<long>();
	}

	TcpListener listener;
	UdpClient udp;
	VWEventQueue udpQueue;
	VWChannels channels = new VWChannels();
	VWCache cache = new VWCache();
	Dictionary<long, VWHost> hosts = new Dictionary<long, VWHost>();
	Dictionary<string, Control> controls = new Dictionary<string, Control>();
	long nextUserId = 1000000, nextRoomId = 1, lastTimestamp;
	volatile bool running = true;

	public static void Main(string[] args)
	{
		EventServer server = new EventServer(int.Parse(args[0]), int.Parse(args[1]));
		Console.WriteLine("Event server on 127.0.0.1, TCP port {0}, UDP port {1}", server.TcpPort, server.UdpPort);
		Thread.Sleep(Timeout.Infinite);
	}

	public EventServer(int tcpPort, int udpPort)
	{
		listener = new TcpListener(IPAddress.Loopback, tcpPort);
		listener.Start();
		udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
		udpQueue = new VWEventQueue(null, udp, new IPEndPoint(IPAddress.Loopback, 0));
		new Thread(Accept) { IsBackground = true }.Start();
		new Thread(Pump) { IsBackground = true }.Start();
	}

	public int TcpPort { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }
	public int UdpPort { get { return ((IPEndPoint)udp.Client.LocalEndPoint).Port; } }

	/// <summary>
	/// Drops a user's connection, as when the link to the user is lost.
	/// </summary>
	public void Drop(long userId)
	{
		lock (gate) {
			VWHost host;
			if (hosts.TryGetValue(userId, out host))
				Disconnect(host);
		}
	}

	public void Dispose()
	{
		running = false;
		listener.Stop();
		lock (gate) {
			foreach (VWHost host in new List<VWHost>(hosts.Values))
				Disconnect(host);
			udp.Close();
		}
	}

	void Accept()
	{
		while (running) {
			try {
				ThreadPool.QueueUserWorkItem(Welcome, listener.AcceptTcpClient());
			} catch (Exception e) {
				if (running)
					Log.Warn("EventServer: accept failed ({0})", e.Message);
			}
		}
	}

	/// <summary>
	/// The handshake: the client's connect, then Welcome with its id (a requested id above 0 is kept).
	/// </summary>
	void Welcome(object state)
	{
		TcpClient tcp = (TcpClient)state;
		try {
			tcp.NoDelay = true;
			tcp.ReceiveTimeout = tcp.SendTimeout = 5000;
			VWEvent connect = VWEvent.Decode(tcp.GetStream());
			if (connect.Action != "connect") {
				tcp.Close();
				return;
			}
			IPEndPoint remote = (IPEndPoint)tcp.Client.RemoteEndPoint;
			VWEventQueue queue = new VWEventQueue(tcp, udp, remote);
			lock (gate) {
				long id = connect.UserId;
				while (id <= 0 || hosts.ContainsKey(id) && id != connect.UserId)
					id = nextUserId++;
				VWHost old;
				if (hosts.TryGetValue(id, out old))
					Disconnect(old);
				hosts[id] = new VWHost(id, remote.Address, queue);
				queue.TcpImmediateSend(Stamp(VWCommonEvents.ConnectResponse(id)));
				queue.StartSendThreads(10, false);
			}
		} catch (Exception e) {
			Log.Warn("EventServer: no handshake ({0})", e.Message);
			tcp.Close();
		}
	}

	/// <summary>
	/// Reads what came in by UDP and by each connection, notices lost connections and sends the UDP
	/// queues.
	/// </summary>
	void Pump()
	{
		while (running) {
			lock (gate) {
				try {
					udpQueue.ReceiveUdpEventsFrom();
					foreach (VWEvent e in udpQueue.ReceiveQueuedEvents()) {
						VWHost host;
						if (hosts.TryGetValue(e.UserId, out host)) {
							host.remoteUdpPoint = e.ReceivedFrom;
							Handle(host, e);
						}
					}
					foreach (VWHost host in new List<VWHost>(hosts.Values)) {
						foreach (VWEvent e in host.queue.ReceiveQueuedEvents())
							if (hosts.ContainsValue(host))
								Handle(host, e);
						if (hosts.ContainsValue(host) && Gone(host))
							Disconnect(host);
					}
					foreach (VWHost host in hosts.Values)
						if (host.remoteUdpPoint.Port != 0)
							host.queue.SendUdpQueue(host.remoteUdpPoint);
				} catch (Exception e) {
					if (running)
						Log.Error("EventServer: {0}", e);
				}
			}
			Thread.Sleep(5);
		}
	}

	void Handle(VWHost host, VWEvent e)
	{
		e.UserId = host.userId;
		Stamp(e);
		switch (e.Action) {
			case "connect":
			case "Login":
				return;
			case "Logout":
				Disconnect(host);
				return;
			case "UseTcp":
				host.queue.TcpFallback = true;
				return;
			case "ping":
			case "tcping":
				Deliver(host, e);
				return;
			case "Join":
				if (channels.AddHostToChannel(host, e.Channel)) {
					Send(e, e.Channel, host, null);
					foreach (VWCacheEntry entry in cache.GetState())
						if (entry.Data.Channel == e.Channel)
							Deliver(host, entry.Sent);
					foreach (Control held in controls.Values)
						if (held.Channel == e.Channel && held.Holder != 0)
							Deliver(host, Stamp(VWCommonEvents.GiveControl(held.Subject, held.Holder, held.Channel)));
				}
				return;
			case "Leave":
				Send(e, e.Channel, host, null);
				channels.RemoveHostFromChannel(host.userId, e.Channel);
				Release(host.userId, e.Channel);
				return;
			case "GetRoomId":
				Send(Stamp(VWCommonEvents.UniqueRoomIdResponse(nextRoomId++, e.Channel)), e.Channel, null, host);
				return;
			case "RequestCtrl":
				Control c = GetControl(e.Subject, e.Channel);
				if (c.Holder == 0 || c.Holder == host.userId)
					Grant(c, host.userId);
				else if (!c.Waiting.Contains(host.userId))
					c.Waiting.Add(host.userId);
				return;
			case "ReleaseCtrl":
			case "GiveCtrl":
				c = GetControl(e.Subject, e.Channel);
				long to = e.Action == "GiveCtrl" ? e.GetInteger("controller") : 0;
				if (c.Holder != host.userId)
					return;
				if (hosts.ContainsKey(to)) {
					c.Waiting.Remove(to);
					Grant(c, to);
				} else {
					PassOn(c);
				}
				return;
			case "Remove":
				cache.RemoveObject(e.Subject, e.Channel);
				break;
		}
		cache.Update(e);
		Send(e, e.Channel, host, null);
	}

	VWEvent Stamp(VWEvent e)
	{
		lastTimestamp = Math.Max(lastTimestamp + 1, VWEvent.EventTimestamp());
		e.SetTimestamp(lastTimestamp);
		return e;
	}

	/// <summary>
	/// Sends to the members of a channel and its subchannels, leaving out one host and adding one.
	/// </summary>
	void Send(VWEvent e, string channel, VWHost except, VWHost also)
	{
		List<VWHost> to = channels.GetChannelHosts(channel);
		if (also != null && !to.Contains(also))
			to.Add(also);
		foreach (VWHost host in to)
			if (host != except)
				Deliver(host, e);
	}

	/// <summary>
	/// Unverified events go by UDP once the host's UDP address is known, and are lost before that,
	/// unless the host asked for TCP.
	/// </summary>
	void Deliver(VWHost host, VWEvent e)
	{
		if (e.DeliveryRule == VWEvent.Delivery.Verified || host.queue.TcpFallback || host.remoteUdpPoint.Port != 0)
			host.queue.SendQueuedEvent(e);
	}

	static bool Gone(VWHost host)
	{
		TcpClient tcp = host.queue.TcpConnection;
		try {
			lock (tcp) {
				Socket s = tcp.Client;
				return s == null || !s.Connected || (s.Poll(0, SelectMode.SelectRead) && s.Available == 0);
			}
		} catch (Exception) {
			return true;
		}
	}

	/// <summary>
	/// The other members of each of the user's channels receive Leave, and what the user controlled
	/// passes on.
	/// </summary>
	void Disconnect(VWHost host)
	{
		hosts.Remove(host.userId);
		foreach (VWChannel channel in channels.GetJoinedChannels(host.userId)) {
			VWEvent leave = VWCommonEvents.LeaveChannel(channel.Path);
			leave.UserId = host.userId;
			Send(Stamp(leave), channel.Path, host, null);
		}
		channels.RemoveUser(host.userId);
		Release(host.userId, null);
		cache.RemoveUserEntries(host.userId);
		host.queue.CloseOnHalt(true);
		host.queue.HaltSendThreads();
	}

	Control GetControl(string subject, string channel)
	{
		Control c;
		if (!controls.TryGetValue(subject + ":" + channel, out c)) {
			c = new Control { Subject = subject, Channel = channel };
			controls[subject + ":" + channel] = c;
		}
		return c;
	}

	void Grant(Control c, long userId)
	{
		c.Holder = userId;
		Send(Stamp(VWCommonEvents.GiveControl(c.Subject, userId, c.Channel)), c.Channel, null, hosts[userId]);
	}

	void PassOn(Control c)
	{
		if (c.Waiting.Count > 0) {
			long next = c.Waiting[0];
			c.Waiting.RemoveAt(0);
			Grant(c, next);
		} else {
			controls.Remove(c.Subject + ":" + c.Channel);
			Send(Stamp(VWCommonEvents.ReleaseControl(c.Subject, c.Channel)), c.Channel, null, null);
		}
	}

	/// <summary>
	/// A user who leaves a channel (null: every channel) stops waiting there and hands on what it holds.
	/// </summary>
	void Release(long userId, string channel)
	{
		foreach (Control c in new List<Control>(controls.Values)) {
			if (channel != null && c.Channel != channel)
				continue;
			c.Waiting.Remove(userId);
			if (c.Holder == userId)
				PassOn(c);
		}
	}
}
