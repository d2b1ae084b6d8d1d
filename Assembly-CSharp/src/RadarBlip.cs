using UnityEngine;

public class RadarBlip : MonoBehaviour
{
	private Transform me;							// cached transform
	public Texture2D activeTexture;					// blip when enemy
	public Texture2D inactiveTexture;				// blip when no enemy (debris)
	public bool isActive;							// true if enemy is active
	
	public Texture2D Blip						// draw with this texture
	{
		get { return isActive ? activeTexture : inactiveTexture; }
	}
	
	public Vector3 Position						// orientation and location in space
	{
		get { return me.position; }
	}
	
	public Vector3 Rotation
	{
		get { return me.eulerAngles; }
	}
	
	
	void Awake()
	{
		me = transform;
		// A HUD created after this object never receives this blip.
		if (SpriteHUD.Instance != null)				// add to list for drawing
			SpriteHUD.Instance.RegisterBlip(this);
	}
	
	/// <summary>
	/// Unregistering on disable and registering only in Awake means a blip that is re-enabled stays
	/// off the HUD.
	/// </summary>
	void OnDisable()
	{
		if (SpriteHUD.Instance != null)				// remove from list
			SpriteHUD.Instance.UnregisterBlip(this);
	}
}
