using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class will help to seperate out the data that we need
/// to combine our three colour customizations into one test to see if an item is excluded.
/// </summary>
public class StoreColourItem
{
    /// <summary>
    /// One entry per colour option; several of these are combined to decide whether an item is
    /// excluded.
    /// </summary>
    public string UniqueId = string.Empty;
    public string ColourCategory = string.Empty;
    public string ColourId = string.Empty;
    public Color Colour = Color.white;
    /// <summary>
    /// Null until filled, so any exclusion test must handle a missing list.
    /// </summary>
    public List<string> Excludes = null;
    public int Level = 0;
    public int SoftCost = 0;
    public int HardCost = 0;
    public bool Exclude = false;
    public int Weight = 0;
}
