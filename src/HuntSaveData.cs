/*
 * Holds one hunt's saved state: the seconds timestamp when it is available again.
 */
using UnityEngine;

public class HuntSaveData
{
	public int NextAvailable;
}
