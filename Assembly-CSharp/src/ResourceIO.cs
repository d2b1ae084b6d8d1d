using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using MelbeTix;

/// <summary>
/// ResourceIO contains all the functions that retrieve informs from the web service. There is no need to edit this file.
/// ResourceIO inherits from MonoBehavior (see "The Component Object Model") and handles all the communication
/// with the server such as GetResource and SaveItemProperties
/// </summary>
public class ResourceIO : MonoBehaviour {
	/// <summary>
	/// The asset bundle
	/// </summary>
	public AssetBundle assetBundle;
	public static ResourceIO Instance = null;

	/// <summary>
	/// This flag is set in Awake and cleared on quit, and it stops the collection loop after its
	/// current wait.
	/// </summary>
	private bool runCollector;

	public static int ResourcesStarted = 0;
	public static int ResourcesFinished = 0;
	/// <summary>
	/// This caps the backoff multiplier in GetResource.
	/// </summary>
	public static int MaxRetryMultiplier = 10;
	/// <summary>
	/// The asset bundle cache.
	/// </summary>
	private static Dictionary<int, ItemResource> AssetBundleCache = new Dictionary<int, ItemResource>();

	/// <summary>
	/// ensures only one instance of resource IO,
	/// that garbage collection is started and 
	/// resource storage is initialized.
	/// </summary>
	public void Awake(){
		runCollector=true;
		// Only the first instance becomes Instance and starts the collector. Later instances still
		// set runCollector, but they start no coroutine.
		if (Instance == null) {
			Instance = this;
			if(resourceGarbageCollection)
				StartCoroutine (GC ());
			ResourceStorage.ReinitializeStorage();
		}
	}

	/// <summary>
	/// Performs garbage collection at a set interval
	/// </summary>
	/// <returns>garbage collection start when wait end</returns>
	IEnumerator GC () {
		while(runCollector) {
			GUIConsole.Log("Running garbage collection on "+System.GC.GetTotalMemory(false)/1024+" KiB");
			// Waits 30 seconds between memory cleanups. The log shows the heap size before each
			// wait.
			yield return new WaitForSeconds(30);
			ResourceStorage.ResourceGarbageCollector();
		}
	}
	public bool resourceGarbageCollection = true;
	
	/// <summary>
	/// The URL of the web service
	/// </summary>
	public string urlAddress = "experimental/";
	
	public string getResource         = "getResourceById.do?";
	public string resourceListing     = "getResourceByItemId.do?";
	public string allItemsSearch      = "getItem.do?categoryId=";
	public string itemTypeSearch      = "getItem.do?type=";
	public string subTypeSearch       = "&subType=";
	public string categoryIdSearch    = "&categoryId=";
	public string purchaseSearch      = "&isPurchased=";
	public string saveProperties      = "saveItemProp.do?";
	public string loadProperties      = "getItemProp.do?";
	
	/// <summary>
	/// Gets the category thumbnail.
	/// </summary>
	/// <returns>The category.</returns>
	/// <param name="categoryType">Category type.</param>
	/// <param name="tmpArray">Temporary array.</param>
	public IEnumerator GetCategory(string categoryType, ArrayList tmpArray) {
		string path = MelbeTix.SolraLio.Setting.BasePath + urlAddress+"loadCategory.do?type="+categoryType;
		
		WWW www = Web.Get (path);
		yield return www;
		string data = www.data;
		
		//parse the item file and create a item array
		string[] items = data.Split('#');
		// The value in tmp is always overwritten inside the loop before it is used.
		string[] tmp   = items[0].Split('|');
		
		//Make a list of all the items we have to get thumbnails for
		foreach (string s in items){
			tmp = s.Split('|');
			// Only records with exactly four '|'-separated fields become items, so blank or
			// malformed segments are skipped. int.Parse throws if the first field is not a number.
			if (tmp.Length==4){
				tmpArray.Add(new Item(int.Parse(tmp[0]),tmp[1],tmp[2],tmp[3]));
			}
		}
		
		//Sequentially download the thumbnails for each item in list
		for (int i=0; i<tmpArray.Count; i++) {
			Item item=(Item) tmpArray[i];
			ItemResource resource = new ItemResource();
			resource.url = item.iconURL;
			resource.filePath = item.iconPath;
			// Thumbnails are fetched one at a time, and each icon is read only after its own
			// GetResource has finished.
			yield return GetResource(resource);
			item.itemIcon = (Texture)ResourceStorage.UseResource(resource.filePath,"category");
        }

        www.Dispose();
        www = null;
    }
	
	/// <summary>
	/// Gets the outfits & accessories json objects.
	/// </summary>
	/// <returns>The accessory object.</returns>
	/// <param name="searchType">Search type.</param>
	/// <param name="itemType">Item type.</param>
	/// <param name="itemTheme">Item theme.</param>
	/// <param name="categoryId">Category identifier.</param>
	/// <param name="isPurchased">Purchase Status</param>
	/// <param name="tmpArray">Temp array.</param>
	public IEnumerator GetItem (SearchCriteria searchType, string itemType, string itemTheme, int categoryId, PurchaseStatus isPurchased, ArrayList tmpArray) {
		string path = "";
		
		switch (searchType) {
			case SearchCriteria.itemType:
				path = MelbeTix.SolraLio.Setting.BasePath + urlAddress+itemTypeSearch+itemType+categoryIdSearch+categoryId+purchaseSearch+isPurchased;
				break;
			case SearchCriteria.itemTheme:
				// The theme is sent as a parameter of the type search.
				path = MelbeTix.SolraLio.Setting.BasePath + urlAddress+itemTypeSearch+itemType+subTypeSearch+itemTheme+categoryIdSearch+categoryId+purchaseSearch+isPurchased;
				break;
			case SearchCriteria.allItems:
				path = MelbeTix.SolraLio.Setting.BasePath + urlAddress+allItemsSearch+categoryId+purchaseSearch+isPurchased;
				break;
			// An unknown searchType leaves path empty, and the request is still sent.
			default:
				break;
		}
		
		WWW www = Web.Get (path);
		yield return www;
		if (www.error == null) {
			string data = www.data;
			try {
				JsonObject root = (JsonObject)Jayrock.Json.Conversion.JsonConvert.Import(data);
				JsonObject result = (JsonObject)root["result"];
				
				// success is read before result is used. Both casts throw InvalidCastException on
				// an unexpected shape, and the catch below reports that as a non-JSON response.
				if ((bool)root["success"]) {
					JsonArray purchased = (JsonArray)result["purchased"];
					JsonArray notPurchased = (JsonArray)result["notPurchased"];
					// Purchased items are added before unpurchased ones, and each has isPurchased
					// set from the array it came from, whatever the item JSON says.
					foreach(var p in purchased) {
						Item item = (Item)Jayrock.Json.Conversion.JsonConvert.Import(typeof(Item), p.ToString());
						item.isPurchased = true;
						tmpArray.Add(item);
					}
					foreach(var p in notPurchased) {
						Item item = (Item)Jayrock.Json.Conversion.JsonConvert.Import(typeof(Item), p.ToString());
						item.isPurchased = false;
						tmpArray.Add(item);
					}

				} else {
					Debug.Log("GetItem: " + root["errorCode"]);
				}
			} catch (Exception) {
				Debug.Log("GetItem (non-JSON response): " + data);
			}
	    } else {
			Debug.Log("GetItem: " + www.error);
		}

		www.Dispose();
		www = null;
	}
	
	/// <summary>
	/// Loads an item's custom property
	/// </summary>
	/// <returns>The item property.</returns>
	/// <param name="instanceId">Instance identifier.</param>
	/// <param name="key">Property key.</param>
	/// <param name="props">Property hash table.</param>
	public IEnumerator LoadItemProperty(int instanceId, string key, Hashtable props) {
		string path = MelbeTix.SolraLio.Setting.BasePath+this.urlAddress+this.loadProperties;
		// Ids of zero or below send no request and leave props unchanged.
		if (instanceId > 0) {
			path += "itemId="+instanceId;
			path += "&propKey="+key;
		
			WWW www = Web.Get (path);
			yield return www;
			if (www.error == null) {
				string data = www.data;
				try {
					JsonObject root = (JsonObject)Jayrock.Json.Conversion.JsonConvert.Import(data);
					
					if ((bool)root["success"]) {
						JsonArray result = (JsonArray)root["result"];
						foreach(JsonObject o in result) {
							// Every key the server returns is written into props, overwriting
							// earlier values, and may be different from the requested key.
							props[o["propKey"]] = o["propValue"];
						}
				    }
				} catch (Exception e) {
					Debug.Log("LoadProperty: " + e);
				}
			}
		}
	}

	/// <summary>
	/// Saves all custom properties associated with an item.
	/// </summary>
	/// <returns>The item properties.</returns>
	/// <param name="instanceId">Instance identifier.</param>
	/// <param name="props">Property hash table.</param>
	public IEnumerator SaveItemProperties(int instanceId, Hashtable props) {
		string path;
		path = MelbeTix.SolraLio.Setting.BasePath+this.urlAddress+this.saveProperties;
		if (instanceId > 0) {
			// Each property is sent in its own sequential request, and responses are not checked.
			// A null value throws on ToString().
			foreach(string key in props.Keys) {
				WWW www = Web.Get (path+"itemId="+instanceId+"&propKey="+key+"&propValue="+WWW.EscapeURL(props[key].ToString()));
				yield return www;
			}
		}
	}

	/// <summary>
	/// Gets the resources of a thumbnails as specified by their url. Will wait until inner functions finish before
	/// returning.
	/// </summary>
	/// <returns>Resource</returns>
	/// <param name="resource">Resource object</param>
	public static IEnumerator GetResource(ItemResource resource)
	{
		// A null resource or an empty filePath does nothing. A null filePath still gets through
		// this check.
		if (resource != null && resource.filePath != "") {
			if (! ResourceStorage.IsAssetBundleLoading (resource.filePath)) {
				// Scripts and bundles that are already loaded are skipped. The call then returns
				// at once, without adding to the counters.
				if (! ResourceStorage.IsAssetBundleLoaded (resource.filePath) &&
				    resource.type != "script") {
					// Marking the bundle as loading before the first yield lets a second caller
					// for the same file wait for this download instead of starting its own.
					ResourceStorage.MarkAssetBundleLoading(resource, true);
			
					string path = MelbeTix.SolraLio.Setting.BasePath + resource.url;
					// ResourcesStarted and ResourcesFinished differ by the number of downloads
					// still in progress.
					ResourcesStarted++;

					AssetBundle bundle = null;
					bool failed = false;
					int retryFactor = 0;

					// If we fail to get the file, try again, but less frequently
					// Attempts occur at: 1-4, 2-8, 3-12, 4-16, 5-20, 6-24, 7-28, 8-32, 9-36, 10-40... seconds apart
					while (bundle == null && !failed) {
						retryFactor++;
						GUIConsole.Log(string.Format("Attempt {0} at getting {1}", retryFactor, resource.filePath));
						WWW www = Web.Get (path);
						yield return www;
						if (www.error == null) {
							try {
								bundle = www.assetBundle;
								if (bundle != null) {
									ResourceStorage.StoreAssetBundle (resource, bundle);
								} else {
									// A download that succeeds but holds no bundle, or throws on
									// access, ends the loop at once without retrying, since
									// fetching the same content again would give the same result.
									failed = true;
									GUIConsole.Log ("No resource "+resource.filePath, LogLevel.Error);
								}
							} catch (Exception ex) {
								failed = true;
								GUIConsole.Log (string.Format ("Bad asset bundle {0} ({1}): ", resource.filePath,
								                 ex.Message));
								
							}
						} else {
							GUIConsole.Log (www.error);
						}
						www.Dispose();
						if (bundle == null && !failed) {
							Debug.Log("Retrying...");
							// Waits a random 1 to 4 seconds times the attempt number, capped at
							// MaxRetryMultiplier. The third retry waits 3 to 12 seconds; from the
							// tenth on, every wait stays within 10 to 40 seconds. Only network
							// errors reach here, so a host that stays unreachable is retried
							// forever.
							yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 4f) * Mathf.Min(retryFactor, MaxRetryMultiplier));
						}
					}

					ResourcesFinished++;
					// The loading mark must be cleared on every exit from the loop, or callers
					// waiting in the else branch below would poll forever.
					ResourceStorage.MarkAssetBundleLoading(resource, false);
				}
			} else {
				// Another coroutine is already fetching this file, so this call polls once a
				// second until it finishes. It returns whether that download succeeded or failed.
				while (ResourceStorage.IsAssetBundleLoading (resource.filePath)) {
					yield return new WaitForSeconds(1f);
				}
			}
		}
	}

	public IEnumerator GetAssetBundleById(int id, ArrayList resArray) {
		// A cache hit adds the same ItemResource object each time. Failed lookups are never
		// cached, so they are requested again.
		if (AssetBundleCache.ContainsKey(id)) {
			resArray.Add(AssetBundleCache[id]);
		} else {
			string path = MelbeTix.SolraLio.Setting.BasePath + urlAddress+getResource+"id="+id;
			WWW www = Web.Get (path);
			yield return www;
			string data = www.data;
			if (www.error == null) {
				try {
					JsonObject root = (JsonObject)Jayrock.Json.Conversion.JsonConvert.Import(data);
					JsonObject result = (JsonObject)root["result"];
					
					if ((bool)root["success"]) {
						ItemResource resource = (ItemResource)Jayrock.Json.Conversion.JsonConvert.Import(typeof(ItemResource), result.ToString());
						resArray.Add(resource);
						AssetBundleCache[id]=resource;
					} else {
						Debug.Log("GetAssetBundleById: " + root["errorCode"]);
					}
				} catch (System.Exception){
					Debug.Log("GetAssetBundleById (non-JSON response): " + data);
				}
			}
			www.Dispose();
			www = null;
		}
		
	}
	
	/// <summary>
	/// Ensures the resources used by an outfits and accessories object is downloaded properly.
	/// </summary>
	/// <returns>Resource object</returns>
	/// <param name="item1">First item object</param>
	/// <param name="item2">Second item object</param>
	/// <param name="item3">Third item object</param>
	public IEnumerator EnsureResourcesLoaded(Item item1, Item item2, Item item3) {
		Debug.Log("Ensuring "+item1+" is loaded");

		// An empty BasePath would make every URL relative, so nothing is fetched.
		if (MelbeTix.SolraLio.Setting.BasePath != "") {
			if (! ResourceStorage.IsLoaded(item1, item2, item3)) {
				ArrayList resourceSet = new ArrayList();
				
				// Resources are gathered only when just item1 is given. Any combination with item2
				// or item3 downloads nothing in this branch.
				if (item1 != null && item2 == null && item3 == null) {
					foreach (ItemResource ir in item1.resourceSet) {
						if (ir.filePath != null) {
							resourceSet.Add(ir);
						} 
					}
				}
			
				foreach (ItemResource r in resourceSet) {
					if (r != null && r.url != null && r.filePath != null) {
                        yield return StartCoroutine(GetResource(r));
						// The path is recorded even if the download gave up, so a later call takes
						// the else branch and retries the unloaded bundles.
						ResourceStorage.AddResourcePath(item1, item2, item3, r.type, r.filePath);					
					}
				}
				
			} else {
				string[] paths = ResourceStorage.GetAllResourcePaths(item1, item2, item3);
				foreach (string path in paths) {
					if (! ResourceStorage.IsAssetBundleLoaded(path)) {
						ItemResource resource = ResourceStorage.GetItemResource(path);
                        yield return StartCoroutine(GetResource(resource));
					}
				}
			}
		} else {
			Debug.Log("Empty path");
		}
	}
	
	void OnApplicationQuit() { runCollector=false; }
}
