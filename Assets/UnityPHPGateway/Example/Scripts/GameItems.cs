/*
 * Plain data classes: a numbered item and an inventory item with an icon and a count.
 */
using UnityEngine;

public class GameItems
{
    public int num;
}

public class InventoryItems : GameItems
{
    public Texture2D icon;
    public int count;
}
