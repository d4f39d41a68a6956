/*
 * Holds one terrain cell's height, 2D position and a flag saying whether it was added.
 */
using UnityEngine;
using ULIB;

[ExecuteInEditMode]
public struct TerrainCell
{ public float heightAtCell;    public Vector2 position;    public bool isAdded; }
