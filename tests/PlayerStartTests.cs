using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PlayerStartTests
{
	// The repository root, which holds Assets/.
	public static readonly string Root = FindRoot();

	static string FindRoot()
	{
		string dir = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "Assets")))
			dir = Path.GetDirectoryName(dir);
		return dir;
	}

	// Fresh engine state with the repo's Assets and the given (else a new) PlayerPrefs file.
	public static void Fresh(string prefs = null)
	{
		EngineHost.Reset();
		EngineHost.PlayerPrefsPath = prefs ?? Path.GetTempFileName();
		EngineHost.DataPath = Path.Combine(Root, "Assets");
	}

	// Starts the Player's first scene with fresh engine state.
	public static void StartPlayer()
	{
		Fresh();
		Player.Scenes.Register();
		EngineHost.LoadFirstScene(Player.Scenes.First);
	}

	// Runs frames in real time until the condition holds (network replies arrive in real time).
	public static void Until(Func<bool> done)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!done() && clock.Elapsed.TotalSeconds < 20) {
			EngineHost.Frame();
			Thread.Sleep(2);
		}
		Assert.True(done());
	}

	[Fact]
	public void BootShowsUpsellThenLiteVersionOpensMainMenu()
	{
		StartPlayer();
		Until(() => Application.loadedLevelName == "upsellScreen");
		EngineHost.Step(3);
		Assert.Contains("> or continue to the lite version <", EngineHost.Command("screen"));

		EngineHost.Command("click > or continue to the lite version <");
		EngineHost.Step(1);
		Assert.Equal("menu", Application.loadedLevelName);
		Assert.True(MideRex.PlayDemo);
		EngineHost.Frame();
		string menu = EngineHost.Command("screen");
		Assert.Contains("SinglePlayer", menu);
		Assert.Contains("Options", menu);

		EngineHost.Command("click Nothing Like This");
		EngineHost.Step(1);
		Assert.Equal("menu", Application.loadedLevelName);
		Assert.Equal(menu, EngineHost.Command("screen"));
	}
}
