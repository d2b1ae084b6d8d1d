using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Portal;
using UnityEngine;
using Xunit;

/// <summary>
/// The menu's jobs, each through the Player program driven by its scripted input: every run is its
/// own process, so it starts as the game does, with the PlayerPrefs file of the test kept from run
/// to run. The portal stand-in runs in this process, reached through http_proxy.
/// </summary>
public class MenuTests : IDisposable
{
	/// <summary>
	/// A whole input line: the click on the upsell's link to the lite version.
	/// </summary>
	const string Lite = "click > or continue to the lite version <";
	/// <summary>
	/// The line the Player prints when it opens the store page; several tests wait for it.
	/// </summary>
	const string Store = "OpenURL: http://gameportal.example/store/";
	static readonly string root = PlayerStartTests.Root;
	/// <summary>
	/// The value this process had before the tests, put back in Dispose.
	/// </summary>
	readonly string proxy = Environment.GetEnvironmentVariable("http_proxy");
	/// <summary>
	/// A new name for each test instance, so no two tests share a prefs file.
	/// </summary>
	readonly string prefs = Path.Combine(Path.GetTempPath(), "menu-tests-" + Guid.NewGuid().ToString("N") + ".prefs");
	WebApplication portal;
	/// <summary>
	/// Starts with port 0 and is replaced by the bound address after the first start, so a restart
	/// comes back on the same port and a running Player still reaches it.
	/// </summary>
	string url = "http://127.0.0.1:0";

	public MenuTests()
	{
		StartPortal();
	}

	public void Dispose()
	{
		StopPortal();
		Environment.SetEnvironmentVariable("http_proxy", proxy);
		File.Delete(prefs);
	}

	// Starts the portal stand-in (again on the same port after a stop: its sessions are gone).
	void StartPortal(params string[] args)
	{
		// Extra arguments follow the address, as with --data for a changed data file.
		portal = PortalApp.Build(new[] { "--urls", url }.Concat(args).ToArray());
		portal.StartAsync().Wait();
		url = portal.Urls.First();
	}

	void StopPortal()
	{
		// The null check makes a second stop, as in Dispose after a test that stopped the portal,
		// harmless.
		if (portal != null)
			portal.StopAsync().Wait();
		portal = null;
	}

	// A campaign saved in slot 0 of the test's PlayerPrefs, as the game saves it.
	void SavedCampaign(string unlocked, string upgrades)
	{
		EngineHost.PlayerPrefsPath = prefs;
		// upgrades is appended after the initial Gatling entry, so it must be empty or begin with
		// a comma; unlocked is the inside of the unlocked array.
		PlayerPrefs.SetString("IcarusShipData_0", "{\"selectedGuns\":{\"clearskies\":{\"ForeLeft\":\"Gatling\",\"ForeRight\":\"Gatling\",\"AftLeft\":\"Gatling\",\"AftRight\":\"Gatling\"}}," +
			"\"upgrades\":[{\"name\":\"initial\",\"type\":\"Gun\",\"gun\":\"Gatling\",\"count\":4}" + upgrades + "],\"unlocked\":[" + unlocked + "],\"tipsViewed\":[],\"cargoPercent\":{}}");
		PlayerPrefs.Save();
	}

	/// <summary>
	/// One run of the Player: lines go to its input, what it prints is read back in stretches.
	/// </summary>
	sealed class Run : IDisposable
	{
		const string EndOfScreen = "end-of-screen";
		readonly Process process;
		readonly StringBuilder output = new StringBuilder();
		/// <summary>
		/// The index in output up to which Until has already consumed text.
		/// </summary>
		int read;

		public Run(string prefs, string portalUrl, string distribution = null)
		{
			// Runs the Player from the test's own output folder, with the shared root as working
			// folder.
			ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\"");
			info.WorkingDirectory = root;
			info.RedirectStandardInput = info.RedirectStandardOutput = true;
			info.UseShellExecute = false;
			info.Environment["UNITY_DATA_PATH"] = Path.Combine(root, "Assets");
			info.Environment["UNITY_PLAYERPREFS"] = prefs;
			info.Environment["http_proxy"] = portalUrl;
			if (distribution != null)
				info.Environment["PLAYER_DISTRIBUTION"] = distribution;
			process = Process.Start(info);
			// The handler runs on another thread, hence the lock around every touch of output.
			process.OutputDataReceived += (s, e) => { lock (output) output.Append(e.Data).Append('\n'); };
			process.BeginOutputReadLine();
		}

		public void Send(params string[] lines)
		{
			foreach (string line in lines)
				process.StandardInput.WriteLine(line);
			process.StandardInput.Flush();
		}

		// Waits until what was printed since the last look holds the text; hands back that stretch.
		public string Until(string text)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (clock.Elapsed.TotalSeconds < 30) {
				lock (output) {
					// The search starts at read, so text printed once satisfies only one Until.
					// Example: read 10 and a five-letter match at 40 give back the 35 characters
					// from 10 to 45 and set read to 45.
					int at = output.ToString().IndexOf(text, read, StringComparison.Ordinal);
					if (at >= 0) {
						string stretch = output.ToString(read, at + text.Length - read);
						read = at + text.Length;
						return stretch;
					}
				}
				Thread.Sleep(10);
			}
			// After 30 seconds the test fails with the unread output; Assert.Fail throws, so the
			// return below is never reached.
			lock (output) Assert.Fail("no \"" + text + "\" in:\n" + output.ToString(read, output.Length - read));
			return null;
		}

		// Waits for the upsell scene (the config request before it takes real time), then for its fade.
		public void AtUpsell()
		{
			Until("scene: upsellScreen");
			// The fade is waited out inside the Player by the wait command.
			Send("wait 2");
		}

		// The controls of the last frame, as `screen` lists them (the unknown line after it marks the end).
		public string Screen()
		{
			Send("screen", EndOfScreen);
			// The Player answers the marker line with an unknown command message, so the stretch
			// up to it is exactly the screen listing.
			return Until("unknown command: " + EndOfScreen);
		}

		public bool Exited(int ms)
		{
			return process.WaitForExit(ms);
		}

		// Ends the input, so the run quits (and writes its PlayerPrefs); hands back all it printed.
		public string End()
		{
			// The process may already have quit, as after a Quit click, and closing its input can
			// then throw.
			try { process.StandardInput.Close(); }
			catch (IOException) { }
			if (!process.WaitForExit(30000))
				process.Kill();
			// The wait without a limit also lets the asynchronous output reading finish, so the
			// text returned below is complete.
			process.WaitForExit();
			lock (output) return output.ToString();
		}

		public void Dispose()
		{
			End();
		}
	}

	[Fact]
	public void SignInRefusesAWrongPasswordThenSignsInByItselfOfflineAndOutAfterAnInvalidSession()
	{
		// Once signed in, later runs are driven without waiting for the upsell scene.
		using (Run run = new Run(prefs, url, "login")) {
			run.AtUpsell();
			run.Send(Lite, "wait 1", "type 1 pilot", "type 2 wrong", "wait 0.2", "click Login", "wait 1");
			Assert.Contains("Label\tUsername and password combination not found.\t\tStatusText", run.Screen());
			run.Send("type 2 skyward", "wait 0.2", "click Login", "wait 1");
			Assert.Contains("Label\tWelcome, pilot\t\tLoginWelcome", run.Screen());
		}

		// With the portal down the next run still signs in from what it saved, marked offline, and
		// multiplayer is disabled.
		StopPortal();
		using (Run run = new Run(prefs, url, "login")) {
			run.Send("wait 3");
			string menu = run.Screen();
			Assert.Contains("Label\tWelcome, pilot (offline)\t\tLoginWelcome", menu);
			Assert.Contains("Button\t\t\tMultiPlayer\tdisabled", menu);
		}

		StartPortal();
		using (Run run = new Run(prefs, url, "login")) {
			run.Send("wait 3");
			Assert.Contains("Label\tWelcome, pilot\t\tLoginWelcome", run.Screen());
			// Restarting the portal under the running Player drops its session, so the next server
			// call reports an invalid session and signs it out.
			StopPortal();
			StartPortal();
			run.Send("click MultiPlayer", "wait 1");
			run.Until("invalid session");
			Assert.Contains("Button\tLogin\t\tLoginButton\tdisabled", run.Screen());
		}

		// Logged out: the next start signs in no more, the name stays in the form.
		using (Run run = new Run(prefs, url, "login")) {
			run.AtUpsell();
			run.Send(Lite, "wait 1");
			string form = run.Screen();
			Assert.Contains("TextField\tpilot\t\tLoginTextBox", form);
			Assert.DoesNotContain("Welcome, pilot", form);
		}
	}

	[Fact]
	public void LoginWithAnEmptyNameIsNotSentAndPlayDemoClosesTheForm()
	{
		using (Run run = new Run(prefs, url, "login")) {
			run.AtUpsell();
			// Only the password is typed; neither the button nor Return may send anything while
			// the name is empty.
			run.Send(Lite, "wait 1", "type 2 skyward", "wait 0.2", "click Login", "key Return", "wait 0.5");
			Assert.Contains("Button\tLogin\t\tLoginButton\tdisabled", run.Screen());
			run.Send("click Play Demo", "wait 0.5");
			string menu = run.Screen();
			Assert.Contains("Label\tWelcome, Guest\t\tLoginWelcome", menu);
			Assert.Contains("Button\t\t\tBuyNow", menu);
			// The run's whole output must never show the login request path.
			Assert.DoesNotContain("standaloneLogin.do", run.End());
		}
	}

	[Fact]
	public void SerialStageSendsAReminderRefusesAnUnknownCodeAndActivatesAKnownOne()
	{
		using (Run run = new Run(prefs, url)) {
			run.AtUpsell();
			run.Send("click BoughtButton", "wait 1", "click I forgot this", "wait 0.2", "type 1 pilot@example.com", "wait 0.2", "click Send Reminder", "wait 1");
			Assert.Contains("Your serial code has been sent to pilot@example.com", run.Screen());
			// The wrong code is only refused after the whole form, sign-in fields included, is
			// finished.
			run.Send("click Back", "wait 0.2", "type 1 NOPE-0000", "wait 0.2", "click GrayButton", "wait 0.2", "type 1 pilot", "type 2 skyward", "wait 0.2", "click Finish", "wait 1");
			Assert.Contains("'NOPE-0000' is not a valid serial code", run.Screen());
			run.Send("click Back", "wait 0.2", "type 1 TEST-0001-AAAA", "wait 0.2", "click GrayButton", "wait 0.2", "click Finish", "wait 1.5");
			Assert.Contains("Label\tWelcome, pilot\t\tLoginWelcome", run.Screen());
		}
	}

	[Fact]
	public void UnpaidLicenceKeepsTheDemoLevelSetUntilThePurchase()
	{
		SavedCampaign("\"clearskies\",\"gathering\",\"broadsides\"", "");
		// Three levels are unlocked in the saved campaign, yet the unpaid licence keeps the Breach
		// button locked.
		using (Run run = new Run(prefs, url, "login")) {
			run.AtUpsell();
			run.Send(Lite, "wait 1", "type 1 pilot", "type 2 skyward", "wait 0.2", "click Login", "wait 1.5");
			string menu = run.Screen();
			Assert.Contains("Label\t\t\tBreachLock", menu);
			run.Send("click BuyNow", "click SinglePlayer", "wait 3");
			run.Until(Store);
			string map = run.Screen();
			Assert.Contains("Label\tFull Version\t\tLockedLevel", map);
			Assert.Contains("Button\t\tgathering\tnone", map);
			// The map shows the unlocked gathering level as a button but not wastes, and a click
			// on wastes must not open the customizer.
			Assert.DoesNotContain("Button\t\twastes\tnone", map);
			run.Send("click wastes", "wait 1");
			Assert.DoesNotContain("EQUIP YOUR SHIP", run.Screen());
		}

		((PortalState)portal.Services.GetService(typeof(PortalState))).RecordPurchaseForTest(1, 1);
		// Runs after a purchase is recorded straight into the running portal's state; this run
		// signs in by itself and finds Breach unlocked.
		using (Run run = new Run(prefs, url, "login")) {
			run.Send("wait 3");
			string menu = run.Screen();
			Assert.Contains("Button\t\t\tBreach", menu);
			Assert.DoesNotContain("BuyNow", menu);
		}
	}

	[Fact]
	public void BoughtShowsTheSerialPopupOverTheMenuAndAnActivationStaysUnpaid()
	{
		SavedCampaign("\"clearskies\",\"gathering\",\"broadsides\"", "");
		using (Run run = new Run(prefs, url)) {
			run.AtUpsell();
			run.Send("click BoughtButton", "wait 1", "click Breach", "wait 1");
			string popup = run.Screen();
			// The serial popup covers the menu, so the click on Breach finds no enabled control.
			Assert.Contains("click: no enabled control Breach", popup);
			Assert.Contains("Enter your Serial Code", popup);
			run.Send("type 1 TEST-0001-AAAA", "wait 0.2", "click GrayButton", "wait 0.2", "type 1 pilot", "type 2 skyward", "wait 0.2", "click Finish", "wait 1.5");
			string menu = run.Screen();
			// Activating a serial code signs in but leaves the licence unpaid: the lock and BuyNow
			// stay.
			Assert.Contains("Label\t\t\tBreachLock", menu);
			Assert.Contains("Button\t\t\tBuyNow", menu);
		}
	}

	[Fact]
	public void UpsellBuysInTheStoreOrGoesOnToTheLiteVersion()
	{
		using (Run run = new Run(prefs, url)) {
			run.AtUpsell();
			run.Send("click BuyButton", "wait 0.5", Lite, "wait 1");
			// The store line must come before the menu scene starts, since only that stretch is
			// searched.
			Assert.Contains(Store, run.Until("scene: menu"));
			string menu = run.Screen();
			Assert.Contains("Label\tWelcome, Guest\t\tLoginWelcome", menu);
			Assert.Contains("Button\t\t\tBuyNow", menu);
			Assert.DoesNotContain("Enter your Serial Code", menu);
		}
	}

	[Fact]
	public void AnOutOfDateBuildOffersTheDownloadAndKeepsMultiplayerDisabled()
	{
		using (Run run = new Run(prefs, url)) {
			run.AtUpsell();
			run.Send(Lite, "wait 1.5");
			string menu = run.Screen();
			// The newline right after MultiPlayer shows the button has no disabled field.
			Assert.Contains("Button\t\t\tMultiPlayer\n", menu);
			Assert.DoesNotContain("A new version is available", menu);
		}

		StopPortal();
		JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
		// Copies the portal's data with a higher full version number, so the running build counts
		// as out of date.
		data["fullVersionNumber"] = 2.0;
		string newer = prefs + ".json";
		File.WriteAllText(newer, data.ToJsonString());
		StartPortal("--data", newer);
		using (Run run = new Run(prefs, url)) {
			run.AtUpsell();
			run.Send(Lite, "wait 1.5");
			string menu = run.Screen();
			Assert.Contains("A new version is available", menu);
			Assert.Contains("Button\t\t\tMultiPlayer\tdisabled", menu);
			run.Send("click Download", "wait 0.5");
			// Download opens the store and hides the notice, while multiplayer stays disabled.
			run.Until(Store);
			menu = run.Screen();
			Assert.DoesNotContain("A new version is available", menu);
			Assert.Contains("Button\t\t\tMultiPlayer\tdisabled", menu);
		}
		File.Delete(newer);
	}

	[Fact]
	public void MainMenuFliesToTheMapOpensOptionsAndCreditsAndQuits()
	{
		using (Run run = new Run(prefs, url)) {
			run.AtUpsell();
			run.Send(Lite, "wait 1", "click SinglePlayer", "wait 1");
			// One second after the click the map is not up yet; two seconds more and it is.
			Assert.DoesNotContain("Select A Route", run.Screen());
			run.Send("wait 2");
			Assert.Contains("Select A Route", run.Screen());
			run.Send("click Back to Main Menu", "wait 2", "click Options", "wait 0.3");
			Assert.Contains("Label\tOptions\t\tOptionsTitle", run.Screen());
			run.Send("click Cancel", "wait 0.3", "click Credits", "wait 0.2");
			string credits = run.Screen();
			Assert.Contains("Button\t\t\tlabel", credits);
			Assert.DoesNotContain("OptionsTitle", credits);
			run.Send("click label", "wait 0.2");
			// Clicking the credits label closes the credits.
			Assert.DoesNotContain("Button\t\t\tlabel", run.Screen());
			run.Send("click Exit", "wait 0.5");
			Assert.Contains("Are you sure you want to quit?", run.Screen());
			run.Send("click Quit");
			// Quit ends the process by itself; Dispose then finds its input already gone.
			Assert.True(run.Exited(5000));
		}
	}

	[Fact]
	public void CampaignsAreAddedSelectedDeletedAndKeptForTheNextRun()
	{
		using (Run run = new Run(prefs, url)) {
			run.AtUpsell();
			// Moving the pointer over the map makes the Difficulty label show the hovered level.
			run.Send(Lite, "wait 1", "click SinglePlayer", "wait 3", "mouse 330 370", "wait 0.2");
			string map = run.Screen();
			Assert.Contains("Button\t\tclearskies\tnone", map);
			Assert.DoesNotContain("Button\t\tsunset\tnone", map);
			Assert.Contains("Label\tClear Skies (Medium)\t\tDifficulty", map);
			run.Send("click + Add A Campaign", "wait 0.2", "click + Add A Campaign", "wait 0.2");
			map = run.Screen();
			Assert.Contains("Button\tCampaign 3\t\tMapCurrentCampaignTxt", map);
			// With three campaigns the add button is gone; after a delete it comes back.
			Assert.DoesNotContain("+ Add A Campaign", map);
			// Campaign 1 is selected first, then the second X deletes Campaign 2 after the
			// confirmation.
			run.Send("click Campaign 1", "wait 0.2", "click X #2", "wait 0.2");
			Assert.Contains("Are you sure you want to delete?", run.Screen());
			run.Send("click Delete", "wait 0.2");
			map = run.Screen();
			Assert.Contains("Button\tCampaign 1\t\tMapCurrentCampaignTxt", map);
			Assert.DoesNotContain("Campaign 2", map);
			Assert.Contains("+ Add A Campaign", map);
		}

		using (Run run = new Run(prefs, url)) {
			run.AtUpsell();
			run.Send(Lite, "wait 1", "click SinglePlayer", "wait 3");
			string map = run.Screen();
			Assert.Contains("Button\tCampaign 1\t\tMapCurrentCampaignTxt", map);
			// The next run keeps Campaign 1 current and Campaign 3 with its number, so numbers are
			// not reused on delete.
			Assert.Contains("Button\tCampaign 3\t\tMapCampaignTxt", map);
		}
	}

	// The inventory's counts in the customizer's screen, gun by gun.
	static string Counts(string screen)
	{
		// Takes the second tab field of each quantity line, so a line such as Label, x2, empty,
		// CustomizerQuantity gives x2.
		return string.Join(" ", screen.Split('\n').Where(l => l.EndsWith("\tCustomizerQuantity")).Select(l => l.Split('\t')[1]));
	}

	[Fact]
	public void CustomizerMountsADraggedGunAndStartLevelSavesTheLoadout()
	{
		SavedCampaign("\"clearskies\",\"sunset\"", ",{\"name\":\"clearskies\",\"type\":\"Gun\",\"gun\":\"Cannon\",\"count\":2},{\"name\":\"sunset\",\"type\":\"Armor\",\"gun\":\"None\",\"count\":1}");
		using (Run run = new Run(prefs, url)) {
			run.AtUpsell();
			// The route is opened and left once before it is opened again from the map.
			run.Send(Lite, "wait 1", "click SinglePlayer", "wait 3", "click night", "wait 1", "click Back to Map", "wait 1.5");
			Assert.Contains("Select A Route", run.Screen());
			run.Send("click night", "wait 1");
			string customizer = run.Screen();
			// Gatling x0 (the four are mounted), Cannon x2, one armour level of three.
			Assert.Equal("x0 x2 x0 x0 x0 x0 x0 x0", Counts(customizer));
			Assert.Contains("Box\t\t\tArmorUnlocked\nBox\t\t\tArmorLocked\nBox\t\t\tArmorLocked\n", customizer);
			// The inventory's second gun (Cannon) onto the fore-left mount.
			run.Send("mouse 96 32", "press", "mouse 200 100", "mouse 358 230", "release", "wait 0.2");
			// One Gatling goes back to the inventory and one Cannon is used.
			Assert.Equal("x1 x1 x0 x0 x0 x0 x0 x0", Counts(run.Screen()));
			run.Send("click Start Level", "wait 2.5");
			Assert.Contains("Label\tClick to continue\t\tSplashContinue", run.Screen());
			// Ended here so the run writes its PlayerPrefs before the file is read below; the End
			// in Dispose then finds the process gone.
			run.End();
		}
		EngineHost.PlayerPrefsPath = prefs;
		Assert.Contains("\"night\":{\"ForeLeft\":\"Cannon\",\"ForeRight\":\"Gatling\",\"AftLeft\":\"Gatling\",\"AftRight\":\"Gatling\"}", PlayerPrefs.GetString("IcarusShipData_0"));
	}

	[Fact]
	public void LevelLaunchFadesInTheSplashAndAClickLoadsTheLevel()
	{
		using (Run run = new Run(prefs, url)) {
			run.AtUpsell();
			run.Send(Lite, "wait 1", "click SinglePlayer", "wait 3", "click clearskies", "wait 1");
			Assert.DoesNotContain("Click to continue", run.Screen());
			run.Send("wait 1.5");
			Assert.Contains("Label\tClick to continue\t\tSplashContinue", run.Screen());
			run.Send("click label");
			run.Until("scene: clearskies");
		}
	}

	[Fact]
	public void OptionsAskAboutUnsavedChangesAndComeBackOnTheNextRun()
	{
		using (Run run = new Run(prefs, url)) {
			run.AtUpsell();
			// Changes both sliders, the resolution, the quality, and two toggles, then leaves
			// without saving, which makes the window ask.
			run.Send(Lite, "wait 1", "click Options", "wait 0.3", "type 1 0.25", "type 2 0.5", "click 1024x768", "wait 0.2", "click 1280x720", "click mid", "click toggle #2", "click toggle #3", "wait 0.2", "click Back to Main Menu", "wait 0.5");
			Assert.Contains("Apply unsaved changes?", run.Screen());
			run.Send("click Yes", "wait 0.5");
			Assert.Contains("Window\t\t\tMainWindow", run.Screen());
		}

		using (Run run = new Run(prefs, url)) {
			run.AtUpsell();
			run.Send(Lite, "wait 1", "click Options", "wait 0.3");
			string options = run.Screen();
			Assert.Contains("Label\tMusic Volume\t\tOptionsLabel\nHorizontalSlider\t0.25", options);
			Assert.Contains("Label\tMaster Volume\t\tOptionsLabel\nHorizontalSlider\t0.5", options);
			Assert.Contains("Button\t1280x720\t\tResolutionLabel", options);
			// A change dropped with Cancel leaves the music volume as it was saved.
			run.Send("type 1 1", "wait 0.2", "click Cancel", "wait 0.3", "click Options", "wait 0.3");
			Assert.Contains("Label\tMusic Volume\t\tOptionsLabel\nHorizontalSlider\t0.25", run.Screen());
			// Inverted Y alone is a change that Save keeps.
			run.Send("click toggle #3", "wait 0.2", "click Save", "wait 0.3");
		}
		EngineHost.PlayerPrefsPath = prefs;
		// The default of -1 makes a missing key fail the check instead of passing as zero.
		Assert.Equal(0, PlayerPrefs.GetInt("HelpShowTips", -1));
		Assert.Equal(0, PlayerPrefs.GetInt("InvertY", -1));
		// The quality saved in the first run came back in the second, which saved it again.
		Assert.Equal(1, PlayerPrefs.GetInt("GraphicsQuality", -1));
	}

	// A window that draws two drop-downs in each pass, as the options and lobby windows draw one.
	class TwoDropDowns : MonoBehaviour
	{
		public DropDownData first = new DropDownData(901, 0, false), second = new DropDownData(902, 1, false);
		readonly GUIContent[] entries = { new GUIContent("first"), new GUIContent("second") };

		void OnGUI()
		{
			first = GUIExtension.DropDown(new Rect(0, 0, 100, 40), entries, first, "button", "button", "verticalscrollbar");
			second = GUIExtension.DropDown(new Rect(0, 100, 100, 40), entries, second, "button", "button", "verticalscrollbar");
		}
	}

	[Fact]
	public void AClickOutsideAnOpenDropDownClosesItBesideAnother()
	{
		EngineHost.Reset();
		new GameObject("Dropdown").AddComponent<Dropdown>();
		TwoDropDowns window = new GameObject("Window").AddComponent<TwoDropDowns>();
		EngineHost.Frame();
		EngineHost.Command("click first");
		EngineHost.Frame();
		// The click on the first drop-down takes one more frame to open it.
		Assert.True(window.first.activated);
		EngineHost.Command("mouse 500 500");
		EngineHost.Command("press");
		EngineHost.Frame();
		Assert.False(window.first.activated);
		// A press outside both drop-downs closes the open one and disables the shared Dropdown
		// instance.
		Assert.False(Dropdown.Instance.enabled);
	}
}
