/*
 * Records a prefab number and position for one spawned object. The empty constructor leaves both
 * at zero.
 */
using UnityEngine;

public class MySpawn
{
	public int Num;
	public Vector3 Pos = new Vector3();
	
	
	public MySpawn () {}
	
	public MySpawn (int numberPrefab, Vector3 myPosition)
	{
		Num = numberPrefab;
		Pos = myPosition;
	}	
}
