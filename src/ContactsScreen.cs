/*
 * Drives a Unity screen that lists the player's NPC contacts, friends or krew group in a pooled
 * scroll list, and lets the player pick a character to gift, make up with, take on a date, cast as
 * costar, or start a group gig with. HandleUIOpenEvent sets the screen mode from the open data,
 * and OnOpenAnimFinished then picks the first tab. As the list's item creator, the class answers
 * count, size and row content from currentNPCList, or hands these calls to groupTab on the group
 * tab. selectedId is shared by the rows, the placed character preview and the action button.
 * CharacterSelected keeps these three in step. Start subscribes to social sign-in, Facebook login
 * and friends-list events; closing and Shutdown remove the Facebook and friends-list handlers.
 */
using System;
using System.Collections.Generic;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.UI;
using Prime31;
using UnityEngine;

/// <summary>
/// Through gtScrollRectItemCreator, the scroll list gets its row count, pool identifier, row size
/// and row content from this screen rather than from a fixed set of children.
/// </summary>
public class ContactsScreen : UICanvasScreen, gtScrollRectItemCreator
{
    /// <summary>
    /// Which list is shown. None is only the value before the first tab is shown, so the first
    /// ShowContactsOfType call always rebuilds because the tab differs.
    /// </summary>
    public enum ScreenTab
    {
        None,
        Contacts,
        Friends,
        Group
    }

    /// <summary>
    /// Mode chosen when the screen opens. AddDate and AddCostar filter the list and turn the
    /// send-gift button into a pick-this-character button; Normal uses it for gifts and make-ups.
    /// </summary>
    public enum ScreenType
    {
        Normal,
        AddDate,
        AddCostar
    }

    /// <summary>
    /// Compared with the open event data in HandleUIOpenEvent; any other value, including null,
    /// leaves the screen in Normal mode.
    /// </summary>
    public const string DATE_SCREEN_TYPE = "Date";
    public const string COSTAR_SCREEN_TYPE = "Costar";

    /// <summary>
    /// The only pool key. Start registers it and GetItemIdentifier returns it for every row, group
    /// rows included, so group rows reuse the contact row prefab.
    /// </summary>
    public const string ContactItem = "contact_item";

    public ContactsScreen.GetCountCallback OnGetCount;

    /// <summary>
    /// Template for pooled rows; GetItemSize starts every contact row from this prefab's rect size.
    /// </summary>
    [SerializeField]
    private BaseContactUIItem contactUIPrefab;

    [SerializeField]
    private gtScrollRect gtScrollRect;

    [SerializeField]
    private gtToggle allContactsToggle;

    [SerializeField]
    private gtToggle krewToggle;

    [SerializeField]
    private gtButton sendGiftButton;

    [SerializeField]
    private gtButton gigStartButton;

    [SerializeField]
    private GameObject noFriendsObj;

    [SerializeField]
    private gtUIText noFriendsText;

    [SerializeField]
    private PlacedCharacter placedCharacter;

    [SerializeField]
    private string facebookInviteTitle;

    [SerializeField]
    private string facebookInviteMessage;

    [SerializeField]
    private Sprite regularButtonSprite;

    [SerializeField]
    private Sprite nonRegButtonSprite;

    [SerializeField]
    private Sprite makeupButtonSprite;

    [SerializeField]
    private gtImage groupButtonOn;

    [SerializeField]
    private gtImage groupButtonOff;

    [SerializeField]
    private gtUIText facebookLoginOnText;

    [SerializeField]
    private gtUIText facebookLoginOffText;

    [SerializeField]
    private gtUIText gamecenterLoginOnText;

    [SerializeField]
    private gtUIText gamecenterLoginOffText;

    [SerializeField]
    private GroupTab groupTab;

    /// <summary>
    /// Number of characters ShortenAccountName keeps for the sign-in button labels.
    /// </summary>
    [SerializeField]
    private int maxAccountNameLength = 8;

    /// <summary>
    /// Rows of the contacts or friends tab, indexed by the scroll list's row index. It is set to
    /// null while the group tab is shown, where groupTab supplies the rows.
    /// </summary>
    private List<NPC> currentNPCList;
    private ContactsScreen.ScreenTab currentTab = ContactsScreen.ScreenTab.None;
    private ContactsScreen.ScreenType screenType = ContactsScreen.ScreenType.Normal;
    /// <summary>
    /// UniqueId of the highlighted row, or string.Empty when nothing is picked. Rows compare
    /// against it in ConfigureItem, and the gift and make-up actions act on it.
    /// </summary>
    private string selectedId;
    private FacebookManager faceBookMan;
    private CustIconCache iconCache;
    private GroupManager groupMan;
    private Player player;
    private SocialManager socialMan;

    #region Public Accessors

    public ContactsScreen.ScreenTab CurrentTab
    {
        get { return currentTab; }
    }

    public ContactsScreen.ScreenType CurrentType
    {
        get { return screenType; }
    }

    public GameObject ContactObject
    {
        get { return contactUIPrefab.gameObject; }
    }

    public PlacedCharacter PlacedCharacter
    {
        get { return placedCharacter; }
    }

    public gtScrollRect GtScrollRect
    {
        get { return gtScrollRect; }
    }

    public string SelectedId
    {
        get { return selectedId; }
        set { selectedId = value; }
    }

    #endregion Public Accessors

    #region Screen and UI Control Overrides

    /// <summary>
    /// Looks up managers, subscribes to events, registers the row pool and sets the sign-in labels
    /// and krew toggle. The manager work happens only while playing; the Android tweak and the
    /// OK-button reset at the end run either way.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        if (Application.isPlaying)
        {
            faceBookMan = GameManager.Instance.GetGtComponent<FacebookManager>();
            iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
            groupMan = GameManager.Instance.GetGtComponent<GroupManager>();
            player = GameManager.Instance.GetGtComponent<Player>();
            socialMan = GameManager.Instance.GetGtComponent<SocialManager>();

            if (ASocial_Wrapper.Instance != null)
            {
                ASocial_Wrapper.Instance.OnMarketLoginSuccess += OnGameCenterLoggedIn;
            }

            faceBookMan.OnFacebookLogin += OnFacebookLoggedIn;

            socialMan.OnFriendsListUpdated += HandleOnFriendsListUpdated;

            // The pool must be registered before any tab refresh asks the scroll list to build
            // rows.
            GtScrollRect.SetItemPools(new Dictionary<string, GameObject>
                {
                    {ContactItem, contactUIPrefab.gameObject},
                });

            // On a first start no tab has filled the list yet, so the action buttons stay hidden
            // until a character is selected.
            if (currentNPCList == null || currentNPCList.Count == 0)
            {
                HideButtons();
            }

            // The sign-in buttons show the truncated display name when signed in, and SIGN IN
            // otherwise; both the on and off toggle labels get the same text.
            if (ASocial_Wrapper.Instance != null && ASocial_Wrapper.Instance.IsSignedIn())
            {
                gamecenterLoginOffText.SetText(ShortenAccountName(ASocial_Wrapper.Instance.GetDisplayName()));
                gamecenterLoginOnText.SetText(ShortenAccountName(ASocial_Wrapper.Instance.GetDisplayName()));
            }
            else
            {
                gamecenterLoginOffText.SetText("SIGN IN");
                gamecenterLoginOnText.SetText("SIGN IN");
            }

            // When already logged in, the label is filled later by HandleFacebookGetMe, either
            // "Like" or the first name.
            if (faceBookMan.IsLoggedIn())
            {
                faceBookMan.GetMe(HandleFacebookGetMe);
            }
            else
            {
                facebookLoginOffText.SetText("SIGN IN");
                facebookLoginOnText.SetText("SIGN IN");
            }

            // Full cheaters get no krew tab. When the kick_group_cheaters kill switch is set, this
            // check is skipped and every player gets the tab.
            if (player.IsFullCheater && !KillSwitchManager.IsKilled("kick_group_cheaters"))
            {
                krewToggle.gameObject.SetActive(false);
            }
            else
            {
                krewToggle.gameObject.SetActive(true);

                // Before the group quest has started, the group button is only greyed out.
                // ShowGroup then refuses to open the tab and shows a popup.
                if (GameManager.Instance.GetGtComponent<VariableTable>().GetValue("group_quest_start") == 0)
                {
                    groupButtonOn.color = Color.gray;
                    groupButtonOff.color = Color.gray;
                }
            }
        }

        if (CustomAndroidUtils.Instance != null)
        {
            CustomAndroidUtils.Instance.ChangeGameCenterForAndroid();
        }

        ResetBigOkButton();
    }

    /// <summary>
    /// Refreshes both sign-in labels when the app resumes, in the same way as Start. It returns
    /// early and leaves the labels untouched when there is no social wrapper. The Facebook check
    /// here goes through the wrapper, while Start asks FacebookManager.
    /// </summary>
    public void OnResume()
    {
        gtLogger.Log("TQN", "ContactsScreen.OnResume()");
        if (ASocial_Wrapper.Instance == null)
        {
            return;
        }

        if (ASocial_Wrapper.Instance.IsSignedIn())
        {
            gtLogger.Log("TQN", "ContactsScreen Social Signed In");
            gamecenterLoginOffText.SetText(ShortenAccountName(ASocial_Wrapper.Instance.GetDisplayName()));
            gamecenterLoginOnText.SetText(ShortenAccountName(ASocial_Wrapper.Instance.GetDisplayName()));
        }
        else
        {
            gtLogger.Log("TQN", "ContactsScreen Social Not Signed In");
            gamecenterLoginOffText.SetText("SIGN IN");
            gamecenterLoginOnText.SetText("SIGN IN");
        }

        if (ASocial_Wrapper.Instance.IsFacebookLoggedIn())
        {
            gtLogger.Log("TQN", "ContactsScreen Facebook Signed In");
            GameManager.Instance.GetGtComponent<FacebookManager>().GetMe(HandleFacebookGetMe);
        }
        else
        {
            gtLogger.Log("TQN", "ContactsScreen Facebook Not Signed In");
            facebookLoginOnText.SetText("SIGN IN");
            facebookLoginOffText.SetText("SIGN IN");
        }
    }

    /// <summary>
    /// Cuts a name to maxAccountNameLength characters, so with the default 8, "Alexandria" becomes
    /// "Alexandr" and shorter names pass through unchanged. The name must not be null, because
    /// Length is read directly.
    /// </summary>
    public string ShortenAccountName(string name)
    {
        if (name.Length > maxAccountNameLength)
        {
            name = name.Substring(0, maxAccountNameLength);
        }

        return name;
    }

    /// <summary>
    /// Row height depends on the row's NPC, so the list can mix short and tall rows. Every contact
    /// row starts at the prefab height. Romantic and professional contacts add the info spacing
    /// plus the relationship bar height, and a real friend with a Facebook name adds the krew text
    /// line. Group rows take their height from groupTab instead. The width is always the scroll
    /// rect's sizeDelta.x, so rows fill the list width.
    /// </summary>
    public Vector2 GetItemSize(int index)
    {
        Vector2 newItemSize = contactUIPrefab.GetComponent<RectTransform>().rect.size;

        if (currentTab != ScreenTab.Group)
        {
            NPC mynpc = currentNPCList[index];

            if (mynpc.isRomanticContact() || mynpc.isProfessionalContact())
            {
                newItemSize.y += contactUIPrefab.GetComponent<BaseContactUIItem>().InfoGroupSpacing;
                newItemSize.y += contactUIPrefab.GetComponent<ContactUI>().RelBarHeight;
            }

            if (mynpc.isRealFriend)
            {
                SocialManager sm = GameManager.Instance.GetGtComponent<SocialManager>();
                Friend f = sm.GetFriend(mynpc.UniqueId);

                if (!string.IsNullOrEmpty(f.FacebookName))
                {
                    newItemSize.y += contactUIPrefab.KrewTextHeight;
                }
            }
        }
        else
        {
            newItemSize.y = groupTab.GetItemHeight(index);
        }

        newItemSize.x = GtScrollRect.GetComponent<RectTransform>().sizeDelta.x;

        return newItemSize;
    }

    /// <summary>
    /// Returns 0 while currentNPCList is null, so the list can be refreshed before any tab has been
    /// filled.
    /// </summary>
    public int GetCount()
    {
        if (currentTab != ScreenTab.Group)
        {
            return currentNPCList == null ? 0 : currentNPCList.Count;
        }
        else
        {
            return groupTab.GetCount();
        }
    }

    public string GetItemIdentifier(int index)
    {
        return ContactItem;
    }

    /// <summary>
    /// Fills a pooled row for the given index. A plain NPC gets its full name in the second Init
    /// slot and its job text in the fourth. A real friend gets its Facebook name in parentheses in
    /// the second slot (empty when there is none), the NPC name in the third, and the fixed job
    /// text "friend". The row is then bound to the NPC and highlighted when its id equals
    /// selectedId. On the group tab the row is filled by groupTab.
    /// </summary>
    public void ConfigureItem(GameObject item, int index, bool isScrollSlowingDown)
    {
        if (currentTab != ScreenTab.Group)
        {
            ContactUI contactUIItem = item.GetComponent<ContactUI>();
            NPC mynpc = currentNPCList[index];
            string npcName = mynpc.FirstName + " " + mynpc.LastName;

            NPCManager nm = GameManager.Instance.GetGtComponent<NPCManager>();
            if (!mynpc.isRealFriend)
            {
                contactUIItem.Base.Init(mynpc.UniqueId,
                                        npcName,
                        string.Empty,
                    nm.jobData.GetJobDisplayText(mynpc.Profession),
                                        this,
                                        groupTab);
            }
            else
            {
                SocialManager sm = GameManager.Instance.GetGtComponent<SocialManager>();
                Friend f = sm.GetFriend(mynpc.UniqueId);
                string facebookName = string.Empty;

                if (!string.IsNullOrEmpty(f.FacebookName))
                {
                    facebookName = " (" + f.FacebookName + ")";
                }
                contactUIItem.Base.Init(
                    mynpc.UniqueId,
                    facebookName,
                    npcName,
                    "friend",
                    this,
                    groupTab);
            }

            contactUIItem.Init(mynpc);
            contactUIItem.DisableOtherComponentObjects();
            contactUIItem.Base.SetSelected(selectedId == mynpc.UniqueId);
        }
        else
        {
            groupTab.GetItem(index, item, selectedId);
        }
    }

    /// <summary>
    /// Public tab handler. Clearing the selection makes LoadCharacter select the first row. A
    /// refresh is forced only when coming from the group tab, and that is what also resets the
    /// group page and OK button through ResetBigOkButton.
    /// </summary>
    public void ShowAllContacts()
    {
        selectedId = string.Empty;
        ShowAllContacts(currentTab == ScreenTab.Group);
    }

    public void ShowFriends()
    {
        selectedId = string.Empty;
        ShowFriends(currentTab == ScreenTab.Group);
    }

    /// <summary>
    /// Acts only while the krew toggle is on, so a toggle-off event does nothing here.
    /// </summary>
    public void ShowGroup()
    {
        if (krewToggle.isOn)
        {
            // Before the group quest starts, the toggle is flipped back to all contacts and a
            // localized "too low level" popup explains why.
            if (GameManager.Instance.GetGtComponent<VariableTable>().GetValue("group_quest_start") == 0)
            {
                allContactsToggle.isOn = true;
                ListManager lm = GameManager.Instance.GetGtComponent<ListManager>();
                GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple(lm.GetRandomItem(gtHelpers.Hash("group_popup_text:too_low_level_title")),
                                                         lm.GetRandomItem(gtHelpers.Hash("group_popup_text:too_low_level")),
                                                          "OK",
                                                          null,
                                                          "popup_generic",
                                                          true, false);
                return;
            }

            // The NPC list is dropped so the item-creator methods switch to groupTab. The first
            // member of the joined group is preselected, or nothing when there is no group or it
            // has no members.
            currentTab = ScreenTab.Group;
            currentNPCList = null;

            if (groupMan.JoinedGroup != null && groupMan.JoinedGroup.Members != null && groupMan.JoinedGroup.Members.Count > 0)
            {
                selectedId = groupMan.JoinedGroup.Members[0].FriendId;
            }
            else
            {
                selectedId = string.Empty;
            }

            DisableContacts();
            groupTab.SetupDisplay();
        }
    }

    /// <summary>
    /// Rebuilds whichever tab is current with a forced refresh; with the tab still None it does
    /// nothing. Passing resetId clears the selection first. On the group tab, ShowGroup picks the
    /// first member again anyway.
    /// </summary>
    public void RefreshScreen(bool resetId = false)
    {
        if (resetId)
        {
            selectedId = string.Empty;
        }

        if (currentTab == ScreenTab.Contacts)
        {
            ShowAllContacts(true);
        }
        else if (currentTab == ScreenTab.Friends)
        {
            ShowFriends(true);
        }
        else if (currentTab == ScreenTab.Group)
        {
            ShowGroup();
        }
    }

    /// <summary>
    /// The button has three states. While logged out it logs in. When logged in and "Like" was
    /// never clicked, it works once as a like button: it sets the clicked_fb_like flag, opens the
    /// "facebook" link if GameManager has one, and shows a thank-you popup. After that it logs out
    /// and sets the labels back to SIGN IN.
    /// </summary>
    public void FacebookSignInClicked()
    {
        if (faceBookMan.IsLoggedIn())
        {
            VariableTable vt = GameManager.Instance.GetGtComponent<VariableTable>();

            if (vt.GetValue("clicked_fb_like") == 0)
            {
                faceBookMan.GetMe(HandleFacebookGetMe);
                vt.SetValue("clicked_fb_like", 1);

                if (GameManager.Instance.Links.ContainsKey("facebook"))
                {
                    Application.OpenURL(GameManager.Instance.Links["facebook"]);
                }

                ListManager lm = GameManager.Instance.GetGtComponent<ListManager>();
                string title = lm.GetRandomItem(gtHelpers.Hash("popup_text:fb_liked_title"));
                string message = lm.GetRandomItem(gtHelpers.Hash("popup_text:fb_liked"));
                GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple(title,
                                                                          message,
                                                                          "ok",
                                                                          null,
                                                                          "popup_generic",
                                                                          true,
                                                                          false);

            }
            else
            {
                faceBookMan.LogOut();
                facebookLoginOnText.SetText("SIGN IN");
                facebookLoginOffText.SetText("SIGN IN");
            }
        }
        else
        {
            faceBookMan.LogIn();
        }
    }

    public void FacebookInviteClicked()
    {
        faceBookMan.ShowInviteWindow(facebookInviteTitle, facebookInviteMessage);
    }

    /// <summary>
    /// Signs in when signed out, and otherwise opens the social popup. Both
    /// ASocial_Wrapper.Instance and CustomAndroidUtils.Instance must exist for this to work.
    /// </summary>
    public void GameCenterSignInClicked()
    {
        if (!ASocial_Wrapper.Instance.IsSignedIn())
        {
            ASocial_Wrapper.Instance.SignIn();
        }
        else
        {
            CustomAndroidUtils.Instance.ShowSocialPopup();
        }
    }

    /// <summary>
    /// Quietly returns when a manager is missing or a new gig can't start yet, and shows a popup
    /// when the player has no krew. The first time, an explanation popup runs ShowGigStartPopup
    /// when dismissed. ShowGigStartPopup sets krew_gig_button, and later clicks go straight to the
    /// gig popup.
    /// </summary>
    public void GigButtonClicked()
    {
        GigManager gigMan = GameManager.Instance.GetGtComponent<GigManager>();

        if (gigMan == null || groupMan == null)
        {
            return;
        }

        if (groupMan.JoinedGroup == null)
        {
            GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Whoops!",
                "You are not part of a krew!",
                "okay",
                null,
                "popup_generic",
                true,
                false);

            return;
        }

        if (!gigMan.CanStartNewGig())
        {
            return;
        }

        if (GameManager.Instance.GetGtComponent<VariableTable>().GetValue("krew_gig_button") == 0)
        {
            string groupName = "group_name";
            string message = string.Format("You can do a gig with {0} once per day. Get a 5-star rating on the gig to earn a free giftbox!\n\nYour post requesting a gig will appear on other group members' feeds. Only two other group members can like your post.",  groupName);
            GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple("Group Gig",
                                                      message,
                                                      "okay",
                                                      ShowGigStartPopup,
                                                      "popup_generic",
                                                      true,
                                                      false);
        }
        else
        {
            ShowGigStartPopup(null);
        }

        // The button stays disabled until PopupGigStart calls back into EnableGigStartButton,
        // which blocks double starts. The early returns above leave it enabled.
        gigStartButton.enabled = false;
    }

    /// <summary>
    /// Carries out the action button for the selected id, depending on the screen mode.
    /// RelationshipStatus -1 is the state that calls for a make-up popup; 1 is the active state
    /// that AcceptMakeup restores. Any other status makes this do nothing in the date and costar
    /// modes.
    /// </summary>
    public void GiftButtonClicked()
    {
        NPC spawn = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(SelectedId);
        Friend myFriend = GameManager.Instance.GetGtComponent<SocialManager>().GetFriend(SelectedId);

        if (spawn == null)
        {
            return;
        }

        if (screenType == ScreenType.AddDate)
        {
            // change NPC from contact to romantic lead
            if (myFriend != null && !spawn.isRomanticContact() && !spawn.isProfessionalContact())
            {
                spawn.SetRelationshipType("non_professional");
                spawn.RelationshipStatus = 1;
            }

            // A date auditions the selected NPC at the current location, reloads that location's
            // scene and closes this screen.
            if (spawn.isRomanticContact() && spawn.RelationshipStatus == 1)
            {
                GameManager.Instance.GetGtComponent<ProjectManager>().StartDateAuditionByLocation(gtLocation.CurrentLocation.Data.UniqueId, SelectedId);
                GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition(gtLocation.CurrentLocation.Data, string.Empty);
                Shutdown();
            }
            else if (spawn.isRomanticContact() && spawn.RelationshipStatus == -1)
            {
                GameManager.Instance.GetGtComponent<NPCManager>().TriggerMakeupPopup(spawn);
            }
        }
        else if (screenType == ScreenType.AddCostar)
        {
            // Same promotion as for dates, but to a professional relationship, so a friend can be
            // cast as costar.
            if (myFriend != null && !spawn.isRomanticContact() && !spawn.isProfessionalContact())
            {
                spawn.SetRelationshipType("professional");
                spawn.RelationshipStatus = 1;
            }

            ProjectManager pm = GameManager.Instance.GetGtComponent<ProjectManager>();
            gtProjectManager.ProjectInstance currProject = pm.GetProjectInstance(gtLocation.CurrentLocation.Data);

            // A costar is only set when the current location has a project instance; otherwise the
            // click does nothing unless the NPC needs a make-up.
            if (currProject != null && spawn.isProfessionalContact() && spawn.RelationshipStatus == 1)
            {
                GameManager.Instance.GetGtComponent<ProjectManager>().SetProjectCostarNpc(currProject, selectedId);
                GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition(gtLocation.CurrentLocation.Data, string.Empty);
                Shutdown();
            }
            else if (spawn.isProfessionalContact() && spawn.RelationshipStatus == -1)
            {
                GameManager.Instance.GetGtComponent<NPCManager>().TriggerMakeupPopup(spawn);
            }
        }
        else
        {
            // In Normal mode the button means make up for status -1 and gift for anything else.
            if (spawn.RelationshipStatus == -1)
            {
                GameManager.Instance.GetGtComponent<NPCManager>().TriggerMakeupPopup(spawn);
            }
            else
            {
                SendGift(SelectedId);
            }
        }
    }

    /// <summary>
    /// Called each time a tab is rebuilt. HandleOnFriendsListUpdated puts the previous position
    /// back after this.
    /// </summary>
    public void TransitionIn()
    {
        gtScrollRect.verticalNormalizedPosition = 1;
    }

    public void TransitionOut()
    {
    }

    public void HideButtons()
    {
        sendGiftButton.gameObject.SetActive(false);
        gigStartButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Never hides the gift button itself; callers that need it hidden call HideButtons. It is
    /// shown in date and costar modes, and in Normal mode only when the selected NPC has status -1.
    /// The gig button is hidden in every case.
    /// </summary>
    public void ShowGiftButton()
    {
        NPC selectedNpc = string.IsNullOrEmpty(selectedId) ? null : GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(selectedId);
        if (screenType != ScreenType.Normal || (selectedNpc != null && selectedNpc.RelationshipStatus == -1))
        {
            sendGiftButton.gameObject.SetActive(true);
        }

        gigStartButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides both buttons, the same as HideButtons.
    /// </summary>
    public void ShowKrewButton()
    {
        sendGiftButton.gameObject.SetActive(false);
        gigStartButton.gameObject.SetActive(false);
    }

    public void SendGift(string friendId)
    {
        GameManager.Instance.GetGtComponent<GiftingEngine>().StartGifting(friendId);
    }

    #endregion Screen and UI Control Overrides

    #region NPCList and UI Management

    /// <summary>
    /// Moves the selection to friendId and updates the character preview and the action button's
    /// sprite and visibility to match. Picking the already selected id returns at once. Otherwise
    /// selectedId changes before any lookup, so the row highlight moves even when nothing is found
    /// for the id.
    /// </summary>
    public void CharacterSelected(string friendId)
    {
        if (friendId == selectedId)
        {
            return;
        }

        selectedId = friendId;

        NPCManager nm = GameManager.Instance.GetGtComponent<NPCManager>();
        SocialManager sm = GameManager.Instance.GetGtComponent<SocialManager>();
        ProjectManager pm = GameManager.Instance.GetGtComponent<ProjectManager>();

        Friend f = null;
        // Group members are searched before the social manager's friends. The loop does not stop
        // at a match, so if two entries share the id, the last one wins.
        foreach (Friend friend in groupTab.GroupFriends.Values)
        {
            if (friend.Id == friendId)
            {
                f = friend;
            }
        }

        if (f == null)
        {
            f = sm.GetFriend(friendId);
        }

        NPC spawn = nm.GetNPCByUniqueId(friendId);

        bool isAlreadyCostar = pm.NPCAlreadyCostar(friendId);
        bool isAlreadyDate = pm.NPCAlreadyDate(friendId);

        // Friend branch: the preview shows the friend. The button depends on whether the friend
        // also has an NPC record and on the mode: in costar mode, professional or uncategorized
        // NPCs not already cast; in date mode, romantic or uncategorized NPCs not already dating,
        // or the make-up sprite when the romance is at -1.
        if (f != null)
        {
            //  player or friend

            PlacedCharacter.PlaceFriendCharacter(f);

            if (spawn != null)
            {
                if (screenType == ScreenType.AddCostar &&
                    (spawn.isProfessionalContact() || (!spawn.isProfessionalContact() && !spawn.isRomanticContact())) &&
                    !isAlreadyCostar)
                {
                    ShowGiftButton();
                }
                else if (screenType == ScreenType.AddDate && !isAlreadyDate)
                {
                    if (spawn.isRomanticContact() && spawn.RelationshipStatus == -1)
                    {
                        ShowMakeUpButton();
                    }
                    else if (spawn.isRomanticContact() || (!spawn.isProfessionalContact() && !spawn.isRomanticContact()))
                    {
                        // With 2x assets the sprite comes from iconCache keyed by the sprite's
                        // name, and otherwise the serialized sprite is used directly; the same
                        // pattern repeats for every sprite swap below. The button is only shown
                        // when the image and sprite exist.
                        gtImage btnImg = sendGiftButton.GetComponent<gtImage>();
                        if (btnImg != null && nonRegButtonSprite != null)
                        {
                            if (gtScreen.Use2xAssets() && iconCache != null)
                            {
                                btnImg.sprite = iconCache.GetIconFromCache(nonRegButtonSprite.name, nonRegButtonSprite);
                            }
                            else
                            {
                                btnImg.sprite = nonRegButtonSprite;
                            }

                            ShowGiftButton();
                        }
                    }
                    else
                    {
                        HideButtons();
                    }
                }
                else
                {
                    if (spawn.isRomanticContact() && spawn.RelationshipStatus == -1)
                    {
                        ShowMakeUpButton();
                    }
                    else
                    {
                        HideButtons();
                    }
                }
            }
            else
            {
                //  needs to be player's character
                HideButtons();
            }
        }
        else if (spawn != null)
        {
            //  get regular contact
            PlacedCharacter.PlaceNPCCharacter(spawn);

            if (screenType == ScreenType.AddDate)
            {
                if (spawn.isRomanticContact() && !isAlreadyDate)
                {
                    gtImage btnImg = sendGiftButton.GetComponent<gtImage>();
                    if (btnImg != null)
                    {
                        if (makeupButtonSprite != null && (spawn.RelationshipStatus == -1))
                        {
                            if (gtScreen.Use2xAssets() && iconCache != null)
                            {
                                btnImg.sprite = iconCache.GetIconFromCache(makeupButtonSprite.name, makeupButtonSprite);
                            }
                            else
                            {
                                btnImg.sprite = makeupButtonSprite;
                            }
                        }
                        else if (nonRegButtonSprite != null)
                        {
                            if (gtScreen.Use2xAssets() && iconCache != null)
                            {
                                btnImg.sprite = iconCache.GetIconFromCache(nonRegButtonSprite.name, nonRegButtonSprite);
                            }
                            else
                            {
                                btnImg.sprite = nonRegButtonSprite;
                            }
                        }

                        ShowGiftButton();
                    }
                }
                else
                {
                    HideButtons();
                }
            }
            else if (screenType == ScreenType.AddCostar)
            {
                if (spawn.isProfessionalContact() && !isAlreadyCostar)
                {
                    gtImage btnImg = sendGiftButton.GetComponent<gtImage>();
                    if (btnImg != null)
                    {
                        if (makeupButtonSprite != null && (spawn.RelationshipStatus == -1))
                        {
                            if (gtScreen.Use2xAssets() && iconCache != null)
                            {
                                btnImg.sprite = iconCache.GetIconFromCache(makeupButtonSprite.name, makeupButtonSprite);
                            }
                            else
                            {
                                btnImg.sprite = makeupButtonSprite;
                            }
                        }
                        else if (nonRegButtonSprite != null)
                        {
                            if (gtScreen.Use2xAssets() && iconCache != null)
                            {
                                btnImg.sprite = iconCache.GetIconFromCache(nonRegButtonSprite.name, nonRegButtonSprite);
                            }
                            else
                            {
                                btnImg.sprite = nonRegButtonSprite;
                            }
                        }

                        ShowGiftButton();
                    }
                }
                else
                {
                    HideButtons();
                }
            }
            else
            {
                // Normal mode: at status -1 the button shows the make-up sprite and ShowGiftButton
                // makes it visible. For any other status, the regular sprite is loaded but the
                // buttons are hidden. The image is resized to the new sprite in both cases.
                gtImage btnImg = sendGiftButton.GetComponent<gtImage>();
                if (spawn.RelationshipStatus == -1)
                {
                    if (makeupButtonSprite != null)
                    {
                        if (gtScreen.Use2xAssets() && iconCache != null)
                        {
                            btnImg.sprite = iconCache.GetIconFromCache(makeupButtonSprite.name, makeupButtonSprite);
                        }
                        else
                        {
                            btnImg.sprite = makeupButtonSprite;
                        }
                    }

                    ShowGiftButton();
                }
                else
                {
                    if (regularButtonSprite != null)
                    {
                        if (gtScreen.Use2xAssets() && iconCache != null)
                        {
                            btnImg.sprite = iconCache.GetIconFromCache(regularButtonSprite.name, regularButtonSprite);
                        }
                        else
                        {
                            btnImg.sprite = regularButtonSprite;
                        }
                    }

                    HideButtons();
                }

                btnImg.SetNativeSize();
            }
        }
        else if (player != null)
        {
            //  null specific player
            PlacedCharacter.PlacePlayerCharacter(true);
            HideButtons();
        }

        // The visible rows are refreshed so their SetSelected highlight follows the new
        // selectedId.
        GtScrollRect.RefreshContainer();
    }

    /// <summary>
    /// Make-up callback from an alert whose AdditionalData holds the NPC id. The gem cost is Fame
    /// divided by the romantic or professional factor, rounded up. For example, Fame 250 with
    /// factor 100 gives 2, the remainder bumps it to 3, and Fame 200 costs exactly 2.
    /// </summary>
    public void AcceptMakeup(Alert alert)
    {
        NPCManager nm = GameManager.Instance.GetGtComponent<NPCManager>();
        NPC npc = nm.GetNPCByUniqueId(alert.AdditionalData);
        if (npc == null)
        {
            return;
        }

        double multiplier = npc.isRomanticContact() ? nm.RomanticMakeupCostFactor : nm.ProfessionalMakeupCostFactor;
        int gemCost = (int)(npc.Fame / multiplier);
        if (npc.Fame % multiplier != 0)
        {
            gemCost++;
        }

        // When the player can pay, the gems are spent, the relationship goes back to 1, and the
        // next breakup is set that many hours ahead in Unix seconds. For example, a base time of
        // 48 adds 172800 seconds.
        if (GameManager.Instance.CheckCost("gems", gemCost))
        {
            GameManager.Instance.SpendCost("gems", gemCost);

            int breakupTime = npc.isRomanticContact() ? nm.RomanticBreakupBaseTime : nm.ProfessionalBreakupBaseTime;

            npc.RelationshipStatus = 1;
            npc.NextBreakup = (int)gtTime.SecondsSince1970() + (breakupTime * 3600);

            // Only the row whose FriendID equals selectedId gets its icon reset, and the loop
            // stops at the first match.
            ContactUI[] UIs = GtScrollRect.content.GetComponentsInChildren<ContactUI>();
            for (int index = 0; index < UIs.Length; index++)
            {
                if (UIs[index].GetComponent<BaseContactUIItem>().FriendID == selectedId)
                {
                    if (npc.isRomanticContact())
                    {
                        UIs[index].ResetRomanticIcon();
                    }
                    else
                    {
                        UIs[index].ResetProfIcon();
                    }

                    break;
                }
            }

            // The button goes back to the regular sprite in Normal mode and to the pick sprite
            // otherwise. The game is saved, and in Normal mode the buttons are hidden because a
            // gift needs a new selection.
            gtImage btnImg = sendGiftButton.GetComponent<gtImage>();
            if (screenType == ScreenType.Normal)
            {
                if (regularButtonSprite != null)
                {
                    if (gtScreen.Use2xAssets() && iconCache != null)
                    {
                        btnImg.sprite = iconCache.GetIconFromCache(regularButtonSprite.name, regularButtonSprite);
                    }
                    else
                    {
                        btnImg.sprite = regularButtonSprite;
                    }
                }
            }
            else
            {
                if (nonRegButtonSprite != null)
                {
                    if (gtScreen.Use2xAssets() && iconCache != null)
                    {
                        btnImg.sprite = iconCache.GetIconFromCache(nonRegButtonSprite.name, nonRegButtonSprite);
                    }
                    else
                    {
                        btnImg.sprite = nonRegButtonSprite;
                    }
                }
            }

            btnImg.SetNativeSize();
            GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave(true);

            if (screenType == ScreenType.Normal)
            {
                HideButtons();
            }
        }
        else
        {
            // When the localized text is missing, a built-in message is used. Its {0} and {1} take
            // the NPC's first and last name.
            ListManager lm = GameManager.Instance.GetGtComponent<ListManager>();
            string msg = lm.GetRandomItem(gtHelpers.Hash("popup_text:not_enough_popup_breakup_text"));
            if (msg == null)
            {
                msg = "You do not have enough K-Gems to make up with {0} {1}.";
            }

            string fullMessage = string.Format(msg, npc.FirstName, npc.LastName);
            GameManager.Instance.GetGtComponent<PopupManager>().PopupNotEnoughCurrency("gems",
                                                                         gemCost,
                                                                         fullMessage,
                                                                         null, null, null);
        }
    }

    /// <summary>
    /// Resets the group page and shows the bottom OK button, labelled "OK" in Normal mode and
    /// "Cancel" in the picking modes, wired to OnBackButton.
    /// </summary>
    public void ResetBigOkButton()
    {
        groupTab.ResetGroupPage();
        BottomHUD.BottomHubButtonPressed backCallback = OnBackButton;
        BottomHUD.UpdateOkButton(true, screenType == ScreenType.Normal ? "OK" : "Cancel", 0, 0, 0, null, backCallback);
    }

    public void OpenAssignLeaderPage()
    {
        groupTab.OpenAssignLeaderPage();
    }

    public void OpenUnbanPlayerPage()
    {
        groupTab.OpenUnbanPlayerPage();
    }

    #endregion NPCList and UI Management

    #region Event Handlers

    public override string ScreenName { get { return "Contacts"; } }

    /// <summary>
    /// Picks the first tab once the opening animation ends. The group tab is used only when the
    /// group quest has started, the mode is Normal and the player is not flagged as a cheater of
    /// either kind; otherwise all contacts are shown. The toggle is set first because ShowGroup
    /// does nothing while it is off.
    /// </summary>
    protected override void OnOpenAnimFinished(TweenerAnimationCurve tweener)
    {
        if (GameManager.Instance.GetGtComponent<VariableTable>().GetValue("group_quest_start") == 0 ||
            screenType == ScreenType.AddDate ||
            screenType == ScreenType.AddCostar ||
            player.IsCheater ||
            player.IsCheaterKGems)
        {
            ShowAllContacts(false);
        }
        else
        {
            krewToggle.isOn = true;
            ShowGroup();
        }
    }

    /// <summary>
    /// Sets the mode from the open data, which is cast to string: null falls to Normal, and a
    /// non-string value throws InvalidCastException. Both picking modes put the pick sprite on the
    /// action button. When iconCache is still unset, the plain sprite is used.
    /// </summary>
    protected override void HandleUIOpenEvent(object data)
    {
        if (((string)data) == DATE_SCREEN_TYPE)
        {
            screenType = ScreenType.AddDate;

            gtImage btnImg = sendGiftButton.GetComponent<gtImage>();
            if (nonRegButtonSprite != null)
            {
                if (gtScreen.Use2xAssets() && iconCache != null)
                {
                    btnImg.sprite = iconCache.GetIconFromCache(nonRegButtonSprite.name, nonRegButtonSprite);
                }
                else
                {
                    btnImg.sprite = nonRegButtonSprite;
                }
            }

            btnImg.SetNativeSize();
        }
        else if (((string)data) == COSTAR_SCREEN_TYPE)
        {
            screenType = ScreenType.AddCostar;

            gtImage btnImg = sendGiftButton.GetComponent<gtImage>();
            if (nonRegButtonSprite != null)
            {
                if (gtScreen.Use2xAssets() && iconCache != null)
                {
                    btnImg.sprite = iconCache.GetIconFromCache(nonRegButtonSprite.name, nonRegButtonSprite);
                }
                else
                {
                    btnImg.sprite = nonRegButtonSprite;
                }
            }

            btnImg.SetNativeSize();
        }
        else
        {
            screenType = ScreenType.Normal;
        }
    }

    /// <summary>
    /// The toggle goes back to all contacts for the next opening, and the Facebook handler is
    /// removed. Opening the "Quest" screen passes true to Shutdown; any other screen passes false.
    /// </summary>
    protected override void HandleUICloseEvent(string openingScreen = "")
    {
        if (allContactsToggle != null)
        {
            allContactsToggle.isOn = true;
        }

        if (faceBookMan != null)
        {
            faceBookMan.OnFacebookLogin -= OnFacebookLoggedIn;
        }

        if (!string.IsNullOrEmpty(openingScreen) && openingScreen == "Quest")
        {
            Shutdown(true);
        }
        else
        {
            Shutdown(false);
        }
    }

    /// <summary>
    /// Clears cached icons, removes the friends-list handler and hides the bottom OK button before
    /// the base screen shuts down.
    /// </summary>
    protected override void Shutdown(bool waitForClose)
    {
        if (iconCache != null)
        {
            iconCache.ClearCache();
        }

        if (socialMan != null)
        {
            socialMan.OnFriendsListUpdated -= HandleOnFriendsListUpdated;
        }

        BottomHUD.UpdateOkButton(false, "OK");
        base.Shutdown(waitForClose);
    }

    /// <summary>
    /// Ignores all its parameters: it hides the OK button and calls the base with awardRewards
    /// false.
    /// </summary>
    public override void OnBackButton(bool awardRewards = false, ScreenCallback postShutdown = null, ScreenCallback onCancelShutdown = null, string openingScreen = "")
    {
        BottomHUD.UpdateOkButton(false, "OK");
        base.OnBackButton(false);
    }

    public override void AndroidClose()
    {
        OnBackButton();
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Puts the make-up sprite on the action button and shows it. Nothing happens when the image or
    /// sprite is missing. ShowGiftButton shows it in Normal mode only because the selected NPC is
    /// at status -1.
    /// </summary>
    private void ShowMakeUpButton()
    {
        gtImage btnImg = sendGiftButton.GetComponent<gtImage>();
        if (btnImg != null && makeupButtonSprite != null)
        {
            if (gtScreen.Use2xAssets() && iconCache != null)
            {
                btnImg.sprite = iconCache.GetIconFromCache(makeupButtonSprite.name, makeupButtonSprite);
            }
            else
            {
                btnImg.sprite = makeupButtonSprite;
            }

            ShowGiftButton();
        }
    }

    /// <summary>
    /// Selects the first row, or clears the preview when the list is empty. It expects the list
    /// that ShowContactsOfType just set.
    /// </summary>
    private void LoadCharacter()
    {
        if (currentNPCList.Count > 0)
        {
            CharacterSelected(currentNPCList[0].UniqueId);
        }
        else
        {
            PlacedCharacter.RemovePlacedCharacter();
        }
    }

    private void OnFacebookLoggedIn()
    {
        faceBookMan.GetMe(HandleFacebookGetMe);
    }

    /// <summary>
    /// Builds the rows for the contacts or friends tab in the current mode. In Normal mode the
    /// manager's own list is returned, the same reference and not a copy. Date mode keeps romantic
    /// or uncategorized NPCs, and costar mode keeps professional or uncategorized ones, so an NPC
    /// that is only professional is left out of the date list.
    /// </summary>
    private List<NPC> GetNPCListForScreenType(bool friends)
    {
        NPCManager nm = GameManager.Instance.GetGtComponent<NPCManager>();

        List<NPC> openCharacters = friends ? nm.Friends : nm.Contacts;
        List<NPC> openNPCs = new List<NPC>();

        if (screenType == ScreenType.Normal)
        {
            openNPCs = openCharacters; // for giving gifts
        }
        else if (screenType == ScreenType.AddDate)
        {
            for (int index = 0; index < openCharacters.Count; index++)
            {
                if (openCharacters[index].isRomanticContact() || (!openCharacters[index].isRomanticContact() && !openCharacters[index].isProfessionalContact()))
                {
                    openNPCs.Add(openCharacters[index]);
                }
            }
        }
        else if (screenType == ScreenType.AddCostar)
        {
            for (int index = 0; index < openCharacters.Count; index++)
            {
                if (openCharacters[index].isProfessionalContact() || (!openCharacters[index].isRomanticContact() && !openCharacters[index].isProfessionalContact()))
                {
                    openNPCs.Add(openCharacters[index]);
                }
            }
        }

        return openNPCs;
    }

    /// <summary>
    /// Updates both labels with the shortened display name, but only when both text objects and the
    /// wrapper exist.
    /// </summary>
    private void OnGameCenterLoggedIn()
    {
        if (gamecenterLoginOffText != null && gamecenterLoginOnText != null && ASocial_Wrapper.Instance != null)
        {
            gamecenterLoginOffText.SetText(ShortenAccountName(ASocial_Wrapper.Instance.GetDisplayName()));
            gamecenterLoginOnText.SetText(ShortenAccountName(ASocial_Wrapper.Instance.GetDisplayName()));
        }
    }

    /// <summary>
    /// Rebuilds the current tab after the friends list changes, keeping the selection and scroll
    /// position. RefreshScreen runs LoadCharacter, which selects the first row, so the earlier
    /// selection is saved first and selected again afterwards. Any exception is logged and
    /// swallowed.
    /// </summary>
    private void HandleOnFriendsListUpdated(List<Friend> obj)
    {
        //  prevent errors when exiting to charcreator/main screen
        if (!GameManager.Instance.IsLoading && gtScrollRect != null)
        {
            try
            {
                string selected = selectedId;
                float prevScrollPosition = gtScrollRect.verticalNormalizedPosition;

                RefreshScreen();
                CharacterSelected(selected);

                gtScrollRect.verticalNormalizedPosition = prevScrollPosition;
            }
            catch (Exception e)
            {
                gtCrittercism.LogHandledException(e);
            }
        }
    }

    /// <summary>
    /// The labels read "Like" until the like button has been clicked, and after that show the
    /// Facebook first name cut to the length limit. Each label is set only when it and its text
    /// exist. Errors are logged and leave the labels unchanged.
    /// </summary>
    private void HandleFacebookGetMe(string errorString, Prime31.FacebookMeResult result)
    {
        if (string.IsNullOrEmpty(errorString))
        {
            if (GameManager.Instance.GetGtComponent<VariableTable>().GetValue("clicked_fb_like") == 0)
            {
                if (facebookLoginOffText != null && facebookLoginOffText.text != null)
                {
                     facebookLoginOffText.SetText("Like");
                }

                if (facebookLoginOnText != null && facebookLoginOnText.text != null)
                {
                     facebookLoginOnText.SetText("Like");
                }
            }
            else
            {
                string name = ShortenAccountName(result.first_name);

                 if (facebookLoginOffText != null && facebookLoginOffText.text != null)
                 {
                      facebookLoginOffText.SetText(name);
                 }

                 if (facebookLoginOnText != null && facebookLoginOnText.text != null)
                 {
                     facebookLoginOnText.SetText(name);
                 }
            }
        }
        else
        {
            gtLogger.LogError("social", "Error getting player data: " + errorString);
        }
    }

    /// <summary>
    /// A full rebuild happens only when it is forced or the tab changes; otherwise the existing
    /// rows are just redrawn. A rebuild swaps in the new list, sets the empty-list message or shows
    /// the action button, refreshes and shows the list, clears the group tab and resets the scroll
    /// position.
    /// </summary>
    private void ShowContactsOfType(ScreenTab screenTab, List<NPC> npcTypeList, bool forceRefresh = false)
    {
        if (forceRefresh || screenTab != currentTab)
        {
            currentTab = screenTab;
            currentNPCList = npcTypeList;

            if (currentNPCList == null || currentNPCList.Count == 0)
            {
                noFriendsObj.SetActive(true);
                HideButtons();

                NPCManager nm = GameManager.Instance.GetGtComponent<NPCManager>();

                // When the player has contacts or friends but none pass the mode's filter, the
                // message points to the missing romantic contacts in date mode and to the missing
                // professional contacts otherwise. With no contacts at all, a generic message is
                // shown.
                if (nm.Contacts.Count > 0 || nm.Friends.Count > 0)
                {
                    if (screenType == ScreenType.AddDate)
                    {
                        noFriendsText.SetText("You don't have any romantic contacts to call for a date. Flirt with people or invite your friends to play.");
                    }
                    else
                    {
                        noFriendsText.SetText("You don't have any professional contacts to call to help you out. Chat with people or invite your friends to play.");
                    }
                }
                else
                {
                    noFriendsText.SetText("You don't have any contacts yet. Get out there and meet people!");
                }
            }
            else
            {
                noFriendsObj.SetActive(false);
                ShowGiftButton();
            }

            GtScrollRect.RefreshContainer();
            GtScrollRect.gameObject.SetActive(true);

            if (groupTab != null)
            {
                groupTab.ClearScreen();
            }

            TransitionIn();
        }
        else
        {
            this.GtScrollRect.RefreshObjects();
        }
    }

    /// <summary>
    /// Sets krew_gig_button so the explanation popup is not shown again, then opens the gig popup
    /// for the joined group. It relies on GigButtonClicked having checked that a group is joined.
    /// </summary>
    private void ShowGigStartPopup(SimplePopup popup)
    {
        GameManager.Instance.GetGtComponent<VariableTable>().SetValue("krew_gig_button", 1);
        GameManager.Instance.GetGtComponent<PopupManager>().PopupGigStart(groupMan.JoinedGroup.Id, EnableGigStartButton);
    }

    private void EnableGigStartButton()
    {
        gigStartButton.enabled = true;
    }

    /// <summary>
    /// Shows the friends tab and selects its first row. A forced refresh also resets the group page
    /// and OK button.
    /// </summary>
    private void ShowFriends(bool forceRefresh)
    {
        List<NPC> npcList = GetNPCListForScreenType(true);
        ShowContactsOfType(ScreenTab.Friends, npcList, forceRefresh);
        LoadCharacter();
        if (forceRefresh)
        {
            ResetBigOkButton();
        }
    }

    /// <summary>
    /// Shows the all-contacts tab in the same way as ShowFriends, from the manager's contacts list.
    /// </summary>
    private void ShowAllContacts(bool forceRefresh)
    {
        List<NPC> npcList = GetNPCListForScreenType(false);
        ShowContactsOfType(ScreenTab.Contacts, npcList, forceRefresh);
        LoadCharacter();
        if (forceRefresh)
        {
            ResetBigOkButton();
        }
    }

    #endregion Helpers

    /// <summary>
    /// Used when switching to the group tab: hides the empty-list message and both action buttons,
    /// since groupTab draws its own display.
    /// </summary>
    private void DisableContacts()
    {
        this.noFriendsObj.SetActive(false);
        this.HideButtons();
    }

    public delegate int GetCountCallback();
}
