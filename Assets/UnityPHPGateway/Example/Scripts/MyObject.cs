/*
 * Holds a string and a Vector3, each with a default value.
 */
using UnityEngine;
using System;

public class MyObject
{
    public string str = "Local String";
    public Vector3 vec = new Vector3();
}
