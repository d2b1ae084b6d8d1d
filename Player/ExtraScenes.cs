// The engine's host part for the scenes that only a few scripts make up: items and inventory,
// the debug console, the avatar, the OBJ export, the scripts that are their own tests and the
// IMGUI in-flight display.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MelbeTix;
using UnityEngine;

namespace Player
{
	public static class ExtraScenes
	{
		public static void BuildInventory()
		{
			// As a scene of the game, it comes after the boot has loaded the config: InventoryStorage
			// takes the portal address once, when its class is first touched.
			if (string.IsNullOrEmpty(SolraLio.Setting.BasePath)) {
				new GameObject("Config").AddComponent<ConfigLoader>().defaultConfig = new TextAsset(File.ReadAllText(Path.Combine(EngineHost.DataPath, "defaultConfig.json")));
				return;
			}
			GameObject go = new GameObject("Inventory");
			ResourceIO io = go.AddComponent<ResourceIO>();
			// The theme search is written as a parameter of the type search.
			io.subTypeSearch = "&subType=";
			InventoryStorage inventory = go.AddComponent<InventoryStorage>();
			inventory.remoteItemTypes = new string[] { "ship" };
			inventory.categoryId = 10;
			go.AddComponent<InventoryObjectStorage>().inventoryData = inventory;
			go.AddComponent<ItemsPanel>().categoryType = "ship";
		}

		public static void BuildConsole()
		{
			GameObject go = new GameObject("GUIConsole");
			GUIConsole console = go.AddComponent<GUIConsole>();
			console.consoleSkin = Scenes.skin;
			console.maxEntries = 100;
			console.displayCount = 20;
			console.versionString = "1.0";
			console.buildNumber = 1;
			// Its resource collector writes to the console every 30 seconds.
			new GameObject("ResourceIO").AddComponent<ResourceIO>();
		}

		public static void BuildAvatar()
		{
			GameObject player = new GameObject("Player");
			player.AddComponent<AvatarWalk>();
			GameObject avatarObject = new GameObject("MyAvatar");
			avatarObject.transform.parent = player.transform;
			List<Transform> bones = new List<Transform>();
			Transform parent = avatarObject.transform;
			foreach (string bone in new string[] { "Hips", "Spine", "Spine1", "Spine2", "Spine3", "RightShoulder", "RightArm", "RightForeArm", "RightForeArmRoll", "RightHand" }) {
				Transform t = new GameObject(bone).transform;
				t.parent = parent;
				t.localPosition = bones.Count == 0 ? new Vector3(0, 1, 0) : new Vector3(0, 0.1f, 0);
				bones.Add(t);
				parent = t;
			}
			// The rig's own renderer, which the camera hides in first person.
			bones[0].gameObject.AddComponent<SkinnedMeshRenderer>().bones = bones.ToArray();

			Avatar avatar = avatarObject.AddComponent<Avatar>();
			avatar.myBones = bones.ToArray();
			avatar.headMesh = Part("Head", new Vector3(0, 1.7f, 0), 0.25f, 4);
			avatar.hairMesh = Part("Hair", new Vector3(0, 1.85f, 0), 0.2f, 4);
			avatar.torsoMesh = Part("Torso", new Vector3(0, 1.3f, 0), 0.5f, 2);
			avatar.legsMesh = Part("Legs", new Vector3(0, 0.5f, 0), 0.4f, 0);
			avatar.animator = avatarObject.AddComponent<Animation>();
			foreach (string clip in new string[] { "idle", "blink", "walk" }) {
				AnimationClip c = new AnimationClip();
				c.name = clip;
				c.length = 1f;
				avatar.animator.AddClip(c, clip);
			}
			avatar.dirty = true;

			GameObject cam = Scenes.Camera();
			VWCamera follow = cam.AddComponent<VWCamera>();
			follow.target = player.transform;
			follow.targetBody = player.transform;
		}

		// An avatar part as its prefab holds it: a box mesh skinned to one bone, on a child.
		static GameObject Part(string name, Vector3 center, float size, int bone)
		{
			GameObject part = new GameObject(name + "Part");
			GameObject model = new GameObject(name);
			model.transform.parent = part.transform;
			Mesh mesh = Box(size);
			Vector3[] vertices = mesh.vertices;
			BoneWeight[] weights = new BoneWeight[vertices.Length];
			for (int i = 0; i < vertices.Length; i++) {
				vertices[i] += center;
				weights[i].boneIndex0 = bone;
				weights[i].weight0 = 1f;
			}
			mesh.vertices = vertices;
			mesh.boneWeights = weights;
			mesh.name = name;
			model.AddComponent<SkinnedMeshRenderer>().sharedMesh = mesh;
			return part;
		}

		// A box of the given edge, centred on its origin: 8 corners, 12 triangles.
		public static Mesh Box(float size)
		{
			Mesh mesh = new Mesh();
			float h = size / 2;
			Vector3[] v = new Vector3[8];
			Vector3[] n = new Vector3[8];
			Vector2[] uv = new Vector2[8];
			Vector4[] tangents = new Vector4[8];
			for (int i = 0; i < 8; i++) {
				v[i] = new Vector3((i & 1) == 0 ? -h : h, (i & 2) == 0 ? -h : h, (i & 4) == 0 ? -h : h);
				n[i] = v[i].normalized;
				uv[i] = new Vector2((i & 1), (i & 2) / 2);
				tangents[i] = new Vector4(1, 0, 0, 1);
			}
			mesh.vertices = v;
			mesh.normals = n;
			mesh.uv = uv;
			mesh.tangents = tangents;
			mesh.triangles = new int[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
			mesh.RecalculateBounds();
			return mesh;
		}

		public static void BuildExport()
		{
			GameObject go = new GameObject("Crate");
			go.transform.position = new Vector3(1, 2, 3);
			go.AddComponent<MeshFilter>().mesh = Box(1f);
			go.AddComponent<MeshRenderer>();
			go.AddComponent<ExportOnStart>();
		}

		public static void BuildMathTest() { new GameObject("MathTest").AddComponent<MathTest>(); }
		public static void BuildMessageTest() { new GameObject("MessageTest").AddComponent<MessageTest>(); }
		public static void BuildStructTest() { new GameObject("StructTest").AddComponent<StructTest>(); }
		public static void BuildJsonTesting() { new GameObject("JsonTesting").AddComponent<JsonTesting>(); }
		public static void BuildMemoryTweak() { new GameObject("MemoryTweak").AddComponent<MemoryTweak>().mb = 10; }

		// The IMGUI in-flight display that the levels replaced with SpriteHUD, over a plain ship: its
		// cargo bay's hit zone with a repair station (the dial), a mission (the distance) and the
		// cursor lock (Esc pauses).
		public static void BuildHud()
		{
			Scenes.Camera();
			new GameObject("Mission").AddComponent<MissionManager>();
			new GameObject("LockCursor").AddComponent<LockCursor>();
			GameObject ship = new GameObject("Ship");
			ship.AddComponent<ShipManager>();
			GameObject hull = LevelScenes.Child(ship, "hull_hitbox", Vector3.zero);
			hull.AddComponent<CargoBay>();
			GameObject station = LevelScenes.Child(ship, "Cargo Bay", Vector3.zero);
			station.AddComponent<RepairPoint>().repairTarget = hull.AddComponent<Target>();
			LevelScenes.Child(station, "Indicator", Vector3.zero).AddComponent<MeshRenderer>();
			HUD hud = new GameObject("HUD").AddComponent<HUD>();
			hud.radarWedge = new Texture2D(200, 200);
			hud.dialTexture = new Texture2D(64, 64);
			hud.cargoFull = new Texture2D(390, 8);
			hud.cargoEmpty = new Texture2D(390, 8);
		}
	}

	/// <summary>
	/// Loads the portal config as the boot scene does (the bundled one when the portal cannot be
	/// reached), then loads this scene again.
	/// </summary>
	public class ConfigLoader : MonoBehaviour
	{
		public TextAsset defaultConfig;

		IEnumerator Start()
		{
			WWW config = SolraLio.Load();
			yield return config;
			SolraLio.Init(config.error == null ? config.data : defaultConfig.text);
			Application.LoadLevel(Application.loadedLevelName);
		}
	}

	/// <summary>
	/// Plays the items panel that called the inventory scripts: restores the stored sign-in as the
	/// login window does, then runs each job once and prints what came back.
	/// </summary>
	public class ItemsPanel : MonoBehaviour
	{
		public string categoryType;
		public bool done;
		public ArrayList categories = new ArrayList();
		public ArrayList items = new ArrayList();
		public InventoryObject placed;
		public Hashtable props = new Hashtable();

		IEnumerator Start()
		{
			ResourceIO io = GetComponent<ResourceIO>();
			InventoryStorage inventory = GetComponent<InventoryStorage>();
			InventoryObjectStorage objects = GetComponent<InventoryObjectStorage>();

			WWW session = AccountManager.ValidateSession();
			if (session != null) {
				yield return session;
				AccountManager.IsSessionValid(session);
			}
			long user = SolraLio.User.Id;
			Debug.Log("items: user " + user + " " + SolraLio.User.Name);

			yield return StartCoroutine(io.GetCategory(categoryType, categories));
			foreach (Item c in categories)
				Debug.Log("items: category " + c.categoryId + " " + c.categoryName + Icon(c));
			yield return StartCoroutine(ItemCategory.GetCategoriesOfType(categoryType));
			foreach (ItemCategory c in ItemCategory.Loaded) {
				ArrayList found = new ArrayList();
				yield return StartCoroutine(io.GetItem(SearchCriteria.allItems, "", "", c.id, PurchaseStatus.all, found));
				foreach (Item i in found)
					Debug.Log("items: " + c.name + ": " + i + (i.isPurchased ? " purchased" : " not purchased"));
				items.AddRange(found);
			}
			ArrayList themed = new ArrayList();
			yield return StartCoroutine(io.GetItem(SearchCriteria.itemTheme, "paint", "red", inventory.categoryId, PurchaseStatus.all, themed));
			foreach (Item i in themed)
				Debug.Log("items: theme red: " + i);

			inventory.SetUseId(user);
			yield return StartCoroutine(inventory.LoadInventory());
			List<Item> loaded = new List<Item>();
			foreach (Item i in inventory.GetAllItems())
				loaded.Add(i);
			// The loader starts with an empty queue and picks up what is queued while it runs.
			Coroutine icons = StartCoroutine(inventory.BeginLoadingIcons());
			inventory.LoadIconsFor(loaded);
			yield return icons;
			foreach (Item i in loaded)
				Debug.Log("items: inventory " + i + (inventory.GetItemEntry(i.id) != null ? " entry " + inventory.GetItemEntry(i.id).id : "") + Icon(i));

			objects.SetUserId(user);
			yield return StartCoroutine(objects.LoadInventoryObjectStorage());
			foreach (InventoryObject o in objects.AllEntries())
				Debug.Log("items: placed " + o);
			if (loaded.Count > 0) {
				placed = inventory.CreateItemInstance(loaded[0]);
				if (placed != null) {
					placed.position = new Vector3(3, 0, 4);
					yield return StartCoroutine(objects.SaveEntry(placed));
					Debug.Log("items: saved " + placed);
					placed.rotation = Quaternion.Euler(0, 45, 0);
					yield return StartCoroutine(objects.SaveEntry(placed));
					Debug.Log("items: updated " + placed);
					objects.ClearAll();
					yield return StartCoroutine(objects.LoadInventoryObjectStorage());
					foreach (InventoryObject o in objects.AllEntries())
						Debug.Log("items: placed " + o);
					Hashtable save = new Hashtable();
					save["color"] = "red";
					yield return StartCoroutine(io.SaveItemProperties(placed.instanceId, save));
					yield return StartCoroutine(io.LoadItemProperty(placed.instanceId, "color", props));
					foreach (DictionaryEntry p in props)
						Debug.Log("items: property " + p.Key + " = " + p.Value);
					yield return StartCoroutine(objects.RemoveEntry(placed, true));
					objects.ClearAll();
					yield return StartCoroutine(objects.LoadInventoryObjectStorage());
					Debug.Log("items: removed " + placed.instanceId + ", " + objects.AllEntries().Count + " placed");
				}
				yield return StartCoroutine(io.EnsureResourcesLoaded(loaded[0], null, null));
				foreach (string path in ResourceStorage.GetAllResourcePaths(loaded[0], null, null))
					Debug.Log("items: resource " + path + (ResourceStorage.IsAssetBundleLoaded(path) ? " loaded" : " not loaded"));
			}
			done = true;
		}

		static string Icon(Item i)
		{
			return i.itemIcon != null ? " icon " + i.itemIcon.width + "x" + i.itemIcon.height : " no icon";
		}
	}
}
