/*
 * Registers a single linked game with the crossover base class and turns data read from it into an
 * in-game reward. When the linked game's variables arrive, GetAllVarsCb may show a popup whose
 * button calls AwardKKHCrossoverRewards. OnPostSceneChange gives the award instead once the linked
 * promo offer has expired while a pending flag is set. Both paths share two VariableTable keys,
 * and the awarded key stops the reward from being given twice. LaunchKKH and GetKKHGameId read the
 * per-game entry the base class keeps in crossGameData.
 */
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Social;
using pellaNo.Utilities;
using pellaNo.Web;
using Prime31;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages crossover connections between games like Kimnation and KK:H.
/// </summary>
public class CrossoverManager : gtCrossoverManager
{
    /// <summary>
    /// App group key under which this game's player id is shared; it is passed alongside the linked
    /// game's own id key.
    /// </summary>
    private const string KNK_PlayerIdAppGroupKey = "knk_id";

    //----------------------------------------------------------------------------------------------
    // KKH
    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// Primary iOS app group
    /// </summary>
    private const string KKH_AppGroup_Solbetix = "group.stardom.knk";

    /// <summary>
    /// Alternate iOS app group
    /// </summary>
    private const string KKH_AppGroup_Zenmetor = "group.zenmetor.stardom.knk";

    /// <summary>
    /// Service address, deep-link and store values handed to AddCrossover for the linked game; each
    /// *RemoteConst string names a remote constant and is passed next to the fixed value it pairs
    /// with.
    /// </summary>
    private const string KKH_Url = "http://sk.crossover-services.example/sk/";
    private const string KKH_PlayerIdAppGroupKey = "kkh_id";
    private const string KKH_DeeplinkUrl = "mewmew://";
    private const string KKH_DeeplinkUrlRemoteConst = "kkh_url";
    private const string KKH_StoreUrl = "itms-apps://itunes.apple.com/app/idYOUR_APP_ID";
    private const string KKH_StoreUrlRemoteConst = "kkh_store_url";
    //----------------------------------------------------------------------------------------------
    // Game Specific Enums
    //----------------------------------------------------------------------------------------------
    public const int CrossoverGame_KKH = 0;

    /// <summary>
    /// Set to 1 by AwardKKHCrossoverRewards once the first offer's rewards are given; every award
    /// path checks that it is not 1 first.
    /// </summary>
    public const string AwardedKKHRewardsKey = "awarded_kkh_crossover_rewards";
    /// <summary>
    /// Read as 1 by OnPostSceneChange to mean an award is still owed, and set to 2 once it has been
    /// handled.
    /// </summary>
    public const string PendingKKHRewardsKey = "pending_kkh_crossover_rewards";

    //----------------------------------------------------------------------------------------------
    public CrossoverManager()
        : base()
    {

    }
    //----------------------------------------------------------------------------------------------
    public override void OnPostSceneChange(gtLocationData sceneData)
    {
        base.OnPostSceneChange(sceneData);

        // Check if we need to award the crossover rewards
        var variableTable = GameManager.Instance.GetGtComponent<VariableTable>();

        // Only the value 1 triggers the check, so after it is set to 2 this block is skipped on
        // later scene changes.
        if (variableTable != null && variableTable.GetValue(PendingKKHRewardsKey) == 1)
        {
            var promoManager = GameManager.Instance.GetGtComponent<PromoManager>();

            if (promoManager != null)
            {
                var kimNationOffer = promoManager.GetSpecialOffer("crossover_kkh_first");

                // The award waits until the offer has expired; a missing offer or one still
                // running leaves the pending flag at 1 for the next scene change.
                if (kimNationOffer != null && kimNationOffer.IsExpired)
                {
                    AwardKKHCrossoverRewards();
                    // Written after the award call, which does nothing if the awarded key is
                    // already 1, so the flag moves to 2 either way.
                    variableTable.SetValue(PendingKKHRewardsKey, 2);
                }
            }
        }
    }
    //----------------------------------------------------------------------------------------------
    protected override void AddAllCrossovers()
    {
        base.AddAllCrossovers();

        // Uses game id 0 as the key that LaunchKKH and GetKKHGameId later look up in
        // crossGameData.
        AddCrossover(CrossoverGame_KKH, KKH_AppGroup_Solbetix, KKH_AppGroup_Zenmetor, KNK_PlayerIdAppGroupKey, KKH_Url, KKH_PlayerIdAppGroupKey, KKH_DeeplinkUrl, KKH_DeeplinkUrlRemoteConst, KKH_StoreUrl, KKH_StoreUrlRemoteConst);
    }
    //----------------------------------------------------------------------------------------------
    protected override void GetAllVarsCb(int gameId, bool success) 
    {
        // The base call comes first so the crossover variables for gameId are in place before
        // GetCrossoverVar reads them below.
        base.GetAllVarsCb(gameId, success);
        
        // Show the KKH reward popup if the player progressed far enough there (level 7)
        if (gameId == CrossoverGame_KKH && success)
        {
            var varTable = GameManager.Instance.GetGtComponent<VariableTable>();
            if (varTable != null && varTable.GetValue(AwardedKKHRewardsKey) != 1)
            {
                // The linked game must report "promo_shown" as the string "2"; the popup is also
                // held back while the current location is a UI screen.
                if (GetCrossoverVar(gameId, "promo_shown") == "2" &&
                    !gtLocation.CurrentLocation.Data.isUIScreen)
                {
                    var pm = GameManager.Instance.GetGtComponent<PopupManager>();
                    if (pm != null)
                    {
                        // Built-in popup text, used when no NetworkManager or remote constant
                        // manager exists; each Get call also falls back to these values when its
                        // remote constant is absent.
                        var title = "KK:H Reward";
                        var body = "You did it! By reaching level 7 in Kim Kardashian: Hollywood, you've earned an exclusive outfit! Tap \"collect\" to claim your reward (you can find your new outfit in the store)!";
                        var buttonText = "collect";
                        var nm = GameManager.Instance.GetGtComponent<NetworkManager>();
                        if (nm != null)
                        {
                            var rcm = nm.RemoteConstantManager;
                            if (rcm != null)
                            {
                                title = rcm.Get<string>("crossover_reward_popup_title", title);
                                body = rcm.Get<string>("crossover_reward_popup_body", body);
                                buttonText = rcm.Get<string>("crossover_reward_popup_button", buttonText);
                            }
                        }

                        // Rewards are given only through this callback; until it runs the awarded
                        // key stays unset, so a later successful callback can show the popup
                        // again.
                        SimplePopup.PopupDelegate del = delegate(SimplePopup popup)
                        {
                            AwardKKHCrossoverRewards();
                        };

                        pm.PopupSimple(title, body, buttonText, del, "popup_generic", true, false);
                    }
                }
            }
        }
    }
    //----------------------------------------------------------------------------------------------
    public void LaunchKKH()
    {
        // Returns without launching when the base class reports crossovers disabled or when the
        // game was never registered in crossGameData.
        if (IsDisabled())
        {
            return;
        }
        else
        {
            if (!crossGameData.ContainsKey(CrossoverGame_KKH))
            {
                return;
            }

            var kkhData = crossGameData[CrossoverGame_KKH];
            if (kkhData != null)
            {
                gtLogger.Log("Launching KKH!");
                if (CustomAndroidUtils.Instance != null)
                {
                    // The launch goes only through CustomAndroidUtils; if that instance is null
                    // nothing happens after the log line.
                    CustomAndroidUtils.Instance.LaunchKKH();
                }
            }
        }
    }
    //----------------------------------------------------------------------------------------------
    public string GetKKHGameId()
    {
        // Returns the string "0" when the game is unregistered or its entry is null, and otherwise
        // the other game's player id.
        if (!crossGameData.ContainsKey(CrossoverGame_KKH))
        {
            return "0";
        }

        var kkhData = crossGameData[CrossoverGame_KKH];
        if (kkhData != null)
        {
            return kkhData.OtherPlayerId;
        }

        return "0";
    }
    //----------------------------------------------------------------------------------------------
    public void AwardKKHCrossoverRewards()
    {
        var promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
        var varTable = GameManager.Instance.GetGtComponent<VariableTable>();

        // The awarded check makes later calls do nothing once the value is 1.
        if (promoManager != null &&
            varTable != null &&
            varTable.GetValue(AwardedKKHRewardsKey) != 1)
        {
            // Give KK rewards
            var kimNationOffer = promoManager.GetSpecialOffer("crossover_kk_first");
            if (kimNationOffer != null)
            {
                // Grants the offer's rewards, ends it and marks it expired before recording the
                // award, so the awarded key is only set when this offer exists.
                kimNationOffer.Data.GiveAllRewards(true);
                kimNationOffer.TriggerOfferEnd();
                kimNationOffer.IsExpired = true;
                varTable.SetValue(AwardedKKHRewardsKey, 1);

                var analManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                if (analManager != null)
                {
                    var analData = new Dictionary<string, object>();
                    analManager.AddPlayerData(analData);
                    // AddPlayerData first fills a fresh dictionary with player data, and the event
                    // is then logged with the player's current level.
                    analManager.LogEvent("kk_x_reward",
                                         "PROG",
                                         "CROSSOVER",
                                         null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, analData);
                }
            }

            // Give KKH rewards
            kimNationOffer = promoManager.GetSpecialOffer("crossover_kkh_first");
            // This second offer is only ended and marked expired, with no rewards given from it;
            // its expired state is what OnPostSceneChange checks before awarding.
            if (kimNationOffer != null)
            {
                kimNationOffer.TriggerOfferEnd();
                kimNationOffer.IsExpired = true;
            }
        }
    }    
}
