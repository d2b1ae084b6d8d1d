/*
 * Runs each portal job end to end. The constructor resets engine state and gives PlayerPrefs a
 * fresh temporary file, while one lazily started portal serves every test, with http_proxy set to
 * its local address so the client's requests reach it. Done polls a WWW until it finishes or ten
 * seconds pass and fails on any error. Config and SignIn build on Done because later calls need
 * the Setting that Init fills, and most of them need a signed-in user. Each test then checks the
 * replies through the same Parse helpers the game uses.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using MelbeTix;
using Microsoft.AspNetCore.Builder;
using Portal;
using UnityEngine;
using Xunit;

// The portal client's jobs, each through the MelbeTix calls the game makes, with the WWW stand-in over
// real HTTP to the portal stand-in, reached at the code's fixed portal address through http_proxy.
public class PortalTests
{
	/// <summary>
	/// The portal gets these event ports so that ConfigFillsUserAndSettingFromThePortal can check
	/// that they come back in Setting.
	/// </summary>
	const int EventTcp = 5253, EventUdp = 5254;
	// The WWW stand-in reads http_proxy at its first request only, so the tests of a run share one portal.
	static readonly Lazy<WebApplication> portal = new Lazy<WebApplication>(StartPortal);

	static WebApplication StartPortal()
	{
		// Port 0 lets the operating system choose a free port, and the address read back after
		// start becomes the proxy.
		WebApplication app = PortalApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--eventTcp", EventTcp.ToString(), "--eventUdp", EventUdp.ToString() });
		// Blocking until the server listens keeps the first request from racing the start.
		app.StartAsync().Wait();
		Environment.SetEnvironmentVariable("http_proxy", app.Urls.First());
		return app;
	}

	public PortalTests()
	{
		EngineHost.Reset();
		// A unique prefs file for each test keeps a session stored by one test from allowing an
		// offline login in another.
		EngineHost.PlayerPrefsPath = Path.Combine(Path.GetTempPath(), "portal-tests-" + Guid.NewGuid().ToString("N") + ".prefs");
		// Reading portal.Value starts the shared portal before any request is made.
		Assert.NotNull(portal.Value);
	}

	static WWW Done(WWW www)
	{
		Assert.NotNull(www);
		Stopwatch clock = Stopwatch.StartNew();
		while (!www.isDone && clock.ElapsedMilliseconds < 10000) Thread.Sleep(5);
		Assert.True(www.isDone, "no reply from " + www.url);
		Assert.Null(www.error);
		return www;
	}

	static void Config()
	{
		// Init must succeed first, because it fills the Setting whose BasePath and ports the later
		// requests use.
		Assert.True(SolraLio.Init(Done(SolraLio.Load()).data));
	}

	static void SignIn(string name, string password)
	{
		Config();
		Assert.True(AccountManager.IsLoginSuccess(Done(AccountManager.Login(name, password))));
	}

	[Fact]
	public void ConfigFillsUserAndSettingFromThePortal()
	{
		Config();
		// Before sign-in the user id is -1 and no user counts as logged in.
		Assert.Equal(-1, SolraLio.User.Id);
		Assert.False(AccountManager.IsUserLoggedIn());
		Assert.Equal("http://gameportal.example/", SolraLio.Setting.BasePath);
		Assert.Equal("127.0.0.1", SolraLio.Setting.EventServerIp);
		Assert.Equal(EventTcp, SolraLio.Setting.EventServerTcpPort);
		Assert.Equal(EventUdp, SolraLio.Setting.EventServerUdpPort);
	}

	[Fact]
	public void SignInStoresASessionThatValidatesAndAllowsOfflineLoginUntilInvalidated()
	{
		Config();
		WWW refused = Done(AccountManager.Login("pilot", "wrong"));
		Assert.False(AccountManager.IsLoginSuccess(refused));
		// A refused login leaves no user signed in and carries the portal's error message in the
		// envelope.
		Assert.Equal("Invalid user info", JSON.Parse(refused.data).ErrorMessage);
		Assert.False(AccountManager.IsUserLoggedIn());

		Assert.True(AccountManager.IsLoginSuccess(Done(AccountManager.Login("pilot", "skyward"))));
		Assert.True(AccountManager.IsUserLoggedIn());
		Assert.Equal(1, SolraLio.User.Id);
		Assert.Equal("pilot", SolraLio.User.Name);
		// A successful login stores a non-empty session under AccountManager.SolraLioSession,
		// which ValidateSession and OfflineLogin then use.
		Assert.NotEqual("", PlayerPrefs.GetString(AccountManager.SolraLioSession));

		Assert.True(AccountManager.IsSessionValid(Done(AccountManager.ValidateSession())));
		Assert.True(AccountManager.OfflineLogin());
		Assert.Equal("pilot", SolraLio.User.Name);

		// After InvalidateSession there is no stored session, so ValidateSession returns null
		// instead of a request and OfflineLogin fails.
		AccountManager.InvalidateSession();
		Assert.False(AccountManager.IsUserLoggedIn());
		Assert.Null(AccountManager.ValidateSession());
		Assert.False(AccountManager.OfflineLogin());
	}

	[Fact]
	public void SerialCodeActivatesWhenKnownAndTheReminderGoesToAKnownEmail()
	{
		Config();
		Assert.True(AccountManager.ParseActivateSerialCode(Done(AccountManager.ActivateSerialCode("TEST-0001-AAAA", "pilot", "skyward"))));
		WWW unknown = Done(AccountManager.ActivateSerialCode("NONE-0000-0000", "pilot", "skyward"));
		Assert.False(AccountManager.ParseActivateSerialCode(unknown));
		Assert.Equal("The serial code is not found!", JSON.Parse(unknown.data).ErrorMessage);

		// The four-argument form, with the password given twice, activates a code for a new name,
		// and that name can then sign in.
		Assert.True(AccountManager.ParseActivateSerialCode(Done(AccountManager.ActivateSerialCode("TEST-0002-BBBB", "navigator", "compass", "compass"))));
		Assert.True(AccountManager.IsLoginSuccess(Done(AccountManager.Login("navigator", "compass"))));

		// ParseResendSerialNumber gives an empty string on success and the portal's error message
		// otherwise.
		Assert.Equal("", AccountManager.ParseResendSerialNumber(Done(AccountManager.ResendSerialNumber("pilot@example.com"))));
		Assert.Equal("The email address is not found!", AccountManager.ParseResendSerialNumber(Done(AccountManager.ResendSerialNumber("nobody@example.com"))));
	}

	[Fact]
	public void StoreAnswersUnpaidComparesTheVersionAndListsTheGameItems()
	{
		SignIn("gunner", "flak1234");
		int item = MelbeTix.GameConfig.GameSetting.FullVersionItemId;
		Assert.False(StoreManager.ParsePurchased(Done(StoreManager.IsPurchased(item)).data));
		((PortalState)portal.Value.Services.GetService(typeof(PortalState))).RecordPurchaseForTest(SolraLio.User.Id, item);
		Assert.True(StoreManager.ParsePurchased(Done(StoreManager.IsPurchased(item)).data));

		// The portal answers true when asked with version 1 and false when asked with 0.9.
		Assert.True(StoreManager.ParseFullVersionUpdated(Done(StoreManager.IsFullVersionUpdated(1f))));
		Assert.False(StoreManager.ParseFullVersionUpdated(Done(StoreManager.IsFullVersionUpdated(0.9f))));

		JSON items = JSON.Parse(Done(StoreManager.GetGameItems()).data);
		MuseItem[] list = (MuseItem[])JsonConvert.Import(typeof(MuseItem[]), items.Result.ToString());
		Assert.Equal("Full version", Assert.Single(list).Name);
	}

	[Fact]
	public void SavedScoresComeBackInTheTopListsAndTheLeadersAndCanBeUpdated()
	{
		SignIn("pilot", "skyward");
		const int level = 7;
		// The first save's Result is the id of the new gamer record, which the Update below needs.
		long gamerId = (long)(JsonNumber)JSON.Parse(Done(ScoreAction.Save(1500f, level)).data).Result;
		// The overload with a leading 42 saves a second score, 2500, at the same level.
		Done(ScoreAction.Save(42, 2500f, level));

		ArrayList top = ScoreAction.ParseGamers(Done(ScoreAction.GetTop10(level)).data);
		// The top list comes back in descending score order.
		Assert.Equal(new[] { 2500f, 1500f }, top.Cast<Gamer>().Select(g => g.Score));
		Assert.All(top.Cast<Gamer>(), g => Assert.Equal("pilot", g.Name));
		Assert.Equal(2500f, ScoreAction.ParseMyTopScore(Done(ScoreAction.GetMyTopScore(level)).data).Score);

		Assert.True(JSON.Parse(Done(ScoreAction.Update(gamerId, 3000, "win")).data).Success);
		// After its record is updated to 3000, that gamer heads the list.
		Assert.Equal(3000f, ((Gamer)ScoreAction.ParseGamers(Done(ScoreAction.GetTop10(level)).data)[0]).Score);

		GameLeader leader = ScoreAction.ParseGameLeaders(Done(ScoreAction.GetGameLeaders())).Cast<GameLeader>().Single(l => l.User.Name == "pilot");
		// The leader sums the latest scores: before the update 1500 + 2500 = 4000, and after it
		// 2500 + 3000 = 5500; the single "win" result makes WinSum 1.
		Assert.Equal(5500f, leader.ScoreSum);
		Assert.Equal(1, leader.WinSum);
	}

	static long[] Members(WWW www)
	{
		JSON json = JSON.Parse(Done(www).data);
		Assert.True(json.Success);
		// Each chat reply's result is an array of user ids, read here as longs.
		return ((JsonArray)json.Result).Cast<object>().Select(m => (long)(JsonNumber)m).ToArray();
	}

	[Fact]
	public void ChatJoinsTheGameChatAndAChannelAndRemovesTheUser()
	{
		SignIn("pilot", "skyward");
		// Pilot, user 1, is the only member of game chat 12 and of channel 2, and removing that
		// user from 12 leaves it empty.
		Assert.Equal(new long[] { 1 }, Members(ChatManager.JoinGameChat(12)));
		Assert.Equal(new long[] { 1 }, Members(ChatManager.JoinChannel(2, SolraLio.User.Id)));
		Assert.Equal(new long[0], Members(ChatManager.RemoveUser(SolraLio.User.Id, 12)));
	}

	[Fact]
	public void LanguageIsSavedThenLoadedBack()
	{
		SignIn("gunner", "flak1234");
		Assert.Equal(UserSetting.CommonLanguage.French, UserSetting.ParseSaveLanguage(Done(UserSetting.SaveLanguage(UserSetting.CommonLanguage.French))));
		// Resetting Language locally shows that ParseLoadLanguage sets it from the portal's reply
		// and does not keep the local value.
		UserSetting.Language = UserSetting.CommonLanguage.English;
		Assert.Equal(UserSetting.CommonLanguage.French, UserSetting.ParseLoadLanguage(Done(UserSetting.LoadLanguage())));
		Assert.Equal(UserSetting.CommonLanguage.French, UserSetting.Language);
	}

	// The requests of Achievements.Achieve: a session id from the portal, then the post that carries it.
	[Fact]
	public void AchievementIsPostedWithTheSessionIdFromThePortal()
	{
		SignIn("pilot", "skyward");
		SecureWWW req = new SecureWWW(SolraLio.Setting.BasePath, "systemSetting/getSessionId.do");
		string session = req.ParseSession(Done(req.GetAchievementSessionId(SolraLio.User.Id)));
		Assert.False(string.IsNullOrEmpty(session));

		req.SetUrl(SolraLio.Setting.BasePath, "game/achieveTest.do");
		req.AddField("userId", SolraLio.User.Id);
		req.AddField("gameId", MelbeTix.GameConfig.GameSetting.GameId);
		req.AddField("sessionId", session);
		req.AddField("achievementName", "FirstFlight");
		// SessionlessSend posts the added fields, and the portal echoes the achievement name back
		// as achvName.
		JSON wrapper = JSON.Parse(Done(req.SessionlessSend()).data);
		Assert.True(wrapper.Success);
		Assert.Equal("FirstFlight", ((IDictionary)wrapper.Result)["achvName"]);

		// Through Achievements: a success whose result is no dictionary (the session path answers a
		// string) leaves later unlocks free to go through, and their popup shows for its time.
		Achievements achievements = new GameObject("Achievements").AddComponent<Achievements>();
		achievements.gameId = MelbeTix.GameConfig.GameSetting.GameId;
		achievements.popups = new[] { new Achievements.Popup { achievementName = "FirstFlight" } };
		achievements.url = "systemSetting/getSessionId.do";
		// Console output is captured so the test can wait for the line the first unlock logs, and
		// the finally block restores it for later tests.
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try {
			Achievements.Unlock("FirstFlight");
			PlayerStartTests.Until(() => log.ToString().Contains("Strange achievement response") || log.ToString().Contains("Exception"));
		}
		finally {
			Console.SetOut(console);
		}
		// Pointing the component at the achievement path lets the second unlock get a dictionary
		// result.
		achievements.url = "game/achieveTest.do";
		Achievements.Unlock("FirstFlight");
		PlayerStartTests.Until(() => achievements.enabled);
		// The component is enabled while the popup shows; after six engine steps its time has run
		// out and it is disabled again.
		EngineHost.Step(6);
		Assert.False(achievements.enabled);
	}
}
