/*
 * Holds one remote host: its user id, its IP address and the event queue serving it, plus a UDP
 * endpoint that starts as IPAddress.Any port 0 and some receive-tracking fields.
 */
using System.Net;

public class VWHost {
	public long userId;
	public IPAddress address;
	public VWEventQueue queue;
	public IPEndPoint remoteUdpPoint;
	public long lastMessageReceived;
	public int udpSilence;

	public VWHost (long id, IPAddress ip, VWEventQueue handler)
	{
		userId = id;
		address = ip;
		queue = handler;
		remoteUdpPoint = new IPEndPoint (IPAddress.Any, 0);
		udpSilence = 0;
	}

	public override string ToString ()
	{
		return "Host {User " + userId + "@" + address + "}";
	}
}
