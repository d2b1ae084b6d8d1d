using System;
using System.Collections;
using System.Collections.Generic;
using MelbeTix;
using UnityEngine;
using Jayrock.Json;
using Jayrock.Json.Conversion;

/// <summary>
///  This manages a cache of commonly used inventory items (like stamps)
///  which can be used by various panels. You can add items directly in the Unity
///  editor, or if you assign a set of item catagories, it will load overlay items
///  from your server as well. This just helps you avoid re-loading items when
///  you might want several panels showing different catagories of the same type.
///  When the editor instantiates an item, it will make sure it's loaded from here.
/// </summary>
public class InventoryStorage : MonoBehaviour
{
    private static string loadUrl = SolraLio.Setting.BasePath + "inventory/getUserInventories.do";
    public string[] remoteItemTypes;

    public bool isLoadingIcons;

    private bool loading;
    private bool beganLoadingIcons;

    // A cross between a dictionary and a lightweight tree, we keep track of primary
    // item types (e.g. "stamp") and related subcatagories (like "sports", "food", etc)
    // which hold subsequent lists of items (like specific stamps).
    private Dictionary<string, List<Item>> typePrimaries = new Dictionary<string, List<Item>>();
    private Dictionary<string, Dictionary<String, List<Item>>> typeVariants = new Dictionary<string, Dictionary<string, List<Item>>>();

    // used to store and sort item categories
    private static Dictionary<int, List<Item>> categoryStore = new Dictionary<int, List<Item>>();

    public int categoryId = -1; 
    // used to load items into the store

    public long userId = -1;

    // used for assigning things that are not in the real inventory system to an ID
    private int fakeEntryId = 1;

    /// <summary>
    /// all items we know of keyed on the database ID
    /// </summary>
    private Dictionary<int, Item> allItems = new Dictionary<int, Item>();

    /// <summary>
    /// all paid items we own
    /// </summary>
    private Dictionary<int, UserInventoryEntry> myInventory = new Dictionary<int, UserInventoryEntry>();

    /// <summary>
    /// all paid items we own, keyed by the item id
    /// </summary>
    private Dictionary<int, UserInventoryEntry> inventoryByItemId = new Dictionary<int, UserInventoryEntry>();

    public void Awake()
    {
        allItems = new Dictionary<int, Item>();
        // Remote loading is only attempted when types are assigned in the editor. LoadInventory
        // also needs categoryId to be set before it does anything.
        loading = (remoteItemTypes.Length > 0);
    }

    public void SetUseId(long id)
    {
        userId = id;
    }

    // load up all item types specified in the editor
    public IEnumerator LoadAllRemote()
    {
        ResourceIO resIO = ResourceIO.Instance;

        ArrayList items = new ArrayList();
        yield return 0;

        //inventory items, get this now as we need it to figure out which items are paid
        string url = loadUrl + "?categoryId=" + categoryId;
        WWW web = Web.Get(url);
        yield return web;

        if (web.data != null)
        {
            JSON json = JSON.Parse(web.data);
            Debug.Log(web.data);

            // A failed request, an unparsed reply or a missing result leaves the store unchanged,
            // with no error reported to the caller.
            if (json != null && json.Success && json.Result != null)
            {
                // A user ID above zero means the result is read as owned inventory entries.
                // Otherwise it is read as bare Item records, and each one is wrapped in a locally
                // numbered entry.
                if (SolraLio.User.Id > 0)
                {
                    UserInventoryEntry[] userInventory = (UserInventoryEntry[])JsonConvert.Import(typeof(UserInventoryEntry[]), json.Result.ToString());

                    for (int i = 0; i < userInventory.Length; ++i)
                    {
                        AddInventoryEntry(userInventory[i]);
                    }
                }
                else
                {
                    //Those claimed Items not saved in database
                    Item[] localItems = (Item[])JsonConvert.Import(typeof(Item[]), json.Result.ToString());
                    foreach(Item item in localItems)
                    {
                        UserInventoryEntry e = new UserInventoryEntry();
                        e.item = item;
                        // Entries built from local items get IDs counting up from 1 within this
                        // component. They can collide with real server entry IDs if both kinds are
                        // added to the same store.
                        e.id = fakeEntryId++;
                        e.itemId = item.GetItemID();
                        AddInventoryEntry(e);
                    }
                }
            }
        }
    }

    /// <summary>
    /// add an inventory item which we own
    /// </summary>
    /// <param name="entry"></param>
    public void AddInventoryEntry(UserInventoryEntry entry)
    {
        myInventory[entry.id] = entry;
        // AddItem already skips known IDs, and this guard only adds a second check. The entry is
        // still indexed by item ID either way, so a later entry for the same item ID replaces the
        // earlier one in inventoryByItemId.
        if (!allItems.ContainsKey(entry.item.id))
        {
            AddItem(entry.item);
        }
        // There is one entry per item ID, so the last owned copy added wins here. myInventory
        // still holds every copy under its own entry ID.
        inventoryByItemId[entry.item.GetItemID()] = entry;
    }

    public UserInventoryEntry GetInventoryEntry(int id)
    {
        if (myInventory.ContainsKey(id))
        {
            return myInventory[id];
        }
        return null;
    }

    public UserInventoryEntry GetItemEntry(int itemId)
    {
        if (inventoryByItemId.ContainsKey(itemId))
        {
            return inventoryByItemId[itemId];
        }
        return null;
    }

    public IEnumerator BeginLoadingIcons()
    {
        // A second call while loading is running yields once and returns, so only one loader works
        // on the queue at a time.
        if (!beganLoadingIcons)
        {
            // Restarting after a finished run resets the queue and the seen-set. Any items queued
            // in between are dropped, and icons already loaded are not queued again.
            iconsToLoad = new Queue<Item>();
            loadedIcons = new Dictionary<Item, bool>();
            beganLoadingIcons = true;
            ResourceIO resIO = ResourceIO.Instance;
            
            // This loop keeps running, polling once a second, until every known item has been
            // queued at least once, or until a second passes with nothing new queued after the
            // icons asked for are loaded. Items added later through LoadIconFor are picked up on
            // the next pass.
            while (beganLoadingIcons)
            {
                isLoadingIcons = true;
                while (iconsToLoad.Count > 0)
                {
                    Item item = iconsToLoad.Dequeue();
                    Debug.Log(item.iconId);
                    // Items with icon ID 0 or an icon already loaded are skipped, but they still
                    // count as handled in loadedIcons.
                    if (item.iconId != 0 && item.itemIcon == null)
                    {
                        ArrayList resources = new ArrayList();
                        // An icon resource that is already attached is used directly. Otherwise
                        // the asset bundle for iconId fills the list.
                        if (item.icon != null)
                        {
                            // we have a resource already!
                            resources.Add(item.icon);
                        }
                        else
                        {
                            yield return StartCoroutine(resIO.GetAssetBundleById(item.iconId, resources));
                        }

                        foreach (ItemResource resource in resources)
                        {
                            Debug.Log(resource);
                            yield return StartCoroutine(ResourceIO.GetResource(resource));

                            try
                            {
                                item.iconPath = resource.filePath;
                                item.iconURL = resource.url;
                                item.itemIcon = (Texture)ResourceStorage.UseResource(resource.filePath, "item");
                            }
                            catch (InvalidCastException e)
                            {
                                Debug.Log("That icon isn't an image! (" + resource.filePath + ")");
                            }
                        }
                    }
                }
                
                // wait for a while and see if anything new showed up at the end of the queue
                if (loadedIcons.Count >= allItems.Count)
                {
                    isLoadingIcons = false;
                    beganLoadingIcons = false;
                }
                else
                {
                    yield return new WaitForSeconds(1.0F);
                    if (iconsToLoad.Count == 0 && loadedIcons.Count > 0)
                    {
                        isLoadingIcons = false;
                        beganLoadingIcons = false;
                    }
                }
            }
        }
        else
        {
            yield return 0;
        }
    }

    Queue<Item> iconsToLoad = new Queue<Item>();
    Dictionary<Item, bool> loadedIcons = new Dictionary<Item, bool>();

    /// <summary>
    /// Load a bunch of items' icons in at once, the lazy way
    /// </summary>
    /// <param name="items"></param>
    public void LoadIconsFor(List<Item> items)
    {
        foreach (Item i in items)
        {
            LoadIconFor(i);
        }
    }

    /// <summary>
    /// Add an item to the queue of icons to load
    /// </summary>
    public void LoadIconFor(Item item)
    {
        // Each Item object is queued at most once per loader run. The check is on object identity,
        // because Item does not override equality.
        if (!loadedIcons.ContainsKey(item))
        {
            iconsToLoad.Enqueue(item);
            loadedIcons[item] = true;
        }
    }

    /// <summary>
    /// Create an actual instance of item which can be manipulated
    /// on the screen and otherwise used in the editor. 
    /// It should already be loaded in the common inventory.
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public InventoryObject CreateItemInstance(Item item)
    {
        InventoryObject instance = null;

        if (item != null)
        {
            UserInventoryEntry entry = GetItemEntry(item.GetItemID());
            // Only owned items get an instance. Anything else returns null, including items that
            // are loaded but not owned.
            if (entry != null)
            {
                instance = new InventoryObject();
                instance.itemId = item.GetItemID();
                instance.inventoryId = entry.id;
            }
        }

        return instance;
    }

    public void AddItem(Item local)
    {
        Debug.Log(local);

        // Duplicates are rejected by item ID, so a second Item object with the same ID is silently
        // dropped, and the first one stays in every list.
        if (local == null || allItems.ContainsKey(local.GetItemID()))
        {
            return;
        }

        if (!typePrimaries.ContainsKey(local.GetItemType()))
        {
            typePrimaries.Add(local.GetItemType(), new List<Item>());
        }
        
        List<Item> primaryItemList = typePrimaries[local.GetItemType()];
        if (!typeVariants.ContainsKey(local.GetItemType()))
        {
            //  this one stores primaryItemList
            List<Item> primList = new List<Item>();
            // The first item of a type is added to the primary list and becomes the only member of
            // its subtype list, even when its subtype is empty. In that case the variants
            // dictionary gets an "" key that later empty-subtype items never join.
            primList.Add(local);
            primaryItemList.Add(local);

            Dictionary<string, List<Item>> secondaryList = new Dictionary<string, List<Item>>();
            secondaryList[local.GetItemSubType()] = primList;
            
            typeVariants.Add(local.GetItemType(), secondaryList);
        }
        else
        {
            //  it exists already
            Dictionary<string, List<Item>> secondaryList = typeVariants[local.GetItemType()];
            // Items with an empty subtype go straight into the primary list and are never put
            // under a subtype key. An item with a new subtype is also added to the primary list,
            // so each subtype is represented there by its first item.
            if (local.GetItemSubType() != "")
            {
                List<Item> secondList;
                if (secondaryList.ContainsKey(local.GetItemSubType()))
                {
                    secondList = secondaryList[local.GetItemSubType()];
                }
                else
                {
                    primaryItemList.Add(local);
                    secondList = new List<Item>();
                    secondaryList.Add(local.GetItemSubType(), secondList);
                }

                secondList.Add(local);
                secondList.Sort(new ItemNameSorter());
            }
            else
            {
                // import into our primary item list
                primaryItemList.Add(local);
            }
        } // new type list

        //  always sort primary list
        primaryItemList.Sort(new ItemNameSorter());
        // This is added only after the lists are updated, and the duplicate check above reads it.
        // Adding the same item ID twice therefore changes nothing.
        allItems.Add(local.GetItemID(), local);
    }
    
    public void RemoveItem(Item local)
    {
        if (typePrimaries.ContainsKey(local.GetItemType()))
        {
            List<Item> primaryItemList = typePrimaries[local.GetItemType()];
            Dictionary<string, List<Item>> secondaryList = null;
            
            if (typeVariants.ContainsKey(local.GetItemType()))
            {
                secondaryList = typeVariants[local.GetItemType()];
            }
            
            if (primaryItemList != null)
            {
                // The item is removed by reference. A different Item object with the same ID stays
                // in the type lists, but it is still dropped from allItems by ID.
                primaryItemList.Remove(local);
            }
            
            if (secondaryList != null && secondaryList.ContainsKey(local.GetItemSubType()))
            {
                List<Item> secondList = secondaryList[local.GetItemSubType()];
                // An emptied subtype or type key is left in place, so HasType and IsLoaded stay
                // true after every item of a type is removed.
                secondList.Remove(local);
            }
        }

        if (allItems.ContainsKey(local.GetItemID()))
        {
            allItems.Remove(local.GetItemID());
        }
    }

    public bool IsLoading()
    {
        return loading;
    }

    public bool IsLoaded(string type)
    {
        return typePrimaries.ContainsKey(type);
    }

    ArrayList GetTypes()
    {
        return new ArrayList(typePrimaries.Keys);
    }

    public ArrayList GetSubTypes(string type)
    {
        if (typeVariants.ContainsKey(type))
        {
            Dictionary<string, List<Item>> subs = typeVariants[type];
            return ListToArrayList(subs.Keys);
        }

        return new ArrayList();
    }

    public ArrayList GetAllItems()
    {
        if (allItems.Count > 0)
        {
            return ListToArrayList(allItems.Values);
        }
        return new ArrayList();
    }
    
    public ArrayList GetAllPrimaryItems()
    {
        ArrayList returnArray = new ArrayList();
        foreach (string key in typePrimaries.Keys)
        {
            {
                List<Item> primaryList = typePrimaries[key];
                returnArray.AddRange(primaryList);
            }	
        }
        return returnArray;
    }
    
    public Item GetLoadedItem(int id)
    {
        if (allItems.ContainsKey(id))
        {
            return allItems[id];
        }
        return null;
    }

    public ArrayList GetPrimaryItems(string type)
    {
        if (typePrimaries.ContainsKey(type))
        {
            return ListToArrayList(typePrimaries[type]);
        }
        return new ArrayList();
    }

    public bool HasType(string type)
    {
        return typePrimaries.ContainsKey(type);
    }

    public Dictionary<string, List<Item>> GetVariants(string type)
    {
        if (typeVariants.ContainsKey(type))
        {
            return typeVariants[type];
        }
        return new Dictionary<string, List<Item>>();
    }

    public ArrayList GetVariants(string type, string subType)
    {
        ArrayList returnList = null;
        if (type != null && typeVariants.ContainsKey(type))
        {
            Dictionary<string, List<Item>> secondaryList = typeVariants[type];
            // An unknown subtype gives an empty list rather than null, so callers never need a
            // null check.
            if (secondaryList.ContainsKey(subType))
            {
                returnList = ListToArrayList(secondaryList[subType]);
            }
            else
            {
                //  no subsets in this
                returnList = new ArrayList();
            }
        }
        else
        {
            returnList = new ArrayList();
        }
        
        return returnList;
    }

    /// <summary>
    /// Loads the items available and what is owned from the server,
    /// if a category is set and they haven't been loaded yet.
    /// </summary>
    /// <returns>The client inventory coroutine.</returns>
    public IEnumerator LoadInventory()
    {
        Debug.Log("LoadInventory " + categoryId);
        if (categoryId != -1)
        {
            if (loading)
            {
                // The loading flag is cleared only after the fetch finishes, so IsLoading stays
                // true for the whole request. A second call that starts during the request will
                // fetch again.
                yield return this.StartCoroutine(LoadAllRemote());
                loading = false;
            }
        }
    }

    public void ClearInventory()
    {
        //  release item icon resources
        foreach( Item i in allItems.Values )
        {
            ResourceStorage.ReleaseResource(i.iconPath, "item");
            ResourceStorage.ReleaseResource(i.iconPath, "inventory");
        }

        myInventory.Clear();
        inventoryByItemId.Clear();

        allItems.Clear();
        typeVariants.Clear();
        typePrimaries.Clear();
        // Setting this back to true lets the next LoadInventory fetch from the server again.
        loading = true;
    }
    
    public void OnApplicationQuit()
    {
        ClearInventory();
    }

    static ArrayList ListToArrayList(ICollection<Item> list)
    {
        ArrayList returnArray = new ArrayList();
        foreach (Item item in list)
        {
            returnArray.Add(item);
        }
        return returnArray;
    }
    
    static ArrayList ListToArrayList(ICollection<string> list)
    {
        ArrayList returnArray = new ArrayList();
        foreach (string item in list)
        {
            returnArray.Add(item);
        }
        return returnArray;
    }
}

public class UserInventoryEntry
{
    public Item item;
    public bool inUse; //status, which various panels may assign and use themselves
    public long userId;
    public int itemId;
    public int purchasedPrice;
    /// <summary>
    /// This ID is the key in myInventory. It is separate from itemId, which is the key in
    /// inventoryByItemId.
    /// </summary>
    public int id; //The 'itemInventoryId' on the server.
    public Jayrock.Json.JsonObject createDate;
}

public class ItemResource
{
    // The name uses filePath as a corresponding foreign key within the lookup
    public int id; // resource id, not item id
    public string type;
    public string filePath;
    public string url;
    public Item[] itemSet;
    
    public override string ToString()
    {
        return type + ":" + filePath;
    }
}

[Serializable]
public class Item
{
    //  on our server
    public int id;
    public string name;
    public string type;
    /// <summary>
    /// The theme is read as the subtype when items are grouped into the store.
    /// </summary>
    public string theme; // subtype
    public bool isPurchased;
    public int iconId;
    public string iconURL = "";
    public string iconPath = "";

    public int categoryId;
    public string categoryName = "";

    public int maxAllow;
    public string description;
    public ItemResource[] resourceSet;
    public ItemResource icon; // icon resource, not item resource, tricky!
    public Texture itemIcon;	//  loaded separately

    public Item()
    {
    }

    public Item(int itemId, string itemName, string itype, string theme, bool isPurchased, string iconURL, string iconPath,
                int categoryId, int maxAllow, string description)
    {
        this.id = itemId;
        this.name = itemName;
        this.type = itype;
        this.theme = theme;
        this.isPurchased = isPurchased;
        this.iconURL = iconURL;
        this.iconPath = iconPath;
        this.categoryId = categoryId;
        this.maxAllow = maxAllow;
        this.description = description;
    }

    public Item(int categoryId, string categoryName, string iconURL, string iconPath)
    {
        this.categoryId = categoryId;
        this.categoryName = categoryName;
        this.iconURL = iconURL;
        this.iconPath = iconPath;
    }
    
    public override string ToString()
    {
        return "[" + name + ":" + id + " " + type + "/" + theme +"]";
    }

    public int GetItemID()
    {
        return id;
    }

    public string GetItemName()
    {
        return name;
    }

    public string GetItemType()
    {
        return type;
    }

    public string GetItemSubType()
    {
        // An item sent without a theme has no subtype, as one with an empty theme.
        return theme == null ? "" : theme;
    }

    public string GetTheme()
    {
        return theme;
    }

    public bool GetIsPurchased()
    {
        return isPurchased;
    }

    public string GetIconURL()
    {
        return iconURL;
    }

    public string GetIconPath()
    {
        return iconPath;
    }

    public int GetCategoryID()
    {
        return categoryId;
    }

    public int GetMaxAllowed()
    {
        return maxAllow;
    }

    public string GetItemDescription()
    {
        return description;
    }

    public string GetCategoryName()
    {
        return categoryName;
    }
}

public class ItemNameSorter : IComparer<Item>
{
    int IComparer<Item>.Compare(Item x, Item y)
    {
        // This sorts by name using invariant culture. Null names compare lower than any text.
        return System.Collections.Comparer.DefaultInvariant.Compare(x.GetItemName(), y.GetItemName());
    }
}

public class ItemCategory
{
    public string type;
    public int iconId;
    public string name;
    public int id;
    
    public static ItemCategory[] Loaded = new ItemCategory[0];
    
    public static IEnumerator GetCategoriesOfType(string type)
    {
        var url = SolraLio.Setting.BasePath + "experimental/getItemCategory.do?type=" + type;
        ArrayList COLCategory = new ArrayList();
        var www = Web.Get(url);
        yield return www;
        
        // On a network error, Loaded becomes an empty array instead of keeping the earlier
        // categories.
        if (www.error == null)
        {
            JsonObject jsonObj = (JsonObject)Jayrock.Json.Conversion.JsonConvert.Import(www.data);
            Debug.Log(www.data);
            if ((bool)jsonObj["success"])
            {
                JsonArray category = (JsonArray)jsonObj["result"];
                
                foreach (JsonObject cate in category)
                {
                    ItemCategory itemCate = (ItemCategory)JsonConvert.Import(typeof(ItemCategory), cate.ToString());
                    COLCategory.Add(itemCate);
                    
                }
            }
            else
            {
                GUIConsole.Log("GetCategoriesOfType " + type + ": " + jsonObj["errorMessage"]);
            }
        }
        
        // Categories from the latest call always replace the earlier ones. Callers of different
        // types share this single static array.
        Loaded = (ItemCategory[])COLCategory.ToArray(typeof(ItemCategory));
            
        www.Dispose();
    }
}
