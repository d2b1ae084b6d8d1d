using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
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

	// Runs a job of the scene's objects as a coroutine of the given one, to its end.
	static void Run(MonoBehaviour host, IEnumerator job)
	{
		bool[] over = new bool[1];
		host.StartCoroutine(Then(host, job, over));
		PlayerStartTests.Until(() => over[0]);
	}

	static IEnumerator Then(MonoBehaviour host, IEnumerator job, bool[] over)
	{
		yield return host.StartCoroutine(job);
		over[0] = true;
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

		// Icons asked for only some of the stored items: the loader ends once those are loaded.
		inventory.StartCoroutine(inventory.BeginLoadingIcons());
		inventory.LoadIconFor(inventory.GetLoadedItem(1001));
		PlayerStartTests.Until(() => !inventory.isLoadingIcons);
		// An item sent without a theme joins its type.
		inventory.AddItem(new Item { id = 1004, name = "Grey hull paint", type = "paint" });
		Assert.Equal(1004, inventory.GetLoadedItem(1004).id);
		// The theme search with the component's own paths.
		ResourceIO io = new GameObject("Items").AddComponent<ResourceIO>();
		ArrayList themed = new ArrayList();
		Run(io, io.GetItem(SearchCriteria.itemTheme, "paint", "blue", 10, PurchaseStatus.all, themed));
		Assert.Equal(new[] { 1002 }, themed.Cast<Item>().Select(i => i.id));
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

		// Two new copies of the item placed where the decimal separator is a comma: both are kept
		// and stored where they stand.
		InventoryObjectStorage objects = Find<InventoryObjectStorage>();
		InventoryObject first = inventory.CreateItemInstance(inventory.GetLoadedItem(1001)), second = inventory.CreateItemInstance(inventory.GetLoadedItem(1001));
		first.position = new Vector3(0.25f, 0, 1);
		second.position = new Vector3(2.5f, 0, -0.5f);
		CultureInfo culture = CultureInfo.CurrentCulture;
		try {
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			objects.StartCoroutine(objects.SaveEntry(first));
			objects.StartCoroutine(objects.SaveEntry(second));
			Assert.Equal(3, objects.AllEntries().Count);
		}
		finally {
			CultureInfo.CurrentCulture = culture;
		}
		PlayerStartTests.Until(() => first.instanceId != -1 && second.instanceId != -1);
		objects.ClearAll();
		Run(objects, objects.LoadInventoryObjectStorage());
		// The two saves run side by side, so the portal may store either first.
		Assert.Equal(new[] { first.position, new Vector3(1.5f, 0, -2), second.position }, objects.AllEntries().Select(o => o.position).OrderBy(p => p.x));

		// A property value with a space, an ampersand and an equals sign comes back as saved.
		ResourceIO io = Find<ResourceIO>();
		Hashtable motto = new Hashtable();
		motto["motto"] = "fair & square = win";
		Run(io, io.SaveItemProperties(701, motto));
		Hashtable loaded = new Hashtable();
		Run(io, io.LoadItemProperty(701, "motto", loaded));
		Assert.Equal("fair & square = win", loaded["motto"]);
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
	public void LevelMusicPlaysTheTrackAskedForAfterAStopOrDuringASequence()
	{
		ToLevel("night");
		AudioSource music = Find<MusicManager>().GetComponent<AudioSource>();
		EngineHost.Step(2);
		Assert.Equal("flight", music.clip.name);
		// Asked for again while it fades out, the track plays on at full volume.
		MusicManager.Stop();
		EngineHost.Step(0.2f);
		MusicManager.Play("flight");
		EngineHost.Step(2);
		Assert.True(music.isPlaying);
		Assert.Equal(1f, music.volume, 3);
		// A track asked for while a sequence plays its first clip is not replaced by the next one.
		MusicManager.PlaySequence(new int[] { 1, 2 });
		EngineHost.Step(2);
		Assert.Equal("survived", music.clip.name);
		MusicManager.Play("flight");
		EngineHost.Step(31);
		Assert.Equal("flight", music.clip.name);
		Assert.True(music.isPlaying);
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

	// An avatar's parts as the combiner joins them: a part without bone weights before a skinned one.
	[Fact]
	public void CombinedPartsKeepEachVertexsBoneWeights()
	{
		PlayerStartTests.Fresh();
		MeshCombineUtility2.MeshInstance[] parts = new MeshCombineUtility2.MeshInstance[2];
		parts[0].mesh = Player.ExtraScenes.Box(1f);
		parts[1].mesh = Player.ExtraScenes.Box(1f);
		BoneWeight[] weights = new BoneWeight[8];
		for (int i = 0; i < 8; i++) {
			weights[i].boneIndex0 = 3;
			weights[i].weight0 = 1f;
		}
		parts[1].mesh.boneWeights = weights;
		parts[0].transform = parts[1].transform = Matrix4x4.identity;
		BoneWeight[] combined = MeshCombineUtility2.Combine(parts, false).boneWeights;
		Assert.Equal(16, combined.Length);
		Assert.Equal(new[] { 0f, 1f }, new[] { combined[7].weight0, combined[8].weight0 });
		Assert.Equal(3, combined[15].boneIndex0);
	}

	// A remote crewman's transform on the ship, before the first sample comes.
	[Fact]
	public void InterpolatedChildStaysWhereItStands()
	{
		PlayerStartTests.Fresh();
		Transform ship = new GameObject("Ship").transform;
		ship.position = new Vector3(0, 10, 0);
		ship.rotation = Quaternion.Euler(0, 90, 0);
		Transform crewman = new GameObject("RemotePlayer").transform;
		crewman.parent = ship;
		crewman.localPosition = new Vector3(1, 0, 0);
		crewman.localRotation = Quaternion.identity;
		InterpolatedTransform lerp = new InterpolatedTransform(crewman, 10);
		lerp.Update();
		Assert.True(Vector3.Distance(new Vector3(1, 0, 0), crewman.localPosition) < 0.001f);
		Assert.True(Vector3.Distance(Vector3.forward, crewman.localRotation * Vector3.forward) < 0.001f);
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
