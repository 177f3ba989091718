// The home area's scene parts: the character of an NPC's home.
using System.Linq;
using UnityEngine;

public static partial class Program
{
    static partial void RegisterHome()
    {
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
