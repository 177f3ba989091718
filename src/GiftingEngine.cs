/*
 * Runs item and currency gifting between the player, friends and NPCs. StartGifting records who is
 * being gifted and moves to the "Customization" scene. SendGiftedItems then either sends the items
 * through GiftingNetworkLayer to a friend or applies them directly to an NPC, and OnGiftSent fires
 * when the exchange ends. Incoming gifts arrive from the network layer through OnItemGiftReceived
 * or OnCurrencyGiftReceived. These show popups, unlock or grant the contents and remove the gift
 * from the RewardClaimer by its hash. Component references are cached in OnFirstPostFadeIn, so the
 * other methods rely on it having run first.
 */
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Rendering;
using pellaNo.Web;
using System.Collections.Generic;
using UnityEngine;

public class GiftingEngine : gtComponent
{
    public delegate void GiftSentCallback();

    public enum CharacterType
    {
        Friend, NPC
    }

    /// <summary>
    /// Invoked when a send finishes: at once for an NPC, or for a friend after the success popup or
    /// a cancelled retry.
    /// </summary>
    public GiftSentCallback OnGiftSent;
    /// <summary>
    /// True from StartGifting until a scene other than "Customization" loads.
    /// </summary>
    public bool IsActive
    {
        get;
        private set;
    }

    /// <summary>
    /// Decides in SendGiftedItems whether CustFriend or CustNPC is used.
    /// </summary>
    public CharacterType CustCharType
    {
        get;
        set;
    }

    public Friend CustFriend
    {
        get;
        set;
    }

    public NPC CustNPC
    {
        get;
        set;
    }

    private PopupManager popupManager;

    private GiftingNetworkLayer networkLayer;
    private RewardClaimer rewardClaimer;

    private Player player;
    private ListManager listMan;
    private VariableTable varTable;

    /// <summary>
    /// The friend whose incoming item gift is on screen; ViewGift and ReturnGift read it.
    /// </summary>
    private Friend friend;
    /// <summary>
    /// Items of the gift currently being sent or accepted; the popup callbacks overwrite it before
    /// it is used.
    /// </summary>
    private string[] gifts;

    protected override void OnAwake()
    {
        IsActive = false;
        base.OnAwake();
    }

    public override void OnFirstPostFadeIn(gtLocationData sceneData)
    {
        // A new network layer is created here and registers the gift message handlers;
        // SceneObjectDestroyed deregisters them.
        networkLayer = new GiftingNetworkLayer();
        networkLayer.Init(this, OnGiftSendSuccessful, OnGiftSendFailed);
        popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
        rewardClaimer = GameManager.Instance.GetGtComponent<RewardClaimer>();
        player = GameManager.Instance.GetGtComponent<Player>();

        listMan = GameManager.Instance.GetGtComponent<ListManager>();
        varTable = GameManager.Instance.GetGtComponent<VariableTable>();

    }

    public override void SceneObjectDestroyed()
    {
        if (networkLayer != null)
        {
            networkLayer.Destroy();
        }
        base.SceneObjectDestroyed();
    }

    public void StartGifting(string friendId)
    {
        SocialManager socialMan = GameManager.Instance.GetGtComponent<SocialManager>();
        NPCManager npcMan = GameManager.Instance.GetGtComponent<NPCManager>();

        // An id that matches a friend targets that friend; any other id is looked up as an NPC.
        Friend friend = socialMan.GetFriend(friendId);
        if (friend != null)
        {
            CustCharType = GiftingEngine.CharacterType.Friend;
            CustFriend = friend;
        }
        else
        {
            NPC npc = npcMan.GetNPCByUniqueId(friendId);
            CustCharType = GiftingEngine.CharacterType.NPC;
            CustNPC = npc;
        }

        IsActive = true;

        // The customization scene relies on CustCharType and the Cust fields set above;
        // OnPostSceneChange ends gifting when a different scene loads.
        GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition("Customization");
    }

    public void SendGiftedItems(string[] items, Dictionary<string, string> customizations, Dictionary<string, string> customizationColours)
    {
        gifts = items;
        switch (CustCharType)
        {
            case CharacterType.Friend:
                // For a friend, OnGiftSent waits for the network reply, which OnGiftSendSuccessful
                // or OnGiftSendFailed handles.
                networkLayer.SendGifts(gifts, CustFriend.Id);
                break;
            case CharacterType.NPC:
                // For an NPC, the outfit and colours are replaced and each item is unlocked
                // locally, with no network call.
                CustNPC.Customizations.EquippedCustomizations = customizations;
                CustNPC.Customizations.EquippedColours = customizationColours;
                foreach (string gift in gifts)
                {
                    CustNPC.Customizations.UnlockItem(gift);
                }
                OnGiftSent();
                break;
        }
    }

    public void OnItemGiftReceived(string[] gifts, string friendId, string hash, string customerServiceMessage = "")
    {
        // Breadcrumb
        gtCrittercism.LeaveBreadcrumb(string.Format("Popping up gift. FriendId: {0} Hash: {1}", friendId, hash));

        // Gifts from this one sender id show a thank-you popup with the optional customer-service
        // message instead of the friend flow; pressing OK accepts the items.
        if (friendId == "solbetix")
        {
            SimplePopup.PopupDelegate giftReceivedOkayClicked = (popup) =>
            {
                this.gifts = gifts;
                AcceptGift();
                rewardClaimer.RemoveGift(hash);
            };

            string message = !string.IsNullOrEmpty(customerServiceMessage) ? customerServiceMessage : "Thanks for playing!";
            popupManager.PopupSimple("Thank You!", message, "OK", giftReceivedOkayClicked, "popup_gift");
        }
        else
        {
            friend = GameManager.Instance.GetGtComponent<SocialManager>().GetFriend(friendId);
            // An unknown friend id still shows the popup with this fallback name; ReturnGift later
            // logs an error and returns nothing for it.
            string friendName = "Your friend";
            if (friend == null)
            {
                gtLogger.LogError("GiftingEngine", "Could not find friend with id: {0}", friendId);
            }
            else
            {
                friendName = friend.Name;
            }

            // Both choices first unlock the items and remove the gift from the claimer. Accept
            // then shows the contents, and return starts gifting back to the sender.
            UnpaidItemsPopup.UnpaidItemsDelegate giftReceivedAcceptClicked = (popup) =>
                    {
                        this.gifts = gifts;
                        AcceptGift();
                        rewardClaimer.RemoveGift(hash);
                        ViewGift(hash);
                    };
            UnpaidItemsPopup.UnpaidItemsDelegate giftReceivedReturnClicked = (popup) =>
                    {
                        this.gifts = gifts;
                        AcceptGift();
                        rewardClaimer.RemoveGift(hash);
                        ReturnGift();
                    };

            //Popup for item gifts from real friends
            string header = listMan.GetRandomItem(gtHelpers.Hash("popup_text:gift_received_title"));
            string message = listMan.GetRandomItem(gtHelpers.Hash("popup_text:gift_received"));
            // The friend name is stored in a variable so that FillInString can substitute it into
            // the list text.
            varTable.SetString("friend_name", friendName);
            message = varTable.FillInString(message);

            popupManager.PopupGiftReceived(header, message, giftReceivedReturnClicked, giftReceivedAcceptClicked, null, false);
        }
    }

    public void OnCurrencyGiftReceived(string currencyType, int amount, string title, string message, string hash)
    {
        if (popupManager != null)
        {
            if (currencyType.Contains("giftbox_"))
            {
                // Strips the eight-character "giftbox_" prefix, so "giftbox_abc" yields "abc".
                string giftboxId = currencyType.Substring(8);
                GachaManager gMan = GameManager.Instance.GetGtComponent<GachaManager>();
                // Unknown giftboxes, and group boxes while the player has joined no group, return
                // early without unlocking the box or removing the gift.
                if (!gMan.Data.Giftboxes.ContainsKey(giftboxId)
                    || (gMan.Data.Giftboxes[giftboxId].Type == GachaDataManager.GiftboxType.GroupBox && GameManager.Instance.GetGtComponent<GroupManager>().JoinedGroup == null))
                {
                    return;
                }

                gMan.UnlockGiftbox(giftboxId, amount);

                // Analytics
                AnalyticsManager analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                Dictionary<string, object> gDict = new Dictionary<string, object>();
                // The running count grows by the received amount and is sent with the analytics
                // event.
                varTable.SetValue("num_received_group_gb", varTable.GetValue("num_received_group_gb") + amount);

                analyticsManager.AddPlayerData(gDict);
                analyticsManager.LogEvent("GROUP_GB_COLLECT", "ECO", "Group_Giftboxes", null, player.Data.CurrentLevel, varTable.GetValue("num_received_group_gb"), gDict);

                popupManager.PopupAlert(title, message, "open", "later", (obj) =>
                {
                    GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("GiftSelect", new GiftSelectScreen.OpenScreenData(giftboxId));
                }, null, "popup_generic", string.Empty, true, false);

                // A giftbox gift is removed as soon as its popup is shown, while other currency is
                // removed only when OK is pressed.
                rewardClaimer.RemoveGift(hash);

            }
            else
            {
                SimplePopup.PopupDelegate currencyReceivedOkayClicked = (popup) =>
                {
                    GameManager.Instance.GetGtComponent<RewardManager>().GenerateReward(Camera.main.transform.position, currencyType, amount, string.Empty, true);
                    rewardClaimer.RemoveGift(hash);
                };


                popupManager.PopupSimple(title, message, "OK", currencyReceivedOkayClicked, "popup_gift");
            }
        }
    }

    public override void OnPostSceneChange(gtLocationData sceneData)
    {
        // Leaving Customization while gifting ends the session and returns to the Contacts screen.
        if (IsActive && gtLocation.CurrentLocation.Data.SceneName != "Customization")
        {
            IsActive = false;
            GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Contacts", null);
        }
    }

    private void ViewGift(string hash)
    {
        gtFlashScene pPlayerFlashScene = player.GetAvatarFlashScene();
        if (pPlayerFlashScene == null)
        {
            gtLogger.LogError("GiftingEngine", "Player flash scene not found!");
            return;
        }

        string friendName = "your friend";
        string friendId = string.Empty;
        if (friend == null)
        {
            gtLogger.LogError("GiftingEngine", "Could not find friend with id");
            // Without a friend, the player's own id is passed to the follow-up popup.
            friendId = player.PlayerId;
        }
        else
        {
            friendName = friend.Name;
            friendId = friend.Id;
        }

        string header = listMan.GetRandomItem(gtHelpers.Hash("popup_text:friend_sent_gift_title"));
        string message = listMan.GetRandomItem(gtHelpers.Hash("popup_text:friend_sent_gift"));
        varTable.SetString("friend_name", friendName);
        message = varTable.FillInString(message);

        // Closing the contents popup calls OnItemGiftReceived again with the same items, so the
        // received popup is shown once more.
        popupManager.PopupGiftContents(header, message, "ok", gifts, pPlayerFlashScene, (popo) =>
        {
            OnItemGiftReceived(gifts, friendId, hash);
        });
    }

    private void ReturnGift()
    {
        if (friend == null)
        {
            gtLogger.LogError("GiftingEngine", "Could not find friend to return gift to");
            return;
        }
        // Returning a gift starts a new gift to the sender, which moves to the Customization
        // scene.
        StartGifting(friend.Id);
    }

    private void AcceptGift()
    {
        foreach (string i in gifts)
        {
            player.CustomizationHandler.UnlockItem(i);
        }
    }

    private void OnGiftSendSuccessful()
    {
        string header = listMan.GetRandomItem(gtHelpers.Hash("popup_text:sent_gift_title"));
        string message = listMan.GetRandomItem(gtHelpers.Hash("popup_text:sent_gift"));
        // Takes the name from CustFriend, since only sends to friends reach this callback.
        varTable.SetString("friend_name", CustFriend.Name);
        message = varTable.FillInString(message);

        popupManager.PopupSimple(header, message, "ok", (a) => { OnGiftSent(); }, "popup_gift", true, false);
    }

    private void OnGiftSendFailed()
    {
        string header = listMan.GetRandomItem(gtHelpers.Hash("popup_text:gift_failed_title"));
        string message = listMan.GetRandomItem(gtHelpers.Hash("popup_text:gift_failed"));

        // "Try again" resends the same gifts to the same friend; "cancel" ends the exchange
        // through OnGiftSent.
        popupManager.PopupAlert(header, message, "try again", "cancel", (a) => { networkLayer.SendGifts(gifts, CustFriend.Id); }, (a) => { OnGiftSent(); }, "popup_gift");
    }
}
