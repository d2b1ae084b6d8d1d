// The engine's host part: what each scene holds and the values its inspector set (no scene files are here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
	/// <summary>
	/// Builds every scene in code. Register pairs each scene name with a builder method through
	/// EngineHost, and each builder creates the GameObjects and fills in the fields that a scene
	/// file would otherwise set.
	/// </summary>
	public static class Scenes
	{
		public const string First = "start";

		/// <summary>
		/// Each level from IcarusLevel.AllLevels is registered under its own sceneName, and all of
		/// them share LevelScenes.BuildLevel.
		/// </summary>
		public static void Register()
		{
			Register(First, BuildStart);
			Register("upsellScreen", BuildUpsell);
			Register("menu", BuildMenu);
			foreach (IcarusLevel level in IcarusLevel.AllLevels())
				Register(level.sceneName, LevelScenes.BuildLevel);
			Register("ship", LevelScenes.BuildShip);
			Register("lobby", LobbyScenes.BuildLobby);
			Register("inventory", ExtraScenes.BuildInventory);
			Register("console", ExtraScenes.BuildConsole);
			Register("avatar", ExtraScenes.BuildAvatar);
			Register("export", ExtraScenes.BuildExport);
			Register("mathtest", ExtraScenes.BuildMathTest);
			Register("messagetest", ExtraScenes.BuildMessageTest);
			Register("structtest", ExtraScenes.BuildStructTest);
			Register("jsontesting", ExtraScenes.BuildJsonTesting);
			Register("memorytweak", ExtraScenes.BuildMemoryTweak);
			Register("hud", ExtraScenes.BuildHud);
		}

		static void Register(string name, Action build)
		{
			EngineHost.RegisterScene(name, () => {
				// The set of MonoBehaviours is taken before the builder runs. Only components the
				// builder itself adds get their null fields filled, and ones already present keep
				// theirs.
				HashSet<Object> before = new HashSet<Object>(Object.FindObjectsOfType(typeof(MonoBehaviour)));
				build();
				foreach (Object o in Object.FindObjectsOfType(typeof(MonoBehaviour)))
					if (!before.Contains(o))
						Serialized(o);
			});
		}

		// As a scene file gives them: a public field is never null (strings empty, arrays and
		// lists empty, serializable classes made).
		static void Serialized(object o)
		{
			// Only public instance fields are visited, and only while they are null, so whatever
			// the builder assigned stays. A made object's own fields are not filled in turn. A
			// class without a public parameterless constructor, or one deriving from
			// UnityEngine.Object, stays null.
			foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
				Type t = f.FieldType;
				// IsNotSerialized is true for fields marked [NonSerialized], which are left as
				// they are.
				if (f.GetValue(o) != null || f.IsNotSerialized)
					continue;
				if (t == typeof(string))
					f.SetValue(o, "");
				else if (t.IsArray)
					f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
					f.SetValue(o, Activator.CreateInstance(t));
				else if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
					f.SetValue(o, Activator.CreateInstance(t));
			}
		}

		/// <summary>
		/// One GUISkin, made once, is handed to the start, upsell and menu scenes, so a change to
		/// it shows in all of them.
		/// </summary>
		internal static GUISkin skin = new GUISkin();

		static TextAsset Asset(string file)
		{
			// The file is read from EngineHost.DataPath each time a scene is built. A missing file
			// throws and stops that build.
			return new TextAsset(File.ReadAllText(Path.Combine(EngineHost.DataPath, file)));
		}

		/// <summary>
		/// Returns the GameObject rather than the Camera, so callers can add more components to it.
		/// </summary>
		internal static GameObject Camera(string tag = "MainCamera")
		{
			GameObject go = new GameObject("Main Camera");
			go.tag = tag;
			go.AddComponent<Camera>();
			return go;
		}

		static void BuildStart()
		{
			GameObject go = new GameObject("MideRex");
			DistributionConfig config = go.AddComponent<DistributionConfig>();
			// Reset runs before the assignments below, so those values are the ones that remain.
			config.Reset();
			config.showUpsellInStandalone = true;
			// The distribution without serial codes (PLAYER_DISTRIBUTION=login) signs in through the plain login form.
			config.enableSerialRegistration = Environment.GetEnvironmentVariable("PLAYER_DISTRIBUTION") != "login";
			config.enableStandaloneDemo = true;
			go.AddComponent<Strings>().sourceFile = Asset("strings.json");
			WinSettings win = go.AddComponent<WinSettings>();
			win.assignSkin = skin;
			// The camera gets its own GameObject, and only its Camera component is stored on
			// WinSettings.
			win.assignCamera = Camera("MainCamera").GetComponent<Camera>();
			go.AddComponent<MideRex>().defaultConfig = Asset("defaultConfig.json");
		}

		static void BuildUpsell()
		{
			Camera("MainCamera");
			Upsell upsell = new GameObject("Upsell").AddComponent<Upsell>();
			upsell.skin = skin;
			upsell.upsellScreen = new Texture2D(800, 600);
			upsell.buyButton = new Rect(500, 420, 200, 60);
			upsell.boughtButton = new Rect(500, 490, 200, 40);
			upsell.proceedButton = new Rect(250, 540, 300, 40);
		}

		// The click sounds that menu and lobby each hold.
		internal static void MenuSounds()
		{
			GameObject sounds = new GameObject("MenuSounds");
			sounds.AddComponent<AudioSource>();
			// global:: is needed because the enclosing method is also named MenuSounds, and a
			// plain MenuSounds would name that method instead of the component class.
			sounds.AddComponent<global::MenuSounds>();
		}

		// The confirmation dialog that menu, lobby and level each hold.
		public static void Confirmation()
		{
			ModalConfirmation confirm = new GameObject("ModalConfirmation").AddComponent<ModalConfirmation>();
			confirm.confirmRect = new Rect(0, 0, 400, 200);
			confirm.windowStyle = "window";
			confirm.buttonStyle = "button";
			confirm.textStyle = "label";
		}

		static GameObject Spline(string name, params Vector3[] points)
		{
			// The root stays at the origin, with one child per point named after the root plus its
			// index. For example, Spline("mainToMap", main, map) gives mainToMap0 at (0, 0, -10)
			// and mainToMap1 at (0, 50, 0).
			GameObject root = new GameObject(name);
			for (int i = 0; i < points.Length; i++) {
				GameObject node = new GameObject(name + i);
				node.transform.parent = root.transform;
				node.transform.position = points[i];
			}
			return root;
		}

		static void Mount(GameObject ship, Guns.Location location, Vector3 position)
		{
			// The name is "Mount" plus the enum member's name, for example MountForeLeft.
			GameObject mount = new GameObject("Mount" + location);
			mount.transform.parent = ship.transform;
			mount.transform.position = position;
			mount.AddComponent<GunMount>().location = location;
		}

		static void BuildMenu()
		{
			GameObject cam = Camera("MainCamera");
			cam.AddComponent<SplineController>();

			MenuSounds();
			new GameObject("Music").AddComponent<MusicManager>();

			Scenes.Confirmation();

			cam.GetComponent<Camera>().orthographicSize = 5;
			// The ship on the customizer's stand, in front of the camera at the customizer's end of
			// the path: a mount at each place of the level's ship.
			GameObject ship = new GameObject("Ship");
			Mount(ship, Guns.Location.ForeLeft, new Vector3(18, 2, 5));
			Mount(ship, Guns.Location.ForeRight, new Vector3(22, 2, 5));
			Mount(ship, Guns.Location.AftLeft, new Vector3(18, -2, 5));
			Mount(ship, Guns.Location.AftRight, new Vector3(22, -2, 5));
			Mount(ship, Guns.Location.Fore, new Vector3(20, 3, 5));
			Mount(ship, Guns.Location.Aft, new Vector3(20, -3, 5));

			GameObject go = new GameObject("Menu");
			go.AddComponent<Dropdown>();
			go.AddComponent<OptionsWindow>();
			go.AddComponent<ShipCustomizer>();
			MuseLoginWindow login = go.AddComponent<MuseLoginWindow>();
			login.assignSkin = skin;
			login.showLoginButton = true;
			login.gameName = "this game";
			Menu menu = go.AddComponent<Menu>();
			// Three view points are joined by five one-way splines: main to map, map to main, map
			// to customize, customize to main and customize to map. No spline goes from main
			// straight to customize.
			Vector3 main = new Vector3(0, 0, -10), map = new Vector3(0, 50, 0), customize = new Vector3(20, 0, -5);
			menu.mainToMapSpline = Spline("mainToMap", main, map);
			menu.mapToMainSpline = Spline("mapToMain", map, main);
			menu.mapToCustomizeSpline = Spline("mapToCustomize", map, customize);
			menu.customizeToMainSpline = Spline("customizeToMain", customize, main);
			menu.customizeToMapSpline = Spline("customizeToMap", customize, map);
			menu.creditsScreen = new Texture2D(840, 480);
			// The captain at the ship's wheel (it spins when a level opens), on the main view's axis and
			// moved out with the screen's width to the side where its mark stands at 840 x 480.
			GameObject captain = new GameObject("Captain");
			captain.transform.position = new Vector3(0, -1, 0);
			captain.AddComponent<Animation>();
			menu.character = captain.AddComponent<AnimationManager>();
			menu.character.animations = new AnimationParameters[] { LobbyScenes.Clip("idle", null), LobbyScenes.Clip("wheelspin", null) };
			menu.wheel = LevelScenes.Child(captain, "Wheel", new Vector3(0, 1, -1)).AddComponent<SpinOnCommand>();
			menu.wheel.spinAmount = new Vector3(0, 0, 360);
			GameObject mark = new GameObject("CaptainAt840x480");
			mark.transform.position = new Vector3(4, -1, 0);
			// The mark stands 4 units along x from the captain's starting position at (0, -1, 0).
			captain.AddComponent<AspectRatioAdjustment>().relativeTo = mark.transform;
		}
	}
}
