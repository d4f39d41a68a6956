/*
 * Holds a node's position, starting at the origin, and its width.
 */
using UnityEngine;

public class RiverNodeObject {
    public Vector3 position			= new Vector3 (0f, 0f, 0f);
    public float width;

    public RiverNodeObject () {

    }
}
