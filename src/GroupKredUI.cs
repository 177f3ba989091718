/*
 * Drives a dropdown panel for one friend, or for the local player, that shows group XP progress
 * and one action button whose mode comes from group manager state. Init stores the target id,
 * fills the names, avatar and XP bar, registers RefreshScreen as the group manager's XP update
 * callback and then draws the panel. RefreshScreen picks Send, Sent, Timer or Collect and the
 * matching localized text. Update polls every frame: it ticks the cooldown label, redraws or
 * re-fetches the group when a waiting state ends, toggles the RSVP button, and closes the panel on
 * a tap outside it. An empty friendId means the panel is closed.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo;
using pellaNo.UI;
using pellaNo.Social;
using System;
using UnityEngine.UI;

public class GroupKredUI : MonoBehaviour
{
    /// <summary>
    /// Mode of the friend action button. RefreshScreen assigns Send, Sent, Timer and Collect; Max
    /// is not assigned in this class.
    /// </summary>
    public enum ButtonState
    {
        Send,
        Sent,
        Timer,
        Collect,
        Max
    }


    /// <summary>
    /// playerId is the local player's id, set in Awake. friendId is the member being shown and is
    /// empty while the panel is closed; Update, QuickClose and RefreshScreen all treat empty as
    /// closed.
    /// </summary>
    private string playerId = string.Empty;
    private string friendId = string.Empty;

    private GroupManager groupMan;
    private ListManager listMan;
    private SocialManager socialMan;
    private VariableTable varTable;
    private ChatManager chatMan;
    private PartyManager partyMan;

    [SerializeField]
    private gtUIText socialName;
    [SerializeField]
    private gtUIText gameName;

    [SerializeField]
    private HeadshotProvider avatar;

    [SerializeField]
    private GameObject xpBarParent;

    [SerializeField]
    private GameObject progressBarObj;

    [SerializeField]
    private gtImage progressBar;

    [SerializeField]
    private gtUIText xpText;

    [SerializeField]
    private gtUIText levelText;

    [SerializeField]
    private gtUIText boldText;

    [SerializeField]
    private gtUIText normalText;

    [SerializeField]
    private gtButton sendButton;

    [SerializeField]
    private gtButton sendCooldownButton;

    [SerializeField]
    private gtButton collectButton;

    [SerializeField]
    private gtButton rsvpButton;

    [SerializeField]
    private Animator animator;
	
	[SerializeField]
	private GameObject avatarParent;

    [SerializeField]
    private gtButton unmuteButton;

    /// <summary>
    /// Update reads this to decide whether to redraw out of Sent or to request a group update in
    /// Timer.
    /// </summary>
    private ButtonState currentState = ButtonState.Send;

    /// <summary>
    /// XP amount passed to SendGroupXp; Init replaces the default with its xpSendAmount argument.
    /// </summary>
    private int sendAmount = 100;

    /// <summary>
    /// Keeps Update from starting a second UpdateCurrentGroup request while one is pending; the
    /// request's callback clears it.
    /// </summary>
    private bool updatingGroup = false;

    /// <summary>
    /// Caches the managers and the local player id. It must run before Init, because Init and
    /// RefreshScreen use these references directly.
    /// </summary>
    void Awake()
    {
        this.groupMan = GameManager.Instance.GetGtComponent<GroupManager>();
        this.listMan = GameManager.Instance.GetGtComponent<ListManager>();
        this.varTable = GameManager.Instance.GetGtComponent<VariableTable>();
        socialMan = GameManager.Instance.GetGtComponent<SocialManager>();

        playerId = GameManager.Instance.GetGtComponent<Player>().PlayerId;
        chatMan = GameManager.Instance.GetGtComponent<ChatManager>();
        partyMan = GameManager.Instance.GetGtComponent<PartyManager>();

        // Update's tap-outside check runs only while this raycaster is enabled, so it starts
        // enabled.
        gameObject.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = true;

    }

    void Update()
    {
        // A closed panel (empty friendId) or a time sync in progress skips all polling, including
        // the cooldown arithmetic below.
        if (GameManager.Instance.SyncingTimeWithServer || string.IsNullOrEmpty(friendId))
            return;

        // The cooldown is running and the gift is no longer awaiting acceptance. If the panel
        // still shows Sent, it is out of date and is redrawn; otherwise only the countdown label
        // ticks.
        if (!this.groupMan.XpIsWaitingForAccept(friendId) && this.groupMan.XpIsWaitingForCooldown(friendId))
        {
            if (currentState == ButtonState.Sent)
            {
                RefreshScreen();
            }
            else if (this.sendCooldownButton.gameObject.activeSelf)
            {
                // Remaining time is the stored next-send time minus now, both in seconds since
                // 1970; for example 1000 - 940 gives 60 seconds, formatted as a duration.
                uint secondsTilEnd = this.groupMan.NextSendXpTimes[friendId] - gtTime.SecondsSince1970();

                this.sendCooldownButton.SetButtonText(gtHelpers.SecondsAsDurationString(secondsTilEnd));
            }
        }
        else if (currentState == ButtonState.Timer && !updatingGroup)
        {
            // Still in Timer, but the cooldown check above no longer holds, so the group is
            // fetched once from the server and the panel redrawn from it. The callback's arguments
            // are ignored.
            updatingGroup = true;
            groupMan.UpdateCurrentGroup((gtSocialGroup arg1, gtGroupManager.GroupServerError arg2) => {
                RefreshScreen();
                updatingGroup = false;
                });
        }

        // RSVP visibility is re-evaluated every frame. RefreshScreen hides the button, and this
        // puts it back on the next frame whenever the party manager allows it.
        bool showRSVPButton = partyMan.CanShowRSVPButton(friendId);
        if (!this.rsvpButton.gameObject.activeSelf && showRSVPButton)
        {
            this.rsvpButton.gameObject.SetActive(true);
        }
        else if (this.rsvpButton.gameObject.activeSelf && !showRSVPButton)
        {
            this.rsvpButton.gameObject.SetActive(false);
        }

        // A mouse press takes priority over touch, and only a touch in its Began phase counts.
        // Vector2.zero means "no tap", so a tap exactly at the screen origin is ignored.
        Vector2 touchPos = Vector2.zero;
        if (Input.GetMouseButtonDown(0))
        {
            touchPos = (Vector2)Input.mousePosition;
        }
        else if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                touchPos = Input.GetTouch(0).position;
            }
        }

        // If neither this panel's raycaster nor the avatar's raycaster hits any graphic, the tap
        // landed outside the panel and closes it. OnRSVPButton disables the raycaster while its
        // popup is open, which suspends this check.
        if (touchPos != Vector2.zero && gameObject.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled)
        {
            UnityEngine.EventSystems.PointerEventData pointerEventData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
            pointerEventData.position = touchPos;

            List<UnityEngine.EventSystems.RaycastResult> results1 = new List<UnityEngine.EventSystems.RaycastResult>();

            gameObject.GetComponent<UnityEngine.UI.GraphicRaycaster>().Raycast(pointerEventData, results1);

            List<UnityEngine.EventSystems.RaycastResult> results3 = new List<UnityEngine.EventSystems.RaycastResult>();
            avatarParent.GetComponent<UnityEngine.UI.GraphicRaycaster>().Raycast(pointerEventData, results3);

            if (results1.Count == 0 && results3.Count == 0)
            {
                OnCloseButton();
            }
        }
    }

    /// <summary>
    /// Unregisters the callback so the group manager stops calling RefreshScreen on a disabled
    /// panel.
    /// </summary>
    void OnDisable()
    {
        groupMan.SetXPUpdateCallback(null);
    }

    /// <summary>
    /// Entry point for showing a member. An empty id is logged as a handled exception and ignored,
    /// which leaves the current panel state unchanged.
    /// </summary>
    public void Init(string friendId, string gameName, int level, int xp, int xpCap, int xpSendAmount, string socialName = "")
    {
        if (string.IsNullOrEmpty(friendId))
        {
            gtCrittercism.LogHandledException("Chat - Tried to display kred dropdown with a blank friend id.");
            return;
        }

        // The open animation plays only when the panel was closed. Calling Init while another
        // friend is shown swaps the content without replaying it.
        if (string.IsNullOrEmpty(this.friendId))
        {
            this.animator.SetTrigger("open");
        }

        this.avatar.SetHeadshot(friendId);
        this.friendId = friendId;

        // Without a social name, the game name takes the main label and the secondary label is
        // hidden.
        if (string.IsNullOrEmpty(socialName))
        {
            this.socialName.text = gameName;
            this.gameName.gameObject.SetActive(false);
        }
        else
        {
            this.gameName.gameObject.SetActive(true);
            this.gameName.text = gameName;
            this.socialName.text = socialName;
        }

        if (this.levelText != null)
        {
            this.levelText.text = level.ToString();
        }

        // Only the local player sees the bar here; for example xp 250 and xpCap 1000 give
        // "250/1000" and a fill of 0.25.
        if (friendId == playerId)
        {
            this.xpBarParent.SetActive(true);
            this.progressBarObj.SetActive(true);

            this.xpText.text = string.Format("{0}/{1}", xp.ToString(), xpCap.ToString());
            this.progressBar.fillAmount = (xp / (float)xpCap);
        }
        else
        {
            this.xpBarParent.SetActive(false);
            this.progressBarObj.SetActive(false);
        }

        sendAmount = xpSendAmount;
        // Reset to Send before RefreshScreen chooses the actual mode.
        currentState = ButtonState.Send;

        // Redraws on XP changes until OnCloseButton or OnDisable clears the callback.
        groupMan.SetXPUpdateCallback(this.RefreshScreen);

        this.unmuteButton.gameObject.SetActive(chatMan.IsPlayerMuted(friendId));

        // Clears any "rsvping..." label left over from an earlier friend.
        this.SetRSVPing(false);

        this.RefreshScreen();
    }

    /// <summary>
    /// Closes only if the given id is the one on display. The return value tells the caller whether
    /// the panel closed, so another call can open it for a different friend instead.
    /// </summary>
    public bool QuickClose(string friendId)
    {
        if (!string.IsNullOrEmpty(this.friendId) && this.friendId == friendId)
        {
            this.OnCloseButton();
            return true;
        }

        return false;
    }

    /// <summary>
    /// The panel is not redrawn here; it changes the next time RefreshScreen runs, through the
    /// registered callback or Update.
    /// </summary>
    public void OnSendButton()
    {
        groupMan.SendGroupXp(friendId, sendAmount);
    }

    public void OnCollectButton()
    {
        groupMan.AcceptGroupXp(friendId);
    }

    public void OnUnMuteButton()
    {
        this.chatMan.MutePlayer(this.friendId, false);

        this.unmuteButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// The raycaster is disabled while the confirmation popup is up, so taps on the popup don't
    /// count as outside taps and close the panel. Both the yes and no callbacks re-enable it. On
    /// yes, the button shows the busy label until RsvpParty calls back, whatever its result flag.
    /// </summary>
    public void OnRSVPButton()
    {
        this.gameObject.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = false;
        string rsvpTitle = this.listMan.GetRandomItem(gtHelpers.Hash("parties_popup_text:rsvp_confirmation_title"));
        string rsvpBody = this.listMan.GetRandomItem(gtHelpers.Hash("parties_popup_text:rsvp_confirmation"));
        GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert(rsvpTitle, rsvpBody, "yes", "no", (Alert popup) =>
        {
            this.gameObject.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = true;
            this.SetRSVPing(true);
            this.partyMan.RsvpParty(this.friendId, (bool obj) =>
            {
                this.SetRSVPing(false);
            });
        }, (Alert popup) => { this.gameObject.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = true; }, "popup_generic", string.Empty);
    }

    /// <summary>
    /// Toggles the RSVP button between its busy "rsvping..." state (disabled) and its normal "rsvp"
    /// state (enabled).
    /// </summary>
    private void SetRSVPing(bool rsvping)
    {
        if (rsvping)
        {
            this.rsvpButton.SetButtonText("rsvping...");
            this.rsvpButton.enabled = false;
        }
        else
        {
            this.rsvpButton.SetButtonText("rsvp");
            this.rsvpButton.enabled = true;
        }
    }

    /// <summary>
    /// Clearing friendId first stops Update's polling and makes any late RefreshScreen log and
    /// return. The next Init replays the open animation.
    /// </summary>
    public void OnCloseButton()
    {
        friendId = string.Empty;

        groupMan.SetXPUpdateCallback(null);

        animator.SetTrigger("close");
    }

    /// <summary>
    /// First hides the send, collect and RSVP buttons, then shows at most one action button. For a
    /// friend, the checks run in priority order: Collect, Sent, Timer, then Send.
    /// </summary>
    private void RefreshScreen()
    {
        if (string.IsNullOrEmpty(friendId))
        {
            string warnMes = "Trying to refresh the xp dropdown with a blank friend id";
            gtLogger.LogWarning("Chat", warnMes);
            return;
        }

        sendButton.gameObject.SetActive(false);
        collectButton.gameObject.SetActive(false);
        this.rsvpButton.gameObject.SetActive(false);

        // The local player gets no action button, only the bold and unlock texts plus their own XP
        // bar.
        if (friendId == playerId)
        {
            this.sendCooldownButton.gameObject.SetActive(false);
            this.boldText.gameObject.SetActive(true);

            this.UpdateXpBar(groupMan.GetSelfMember());

            this.boldText.text = listMan.GetRandomItem(gtHelpers.Hash(string.Format("group_kred_text:kred_you")));
            this.normalText.text = listMan.GetRandomItem(gtHelpers.Hash(string.Format("group_kred_text:kred_unlock")));
        }
        else
        {
            this.boldText.gameObject.SetActive(false);
            // Updates the level and XP labels from the friend's group member; a null member leaves
            // them as they were.
            this.UpdateXpBar(groupMan.GetGroupMember(friendId));

            this.boldText.text = string.Empty;

            // The "name" variable is filled into each template by FillInString. It falls back to
            // "Your friend" when the friend isn't found.
            const string nameKey = "name";
            string playerName = "Your friend";
            Friend member = socialMan.GetFriend(friendId);
            if (member != null)
            {
                playerName = member.Name;
            }
            else
            {
                string mes1 = "Could not find friend by id: " + friendId;
                gtLogger.LogError("Chat", mes1);
                gtCrittercism.LogHandledException(new Exception(mes1));
            }

            // Collect wins when the friend appears among the senders on the local player's own
            // member record; the first match returns early. If the self member is missing, this is
            // logged and the Sent, Timer and Send checks still run.
            SocialGroupMember groupMember = groupMan.GetSelfMember();
            if (groupMember != null)
            {
                for (int i = 0; i < groupMember.senders.Count; i++)
                {
                    if (groupMember.senders[i].senderId == friendId)
                    {
                        this.currentState = ButtonState.Collect;

                        this.sendCooldownButton.gameObject.SetActive(false);
                        this.collectButton.gameObject.SetActive(true);
                        this.varTable.SetString(nameKey, playerName);
                        this.normalText.text = listMan.GetRandomItem(gtHelpers.Hash(string.Format("group_kred_text:kred_collect")));
                        this.normalText.text = varTable.FillInString(this.normalText.text);
                        return;
                    }
                }
            }
            else
            {
                string mes1 = "Could not find self in group!";
                gtLogger.LogError("Chat", mes1);
                gtCrittercism.LogHandledException(new Exception(mes1));
            }

            if (groupMan.XpIsWaitingForAccept(friendId))
            {
                this.currentState = ButtonState.Sent;

                this.sendCooldownButton.SetButtonText("sent");
                this.sendCooldownButton.gameObject.SetActive(true);
                this.varTable.SetString(nameKey, playerName);
                this.normalText.text = listMan.GetRandomItem(gtHelpers.Hash(string.Format("group_kred_text:kred_sent")));
                this.normalText.text = varTable.FillInString(this.normalText.text);
            }
            else if (groupMan.XpIsWaitingForCooldown(friendId))
            {
                this.currentState = ButtonState.Timer;

                // Same countdown computation as in Update; afterwards Update keeps the label
                // ticking.
                uint secondsTilEnd = this.groupMan.NextSendXpTimes[friendId] - pellaNo.gtTime.SecondsSince1970();
                this.sendCooldownButton.SetButtonText(gtHelpers.SecondsAsDurationString(secondsTilEnd));
                this.sendCooldownButton.gameObject.SetActive(true);
                this.varTable.SetString(nameKey, playerName);
                this.normalText.text = listMan.GetRandomItem(gtHelpers.Hash(string.Format("group_kred_text:kred_timer")));
                this.normalText.text = varTable.FillInString(this.normalText.text);
            }
            else
            {
                this.currentState = ButtonState.Send;

                this.sendCooldownButton.gameObject.SetActive(false);
                this.sendButton.gameObject.SetActive(true);
                this.varTable.SetString(nameKey, playerName);
                this.normalText.text = listMan.GetRandomItem(gtHelpers.Hash(string.Format("group_kred_text:kred_send")));
                this.normalText.text = varTable.FillInString(this.normalText.text);
            }
        }
    }

    /// <summary>
    /// The fill is measured within the current level's band. For example, a previous cutoff of 500,
    /// a current cutoff of 1000 and groupXp 750 give (750-500)/(1000-500) = 0.5. At LevelIndex 1 or
    /// below, the band starts at 0. The text shows total XP over the current cutoff, "750/1000",
    /// not the band.
    /// </summary>
    private void UpdateXpBar(SocialGroupMember member)
    {
        if (member == null) return;
        int currLevelXp = 0;
        gtGroupManager.GroupLevel currentGroupLevel = groupMan.GetGroupLevel(member.groupXp);

        if (currentGroupLevel.LevelIndex > 1)
        {
            currLevelXp = groupMan.GetPreviousGroupLevel(member.groupXp).XpCutoff;
        }

        progressBar.fillAmount = ((member.groupXp - currLevelXp) / (float)(currentGroupLevel.XpCutoff - currLevelXp));

        if (this.levelText != null)
        {
            this.levelText.text = currentGroupLevel.LevelIndex.ToString();
        }

        xpText.text = string.Format("{0}/{1}", member.groupXp.ToString(), currentGroupLevel.XpCutoff.ToString());
    }


}
