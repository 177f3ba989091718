/*
 * Carries gifts between the server messaging service and GiftingEngine. Init caches components,
 * stores the engine's success and failure callbacks, and registers OnGiftReceived for the three
 * gift message types; Destroy removes those handlers. SendGifts wraps item ids in a "gifts"
 * payload, and OnSendMessage routes the server reply to one of the two callbacks. OnGiftReceived
 * unpacks each message's "msg_data" and queues the gift in RewardClaimer. It then shows the gift
 * through the engine when rewards can be given, and triggers a save after the batch.
 */
using System;
using System.Collections.Generic;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Web;
using pellaNo.Objects;
using MiniJSON;
using System.Collections;
using UnityEngine;

public class GiftingNetworkLayer {
    public delegate void GiftSendSuccessfulCallback();
    public delegate void GiftSendFailedCallback();

    /// <summary>
    /// Set once in Init; OnSendMessage calls exactly one of these callbacks for each send.
    /// </summary>
    private GiftSendSuccessfulCallback OnGiftSendSuccessful;
    private GiftSendFailedCallback OnGiftSendFailed;
    private MessagingManager messagingManager;
    private GiftingEngine giftingEngine;
    private RewardClaimer rewardClaimer;

    private VariableTable varTable;
    private ListManager listMan;

    /// <summary>
    /// Must run before SendGifts, which uses the cached MessagingManager. Without a
    /// MessagingManager no handlers are registered, so incoming gifts never reach OnGiftReceived.
    /// </summary>
    public void Init(GiftingEngine giftingEngine, GiftSendSuccessfulCallback giftSendSuccessfulCallback, GiftSendFailedCallback giftSendFailedCallback) {
        this.giftingEngine = giftingEngine;
        this.messagingManager = GameManager.Instance.GetGtComponent<MessagingManager>();
        this.rewardClaimer = GameManager.Instance.GetGtComponent<RewardClaimer>();

        varTable = GameManager.Instance.GetGtComponent<VariableTable>();
        listMan = GameManager.Instance.GetGtComponent<ListManager>();

        this.OnGiftSendSuccessful = giftSendSuccessfulCallback;
        this.OnGiftSendFailed = giftSendFailedCallback;

        if (messagingManager != null) {
            // All three gift types share one handler, which branches on message.MsgType.
            messagingManager.RegisterHandler((uint)GiftingMessageTypes.SendGiftMessageType.GiftTypeGiftItem, OnGiftReceived);
            messagingManager.RegisterHandler((uint)GiftingMessageTypes.SendGiftMessageType.GiftTypeGenericGiftCurrency, OnGiftReceived);
            messagingManager.RegisterHandler((uint)GiftingMessageTypes.SendGiftMessageType.GiftTypeGiftboxes, OnGiftReceived);
        }
    }

    public void SendGifts(string[] gifts, string friendId) {
        Dictionary<string, object> gifsObj = new Dictionary<string, object>();
        // The payload key "gifts" is the same key the receiving branch below reads.
        gifsObj["gifts"] = gifts;

        gtLogger.Log("Sending gifts to: " + friendId);
        // Sent as a simple message to friendId; the reply arrives in OnSendMessage.
        messagingManager.Send((uint)GiftingMessageTypes.ClientMessageType.MsgTypeSimple, friendId, gifsObj, null, OnSendMessage);
    }

    public void Destroy() {
        if (messagingManager != null) {
            messagingManager.DeregisterHandler((uint)GiftingMessageTypes.SendGiftMessageType.GiftTypeGiftItem, OnGiftReceived);
            messagingManager.DeregisterHandler((uint)GiftingMessageTypes.SendGiftMessageType.GiftTypeGenericGiftCurrency, OnGiftReceived);
            messagingManager.DeregisterHandler((uint)GiftingMessageTypes.SendGiftMessageType.GiftTypeGiftboxes, OnGiftReceived);
            messagingManager.DeregisterHandler((uint)GiftingMessageTypes.ClientMessageType.MsgTypeSimple, OnGiftReceived);
        }
    }

    private void OnSendMessage(gtResponse response) {
        // A send the server did not take is reported as failed (the engine offers to try again).
        if (response != null && response.Succeeded) {
            OnGiftSendSuccessful();
        }
        else {
            OnGiftSendFailed();
        }
        gtLogger.Log("GiftingEngine", "Message send returned with code: {0}", response.StatusCode);
    }

    /// <summary>
    /// Each message is handled on its own, and one with missing data is skipped with continue, so
    /// the rest of the batch is still processed.
    /// </summary>
    private void OnGiftReceived(List<gtMessage> messages) {
        if (messages == null) {
            gtCrittercism.LogHandledException("Entered GiftingNetworkLayer.OnGiftReceived with a null messages.");
            return;
        }

        // Get all messages from friends and get the message data from each of those messages.
        //  to deal with the received gifts.
        foreach (gtMessage message in messages) {
            Dictionary<string, object> msgData = GetMsgData(message);
            if (msgData == null) {
                continue;
            }

            string friendId = null;

            // Messages of any type other than GiftTypeGiftItem and GiftTypeGiftboxes are read here
            // as item lists; GiftTypeGiftItem messages fall to the last branch, which reads a
            // currency "type".
            if (message.MsgType != (uint)GiftingMessageTypes.SendGiftMessageType.GiftTypeGiftItem && message.MsgType != (uint)GiftingMessageTypes.SendGiftMessageType.GiftTypeGiftboxes) {

                // Messages without a sender id are skipped after GetFriendIdFromMsg logs them.
                friendId = GetFriendIdFromMsg(message);
                if (friendId == null) {
                    continue;
                }

				// Status text could be null.
                string statusText = string.Empty;
                if (msgData.ContainsKey("msg")) {
                    // When present, "msg" is cast to string and becomes the popup's status text.
                    statusText = (string)msgData["msg"];
                }

                if (!msgData.ContainsKey("gifts")) {
                    gtLogger.LogError("GiftingEngine", "Gift received msg did not contain gifts!");
                    continue;
                }
                // The gifts value is read as any enumerable and each entry is cast to string, so a
                // JSON array of ids becomes the list.
                System.Collections.IEnumerable rawGifts = (System.Collections.IEnumerable)msgData["gifts"];
                List<string> gifts = new List<string>();
                foreach (string giftId in rawGifts) {
                    gifts.Add(giftId);
                }

                // The gift is queued before any popup, so it stays claimable until a popup
                // callback removes it by hash; the popup appears only when the claimer can give
                // rewards now.
                rewardClaimer.QueueGift(gifts, friendId, statusText, message.Hash);
                if (rewardClaimer.CanGiveRewards()) {
                    giftingEngine.OnItemGiftReceived(gifts.ToArray(), friendId, message.Hash, statusText);
                }
            }
            else if (message.MsgType == (uint)GiftingMessageTypes.SendGiftMessageType.GiftTypeGiftboxes) {
                friendId = GetFriendIdFromMsg(message);
                if (friendId == null) {
                    continue;
                }

                string boxId = string.Empty;
                if (msgData.ContainsKey("gift_box")) {
                    boxId = (string)msgData["gift_box"];
                }

                GachaManager gachaMan = GameManager.Instance.GetGtComponent<GachaManager>();
                // An empty or unknown box id, or a group box while the player has joined no group,
                // skips the message without queuing it.
                if (string.IsNullOrEmpty(boxId) ||
                    !gachaMan.Data.Giftboxes.ContainsKey(boxId)
                    || (gachaMan.Data.Giftboxes[boxId].Type == GachaDataManager.GiftboxType.GroupBox && GameManager.Instance.GetGtComponent<GroupManager>().JoinedGroup == null))
                {
                    continue;
                }

                string statusText = string.Empty;
                if (msgData.ContainsKey("msg")) {
                    statusText = (string)msgData["msg"];
                }

                // The count is parsed from its text form, so both numeric and string JSON values
                // are accepted; a missing key or non-numeric text throws.
                int giftboxCount = int.Parse(msgData["count"].ToString());

                // The "giftbox_" prefix lets OnCurrencyGiftReceived recognise giftboxes and strip
                // the prefix again.
                string currencyType = "giftbox_" + boxId;
                rewardClaimer.QueueGift(currencyType, giftboxCount, statusText, message.Hash);
                if (rewardClaimer.CanGiveRewards()) {

                    string headerText = listMan.GetRandomItem(gtHelpers.Hash("popup_text:gift_giftbox_title"));

                    giftingEngine.OnCurrencyGiftReceived(currencyType, giftboxCount, headerText, statusText, message.Hash);
                }
            }
            else {
                if (!msgData.ContainsKey("type")) {
                    gtLogger.LogError("GiftingEngine", "Gift received msg did not contain a type!");
                    continue;
                }

                // See if we have already received this message:
                Player p = GameManager.Instance.GetGtComponent<Player>();

                // Ids of handled currency messages are kept on the Player, so a message delivered
                // twice is skipped the second time.
                List<uint> currencyMessageIds = p.CurrencyMessageIds;
                if (currencyMessageIds == null) currencyMessageIds = new List<uint>();

                bool foundExistingMessage = currencyMessageIds.Contains(message.Id);

                if (foundExistingMessage) {
                    gtLogger.Log("GiftingEngine", "We've already gotten a gift with this id.");
                    continue;
                }

                currencyMessageIds.Add(message.Id);

                // Only the newest 50 ids are kept: adding a 51st removes the oldest one at index
                // 0.
                while (currencyMessageIds.Count > 50) {
                    currencyMessageIds.RemoveAt(0);
                }

                // The trimmed list is written back, which also stores a new list when the Player
                // held none.
                p.CurrencyMessageIds = currencyMessageIds;

                // Variables that we'll use
                string currencyType = null;

                // Get the currency value:
                string testValue = msgData["type"].ToString();
                // The "type" code maps to a currency key. A code outside these five is logged and
                // skipped, with its id already recorded above.
                if (testValue.Equals("0")) {
                    currencyType = "cash";
                }
                else if (testValue.Equals("1")) {
                    currencyType = "gems";
                }
                else if (testValue.Equals("2")) {
                    currencyType = "energy_max";
                }
                else if (testValue.Equals("3")) {
                    currencyType = "promoEvent";
                }
                else if (testValue.Equals("4")) {
                    currencyType = "xp";
                }

                // Did we find a valid type?
                if (currencyType == null) {
                    gtLogger.LogError("GiftingEngine", "The gift message did not have a recognized currency type (msgType = {0}).", testValue);
                    continue;
                }

                // Get the amount
                int amount = int.Parse(msgData["val"].ToString());

                string currencyStatusText = string.Empty;
                // Here a null "msg" gives an empty status text, and ToString is used rather than a
                // cast.
                if (msgData.ContainsKey("msg") && msgData["msg"] != null) {
                    currencyStatusText = msgData["msg"].ToString();
                }

                rewardClaimer.QueueGift(currencyType, amount, currencyStatusText, message.Hash);
                if (rewardClaimer.CanGiveRewards()) {

                    string headerText = listMan.GetRandomItem(gtHelpers.Hash("popup_text:gift_generic_title"));

                    giftingEngine.OnCurrencyGiftReceived(currencyType, amount, headerText, currencyStatusText, message.Hash);
                }

                if (!string.IsNullOrEmpty(message.FromUuid))
                {
                    // Currency from these three sender ids counts as ad rewards: cash and gems log
                    // a currency source and an event, while energy logs only an event.
                    if (message.FromUuid == "fyber" || message.FromUuid == "adcolony" || message.FromUuid == "unity_ads")
                    {
                        AnalyticsManager analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                        VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();

                        if (analyticsManager != null && p != null && varTable != null)
                        {
                            if (currencyType == "cash")
                            {
                                analyticsManager.LogCurrencySource(amount, "sc", message.FromUuid, "Ad");

                                varTable.IncrementValue("num_ads_for_cash");
                                Dictionary<string, object> gDict = new Dictionary<string, object>();
                                
                                analyticsManager.AddPlayerData(gDict);
                                analyticsManager.LogEvent("cash_v", "ECO", "ADS", null, p.Data.CurrentLevel, varTable.GetValue("num_ads_for_cash"), gDict);
                            }
                            else if (currencyType == "gems")
                            {
                                analyticsManager.LogCurrencySource(amount, "hc", message.FromUuid, "Ad");
                                
                                varTable.IncrementValue("num_ads_for_gems");
                                Dictionary<string, object> gDict = new Dictionary<string, object>();
                                
                                analyticsManager.AddPlayerData(gDict);
                                analyticsManager.LogEvent("kgems_v", "ECO", "ADS", null, p.Data.CurrentLevel, varTable.GetValue("num_ads_for_gems"), gDict);
                            }
                            else if (currencyType == "energy_max")
                            {
                                varTable.IncrementValue("num_ads_for_energy");
                                Dictionary<string, object> gDict = new Dictionary<string, object>();
                                
                                analyticsManager.AddPlayerData(gDict);
                                analyticsManager.LogEvent("energy_v", "ECO", "ADS", null, p.Data.CurrentLevel, varTable.GetValue("num_ads_for_energy"), gDict);
                            }
                            
                            // The first of these senders also counts toward an offer-wall tally,
                            // whatever the currency.
                            if (message.FromUuid == "fyber")
                            {
                                varTable.IncrementValue("num_times_earn_ow");
                                Dictionary<string, object> gDict = new Dictionary<string, object>();
                                
                                analyticsManager.AddPlayerData(gDict);
                                analyticsManager.LogEvent("offerwall", "ECO", "ADS", null, p.Data.CurrentLevel, varTable.GetValue("num_times_earn_ow"), gDict);
                            }
                        }
                    }
                }
            }
        }

        // Any non-empty batch triggers a save, even when every message in it was skipped.
        if (messages.Count > 0) {
            GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave(true);
        }
    }

    private Dictionary<string, object> GetMsgData(gtMessage message) {
        // A message without a "msg_data" entry is logged with its whole payload as JSON and yields
        // null, which the caller skips.
        if (message.MsgData == null || !message.MsgData.ContainsKey("msg_data")) {
            string messageString = Json.Serialize(message.MsgData);
            gtLogger.LogError("GiftingEngine", "Message did not contain a msg_data!\n{0}", messageString);
            return null;
        }

        // The as cast returns null when "msg_data" is not a dictionary, and the caller skips that
        // case too.
        Dictionary<string, object> msgData = message.MsgData["msg_data"] as Dictionary<string, object>;
        return msgData;
    }

    private string GetFriendIdFromMsg(gtMessage message) {
        string friendId = message.FromUuid;
        // The id is returned even after logging; callers skip only null, so an empty id is passed
        // on.
        if (string.IsNullOrEmpty(friendId)) {
            gtLogger.LogError("GiftingEngine", "Message did not contain a recipient friendId!");
        }

        return friendId;
    }
}
