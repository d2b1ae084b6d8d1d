/*
 * Keeps a registry of networked GameObjects keyed by name, with per-name send and receive
 * callbacks, and routes multiplayer events between them. RegisterObject adds an object and its
 * callbacks. OnSendUpdates, called on a timer, drops destroyed objects, lets every send callback
 * append events to one shared list, and sends that list in the game channel. OnReceiveEvent
 * handles ping and control events, then forwards the event to the receiver registered under its
 * subject. A coroutine keeps rolling averages of the time since the last UDP and TCP ping events,
 * and control calls reach the game's event client only in network games.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 0618, 0067

public class NetworkObjectManager : MonoBehaviour {

    public delegate void EventListDelegate(List<VWEvent> sent);

    /// <summary>
    /// Pre-incremented by NextUniqueId, so the first id handed out is 1.
    /// </summary>
    private int uniqueId=0;

    /// <summary>
    /// Set in Awake; the last instance to wake replaces any earlier one.
    /// </summary>
    public static NetworkObjectManager Instance;

    private Dictionary<string, GameObject> networkedObjects = new Dictionary<string,GameObject>();
    private Dictionary<string, VWEventDelegate> receivers = new Dictionary<string,VWEventDelegate>();
    /// <summary>
    /// Per-name record of the send callbacks folded into SendUpdates, so Unregister can subtract
    /// exactly those.
    /// </summary>
    private Dictionary<string, EventListDelegate> senders = new Dictionary<string,EventListDelegate>();

    public int IdealPingTime = 3750000;

    /// <summary>
    /// Multicast of every registered send callback; each appends its events to the list passed in.
    /// </summary>
    private EventListDelegate SendUpdates;

    public int UdpPingDelay = 0;
    public int TcpPingDelay = 0;

    private long lastPing;
    private long lastTPing;

    private List<long> pingSamples = new List<long>();
    private List<long> tcpingSamples = new List<long>();

    public int NextUniqueId
    {
        get {
            return ++uniqueId; }
    }

	public bool LocalControl
    {
		// True outside a game, outside a network game, or when the local player is player number
		// 1.
		get { 
			return MultiplayerGame.Current == null || !MultiplayerGame.IsNetworkGame || MultiplayerGame.Current.LocalPlayer.playerNumber == 1;
		}
	}

    public void Awake()
    {
        Instance = this;
        // Until the first ping arrives, the delays count from now.
        lastPing = lastTPing = System.DateTime.Now.Ticks;

        if (MultiplayerManager.instance != null)
        {
            MultiplayerManager.instance.PlayerLeave += OnPlayerLeave;
        }

        StartCoroutine(DelayTest());
    }

    public void OnDestroy()
    {
        if (MultiplayerManager.instance != null)
            MultiplayerManager.instance.PlayerLeave -= OnPlayerLeave;
    }

    private IEnumerator DelayTest()
    {
        // Samples every 0.15 s, so the delays grow while no ping event arrives; e.g. with the last
        // ping 600 ms ago the next sample is 600.
        while (enabled)
        {
            AddUdpPingSample(System.DateTime.Now.Ticks);
            AddTcpPingSample(System.DateTime.Now.Ticks);

            yield return new WaitForSeconds(0.15f);
        }
    }

    public void OnPlayerLeave(System.Object src, PlayerEventArgs args)
    {
        foreach (GameObject go in networkedObjects.Values)
        {
            if(go != null)
            {
                // Stays 0 when there is no current game or manager, so every live object then gets
                // SetLocal.
                long controllerId = 0;

				if(MultiplayerGame.Current != null && MultiplayerGame.Current.mgr != null)
				{
                	// Only objects that nobody controls receive SetLocal.
                	controllerId = MultiplayerGame.Current.mgr.events.Client.GetController(go.name, MultiplayerGame.Current.GameChannel);
				}

                if (controllerId == 0)
                    go.SendMessage("SetLocal", LocalControl, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public void RegisterObject(GameObject go, EventListDelegate sendFunction, VWEventDelegate receiveFunction)
    {
		// A second object with the same name replaces the first here, while its callbacks are
		// added to the earlier ones.
		networkedObjects[go.name] = go;

		go.SendMessage("SetLocal", LocalControl, SendMessageOptions.DontRequireReceiver);

        if (sendFunction != null)
        {
        	SendUpdates += sendFunction;
        	// Combines with callbacks already recorded under this name so Unregister can remove
        	// all of them.
        	senders[go.name] = senders.ContainsKey(go.name) ? senders[go.name] + sendFunction : sendFunction;
        }

        if (receiveFunction != null)
        {
            if (receivers.ContainsKey(go.name))
            {
                receivers[go.name] += receiveFunction;
            }
            else
            {
                receivers[go.name] = receiveFunction;
            }
        }
    }

    // Send a completed event
    public void SendEvent(VWEvent evt)
    {
        MultiplayerGame.Current.SendEventInGameChannel(evt);
    }

    // Call on a timer to give everyone 
    public void OnSendUpdates()
    {
        if (MultiplayerGame.Current.Begun)
        {
            List<VWEvent> sent = new List<VWEvent>();
            List<string> removed = new List<string>();
            Profiler.BeginSample("AccumulateUpdates");
            // Destroyed objects compare equal to null in Unity; their keys are gathered first
            // because the dictionary cannot be changed while it is enumerated.
            foreach (string key in networkedObjects.Keys)
            {
                if (networkedObjects[key] == null)
                    removed.Add(key);
            }
            Profiler.EndSample();

            foreach (string key in removed)
            {
                networkedObjects.Remove(key);
                Unregister(key);
                // Other clients learn of the removal through the same outgoing list.
                sent.Add(VWCommonEvents.RemoveObject(key, ""));
            }

            // Send callbacks run after the removal events are queued, so those removals are sent
            // first.
            if (SendUpdates != null)
                SendUpdates(sent);

            Profiler.BeginSample("SendEvents");
            foreach (VWEvent evt in sent)
            {
                MultiplayerGame.Current.SendEventInGameChannel(evt);
            }
            Profiler.EndSample();
        }
    }

    public void AddUdpPingSample(long ticks)
    {
        // Example: a 50 ms gap is 500000 ticks, giving 50.
        int ping = (int)((ticks - lastPing) / TimeSpan.TicksPerMillisecond);

        pingSamples.Add(ping);
        // Only the last 10 samples count; e.g. samples 100, 200 and 300 give UdpPingDelay 200.
        if (pingSamples.Count > 10)
            pingSamples.RemoveAt(0);

        float avg = 0;
        foreach (int s in pingSamples)
            avg += s;

        // Count is at least 1 here because a sample was just added; the float average is truncated
        // to int.
        UdpPingDelay = (int)(avg / pingSamples.Count);
    }

    public void AddTcpPingSample(long ticks)
    {
        // Same rolling ten-sample average as AddUdpPingSample, measured from the last tcping
        // event.
        int ping = (int)((ticks - lastTPing) / TimeSpan.TicksPerMillisecond);

        tcpingSamples.Add(ping);
        if (tcpingSamples.Count > 10)
            tcpingSamples.RemoveAt(0);

        float avg = 0;
        foreach (int s in tcpingSamples)
            avg += s;

        TcpPingDelay = (int)(avg / tcpingSamples.Count);
    }

    // Respond to an event
    public void OnReceiveEvent(VWEvent evt)
    {
        if (evt.Action == "ping")
        {
            // Only the arrival time is kept; DelayTest turns it into delay samples.
            lastPing = System.DateTime.Now.Ticks;
        } else if (evt.Action == "tcping")
        {
            lastTPing = System.DateTime.Now.Ticks;
        } else if (evt.Action == "GiveCtrl" && networkedObjects.ContainsKey(evt.Subject))
        {
            long controller = evt.GetInteger("controller");
			// Controller 0 means nobody holds control, so the local side takes it then as well as
			// when it is the local player.
			if (controller == MultiplayerGame.Current.LocalPlayer.Id || controller == 0)
				networkedObjects[evt.Subject].SendMessage("SetLocal", true);
			else
				networkedObjects[evt.Subject].SendMessage("SetLocal", false);
        }

        // Check that object exists and send event if we have recv'r
        if (networkedObjects.ContainsKey(evt.Subject))
        {
            // Forwarding happens for every action, ping and GiveCtrl included, when the subject
            // names a live registered object with a receiver.
            if (networkedObjects[evt.Subject] != null && receivers.ContainsKey(evt.Subject))
            {
                receivers[evt.Subject](evt);
            }
        }
    }

    // Control functions
    public void RequestControl(string ctrl)
    {
        if(MultiplayerGame.IsNetworkGame)
        {
            MultiplayerGame.Current.mgr.events.Client.RequestControl(ctrl, MultiplayerGame.Current.GameChannel, ControlType.NoControl);
        }
    }

    public void ReleaseControl(string ctrl)
    {
        if (MultiplayerGame.IsNetworkGame)
        {
            MultiplayerGame.Current.mgr.events.Client.ReleaseControl(ctrl, MultiplayerGame.Current.GameChannel);
            // After releasing, control is given to id 0, the value OnReceiveEvent and
            // OnPlayerLeave treat as uncontrolled.
            MultiplayerGame.Current.mgr.events.Client.GiveControl(ctrl, MultiplayerGame.Current.GameChannel, 0);
        }
    }

    public bool HaveControl(string ctrl)
    {
        // Outside a network game the local side always counts as having control.
        if (!MultiplayerGame.IsNetworkGame)
            return true;

        return MultiplayerGame.Current.mgr.events.Client.HaveControl(ctrl, MultiplayerGame.Current.GameChannel);
    }

    // Get who has control
    public long GetController(string ctrl)
    {
        if (MultiplayerGame.IsNetworkGame && MultiplayerGame.InProgress)
        {
            return MultiplayerGame.Current.mgr.events.Client.GetController(ctrl, MultiplayerGame.Current.GameChannel);
        }
        // Outside a running network game the result is 0, the same value used for uncontrolled
        // objects.
        return 0;
    }

    public void RemoveObject(string nm)
    {
        if (networkedObjects.ContainsKey(nm))
        {
            if (MultiplayerGame.IsNetworkGame)
            {
                // The removal event goes out only in network games, but the local registry is
                // cleared either way.
                MultiplayerGame.Current.SendEventInGameChannel(VWCommonEvents.RemoveObject(nm, ""));
            }
            networkedObjects.Remove(nm);
            Unregister(nm);
        }
    }

    // Drops the send and receive callbacks registered under the name.
    private void Unregister(string nm)
    {
        if (senders.ContainsKey(nm))
        {
            // Each callback in the combined delegate is subtracted from SendUpdates separately.
            foreach (EventListDelegate send in senders[nm].GetInvocationList())
                SendUpdates -= send;
            senders.Remove(nm);
        }
        receivers.Remove(nm);
    }

    // Notify all objects of a left user.
    public void OnUserLeft(long userId)
    {
        foreach (GameObject go in networkedObjects.Values)
            go.SendMessage("OnUserLeft", userId, SendMessageOptions.DontRequireReceiver);
    }
}
