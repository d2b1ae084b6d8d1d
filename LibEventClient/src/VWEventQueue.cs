/*
 * Buffers events between this process and one remote peer over a TCP connection and an optional
 * UDP socket. SendQueuedEvent sorts outgoing events into a TCP or a UDP queue by delivery rule.
 * Two background threads started by StartSendThreads loop on a timer: each drains its queue and
 * then reads whatever has arrived. Every received event is offered to Listener and then appended
 * to the incoming queue, which ReceiveQueuedEvents empties. HaltSendThreads clears a shared flag,
 * and WaitForClose then joins the threads, closing the TCP connection if closeOnHalt was set or if
 * the TCP thread does not finish within five seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class VWEventQueue {
	/// <summary>
	/// UdpSendEvents sends the buffer once it has reached this size, checking before it appends
	/// each event, so a datagram can exceed the limit by less than one event: with 1500-byte
	/// events, the fourth event finds 4500 bytes buffered and those 4500 bytes go out together.
	/// </summary>
	private const int MAX_PACKET_SIZE = 4096;

	/// <summary>
	/// tcpState and udpState start as NotStarted, the enum's zero value; each thread sets Sending
	/// and Receiving around its two phases and Stopped in its finally block, even after an
	/// exception.
	/// </summary>
	public enum SendThreadState { NotStarted, Running, Receiving, Sending, Stopped };

	public IPAddress RemoteHost;
	public int UdpSendPort = 5054;
	public EndPoint sender;
	public bool TcpFallback = false;
	public VWEventClient client = null;

	/// <summary>
	/// Each queue is guarded by locking the queue object itself.
	/// </summary>
	Queue<VWEvent> incoming;
	Queue<VWEvent> outgoingTcp;
	Queue<VWEvent> outgoingUdp;

	TcpClient tcp;
	UdpClient udp;

	/// <summary>
	/// These are -1 until the first send or receive, then DateTime.Now ticks; the setters use
	/// Interlocked.Exchange so a 64-bit write is not torn on 32-bit runtimes.
	/// </summary>
	long lastMessageReceived = -1;
	long lastMessageSent = -1;

	int sendThreadWaitTime;
	/// <summary>
	/// HaltSendThreads clears this stop flag; the threads read it under lock(this) once per pass,
	/// and SendTcpQueue also checks it between events.
	/// </summary>
	bool continueSendThread = true;
	Thread udpSendThread;
	Thread tcpSendThread;
	SendThreadState tcpState;
	SendThreadState udpState;

	bool closeOnHalt = false;
	public VWEventProcessor Listener = null;

	/// <summary>
	/// The threads created here are not started, because StartSendThreads replaces them; remote
	/// becomes the default UDP destination.
	/// </summary>
	public VWEventQueue (TcpClient tcpConnection, UdpClient udpConnection, IPEndPoint remote)
	{
		UdpSendPort = remote.Port;
		RemoteHost = remote.Address;
		incoming = new Queue<VWEvent> ();
		outgoingTcp = new Queue<VWEvent> ();
		outgoingUdp = new Queue<VWEvent> ();

		udpSendThread = new Thread (new ThreadStart (UdpSendThread));
		udpSendThread.IsBackground = true;
		tcpSendThread = new Thread (new ThreadStart (TcpSendThread));
		tcpSendThread.IsBackground = true;

		tcp = tcpConnection;
		udp = udpConnection;
	}

	public long LastMessageReceived {
		get {
			return lastMessageReceived;
		}
		set {
			Interlocked.Exchange (ref lastMessageReceived, value);
		}
	}

	public long LastMessageSent {
		get {
			return lastMessageSent;
		}
		set {
			Interlocked.Exchange (ref lastMessageSent, value);
		}
	}

	~VWEventQueue ()
	{
		HaltSendThreads ();
	}

	public TcpClient TcpConnection { get { return tcp; } set { tcp = value; } }
	public ThreadState TcpThreadState { get { return tcpSendThread.ThreadState; } }
	public SendThreadState TcpSendState { get { return tcpState; } }
	public SendThreadState UdpSendState { get { return udpState; } }
	public UdpClient UdpConnection { get { return udp; } set { udp = value; } }
	public int WaitingToSendCount { get { return outgoingTcp.Count; } }
	public int WaitingToReceiveCount { get { return incoming.Count; } }

	public void CloseOnHalt (bool close)
	{
		lock (this) {
			closeOnHalt = close;
		}
	}

	/// <summary>
	/// Call this after HaltSendThreads: the UDP join has no timeout and returns only once that
	/// thread reads the cleared flag.
	/// </summary>
	public void WaitForClose ()
	{
		lock (this) {
			if (closeOnHalt && !continueSendThread && tcp.Connected) {
				try {
					tcp.GetStream ().Close ();
					tcp.Close ();
				} catch (Exception e) {
					Console.WriteLine ("Exception while force-closing TCP connection: {0}", e);
				}
			}
		}
		if (udpSendThread.IsAlive) {
			udpSendThread.Join ();
		}
		if (tcpSendThread.IsAlive) {
			// If the TCP thread is still running after five seconds, the connection is closed here
			// regardless of closeOnHalt.
			bool success = tcpSendThread.Join (5 * 1000);
			if (!success && tcp.Connected) {
				tcp.GetStream ().Close ();
				tcp.Close ();
			}
		}
	}

	/// <summary>
	/// The listener, if it accepts the event, handles it synchronously on the caller's thread; the
	/// event is queued in incoming either way.
	/// </summary>
	public void AddIncoming (VWEvent evt)
	{
		if (Listener != null && Listener.CanProcess (evt)) {
			Listener.ProcessEvent (evt);
		}

		lock (incoming) {
			incoming.Enqueue (evt);
		}
	}

	public void SendQueuedEvent (VWEvent vwEvent)
	{
		// Verified events always use TCP; a DeliveryRule value other than these two is not queued.
		switch (vwEvent.DeliveryRule) {
			case VWEvent.Delivery.Verified:
				lock (outgoingTcp) {
					outgoingTcp.Enqueue (vwEvent);
				}
				break;

			case VWEvent.Delivery.Unverified:
				// Unverified events go through TCP when there is no UDP socket or TcpFallback is
				// set.
				if (udp != null && !TcpFallback) {
					lock (outgoingUdp) {
						outgoingUdp.Enqueue (vwEvent);
					}
				} else {
					lock (outgoingTcp) {
						outgoingTcp.Enqueue (vwEvent);
					}
				}
				break;
		}
	}

	/// <summary>
	/// Takes every waiting event under one lock, in arrival order; returns an empty list if none
	/// are waiting.
	/// </summary>
	public List<VWEvent> ReceiveQueuedEvents ()
	{
		List<VWEvent> events = new List<VWEvent> ();
		lock (incoming) {
			while (incoming.Count > 0) {
				events.Add (incoming.Dequeue ());
			}
		}
		return events;
	}

	public void SendUdpQueue ()
	{
		SendUdpQueue (new IPEndPoint (IPAddress.Any, 0));
	}

	public void SendUdpQueue (IPEndPoint recipient)
	{
		if (udp == null) {return;}

		List<VWEvent> evtsToSend = new List<VWEvent> ();
		lock (outgoingUdp) {
			while (outgoingUdp.Count > 0) {
				VWEvent e = outgoingUdp.Dequeue ();
				if (e != null) {
					evtsToSend.Add (e);
				}
			}
		}

		// IPAddress does not overload ==, so this reference check matches the IPAddress.Any
		// instance passed by the parameterless overload.
		if (recipient.Address == IPAddress.Any) {
			recipient = new IPEndPoint (RemoteHost, UdpSendPort);
		}

		if (evtsToSend.Count > 0) {
			UdpSendEvents (evtsToSend, recipient);
		}
	}

	/// <summary>
	/// Reads datagrams while the socket reports bytes available, then handles each non-null event
	/// as AddIncoming does.
	/// </summary>
	public void ReceiveUdpEvents ()
	{
		while (udp.Client != null && udp.Available > 0) {
			List<VWEvent> events = UdpReceiveEvent ();

			foreach (VWEvent evt in events) {
				if (evt != null) {
					if (Listener != null && Listener.CanProcess (evt)) {
						Listener.ProcessEvent (evt);
					}

					lock (incoming) {
						incoming.Enqueue (evt);
					}
				}
			}
		}
	}

	public void ReceiveUdpEventsFrom ()
	{
		while (udp.Client != null && udp.Available > 0) {
			List<VWEvent> events = UdpReceiveEventFrom ();

			foreach (VWEvent evt in events) {
				if (evt != null) {
					if (Listener != null && Listener.CanProcess (evt)) {
						Listener.ProcessEvent (evt);
					}

					lock (incoming) {
						incoming.Enqueue (evt);
					}
				}
			}
		}
	}

	public void SendTcpQueue ()
	{
		// Sends events one at a time until the queue empties, the connection drops or a halt is
		// requested; an IOException propagates to the caller.
		while (continueSendThread && tcp != null && tcp.Connected && outgoingTcp.Count > 0) {
			TcpSendNextEvent ();
		}
	}

	public void ReceiveTcpEvents ()
	{
		while (tcp.Connected && tcp.GetStream () != null && tcp.GetStream().DataAvailable) {
			VWEvent evt = TcpReceiveEvent ();

			if (evt != null) {
				if (Listener != null && Listener.CanProcess (evt)) {
					Listener.ProcessEvent (evt);
				}

				lock (incoming) {
					incoming.Enqueue (evt);
				}
			}
		}
	}

	public void StartSendThreads (int milliseconds)
	{
		StartSendThreads (milliseconds, true);
	}

	public void StartSendThreads (int milliseconds, bool udpThread)
	{
		lock (this) {
			// Starts only when the TCP thread is not alive and, if a UDP thread is wanted, that
			// thread is not alive either; new Thread objects are needed because a finished Thread
			// cannot be started again.
			if ((!udpThread || !udpSendThread.IsAlive) && !tcpSendThread.IsAlive) {
				Log.Debug ("Starting send");
				udpSendThread = new Thread (new ThreadStart (UdpSendThread));
				tcpSendThread = new Thread (new ThreadStart (TcpSendThread));
				udpSendThread.IsBackground = true;
				tcpSendThread.IsBackground = true;
				sendThreadWaitTime = milliseconds;
				continueSendThread = true;
				if (udpThread) {
					udpSendThread.Start ();
				}
				tcpSendThread.Start ();
			}
		}
	}

	/// <summary>
	/// Only requests a stop: each thread notices after its current pass or any sleep already under
	/// way.
	/// </summary>
	public void HaltSendThreads ()
	{
		lock (this) {
			continueSendThread = false;
		}
	}

	/// <summary>
	/// Each pass sends the UDP queue to the default peer and then reads every waiting datagram; any
	/// exception ends the thread.
	/// </summary>
	void UdpSendThread ()
	{
		Log.Debug ("UdpSendThread starts");
		try {
			udpState = SendThreadState.Running;
			Boolean keepGoing = true;
			while (keepGoing) {
				udpState = SendThreadState.Sending;
				SendUdpQueue ();
				udpState = SendThreadState.Receiving;
				ReceiveUdpEvents ();
				udpState = SendThreadState.Running;

				// Check to see if we been asked to stop
				// If so, we go ahead and stop the thread

				lock (this) {
					keepGoing = continueSendThread;
				}
				if (keepGoing) {
					Thread.Sleep (sendThreadWaitTime);
				}
			}
		} catch (Exception e) {
			Console.WriteLine ("Fatal exception in UdpSendThread! {0}", e.Message);
		} finally {
			udpState = SendThreadState.Stopped;
		}
		Log.Debug ("UdpSendThread ends");
	}

	/// <summary>
	/// Each pass lets client restore the connection and then sends and receives. An IOException
	/// closes the connection but the loop keeps running, while any other exception ends the thread.
	/// </summary>
	void TcpSendThread ()
	{
		Log.Debug ("TcpSendThread starts");

		try {
			tcpState = SendThreadState.Running;
			Boolean keepGoing = true;

			// keep going til someone tells us to stop
			while (keepGoing) {
				if (client != null) {
					client.EnsureConnection ();
					lock (this) {
						keepGoing = continueSendThread;
					}
				}

				if (keepGoing && tcp != null && tcp.Connected) {
					try {
						tcpState = SendThreadState.Sending;
						SendTcpQueue ();
						tcpState = SendThreadState.Receiving;
						ReceiveTcpEvents ();
					} catch (IOException e) {
						Log.Error ("IOException occured. ({0})  Bailing on this connection.", e.Message);
						tcp.Close ();
					}
				}

				tcpState = SendThreadState.Running;

				// Check to see if we been asked to stop
				// If so, we go ahead and stop the thread

				lock (this) {
					keepGoing = continueSendThread;
				}
				if (keepGoing) {
					Thread.Sleep (sendThreadWaitTime);
				}
			}

			// After a halt, this thread closes the connection itself only when closeOnHalt is set.
			lock (this) {
				keepGoing = closeOnHalt;
			}
			if (keepGoing && tcp != null && tcp.Connected) {
				tcp.GetStream ().Close ();
				tcp.Close ();
			}
		} catch (Exception e) {
			Log.Fatal ("Fatal exception in TcpSendThread! {0}", e.Message);
			Log.Fatal (e.StackTrace);
		} finally {
			tcpState = SendThreadState.Stopped;
		}
		Log.Debug ("TcpSendThread ends");
	}



	/// <summary>
	/// Peek first and Dequeue only after a write succeeds, so an event whose write fails stays at
	/// the front of the queue; one that cannot be encoded is dropped.
	/// </summary>
	void TcpSendNextEvent ()
	{
		VWEvent e = null;
		byte[] data = null;
		lock (outgoingTcp) {
			e = outgoingTcp.Peek ();
		}

		try {
			if (e != null && tcp.Connected && tcp.GetStream() != null) {
				data = e.Encode ();
				// Locking tcp keeps this write from interleaving with TcpImmediateSend or a
				// receive on the same stream.
				lock (tcp) {
					NetworkStream stream = tcp.GetStream ();
					stream.Write (data, 0, data.Length);
					stream.Flush ();
				}
				lock (outgoingTcp) {
					outgoingTcp.Dequeue ();
				}
				LastMessageSent = DateTime.Now.Ticks;
			}
		} catch (IOException io) {
			// IOException is rethrown so TcpSendThread can drop the connection; any other error is
			// only logged, except that an event which cannot be encoded is dropped.
			Log.Error ("TcpSend I/O Error: " + io.Message);
			throw io;
		} catch (Exception ex) {
			Log.Error ("TcpSend: " + ex);
			if (data == null && tcp.Connected) {
				lock (outgoingTcp) {
					outgoingTcp.Dequeue ();
				}
			}
		}
	}

	/// <summary>
	/// Writes one event straight to the stream, bypassing the queue; a failure is only logged, so
	/// the caller cannot tell whether the event was sent.
	/// </summary>
	public void TcpImmediateSend (VWEvent e)
	{
		try {
			byte[] data = e.Encode ();
			lock (tcp) {
				NetworkStream stream = tcp.GetStream ();
				stream.Write (data, 0, data.Length);
				stream.Flush ();
			}
			LastMessageSent = DateTime.Now.Ticks;
		} catch (Exception ex) {
			Log.Error ("TcpImmediateSend: " + ex.Message);
		}
	}

	/// <summary>
	/// Polls every 100 ms while holding the tcp lock until data arrives or the connection drops, so
	/// queued sends and receives wait meanwhile; returns null on any error.
	/// </summary>
	public VWEvent TcpImmediateReceive ()
	{
		VWEvent e = null;
		try {
			lock (tcp) {
				NetworkStream stream = tcp.GetStream ();
				while (!stream.DataAvailable && tcp.Connected) {
					Thread.Sleep (100);
				}
				e = VWEvent.Decode (stream);
			}
			LastMessageReceived = DateTime.Now.Ticks;
			
		} catch (Exception ex) {
			Log.Error ("TcpImmediateReceive: " + ex.Message);
		}
		return e;
	}

	/// <summary>
	/// Decodes one event only when data is already waiting and otherwise returns null; an
	/// IOException is rethrown so that TcpSendThread drops the connection.
	/// </summary>
	VWEvent TcpReceiveEvent ()
	{
		VWEvent e = null;

		try {
			lock (tcp) {
				NetworkStream stream = tcp.GetStream ();
				if (stream.DataAvailable) {
					e = VWEvent.Decode (stream);
				}
			}
			LastMessageReceived = DateTime.Now.Ticks;
		
		} catch (IOException io) {
			Log.Error ("TcpReceive I/O Error: " + io.Message);
			throw io;
		} catch (Exception ex) {
			Log.Error ("TcpReceive: " + ex.Message);
		}
		return e;
	}

	/// <summary>
	/// Packs encoded events back to back into datagrams; the final buffer is always sent, and an
	/// error abandons the rest of the batch.
	/// </summary>
	void UdpSendEvents (List<VWEvent> events, IPEndPoint recipient)
	{
		try {
			MemoryStream s = new MemoryStream ();
			for (int i = 0; i < events.Count; ++i) {
				VWEvent e = events [i];
				if (s.Length >= MAX_PACKET_SIZE) {
					byte[] data = s.ToArray ();
					lock (udp) {
						udp.Send (data, data.Length, recipient);
					}
					s = new MemoryStream ();
				}
				byte[] encoded = e.Encode ();
				s.Write (encoded, 0, encoded.Length);
			}
			byte[] final = s.ToArray ();
			lock (udp) {
				udp.Send (final, final.Length, recipient);
			}

		} catch (NullReferenceException e) {
			Log.Error ("Oy! NullReference! {0}", e);
		} catch (Exception ex) {
			Log.Warn ("UdpSendAll: " + ex.Message);
		}
	}



	/// <summary>
	/// Reads one datagram into a buffer sized by Available and decodes events back to back until
	/// numRead bytes are used, stamping each with its sender; on an error it returns the events
	/// decoded so far.
	/// </summary>
	List<VWEvent> UdpReceiveEventFrom ()
	{
		List<VWEvent> events = new List<VWEvent> ();
		try {
			if (udp.Client != null && udp.Client.Available > 0) {
				EndPoint ePoint = new IPEndPoint (IPAddress.Any, 0);
				byte[] data = new byte [udp.Client.Available];
				int numRead = udp.Client.ReceiveFrom (data, ref ePoint);
				MemoryStream stream = new MemoryStream (data);
				while (stream.Position < numRead) {
					VWEvent e = VWEvent.Decode (stream);
					if (e != null) {
						e.ReceivedFrom = ePoint as IPEndPoint;
						events.Add (e);
					}
				}
			}
		} catch (NullReferenceException e) {
			Log.Error ("Oy! NullReference! {0}", e);
		} catch (Exception ex) {
			Log.Warn ("UdpReceive: " + ex.Message);
		}
		return events;
	}

	List<VWEvent> UdpReceiveEvent ()
	{
		List<VWEvent> events = new List<VWEvent> ();
		try {
			if (udp.Client != null && udp.Client.Available > 0) {
				byte[] data = new byte [udp.Client.Available];
				int numRead = udp.Client.Receive (data);
				MemoryStream stream = new MemoryStream (data);
				while (stream.Position < numRead) {
					VWEvent e = VWEvent.Decode (stream);
					if (e != null) {
						events.Add (e);
					}
				}
			}
		} catch (NullReferenceException e) {
			Console.WriteLine ("Oy! NullReference! {0}", e);
		} catch (Exception ex) {
			Console.WriteLine ("UdpReceive: " + ex.Message);
		}
		return events;
	}


}
