// The home area's scene parts and buttons: the character of an NPC's home; the furniture task's button, its option
// buttons and the pet's food bowl and option buttons.
using System;
using System.Linq;
using UnityEngine;

public static partial class Program
{
    /// <summary>
    /// The home's buttons (ButtonTable): a furniture task's button (it opens its options), a furniture option's and a
    /// pet option's. The food bowl's task button is wired with its prefab (below).
    /// </summary>
    static readonly (Type, string, string, object)[] HomeButtons =
    {
        (typeof(FurnitureClickable), "OnClick", null, null),
        (typeof(FurnitureOption), "OnClick", null, null),
        (typeof(PetOption), "OnClick", null, null),
    };

    static partial void RegisterHome()
    {
        ButtonTable.AddRange(HomeButtons);
        // The pet's food bowl: its first child is its task button (hidden while the pet waits out its cooldown), which
        // opens the pet's options.
        PrefabSetups.Add(component =>
        {
            if (!(component is FurnitureManager)) return;
            var bowl = (FoodBowl)PartField(component, "foodBowlPrefab");
            ButtonCalls(bowl.transform.GetChild(0).gameObject, bowl, "OnClick");
        });

        // An NPC home's scene (a scene of the NPC homes file) holds a character at its first chat marker, where the NPC
        // whose home is visited stands.
        SceneParts.Add((location, data, sceneName) =>
        {
            if (data == null || !CsvRows("Scene/HomeManager/npcHomeCSV").Any(r => r[0] == data.UniqueId)) return;
            GameObject marker = NewChild(location, "_chat0_marker");
            marker.SetActive(false);
            marker.AddComponent<CharacterFactory>();
            marker.SetActive(true);
        });
    }
}
