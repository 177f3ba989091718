/*
 * Sets up the game's list data from a configured JSON folder and file once loading has finished,
 * and logs an error if the configuration is empty or the base initialisation fails.
 */
using UnityEngine;
using pellaNo;
using pellaNo.Manager;
using eRes = gtErrorCode;

public class ListManager : gtListManager
{
    public string JsonFolder = "GameContent/Lists";
    public string JsonFile = "lists";
    public int MaxListCategories = 1024;

    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        // Init is skipped when either path part is empty.
        if (string.IsNullOrEmpty(JsonFolder) || string.IsNullOrEmpty(JsonFile))
        {
            Debug.LogError("Failed to load list manager due to missing configuration info.");
            return;
        }

        // MaxListCategories is passed on to the base initialiser as its category limit.
        eRes result = Init(JsonFolder, JsonFile, MaxListCategories);
        if (result != eRes.SUCCESS)
        {
            gtLogger.LogError("Failed load list manager with json file at '" + JsonFile + "'.");
        }
    }
}
