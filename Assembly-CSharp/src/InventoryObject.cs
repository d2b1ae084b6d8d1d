using UnityEngine;
using System;

[System.Serializable]
public class InventoryObject
{
	public int itemId;
	public int inventoryId;
	public int instanceId;
	public Vector3 position;
	public Quaternion rotation;
	public bool inUse;

	public UserInventoryEntry userInventory;

	/// <summary>
	/// -1 marks ids not yet assigned by the inventory.
	/// </summary>
	public InventoryObject()
	{
		itemId = -1;
		inventoryId = -1;
		instanceId = -1;
		inUse = true;
		position = Vector3.zero;
		rotation = Quaternion.identity;
	}
	
	/// <summary>
	/// Takes a record of the server's list: id is the placed object's own id, rotation comes as
	/// Euler angles, and the item type is the one of its inventory entry.
	/// </summary>
	public InventoryObject(JsonInventoryObject j) : this()
	{
		instanceId = j.id;
		inventoryId = j.inventoryId;
		position = new Vector3(j.px, j.py, j.pz);
		rotation = Quaternion.Euler(j.rx, j.ry, j.rz);
		userInventory = j.userInventory;
		itemId = userInventory.itemId;
	}
	
	public override string ToString ()
	{
		var s = "InventoryObject {";
		
		// The instance id is written without a label, right after the opening brace.
		s += instanceId;
		
		s += "; itemId="+itemId;
		s += "; p="+position;
		s += "; r="+rotation.eulerAngles;
		s += "; inUse="+inUse+"}";
		
		return s;
	}
}

/// <summary>
/// Flat form for JSON: position and rotation as separate floats, the latter likely Euler angles,
/// with ids defaulting to -1.
/// </summary>
public class JsonInventoryObject
{
	public float px, py, pz;

	public float rx, ry, rz;
	
	public int inventoryId = -1;
	public int id = -1;
	public int userId = -1;

	public UserInventoryEntry userInventory;
}
