/*
 * Wraps a VWGameClient for a Unity scene. Awake sets logging and the timeout, creates the client
 * and starts a coroutine that pings the server every 0.2 s and reports any change of user id
 * through SetUserId. ClientConnect copies the inspector ports onto the client and connects to
 * serverIp. The static helpers build position and physics events, store vectors as fields on
 * VWEvent, and apply a received physics event to a Rigidbody, using the same field names when
 * writing and reading.
 */
using UnityEngine;
using System.Collections;
using System.Net;
using Jayrock.Json;

#pragma warning disable 0618, 0067

public class UnityEventClient : MonoBehaviour {

	public const string PhysicsAction = "physics";
	public const string PositionAction = "position";
	public const string PositionField = "position";
	public const string RotationField = "rotation";
	public const string VelocityField = "velocity";
	public const string AngularVelocityField = "angularVelocity";
	
	public VWGameClient Client;
		
	public int LocalUdpPort;
	
	public string serverIp = "127.0.0.1";
	public long userId = -1;
	public string userName = "unknown"; 
	public string application = "unknown";
	
	public int TcpPort = 80;
	public int RemoteUdpPort = 8006;
	
	public void Awake() {
	    Log.Verbosity = Log.Level.Information;
		
		VWEventClient.TimeoutMilliseconds = 7500;
		
        Client = new VWGameClient();
	
		// Keeps the app running when unfocused, so the coroutine and network traffic continue in
		// the background.
		Application.runInBackground = true;
		
		StartCoroutine(ConnectionTest());
	}
	
	public IEnumerator ConnectionTest() {
		while (enabled) {
			Client.PingServer();
			Client.TestUdpSilence(15);
			
			if (Client.UserId != userId) {
				// SendMessage reaches every component on this GameObject, including SetUserId
				// below, which updates userId so the message is sent once per change.
				SendMessage("SetUserId", Client.UserId);
			}
			
			yield return new WaitForSeconds(0.2f);
		}
	}
		
	public void SetUserId(long id) {
		userId = id;
	}
	
	public void ClientConnect() {
		Client.TcpPort = TcpPort;
		Client.RemoteUdpPort = RemoteUdpPort;
		Client.LocalUdpPort = LocalUdpPort;
		
		// IPAddress.Parse throws FormatException if serverIp is not a valid address, and then
		// Connect is never reached.
		Client.Connect(IPAddress.Parse(serverIp), userId, userName, application);
	}
			
	// Send a position update
	public void SendPosition(Transform obj, string channel) {
		if (Client != null) {
			Client.SendEvent(PositionUpdate(obj, channel));
		}		
	}
	
	// Send a rigidbody physics update
	public void SendPhysics(Rigidbody obj, string channel) {
		if (Client != null) {
			Client.SendEvent(PhysicsUpdate(obj, channel));
		}
	}
	
	// retrieve the latest updates for various things:
	
	public VWEvent GetPosition(string objectName, string channel) {
		if (Client != null) {
			// Returns the client's latest event for this action and object name on the channel, or
			// null when there is no client.
			return Client.GetLatestEvent(PositionAction, objectName, channel);
		}
		return null;
	}
	
	public VWEvent GetPhysics(string objectName, string channel) {
		if (Client != null) {
			return Client.GetLatestEvent(PhysicsAction, objectName, channel);
		}
		return null;
	}
	
	public static void SetVector3(string vectorName, ref VWEvent evt, Vector3 vec) {
		evt.SetVector(vectorName, vec.x, vec.y, vec.z);
	}

    public static Vector3 GetVector3(string vectorName, VWEvent evt) {
        VectorFloat floatVec = evt.GetVector(vectorName);
        return new Vector3(floatVec.x, floatVec.y, floatVec.z);
	}
	
	public static void SetVector2(string vectorName, ref VWEvent evt, Vector2 vec) {
		// Stores z as 0; GetVector2 reads only x and y.
		evt.SetVector(vectorName, vec.x, vec.y, 0);
	}

    public static Vector2 GetVector2(string vectorName, VWEvent evt) {
        VectorFloat floatVec = evt.GetVector(vectorName);
        return new Vector2(floatVec.x, floatVec.y);
	}
	
	// Create a position update event and set it up
	public static VWEvent PositionUpdate(string id, Transform tf, string channel) {
		VWEvent evt = new VWEvent(PositionAction, id, VWEvent.Delivery.Unverified, 
            VWEvent.Caching.Cache, channel);
		
		// Local position and rotation are sent, relative to the parent, whereas PhysicsUpdate
		// sends the body's world values.
		SetVector3(PositionField, ref evt, tf.localPosition);
		SetVector3(RotationField, ref evt, tf.localRotation.eulerAngles);
		
		return evt;
	}
	
	// Just set position and rotation fields on an event
	public static void SetTransformFields(VWEvent evt, Transform t) {
		SetVector3(PositionField, ref evt, t.localPosition);
		SetVector3(RotationField, ref evt, t.localRotation.eulerAngles);
	}
		
	// Create a position update event and set it up for us
	public static VWEvent PositionUpdate(Transform tf, string channel) {
		
		// The transform's object name becomes the event subject.
		return PositionUpdate(tf.name, tf, channel);
	}
	
	// Create a physics update event (including the object name and the physics components)
	public static VWEvent PhysicsUpdate(string id, Rigidbody body, string channel) {
		// Unverified with Cache caching: a lost update is not resent, and only the newest one
		// per object counts.
		VWEvent evt = new VWEvent(PhysicsAction, id, VWEvent.Delivery.Unverified, 
            VWEvent.Caching.Cache, channel);
		
		SetVector3(PositionField, ref evt, body.position);
		SetVector3(RotationField, ref evt, body.rotation.eulerAngles);
		SetVector3(VelocityField, ref evt, body.velocity);
		SetVector3(AngularVelocityField, ref evt, body.angularVelocity);

		return evt;
	}
	
	// Create a physics update event and set it up for us
	public static VWEvent PhysicsUpdate(Rigidbody body, string channel) {
		return PhysicsUpdate(body.name, body, channel);
	}
	
	/// <summary>
	/// Reads the four fields PhysicsUpdate writes; the rotation is applied through the transform's
	/// world euler angles.
	/// </summary>
	public static void ApplyPhysicsUpdate(Rigidbody body, VWEvent update) {
		body.position = GetVector3(PositionField, update);
		body.transform.eulerAngles = GetVector3(RotationField, update);
		body.velocity = GetVector3(VelocityField, update);
		body.angularVelocity = GetVector3(AngularVelocityField, update);
	}	
}
