using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MelbeTix;
using Microsoft.AspNetCore.Builder;
using Portal;
using UnityEngine;
using Xunit;

/// <summary>
/// The remaining jobs through the Player's own scenes: items and inventory against the portal
/// stand-in, the strings table, the OBJ export and the invite code.
/// </summary>
public class ExtrasTests : IDisposable
{
	readonly string proxy = Environment.GetEnvironmentVariable("http_proxy");
	readonly WebApplication portal;

	public ExtrasTests()
	{
		portal = PortalApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
		portal.StartAsync().Wait();
		Environment.SetEnvironmentVariable("http_proxy", portal.Urls.First());
	}

	public void Dispose()
	{
		portal.StopAsync().Wait();
		Environment.SetEnvironmentVariable("http_proxy", proxy);
	}

	static WWW Done(WWW www)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!www.isDone && clock.Elapsed.TotalSeconds < 10) Thread.Sleep(5);
		Assert.Null(www.error);
		return www;
	}

	// Fresh engine state with the repo's Assets, then the named scene; the sign-in (if any) is stored
	// in the PlayerPrefs as the login window stores it.
	static void Start(string scene, string user, string password)
	{
		PlayerStartTests.Fresh();
		// The boot's config, which also makes the user a guest again.
		SolraLio.Init(Done(SolraLio.Load()).data);
		if (user != null)
			Assert.True(AccountManager.IsLoginSuccess(Done(AccountManager.Login(user, password))));
		Player.Scenes.Register();
		EngineHost.LoadFirstScene(scene);
	}

	static T Find<T>() where T : UnityEngine.Object
	{
		return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
	}

	[Fact]
	public void GuestSeesTheCatalogueWithIcons()
	{
		Start("inventory", null, null);
		PlayerStartTests.Until(() => Find<Player.ItemsPanel>() != null && Find<Player.ItemsPanel>().done);
		Player.ItemsPanel panel = Find<Player.ItemsPanel>();
		Assert.Equal(new[] { "10 Hull paint 16", "11 Pennants 16" }, panel.categories.Cast<Item>().Select(c => c.categoryId + " " + c.categoryName + " " + c.itemIcon.width));
		Assert.Equal(new[] { "1001 False", "1002 False", "1003 False" }, panel.items.Cast<Item>().Select(i => i.id + " " + i.isPurchased));

		// A guest's inventory is the category's catalogue, each item under an entry of its own.
		InventoryStorage inventory = Find<InventoryStorage>();
		Assert.Equal(new[] { "1001 1 16", "1002 2 16" }, inventory.GetAllItems().Cast<Item>().Select(i => i.id + " " + inventory.GetItemEntry(i.id).id + " " + i.itemIcon.width));
		// Nothing of a guest's is stored on the portal.
		Assert.Equal(-1, panel.placed.instanceId);
		Assert.Empty(Find<InventoryObjectStorage>().AllEntries());
	}

	[Fact]
	public void SignedInUserOwnsPlacesAndRemovesItems()
	{
		Start("inventory", "pilot", "skyward");
		PlayerStartTests.Until(() => Find<Player.ItemsPanel>() != null && Find<Player.ItemsPanel>().done);
		Player.ItemsPanel panel = Find<Player.ItemsPanel>();
		Assert.Equal(new[] { "1001 True", "1002 False", "1003 True" }, panel.items.Cast<Item>().Select(i => i.id + " " + i.isPurchased));

		InventoryStorage inventory = Find<InventoryStorage>();
		Assert.Equal(new[] { "1001 501" }, inventory.GetAllItems().Cast<Item>().Select(i => i.id + " " + inventory.GetItemEntry(i.id).id));
		Assert.NotNull(inventory.GetLoadedItem(1001).itemIcon);

		// Saved with the id the portal gave it, moved, given a property, removed: the portal's list
		// read afterwards holds only the object placed before.
		Assert.Equal(702, panel.placed.instanceId);
		Assert.Equal(501, panel.placed.inventoryId);
		Assert.Equal("red", panel.props["color"]);
		InventoryObject left = Find<InventoryObjectStorage>().AllEntries().Single();
		Assert.Equal(701, left.instanceId);
		Assert.Equal(new Vector3(1.5f, 0, -2), left.position);
		Assert.True(ResourceStorage.IsAssetBundleLoaded("paint/red.unity3d"));
	}

	[Fact]
	public void StringsTableGivesItsTextsAndKeysForTheRest()
	{
		Start(Player.Scenes.First, null, null);
		EngineHost.Frame();
		Assert.True(Strings.IsString("gunSuperGatling"));
		Assert.Equal("Super Gatling", Strings.Get("gunSuperGatling"));
		Assert.False(Strings.IsString("gunNone"));
		Assert.Equal("gunNone", Strings.Get("gunNone"));
	}

	[Fact]
	public void InviteCodeAfterTheHashOfThePageAddressIsTheGameTheLobbyJoins()
	{
		EngineHost.AbsoluteURL = "http://gameportal.example//game#1503096108";
		try {
			Start("lobby", "pilot", "skyward");
			PlayerStartTests.Until(() => MultiplayerManager.instance != null && MultiplayerManager.instance.joinKey != null && MultiplayerManager.instance.joinKey != "");
			Assert.Equal("1503096108", InviteCodeHandler.inviteCode);
			Assert.Equal("1503096108", MultiplayerManager.instance.joinKey);
			Assert.Equal("lobby", Application.loadedLevelName);
		}
		finally {
			EngineHost.AbsoluteURL = "";
			InviteCodeHandler.inviteCode = "";
			if (MultiplayerManager.instance != null)
				MultiplayerManager.instance.events.Client.Disconnect();
		}
	}

	// The boot, the lite version, then the level as the map loads it.
	static void ToLevel(string level)
	{
		Start(Player.Scenes.First, null, null);
		PlayerStartTests.Until(() => Application.loadedLevelName == "upsellScreen");
		EngineHost.Step(3);
		EngineHost.Command("click > or continue to the lite version <");
		EngineHost.Step(1);
		Application.LoadLevel(level);
		EngineHost.Step(1);
	}

	[Fact]
	public void CloudletsFillTheVolumeAndBecomeTheRenderersQuads()
	{
		ToLevel("night");
		CloudVolume volume = Find<CloudVolume>();
		Mesh mesh = volume.GetComponent<MeshFilter>().mesh;
		Assert.Equal(40, volume.cloudlets.Length);
		Assert.Equal(160, mesh.vertexCount);
		Assert.Equal(240, mesh.triangles.Length);
		Assert.Equal(160, mesh.colors.Length);
		for (int i = 0; i < volume.cloudlets.Length; i++) {
			Cloudlet c = volume.cloudlets[i];
			Vector3 p = c.position;
			Assert.True(p.x * p.x / (300f * 300f) + p.y * p.y / (40f * 40f) + p.z * p.z / (200f * 200f) <= 1.0001f);
			Assert.InRange(c.size, 20f, 60f);
			Vector3 corner = p + Vector3.one * (c.size / 2), min = volume.cloudBounds.min, max = volume.cloudBounds.max;
			Assert.True(corner.x <= max.x + 0.001f && corner.y <= max.y + 0.001f && corner.z <= max.z + 0.001f && p.x >= min.x && p.y >= min.y && p.z >= min.z);
			// A square of the cloudlet's size centred on it (no camera has turned it yet).
			Vector3[] v = mesh.vertices;
			Assert.True(Vector3.Distance(p, (v[4 * i] + v[4 * i + 1] + v[4 * i + 2] + v[4 * i + 3]) / 4) < 0.001f);
			Assert.Equal(c.size, Vector3.Distance(v[4 * i], v[4 * i + 1]), 0.01f);
			Assert.Equal(c.size, Vector3.Distance(v[4 * i], v[4 * i + 2]), 0.01f);
		}
		Mesh layer = Find<CloudParticleRenderer>().GetComponent<MeshFilter>().mesh;
		Assert.Equal(4 * 30, layer.vertexCount);
	}

	[Fact]
	public void ABoltsTrailBecomesAStripFacingTheCamera()
	{
		ToLevel("night");
		Mesh mesh = MultiTrailRenderer.Renderers["mtr"].GetComponent<MeshFilter>().mesh;
		// The storm starts after ten seconds and strikes every few.
		for (int i = 0; i < 120 * 60 && !(UnityEngine.Object.FindObjectsOfType(typeof(Lightning)).Length == 1 && mesh.vertexCount >= 6); i++)
			EngineHost.Frame();
		int n = mesh.vertexCount;
		Assert.True(n >= 6 && n % 2 == 0);
		Assert.Equal(3 * (n - 2), mesh.triangles.Length);
		// The oldest sample is the narrowest, in the last colour; the newest the widest, in the first.
		Assert.Equal(0.5f, Vector3.Distance(mesh.vertices[0], mesh.vertices[1]), 3);
		Assert.Equal(4f, Vector3.Distance(mesh.vertices[n - 2], mesh.vertices[n - 1]), 3);
		Assert.Equal(1f, mesh.uv[0].x);
		Assert.Equal(0f, mesh.uv[n - 1].x);
		Assert.Equal(Color.clear, mesh.colors[0]);
		Assert.Equal(Color.white, mesh.colors[n - 1]);

		// A trail sampled by distance whose renderer is not there yet samples as it moves meanwhile.
		GameObject late = new GameObject("LateTrail");
		late.active = false;
		TrailBuilder lateTrail = late.AddComponent<TrailBuilder>();
		lateTrail.rendererId = "later";
		lateTrail.sampleByDistance = true;
		late.active = true;
		late.transform.position = new Vector3(0, 50, 50);
		EngineHost.Frame();
		Assert.Single(lateTrail.samples);
	}

	[Fact]
	public void ExportWritesTheMeshWhereItStands()
	{
		File.Delete("exported.obj");
		Start("export", null, null);
		EngineHost.Frame();
		string[] lines = File.ReadAllLines("exported.obj");
		File.Delete("exported.obj");
		// The box of edge 1 at (1, 2, 3).
		Assert.Equal("v 0.5 1.5 2.5", lines.First(l => l.StartsWith("v ")));
		Assert.Equal("v 1.5 2.5 3.5", lines.Last(l => l.StartsWith("v ")));
		Assert.Equal(8, lines.Count(l => l.StartsWith("vn ")));
		Assert.Equal(12, lines.Count(l => l.StartsWith("f ")));
		Assert.Equal("f 1/1/1 3/3/3 2/2/2", lines.First(l => l.StartsWith("f ")));
	}
}
