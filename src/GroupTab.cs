/*
 * Drives the group tab of the contacts screen. It tracks which page is shown (no group, own group,
 * invite, search, assign leader, unban) and serves the scroll list through GetCount, GetItemHeight
 * and GetItem. UpdateGroupPage is the central refresh. It runs when the group manager raises its
 * update event, on a timer in Update while the PreGroup page is shown, and after page changes and
 * successful server replies. Before refreshing the scroll container, it refills either
 * groupItemList (groups to join) or groupFriendList (players keyed by row). Player actions open
 * confirmation popups whose OK callbacks call the group manager, and failed replies go to
 * HandleServerError. Names missing from the local friend list are fetched from the server
 * asynchronously and patched into rows when they arrive.
 */
using System;
using System.Collections.Generic;

using pellaNo;
using pellaNo.UI;

public class GroupTab : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Target number of groups on the PreGroup page. OnGroupList tops the friend groups up to this
    /// count with random groups; for example, 3 friend groups trigger a request for 7 random ones.
    /// </summary>
    private const int MaxNumGroups = 10;
    
    [UnityEngine.SerializeField]
    private ContactsScreen contactsScreen = null;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject startKrewButton = null;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject gigCountIcon = null;
    [UnityEngine.SerializeField]
    private gtUIText gigCount = null;
    [UnityEngine.SerializeField]
    private gtButton searchButton = null;
    [UnityEngine.SerializeField]
    private gtButton createButton = null;
    [UnityEngine.SerializeField]
    private gtUIText createButtonOnText = null;
    [UnityEngine.SerializeField]
    private gtUIText createButtonOffText = null;

    /// <summary>
    /// Manager references are cached in Start. Most methods use them without null checks, so they
    /// assume Start has already run.
    /// </summary>
    private SocialManager socialManager = null;
    private GroupManager groupManager = null;
    private PopupManager popupManager = null;
    private ListManager listManager = null;
    private VariableTable varTable = null;
    private AnalyticsManager analyticsMan = null;

    /// <summary>
    /// Which page the tab shows. GetCount, GetItem and GetItemHeight all branch on it, so it must
    /// be set before UpdateGroupPage refreshes the scroll container.
    /// </summary>
    private GroupPage currentPage = GroupPage.PreGroup;
    /// <summary>
    /// Seconds accumulated by Update since the last timed refresh of the PreGroup page.
    /// </summary>
    private float timeSinceUpdate = 0.0f;
    /// <summary>
    /// Groups listed on the PreGroup and Search pages, in row order. OnGroupList and OnSearchGroups
    /// replace it, OnRandomGroupList appends to it and OnCancelButton clears it.
    /// </summary>
    private List<gtSocialGroupData> groupItemList = new List<gtSocialGroupData>();
    /// <summary>
    /// Maps row index to player. The Invite, AssignLeader and UnbanPlayer builders clear it and
    /// fill keys 0..n-1 in order. Server lookups for group leaders also write into it by group row,
    /// and GetItem reads those entries as a fallback leader name.
    /// </summary>
    private Dictionary<int, Friend> groupFriendList = new Dictionary<int, Friend>();

    /// <summary>
    /// Pages of the tab. UpdateGroupPage has no case for Search, so a search result list stays as
    /// OnSearchGroups set it.
    /// </summary>
    public enum GroupPage
    {
        PreGroup,
        Group,
        Invite,
        Search,
        AssignLeader,
        UnbanPlayer
    }

    private string PlayerId
    {
        // Read through GameManager on every access rather than cached.
        get { return GameManager.Instance.GetGtComponent<Player>().PlayerId; }
    }

    private string PlayerName
    {
        get { return GameManager.Instance.GetGtComponent<Player>().FriendRecord.Name; }
    }

    /// <summary>
    /// Returns the dictionary field itself, so callers see later rebuilds, and any change they make
    /// affects the rows.
    /// </summary>
    public Dictionary<int,Friend> GroupFriends
    {
        get { return this.groupFriendList; }
    }


    #region Unity Methods
    void Start()
    {
        // Subscribing UpdateGroupPage to group changes lets server-side updates re-render the tab.
        // If no group manager exists, nothing is subscribed.
        this.socialManager = GameManager.Instance.GetGtComponent<SocialManager>();
        this.groupManager = GameManager.Instance.GetGtComponent<GroupManager>();
        this.popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
        this.listManager = GameManager.Instance.GetGtComponent<ListManager>();
        this.varTable = GameManager.Instance.GetGtComponent<VariableTable>();
        this.analyticsMan = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        if (this.groupManager != null)
        {
            this.groupManager.OnGroupUpdatedEvent += this.UpdateGroupPage;
        }
    }

    void OnDestroy()
    {
        if (this.groupManager != null)
        {
            // Removes the same delegate so the group manager stops calling into this destroyed
            // component.
            this.groupManager.OnGroupUpdatedEvent -= this.UpdateGroupPage;
        }
    }

    void Update()
    {
        // Timed polling only runs while the Group tab is visible and the PreGroup page is shown,
        // so no other page or tab is refreshed from here.
        if (this.contactsScreen.CurrentTab == ContactsScreen.ScreenTab.Group &&
            this.currentPage == GroupPage.PreGroup && 
            this.groupManager != null)
        {
            // With an UpdateInterval of 5, the refresh fires on the first frame where accumulated
            // deltaTime reaches 5 seconds. An interval of 0 or less refreshes every frame.
            if (this.timeSinceUpdate >= this.groupManager.UpdateInterval)
            {
                this.timeSinceUpdate = 0.0f;
                this.UpdateGroupPage();
                this.timeSinceUpdate = 0.0f;
            }
            // This runs after the check, so the frame that triggered a refresh starts the next
            // interval with its own deltaTime.
            this.timeSinceUpdate += UnityEngine.Time.deltaTime;
        }
    }
    #endregion

    #region Public Methods
    public void ClearScreen()
    {
        // Only UpdateButtonText shows these buttons again, and only on the PreGroup page or a
        // Group page with room.
        this.searchButton.gameObject.SetActive(false);
        this.createButton.gameObject.SetActive(false);
    }

    public void SetupDisplay()
    {
        // Rebuilds the data for the current page and sets button visibility and labels.
        this.UpdateGroupPage();
        this.UpdateButtonText();
    }

    public void ResetGroupPage()
    {
        // Looks GroupManager up directly, so the result does not depend on the reference cached in
        // Start.
        if (GameManager.Instance.GetGtComponent<GroupManager>().JoinedGroup == null)
        {
            this.currentPage = GroupPage.PreGroup;
        }
        else
        {
            this.currentPage = GroupPage.Group;
        }
    }

    public void OpenAssignLeaderPage()
    {
        // The bottom HUD button becomes Cancel, routed to OnCancelButton. The create and search
        // buttons are hidden because this page has no use for them.
        BottomHUD.BottomHubButtonPressed cancel = this.OnCancelButton;
        BottomHUD.UpdateOkButton(true, "Cancel", 0, 0, 0, null, cancel);

        this.currentPage = GroupPage.AssignLeader;

        this.createButton.gameObject.SetActive(false);
        this.searchButton.gameObject.SetActive(false);
        this.UpdateGroupPage();
    }

    public void OpenUnbanPlayerPage()
    {
        BottomHUD.BottomHubButtonPressed cancel = this.OnCancelButton;
        BottomHUD.UpdateOkButton(true, "Cancel", 0, 0, 0, null, cancel);

        // Same flow as OpenAssignLeaderPage, but the list comes from ShowBannedPlayers.
        this.currentPage = GroupPage.UnbanPlayer;

        this.createButton.gameObject.SetActive(false);
        this.searchButton.gameObject.SetActive(false);
        this.UpdateGroupPage();
    }

    public void OnCreateInviteButton()
    {
        // The create button doubles as the invite button. On PreGroup it opens the create-group
        // popup: OnCreateGroup moves to the Group page and OnDeclineCreateGroup moves back to
        // PreGroup. On Group it switches to the Invite page. Other pages do nothing.
        switch (this.currentPage)
        {
            case GroupPage.PreGroup:
            {
                string title = this.listManager.GetRandomItem(gtHelpers.Hash("group_popup_text:create_group_title"));
                this.popupManager.PopupGroup(title, GroupPopup.PopupType.Create, String.Empty, String.Empty, String.Empty, 
                    this.listManager.GetRandomItem(gtHelpers.Hash("group_popup_text:create_group")), 
                    OnCreateGroup, String.Empty, true, OnDeclineCreateGroup);
                break;
            }
            case GroupPage.Group:
            {
                this.currentPage = GroupPage.Invite;
                this.UpdateGroupPage();

                this.createButton.gameObject.SetActive(false);
                this.searchButton.gameObject.SetActive(false);

                // DONE returns to the Group page and rebuilds it, which lets UpdateButtonText show
                // the buttons again while the group has room.
                BottomHUD.BottomHubButtonPressed cancel = (showRewards, postShutdown, onCancelShutdown, swipeTarget) =>
                {
                    this.currentPage = GroupPage.Group;
                    this.SetupDisplay();
                    if (this.contactsScreen != null)
                    {
                        this.contactsScreen.ResetBigOkButton();
                    }
                };
                BottomHUD.UpdateOkButton(true, "DONE", 0, 0, 0, null, cancel);
                break;
            }
        }
    }

    public void OnSearchButton()
    {
        // Opens the search popup. The results arrive in OnSearchGroups.
        string title = this.listManager.GetRandomItem(gtHelpers.Hash("group_popup_text:search_for_group_title"));
        this.popupManager.PopupGroup(title, GroupPopup.PopupType.Search,
            this.listManager.GetRandomItem(gtHelpers.Hash("group_popup_text:search_for_group")),
            String.Empty, String.Empty, String.Empty, OnSearchGroups, String.Empty, true, null);
    }

    public void AskToJoin(string id, string leaderName, string groupName)
    {
        string title = this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:join_request_title"));
        string body = this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:join_request"));
        // Leader and group names go into the variable table before FillInString so the text
        // placeholders resolve. The request is sent only when OK is pressed.
        this.varTable.SetString("leader_name", leaderName);
        this.varTable.SetString("group_name", groupName);
        body = this.varTable.FillInString(body);
        this.popupManager.PopupAlert(title, body, "ok", "cancel",
            popup => this.groupManager.RequestGroupInvite(id, (success, serverError) =>
            {
                if (success)
                {
                    // title and body are the captured outer variables, reused here for the
                    // confirmation popup.
                    title = this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:join_request_sent_title"));
                    body = this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:join_request_sent"));
                    this.varTable.SetString("group_name", groupName);
                    body = this.varTable.FillInString(body);
                    this.popupManager.PopupSimple(title, body, "OK", null);
                    
                    // Records the time until which the row shows as Requested. For example, now
                    // 1,000,000 plus a cooldown of 3600 stores 1,003,600. GetItem looks this up by
                    // group Id and removes the entry once it has passed.
                    uint requestTime = gtTime.SecondsSince1970() + (uint)this.groupManager.RequestCooldownTime;
                    this.groupManager.NextRequestTimes[id] = requestTime;
                    this.contactsScreen.RefreshScreen(false);
                    
                    gtLogger.LogSuccess("groups", "Invite request to has been sent.");
                }
                else
                {
                    this.groupManager.HandleServerError(serverError);
                }
            })
        );
    }

    public void CancelGroupInvite(string id)
    {
        // The invitee's name comes from the local friend list. Otherwise it is fetched from the
        // server and the popup waits for that reply, keeping the default text if the server
        // returns no friend.
        string title = this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:cancel_invitation_confirmation_title"));
        string body = this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:cancel_invitation_confirmation"));
        string name = "your friend";
        Friend friend = this.socialManager.GetFriend(id);
        if (friend != null)
        {
            name = friend.Name;
            this.ShowCancelInvitePopup(id, title, body, name);
        }
        else
        {
            this.socialManager.GetFriendFromServer(id, (serverFriend, data) =>
            {
                if (serverFriend != null)
                {
                    name = serverFriend.Name;
                }
                this.ShowCancelInvitePopup(id, title, body, name);
            }, null);
        }
    }

    public void RemoveGroupMember(string id, string name)
    {
        // An id with a cancellable invitation belongs to a pending invitee rather than a member,
        // so removing it cancels the invite instead.
        if (this.groupManager.CanCancelInviteByID(id))
        {
            this.CancelGroupInvite(id);
        }
        else
        {
            string title = String.Empty;
            string body = String.Empty;
            // Removing yourself means leaving the group. Removing anyone else opens the kick
            // popup.
            if (id == this.PlayerId)
            {
                title = this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:leave_group_title"));
                body = this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:leave_group"));
                this.popupManager.PopupAlert(title, body, "ok", "cancel",
                    popup =>
                    {
                        // Counted when OK is pressed, before the leave request. One or fewer
                        // members means the player was the last member, and a GROUP_DISBAND event
                        // is logged after a successful leave.
                        bool lastMember = false;
                        if (this.groupManager.JoinedGroup != null && this.groupManager.JoinedGroup.Members != null)
                        {
                            lastMember = this.groupManager.JoinedGroup.Members.Count <= 1;
                        }
                        this.groupManager.LeaveJoinedGroup((success, serverError) =>
                        {
                            if (success)
                            {
                                // A successful leave ends all parties and leaves the chat room. It
                                // then returns to PreGroup and rebuilds, which loads friend and
                                // random groups.
                                GameManager.Instance.GetGtComponent<PartyManager>().EndAllParties();
                                if (lastMember)
                                {
                                    Dictionary<string, object> extraData = new Dictionary<string, object>();
                                    analyticsMan.AddPlayerData(extraData);
                                    analyticsMan.LogEvent("GROUP_DISBAND", "SOCIAL", "GROUP_DISBAND", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, extraData);
                                }
                                ChatManager chatMan = GameManager.Instance.GetGtComponent<ChatManager>();
                                chatMan.LeaveRoom();
                                this.currentPage = GroupPage.PreGroup;
                                this.SetupDisplay();
                            }
                            else
                            {
                                this.groupManager.HandleServerError(serverError);
                            }
                        });
                    }
                );
            }
            else
            {
                // The kick target's name falls back to the default text when the player is not a
                // local friend. The kick popup receives the id and performs the rest.
                Friend friend = this.socialManager.GetFriend(id);
                string friendName = "your friend";
                if (friend != null)
                {
                    friendName = friend.Name;
                }
                this.varTable.SetString("playername", friendName);
                title = this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:kick_member_title"));
                body = this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:kick_member"));
                body = this.varTable.FillInString(body);
                this.popupManager.PopupGroup(title, GroupPopup.PopupType.Kick, body, String.Empty, String.Empty, String.Empty, null, id);
            }
        }
    }

    public void InviteFriend(string id, string name)
    {
        // The friend's name must be set before FillInString below resolves the confirmation text.
        this.varTable.SetString("friendname", name);

        string title = this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:invite_friend_confirmation_title"));
        string body =
            this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:invite_friend_confirmation"));
        body = this.varTable.FillInString(body);
        this.popupManager.PopupAlert(title, body, "ok", "cancel",
            popup => this.groupManager.SendGroupInvite(id, (group, serverError) =>
            {
                // Success is judged by the error code being NoError. Only then is the GROUP_INVITE
                // event logged.
                if (serverError.ErrorCode == gtGroupManager.GroupError.NoError)
                {
                    Dictionary<string, object> extraData = new Dictionary<string, object>();
                    analyticsMan.AddPlayerData(extraData);
                    analyticsMan.LogEvent("GROUP_INVITE", "SOCIAL", "GROUP_INVITE", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, extraData);
                    gtLogger.LogSuccess("groups", "An invite has been sent to player ID: " + id);
                }
                else
                {
                    this.groupManager.HandleServerError(serverError);
                }
            })
        );
    }

    public void AssignFriend(string id, string name)
    {
        this.varTable.SetString("playername", name);

        string title = this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:assign_leader_confirm_title"));
        string body =
            this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:assign_leader_confirm"));
        body = this.varTable.FillInString(body);
        this.popupManager.PopupAlert(title, body, "ok", "cancel", (popup) =>
        {
            // OnAssignNewLeader handles the server reply.
            this.groupManager.SetGroupLeader(id, this.OnAssignNewLeader);
        });
    }

    public void UnBanPlayer(string playerId, string playerName)
    {
        this.varTable.SetString("playername", playerName);

        string title = this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:unban_player_confirmation_title"));
        string body = this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:unban_player_confirmation"));
        body = this.varTable.FillInString(body);
        this.popupManager.PopupAlert(title, body, "ok", "cancel",
            (popup) =>
            {
                // No callback is passed here, so this method does not rebuild the screen after the
                // unban.
                this.groupManager.UnbanPlayerFromGroup(playerId);
            }
        );
    }

    public float GetItemHeight(int index)
    {
        // Every list page uses the join-row height. The Group page uses the leader height for row
        // 0 and GetMemberHeight for the rest, which gives invitation rows extra room.
        switch (this.currentPage)
        {
            case GroupPage.PreGroup:
            case GroupPage.Invite:
            case GroupPage.Search:
            case GroupPage.AssignLeader:
            case GroupPage.UnbanPlayer:
            {
                return this.GetJoinHeight();
            }
            case GroupPage.Group:
            {
                // A Group page without a joined group is reported as a handled exception and gets
                // a zero-height row.
                if (this.groupManager.JoinedGroup == null)
                {
                    string error = "Trying to show group page with no group!";
                    gtLogger.LogError("Group", error);
                    gtCrittercism.LogHandledException(new Exception(error));
                    return 0.0f;
                }
                if (index == 0)
                {
                    return this.GetLeaderHeight();
                }
                else
                {
                    return this.GetMemberHeight(index);
                }
            }
        }

        return 0.0f;
    }

    public int GetCount()
    {
        // On the Group page, only the leader also sees pending invitations. With 4 members and 2
        // invites, the leader gets 6 rows and others get 4. A null group gives 0 rows.
        switch (this.currentPage)
        {
            case GroupPage.PreGroup:
            case GroupPage.Search:
            {
                return this.groupItemList.Count;
            }
            case GroupPage.Group:
            {
                if (this.groupManager.JoinedGroup != null)
                {
                    if (this.groupManager.JoinedGroup.LeaderId == this.PlayerId)
                    {
                        return this.groupManager.JoinedGroup.Members.Count +
                               this.groupManager.JoinedGroup.Invitations.Count;
                    }
                    else
                    {
                        return this.groupManager.JoinedGroup.Members.Count;
                    }
                }
                break;
            }
            case GroupPage.Invite:
            case GroupPage.AssignLeader:
            case GroupPage.UnbanPlayer:
            {
                return this.groupFriendList.Count;
            }
        }
        return 0;
    }

    public void GetItem(int position, UnityEngine.GameObject obj, string selectedId)
    {
        // obj must carry the component each branch looks up. Each branch initialises that
        // component and calls DisableOtherComponentObjects. selectedId marks the highlighted row.
        switch (this.currentPage)
        {
            case GroupPage.PreGroup:
            case GroupPage.Search:
            {
                if (this.groupItemList.Count > position)
                {
                    gtSocialGroupData group = this.groupItemList[position];
                    // The leader's name comes first from the local friend list, then from the
                    // server result stored for this row in groupFriendList, then from the default
                    // text.
                    Friend friend = this.socialManager.GetFriend(group.LeaderId);
                    string friendName = "Leader";
                    if (friend == null && this.groupFriendList.ContainsKey(position))
                    {
                        friend = this.groupFriendList[position];
                    }
                    if (friend != null)
                    {
                        friendName = friend.Name;
                    }
                    GroupJoinUI ui = obj.GetComponent<GroupJoinUI>();
                    ui.Base.Init(group.LeaderId, friendName, group.Name, group.Slogan, this.contactsScreen, this);
                    ui.Base.SetSelected(selectedId == group.LeaderId);

                    GroupJoinUI.JoinType joinType = GroupJoinUI.JoinType.Public;

                    // State priority is Invited, then Requested while the AskToJoin cooldown runs,
                    // then Private, else Public. The Invited check uses the local player's id, so
                    // it gives the same answer for every row.
                    if (this.groupManager.CanCancelInviteByID(this.PlayerId))
                    {
                        joinType = GroupJoinUI.JoinType.Invited;
                    }
                    else if (this.groupManager.NextRequestTimes.ContainsKey(group.Id) &&
                             gtTime.SecondsSince1970() < this.groupManager.NextRequestTimes[group.Id])
                    {
                        joinType = GroupJoinUI.JoinType.Requested;
                    }
                    else if (group.isPrivate)
                    {
                        joinType = GroupJoinUI.JoinType.Private;
                    }

                    // Expired request times are removed here, so NextRequestTimes is pruned only
                    // as rows are drawn.
                    if (this.groupManager.NextRequestTimes.ContainsKey(group.Id) &&
                        gtTime.SecondsSince1970() >= this.groupManager.NextRequestTimes[group.Id])
                    {
                        this.groupManager.NextRequestTimes.Remove(group.Id);
                    }

                    ui.DisableOtherComponentObjects();
                    ui.Init(group.Id, joinType);
                }
                else
                {
                    // Positions past the end of groupItemList hide the row object.
                    obj.SetActive(false);
                }
                break;
            }
            case GroupPage.Group:
            {
                // Rows below the member count are members. Rows from the member count on are
                // invitations.
                if (this.groupManager.JoinedGroup != null && this.groupManager.JoinedGroup.Members.Count > position)
                {
                    SocialGroupMember member = this.groupManager.JoinedGroup.Members[position];
                    string friendName = "Friend";
                    bool isLocalPlayer = false;
                    string fbName = String.Empty;
                    // The local player's row reads name and Facebook name from the player record.
                    // Other members come from the friend list and keep the default text when they
                    // are not local friends. A non-empty Facebook name is shown in parentheses.
                    if (member.FriendId == this.PlayerId)
                    {
                        friendName = this.PlayerName;
                        isLocalPlayer = true;
                        Player player = GameManager.Instance.GetGtComponent<Player>();
                        if (!String.IsNullOrEmpty(player.FriendRecord.FacebookName))
                        {
                            fbName = "(" + player.FriendRecord.FacebookName + ")";
                        }
                    }
                    else
                    {
                        Friend friend = this.socialManager.GetFriend(member.FriendId);
                        if (friend != null)
                        {
                            friendName = friend.Name;
                            if (!String.IsNullOrEmpty(friend.FacebookName))
                            {
                                fbName = "(" + friend.FacebookName + ")";
                            }
                        }
                    }

                    GroupMemberUI memberUI = obj.GetComponent<GroupMemberUI>();
                    // Row 0 gets the leader layout with group name and slogan. The crown below
                    // goes to whichever member matches LeaderId. Remove is enabled when the local
                    // player leads the group or the row is the local player.
                    if (position == 0)
                    {
                        GroupLeaderUI ui = obj.GetComponent<GroupLeaderUI>();
                        ui.Base.Init(member.FriendId, fbName, friendName, String.Empty, this.contactsScreen, this);
                        ui.Base.SetSelected(selectedId == member.FriendId);
                        bool isMyGroup = this.groupManager.JoinedGroup.LeaderId == this.PlayerId;
                        ui.Init(this.groupManager.JoinedGroup.Name, this.groupManager.JoinedGroup.Slogan, isMyGroup);
                        if (isMyGroup || member.FriendId == this.PlayerId)
                        {
                            memberUI.EnableRemove();
                        }
                        ui.DisableOtherComponentObjects();
                    }
                    else if (memberUI != null)
                    {
                        memberUI.Base.Init(member.FriendId, fbName, friendName, String.Empty, this.contactsScreen, this);
                        memberUI.Base.SetSelected(selectedId == member.FriendId);
                        if (this.groupManager.JoinedGroup.LeaderId == this.PlayerId || member.FriendId == this.PlayerId)
                        {
                            memberUI.EnableRemove();
                        }
                        memberUI.DisableOtherComponentObjects();
                    }

                    if (memberUI != null && this.groupManager.JoinedGroup.LeaderId == member.FriendId)
                    {
                        memberUI.Base.EnableCrown();
                    }

                    GroupXpUI xpUI = obj.GetComponent<GroupXpUI>();
                    if (xpUI != null)
                    {
                        // GetGroupLevel maps the member's group XP to a level index and that
                        // level's XP cutoff.
                        gtGroupManager.GroupLevel level = this.groupManager.GetGroupLevel(member.groupXp);
                        xpUI.Init(level.LevelIndex, member.groupXp, level.XpCutoff, isLocalPlayer);
                    }
                }
                else if (this.groupManager.JoinedGroup != null)
                {
                    // Converts the row to an invitation index. With 4 members, row 5 becomes
                    // invitation 1.
                    position -= this.groupManager.JoinedGroup.Members.Count;
                    if (this.groupManager.JoinedGroup.Invitations.Count > position)
                    {
                        SocialGroupInvite invite = this.groupManager.JoinedGroup.Invitations[position];
                        string friendName = "Friend";
                        string fbName = String.Empty;
                        GroupInviteUI groupInviteUI = obj.GetComponent<GroupInviteUI>();

                        Friend friend = this.socialManager.GetFriend(invite.playerId);
                        if (friend != null)
                        {
                            friendName = friend.Name;
                            if (!String.IsNullOrEmpty(friend.FacebookName))
                            {
                                fbName = "(" + friend.FacebookName + ")";
                            }
                        }
                        else
                        {
                            // Unknown invitees are fetched asynchronously. If the reply arrives
                            // after the Init below, only SocialName is patched on the row object
                            // captured here.
                            this.socialManager.GetFriendFromServer(invite.playerId, (serverFriend, data) =>
                            {
                                if (serverFriend != null)
                                {
                                    friendName = serverFriend.Name;
                                    if (!String.IsNullOrEmpty(serverFriend.FacebookName))
                                    {
                                        fbName = "(" + serverFriend.FacebookName + ")";
                                    }
                                    if (groupInviteUI != null)
                                    {
                                        groupInviteUI.Base.SocialName = friendName;
                                    }
                                }
                                else
                                {
                                    gtLogger.LogError("groups", "GroupTab.GetItem - friend was null.");
                                }
                            }, null);
                        }

                        if (groupInviteUI != null)
                        {
                            groupInviteUI.Base.Init(invite.playerId, fbName, friendName, String.Empty, this.contactsScreen, this);
                            groupInviteUI.Base.SetSelected(selectedId == invite.playerId);
                            groupInviteUI.DisableOtherComponentObjects();
                            groupInviteUI.Init(true);

                            // Remove is offered only for invitations the group manager reports as
                            // cancellable.
                            if (this.groupManager.CanCancelInviteByID(invite.playerId))
                            {
                                groupInviteUI.EnableRemove();
                            }
                        }
                        else
                        {
                            gtLogger.LogError("groups", "GroupTab.GetItem - groupInviteUI was null.");
                        }
                    }
                }

                break;
            }
            case GroupPage.AssignLeader:
            {
                // The same GroupAssignUI serves this page and UnbanPlayer; only the flag passed to
                // Init differs, true here and false there.
                if (this.groupFriendList.ContainsKey(position))
                {
                    Friend friend = this.groupFriendList[position];
                    GroupAssignUI assignUI = obj.GetComponent<GroupAssignUI>();
                    assignUI.Base.Init(friend.Id, friend.GroupName, friend.Name, String.Empty, this.contactsScreen, this);
                    assignUI.Base.SetSelected(selectedId == friend.Id);
                    assignUI.Init(true);
                    assignUI.DisableOtherComponentObjects();
                }
                break;
            }
            case GroupPage.UnbanPlayer:
            {
                // Indexed without a ContainsKey check. Positions come from GetCount, and
                // ShowBannedPlayers fills keys 0..n-1 without gaps.
                Friend friend = this.groupFriendList[position];
                GroupAssignUI assignUI = obj.GetComponent<GroupAssignUI>();
                assignUI.Base.Init(friend.Id, friend.GroupName, friend.Name, String.Empty, this.contactsScreen, this);
                assignUI.Base.SetSelected(selectedId == friend.Id);
                assignUI.Init(false);
                assignUI.DisableOtherComponentObjects();
                break;
            }
            case GroupPage.Invite:
            {
                if (this.groupFriendList.ContainsKey(position))
                {
                    Friend friend = this.groupFriendList[position];
                    bool isInvited = false;
                    // JoinedGroup is assumed non-null, since UpdateGroupPage moves to PreGroup
                    // when there is no group. Friends who already have a pending invitation from
                    // this group are marked as invited.
                    foreach (SocialGroupInvite invite in this.groupManager.JoinedGroup.Invitations)
                    {
                        if (invite.playerId == friend.Id)
                        {
                            isInvited = true;
                        }
                    }
                    GroupInviteUI inviteUI = obj.GetComponent<GroupInviteUI>();
                    inviteUI.Base.Init(friend.Id, friend.GroupName, friend.Name, String.Empty, this.contactsScreen, this);
                    inviteUI.Base.SetSelected(selectedId == friend.Id);
                    inviteUI.DisableOtherComponentObjects();
                    inviteUI.Init(isInvited);
                }
                break;
            }
        }
    }
    #endregion
    #region Private Methods

    private void ShowCancelInvitePopup(string id, string title, string body, string name)
    {
        // The player's name is filled into the confirmation text. JoinedGroup.Id is read when OK
        // is pressed, not when the popup opens.
        this.varTable.SetString("playername", name);
        body = this.varTable.FillInString(body);
        this.popupManager.PopupAlert(title, body, "ok", "cancel",
            popup =>
            {
                this.groupManager.CancelGroupInvite(id, (group, serverError) =>
                {
                    if (serverError.ErrorCode == gtGroupManager.GroupError.NoError)
                    {
                        gtLogger.LogSuccess("groups", "GroupTab.CancelGroupInvite - successfully cancelled invite to: " + name);
                    }
                    else
                    {
                        this.groupManager.HandleServerError(serverError);
                    }
                }, false, this.groupManager.JoinedGroup.Id);
            }
        );
    }

    private void UpdateButtonText()
    {
        // Acts only on the Group tab. PreGroup shows both buttons labelled Create. The Group page
        // shows them labelled Invite only while there is room, for example 9 of 10 members. A full
        // group or any other page leaves the buttons as they were, so callers hide them
        // beforehand.
        if (this.contactsScreen.CurrentTab == ContactsScreen.ScreenTab.Group)
        {
            if (this.currentPage == GroupPage.PreGroup)
            {
                this.searchButton.gameObject.SetActive(true);
                this.createButton.gameObject.SetActive(true);
                this.createButtonOnText.SetText("Create");
                this.createButtonOffText.SetText("Create");
            }
            else if (
                this.currentPage == GroupPage.Group &&
                this.groupManager.JoinedGroup != null &&
                this.groupManager.JoinedGroup.Members.Count < this.groupManager.JoinedGroup.MaxMembers)
            {
                this.searchButton.gameObject.SetActive(true);
                this.createButton.gameObject.SetActive(true);
                this.createButtonOnText.SetText("Invite");
                this.createButtonOffText.SetText("Invite");
            }
        }
    }

    private void OnCreateGroup(List<gtSocialGroupData> groupList)
    {
        // Only sets the page. The next UpdateGroupPage call shows the new group.
        this.currentPage = GroupPage.Group;
    }

    private void OnDeclineCreateGroup()
    {
        this.currentPage = GroupPage.PreGroup;
    }

    private void OnAssignNewLeader(gtSocialGroup updatedGroup, gtGroupManager.GroupServerError serverError)
    {
        // On success, resets the bottom button and rebuilds the current page. Errors go to
        // HandleServerError.
        if (serverError.ErrorCode == gtGroupManager.GroupError.NoError)
        {
            if (this.contactsScreen != null)
            {
                this.contactsScreen.ResetBigOkButton();
            }
            this.SetupDisplay();
        }
        else
        {
            this.groupManager.HandleServerError(serverError);
        }
    }

    private void OnSearchGroups(List<gtSocialGroupData> groups)
    {
        // Managers are fetched again when their cached reference is missing. The GROUP_SEARCH
        // event is logged for every search, including empty ones.
        if (this.analyticsMan == null)
        {
            this.analyticsMan = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        }
        Dictionary<string, object> extraData = new Dictionary<string, object>();
        analyticsMan.AddPlayerData(extraData);
        analyticsMan.LogEvent("GROUP_SEARCH", "SOCIAL", "GROUP_SEARCH", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, extraData);

        // Null or empty results keep the current page and show a no-results popup.
        if (groups == null || groups.Count == 0)
        {
            if (this.listManager == null)
            {
                this.listManager = GameManager.Instance.GetGtComponent<ListManager>();
            }
            if (this.popupManager == null)
            {
                this.popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
            }
            string title = this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:no_search_results_title"));
            string body = this.listManager.GetRandomItem(gtHelpers.Hash($"group_popup_text:no_search_results"));

            this.popupManager.PopupSimple(title, body, "ok", null);
        }
        else
        {
            if (this.socialManager == null)
            {
                this.socialManager = GameManager.Instance.GetGtComponent<SocialManager>();
            }
            // Each leader is fetched from the server tagged with its row index i, so
            // OnGetFriendFromServer can store the name under that row in groupFriendList.
            for (int i = 0; i < groups.Count; i++)
            {
                this.socialManager.GetFriendFromServer(groups[i].LeaderId, this.OnGetFriendFromServer, i);
            }

            // The results replace the list and the page becomes Search, a page whose list
            // UpdateGroupPage leaves untouched.
            this.currentPage = GroupPage.Search;
            this.groupItemList = groups;

            this.searchButton.gameObject.SetActive(false);
            this.createButton.gameObject.SetActive(false);

            BottomHUD.BottomHubButtonPressed cancel = this.OnCancelButton;
            BottomHUD.UpdateOkButton(true, "Cancel", 0, 0, 0, null, cancel);
            this.UpdateGroupPage();
        }
    }

    /// <summary>
    /// The signature matches BottomHUD.BottomHubButtonPressed so it can be assigned as the Cancel
    /// handler. It restores the bottom button, drops the listed groups and rebuilds the current
    /// page.
    /// </summary>
    private void OnCancelButton(bool awardRewards = false, gtUIScreen.ScreenCallback postShutdown = null, gtUIScreen.ScreenCallback onCancelShutdown = null, string openingScreen = "")
    {
        if (this.contactsScreen != null)
        {
            this.contactsScreen.ResetBigOkButton();
        }
        this.groupItemList.Clear();
        this.SetupDisplay();
    }

    private void OnJoinedGroup(gtSocialGroup updatedGroup, gtGroupManager.GroupServerError serverError)
    {
        // Logs GROUP_JOIN_SEARCH when joined from the Search page and GROUP_JOIN otherwise. It
        // then reports join_group and join_group_size quest progress, the latter with the new
        // member count, and rebuilds.
        if (serverError.ErrorCode == gtGroupManager.GroupError.NoError)
        {
            Dictionary<string, object> extraData = new Dictionary<string, object>();
            analyticsMan.AddPlayerData(extraData);

            if (this.currentPage == GroupPage.Search)
            {
                analyticsMan.LogEvent("GROUP_JOIN_SEARCH", "SOCIAL", "GROUP_JOIN_SEARCH", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, extraData);
            }
            else
            {
                analyticsMan.LogEvent("GROUP_JOIN", "SOCIAL", "GROUP_JOIN", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, extraData);
            }

            QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
            questManager.Data.GoalProgressCheck(gtHelpers.Hash("join_group"), 0, 0, 0);
            questManager.Data.GoalProgressCheck(gtHelpers.Hash("join_group_size"), 0, updatedGroup.Members.Count, 0);

            if (this.contactsScreen != null)
            {
                this.contactsScreen.ResetBigOkButton();
            }
            this.SetupDisplay();
        }
        else
        {
            this.groupManager.HandleServerError(serverError);
        }
    }

    private float GetJoinHeight()
    {
        // Heights are measured from the template contact object: its rect height plus spacing plus
        // the extra part of that row type. For example, a 100-unit template with 10 spacing and a
        // 40 button gives 150.
        UnityEngine.GameObject test = this.contactsScreen.ContactObject;
        float size = test.GetComponent<UnityEngine.RectTransform>().sizeDelta.y;
        size += test.GetComponent<BaseContactUIItem>().InfoGroupSpacing;
        size += test.GetComponent<GroupJoinUI>().ButtonHeight;
        return size;
    }

    private float GetLeaderHeight()
    {
        UnityEngine.GameObject test = this.contactsScreen.ContactObject;
        float size = test.GetComponent<UnityEngine.RectTransform>().sizeDelta.y;
        size += test.GetComponent<BaseContactUIItem>().MainGroupSpacing;
        size += test.GetComponent<GroupLeaderUI>().GroupTitleHeight;
        return size;
    }

    private float GetMemberHeight(int position)
    {
        // Member rows use only the template height.
        UnityEngine.GameObject test = this.contactsScreen.ContactObject;
        float size = test.GetComponent<UnityEngine.RectTransform>().sizeDelta.y;

        //this is invite case
        if (position >= this.groupManager.JoinedGroup.Members.Count)
        {
            // Positions at or past the member count are invitation rows, which add spacing and the
            // button height.
            size += test.GetComponent<BaseContactUIItem>().MainGroupSpacing;
            size += test.GetComponent<GroupJoinUI>().ButtonHeight;
        }
        return size;
    }

    private void OnGetFriendFromServer(Friend friend, System.Object data)
    {
        // data carries the row index supplied when the fetch was issued, and a null data is
        // ignored. A null friend is still stored, and GetItem then falls back to the default name.
        if (data != null)
        {
            try
            {
                this.groupFriendList[Convert.ToInt32(data)] = friend;
                this.contactsScreen.GtScrollRect.RefreshObjects();
            }
            catch (Exception e)
            {
                // Failures in the index conversion or the scroll refresh are logged as handled
                // exceptions.
                gtCrittercism.LogHandledException(e);
            }
        }
    }

    public void UpdateGroupPage()
    {
        // Central refresh, reached from the group event, the timer and most actions. It does
        // nothing off the Group tab.
        if (this.contactsScreen.CurrentTab != ContactsScreen.ScreenTab.Group)
        {
            return;
        }
        // Without a group, every page except Search falls back to PreGroup, which loads friend
        // groups and shows the player's character.
        if (this.groupManager.JoinedGroup == null && this.currentPage != GroupPage.Search)
        {
            this.currentPage = GroupPage.PreGroup;
            this.ShowFriendGroups();
            this.contactsScreen.PlacedCharacter.PlacePlayerCharacter(true);
        }
        else
        {
            switch (this.currentPage)
            {
                case GroupPage.PreGroup:
                {
                    // PreGroup turns into Group once a group exists, for example after creating or
                    // joining one.
                    if (this.groupManager.JoinedGroup != null)
                    {
                        this.ShowGroup();
                        this.currentPage = GroupPage.Group;
                    }
                    else
                    {
                        this.ShowFriendGroups();
                    }
                    break;
                }
                case GroupPage.Group:
                {
                    this.ShowGroup();
                    break;
                }
                case GroupPage.Invite:
                {
                    this.ShowFriendInvites();
                    break;
                }
                case GroupPage.AssignLeader:
                {
                    this.ShowAssignableFriends();
                    break;
                }
                case GroupPage.UnbanPlayer:
                {
                    this.ShowBannedPlayers();
                    break;
                }
            }
        }
        if (this.contactsScreen != null)
        {
            this.contactsScreen.GtScrollRect.RefreshContainer();
        }
        // The rebuild ends with the container refresh and button update, so button state always
        // matches the final currentPage.
        this.UpdateButtonText();
    }

    private void ShowGroup() 
    {
        // Members[0] is taken as the leader for character placement. A leader who is not a local
        // friend leaves the character as it was.
        if (this.groupManager.JoinedGroup == null)
        {
            return;
        }
        if (this.groupManager.JoinedGroup.Members == null || this.groupManager.JoinedGroup.Members.Count == 0)
        {
            // An empty or missing member list clears the group locally.
            this.groupManager.ClearGroup();
            return;
        }
        if (this.groupManager.JoinedGroup.Members[0].FriendId == GameManager.Instance.GetGtComponent<Player>().PlayerId)
        {
            this.contactsScreen.PlacedCharacter.PlacePlayerCharacter(true);
        }
        else
        {
            Friend leader = this.socialManager.GetFriend(this.groupManager.JoinedGroup.Members[0].FriendId);
            if (leader != null)
            {
                this.contactsScreen.PlacedCharacter.PlaceFriendCharacter(leader);
            }
        }
    }


    private void ShowFriendGroups() 
    {
        // Asynchronous: the friend groups arrive in OnGroupList.
        this.groupManager.GetFriendGroups(this.OnGroupList);
    }

    private void OnGroupList(List<gtSocialGroupData> returnedGroups)
    {
        // A null reply keeps the previous list.
        if (returnedGroups != null)
        {
            this.groupItemList = returnedGroups;
        }

        // Fewer than MaxNumGroups friend groups trigger a request for the difference in random
        // groups, which OnRandomGroupList appends.
        if (this.groupItemList.Count < MaxNumGroups)
        {
            this.groupManager.GetRandomGroups(MaxNumGroups - this.groupItemList.Count, this.OnRandomGroupList);
        }

        if (this.contactsScreen != null)
        {
            this.contactsScreen.GtScrollRect.RefreshContainer();
        }
    }

    private void OnRandomGroupList(List<gtSocialGroupData> returnedGroups)
    {
        if (returnedGroups != null)
        {
            // Each new leader fetch is tagged with tempCount + i, the list size before appending
            // plus the position in the reply. With 3 groups listed and 7 new ones, the tags are 3
            // to 9.
            int tempCount = this.groupItemList.Count;
            for (int i = 0; i < returnedGroups.Count; ++i)
            {
                // Groups already in the list are skipped.
                if (!this.groupItemList.Contains(returnedGroups[i]))
                {
                    this.groupItemList.Add(returnedGroups[i]);
                    this.socialManager.GetFriendFromServer(returnedGroups[i].LeaderId, this.OnGetFriendFromServer, tempCount + i);
                }
            }
        }

        if (this.contactsScreen != null)
        {
            this.contactsScreen.GtScrollRect.RefreshContainer();
        }
    }

    private void ShowFriendInvites() 
    {
        // A friend is kept only if not removed in the NPC manager, not a member, not banned, not
        // within an invite cooldown and at least MinGroupLevel. Kept friends get keys 0..n-1. For
        // example, friends A (a member), B (below the level) and C give {0: C}. Requires a joined
        // group.
        this.groupFriendList.Clear();
        int index = 0;
        foreach (Friend player in this.socialManager.Friends)
        {
            bool displayPlayer = true;
            if (GameManager.Instance.GetGtComponent<NPCManager>().RemovedFriends.Contains(player.Id))
            {
                displayPlayer = false;
            }
            foreach (SocialGroupMember member in this.groupManager.JoinedGroup.Members)
            {
                if (member.FriendId == player.Id)
                {
                    displayPlayer = false;
                }
            }
            
            foreach (string id in this.groupManager.JoinedGroup.bannedPlayers)
            {
                if (id == player.Id)
                {
                    displayPlayer = false;
                }
            }

            // Skips friends whose next invite time, in seconds since 1970, is still in the future.
            if (this.groupManager.NextInviteTimes.ContainsKey(player.Id) &&
                this.groupManager.NextInviteTimes[player.Id] > gtTime.SecondsSince1970())
            {
                displayPlayer = false;
            }

            if (player.Level < this.groupManager.MinGroupLevel)
            {
                displayPlayer = false;
            }

            if (displayPlayer)
            {
                this.groupFriendList[index] = player;
                index++;
            }
        }
    }

    private void ShowAssignableFriends()
    {
        // Lists members other than the leader who are local friends; members not in the friend
        // list are skipped. The list is cleared before the null checks, so a missing group yields
        // no rows.
        this.groupFriendList.Clear();
        int index = 0;
        if (this.groupManager.JoinedGroup == null || this.groupManager.JoinedGroup.Members == null)
            return;
        foreach (SocialGroupMember member in this.groupManager.JoinedGroup.Members)
        {
            if (member.FriendId != this.groupManager.JoinedGroup.LeaderId)
            {
                Friend friend = this.socialManager.GetFriend(member.FriendId);
                if (friend != null)
                {
                    this.groupFriendList[index] = friend;
                    index++;
                }
            }
        }
    }

    private void ShowBannedPlayers()
    {
        // Local friends are stored directly. Other banned players get a placeholder named "A
        // player" and a server fetch tagged with their slot. Slots are filled 0..n-1.
        this.groupFriendList.Clear();
        int index = 0;
        if (this.groupManager.JoinedGroup == null || this.groupManager.JoinedGroup.bannedPlayers == null)
        {
            return;
        }
        for (int i=0; i<this.groupManager.JoinedGroup.bannedPlayers.Count; ++i)
        {
            Friend friend = this.socialManager.GetFriend(this.groupManager.JoinedGroup.bannedPlayers[i]);
            if (friend != null)
            {
                this.groupFriendList[index] = friend;
                index++;
            }
            else
            {
                friend = new Friend();
                friend.Name = "A player";
                this.socialManager.GetFriendFromServer(this.groupManager.JoinedGroup.bannedPlayers[i], (serverFriend, data) =>
                {
                    if (serverFriend != null)
                    {
                        int memberIndex = Convert.ToInt32(data);
                        // The reply only replaces a slot that already exists, that is, one below
                        // the current count.
                        if (memberIndex < this.groupFriendList.Count)
                        {
                            this.groupFriendList[memberIndex] = serverFriend;
                            this.contactsScreen.GtScrollRect.RefreshObjects();
                        }
                        else
                        {
                            gtLogger.LogError("groups", $"GroupTab.ShowBannedPlayers - index is bigger than group member count. memberIndex = {memberIndex}");
                        }
                    }
                    else
                    {
                        gtLogger.LogError("groups", "GroupTab.ShowBannedPlayers - failed to get friend from server.");
                    }
                }, index);
                // The placeholder takes the slot now so the row has a name until the reply
                // replaces it.
                this.groupFriendList[index] = friend;
                index++;
            }
        }
    }
    #endregion
}
