/*
 * Exposes the local player through the Friend type, so code that handles friends can treat the
 * player like any other entry. Each property looks up a game component and reads its current value
 * on every access, so the record holds no state of its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerFriendRecord : Friend
{
    public override string Id
    {
        get { return GameManager.Instance.GetGtComponent<Player>().PlayerId; }
    }

    public override string Name
    {
        get { return GameManager.Instance.GetGtComponent<VariableTable>().GetString("player_name"); }
    }

    public override string Username
    {
        get { return GameManager.Instance.GetGtComponent<VariableTable>().GetString("player_username"); }
    }

    public override double Fame
    {
        get { return GameManager.Instance.GetGtComponent<FameManager>().PlayerFame; }
    }

    public override Player.SexType Sex
    {
        get { return GameManager.Instance.GetGtComponent<Player>().Sex; }
    }

    public override Dictionary<string, string> Customizations
    {
        get { return GameManager.Instance.GetGtComponent<Player>().CustomizationHandler.EquippedCustomizations; }
    }

    public override Dictionary<string, string> CustomizationColours
    {
        get { return GameManager.Instance.GetGtComponent<Player>().CustomizationHandler.EquippedColours; }
    }

    public override List<string> UnlockedItems
    {
        // Builds a new list from the handler's unlocked items, so callers that add or remove
        // entries change only their own copy.
        get { return new List<string>(GameManager.Instance.GetGtComponent<Player>().CustomizationHandler.UnlockedItems); }
    }
}
