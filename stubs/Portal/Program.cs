// Stand-in for the game's web portal: config, sign-in, serial codes, store, scores, chat, language, achievements, items and inventory, in the reply formats that the MelbeTix client and the game parse.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

using MelbeTix;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using UnityEngine;

namespace Portal
{
	public class Account
	{
		public long Id { get; set; }
		public string Name { get; set; }
		public string Email { get; set; }
		public string Password { get; set; }
	}

	public class Item
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
	}

	// Inventory data (InventoryStorage, InventoryObjectStorage, ResourceIO): item categories, the
	// catalogue of their items, resource files, what each account owns and the owned items it has placed.
	public class Category
	{
		public int Id { get; set; }
		public string Type { get; set; }
		public string Name { get; set; }
		public int IconId { get; set; }
	}

	public class CatalogueItem
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
		public string Theme { get; set; }
		public int CategoryId { get; set; }
		public int IconId { get; set; }
		public int MaxAllow { get; set; }
		public string Description { get; set; }
		public List<int> Resources { get; set; }
	}

	public class Resource
	{
		public int Id { get; set; }
		public string Type { get; set; }
		public string FilePath { get; set; }
		public string Url { get; set; }
	}

	public class InventoryEntry
	{
		public int Id { get; set; }
		public long UserId { get; set; }
		public int ItemId { get; set; }
		public int PurchasedPrice { get; set; }
	}

	public class PlacedObject
	{
		public int Id { get; set; }
		public int InventoryId { get; set; }
		public double Px { get; set; }
		public double Py { get; set; }
		public double Pz { get; set; }
		public double Rx { get; set; }
		public double Ry { get; set; }
		public double Rz { get; set; }
	}

	// data.json: the stand-in's accounts, serial codes, items and current full version.
	public class PortalData
	{
		public List<Account> Accounts { get; set; }
		public List<string> SerialCodes { get; set; }
		public List<Item> Items { get; set; }
		public double FullVersionNumber { get; set; }
		public List<Category> Categories { get; set; }
		public List<CatalogueItem> Catalogue { get; set; }
		public List<Resource> Resources { get; set; }
		public List<InventoryEntry> Inventories { get; set; }
		public List<PlacedObject> InventoryObjects { get; set; }
	}

	class Score
	{
		public long Id, UserId;
		public int Level;
		public double Value;
		public string Result;
	}

	// What the portal keeps in memory while it runs; every handler locks it.
	public class PortalState
	{
		internal PortalData data;
		internal int eventTcp, eventUdp;
		internal Dictionary<string, Account> sessions = new Dictionary<string, Account>();
		internal Dictionary<string, string> tokens = new Dictionary<string, string>();
		internal HashSet<string> purchases = new HashSet<string>();
		internal List<Score> scores = new List<Score>();
		internal Dictionary<long, int> languages = new Dictionary<long, int>();
		internal Dictionary<string, List<long>> chats = new Dictionary<string, List<long>>();
		internal Dictionary<long, List<string>> achievements = new Dictionary<long, List<string>>();
		internal Dictionary<int, Dictionary<string, string>> itemProps = new Dictionary<int, Dictionary<string, string>>();

		// For tests only: nothing the game can reach calls this; the portal itself never records a purchase.
		public void RecordPurchaseForTest(long userId, int itemId)
		{
			lock (this) purchases.Add(userId + ":" + itemId);
		}
	}

	public static class PortalApp
	{
		static readonly JsonSerializerOptions readOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

		public static void Main(string[] args)
		{
			Build(args).Run();
		}

		// Arguments: --urls http://127.0.0.1:PORT, --eventTcp PORT, --eventUdp PORT, --data FILE (default data.json beside the program).
		public static WebApplication Build(string[] args)
		{
			WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
			builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
			if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5000");
			PortalState state = new PortalState();
			string dataFile = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
			state.data = JsonSerializer.Deserialize<PortalData>(File.ReadAllText(dataFile), readOptions);
			state.eventTcp = int.Parse(builder.Configuration["eventTcp"] ?? "5053");
			state.eventUdp = int.Parse(builder.Configuration["eventUdp"] ?? "5054");
			builder.Services.AddSingleton(state);
			WebApplication app = builder.Build();
			Map(app, state);
			return app;
		}

		static void Map(WebApplication app, PortalState st)
		{
			MapItems(app, st);

			app.MapGet("/systemSetting/initSolraLio.do", (HttpRequest req) =>
				Ok(new { user = new { id = -1, name = "", iconUrl = "" }, setting = Setting(req, st) }));

			app.MapPost("/home/standaloneLogin.do", async (HttpRequest req) => {
				JsonElement p = await Secure(req);
				string who = Field(p, "emailOrName"), password = Field(p, "password");
				lock (st)
				{
					Account a = st.data.Accounts.FirstOrDefault(x => (Same(x.Name, who) || Same(x.Email, who)) && x.Password == password);
					if (a == null) return Fail("Invalid user info");
					string session = Guid.NewGuid().ToString("N"), token = Guid.NewGuid().ToString("N");
					st.sessions[session] = a;
					st.tokens[session] = token;
					return Ok(Enc(SignedIn(req, st, a, session, token)));
				}
			});

			app.MapPost("/home/validateStandaloneSession.do", async (HttpRequest req) => {
				JsonElement secret;
				try { secret = (await Secure(req)).GetProperty("secret"); }
				catch (Exception) { return Fail("Invalid session"); }
				string session = Field(secret, "sessionId"), token;
				lock (st)
				{
					if (session == null || !st.tokens.TryGetValue(session, out token) || token != Field(secret, "password")) return Fail("Invalid session");
					return Ok(Enc(SignedIn(req, st, st.sessions[session], session, token)));
				}
			});

			app.MapPost("/systemSetting/activateSerialNumber.do", async (HttpRequest req) => {
				JsonElement p = await Secure(req);
				string code = Field(p, "serialCode"), name = Field(p, "userName");
				lock (st)
				{
					if (!st.data.SerialCodes.Contains(code)) return Fail("The serial code is not found!");
					Account a = st.data.Accounts.FirstOrDefault(x => Same(x.Name, name));
					if (Field(p, "password") != null)
					{
						if (a == null || a.Password != Field(p, "password")) return Fail("Invalid user info");
					}
					else
					{
						if (a != null || string.IsNullOrEmpty(name) || Field(p, "password1") != Field(p, "password2")) return Fail("Invalid user info");
						a = new Account { Id = st.data.Accounts.Max(x => x.Id) + 1, Name = name, Email = "", Password = Field(p, "password1") };
						st.data.Accounts.Add(a);
					}
					return Ok(true);
				}
			});

			app.MapPost("/systemSetting/resendSerialNumber.do", async (HttpRequest req) => {
				JsonElement p = await Secure(req);
				string email = Field(p, "email");
				lock (st)
				{
					if (!st.data.Accounts.Any(x => Same(x.Email, email))) return Fail("The email address is not found!");
					return Ok(true);
				}
			});

			app.MapPost("/inventory/isPurchased.do", async (HttpRequest req) => {
				JsonElement p = await Secure(req);
				lock (st) return Ok(st.purchases.Contains(Long(p, "userId") + ":" + Long(p, "itemId")));
			});

			app.MapPost("/inventory/isFullVersionUpdated.do", async (HttpRequest req) => {
				IFormCollection f = await req.ReadFormAsync();
				double version;
				if (double.TryParse(f["versionNumber"], NumberStyles.Float, CultureInfo.InvariantCulture, out version) && version >= st.data.FullVersionNumber) return Ok(true);
				return Fail("A new version is available");
			});

			app.MapPost("/inventory/getGameItems.do", async (HttpRequest req) => {
				await Secure(req);
				return Ok(st.data.Items.Select(x => new { id = x.Id, name = x.Name, description = x.Description }));
			});

			app.MapPost("/game/saveScore.do", async (HttpRequest req) => {
				JsonElement p = await Secure(req);
				lock (st)
				{
					long user = Long(p, "userId");
					if (!st.data.Accounts.Any(x => x.Id == user)) return Fail("Unknown user");
					Score s = new Score { Id = st.scores.Count + 1, UserId = user, Level = (int)Long(p, "level"), Value = Number(p, "score"), Result = Field(p, "result") };
					st.scores.Add(s);
					return Ok(s.Id);
				}
			});

			app.MapPost("/game/updateGamer.do", async (HttpRequest req) => {
				JsonElement p = await Secure(req);
				lock (st)
				{
					Score s = st.scores.FirstOrDefault(x => x.Id == Long(p, "gamerId"));
					if (s == null) return Fail("Unknown gamer");
					s.Value = Number(p, "score");
					s.Result = Field(p, "result");
					return Ok(s.Id);
				}
			});

			app.MapPost("/game/getTopGamer.do", async (HttpRequest req) => {
				JsonElement p = await Secure(req);
				int level = (int)Long(p, "level");
				long user = Field(p, "userId") == null ? 0 : Long(p, "userId");
				lock (st)
				{
					return Ok(st.scores.Where(x => x.Level == level && (user == 0 || x.UserId == user))
						.OrderByDescending(x => x.Value).Take((int)Long(p, "numOfResults"))
						.Select(x => new { name = Find(st, x.UserId).Name, score = x.Value }).ToList());
				}
			});

			app.MapPost("/game/getGameLeaders.do", async (HttpRequest req) => {
				IFormCollection f = await req.ReadFormAsync();
				int count = int.Parse(f["numOfResults"], CultureInfo.InvariantCulture);
				lock (st)
				{
					return Ok(st.scores.GroupBy(x => x.UserId)
						.Select(g => new { id = g.Key, scoreSum = g.Sum(x => x.Value), winSum = g.Count(x => Same(x.Result, "win")), user = User(Find(st, g.Key)) })
						.OrderByDescending(x => x.scoreSum).Take(count).ToList());
				}
			});

			// Each reply is the chat's member list (user ids).
			app.MapPost("/chat/joinGameChat.do", async (HttpRequest req) => {
				JsonElement p = await Secure(req);
				lock (st)
				{
					Account a;
					if (!st.sessions.TryGetValue(Field(p, "sessionId"), out a)) return Fail("Not logged in");
					return Ok(Join(st, "lobby:" + Long(p, "lobbyKey"), a.Id));
				}
			});

			app.MapPost("/chat/joinChannel.do", async (HttpRequest req) => {
				JsonElement p = await Secure(req);
				lock (st) return Ok(Join(st, "group:" + Long(p, "ownerId"), Long(p, "member")));
			});

			app.MapPost("/chat/removeUser.do", async (HttpRequest req) => {
				JsonElement p = await Secure(req);
				lock (st)
				{
					Join(st, "lobby:" + Long(p, "lobbyKey"), 0);
					st.chats["lobby:" + Long(p, "lobbyKey")].Remove(Long(p, "userId"));
					return Ok(Join(st, "lobby:" + Long(p, "lobbyKey"), 0));
				}
			});

			app.MapPost("/user/setLanguage.do", async (HttpRequest req) => {
				JsonElement p = await Secure(req);
				lock (st)
				{
					st.languages[Long(p, "userId")] = (int)Long(p, "language");
					return Ok(st.languages[Long(p, "userId")]);
				}
			});

			app.MapPost("/user/getLanguage.do", async (HttpRequest req) => {
				JsonElement p = await Secure(req);
				int language;
				lock (st) return Ok(st.languages.TryGetValue(Long(p, "userId"), out language) ? language : 1);
			});

			// A session string for the named purpose (Achievement, Standalone) of a user.
			app.MapPost("/systemSetting/getSessionId.do", async (HttpRequest req) => {
				JsonElement p = await Secure(req);
				string token = Guid.NewGuid().ToString("N");
				lock (st) st.tokens[Long(p, "userId") + ":" + Field(p, "sessionId")] = token;
				return Ok(token);
			});

			// Achievements.url (game/achieve....do): needs the user's achievement session; replies with the name and all the user's achievements.
			app.MapPost("/game/achieve{game}.do", async (HttpRequest req) => {
				JsonElement p = await Secure(req);
				long user = Long(p, "userId");
				string token, name = Field(p, "achievementName");
				lock (st)
				{
					if (!st.tokens.TryGetValue(user + ":Achievement", out token) || token != Field(p, "sessionId")) return Fail("Invalid session");
					List<string> names;
					if (!st.achievements.TryGetValue(user, out names)) st.achievements[user] = names = new List<string>();
					if (!names.Contains(name)) names.Add(name);
					return Ok(new { achvName = name, achievements = names.ToList() });
				}
			});
		}

		// The GET requests of the game's Web.Get; a standalone player adds sessionId.
		static void MapItems(WebApplication app, PortalState st)
		{
			// A session's entries of the category; with no session the catalogue of the category.
			app.MapGet("/inventory/getUserInventories.do", (HttpRequest req) => {
				int category = Int(req, "categoryId");
				lock (st)
				{
					if (req.Query["sessionId"].Count == 0)
						return Ok(st.data.Catalogue.Where(x => x.CategoryId == category).Select(x => CatalogueJson(st, x)).ToList());
					Account a = SessionUser(req, st);
					if (a == null) return Fail("Not logged in");
					return Ok(st.data.Inventories.Where(x => x.UserId == a.Id && ItemOf(st, x).CategoryId == category).Select(x => EntryJson(st, x)).ToList());
				}
			});

			app.MapGet("/experimental/getItemCategory.do", (HttpRequest req) => {
				string type = req.Query["type"];
				lock (st) return Ok(st.data.Categories.Where(x => x.Type == type).Select(x => new { id = x.Id, type = x.Type, name = x.Name, iconId = x.IconId }).ToList());
			});

			// Plain text, not the envelope: id|name|iconURL|iconPath, one record per category, joined by #.
			app.MapGet("/experimental/loadCategory.do", (HttpRequest req) => {
				string type = req.Query["type"];
				lock (st)
				{
					return Results.Text(string.Join("#", st.data.Categories.Where(x => x.Type == type).Select(x => {
						Resource r = st.data.Resources.First(y => y.Id == x.IconId);
						return x.Id + "|" + x.Name + "|" + r.Url + "|" + r.FilePath;
					})));
				}
			});

			// The items of a category (and type and theme when given), split by what the session's user owns.
			app.MapGet("/experimental/getItem.do", (HttpRequest req) => {
				int category = Int(req, "categoryId");
				string type = req.Query["type"], theme = req.Query["subType"], purchase = req.Query["isPurchased"];
				lock (st)
				{
					Account a = SessionUser(req, st);
					List<CatalogueItem> items = st.data.Catalogue.Where(x => x.CategoryId == category && (type == null || x.Type == type) && (theme == null || x.Theme == theme)).ToList();
					Func<CatalogueItem, bool> owned = x => a != null && st.data.Inventories.Any(y => y.UserId == a.Id && y.ItemId == x.Id);
					return Ok(new {
						purchased = items.Where(x => owned(x) && purchase != "notPurchased").Select(x => CatalogueJson(st, x)).ToList(),
						notPurchased = items.Where(x => !owned(x) && purchase != "purchased").Select(x => CatalogueJson(st, x)).ToList()
					});
				}
			});

			app.MapGet("/experimental/getResourceById.do", (HttpRequest req) => {
				int id = Int(req, "id");
				lock (st)
				{
					Resource r = st.data.Resources.FirstOrDefault(x => x.Id == id);
					if (r == null) return Reply(false, null, "No such resource", "RESOURCE_NOT_FOUND");
					return Ok(ResourceJson(r));
				}
			});

			// A resource's file: every file is the same small blank picture.
			app.MapGet("/resources/{file}", () => Results.Bytes(Convert.FromBase64String(BlankPng), "image/png"));

			app.MapGet("/experimental/getItemProp.do", (HttpRequest req) => {
				int id = Int(req, "itemId");
				string key = req.Query["propKey"];
				lock (st)
				{
					Dictionary<string, string> props;
					if (!st.itemProps.TryGetValue(id, out props)) props = new Dictionary<string, string>();
					return Ok(props.Where(x => x.Key == key).Select(x => new { propKey = x.Key, propValue = x.Value }).ToList());
				}
			});

			app.MapGet("/experimental/saveItemProp.do", (HttpRequest req) => {
				int id = Int(req, "itemId");
				lock (st)
				{
					Dictionary<string, string> props;
					if (!st.itemProps.TryGetValue(id, out props)) st.itemProps[id] = props = new Dictionary<string, string>();
					props[req.Query["propKey"]] = req.Query["propValue"];
					return Ok(true);
				}
			});

			// The placed objects of a user (of the category when given).
			app.MapGet("/inventory/getInventoryObjs.do", (HttpRequest req) => {
				long user = Int(req, "userId");
				int category = req.Query["categoryId"].Count > 0 ? Int(req, "categoryId") : -1;
				lock (st)
				{
					return Ok(st.data.InventoryObjects.Select(o => new { o, e = st.data.Inventories.First(x => x.Id == o.InventoryId) })
						.Where(x => x.e.UserId == user && (category == -1 || ItemOf(st, x.e).CategoryId == category))
						.Select(x => new { id = x.o.Id, inventoryId = x.o.InventoryId, userId = x.e.UserId, px = x.o.Px, py = x.o.Py, pz = x.o.Pz, rx = x.o.Rx, ry = x.o.Ry, rz = x.o.Rz, userInventory = EntryJson(st, x.e) }).ToList());
				}
			});

			// Saving places one of the session user's own entries; the reply is the new object's id.
			app.MapGet("/inventory/saveInventoryObj.do", (HttpRequest req) => {
				lock (st)
				{
					Account a = SessionUser(req, st);
					InventoryEntry e = st.data.Inventories.FirstOrDefault(x => x.Id == Int(req, "inventoryId"));
					if (a == null || e == null || e.UserId != a.Id) return Fail("Not your inventory");
					PlacedObject o = new PlacedObject { Id = st.data.InventoryObjects.Select(x => x.Id).DefaultIfEmpty(0).Max() + 1, InventoryId = e.Id };
					Place(req, o);
					st.data.InventoryObjects.Add(o);
					return Ok(o.Id);
				}
			});

			app.MapGet("/inventory/updateInventoryObj.do", (HttpRequest req) => {
				lock (st)
				{
					PlacedObject o = OwnObject(req, st);
					if (o == null) return Fail("Not your object");
					Place(req, o);
					return Ok(o.Id);
				}
			});

			app.MapGet("/inventory/removeInventoryObj.do", (HttpRequest req) => {
				lock (st)
				{
					PlacedObject o = OwnObject(req, st);
					if (o == null) return Fail("Not your object");
					st.data.InventoryObjects.Remove(o);
					return Ok(true);
				}
			});
		}

		const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAFklEQVR42mP4TyFgGDVg1IBRA4aLAQBdePwurSGpXgAAAABJRU5ErkJggg==";

		static int Int(HttpRequest req, string name)
		{
			return int.Parse(req.Query[name], CultureInfo.InvariantCulture);
		}

		static Account SessionUser(HttpRequest req, PortalState st)
		{
			Account a;
			string session = req.Query["sessionId"];
			return session != null && st.sessions.TryGetValue(session, out a) ? a : null;
		}

		static CatalogueItem ItemOf(PortalState st, InventoryEntry e)
		{
			return st.data.Catalogue.First(x => x.Id == e.ItemId);
		}

		static PlacedObject OwnObject(HttpRequest req, PortalState st)
		{
			Account a = SessionUser(req, st);
			PlacedObject o = st.data.InventoryObjects.FirstOrDefault(x => x.Id == Int(req, "inventoryObjId"));
			if (a == null || o == null || st.data.Inventories.First(x => x.Id == o.InventoryId).UserId != a.Id) return null;
			return o;
		}

		static void Place(HttpRequest req, PlacedObject o)
		{
			Func<string, double> d = n => double.Parse(req.Query[n], NumberStyles.Float, CultureInfo.InvariantCulture);
			o.Px = d("px"); o.Py = d("py"); o.Pz = d("pz");
			o.Rx = d("rx"); o.Ry = d("ry"); o.Rz = d("rz");
		}

		static object ResourceJson(Resource r)
		{
			return new { id = r.Id, type = r.Type, filePath = r.FilePath, url = r.Url };
		}

		static object CatalogueJson(PortalState st, CatalogueItem x)
		{
			return new { id = x.Id, name = x.Name, type = x.Type, theme = x.Theme, categoryId = x.CategoryId, iconId = x.IconId, maxAllow = x.MaxAllow, description = x.Description,
				resourceSet = (x.Resources ?? new List<int>()).Select(r => ResourceJson(st.data.Resources.First(y => y.Id == r))).ToList() };
		}

		static object EntryJson(PortalState st, InventoryEntry e)
		{
			return new { id = e.Id, userId = e.UserId, itemId = e.ItemId, purchasedPrice = e.PurchasedPrice, inUse = false, item = CatalogueJson(st, ItemOf(st, e)), createDate = new { time = 0 } };
		}

		static object Setting(HttpRequest req, PortalState st)
		{
			// The portal's own address as the request named it (the fixed portal address when it came through a proxy).
			return new { basePath = "http://" + req.Host.Value + "/", eventServerIp = "127.0.0.1", eventServerTcpPort = st.eventTcp, eventServerUdpPort = st.eventUdp };
		}

		static object User(Account a)
		{
			return new { id = a.Id, name = a.Name, iconUrl = "" };
		}

		static object SignedIn(HttpRequest req, PortalState st, Account a, string session, string token)
		{
			return new { user = User(a), setting = Setting(req, st), secret = new { sessionId = session, password = token } };
		}

		static Account Find(PortalState st, long id)
		{
			return st.data.Accounts.FirstOrDefault(x => x.Id == id) ?? new Account { Id = id, Name = "" };
		}

		static List<long> Join(PortalState st, string chat, long user)
		{
			List<long> members;
			if (!st.chats.TryGetValue(chat, out members)) st.chats[chat] = members = new List<long>();
			if (user > 0 && !members.Contains(user)) members.Add(user);
			return members.ToList();
		}

		static bool Same(string a, string b)
		{
			return !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		// A SECURE request: one form field s = WWW.EscapeURL(Base64(AES(JSON))).
		static async Task<JsonElement> Secure(HttpRequest req)
		{
			IFormCollection f = await req.ReadFormAsync();
			return JsonDocument.Parse(AES.Decrypt(WWW.UnEscapeURL(f["s"]))).RootElement;
		}

		static string Field(JsonElement o, string name)
		{
			JsonElement v;
			if (!o.TryGetProperty(name, out v) || v.ValueKind == JsonValueKind.Null) return null;
			return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
		}

		static double Number(JsonElement o, string name)
		{
			return double.Parse(Field(o, name) ?? "0", NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		static long Long(JsonElement o, string name)
		{
			return (long)Number(o, name);
		}

		// An ENC result: WWW.EscapeURL(Base64(AES(JSON))).
		static string Enc(object payload)
		{
			return WWW.EscapeURL(AES.Encrypt(JsonSerializer.Serialize(payload)));
		}

		static IResult Ok(object result)
		{
			return Reply(true, result, null);
		}

		static IResult Fail(string message)
		{
			return Reply(false, null, message);
		}

		static IResult Reply(bool success, object result, string errorMessage)
		{
			return Results.Text(JsonSerializer.Serialize(new { success = success, result = result, errorMessage = errorMessage }), "application/json");
		}

		static IResult Reply(bool success, object result, string errorMessage, string errorCode)
		{
			return Results.Text(JsonSerializer.Serialize(new { success = success, result = result, errorMessage = errorMessage, errorCode = errorCode }), "application/json");
		}
	}
}
