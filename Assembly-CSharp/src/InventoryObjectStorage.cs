/*
 * Keeps a user's placed inventory objects in memory, grouped by item id, and mirrors them to a web
 * service through GET requests. The load coroutine fetches the list once per cycle of the loaded
 * flag. It turns each JSON record into an entry, files it under its item id, and passes its
 * inventory record to the InventoryStorage component. Saving adds an entry locally if it is
 * missing, then creates or updates it remotely depending on whether it has a server id. Removing
 * drops it locally and can also delete it remotely; ClearAll resets the flag so the next load
 * fetches again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using MelbeTix;
using System.Globalization;

public class InventoryObjectStorage : MonoBehaviour 
{
	public InventoryStorage inventoryData;
	public bool loaded = false;
	
	/// <summary>
	/// Several entries can share one item id; an entry's index in its list is what FindEntry
	/// returns.
	/// </summary>
	public Dictionary<int, List<InventoryObject>> entries = new Dictionary<int, List<InventoryObject>>();
	
	private static string source = "inventory/getInventoryObjs.do";
	private static string save = "inventory/saveInventoryObj.do";
	private static string update = "inventory/updateInventoryObj.do";
	private static string remove = "inventory/removeInventoryObj.do";

	public long userId = -1;
	public int categoryId = -1;
	
	public void Awake()
	{
		entries = new Dictionary<int, List<InventoryObject>>();
		// Falls back to a component on the same GameObject; loading calls into it for every parsed
		// entry.
		if(inventoryData == null) inventoryData = gameObject.GetComponent(typeof(InventoryStorage)) as InventoryStorage;
	}
	
	public List<InventoryObject> AllEntries()
	{
		List<InventoryObject> all = new List<InventoryObject>();
		
		foreach(List<InventoryObject> list in entries.Values)
		{
			all.AddRange(list);
		}
		return all;
	}
	

	/// <summary>
	/// Raw text of the last successful load response.
	/// </summary>
	String lastInventoryData = "";
	public IEnumerator LoadInventoryObjectStorage()
	{
		if(!loaded)
		{
			if(userId != -1)
			{
				// Set before the request, so a second call made while this one waits does nothing;
				// it stays true even after a failed request, until ClearAll.
				loaded = true;
				string _url = SolraLio.Setting.BasePath + source;
				_url += "?userId=" + userId;
				// For example, userId 7 and categoryId 3 append "?userId=7&categoryId=3" to the
				// base path and source.
				if(categoryId != -1) _url += "&categoryId=" + categoryId;
				WWW www = Web.Get(_url);
				yield return www;
				if(www.error == null && www.data != "")
				{
					// Old entries are dropped only once a non-empty, error-free response arrives,
					// so a failed load keeps the previous contents.
					entries.Clear();
					lastInventoryData = www.data;
					Debug.Log(lastInventoryData);
					JSON json = JSON.Parse(lastInventoryData);
					if(json != null && json.Success && json.Result != null)
					{
						// The result is cast as an array of JSON objects, and each is reserialized
						// and imported as a typed record.
						JsonArray jarr = (JsonArray)json.Result;
						foreach(JsonObject j in jarr)
						{
							JsonInventoryObject jobj = (JsonInventoryObject)JsonConvert.Import(typeof(JsonInventoryObject), j.ToString());
							if(jobj != null) 
							{
								InventoryObject entry = new InventoryObject(jobj);
								if(entries.ContainsKey(entry.itemId)) 
								{
									List<InventoryObject> list = entries[entry.itemId];
									list.Add(entry);
								}
								else
								{
									List<InventoryObject> list = new List<InventoryObject>();
									list.Add(entry);
									entries.Add (entry.itemId, list);
								}
								inventoryData.AddInventoryEntry(entry.userInventory);
							}
						}
					}

				}
				else
				{
					Debug.Log("Failed to load user inventory #" + userId);
				}
				www.Dispose();
			}
			else
			{
				// Without a user the map is emptied and loaded stays false, so a later call with a
				// user id still loads.
				entries = new Dictionary<int, List<InventoryObject>>();
			}
		} 
	}
	
	public void ClearAll()
	{
		Debug.Log("InventoryObjectStorage ClearAll");
        if (entries == null)
        {
            entries = new Dictionary<int, List<InventoryObject>>();
        }
        else
        {
            entries.Clear();
        }
		// Lets the next LoadInventoryObjectStorage call fetch again.
		loaded = false;
	}
	
	public void SaveAll()
	{
		// Each entry gets its own coroutine; the requests run independently and are not awaited.
		foreach(int itemId in entries.Keys)
		{
			List<InventoryObject> list = entries[itemId];
			SaveEntries(list);
		}
	}
	
	public void SetUserId(long id)
	{
		userId = id;
	}
	
	public void SaveEntries(List<InventoryObject> list)
	{
		foreach(InventoryObject entry in list)
		{
			StartCoroutine(SaveEntry(entry));
		}
	}
	
	public int FindEntry(InventoryObject entry)
	{
		if(entries.ContainsKey(entry.itemId)) 
		{
			List<InventoryObject> list = entries[entry.itemId];
			for(int i = 0; i < list.Count; i++)
			{
				InventoryObject ent = list[i];
				// The same object, or a stored record (instanceId not -1) of the same id; unsaved
				// entries (-1) are told apart by object, so each new copy is kept.
				if(entry == ent || (entry.instanceId != -1 && entry.instanceId == ent.instanceId)) 
				{
					return i;
				}
			}
			return -1;
		}
		return -1;
	}

    public IEnumerator RemoveEntry(InventoryObject entry, bool delete)
	{
        if (entries.ContainsKey(entry.itemId))
        {
            if (entries[entry.itemId] != null)
            {
                // Local removal happens at once, whatever the remote call later does.
                entries[entry.itemId].Remove(entry);
            }
        }
		if(delete)
		{
		// Only entries with a server id are deleted remotely, and the response is not inspected.
		if(entry.instanceId != -1)
		{
			if(userId != -1)
			{
			if(SolraLio.Setting.BasePath != "")
			{
			string _url = SolraLio.Setting.BasePath + remove;
			_url += "?inventoryObjId=" + entry.instanceId;
			WWW www = Web.Get(_url);
			yield return www;
			www.Dispose();
			}
			}
		}
		}
	}
	
	public IEnumerator SaveEntry(InventoryObject entry)
	{
        if(!entries.ContainsKey(entry.itemId))
        {
            entries[entry.itemId] = new List<InventoryObject>();
        }

        // A stored entry is matched by instanceId, an unsaved one (-1) by object, so a second new
        // copy of the same item type is added too.
        if (FindEntry(entry) == -1) 
		{
			entries[entry.itemId].Add(entry);
		}     

		// Requests go out only when userId matches SolraLio.User.Id; the local add above happens
		// either way.
		if(userId != -1 && userId == SolraLio.User.Id)
		{
		if(SolraLio.Setting.BasePath != "")
		{
		string _url = SolraLio.Setting.BasePath;
		// Id -1 means the entry was never stored, so it is created under its inventory id;
		// otherwise the stored record is updated.
		if(entry.instanceId == -1)
		{
			_url += save + "?inventoryId=" +  entry.inventoryId;
		}
		else 
		{
			_url += update + "?inventoryObjId=" + entry.instanceId;
		}
		// Invariant culture keeps decimal points as dots, so 1.5 is sent as "1.5" and not "1,5".
		_url += string.Format(CultureInfo.InvariantCulture, "&px={0}&py={1}&pz={2}", entry.position.x, entry.position.y, entry.position.z);
		Vector3 euler = entry.rotation.eulerAngles;
		_url += string.Format(CultureInfo.InvariantCulture, "&rx={0}&ry={1}&rz={2}", euler.x, euler.y, euler.z);
		WWW www = Web.Get(_url);
		yield return www;
		if(www.error == null)
		{
			JSON json = JSON.Parse(www.data);
			Debug.Log(www.data);
			if(json != null && json.Success && json.Result != null)
			{
				int result = -1;
				// Only a create stores the returned id, so later saves of this entry become
				// updates.
				if(entry.instanceId == -1 && int.TryParse(json.Result.ToString(), out result))
				{
					entry.instanceId = result;
				}
			}
		}
		else
		{
			Debug.Log(www.error);
		}
		www.Dispose();
		}
		}
	}
}
