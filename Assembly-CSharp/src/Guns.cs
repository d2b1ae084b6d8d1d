/*
 * Sets which gun type sits at each ship location and installs the matching prefab on every
 * GunMount in the scene. Start picks the layout from the campaign (only offline and when it lists
 * guns), else from ShipConfig, else from the inspector's mounted list, and indexes gunPrefabs by
 * the gunType of the first GunSeat found in each prefab. Init then runs once: it initialises each
 * mount whose location has a type with a prefab, and records in AllTesla whether every configured
 * mount is a lightning gun.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Guns : MonoBehaviour
{
	public enum Location
	{
		Fore,
		Mid,
		Aft,
		ForeLeft,
		ForeRight,
		MidLeft,
		MidRight,
		AftLeft,
		AftRight
	}

	public enum Type
	{
		None,
		Gatling,
		Cannon,
		Lightning,
		Rocket,
		SuperGatling,
		SuperCannon,
		SuperLightning,
		SuperRocket
	}

	[Serializable]
	public class Pair
	{
		public Location location;

		public Type type;
	}

	private Dictionary<Location, Type> config = new Dictionary<Location, Type>();
	private Dictionary<Type, GameObject> prefabs = new Dictionary<Type, GameObject>();

	public GameObject[] gunPrefabs;

	public Pair[] mounted;

	/// <summary>
	/// Icon per gun type, loaded once from Resources; None has no entry.
	/// </summary>
	public static Dictionary<Type, Texture2D> GunIcon;

	/// <summary>
	/// True after Init when every mount with a configured type is Lightning or SuperLightning, and
	/// also when no mount is configured.
	/// </summary>
	public static bool AllTesla;

	private GunMount[] mounts;

	/// <summary>
	/// Set in Start; ConfigureGun needs it.
	/// </summary>
	public static Guns Instance;

	static Guns()
	{
		if (GunIcon == null)
		{
			GunIcon = new Dictionary<Type, Texture2D>();
			GunIcon.Add(Type.Gatling, (Texture2D)Resources.Load("buttons_Gatling_01"));
			GunIcon.Add(Type.SuperGatling, (Texture2D)Resources.Load("buttons_Gatling_02"));
			GunIcon.Add(Type.Cannon, (Texture2D)Resources.Load("buttons_AntiAircraft_01"));
			GunIcon.Add(Type.SuperCannon, (Texture2D)Resources.Load("buttons_AntiAircraft_02"));
			GunIcon.Add(Type.Rocket, (Texture2D)Resources.Load("buttons_Rocket_01"));
			GunIcon.Add(Type.SuperRocket, (Texture2D)Resources.Load("buttons_Rocket_02"));
			GunIcon.Add(Type.Lightning, (Texture2D)Resources.Load("buttons_Tesla_01"));
			GunIcon.Add(Type.SuperLightning, (Texture2D)Resources.Load("buttons_Tesla_02"));
		}
	}

	public void Start()
	{
		Instance = this;
		this.mounts = (UnityEngine.Object.FindObjectsOfType(typeof(GunMount)) as GunMount[]);
		IDictionary<Guns.Location, Guns.Type> guns = null;
		if (Campaign.Instance != null)
		{
			guns = Campaign.Instance.GetGuns(Application.loadedLevelName);
		}
		// The campaign layout is used only when there is no MultiplayerManager, so network games
		// go to ShipConfig or the inspector list.
		if (MultiplayerManager.instance == null && guns != null && guns.Count > 0)
		{
			foreach (Location current in guns.Keys)
			{
				this.config[current] = guns[current];
			}
		}
		else if (ShipConfig.Instance && ShipConfig.Instance.guns.Length > 0)
		{
			foreach (Pair pair in ShipConfig.Instance.guns)
			{
				this.config[pair.location] = pair.type;
			}
		}
		else
		{
			foreach (Pair pair in this.mounted)
			{
				this.config[pair.location] = pair.type;
			}
		}
		foreach (GameObject prefab in this.gunPrefabs)
		{
			GunSeat gunSeat = null;
			Transform node = prefab.transform;
			List<Transform> pending = new List<Transform>();
			// Searches the prefab breadth first: children of each node go to the back of pending,
			// so the GunSeat nearest the root is found.
			while (gunSeat == null && node != null)
			{
				gunSeat = (node.GetComponent(typeof(GunSeat)) as GunSeat);
				if (gunSeat == null)
				{
					foreach (Transform item in node)
					{
						pending.Add(item);
					}
				}
				if (pending.Count > 0)
				{
					node = pending[0];
					pending.RemoveAt(0);
				}
				else
				{
					node = null;
				}
			}
			// A prefab with no GunSeat is skipped; two prefabs of one type keep the last.
			if (gunSeat != null)
			{
				this.prefabs[gunSeat.gunType] = prefab;
			}
		}
		this.Init();
	}

	/// <summary>
	/// Changes the stored layout only; mounts pick it up in Init, which this class runs once from
	/// Start.
	/// </summary>
	public static void ConfigureGun(Location location, Type type)
	{
		Instance.config[location] = type;
	}

	private void Init()
	{
		Guns.AllTesla = true;
		foreach (GunMount gunMount in this.mounts)
		{
			if (this.config.ContainsKey(gunMount.location))
			{
				Type type = this.config[gunMount.location];
				// A type with no prefab leaves the mount as it is but still counts for AllTesla.
				if (this.prefabs.ContainsKey(type))
				{
					gunMount.Initialize(this.prefabs[type]);
				}
				switch (type)
				{
				default:
					Guns.AllTesla = false;
					break;
				case Type.Lightning:
				case Type.SuperLightning:
					break;
				}
			}
		}
	}
}
