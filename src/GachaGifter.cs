/*
 * Tracks, for each daily giftbox, the Unix time its timer last started, and grants the box once
 * that timer has run out. The constructor subscribes to the VariableTable and seeds one entry per
 * DailyBox; Init overwrites those entries with stored times, UpdateGiftTime checks them on resume,
 * and GiveDailyGift unlocks a box. A granted box's time is parked at uint.MaxValue, so it is not
 * granted again until daily_giftbox_available is set to 1, which restarts every timer at the
 * current time.
 */
using pellaNo;
using pellaNo.Manager;
using pellaNo.Utilities;
using System.Collections.Generic;
using UnityEngine;

public class GachaGifter
{
    public GachaGifter(GachaManager gachaManager)
    {
        this.gachaManager = gachaManager;
        
        variableTable = GameManager.Instance.GetGtComponent<VariableTable>();
        variableTable.OnValueSetEvent += HandleOnValueSetEvent;
        
        // Populate the previous gift times
        uint currentTime = gtTime.SecondsSince1970();
        PreviousGiftTimes = new Dictionary<string, uint>();

        foreach(GachaDataManager.Giftbox box in gachaManager.Data.Giftboxes.Values)
        {
            if(box.Type == GachaDataManager.GiftboxType.DailyBox)
            {
                // variableTable must be assigned before this check, since IsDailyGiftboxAvailable
                // reads it; when daily gifts are unavailable the timer starts parked instead of at
                // the current time.
                uint emptyPreciousGiftTime = currentTime;
                
                if(!IsDailyGiftboxAvailable())
                    emptyPreciousGiftTime = uint.MaxValue;
                
                PreviousGiftTimes.Add(box.UniqueId, emptyPreciousGiftTime);
            }
        }
    }
    
    #region Private Members

    private GachaManager gachaManager;
    private VariableTable variableTable;
    #endregion

    #region Public Properties

    /// <summary>The Unix Time of the last gift delivered of each type of gift. </summary>
    public Dictionary<string, uint> PreviousGiftTimes { get; private set; }
    
    #endregion
    
    /// <summary>
    /// Used to update PreviousGiftTime when a box becomes available.
    /// </summary>
    private void HandleOnValueSetEvent(string key, int value)
    {
        if(key == "daily_giftbox_available" && value == 1 && variableTable.GetValue(key) != 1)
        {
            uint time = gtTime.SecondsSince1970();

            // Keys are copied first so values can be written while looping; every entry, parked or
            // not, restarts at the current time.
            string[] keys = new string[PreviousGiftTimes.Keys.Count];
            PreviousGiftTimes.Keys.CopyTo(keys, 0);

            foreach (string k in keys)
                PreviousGiftTimes[k] = time;
        }
    }

    #region Public Interface
    
    /// <summary>
    /// Called from Gacha manager with the stored previous gift times.
    /// </summary>
    public void Init(Dictionary<string, uint> previousGiftTimes)
    {
        string[] keys = new string[previousGiftTimes.Keys.Count];
        previousGiftTimes.Keys.CopyTo(keys, 0);

        foreach(string k in keys)
        {
            // Stored entries for ids that have no daily box in the current data are ignored.
            if (PreviousGiftTimes.ContainsKey(k))
                PreviousGiftTimes[k] = previousGiftTimes[k];
        }
    }
    
    /// <summary>
    /// Returns the seconds remaining in the daily giftbox timer.
    /// </summary>
    public int GetSecondsRemaining(string giftboxId)
    {
        if (PreviousGiftTimes != null && PreviousGiftTimes.ContainsKey(giftboxId) && gachaManager.Data.Giftboxes.ContainsKey(giftboxId))
        {
            // A parked timer never runs out.
            if (PreviousGiftTimes[giftboxId] == uint.MaxValue)
                return int.MaxValue;
            
            uint time = gtTime.SecondsSince1970();
            
            GachaDataManager.Giftbox box = gachaManager.Data.Giftboxes[giftboxId];
            int timerLengthInSeconds = box.DailyTimerLength * 3600;
            
            // For example, a 24-hour box last reset 1000 seconds ago gives 86400 minus 1000, which
            // is 85400; once the timer is overdue the result is negative.
            int timeSinceLastGift = (int)(time - PreviousGiftTimes[giftboxId]);
            
            return timerLengthInSeconds - timeSinceLastGift;
        }
        else
            return int.MaxValue;
    }

    /// <summary>
    /// Called on app resume, gives the daily gifts whose timers have run out.
    /// </summary>
    public void UpdateGiftTime()
    {
        if (!IsDailyGiftboxAvailable())
            return;
        
        uint time = gtTime.SecondsSince1970();
        
        string[] keys = new string[PreviousGiftTimes.Keys.Count];
        PreviousGiftTimes.Keys.CopyTo(keys, 0);
        
        foreach(string k in keys)
        {
            if(!string.IsNullOrEmpty(k) && gachaManager.Data.Giftboxes.ContainsKey(k))
            {
                GachaDataManager.Giftbox box = gachaManager.Data.Giftboxes[k];
                // The 3600L makes this long arithmetic, so a timer longer than the current time
                // cannot wrap around; a parked uint.MaxValue entry never passes.
                if(time - box.DailyTimerLength * 3600L >= PreviousGiftTimes[k])
                {
                    GiveDailyGift(k);
                }
            }
        }
    }

    public void GiveDailyGift(string giftboxId)
    {
        if (gachaManager.GiftboxIsActive(giftboxId))
        {
            // The timer is parked before unlocking; if the box is not active the time is left
            // unchanged, so the next resume tries again.
            PreviousGiftTimes[giftboxId] = uint.MaxValue; // Infinite time
            gachaManager.UnlockGiftbox(giftboxId, 1);
        }
    }
    #endregion

    private bool IsDailyGiftboxAvailable()
    {
        NetworkManager networkManager = GameManager.Instance.GetGtComponent<NetworkManager>();
        Player player = GameManager.Instance.GetGtComponent<Player>();

        if(variableTable != null && networkManager != null && player != null && !player.IsFullCheater && variableTable.GetValue("daily_giftbox_available") == 1 && variableTable.GetValue("giftbox_menu") == 1 && !KillSwitchManager.IsKilled("gacha"))
        {
            return true;
        }
        
        return false;
    }
    
    private void OnDestroy()
    {
        variableTable.OnValueSetEvent -= HandleOnValueSetEvent;
    }
}
