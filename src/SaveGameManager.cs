/*
 * Sets the three salt strings before the base Awake runs, so base initialization sees them.
 */
using pellaNo.Manager;

public class SaveGameManager : gtSaveGameManager
{
    public override void Awake()
    {
        GetSalt = "GET_SALT_PLACEHOLDER";
        SaveSalt = "SAVE_SALT_PLACEHOLDER";
        DeleteSalt = "DELETE_SALT_PLACEHOLDER";

        base.Awake();
    }
}
