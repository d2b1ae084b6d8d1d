/*
 * Connects a user to an event server over one TCP connection and one UDP socket, then adds channel
 * membership, an event cache and per-object control tracking on top. VWEventClient owns the
 * sockets and a VWEventQueue. Start must run first. EnsureConnection then opens TCP, sends a
 * Connect event and loops until a Welcome arrives; handling it confirms the user id, reattaches
 * the listener and flushes verified events held while disconnected. VWGameClient builds that
 * client in Connect, prefixes channels with "/" plus the application name, and registers callbacks
 * on a shared VWEventProcessor that update its control table, cache and uncached queue.
 * StressTestClient and EventTestClient are console entry points that run many game clients on
 * separate threads.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// confirmedUserId and confirmationReceived record the handshake, and tcp and queue hold the live
/// connection. reconnectGate serializes reconnecting, and closeGate serializes closing.
/// </summary>
public class VWEventClient
{
    /// <summary>
    /// Passed to StartSendThreads when the client starts.
    /// </summary>
    public const int EVENT_INTERVAL = 100;
    /// <summary>
    /// VWGameClient.Connect overwrites all three ports from its own fields before Start, so the
    /// game client's settings are the ones that take effect.
    /// </summary>
    public int TcpPort = 80;
    public int LocalUdpPort = 5054;
    public int RemoteUdpPort = 5054;
    public long UserId;
    public string UserName;
    /// <summary>
    /// Stays -1 until WelcomeMessage parses the id the server sends back; Connected returns false
    /// while it is -1.
    /// </summary>
    private long confirmedUserId = -1;
    /// <summary>
    /// Starts true so ReceiveEvents works before any handshake. EnsureConnection sets it false
    /// after each successful TCP connect, and WelcomeMessage sets it back.
    /// </summary>
    private bool confirmationReceived = true;
    private object reconnectGate = new object();
    private object closeGate = new object();

    /* Private state */
    private UdpClient udp;
    private TcpClient tcp;
    private VWEventQueue queue;
    private IPAddress host;
    private VWEventProcessor listener;
    /// <summary>
    /// Set by SetTcpFallback and cleared on each reconnect in EnsureConnection, so fallback is
    /// requested at most once per connection.
    /// </summary>
    private bool requestedFallback;
    /// <summary>
    /// True from Start until Close. While it is false, EnsureConnection does nothing and its wait
    /// loop exits.
    /// </summary>
    private bool reconnectAtWill;

    /// <summary>
    /// Verified events sent while not connected; guarded by lock(this) and drained by
    /// WelcomeMessage.
    /// </summary>
    private Queue<VWEvent> pendingEvents;

    /* Public methods */
    public VWEventClient(long userId, string userName, IPAddress remoteHost)
    {
        this.UserId = userId;
        this.UserName = userName;
        host = remoteHost;
        pendingEvents = new Queue<VWEvent>();
    }

    /// <summary>
    /// Unlike the other constructor, keeps a listener that WelcomeMessage attaches to the queue
    /// after each handshake.
    /// </summary>
    public VWEventClient(long userId, string userName, IPAddress remoteHost, VWEventProcessor p)
    {
        this.UserId = userId;
        this.UserName = userName;
        host = remoteHost;
        this.listener = p;
        pendingEvents = new Queue<VWEvent>();
    }

    /// <summary>
    /// Applied after every successful connect to the send and receive timeouts of both the
    /// TcpClient and its stream.
    /// </summary>
    public static int TimeoutMilliseconds = 5000;
   
    public bool RequestedFallback
    {
        get { return requestedFallback; }
    }

    /// <summary>
    /// Closes whichever sockets exist. Each close sits in its own try, so a failed UDP close still
    /// lets TCP close.
    /// </summary>
    ~VWEventClient()
    {
        try
        {
            if (udp != null)
                udp.Close();
        }
        catch (Exception e)
        {
            Log.Warn("In client UDP close: {0}", e);
        }

        try
        {
            if (tcp != null)
            {
                if (tcp.Connected)
                {
                    tcp.GetStream().Close();
                    tcp.Close();
                }
            }
        }
        catch (Exception e)
        {
            Log.Warn("In client TCP close: {0}", e);
        }
    }

    /// <summary>
    /// Binds UDP to LocalUdpPort and creates an unconnected TcpClient. EnsureConnection replaces
    /// the TCP socket and hands the new one to the queue.
    /// </summary>
    public void Start()
    {
        udp = new UdpClient(LocalUdpPort);
        tcp = new TcpClient();

        queue = new VWEventQueue(tcp, udp, new IPEndPoint(host, RemoteUdpPort));
        queue.client = this;

        reconnectAtWill = true;

        queue.StartSendThreads(EVENT_INTERVAL);
    }

    /// <summary>
    /// Only reports whether Start has run; Connected reports the handshake state.
    /// </summary>
    public bool Started()
    {
        return queue != null;
    }

    /// <summary>
    /// Only turns fallback on; passing false does nothing. The TcpFallback event is sent once,
    /// because requestedFallback stays true until EnsureConnection reconnects.
    /// </summary>
    public void SetTcpFallback(bool fallback)
    {
        if (fallback && !requestedFallback)
        {
            requestedFallback = fallback;

            SendEvent(VWCommonEvents.TcpFallback());
        }
    }


    /// <summary>
    /// Stamps the sender identity, then queues the event for sending. When disconnected it keeps
    /// only Verified events for later, so Unverified events sent then are dropped. Before Start it
    /// returns without stamping.
    /// </summary>
    public void SendEvent(VWEvent sent)
    {
        if (queue == null)
            return;

        // Overwrites whatever identity the caller set on the event.
        sent.UserId = UserId;
        sent.UserName = UserName;

        if (Connected())
        {
            if (requestedFallback && sent.DeliveryRule == VWEvent.Delivery.Unverified)
            {
                // if we've turned on fallback, don't do then potentially lossy udp thing
                sent.DeliveryRule = VWEvent.Delivery.Verified;
            }
            queue.SendQueuedEvent(sent);
        }
        else if (sent.DeliveryRule == VWEvent.Delivery.Verified)
        {
            // WelcomeMessage empties this queue on the send thread under the same lock.
            lock (this)
            {
                pendingEvents.Enqueue(sent);
            }
        }
    }

    /// <summary>
    /// Returns null, not an empty list, before Start and while a handshake is in progress, so
    /// callers must check for null.
    /// </summary>
    public List<VWEvent> ReceiveEvents()
    {
        if (queue != null && confirmationReceived)
            return queue.ReceiveQueuedEvents();
        else
            return null;
    }

    /// <summary>
    /// All three layers must hold: a confirmed handshake, a connected TcpClient with a socket, and
    /// a queue holding a TCP connection with a socket.
    /// </summary>
    public bool Connected()
    {
        // we haven't gotten a confirmation yet
        if (confirmedUserId == -1 || confirmationReceived == false)
            return false;

        // either we haven't tried to construct a tcp connection yet
        // or there's been a failure.  Either way, we're not 100% connected
        if (tcp == null || tcp.Client == null || tcp.Connected == false )
            return false;

        // if we somehow have gotten a tcp connection before the queue is
        // instantiated, it's definitely not connected
        if (queue == null || queue.TcpConnection == null || queue.TcpConnection.Client == null )
            return false;

        return true;
    }

    /// <summary>
    /// Reconnects only when Connected is false and reconnectAtWill is true; otherwise it just takes
    /// and releases the gate. On reconnect it detaches the listener, clears fallback, connects to
    /// host on TcpPort, applies timeouts, sends Connect and reads TCP events until a Welcome
    /// arrives. Any exception or failed connect goes through HaltReconnect, whose 250 ms sleep runs
    /// while this gate is still held.
    /// </summary>
    public void EnsureConnection()
    {
        try
        {
            // this is to ensure that everything is OK when 
            // multiple clients request 
            Monitor.Enter(reconnectGate);

            // at least one of these things is a failure state for TCP
            if (!Connected() && reconnectAtWill)
            {
                // WelcomeMessage reattaches the listener once the server confirms the id.
                queue.Listener = null;
                requestedFallback = false;

                IPEndPoint destination = new IPEndPoint(host, TcpPort);
                Log.Info("Connecting to {0}", destination);

                tcp = new TcpClient();
                tcp.NoDelay = true;
                tcp.Connect(destination);

                if (tcp.Connected)
                {
                    tcp.SendTimeout = TimeoutMilliseconds;
                    tcp.GetStream().WriteTimeout = TimeoutMilliseconds;
                    tcp.ReceiveTimeout = TimeoutMilliseconds;
                    tcp.GetStream().ReadTimeout = TimeoutMilliseconds;

                    // Makes Connected and ReceiveEvents report not-ready until the welcome is
                    // handled.
                    confirmationReceived = false;

                    queue.TcpConnection = tcp;

                    Log.Debug("Connection succeeded, sending connect message");
                    queue.TcpImmediateSend(VWCommonEvents.Connect(UserId, UserName));
                    Log.Debug("Message sent, awaiting response.");
                    queue.CloseOnHalt(false);

                    // busy wait until we've connected
                    while (reconnectAtWill && confirmationReceived == false && tcp.Connected)
                    {
                        VWEvent welcome = queue.TcpImmediateReceive();
                        if (welcome != null && welcome.Action == "Welcome")
                        {
                            WelcomeMessage(welcome);
                            Log.Debug(welcome.ToString());
                        }
                        else
                        {
                            Log.Warn("Got " + welcome + " instead of welcome message.");
                        }
                    }

                    Log.Info("Finished (re)connecting");
                }
                else
                {
                    HaltReconnect();
                }
            }
        }
        catch (SocketException se)
        {
            // Logs the message and the socket error code.
            Log.Error("EnsureConnection: {1} {0}", se.Message, se.ErrorCode);
                
            HaltReconnect();
        }
        catch (Exception e)
        {
            Log.Error("EnsureConnection: {0}", e);
            HaltReconnect();
        }
        finally
        {
            Monitor.Exit(reconnectGate);
        }
    }

    // halts the current tcp connection so that a new connection
    // will be instantiated at the next update
    public void HaltReconnect()
    {
        // deal with incoming network loss
        try
        {
            // closeGate stops HaltReconnect and EmergencyClose from closing the same socket at
            // once. reconnectGate is a separate lock, so EnsureConnection can call this while
            // holding its own gate.
            Monitor.Enter(closeGate);

            if (tcp != null)
            {
                if (tcp.Client != null && tcp.Connected == true)
                {
                    NetworkStream stream = tcp.GetStream();
                    if (stream != null)
                        stream.Close();
                }

                tcp.Close();
            }
        }
        catch (Exception e)
        {
            Log.Error("Exception in HaltReconnect() ({0}); is the client already closed?", e);
        }
        finally
        {
            Monitor.Exit(closeGate);
            // Cleared even if closing threw, so Connected reports false and the next
            // EnsureConnection builds a fresh TcpClient.
            tcp = null;
        }

        // server overload can cause constant reconnects, so we wait a bit
        Thread.Sleep(250);
    }

    // Like halt reconnect, but attempts to close all connections
    public void EmergencyClose()
    {
        // deal with incoming network loss
        try
        {
            // Same TCP shutdown as HaltReconnect, plus the queue's send threads are halted. There
            // is no 250 ms pause, and reconnectAtWill is left unchanged.
            Monitor.Enter(closeGate);

            if (tcp != null)
            {
                if (tcp.Client != null && tcp.Connected == true)
                {
                    NetworkStream stream = tcp.GetStream();
                    if (stream != null)
                        stream.Close();
                }

                tcp.Close();
            }

            if (queue != null)
            {
                queue.CloseOnHalt(true);
                queue.HaltSendThreads();
            }
        }
        catch (Exception e)
        {
            Log.Error("Exception in EmergencyClose() ({0}); is the client already closed?", e);
        }
        finally
        {
            Monitor.Exit(closeGate);
            tcp = null;
        }
    }

    /// <summary>
    /// Subject carries the id as a decimal string, and long.Parse throws on anything else. For
    /// example, Subject "42" sets both UserId and confirmedUserId to 42, so later events carry the
    /// server's id instead of the constructor's. A null response closes TCP through HaltReconnect.
    /// </summary>
    public void WelcomeMessage(VWEvent response)
    {
        if (response != null)
        {
            // Shares lock(this) with the enqueue in SendEvent, so pendingEvents is never changed
            // from two threads at once.
            lock (this)
            {
                long id = long.Parse(response.Subject);
                confirmedUserId = UserId = id;

                confirmationReceived = true;
                Log.Info("Server confirmed id: " + id);

                Log.Debug("Reattaching listener " + listener);

                if (listener != null)
                    queue.Listener = listener;

                VWEvent evt;

                while (pendingEvents.Count > 0)
                {
                    evt = pendingEvents.Dequeue();
                    if (evt != null)
                    {
                        // Re-stamped because the event got the pre-confirmation UserId when it was
                        // queued.
                        evt.UserId = confirmedUserId;

                        queue.SendQueuedEvent(evt);
                    }
                }

                // Fed into the incoming queue after the listener is set, so the welcome is handled
                // like any received event.
                queue.AddIncoming(response);
            }
        }
        else
        {
            Log.Warn("Connection failure");
            HaltReconnect();
        }
    }

    public void ForceClose()
    {
        EmergencyClose();
    }

    /// <summary>
    /// Clears reconnectAtWill first, so a running EnsureConnection wait loop stops and no new
    /// reconnect starts. When connected, it shortens write timeouts to 750 ms and read timeouts to
    /// 500 ms, sends a Logout, flushes the TCP queue and waits for the queue to close. When not
    /// connected, it closes everything without a logout.
    /// </summary>
    public void Close(string AppName)
    {
        reconnectAtWill = false;

        if (queue != null)
        {
            if ( Connected() )
            {
                Log.Info("I'm connected, closing up...");
                if (queue.TcpConnection != null)
                {
                    queue.TcpConnection.SendTimeout = 750;
                    queue.TcpConnection.ReceiveTimeout = 500;
                    queue.TcpConnection.GetStream().WriteTimeout = 750;
                    queue.TcpConnection.GetStream().ReadTimeout = 500;
                }

                // Stamped by hand because it goes straight to the queue instead of through
                // SendEvent.
                VWEvent logout = VWCommonEvents.Logout(AppName);
                logout.UserId = UserId;
                logout.UserName = UserName;

                queue.UdpConnection.Client.ReceiveTimeout = 500;
                queue.UdpConnection.Client.SendTimeout = 750;
                // send disconnect message to tell server to reset controls

                Log.Info("Last attempt at sending queue");
                queue.SendQueuedEvent(logout);
                // Flushes explicitly before halting so the logout queued just above gets written.
                queue.SendTcpQueue();
                queue.CloseOnHalt(true);
                queue.HaltSendThreads();

                Log.Info("WaitForClose");
                queue.WaitForClose();
                Log.Info("Done waiting");
            }
            else
            {
                Log.Info("I'm not connected, closing quickly");
                EmergencyClose();
                queue.CloseOnHalt(true);
                queue.HaltSendThreads();
                // UDP is explicitly closed only on this path.
                queue.UdpConnection.Close();
                
               
                queue.WaitForClose();
            }
        }
        else
        {
            Log.Fatal("WTF? (trying to close but the queue is null)");
            EmergencyClose();
        }
    }
}

/// <summary>
/// Connect must be called before sending, joining or controlling anything. RequestControl,
/// ReleaseControl and GiveControl use client directly.
/// </summary>
public class VWGameClient
{
    public int TcpPort = 80;
    public int LocalUdpPort = 5054;
    public int RemoteUdpPort = 5054;

    /* Private state */
    private String AppName;
    private VWEventClient client;
    private VWEventProcessor listener;
    /// <summary>
    /// Keyed "subject:channel" with the full channel path, for example "ball:/pong/table".
    /// </summary>
    private Dictionary<string, ControlState> controlStates;
    /// <summary>
    /// Non-cached events collected by UpdateCache until ReceiveUncachedEvents takes them.
    /// </summary>
    private Queue<VWEvent> uncachedEvents;
    private VWCache cache;
    /// <summary>
    /// Full channel paths; WelcomeMessage rejoins every one of them after each handshake.
    /// </summary>
    private List<String> channels;
    /// <summary>
    /// Number of TestUdpSilence calls since the last Unverified event arrived.
    /// </summary>
    private int udpSilence;

    /* Public methods */
    public VWGameClient()
    {
        controlStates = new Dictionary<string, ControlState>();
        uncachedEvents = new Queue<VWEvent>();
        cache = new VWCache();
        channels = new List<String>();

        listener = new VWEventProcessor();
        listener.AddCallback("Welcome", new VWEventDelegate(WelcomeMessage));
        listener.AddCallback("GiveCtrl", new VWEventDelegate(ServerSetController));
        listener.AddCallback("ReleaseCtrl", new VWEventDelegate(ServerReleaseControl));
        listener.AddCallback("RequestCtrl", new VWEventDelegate(ServerRequestControl));
        listener.AddCallback(".*", new VWEventDelegate(UpdateCache));
        listener.AddCallback("Remove", new VWEventDelegate(ServerRemoveObject));
        listener.AddCallback("GameResponse", new VWEventDelegate(ServerJoinGame));
    }

    public VWGameClient(int tcpPort, int localUdpPort, int remoteUdpPort) :
    this()
    {
        this.TcpPort = tcpPort;
        this.LocalUdpPort = localUdpPort;
        this.RemoteUdpPort = remoteUdpPort;
    }

    /// <summary>
    /// Returns -1 before Connect; after a handshake it is the id the server confirmed.
    /// </summary>
    public long UserId
    {
        get
        {
            if (client != null)
                return client.UserId;
            else
                return -1;
        }
    }

    public string UserName
    {
        get
        {
            if (client != null)
                return client.UserName;
            else
                return string.Empty;
        }
        set
        {
            if (client != null)
                client.UserName = value;
        }
    }

    public bool RequestedFallback
    {
        get
        {
            return client != null && client.RequestedFallback;
        }
    }

    /// <summary>
    /// Adds the "/AppName/" prefix unless it is already there, changing the event in place; with
    /// AppName "stress", channel "test" becomes "/stress/test". After Start but before the
    /// handshake, VWEventClient.SendEvent keeps only Verified events.
    /// </summary>
    public void SendEvent(VWEvent evt)
    {
        if ( client != null && client.Started() )
        {
            if ( ! evt.Channel.StartsWith("/" + AppName + "/" ))
            {
                evt.Channel = "/" + AppName + "/" + evt.Channel;
            }
            client.SendEvent(evt);
        }
        else
        {
            Log.Warn("Can't send, not connected");
        }
    }

    /// <summary>
    /// Sends one Unverified and one Verified event, both uncached, to probe both transports.
    /// </summary>
    public void PingServer()
    {
        if (IsConnected())
        {
            SendEvent(new VWEvent("ping", string.Empty, VWEvent.Delivery.Unverified, VWEvent.Caching.NoCache, string.Empty));
            SendEvent(new VWEvent("tcping", string.Empty, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, string.Empty));
        }
    }

    public bool IsConnected()
    {
        return client != null && client.Connected();
    }

    /// <summary>
    /// Copies this object's ports into a new VWEventClient that shares this listener, then starts
    /// it. The TCP connection and handshake happen later in EnsureConnection. A second call
    /// replaces the client without closing the first.
    /// </summary>
    public void Connect(IPAddress server, long userId, string userName, string application)
    {
        AppName = application;
        client = new VWEventClient(userId, userName, server, listener);
        client.TcpPort = TcpPort;
        client.LocalUdpPort = LocalUdpPort;
        client.RemoteUdpPort = RemoteUdpPort;

        client.Start();
    }

    /// <summary>
    /// Runs as the "Welcome" callback. It logs in to the application and rejoins every remembered
    /// channel, so channels joined before the handshake take effect here.
    /// </summary>
    public void WelcomeMessage(VWEvent evt)
    {
        Log.Info("Game client is welcomed.");
        client.SendEvent(VWCommonEvents.Login(AppName));

        foreach (string channel in channels)
        {
            client.SendEvent(VWCommonEvents.JoinChannel(channel));
        }
    }

    /// <summary>
    /// Plain prefix test: "/a/b" is a subchannel of "/a", and any channel is a subchannel of "".
    /// </summary>
    public bool IsSubchannelOf(string channel, string absolutePath)
    {
        return channel.StartsWith(absolutePath) || absolutePath == string.Empty;
    }

    /// <summary>
    /// With AppName "clock", "test" becomes "/clock/test". The channel is remembered even when not
    /// connected, and WelcomeMessage joins it later. A repeated join is ignored.
    /// </summary>
    public void JoinChannel(string channel)
    {
        if (! channel.StartsWith("/" + AppName))
        {
            channel = "/" + AppName + "/" + channel;
        }

        if (client != null && !channels.Contains(channel))
        {
            channels.Add(channel);

            if (IsConnected())
            {
                client.SendEvent(VWCommonEvents.JoinChannel(channel));
            }
        }
    }

    /// <summary>
    /// Sends LeaveChannel only for remembered channels. Dropping a channel from the list also stops
    /// WelcomeMessage rejoining it.
    /// </summary>
    public void LeaveChannel(string channel)
    {
        if (!channel.StartsWith("/" + AppName))
        {
            channel = "/" + AppName + "/" + channel;
        }

        if (client != null && channels.Contains(channel))
        {
            channels.Remove(channel);
            client.SendEvent(VWCommonEvents.LeaveChannel(channel));
        }
    }

    public void AddCallback(string action, VWEventDelegate func)
    {
        listener.AddCallback(action, func);
    }

    /// <summary>
    /// Returns uncached events first, then a snapshot of every cached event, so cached objects come
    /// back on every call, not only when they change.
    /// </summary>
    public List<VWEvent> ReceiveEvents()
    {
        List<VWEvent> events = new List<VWEvent>();

        events.AddRange(ReceiveUncachedEvents());
        events.AddRange(GetCache());

        Log.Debug("VWGameClient: {0} events", events.Count);
        return events;
    }

    public List<VWEvent> ReceiveUncachedEvents()
    {
        // The listener has already handled what the queue received; this empties the queue.
        if (client != null)
            client.ReceiveEvents();

        // Copies and clears under the lock UpdateCache enqueues with, so no event is lost or
        // returned twice.
        lock (uncachedEvents)
        {
            List<VWEvent> copy = new List<VWEvent>(uncachedEvents);
            uncachedEvents.Clear();

            return copy;
        }
    }

    /// <summary>
    /// Returns null when no cache entry matches.
    /// </summary>
    public VWEvent GetLatestEvent(string action, string subject, string channel)
    {
        VWEvent result = null;
        VWCacheEntry entry = cache.GetEntry(action, subject, channel);

        if (entry != null)
            result = entry.Data;
            
        return result;
    }

    public List<VWEvent> GetCache()
    {
        List<VWEvent> result = new List<VWEvent>();
        List<VWCacheEntry> entries = cache.GetState();

        foreach (VWCacheEntry entry in entries)
        {
            result.Add(entry.Data);
        }

        return result;
    }

    public void ClearCache()
    {
        cache.Clear();
    }

    public void RemoveFromCache(string subject, string channel)
    {
        cache.RemoveObject(subject, channel);
    }

    public void ForceClose()
    {
        if (client != null)
            client.ForceClose();
    }

    /// <summary>
    /// Exceptions from the graceful close are logged, not thrown.
    /// </summary>
    public void Disconnect()
    {
        if (client != null)
        {
            try
            {
                client.Close(AppName);
            }
            catch (Exception e)
            {
                Log.Error("Close was weird {0}", e);
            }
        }
    }

    /// <summary>
    /// True only when an entry exists, its type is not NoControl and its controller equals the
    /// current client id.
    /// </summary>
    public bool HaveControl(string subject, string channel)
    {
        String label = subject + ":" + channel;
        Boolean result = false;
        
        lock (controlStates)
        {
            result = (controlStates.ContainsKey(label) && controlStates[label].Type != ControlType.NoControl &&
                       controlStates[label].Controller == client.UserId);
        }
        
        Log.Debug("HaveControl(" + subject + "," + channel + ") " + result);

        return result;
    }

    /// <summary>
    /// Returns 0 both for an unknown object and for one recorded with controller 0. RemoveObject
    /// and UpdateCache treat 0 as uncontrolled.
    /// </summary>
    public long GetController(string subject, string channel)
    {
        String label = subject + ":" + channel;
        lock (controlStates)
        {

            if (controlStates.ContainsKey(label))
            {
                ControlState state = controlStates[label];
                return state.Controller;
            }
            else
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// True right after RequestControl, because that stores controller 0 until a GiveCtrl arrives,
    /// unless the user id is itself 0.
    /// </summary>
    public Boolean ControlPending(String subject, String channel)
    {
        String label = subject + ":" + channel;
        lock (controlStates)
        {
            return (controlStates.ContainsKey(label) && controlStates[label].Type != ControlType.NoControl &&
                    controlStates[label].Controller != client.UserId);
        }
    }

    /// <summary>
    /// Removes only when the object has no controller or this user controls it; otherwise nothing
    /// is sent and the cache is left as it is.
    /// </summary>
    public void RemoveObject(String subject, String channel)
    {
        if (!channel.StartsWith("/" + AppName))
        {
            channel = "/" + AppName + "/" + channel;
        }

        if (client != null)
        {
            long controller = GetController(subject, channel);
            if (controller == 0 || controller == UserId)
            {
                client.SendEvent(VWCommonEvents.RemoveObject(subject, channel));
                cache.RemoveObject(subject, channel);
            }
        }
        else
        {
            Log.Error("Can't remove, connection gone");
        }
    }

    /// <summary>
    /// Records the wanted mode locally before asking. The controller keeps its old value, or 0 for
    /// a new entry, until a GiveCtrl event updates it.
    /// </summary>
    public void RequestControl(String subject, String channel, ControlType mode)
    {
        if (!channel.StartsWith("/" + AppName))
        {
            channel = "/" + AppName + "/" + channel;
        }

        lock (controlStates)
        {
            if (controlStates.ContainsKey(subject + ":" + channel))
            {
                // ControlState is a struct, so the indexer returns a copy; the changed copy must
                // be written back or the change is lost.
                ControlState state = controlStates[subject + ":" + channel];
                state.Type = mode;
                controlStates[subject + ":" + channel] = state;
            }
            else
            {
                controlStates[subject + ":" + channel] = new ControlState(0, mode);
            }
        }

        client.SendEvent(VWCommonEvents.RequestControl(subject, channel));
    }

    /// <summary>
    /// Forgets the local entry before notifying, so HaveControl turns false at once.
    /// </summary>
    public void ReleaseControl(String subject, String channel)
    {
        if (!channel.StartsWith("/" + AppName))
        {
            channel = "/" + AppName + "/" + channel;
        }

        lock (controlStates)
        {
            if (controlStates.ContainsKey(subject + ":" + channel)) 
            {
                controlStates.Remove(subject + ":" + channel);
            }
        }

        client.SendEvent(VWCommonEvents.ReleaseControl(subject, channel));
    }

    public void GiveControl(String subject, String channel, long userId)
    {
        if (!channel.StartsWith("/" + AppName))
        {
            channel = "/" + AppName + "/" + channel;
        }

        // A lock can be re-entered by the same thread, so HaveControl can take controlStates again
        // inside this lock. The local entry changes only when this user holds control, but the
        // GiveControl event is sent either way.
        lock (controlStates)
        {
            if (HaveControl(subject, channel))
            {
                ControlState state = controlStates[subject + ":" + channel];
                state.Type = ControlType.ServerControl;
                state.Controller = userId;
                controlStates[subject + ":" + channel] = state;
            }
        }

        client.SendEvent(VWCommonEvents.GiveControl(subject, userId, channel));
    }

    /* Private event handling methods */
    private void ServerJoinGame(VWEvent e)
    {
        lock (channels)
        {
            channels.Add(e.Subject);
        }
    }

    /// <summary>
    /// Acts only on events whose UserId is 0. For example, with client id 7 and no entry,
    /// controller 7 creates {7 LocalControl} and controller 9 creates {9 ServerControl}. An
    /// existing entry keeps its type unless it was NoControl and the new controller is this user.
    /// </summary>
    private void ServerSetController(VWEvent e)
    {
        Log.Debug("ServerSetControl {0} {1}", e, e.Get("controller"));

        if (e.UserId == 0)
        {
            long controllerId = e.GetInteger("controller");

            lock (controlStates)
            {
                if (controlStates.ContainsKey(e.Subject + ":" + e.Channel))
                {
                    ControlState state = controlStates[e.Subject + ":" + e.Channel];
                    state.Controller = controllerId;

                    // Upgrade from NoControl to LocalControl if we are the controller
                    if (state.Type == ControlType.NoControl && controllerId == client.UserId)
                    {
                        state.Type = ControlType.LocalControl;
                    }

                    controlStates[e.Subject + ":" + e.Channel] = state;
                }
                else
                {
                    ControlType type = ControlType.ServerControl;
                    if (controllerId == client.UserId)
                    {
                        type = ControlType.LocalControl;
                    }

                    controlStates[e.Subject + ":" + e.Channel] = new ControlState(controllerId, type);
                }
            }
        }
    }

    /// <summary>
    /// Removes the entry when the release has UserId 0 or comes from the recorded controller;
    /// releases from anyone else are ignored.
    /// </summary>
    private void ServerReleaseControl(VWEvent e)
    {
        Log.Debug("ServerReleaseControl {0}", e);

        lock (controlStates)
        {
            if (controlStates.ContainsKey(e.Subject + ":" + e.Channel))
            {
                ControlState state = controlStates[e.Subject + ":" + e.Channel];
                if (e.UserId == 0 || e.UserId == state.Controller)
                    controlStates.Remove(e.Subject + ":" + e.Channel);
            }
        }
    }

    /// <summary>
    /// For ServerControl it hands control to the requester. For LocalControl it does the same and
    /// downgrades to ServerControl, so later requests are granted too. For StrictLocalControl it
    /// answers with this client's own id. NoControl or no entry sends nothing.
    /// </summary>
    private void ServerRequestControl(VWEvent e)
    {
        Log.Debug("ServerRequestControl {0}", e);

        lock (controlStates)
        {
            if (controlStates.ContainsKey(e.Subject + ":" + e.Channel))
            {
                ControlState state = controlStates[e.Subject + ":" + e.Channel];

                if (state.Type == ControlType.ServerControl)
                {
                    client.SendEvent(VWCommonEvents.GiveControl(e.Subject, e.UserId, e.Channel));
                }
                else if (state.Type == ControlType.LocalControl)
                {
                    client.SendEvent(VWCommonEvents.GiveControl(e.Subject, e.UserId, e.Channel));
                    state.Type = ControlType.ServerControl;
                    controlStates[e.Subject + ":" + e.Channel] = state;
                }
                else if (state.Type == ControlType.StrictLocalControl)
                {
                    // issues nak
                    client.SendEvent(VWCommonEvents.GiveControl(e.Subject, client.UserId, e.Channel));
                }
            }
        }
    }

    /// <summary>
    /// Drops both the cached object and its control entry.
    /// </summary>
    private void ServerRemoveObject(VWEvent e)
    {
        cache.RemoveObject(e.Subject, e.Channel);
        lock (controlStates)
        {
            if (controlStates.ContainsKey(e.Subject + ":" + e.Channel))
            {
                controlStates.Remove(e.Subject + ":" + e.Channel);
            }
        }
    }

    /// <summary>
    /// A cached event is stored only if the object has no recorded controller or the sender is that
    /// controller, so other users' updates are ignored while someone holds it. Uncached events go
    /// to uncachedEvents. Every Unverified event resets udpSilence.
    /// </summary>
    private void UpdateCache(VWEvent e)
    {
        Log.Debug("UpdateCache {0}", e);

        if (e.CachingRule == VWEvent.Caching.Cache)
        {
            long controller = GetController(e.Subject, e.Channel);
            if (controller == e.UserId || controller == 0)
            {
                cache.Update(e);
            }
        }
        else
        {
            lock(uncachedEvents)
            {
                uncachedEvents.Enqueue(e);
            }
        }

        lock(this)
        {
            if (e.DeliveryRule == VWEvent.Delivery.Unverified)
            {
                udpSilence = 0;
            }
        }
    }

    /// <summary>
    /// Each call while connected counts one interval without UDP. With maxTests 3, the fourth call
    /// with no Unverified event in between requests TCP fallback, once per connection.
    /// </summary>
    public void TestUdpSilence(int maxTests)
    {
        if (this.IsConnected())
        {
            lock (this)
            {
                udpSilence = udpSilence + 1;
                if (udpSilence > maxTests && client.RequestedFallback == false)
                {
                    Log.Info("Requesting tcp fallback");
                    client.SetTcpFallback(true);
                }
            }
        }
    }

}

/// <summary>
/// A value type, so a copy taken from the dictionary must be stored back after changes. ToString
/// gives, for example, "{42 LocalControl}".
/// </summary>
public struct ControlState
{
    public long Controller;
    public ControlType Type;

    public ControlState(long c, ControlType t)
    {
        this.Controller = c;
        this.Type = t;

    }

    public override string ToString()
    {
        return "{" + Controller + " " + Type + "}";
    }
}

/// <summary>
/// Arguments in order: server IP, TCP port, remote UDP port, iteration count and client count.
/// </summary>
public class StressTestClient
{
    public static IPAddress address;
    public static int tcp;
    public static int udp;
    public static int maxIterations = 100;
    public static int pid;

	public static void Main(String[] args)
	{
        String ip = args[0];
        String tcpPort = args[1];
        String udpPort = args[2];
        String iterations = args[3];
        String numClients = args[4];

        address = IPAddress.Parse(ip);
        tcp = int.Parse(tcpPort);
        udp = int.Parse(udpPort);
        maxIterations = int.Parse(iterations);
        int testClients = int.Parse(numClients);
        pid = System.Diagnostics.Process.GetCurrentProcess().Id;

        // Threads start 100 ms apart to spread out the connections.
        for (int i = 0; i < testClients; i++)
        {
            Thread t = new Thread(RunClient);
            t.Start(i);
            Thread.Sleep(100);
        }
	}

    public static void RunClient(object t)
    {
        int index = (int) t;
        // For example, pid 4321 and thread 7 give 43210007. Ids stay distinct while each process
        // runs fewer than 10000 clients.
        int id = pid * 10000 + index;
        String name = "Client_" + id;
        Console.WriteLine("Starting {0}", name);
        VWGameClient client = new VWGameClient();
        // Port 0 lets the operating system pick a free port, so many clients in one process don't
        // collide.
        client.LocalUdpPort = 0;
        client.RemoteUdpPort = udp;
        client.TcpPort = tcp;
        client.Connect(address, id, name, "stress");
        // Recorded before the handshake; WelcomeMessage joins it once the server confirms.
        client.JoinChannel("test");

        Random r = new System.Random();

        VectorFloat pos = new VectorFloat(0.0f, 0.0f, 0.0f);
        // Each client gets a random direction with every component in [0,1).
        VectorFloat dir = new VectorFloat((float)r.NextDouble(), (float)r.NextDouble(), (float)r.NextDouble());

        int count = 0;
        while (count < maxIterations)
        {
            count++;
            // Updates are skipped before the handshake, since Unverified events would be dropped
            // then anyway.
            if (client.IsConnected())
            {
                VWEvent evt = new VWEvent("update", name, VWEvent.Delivery.Unverified, VWEvent.Caching.Cache, "test");
                pos = pos + new VectorFloat(0.1f * dir.x, 0.1f * dir.y, 0.1f * dir.z);
                evt.SetVector("pos", pos.x, pos.y, pos.z);
                client.SendEvent(evt);
            }

            Thread.Sleep(400);
            // Drains the queues each loop; the returned list is unused.
            client.ReceiveEvents();
        }

        // Removes this client's object before logging out.
        client.RemoveObject(name, "test");
        client.Disconnect();
    }
}
 
/// <summary>
/// Arguments in order: client count, then loops per client. Each client connects to a fixed local
/// server on TCP 8080 and UDP 8006 under the application "clock".
/// </summary>
public class EventTestClient
{
    public static int clientRuns = 15;
    public static int lastId = 0;
    public static object gate;

    public static void Main(String[] args)
    {
        String clients = args[0];
        String clientLoops = args[1];

        int n = int.Parse(clients);
        clientRuns = int.Parse(clientLoops);

        gate = new object();

        for (int i = 0; i < n; i++)
        {
            Thread t = new Thread(ClockClientThread);
            t.Start();
            Thread.Sleep(5);
        }
    }

    public static void ClockClientThread()
    {
        int id = -1;

        lock (gate)
        {
            // The increment happens under the gate so each thread gets a distinct id.
            id = ++lastId;
        }

        Console.WriteLine("Starting client " + id);
        VWGameClient client = new VWGameClient();

        client.RemoteUdpPort = 8006;
        client.LocalUdpPort = 0;
        client.TcpPort = 8080;
        client.Connect(IPAddress.Parse("127.0.0.1"), id, "Client " + id, "clock");
        // Stored as "/clock/utc-clock/foo/bar" and "/clock/utc-clock/baz".
        client.JoinChannel("utc-clock/foo/bar");
        client.JoinChannel("utc-clock/baz");

        int count = clientRuns;
        while (count > 0)
        {
            count--;

            // count is decremented first, so with 15 runs it goes from 14 to 0 and control is
            // requested at 12, 9, 6, 3 and 0: five times.
            if (count % 3 == 0)
            {
                client.RequestControl("timestamp" + id, "utc-clock", ControlType.StrictLocalControl);
            }

            VWEvent evt = new VWEvent("update", "timestamp" + id, VWEvent.Delivery.Unverified, VWEvent.Caching.Cache, "utc-clock");
            VWEvent evt2 = new VWEvent("update2", "timestamp" + id, VWEvent.Delivery.Unverified, VWEvent.Caching.Cache, "utc-clock");
            VWEvent evt3 = new VWEvent("update3", "timestamp" + id, VWEvent.Delivery.Unverified, VWEvent.Caching.Cache, "utc-clock");

            evt.SetInteger("utc", DateTime.UtcNow.Ticks);
            evt.SetInteger("utc2", 1516);
            evt.SetInteger("utc3", -4);
            // Sent on channel "/clock/utc-clock" after SendEvent adds the prefix.
            client.SendEvent(evt);
            client.SendEvent(evt2);
            client.SendEvent(evt3);

            // Includes every cached event each time, so Alert prints the whole cache once per
            // loop.
            foreach (VWEvent e in client.ReceiveEvents())
            {
                Alert(id, e);
            }

            Thread.Sleep(1000);
        }

        // One client in eight (ids 8, 16, ...) exits through ForceClose without a logout,
        // exercising the abrupt close path.
        if (id % 8 != 0)
        {
            client.ReleaseControl("timestamp" + id, "utc-clock");
            client.LeaveChannel("utc-clock/foo/bar");
            client.LeaveChannel("utc-clock/baz");
            client.Disconnect();
        } 
        else
        {
            client.ForceClose();
        }
    }

    public static void Alert(int id, VWEvent e)
    {
        Console.WriteLine("Alert {3}: {0} created at {1} controller {2}", new object[] { e, e.Get("utc"), e.Get("controller"), id});
    }
}
