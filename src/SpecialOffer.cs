/*
 * Wraps one Promo with per-offer state (expired, active, start, end) persisted under the promo's
 * id. The constructor restores saved state, writes the saved times back into the Promo, schedules
 * a reminder and subscribes to game saves. UpdateOffer moves the state forward. GemSale promos
 * follow IAPManager's live offers; other promos start when CheckOfferBecomingActive passes, which
 * sets times, saves and opens the promo screen. TriggerOfferEnd closes an offer and persists it,
 * and OnSaveTriggered hands the save file to SaveGameManager.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo;
using pellaNo.Manager;

public class SpecialOffer 
{
    /// <summary>
    /// Written into the save metadata of each offer.
    /// </summary>
    const int currentSaveVersion = 1;
    const string ExpiredOfferKey = "ExpiredOffer";
    const string ActiveOfferKey = "ActiveOffer";
    const string OfferStartTimeKey = "OfferStartTime";
    const string OfferEndTimeKey = "OfferEndTime";

    /// <summary>
    /// Compared with Data.PlayerPurchaseStatus; a payer is a player whose has_purchased_iap value
    /// is 1.
    /// </summary>
    private const int PurchaseStatus_All = 1;
    private const int PurchaseStatus_Payer = 2;
    private const int PurchaseStatus_NonPayer = 3;

    /// <summary>
    /// Crossover promo ids; activating either one expires the other.
    /// </summary>
    public const string SpecialOffer_CrossoverKKFirst = "crossover_kk_first";
    public const string SpecialOffer_CrossoverKKHFirst = "crossover_kkh_first";

    /// <summary>
    /// Created by the first UpdateSaveData call and updated in place after that.
    /// </summary>
    private SaveFile SaveData;

    private string localNotificationText;
    private string storeiapid;

    private PromoManager promoManager;
    private Player player;
    private VariableTable varTable;
    private QuestManager questMan;

    private bool isExpiredOffer;
    private bool isOfferActive;
    private uint offerStartTime;
    private uint offerEndTime;
    private bool isValidOffer;
 
    private Promo data;

    /// <summary>
    /// Methods here overwrite this Promo's StartTime and EndTime with the offer's real times.
    /// </summary>
    public Promo Data { get { return data; } }
    public string UniqueId { get { return Data.PromoID; } }
    public string Notification { get { return localNotificationText; } }
    public bool IsActive { get { return isOfferActive; } set { isOfferActive = value; } }
    public bool IsExpired { get { return isExpiredOffer; } set { isExpiredOffer = value; } }
    public string StoreIapId { get { return storeiapid; } }

    /// <summary>
    /// promoManager, player, varTable and questMan are fetched only at the end, so the later checks
    /// depend on construction having finished.
    /// </summary>
    public SpecialOffer(Promo data, string hourNotificationText, string storeiapid)
    {
        this.data = data;

        localNotificationText = hourNotificationText;
		this.storeiapid = storeiapid;
        IsThisValid();

        if (isValidOffer)
        {
            SaveGameManager sgm = GameManager.Instance.GetGtComponent<SaveGameManager>();
            // Without saved data, the flags stay false and the times stay 0, and a fresh save
            // entry is created.
            Dictionary<string, object> saveData = sgm.GetSaveData(UniqueId) as Dictionary<string, object>;

            if (saveData != null)
            {
                if (saveData.ContainsKey(ExpiredOfferKey))
                {
                    isExpiredOffer = (bool)saveData[ExpiredOfferKey];
                }
                if (saveData.ContainsKey(ActiveOfferKey))
                {
                    isOfferActive = (bool)saveData[ActiveOfferKey];
                }
                if (saveData.ContainsKey(OfferEndTimeKey))
                {
                    // The value is unboxed as long and then narrowed, because a direct (uint)
                    // unbox succeeds only if a uint was boxed.
                    offerEndTime = (uint)(long)saveData[OfferEndTimeKey];
                    
                    // Need to update the daata to reflect what is saved, 
                    // Cause the saved Data from server, may be wrong end time.
                    data.EndTime = offerEndTime;
                }
                if (saveData.ContainsKey(OfferStartTimeKey))
                {
                    offerStartTime = (uint)(long)saveData[OfferStartTimeKey];

                    // Need to recheck the data if it is not a valid time.
                    if (offerStartTime > 0)
                    {
                        // A saved start of 0 leaves data.StartTime alone, and TriggerOfferStart
                        // reads that value as the offer's length.
                        data.StartTime = offerStartTime;
                    }
                }

                // The reminder fires one hour before the saved end, as a delay from now; none is
                // scheduled once an hour or less remains.
                long announceTime = (long)offerEndTime - gtTime.SecondsSince1970() - 3600;
                if (!string.IsNullOrEmpty(localNotificationText) && isOfferActive && announceTime > 0)
                {
                    // With the end two hours away, announceTime is 3600 and the reminder fires in
                    // one hour.
                    GameManager.Instance.GetGtComponent<NotificationManager>().ScheduleNotification("offer_" + UniqueId, (int)announceTime, localNotificationText);
                }

                // Rewrites the entry so SaveData exists for OnSaveTriggered.
                UpdateSaveData();
            }
            else
            {
                UpdateSaveData();
            }

            sgm.OnGameSaveHighestTriggered += OnSaveTriggered;
        }

        promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
        player = GameManager.Instance.GetGtComponent<Player>();
        varTable = GameManager.Instance.GetGtComponent<VariableTable>();
        questMan = GameManager.Instance.GetGtComponent<QuestManager>();
    }

    /// <summary>
    /// Runs the state step for this offer; GemSale promos take a separate path from all others.
    /// </summary>
    public void UpdateOffer()
    {
        if(data.PromoType == PromoTypes.GemSale)
        {
            IAPManager iapMan = GameManager.Instance.GetGtComponent<IAPManager>();

            if(isOfferActive)
            {   
                int offernotiftime = 0;
                string offernotifstring = string.Empty;

                // An active GemSale extends its end to any live IAP offer ending later, and takes
                // the reminder settings from the last offer that extended it.
                foreach(IAPManager.ActiveIAPOfferData OfferData in iapMan.ActiveIAPOffers) 
                {
                    if(OfferData.EndTime > gtTime.SecondsSince1970() && OfferData.EndTime > offerEndTime)
                    {
                        offerEndTime = OfferData.EndTime;
                        data.EndTime = OfferData.EndTime;

                        if (iapMan.IapOffers[OfferData.ActiveUID] != null)
                        {
                            offernotiftime = iapMan.IapOffers[OfferData.ActiveUID].NotifTime;
                            offernotifstring = iapMan.IapOffers[OfferData.ActiveUID].NotifString;
                        }
                    }
                }

                // Delay is remaining seconds minus the offer's lead time: 7200 remaining with
                // NotifTime 1800 schedules in 5400. The same id is reused on each call.
                int newnotiftime = (int) (offerEndTime - gtTime.SecondsSince1970()) - offernotiftime;

                if (!string.IsNullOrEmpty(offernotifstring) && newnotiftime > 0)
                {
                    GameManager.Instance.GetGtComponent<NotificationManager>().ScheduleNotification("offer_" + UniqueId, newnotiftime, offernotifstring);
                }

                if(gtTime.SecondsSince1970() >= offerEndTime && isOfferActive)
                {
                    isExpiredOffer = true;
                    isOfferActive = false;
                }
            }
            else
            {
                // An inactive GemSale starts now if any IAP offer is live, running to the latest
                // such end.
                uint highestEnd = 0;

                int highestnotiftime = 0;
                string highestnotifstring = string.Empty;

                foreach (IAPManager.ActiveIAPOfferData OfferData in iapMan.ActiveIAPOffers)
                {
                    if (OfferData.EndTime > highestEnd && OfferData.EndTime > gtTime.SecondsSince1970())
                    {
                        highestEnd = OfferData.EndTime;

                        if (iapMan.IapOffers[OfferData.ActiveUID] != null)
                        {
                            highestnotiftime = iapMan.IapOffers[OfferData.ActiveUID].NotifTime;
                            highestnotifstring = iapMan.IapOffers[OfferData.ActiveUID].NotifString;
                        }
                    }
                }

                if(highestEnd > 0)
                {
                    isOfferActive = true;
                    offerStartTime = gtTime.SecondsSince1970();
                    offerEndTime = highestEnd;

                    data.StartTime = offerStartTime;
                    data.EndTime = offerEndTime;

                    // A NotifTime of 0 schedules no reminder.
                    if (highestnotiftime != 0)
                    {
                        int newnotiftime = (int)(offerEndTime - gtTime.SecondsSince1970()) - highestnotiftime;

                        if (!string.IsNullOrEmpty(highestnotifstring) && newnotiftime > 0)
                        {
                            GameManager.Instance.GetGtComponent<NotificationManager>().ScheduleNotification("offer_" + UniqueId, newnotiftime, highestnotifstring);
                        }
                    }

                    PromoScreen.OpenData openPromoData;

                    openPromoData.promoId = string.Empty;
                    openPromoData.openGacha = false;

                    // Opens only if PromoManager allows it, unlike TriggerOfferStart, which always
                    // opens the screen.
                    if (promoManager.CanAutoOpenPromoScreen())
                    {
                        GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Promos", openPromoData);
                    }
                }
            }
        }
        else
        {
            // Non-GemSale offers act only until they are marked expired.
            if(!isExpiredOffer && isValidOffer)
            {
                if (CheckOfferBecomingActive())
                {
                    TriggerOfferStart();
                }
                else if (isOfferActive && gtTime.SecondsSince1970() >= offerEndTime && isOfferActive)
                {
                    // Only the expired flag is set here; TriggerOfferEnd is what clears the active
                    // flag and writes the save.
                    isExpiredOffer = true;
                }
            }
        }
    }

    /// <summary>
    /// An active offer always passes. Otherwise, with LevelReq 3 and LevelReqMax 10, levels 3 to 10
    /// pass, unless the offer is expired or its PreviousOffer (checked recursively) could still be
    /// active.
    /// </summary>
    public bool CheckCanOfferBeActive()
    {
        bool hasPreviousOffer = false;

        if (!string.IsNullOrEmpty(data.PreviousOffer) && promoManager.Offers != null && promoManager.Offers.ContainsKey(data.PreviousOffer))
        {
            SpecialOffer previousOffer = promoManager.Offers[data.PreviousOffer];

            hasPreviousOffer = previousOffer.CheckCanOfferBeActive();
        }

        int level = player.Data.CurrentLevel;

        return isOfferActive || (level >= Data.LevelReq && level <= Data.LevelReqMax && !isExpiredOffer && isValidOffer && !hasPreviousOffer);
    }

    /// <summary>
    /// Returns true only for an inactive offer that should start now.
    /// </summary>
    public bool CheckOfferBecomingActive()
    {
        bool offerActive = false;

        if (!isOfferActive)
        {
            // The offer also waits while a quest chat or call chat is in progress.
            bool levelTriggersOffer = CheckCanOfferBeActive() && questMan.ActiveChat == null && !questMan.HasCallChat;

            if (levelTriggersOffer)
            {
                // The crossover branch is reached only when the purchase status does not match.
                // For example, status Payer with has_purchased_iap 0 on a Crossover promo falls
                // through to it.
                if (Data.PlayerPurchaseStatus == PurchaseStatus_All)
                {
                    offerActive = true;
                }
                else if (Data.PlayerPurchaseStatus == PurchaseStatus_Payer && varTable.GetValue("has_purchased_iap") == 1)
                {
                    offerActive = true;
                }
                else if (Data.PlayerPurchaseStatus == PurchaseStatus_NonPayer && varTable.GetValue("has_purchased_iap") == 0)
                {
                    offerActive = true;
                }
                else if (Data.PromoType == PromoTypes.Crossover)
                {
                    offerActive = false;

                    CrossoverManager crossover = GameManager.Instance.GetGtComponent<CrossoverManager>();
                    // Needs an enabled CrossoverManager that has received its vars, and crossover
                    // rewards not yet awarded.
                    if (crossover != null && !crossover.IsDisabled() && crossover.HasReceivedVars() && varTable != null &&
                        varTable.GetValue("awarded_kkh_crossover_rewards") != 1)
                    {
                        bool hasSeenStand = Data.PromoID == SpecialOffer_CrossoverKKFirst;
                        bool hasSeenKKH = Data.PromoID == SpecialOffer_CrossoverKKHFirst;

                        // promo_shown works as a step counter: 0 lets the KK-first promo start and
                        // sets 1, and 1 lets the KKH-first promo start and sets 2. An unparsable
                        // value allows only the KK-first promo.
                        string promoShown = crossover.GetCrossoverVar(0, "promo_shown");

                        int promoShownVal;
                        if (int.TryParse(promoShown, out promoShownVal))
                        {
                            if (promoShownVal == 0 && hasSeenStand)
                            {
                                gtLogger.Log("Activating KK first promo");
                                offerActive = true;
                                crossover.SetVar("promo_shown", "1");
                            }
                            else if (promoShownVal == 1 && hasSeenKKH)
                            {
                                gtLogger.Log("Activating KKH first promo");
                                offerActive = true;
                                crossover.SetVar("promo_shown", "2");

                                // Also activate the rewards flag - something has broken here where it has never been set.
                                varTable.SetValue("pending_kkh_crossover_rewards", 1);
                            }
                        }
                        else
                        {
                            if (hasSeenStand)
                            {
                                gtLogger.Log("Activating KK first promo - no KKH installed");
                                offerActive = true;
                                crossover.SetVar("promo_shown", "1");
                            }
                        }

                        if (offerActive)
                        {
                            // Expire any of the promos that haven't been seen - if you have other crossover partners installed
                            // eg KK, KKH and KK20
                            if (hasSeenStand)
                            {
                                gtLogger.Log("Expiring KKH first promo");
                                if (promoManager.Offers.ContainsKey(SpecialOffer_CrossoverKKHFirst))
                                {
                                    promoManager.Offers[SpecialOffer_CrossoverKKHFirst].IsExpired = true;
                                }
                            }
                            else if (hasSeenKKH)
                            {
                                gtLogger.Log("Expiring KK first promo");
                                if (promoManager.Offers.ContainsKey(SpecialOffer_CrossoverKKFirst))
                                {
                                    promoManager.Offers[SpecialOffer_CrossoverKKFirst].IsExpired = true;
                                }
                            }
                        }
                    }
                }

                // CheckForExtraData returns true, so offerActive is kept as the checks above left
                // it.
                if (offerActive && CheckForExtraData())
                {
                    offerActive = true;
                }
                else if (offerActive && !CheckForExtraData())
                {
                    offerActive = false;
                }
            }
            else
            {
                // An already active offer returns false so TriggerOfferStart is not run again.
                return false;
            }
        }

        return offerActive;
    }

    public void TriggerOfferStart()
    {
        isOfferActive = true;

        // data.StartTime still holds the offer's length here. A value of 86400 gives an end one
        // day from now and a reminder after 82800 seconds.
        uint durationTime = data.StartTime;
        offerStartTime = gtTime.SecondsSince1970();
        offerEndTime = offerStartTime + durationTime;

        data.StartTime = offerStartTime;
        data.EndTime = offerEndTime;

        int offerDuration = (int) (offerEndTime - gtTime.SecondsSince1970());
        int announceTime = offerDuration - 3600;

        // The new state is persisted before the reminder and the screen.
        UpdateSaveData();

        if (!string.IsNullOrEmpty(localNotificationText) && announceTime > 0)
        {
            
            GameManager.Instance.GetGtComponent<NotificationManager>().ScheduleNotification("offer_" + UniqueId, announceTime, localNotificationText);
        }

        PromoScreen.OpenData openPromoData;

        openPromoData.promoId = string.Empty;
        openPromoData.openGacha = false;

        GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Promos",openPromoData);
    }

    /// <summary>
    /// Setting StartTime to EndTime leaves the Promo with a zero-length window.
    /// </summary>
    public void TriggerOfferEnd()
    {
        isOfferActive = false;
        isExpiredOffer = true;
        data.StartTime = data.EndTime;
        
        UpdateSaveData();

        if (!string.IsNullOrEmpty(localNotificationText))
        {
            // Removed only when reminder text was set, matching when the constructor and
            // TriggerOfferStart schedule it.
            GameManager.Instance.GetGtComponent<NotificationManager>().RemoveNotification("offer_" + UniqueId);
        }

        // This promo id also sets its own VariableTable flag when it ends.
        if (data.PromoID == "rising_star_2")
        {
            VariableTable vartable = GameManager.Instance.GetGtComponent<VariableTable>();
            if (vartable)
            {
                vartable.SetValue("rising_star_offer2", 1);
            }
        }
    }

    bool CheckForExtraData()
    {
        return true;
    }

    void IsThisValid()
    {
        isValidOffer = true;
    }

    /// <summary>
    /// The first call creates the entry with AddToSave, and later calls use UpdateInSave. With an
    /// empty UniqueId the error is logged and nothing is persisted.
    /// </summary>
    void UpdateSaveData()
    {
        if (SaveData != null)
        {
            SaveData.UpdateInSave(ExpiredOfferKey, isExpiredOffer);
            SaveData.UpdateInSave(ActiveOfferKey, isOfferActive);
            SaveData.UpdateInSave(OfferEndTimeKey, offerEndTime);
            SaveData.UpdateInSave(OfferStartTimeKey, offerStartTime);
        }
        else if (UniqueId != null && UniqueId != string.Empty)
        {
            SaveData = new SaveFile(new SaveMetaData(UniqueId, currentSaveVersion));
            SaveData.AddToSave(ExpiredOfferKey, isExpiredOffer);
            SaveData.AddToSave(ActiveOfferKey, isOfferActive);
            SaveData.AddToSave(OfferEndTimeKey, offerEndTime);
            SaveData.AddToSave(OfferStartTimeKey, offerStartTime);
        }
        else
        {
            gtLogger.LogError("Save", "A Special offer's save data is bad!");
        }

    }

    /// <summary>
    /// Dirty is read before DoFinalize and passed on to RegisterSaveData. Returns false with a
    /// warning when there is no save file or finalizing fails.
    /// </summary>
    private bool OnSaveTriggered(string bucket)
    {
        if (SaveData != null)
        {
            bool doRegisterSaveData = SaveData.Dirty;
            if (SaveData.DoFinalize())
            {
                GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(SaveData, bucket, doRegisterSaveData);
                return true;
            }
        }

        gtLogger.LogWarning("SpecialOffer", "Failed to finalize save data!");
        return false;
    }
}
