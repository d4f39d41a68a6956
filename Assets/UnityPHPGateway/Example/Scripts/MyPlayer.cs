/*
 * Declares two player records, each with a prefab number, position and Transform. MyPlayer also
 * has health and an inventory map, and its Transform is marked NonSerialized.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class MyGamePlayer
{
	public int Num;
	public Vector3 Pos = new Vector3();
	public Transform Transform;
}

public class MyPlayer
{
	public int Num;
	[NonSerialized]
	public Transform Transform;
	public Vector3 Pos = new Vector3();
	public int healt = 100;
	public Dictionary<int, InventoryItems> items = new Dictionary<int, InventoryItems>();
}
