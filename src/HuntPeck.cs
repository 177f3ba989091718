/*
 * Gates hunt activation behind a per-hunt cooldown kept in save data, and rolls chance-based
 * currency rewards. Initialize must run first: it stores the save record and callback, then hands
 * the definition to the base type. ActivateHunt refuses while the stored next-available time is
 * still in the future. Otherwise it runs the base activation, stamps the next time and reports the
 * changed record through the callback.
 */
using System;
using UnityEngine;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Utilities;
using UnityEngine.EventSystems;

public class HuntPeck : gtHuntPeck
{
    protected HuntSaveData saveData;
    protected HuntPeckManager.HuntSaveDataUpdated saveDataCallback;

    /// <summary>
    /// Must be called before ActivateHunt, because saveData and saveDataCallback are dereferenced
    /// whenever def.Cooldown is above zero.
    /// </summary>
    public void Initialize(pellaNo.Manager.gtHuntPeckDef def, HuntSaveData saveData, HuntPeckManager.HuntSaveDataUpdated saveDataCallback)
    {
        this.saveData = saveData;
        this.saveDataCallback = saveDataCallback;
        base.Initialize(def);
    }

    public override void ActivateHunt(BaseEventData baseEvent)
    {
        if (def == null)
        {
            gtLogger.LogError("hunt", "Attempting to activate a Hunt without properly initializing with a definition. Did you specify the wrong HuntPeck?");
            return;
        }

        // With Cooldown 300 and NextAvailable set to T+300, any activation before second T+300
        // returns here silently. A cooldown of 0 skips the check entirely.
        if (def.Cooldown > 0 && saveData.NextAvailable > (long)gtTime.SecondsSince1970())
        {
            return;
        }

        base.ActivateHunt(baseEvent);

        if (def.Cooldown > 0)
        {
            // The timestamp is set only after base activation, so a blocked call never extends the
            // wait. Example: activating at 1000 with Cooldown 300 stores 1300.
            saveData.NextAvailable = (int)gtTime.SecondsSince1970() + def.Cooldown;

            this.saveDataCallback(def, saveData);
        }
    }

    protected override int GenerateReward(string name, int min, int max, int chance, Vector2 generatePos)
    {
        int rand = 0;
        // The integer Range(0,100) yields 0..99, so chance 25 passes on 25 of the 100 values.
        // Chance 100 or more always passes and 0 or less never does. Range(min, max + 1) makes max
        // inclusive.
        if (UnityEngine.Random.Range(0,100) < chance)
        {
            rand = UnityEngine.Random.Range(min, max + 1);
        }

        // A failed roll, or a roll of 0 when min is 0, produces no reward and no analytics entry.
        if (rand > 0)
        {
            GameManager.Instance.GetGtComponent<RewardManager>().GenerateReward(generatePos, name, rand);
            if (name == "gems")
            {
                GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySource(rand, "hc", "Game", "Hunt", null);
            }
            else if (name == "cash")
            {
                GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySource(rand, "sc", "Game", "Hunt", null);
            }

        }

        // Returns 0 whatever amount was generated.
        return 0;
    }
}
