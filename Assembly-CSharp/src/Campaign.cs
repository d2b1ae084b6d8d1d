/*
 * Holds one save's campaign progress as a static Instance and stores each save slot as JSON in
 * PlayerPrefs under a key ending in the slot number, with the slot list and the selected slot
 * under separate keys. LoadFromPrefs reads the slot list and the selected slot, then Load turns
 * that slot's JSON into a CampaignJSON and then a Campaign, falling back to Reset when this fails.
 * CampaignJSON is the flat form used for both export and import. armorLevel and earnedGuns are
 * derived by CalculateUpgrades, which runs at the end of Load and after each AddUpgrade.
 */
using System;
using Jayrock.Json.Conversion;
using System.Collections.Generic;
using System.Collections;
using Jayrock.Json;
using UnityEngine;

public class Campaign {
	public static Campaign Instance = null;
	
	public static int SaveSlot = -1;

	public static List<int> CampaignList = new List<int>() { 0 };

	
	private IDictionary<string, IDictionary<Guns.Location, Guns.Type>> selectedGuns;
	
	public IDictionary<Guns.Type, int> earnedGuns;

	public IDictionary<string, Upgrade> upgrades;
	
	public IDictionary<string, int> cargoPercent;
	
	public int armorLevel;
	
	public List<string> unlocked;
	public List<string> tipsViewed;
	
	public Campaign() {
		selectedGuns = new Dictionary<string, IDictionary<Guns.Location, Guns.Type>>();
		earnedGuns = new Dictionary<Guns.Type, int>();
		cargoPercent = new Dictionary<string, int>();
		upgrades = new Dictionary<string, Upgrade>();
		unlocked = new List<string>();
		tipsViewed = new List<string>();

		armorLevel = 0;
	}
	
	
	public Campaign(CampaignJSON json) : this(){

		// If stored enum text no longer matches a Guns.Location or Guns.Type member, Enum.Parse
		// throws and Load replaces the whole campaign with a default one.
		foreach(DictionaryEntry entry in json.selectedGuns) {
			string lvl = entry.Key.ToString();
			IDictionary storedGuns = (IDictionary)entry.Value;
			Dictionary<Guns.Location, Guns.Type> guns = new Dictionary<Guns.Location, Guns.Type>();
			foreach(DictionaryEntry pair in storedGuns) {
				Guns.Location k = (Guns.Location)Enum.Parse(typeof(Guns.Location), pair.Key.ToString());
				Guns.Type v = (Guns.Type)Enum.Parse(typeof(Guns.Type), pair.Value.ToString());
				guns[k] = v;
			}
			selectedGuns[lvl] = guns;
		}
		
		foreach(Upgrade u in json.upgrades) {
			upgrades[u.name] = u;
		}
		
		foreach(DictionaryEntry entry in json.cargoPercent) {
			Debug.Log(entry.Key + ":" + entry.Value);
			// The JSON reader returns numbers as JsonNumber, hence the double cast.
			cargoPercent[entry.Key.ToString()] = (int)(JsonNumber)entry.Value;
		}
		unlocked = new List<string>(json.unlocked);
		if(json.tipsViewed != null) {
			tipsViewed = new List<string>(json.tipsViewed);
		}
	}
	
	public IDictionary<string, IDictionary<Guns.Location, Guns.Type>> AllConfigs() {
		return selectedGuns;
	}
	public IDictionary<Guns.Location, Guns.Type> GetGuns(string lvl) {
		if(selectedGuns.ContainsKey(lvl)) {
			return selectedGuns[lvl];
		}
		
		// An unknown level gets a fresh map that is not stored, so changes to it persist only if
		// passed to SetGuns.
		return new Dictionary<Guns.Location, Guns.Type>();
	}
	
	public void SetGuns(string lvl, IDictionary<Guns.Location, Guns.Type> guns) {
		selectedGuns[lvl] = guns;
	}
	
	public void AddUpgrade(string key, Upgrade up) {
		// The key replaces the upgrade's name, and CalculateUpgrades matches that name against
		// level names.
		up.name = key;
		upgrades[key] = up;
		CalculateUpgrades();
	}
		
	public void CalculateUpgrades() {
		CalculateUpgrades(unlocked.ToArray());
	}
	
	/// <summary>
	/// Rebuilds the totals from zero, counting only upgrades whose name is in countedLevels: Armor
	/// upgrades add to armorLevel and Gun upgrades add to their gun's entry. For example, counted
	/// Gun upgrades with counts 1 and 2 for the same gun give 3.
	/// </summary>
	public void CalculateUpgrades(string[] countedLevels) {
		armorLevel = 0;
		earnedGuns.Clear();
		
		foreach(Upgrade u in upgrades.Values) {
			if(System.Array.IndexOf(countedLevels, u.name) >= 0) {
				if(u.type == UpgradeType.Armor) {
					armorLevel += u.count;
				}
				else if(u.type == UpgradeType.Gun) {
					if(earnedGuns.ContainsKey(u.gun)) {
						earnedGuns[u.gun] += u.count;
					}
					else {
						earnedGuns[u.gun] = u.count;
					}
				}
			}
		}
	}
	
	public void AddUpgrades(string baseKey, Upgrade[] ups) {
		for(int i = 0; i < ups.Length; i++) {
			// Keys count from 1, so baseKey "lvl" with two upgrades gives "lvl1" and "lvl2".
			string key = baseKey + (i + 1);
			AddUpgrade(key, ups[i]);
		}
	}
	
	public static void Load(string json) {
		try {
			CampaignJSON cJson = JsonConvert.Import(typeof(CampaignJSON), json) as CampaignJSON;
			// A null import and an exception both end in Reset, which writes the default campaign
			// back over the current slot.
			if(cJson != null) {
				Instance = new Campaign(cJson);
			}
			else {
				Reset();
			}
		}
		catch(Exception e) {			
			Debug.LogError(e + ": " + json);
			Instance = new Campaign();
			Reset();
		}
		Instance.CalculateUpgrades();
	}
	
	public static void DeleteCampaign(int slot) {
		PlayerPrefs.SetString("IcarusShipData_" + slot, "");
		CampaignList.Remove(slot);
		if(slot == SaveSlot) {
			// The first remaining slot becomes active and is loaded in place of the deleted one.
			SaveSlot = CampaignList[0];
			Load(PlayerPrefs.GetString("IcarusShipData_" + SaveSlot, ""));
		}
		PlayerPrefs.SetInt("IcarusSelectedCampaign", SaveSlot);
		PlayerPrefs.SetString("IcarusCampaignList", JsonConvert.ExportToString(CampaignList));
	}
	
	public static void AddCampaign() {
		Instance.SaveToPrefs();
		// The new slot is one above the largest existing slot; e.g. [0, 2] gives 3. The current
		// campaign is saved first because Reset replaces Instance and saves into the new slot.
		int max = 0;
		foreach(int slot in CampaignList) {
			if(slot > max) {
				max = slot;
			}
		}
		max++;
		CampaignList.Add(max);
		SaveSlot = max;
		Reset();
	}
	
	public string[] BuildPath(string to) {
		
	
		// Every result starts with "initial" and the debug keys, so their upgrades count toward
		// any level.
		List<string> ret = new List<string>(new string[] {
			"initial",
			"debug1", "debug2", "debug3", "debug4", "debug5", "debug6", "debug7", "debug8", "debug9", "debug10"
		});

		if(to == "targetPractice") {
			ret.AddRange(unlocked);
			return ret.ToArray();
		}
		
		IcarusLevel start = new IcarusLevel(to);
		IcarusLevel end = new IcarusLevel("clearskies");
		
		IcarusLevel curr = start;
		// Walks backward from the target. Each pass searches the unlocked levels in reverse order
		// for one whose leads include the current scene, then appends that level and continues
		// from it. The walk stops at clearskies or after unlocked.Count passes, and a pass that
		// finds nothing still uses one up.
		int loopBreaker = unlocked.Count;
		List<string> searchPath = new List<string>(unlocked);
		searchPath.Reverse();
		while(curr != end && loopBreaker > 0) {
			foreach(string lvlName in searchPath) {
				IcarusLevel next = new IcarusLevel(lvlName);
				if(next.leads != null && System.Array.IndexOf(next.leads, curr.sceneName) >= 0) {
					curr = next;
					ret.Add(curr.sceneName);
					break;
				}
			}
			loopBreaker--;
		}
		
		return ret.ToArray();
		
		
		
	}
	
	public static void LoadFromPrefs() {
		string cList = PlayerPrefs.GetString("IcarusCampaignList", "[0]");
		
		// The selected slot is read from prefs only while no slot has been chosen this session.
		if(SaveSlot == -1) {
			SaveSlot = PlayerPrefs.GetInt("IcarusSelectedCampaign", 0);
		}
		IList list = JsonConvert.Import(typeof(IList), cList) as IList;
		
		CampaignList.Clear();
		foreach(JsonNumber slot in list) {

			CampaignList.Add((int)slot);
		}
		Load(PlayerPrefs.GetString("IcarusShipData_" + SaveSlot));
	}
	
	public static void Reset() {
		Instance = new Campaign();
		Instance.AddUpgrade("initial", Upgrade.InitialGuns);
		
		IDictionary<Guns.Location, Guns.Type> guns = new Dictionary<Guns.Location, Guns.Type>();
		guns[Guns.Location.ForeLeft] = Guns.Type.Gatling;
		guns[Guns.Location.ForeRight] = Guns.Type.Gatling;
		guns[Guns.Location.AftLeft] = Guns.Type.Gatling;
		guns[Guns.Location.AftRight] = Guns.Type.Gatling;
		
		Instance.selectedGuns["clearskies"] = guns;
		
		Instance.SaveToPrefs();
	}
	
	public void SaveToPrefs() {
		PlayerPrefs.SetInt("IcarusSelectedCampaign", SaveSlot);
		PlayerPrefs.SetString("IcarusCampaignList", JsonConvert.ExportToString(CampaignList));
		PlayerPrefs.SetString("IcarusShipData_" + SaveSlot, ToString());
	}
	
	public override string ToString() {
		return JsonConvert.ExportToString(new CampaignJSON(this));
	}
}

public class CampaignJSON {
	
	public System.Collections.IDictionary selectedGuns;	

	public Upgrade[] upgrades;
	
	public string[] unlocked;
	
	public string[] tipsViewed;
	
	public System.Collections.IDictionary cargoPercent;
	
	public CampaignJSON() {
		
	}
	
	public CampaignJSON(Campaign c) {
		selectedGuns = new Hashtable();
		cargoPercent = new Hashtable();
		
		foreach(string lvl in c.AllConfigs().Keys) {
			selectedGuns[lvl] = c.GetGuns(lvl);
			
		}
		
		foreach(string key in c.cargoPercent.Keys) {
			cargoPercent[key] = c.cargoPercent[key];
		}
		upgrades = new List<Upgrade>(c.upgrades.Values).ToArray();
		unlocked = c.unlocked.ToArray();
		tipsViewed = c.tipsViewed.ToArray();
	}
	
	
}
