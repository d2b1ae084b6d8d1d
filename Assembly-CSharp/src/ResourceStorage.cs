using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The store of downloaded asset bundles, by file path, with the users of each. A user takes a
/// bundle's asset with UseResource(path, tag) and gives it back with ReleaseResource(path, tag);
/// ResourceGarbageCollector unloads the bundles that nobody has used since the collection before,
/// so a bundle just stored survives at least one collection. It also records which resource paths
/// each set of items needs (ResourceIO.EnsureResourcesLoaded).
/// </summary>
public static class ResourceStorage
{
	class Entry
	{
		public ItemResource resource;
		public AssetBundle bundle;
		public bool loading;
		/// <summary>
		/// Uses by tag; a tag is dropped when its count reaches 0.
		/// </summary>
		public Dictionary<string, int> users = new Dictionary<string, int>();
		/// <summary>
		/// Set by a collection that found the bundle unused; any use clears it.
		/// </summary>
		public bool idle;
	}

	static Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
	static Dictionary<string, List<string>> itemPaths = new Dictionary<string, List<string>>();

	/// <summary>
	/// Unloads every bundle and forgets everything.
	/// </summary>
	public static void ReinitializeStorage()
	{
		foreach(Entry entry in entries.Values)
		{
			if(entry.bundle != null)
				entry.bundle.Unload(true);
		}
		entries = new Dictionary<string, Entry>();
		itemPaths = new Dictionary<string, List<string>>();
	}

	/// <summary>
	/// Unloads the bundles that had no users at the collection before and still have none. The
	/// entry stays with its ItemResource, so the bundle can be fetched again (GetItemResource).
	/// </summary>
	public static void ResourceGarbageCollector()
	{
		foreach(Entry entry in entries.Values)
		{
			if(entry.bundle == null || entry.loading || entry.users.Count > 0)
			{
				entry.idle = false;
			}
			else if(entry.idle)
			{
				entry.bundle.Unload(true);
				entry.bundle = null;
				entry.idle = false;
			}
			else
			{
				entry.idle = true;
			}
		}
	}

	/// <summary>
	/// The main asset of the bundle stored for path, counted as one more use by tag; null, and no
	/// use counted, when no bundle is stored for path.
	/// </summary>
	public static Object UseResource(string path, string tag)
	{
		Entry entry = Find(path);
		if(entry == null || entry.bundle == null)
			return null;
		int count;
		entry.users.TryGetValue(tag, out count);
		entry.users[tag] = count + 1;
		entry.idle = false;
		return entry.bundle.mainAsset;
	}

	/// <summary>
	/// Gives back one use of path by tag; a path or tag with no use counted is ignored.
	/// </summary>
	public static void ReleaseResource(string path, string tag)
	{
		Entry entry = Find(path);
		int count;
		if(entry != null && entry.users.TryGetValue(tag, out count))
		{
			if(count > 1)
				entry.users[tag] = count - 1;
			else
				entry.users.Remove(tag);
		}
	}

	public static bool IsAssetBundleLoading(string path)
	{
		Entry entry = Find(path);
		return entry != null && entry.loading;
	}

	public static bool IsAssetBundleLoaded(string path)
	{
		Entry entry = Find(path);
		return entry != null && entry.bundle != null;
	}

	/// <summary>
	/// Marks the resource's file as being downloaded, or no longer, and keeps the resource for
	/// GetItemResource.
	/// </summary>
	public static void MarkAssetBundleLoading(ItemResource resource, bool loading)
	{
		Entry entry = Take(resource);
		entry.loading = loading;
	}

	/// <summary>
	/// Stores the downloaded bundle of the resource's file, replacing (and unloading) one stored
	/// before.
	/// </summary>
	public static void StoreAssetBundle(ItemResource resource, AssetBundle bundle)
	{
		Entry entry = Take(resource);
		if(entry.bundle != null && entry.bundle != bundle)
			entry.bundle.Unload(true);
		entry.bundle = bundle;
		entry.idle = false;
	}

	/// <summary>
	/// Whether resource paths have been recorded for this set of items.
	/// </summary>
	public static bool IsLoaded(Item item1, Item item2, Item item3)
	{
		return itemPaths.ContainsKey(ItemsKey(item1, item2, item3));
	}

	/// <summary>
	/// Records that the set of items needs the file at path (once per path). The resource type is
	/// not needed to find the file again, since each path keeps its own ItemResource.
	/// </summary>
	public static void AddResourcePath(Item item1, Item item2, Item item3, string type, string path)
	{
		string key = ItemsKey(item1, item2, item3);
		List<string> paths;
		if(!itemPaths.TryGetValue(key, out paths))
		{
			paths = new List<string>();
			itemPaths[key] = paths;
		}
		if(!paths.Contains(path))
			paths.Add(path);
	}

	/// <summary>
	/// The paths recorded for the set of items, in the order they were added; empty if none.
	/// </summary>
	public static string[] GetAllResourcePaths(Item item1, Item item2, Item item3)
	{
		List<string> paths;
		if(itemPaths.TryGetValue(ItemsKey(item1, item2, item3), out paths))
			return paths.ToArray();
		return new string[0];
	}

	/// <summary>
	/// The ItemResource last marked or stored for path, or null.
	/// </summary>
	public static ItemResource GetItemResource(string path)
	{
		Entry entry = Find(path);
		return entry != null ? entry.resource : null;
	}

	// A null path (GetResource lets one through) is kept under "".
	static Entry Find(string path)
	{
		Entry entry;
		entries.TryGetValue(path ?? "", out entry);
		return entry;
	}

	static Entry Take(ItemResource resource)
	{
		string path = resource.filePath ?? "";
		Entry entry;
		if(!entries.TryGetValue(path, out entry))
		{
			entry = new Entry();
			entries[path] = entry;
		}
		entry.resource = resource;
		return entry;
	}

	// Items are told apart by id, in their places; an absent item is "-".
	static string ItemsKey(Item item1, Item item2, Item item3)
	{
		return ItemKey(item1) + "/" + ItemKey(item2) + "/" + ItemKey(item3);
	}

	static string ItemKey(Item item)
	{
		return item == null ? "-" : item.id.ToString();
	}
}
