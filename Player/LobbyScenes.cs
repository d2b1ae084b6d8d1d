// The engine's host part for multiplayer: the lobby scene's objects and their inspector values.
using UnityEngine;

namespace Player
{
	public static class LobbyScenes
	{
		public static void BuildLobby()
		{
			Scenes.Camera();

			GameObject mp = new GameObject("MultiplayerManager");
			UnityEventClient events = mp.AddComponent<UnityEventClient>();
			events.application = "game";
			events.LocalUdpPort = 0;
			mp.AddComponent<MultiplayerManager>().playersPerGame = Players;
			mp.AddComponent<IcarusMultiplayerLevels>();

			Scenes.MenuSounds();

			Scenes.Confirmation();

			new GameObject("Dropdown").AddComponent<Dropdown>();

			LobbyScreen lobby = new GameObject("LobbyScreen").AddComponent<LobbyScreen>();
			lobby.skin = Scenes.skin;
			lobby.open = true;
			lobby.gameName = "this game";
			lobby.gameUrlName = "game";
			lobby.overlay = new Texture2D(800, 600);
			new GameObject("InviteCodeHandler").AddComponent<InviteCodeHandler>();
		}

		// What the ship scene's crew object (the MultiplayerGame) holds for a game started from the
		// lobby: the NetworkObjectManager beside it, a start place for each player (its children) and
		// the local and remote player prefabs' network object with its avatars.
		public static void BuildGame(GameObject crew)
		{
			crew.AddComponent<NetworkObjectManager>();
			for (int i = crew.transform.childCount; i < Players; i++) {
				GameObject start = new GameObject("Start" + (i + 1));
				start.transform.parent = crew.transform;
				start.transform.localPosition = new Vector3(2 * i, 1, 6);
			}
			MultiplayerGame game = crew.GetComponent<MultiplayerGame>();
			Crewman(game.localPlayerObject);
			game.remotePlayerObject = EngineHost.Prefab(Crewman(new GameObject("RemotePlayer")));
		}

		const int Players = 4;

		static GameObject Crewman(GameObject player)
		{
			IcarusPlayerObject crewman = player.AddComponent<IcarusPlayerObject>();
			crewman.hostModel = Model("Captain");
			crewman.guestModel = Model("Crewman");
			crewman.playerTextures = new Texture2D[Players];
			crewman.playerNormals = new Texture2D[Players];
			for (int i = 0; i < Players; i++) {
				crewman.playerTextures[i] = new Texture2D(256, 256);
				crewman.playerNormals[i] = new Texture2D(256, 256);
			}
			return player;
		}

		// An avatar: its animations (idle, walking on the movement axes, the repair's wrench) and its
		// skinned body.
		static GameObject Model(string name)
		{
			GameObject model = new GameObject(name);
			model.AddComponent<Animation>();
			AnimationManager animations = model.AddComponent<AnimationManager>();
			animations.animations = new AnimationParameters[] { Clip("idle", null), Clip("walk", new string[] { "Horizontal", "Vertical" }), Clip("wrench", null) };
			animations.animations[0].isIdle = true;
			GameObject body = new GameObject("Body");
			body.transform.parent = model.transform;
			body.AddComponent<SkinnedMeshRenderer>();
			return EngineHost.Prefab(model);
		}

		internal static AnimationParameters Clip(string name, string[] axes)
		{
			AnimationParameters clip = new AnimationParameters();
			clip.name = name;
			clip.animation = new AnimationClip();
			clip.animation.name = name;
			clip.wrapMode = WrapMode.Loop;
			clip.trigger.axes = axes ?? new string[0];
			clip.trigger.triggerType = AnimationTrigger.OnAxis;
			return clip;
		}
	}
}
