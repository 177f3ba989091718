/*
 * One furniture row from the CSV: its location, markers, prefab, tint, costs, task category and
 * sound.
 */
using UnityEngine;

public class FurnitureDef
{
    public string Id;
    public string Name;
    public string LocationId;
    public string PlacementMarker;
    public string TaskMarker;
    public string Prefab;
	public Color Colour;
	public int SoftCost;
    public int HardCost;
    public string TaskCategory;
    public string Sound;
}
