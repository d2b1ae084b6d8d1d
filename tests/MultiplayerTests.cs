using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MelbeTix;
using Microsoft.AspNetCore.Builder;
using Portal;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

/// <summary>
/// Multiplayer's jobs with two Players: this process runs the first Player's scenes (signed in as
/// pilot) and a second Player process (signed in as gunner) is driven through its scripted input and
/// read through its `screen` listings. The event server stand-in runs in its own process (its channel
/// table is static), the portal stand-in in this one; each test starts its own.
/// </summary>
public class MultiplayerTests : IDisposable
{
	static readonly string root = PlayerStartTests.Root;
	readonly string proxy = Environment.GetEnvironmentVariable("http_proxy");
	readonly WebApplication portal;
	readonly Process server;
	OtherPlayer other;

	static Process Run(string dll, string args, string prefs, string portalUrl)
	{
		ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, dll) + "\" " + args);
		info.WorkingDirectory = root;
		info.RedirectStandardInput = info.RedirectStandardOutput = true;
		info.UseShellExecute = false;
		info.Environment["UNITY_DATA_PATH"] = Path.Combine(root, "Assets");
		if (prefs != null)
			info.Environment["UNITY_PLAYERPREFS"] = prefs;
		if (portalUrl != null)
			info.Environment["http_proxy"] = portalUrl;
		return Process.Start(info);
	}

	public MultiplayerTests()
	{
		server = Run("EventServer.dll", "0 0", null, null);
		string[] ports = server.StandardOutput.ReadLine().Split(' ').Where(w => char.IsDigit(w[0])).Select(w => w.TrimEnd(',')).ToArray();
		server.StandardOutput.ReadToEndAsync();
		portal = PortalApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--eventTcp", ports[1], "--eventUdp", ports[2] });
		portal.StartAsync().Wait();
		Environment.SetEnvironmentVariable("http_proxy", portal.Urls.First());
	}

	public void Dispose()
	{
		if (other != null)
			other.Dispose();
		if (MultiplayerManager.instance != null)
			MultiplayerManager.instance.events.Client.Disconnect();
		server.Kill();
		portal.StopAsync().Wait();
		Environment.SetEnvironmentVariable("http_proxy", proxy);
	}

	/// <summary>
	/// The second Player: its own process, PlayerPrefs and output.
	/// </summary>
	class OtherPlayer : IDisposable
	{
		readonly Process process;
		readonly StringBuilder output = new StringBuilder();

		public OtherPlayer(string prefs, string portalUrl)
		{
			process = Run("Player.dll", "", prefs, portalUrl);
			process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
			process.BeginOutputReadLine();
		}

		public int Length { get { lock (output) return output.Length; } }

		public string Since(int mark) { lock (output) return output.ToString(mark, output.Length - mark); }

		public void Send(string line)
		{
			process.StandardInput.WriteLine(line);
			process.StandardInput.Flush();
		}

		public void Dispose()
		{
			if (!process.HasExited)
				process.Kill();
			process.WaitForExit();
		}
	}

	static WWW Done(WWW www)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!www.isDone && clock.ElapsedMilliseconds < 10000)
			Thread.Sleep(5);
		Assert.Null(www.error);
		return www;
	}

	/// <summary>
	/// A PlayerPrefs file holding the session, name and password that signing in stores.
	/// </summary>
	static string SignedIn(string name, string password)
	{
		EngineHost.Reset();
		string prefs = Path.GetTempFileName();
		EngineHost.PlayerPrefsPath = prefs;
		Assert.True(SolraLio.Init(Done(SolraLio.Load()).data));
		Assert.True(AccountManager.IsLoginSuccess(Done(AccountManager.Login(name, password))));
		PlayerPrefs.SetString("MuseUsername", name);
		PlayerPrefs.SetString("MusePassword", AES.Encrypt(password));
		PlayerPrefs.Save();
		return prefs;
	}

	/// <summary>
	/// Runs this Player's frames, paced near real time, until the condition holds (at most 30 s).
	/// </summary>
	void Until(Func<bool> done, [CallerLineNumber] int line = 0)
	{
		Stopwatch clock = Stopwatch.StartNew();
		bool ok;
		while (!(ok = done()) && clock.Elapsed.TotalSeconds < 30) {
			EngineHost.Frame();
			Thread.Sleep(12);
		}
		Assert.True(ok, "line " + line + ": " + (other == null ? EngineHost.Command("screen") : other.Since(Math.Max(0, other.Length - 3000))));
	}

	static void Click(string text)
	{
		EngineHost.Command("click " + text);
		EngineHost.Frame();
	}

	static string Screen()
	{
		EngineHost.Frame();
		return EngineHost.Command("screen");
	}

	static MultiplayerManager Mgr { get { return MultiplayerManager.instance; } }

	/// <summary>
	/// Boots this Player with the PlayerPrefs given and takes it past the upsell screen to the menu.
	/// </summary>
	void ToMenu(string prefs)
	{
		EngineHost.Reset();
		EngineHost.PlayerPrefsPath = prefs;
		EngineHost.DataPath = Path.Combine(root, "Assets");
		Player.Scenes.Register();
		EngineHost.LoadFirstScene(Player.Scenes.First);
		Until(() => Application.loadedLevelName == "upsellScreen");
		Until(() => { EngineHost.Command("click > or continue to the lite version <"); return Application.loadedLevelName == "menu"; });
	}

	/// <summary>
	/// This Player, signed in as pilot (and the second one as gunner, when asked for), goes from the
	/// menu's Multiplayer button into the lobby, connected.
	/// </summary>
	void ToLobby(bool two)
	{
		if (two)
			other = new OtherPlayer(SignedIn("gunner", "flak1234"), portal.Urls.First());
		ToMenu(SignedIn("pilot", "skyward"));
		Until(() => { EngineHost.Command("click MultiPlayer"); return Application.loadedLevelName == "lobby"; });
		Until(() => Mgr != null && Mgr.IsConnected && Mgr.Player != null);
		if (two) {
			OtherDoes("click > or continue to the lite version <", "scene: menu", true);
			OtherDoes("click MultiPlayer", "scene: lobby", true);
			OtherSees("CREATE A GAME");
		}
	}

	/// <summary>
	/// Sends a line to the second Player again and again, running this one's frames, until its output
	/// shows the text.
	/// </summary>
	void OtherDoes(string line, string shows, bool sinceStart = false, [CallerLineNumber] int at = 0)
	{
		int mark = sinceStart ? 0 : other.Length;
		Stopwatch sent = Stopwatch.StartNew();
		other.Send(line);
		Until(() => {
			if (sent.ElapsedMilliseconds > 400) {
				other.Send(line);
				sent.Restart();
			}
			return other.Since(mark).Contains(shows);
		}, at);
	}

	void OtherSees(string text, [CallerLineNumber] int at = 0)
	{
		OtherDoes("screen", text, false, at);
	}

	void OtherClicks(string text, string shows, [CallerLineNumber] int at = 0)
	{
		OtherDoes("click " + text + "\nscreen", shows, false, at);
	}

	[Fact]
	public void MultiplayerFromTheMenuValidatesTheSessionAndTheClientConnectsAndListsTheGames()
	{
		ToLobby(false);
		Assert.Equal(1, Mgr.events.userId);
		Assert.Equal("pilot", Mgr.Player.User.Name);
		Assert.Equal("pilot", SolraLio.User.Name);
		string screen = Screen();
		Assert.Contains("AVAILABLE GAMES", screen);
		Assert.Contains("Quick Game", screen);
		Assert.Contains("CREATE A GAME", screen);
		Assert.Contains("PLAY NOW!", screen);
		Assert.Empty(Mgr.GetLobbies());
	}

	[Fact]
	public void BackToTheMenuBeforeTheEventServerAnswersLeavesMultiplayer()
	{
		server.Kill();
		server.WaitForExit();
		ToMenu(SignedIn("pilot", "skyward"));
		Until(() => { EngineHost.Command("click MultiPlayer"); return Application.loadedLevelName == "lobby"; });
		Until(() => { Click("Back to Main Menu"); return Application.loadedLevelName == "menu"; });
		Assert.True(MultiplayerManager.instance == null);
	}

	[Fact]
	public void ASessionThePortalNoLongerKnowsSignsOutAndMultiplayerStaysInTheMenu()
	{
		WebApplication earlier = PortalApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
		earlier.StartAsync().Wait();
		Environment.SetEnvironmentVariable("http_proxy", earlier.Urls.First());
		ToMenu(SignedIn("pilot", "skyward"));
		Assert.True(AccountManager.IsUserLoggedIn());
		Until(() => Shows("\tMultiPlayer\n"));
		earlier.StopAsync().Wait();
		Environment.SetEnvironmentVariable("http_proxy", portal.Urls.First());
		Click("MultiPlayer");
		Until(() => !AccountManager.IsUserLoggedIn());
		EngineHost.Step(1);
		Assert.Equal("menu", Application.loadedLevelName);
		Assert.True(MultiplayerManager.instance == null);
	}

	static int Level(string name)
	{
		return Array.FindIndex(Mgr.availableLevels, l => l.levelName == name);
	}

	static bool Shows(string text)
	{
		return Screen().Contains(text);
	}

	/// <summary>
	/// This Player makes a public game (CREATE A GAME, then Create Game) and the second one joins it
	/// with PLAY NOW once it lists it.
	/// </summary>
	void BothInAGame()
	{
		Until(() => { Click("CREATE A GAME"); return Mgr.IsInLobby; });
		Until(() => { Click("Create Game"); return !Mgr.Lobby.inGame; });
		OtherSees("pilot's Game");
		OtherClicks("JoinGiantBox", "Joined " + Mgr.Lobby.uniqueKey);
		Until(() => Mgr.GetLobbyPlayers().Length == 2 && Shows("gunner"));
		OtherSees("pilot");
	}

	static long[] ChatMembers(int lobbyKey)
	{
		// Removing user 0 changes nothing and answers with the chat's members.
		JSON json = JSON.Parse(Done(ChatManager.RemoveUser(0, lobbyKey)).data);
		return ((Jayrock.Json.JsonArray)json.Result).Cast<object>().Select(m => (long)(Jayrock.Json.JsonNumber)m).ToArray();
	}

	[Fact]
	public void CreateAGameOpensTheDetailsAndTheGameCreatedIsListedByTheOtherPlayer()
	{
		ToLobby(true);
		Until(() => { Click("CREATE A GAME"); return Mgr.IsInLobby; });
		Until(() => Shows("Create Game"));
		string details = Screen();
		Assert.Contains("Toggle\tPrivate game", details);
		Assert.Equal(Mgr.availableLevels.Length, details.Split('\n').Count(l => l.StartsWith("Toggle") && l.Contains("\tselect")));
		Assert.True(Mgr.IsGameOwner && Mgr.Lobby.inGame && !Mgr.Lobby.isQuick);

		int night = Level("Night Battle");
		Until(() => { Click("Night Battle"); return Mgr.Lobby.level == night; });
		Until(() => { Click("Private game"); return Mgr.Lobby.isPrivate; });
		Until(() => { Click("Create Game"); return !Mgr.Lobby.inGame; });
		Until(() => Shows("PRIVATE GAME"));
		OtherSees("CREATE A GAME");
		Assert.DoesNotContain("pilot's Game", other.Since(0));

		Until(() => { Click("Edit game details"); return Shows("Apply Changes"); });
		Until(() => { Click("Private game"); return !Mgr.Lobby.isPrivate; });
		Until(() => { Click("Apply Changes"); return !Shows("Apply Changes"); });
		OtherSees("pilot's Game");
		OtherSees("Map: Night Battle");
		Until(() => ChatMembers(Mgr.Lobby.uniqueKey).SequenceEqual(new long[] { 1 }));
	}

	[Fact]
	public void PlayNowMakesAQuickGameThatTheOtherPlayersPlayNowJoinsAndItCountsDown()
	{
		ToLobby(true);
		Until(() => { Click("JoinGiantBox"); return Mgr.IsInLobby; });
		Assert.True(Mgr.Lobby.isQuick && Mgr.IsGameOwner);
		OtherSees("pilot's Game");
		OtherClicks("JoinGiantBox", "Joined " + Mgr.Lobby.uniqueKey);
		Until(() => Mgr.GetLobbyPlayers().Length == 2);
		Assert.Equal(new[] { "pilot", "gunner" }, Mgr.GetLobbyPlayers().Select(p => p.User.Name));
		Until(() => Mgr.StartTimerRemaining > 0 && Shows("starts in"));
		OtherSees("starts in");
		Until(() => ChatMembers(Mgr.Lobby.uniqueKey).SequenceEqual(new long[] { 1, 2 }));
	}

	[Fact]
	public void TheOwnerChangesTheMapAndKicksAPlayerWhoIsToldWhy()
	{
		ToLobby(true);
		BothInAGame();
		int night = Level("Night Battle");
		Until(() => { Click("giMapName"); return Shows("giMapDropDown"); });
		Until(() => { Click("Night Battle"); return Mgr.Lobby.level == night; });
		OtherSees("Map: Night Battle");

		Until(() => { Click("kick"); return Mgr.GetLobbyPlayers().Length == 1; });
		OtherSees("The lobby owner has ejected you.");
		Until(() => ChatMembers(Mgr.Lobby.uniqueKey).SequenceEqual(new long[] { 1 }));
	}

	[Fact]
	public void TheOwnerLeavingHandsTheLobbyOverAndTheLastOneBackToTheMenuRemovesIt()
	{
		ToLobby(true);
		BothInAGame();
		MultiplayerLobby left = null, game = Mgr.Lobby;
		Mgr.LobbyExit += (s, e) => left = e.Lobby;
		Until(() => { Click("Leave"); return !Mgr.IsInLobby; });
		Assert.Same(game, left);
		OtherSees("gunner's Game");
		OtherSees(" (HOST)");
		Until(() => Shows("gunner's Game"));

		OtherClicks("Back to Main Menu", "scene: menu");
		Until(() => Mgr.GetLobbies().Length == 0 && !Shows("gunner's Game"));
	}

	/// <summary>
	/// The owner (this Player) presses Start! in the game both are in; both load its level, and the
	/// owner's game begins once every player has acknowledged the start.
	/// </summary>
	string StartTheGame()
	{
		Until(() => { Click("Start!"); return Mgr.GameStarted; });
		string level = Mgr.availableLevels[Mgr.Lobby.level].sceneName;
		Until(() => Application.loadedLevelName == level && MultiplayerGame.Current != null && MultiplayerGame.Current.Begun);
		OtherDoes("screen", "scene: " + level, true);
		return level;
	}

	static Vector3 Sent(string player)
	{
		VWEvent position = Mgr.events.GetPosition(player, Mgr.Lobby.channel);
		return position == null ? Vector3.zero : UnityEventClient.GetVector3(UnityEventClient.PositionField, position);
	}

	[Fact]
	public void StartLoadsTheLevelInBothWithItsRoomIdAndEachPlayersObjectMovesInStepOnTheOtherSide()
	{
		ToLobby(true);
		BothInAGame();
		StartTheGame();
		Until(() => Mgr.Lobby.roomId > 0);
		OtherDoes("screen", "Received room id from lobby owner: " + Mgr.Lobby.roomId, true);
		Until(() => ChatMembers(Mgr.Lobby.uniqueKey).SequenceEqual(new long[] { 1, 2 }));

		GameObject mine = GameObject.Find("player_1"), theirs = GameObject.Find("player_2");
		Assert.Same(IcarusPlayerObject.LocalPlayer.gameObject, mine);
		Assert.Equal("gunner", theirs.GetComponent<IcarusPlayerObject>().Player.User.Name);
		Assert.Equal(2, Regex.Matches(other.Since(0), "Created player").Count);

		Vector3 from = mine.transform.localPosition;
		Until(() => { EngineHost.Command("key W"); return Vector3.Distance(mine.transform.localPosition, from) > 1; });

		// The other Player walks: its object here follows the positions it sends, and stops where it stopped.
		from = theirs.transform.localPosition;
		other.Send(string.Join("\n", Enumerable.Repeat("key W", 90)));
		Until(() => Vector3.Distance(Sent("player_2"), from) > 2);
		Until(() => Vector3.Distance(theirs.transform.localPosition, Sent("player_2")) < 0.01f && Vector3.Distance(theirs.transform.localPosition, from) > 2);

		// Losing the other Player: its object leaves the game here.
		other.Dispose();
		Until(() => theirs == null && MultiplayerGame.Current.Players.Length == 1);

		// A guest numbered past the avatar textures still gets his avatar.
		MultiplayerPlayer fifth = new MultiplayerPlayer(5, "fifth");
		fifth.playerNumber = 5;
		GameObject guest = (GameObject)Object.Instantiate(MultiplayerGame.Current.remotePlayerObject);
		guest.SendMessage("SetMultiplayerPlayer", fifth);
		Assert.NotNull(guest.transform.Find("Player"));
	}

	[Fact]
	public void TheQuickGamesCountdownLoadsTheLevelInBothAndAtTheEndBothReturnToTheLobby()
	{
		ToLobby(true);
		Until(() => { Click("JoinGiantBox"); return Mgr.IsInLobby; });
		OtherSees("pilot's Game");
		OtherClicks("JoinGiantBox", "Joined " + Mgr.Lobby.uniqueKey);
		string level = Mgr.availableLevels[Mgr.Lobby.level].sceneName;
		Until(() => Application.loadedLevelName == level && Object.FindObjectOfType(typeof(NetworkObjectManager)) != null);
		// No ping has come back yet: the delays shown are not a lag.
		Assert.InRange(NetworkObjectManager.Instance.TcpPingDelay, 0, 1500);
		Assert.InRange(NetworkObjectManager.Instance.UdpPingDelay, 0, 1500);
		Until(() => MultiplayerGame.Current != null && MultiplayerGame.Current.Begun);
		OtherDoes("screen", "scene: " + level, true);

		// The owner's ship is lost (rammed where the gas bag is hit): the mission ends on both sides.
		Until(() => Object.FindObjectOfType(typeof(FormationFlyer)) != null);
		FormationFlyer ram = (FormationFlyer)Object.FindObjectOfType(typeof(FormationFlyer));
		Target gasBag = Object.FindObjectsOfType(typeof(Target)).Cast<Target>().First(t => t.name == "zeppelin_hitbox");
		for (int i = 0; i < 6; i++)
			LevelTests.Ram(gasBag, ram);
		Until(() => MissionManager.Instance.MissionComplete && Shows("Return to Lobby"));
		OtherSees("Return to Lobby");

		Until(() => { Click("Return to Lobby"); return Application.loadedLevelName == "lobby"; });
		OtherClicks("Return to Lobby", "scene: lobby");
		Until(() => Mgr.IsInLobby && Mgr.GetLobbyPlayers().Length == 2 && Shows("YOU ARE CURRENTLY PLAYING:") && Shows("gunner"));
		OtherSees("YOU ARE CURRENTLY PLAYING:");
		OtherSees("pilot");
	}

	[Fact]
	public void APlayerWhoLeavesTheGameIsSeenToLeaveOnTheOtherSide()
	{
		ToLobby(true);
		BothInAGame();
		StartTheGame();
		GameObject theirs = GameObject.Find("player_2");
		Assert.NotNull(theirs);
		OtherDoes("key Escape\nscreen", "Leave this game");
		OtherClicks("Leave this game", "Are you sure you want to leave?");
		OtherClicks("Leave", "scene: lobby");
		Until(() => theirs == null && MultiplayerGame.Current.Players.Length == 1);
	}

	[Fact]
	public void AGunSeatTheOtherPlayerTakesTurnsAndFiresHereUnderHisControlAndComesBackWhenHeLeavesItOrTheGame()
	{
		ToLobby(true);
		BothInAGame();
		StartTheGame();
		GunSeat gun = (GunSeat)GameObject.Find("ForeRightMount_Gatling").GetComponent(typeof(GunSeat));
		Transform yaw = gun.transform.Find("Yaw"), muzzle = gun.GetComponentInChildren(typeof(SpawnPoint)).transform;
		FieldInfo controller = typeof(GunSeat).GetField("controllerId", BindingFlags.NonPublic | BindingFlags.Instance);

		// The other Player (gunner, user 2) walks from its start into the fore-right gatling's area,
		// takes the seat, swings the gun right and fires: here the gun turns and fires under his control.
		other.Send(string.Join("\n", Enumerable.Repeat("key w", 20)) + "\nbutton Use\nwait 0.5\nmouse 700 384\nwait 1\npress");
		Until(() => Object.FindObjectsOfType(typeof(BulletPhysics)).Cast<BulletPhysics>().Any(r => Vector3.Dot(r.velocity.normalized, muzzle.forward) > 0.999f));
		Assert.False(gun.localObject);
		Assert.Equal(2L, controller.GetValue(gun));
		Assert.InRange(yaw.localEulerAngles.y, 45, 50);

		// He walks off the seat: the gun is this side's again. He takes it once more and leaves the game:
		// the same.
		other.Send("release\nkey w\nwait 0.2\nkey w");
		Until(() => gun.localObject && (long)controller.GetValue(gun) == 0);
		other.Send("button Use");
		Until(() => !gun.localObject);
		other.Dispose();
		Until(() => gun.localObject && (long)controller.GetValue(gun) == 0);
	}

	[Fact]
	public void APlayerWhoReachesTheLobbyAfterTheGameWasMadeSeesItsChangesJoinsAndLoadsItsLevel()
	{
		string prefs = SignedIn("gunner", "flak1234");
		ToLobby(false);
		Until(() => { Click("CREATE A GAME"); return Mgr.IsInLobby; });
		Until(() => { Click("Create Game"); return !Mgr.Lobby.inGame; });
		other = new OtherPlayer(prefs, portal.Urls.First());
		OtherDoes("click > or continue to the lite version <", "scene: menu", true);
		OtherDoes("click MultiPlayer", "scene: lobby", true);
		OtherSees("pilot's Game");
		Until(() => { Click("giMapName"); return Shows("giMapDropDown"); });
		Until(() => { Click("Night Battle"); return Mgr.Lobby.level == Level("Night Battle"); });
		OtherSees("Map: Night Battle");
		OtherClicks("JoinGiantBox", "Joined " + Mgr.Lobby.uniqueKey);
		Until(() => Mgr.GetLobbyPlayers().Length == 2);
		Until(() => { Click("Edit game details"); return Shows("Apply Changes"); });
		Until(() => { Click("Private game"); return Mgr.Lobby.isPrivate; });
		Until(() => { Click("Apply Changes"); return !Shows("Apply Changes"); });
		OtherSees("PRIVATE GAME");
		StartTheGame();
		Until(() => Mgr.Lobby.roomId > 0);
		OtherDoes("screen", "Received room id from lobby owner: " + Mgr.Lobby.roomId, true);
	}
}
