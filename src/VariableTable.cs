/*
 * Extends the shared variable table so that setting integer values can trigger tracking and notify
 * listeners, and so that both value maps persist through the save system. On post-load it merges
 * any saved integer and string maps into the inherited dictionaries, then wraps those same
 * dictionaries in a new SaveFile. It also subscribes to save triggers and to server variable-table
 * messages. Pushed server values go through SetValue and SetString, so they hit the same hooks as
 * local changes. DataUpdated copies both maps into the save file whenever the data changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Web;
using MiniJSON;

/*! \brief Implements game specific functionality for setting variables
 * 	\ingroup ImplementationRef
 *
 *  \details Primary use is intercepting kk_tutorial_done value being set to 1.  Once it
 *  is set to 1, notifies tracking manager of tutorial completion.  Also responsible for writing
 *  a save file j_VariableTable.  Responsible for converting raw server pushes into strings.
 *  \sa pellaNo.gtVariableTable
 *  \sa Variable_String
 */
public class VariableTable : pellaNo.gtVariableTable
{
    /// <summary>
    /// Saved data whose META version differs skips the value copy in LoadSavedData. It still runs
    /// the install_version and ab_group steps and is reported as loaded.
    /// </summary>
    private const int currentSaveVersion = 1;

    private const string saveDataId = "VariableTable";
    private const string numberDataId = "NumberValues";
    private const string stringDataId = "StringValues";
	
    private SaveFile saveData = null;

    //What to do when a value is set?
    public delegate void ValueSetDelegate(string key, int value);
    /// <summary>
    /// Starts with an empty handler so the event can be raised without a null check when nothing
    /// has subscribed.
    /// </summary>
    public event ValueSetDelegate OnValueSetEvent = delegate(string a,int b){return;};
	
    public VariableTable()
    {
    }


    /// <summary>
    /// The tracking calls run on every call that sets kk_tutorial_done to 1, including repeats and
    /// server pushes. Listeners are invoked before base.SetValue runs.
    /// </summary>
    public override void SetValue(string key, int value)
    {
        //we reached the end of the tutorial, track the end
        if(key == "kk_tutorial_done" && value == 1)
        {
			// astats
			if(AStats_Wrapper.Instance != null)
				AStats_Wrapper.Instance.LogTutorialComplete();
			
			// adjust
			com.adjust.sdk.AdjustEvent adj = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN");
			com.adjust.sdk.Adjust.trackEvent(adj);
        }

        OnValueSetEvent(key, value);
        base.SetValue(key, value);
    }

    #region implemented abstract members of gtSaveGameManager

    /// <summary>
    /// The Application.isPlaying guard keeps the save and messaging setup out of non-play contexts.
    /// </summary>
    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();
        if (Application.isPlaying)
        {
            SaveGameManager sgm = GameManager.Instance.GetGtComponent<SaveGameManager>();
            //Attempt to read currently saved data if it exists
            Dictionary<string, object> loadedSaveData = sgm.GetSaveData(saveDataId) as Dictionary<string, object>;
            if (loadedSaveData != null)
            {
                // Loading comes before SetUpSaveData so the new SaveFile wraps the dictionaries
                // that already hold the restored values. SetUpSaveData also runs when
                // LoadSavedData returns false.
                LoadSavedData(loadedSaveData);
                SetUpSaveData();
            }
            else   //Setup a new save file
            {
                SetUpSaveData();
                gtLogger.LogWarning("variable table", "Did not find variable table save data. If this is not the first time launching the game, there may be a problem.");
            }

            // Registered after saveData exists, so the first save trigger has a file to finalize.
            sgm.OnGameSaveHighestTriggered += OnSaveTriggered;

            MessagingManager mmanager = GameManager.Instance.GetGtComponent<MessagingManager>();
            if (mmanager != null)
            {
                mmanager.RegisterHandler((uint)MessagingManager.MESSAGE.VAR_TABLE, OnVarReceived);
            }
        }
    }

    /// <summary>
    /// Has no effect until SetUpSaveData has created saveData.
    /// </summary>
    protected override void DataUpdated()
    {
        if (saveData != null)
        {
            saveData.UpdateInSave(numberDataId, numberValues, false);
            saveData.UpdateInSave(stringDataId, stringValues, false);
        }
    }

    /// <summary>
    /// Merges into the existing dictionaries: saved keys overwrite current ones, and keys absent
    /// from the save stay as they are. It returns false when META is missing or either map is
    /// missing or not a dictionary. Integers may already be applied when the strings check then
    /// fails. Convert.ToInt32 accepts the boxed JSON number types and rounds doubles to the nearest
    /// even integer, so 2.5 becomes 2.
    /// </summary>
    private bool LoadSavedData(Dictionary<string, object> loadedData)
    {
        //Check previously saved values
        //Meta Data
        if (loadedData != null && loadedData.ContainsKey("META"))
        {
            SaveMetaData metaData = new SaveMetaData((Dictionary<string, object>)loadedData["META"]);
            if (metaData.Version == currentSaveVersion)
            {
                if (!loadedData.ContainsKey(numberDataId) || !loadedData.ContainsKey(stringDataId))
                {
                    return false;
                }

                Dictionary<string, object> numbers = loadedData[numberDataId] as Dictionary<string, object>;
                if (numbers == null)
                {
                    return false;
                }
                foreach (KeyValuePair<string, object> kp in numbers)
                {
                    if (!numberValues.ContainsKey(kp.Key))
                    {
                        numberValues.Add(kp.Key, Convert.ToInt32(kp.Value));
                    }
                    else
                    {
                        numberValues[kp.Key] = Convert.ToInt32(kp.Value);
                    }
                }

                Dictionary<string, object> strings = loadedData[stringDataId] as Dictionary<string, object>;
                if (strings == null)
                {
                    return false;
                }
                foreach (KeyValuePair<string, object> kp in strings)
                {
                    if (!stringValues.ContainsKey(kp.Key))
                    {
                        stringValues.Add(kp.Key, (string)kp.Value);
                    }
                    else
                    {
                        stringValues[kp.Key] = (string)kp.Value;
                    }
                    // Each restored string is also registered with stringManager, not only stored
                    // in stringValues.
                    stringManager.AddString(kp.Key, (string)kp.Value);
                }
            }
        }
        else
        {
            //Bad Save Data
            gtLogger.LogError("Saving", "VariableTable.LoadSavedData() was handed data with no {0} key!", "META");
            return false;
        }
        // Only reached by a successful parse. A missing install_version is filled from PlayerPrefs
        // if present; otherwise the current app version is written to both the table and
        // PlayerPrefs.
        if (GetString("install_version") == null)
        {
            if (PlayerPrefs.HasKey("install_version"))
            {
                SetString("install_version", PlayerPrefs.GetString("install_version"));
            }
            else
            {
                string currentVersion = gtApplication.GetAppVersion();
                SetString("install_version", currentVersion);
                PlayerPrefs.SetString("install_version", currentVersion);
                PlayerPrefs.Save();
            }
        }

        // A table value of 0 counts as unset and is taken from PlayerPrefs, which gives 0 when the
        // key is absent; otherwise the table value wins. For example, table 0 and prefs 3 gives a
        // table value of 3, while table 2 and prefs 3 rewrites prefs to 2.
        if (GetValue("ab_group") == 0)
        {
            SetValue("ab_group", PlayerPrefs.GetInt("ab_group"));
        }
        else if (PlayerPrefs.GetInt("ab_group") != GetValue("ab_group"))
        {
            PlayerPrefs.SetInt("ab_group", GetValue("ab_group"));
            PlayerPrefs.Save();
        }

        return true;
    }

    /// <summary>
    /// Replaces any earlier saveData. The file holds the live numberValues and stringValues
    /// dictionaries under their ids.
    /// </summary>
    private void SetUpSaveData()
    {
        saveData = new SaveFile(new SaveMetaData(saveDataId, currentSaveVersion));
        saveData.AddToSave(numberDataId, numberValues);
        saveData.AddToSave(stringDataId, stringValues);
    }

    private bool OnSaveTriggered(string bucket)
    {
        if (saveData != null)
        {
            // Dirty is read before DoFinalize, so RegisterSaveData gets the state from before
            // finalizing.
            bool wasDirty = saveData.Dirty;
            if (saveData.DoFinalize())
            {
                GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, wasDirty);
                return true;
            }
        }
        gtLogger.LogWarning(saveDataId, "Failed to finalize save data!");
        return false;
    }

    //Parse the raw server values
    void OnVarReceived(List<gtMessage> messages)
    {
        foreach (gtMessage message in messages)
        {
            if (!message.MsgData.ContainsKey("msg_data"))
            {
                string jsonString = Json.Serialize(message.MsgData);
                gtLogger.LogError("vartable", string.Format("Received a vartable message that did not contain msg_data node: {0}", jsonString));
                continue;
            }
            Dictionary<string, object> msgData = message.MsgData["msg_data"] as Dictionary<string, object>;
            if (msgData == null)
            {
                gtLogger.LogError("vartable", string.Format("Received a vartable message that had bad msg_data"));
                continue;
            }
            if (!msgData.ContainsKey("string_vars"))
            {
                gtLogger.LogError("vartable", string.Format("Received a vartable message that did not contain string_vars node"));
                continue;
            }
            if (!msgData.ContainsKey("int_vars"))
            {
                gtLogger.LogError("vartable", string.Format("Received a vartable message that did not contain int_vars node"));
                continue;
            }

            Dictionary<string, object> intVars = msgData["int_vars"] as Dictionary<string, object>;

            if (intVars != null && intVars.Count != 0)
            {
                foreach (KeyValuePair<string, object> kvp in intVars)
                {
                    int value = Convert.ToInt32(kvp.Value);
                    SetValue(kvp.Key, value);
                }
            }

            Dictionary<string, object> stringVars = msgData["string_vars"] as Dictionary<string, object>;

            if (stringVars != null && stringVars.Count != 0)
            {
                foreach (KeyValuePair<string, object> kvp in stringVars)
                {
                    string value = (string)kvp.Value;
                    SetString(kvp.Key, value);
                }
            }

        }
    }


    #endregion
}
