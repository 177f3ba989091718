/*
 * Keeps one group chat room in step with the group the player has joined, using the Gluon chat
 * client. OnPostLoadInit wires dependencies, loads or creates saved state and logs in once the
 * player is at least the minimum group level. A successful login sets the nickname, then joins or
 * leaves the room whenever the group changes. Room events, member polls and heartbeat polls in
 * Update feed a shared online/offline table and an ordered player list, and each change notifies
 * one status listener. Mutes, reports, the last seen message index and an id-to-nickname cache are
 * written into a SaveFile that is registered when the game saves.
 */
using System;
using System.Collections.Generic;
using zenmetor.Gluon;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Social;
using pellaNo.Web;
using UnityEngine;

/// <summary>
/// This manager is used primarily in the group chat.
/// </summary>
public class ChatManager : gtComponent
{
    [SerializeField]
    private gtGluonChat gluonChat;
    /// <summary>
    /// Null whenever the client is not in a room; set only by the JoinRoom callback and cleared by
    /// login, LeaveRoom's callback or login events.
    /// </summary>
    private gtGluonChatRoom currentChatRoom;
    [SerializeField]
    private int messageDisplayLimit;
    
    private GroupManager groupManger;
    private Player player;
    private ListManager listMan;
    private PopupManager popupMan;
    private gtRemoteConstantsManager remoteConstMan;
    private SaveGameManager saveManager;
    private SaveFile saveData;

    /// <summary>
    /// The setter writes straight into saveData, so it must not be assigned before saveData exists
    /// (LoadSaveData creates saveData first for this reason).
    /// </summary>
    public int LastSeenMsgIndex
    {
        get { return lastSeenMsgIndex; }
        set
        {
            lastSeenMsgIndex = value;
            saveData.UpdateInSave(lastMsgIndexKey, LastSeenMsgIndex);
        }
    }

    public List<gtGluonMessage> Messages
    {
        // Outside a room this returns a fresh empty list each call, so anything added to it is not
        // kept.
        get
        {
            if (currentChatRoom != null && currentChatRoom.UserMessages != null)
            {
                return currentChatRoom.UserMessages;
            }
            return new List<gtGluonMessage>();
        }
    }
    public int MessageDisplayLimit { get { return messageDisplayLimit; } }
    public bool IsInRoom { get { return currentChatRoom != null; } }
    /// <summary>
    /// Ordered for display: the local player first, online friends right after, and friends marked
    /// offline moved to the end.
    /// </summary>
    public List<string> PlayersInChatRoom { get; private set; }
    public ChatNetworkLayer Server { get; private set; }
    public Dictionary<string, Dictionary<string, Texture2D>> SelfieCache { get { return selfieCache; } }
    
    private const string LeaveRoomMessage = "leave_room";
    private const string mutedPlayersKey = "mutedPlayers";
    private const string reportedPlayersKey = "reportedPlayers";
    private const string lastMsgIndexKey = "lastMessageIndex";
    private const string playerIdsToNicksKey = "playerIdsToNicks";

    private MsgReceivedDelegate msgCallback = delegate { };
    private PlayerStatusDelegate statusCallback = delegate { };
    private string saveFilename = "ChatManager";
    /// <summary>
    /// Exposed for other code to fill; nothing in this class reads or writes its entries.
    /// </summary>
    private Dictionary<string, Dictionary<string, Texture2D>> selfieCache = new Dictionary<string, Dictionary<string, Texture2D>>();
    /// <summary>
    /// Friend id to status; ids never seen here read as Offline through GetPlayerStatus.
    /// </summary>
    private Dictionary<string, StatusState> playerStatuses = new Dictionary<string, StatusState>();
    /// <summary>
    /// Starts at -1 until loaded from save or reset to 0 when leaving a room.
    /// </summary>
    private int lastSeenMsgIndex = -1;
    private HashSet<string> reportedPlayers = new HashSet<string>();
    /// <summary>
    /// Maps chat sender ids to the nicknames the server reports, so member lists (which carry
    /// nicknames) can be matched back to ids; persisted with the save.
    /// </summary>
    private Dictionary<string, string> playerIdsToNicknames = new Dictionary<string, string>();
    [SerializeField]
    private float heartbeatCooldown = 60f;
    /// <summary>
    /// Seconds since 1970 of the last member poll; starting at 0 makes the first poll fire as soon
    /// as a room exists.
    /// </summary>
    private uint previousHBTime;
    private DateTime joinedRoomTimestamp;
    /// <summary>
    /// Guards against a second LogIn while one is pending; reset on login, failure or disconnect.
    /// </summary>
    private bool loggingIn;
    
    public enum StatusState
    {
        Offline,
        Online,
    }

    /// <summary>
    /// Polls room membership on a timer; this poll is also how friends who went silent get marked
    /// offline.
    /// </summary>
    private void Update()
    {
        // Make sure we are syncing time with the server before we do any timestamp related checks.
        if (GameManager.Instance.SyncingTimeWithServer)
            return;

        // Example: with a cooldown of 60 and a last poll at 1000, the next poll is sent on the
        // first frame where the clock reads above 1060.
        if (groupManger != null)
        {
            // Gluon's Health Beat doesn't really function like we would expect. I have to manually
            // poll for logged in and chat room membership every so often to keep everyone's connection alive.
            if (currentChatRoom != null && GluonClient.Instance.IsConnected() && pellaNo.gtTime.SecondsSince1970() >
                previousHBTime + heartbeatCooldown)
            {
                // The result goes through HandleOnGetChatRoomMembers, the same path used right
                // after joining.
                Gluon.Instance.GetChatRoomMembers(currentChatRoom.Identifier, string.Empty,
                    HandleOnGetChatRoomMembers);
                previousHBTime = pellaNo.gtTime.SecondsSince1970();
            }
        }
    }

    public override void OnDestroy()
    {
        // Disconnects the shared Gluon instance, so chat stops for the whole app when this
        // component goes away.
        Gluon.Instance.Disconnect();

        base.OnDestroy();
    }

    /// <summary>
    /// NOTE: Must called after all other components are loaded/initialized!!!
    /// </summary>
    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        // Lookups must come before anything that uses them: Server needs player, and the save and
        // login steps need saveManager, groupManger and player.
        groupManger = GameManager.Instance.GetGtComponent<GroupManager>();
        player = GameManager.Instance.GetGtComponent<Player>();
        Server = new ChatNetworkLayer(this, player, HandleOnSelfiePost, HandleOnSelfieGet);
        listMan = GameManager.Instance.GetGtComponent<ListManager>();
        popupMan = GameManager.Instance.GetGtComponent<PopupManager>();
        remoteConstMan = GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager;
        saveManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
        
        // Save data is loaded or created before the save hook is attached, so OnSaveGameTriggered
        // has something to finalize.
        var saveGameData = (Dictionary<string, object>)saveManager.GetSaveData(saveFilename);
        if (saveGameData != null)
        {
            LoadSaveData(saveGameData);
        }
        else
        {
            SetupSaveData();
        }
        saveManager.OnGameSaveHighestTriggered += OnSaveGameTriggered;
        PlayersInChatRoom = new List<string>();

        // A remote constant overrides the serialized cooldown, which stays as the default when no
        // remote value exists.
        heartbeatCooldown = remoteConstMan.Get<float>("heartbeatCooldown", heartbeatCooldown);

        // Handlers are attached before InitAndLogIn so the login result of this call is caught.
        gluonChat.OnLoggedInEvent += HandleOnLoggedInEvent;
        gluonChat.OnDisconnectedEvent += HandleOnDisconnectedEvent;
        // Clearing the flag on failure lets a later disconnect, level-up or JoinRoom try again.
        gluonChat.OnLogInFailedEvent += delegate { loggingIn = false; };
        gluonChat.ShouldFilterProfanity = true;
        
        InitAndLogIn();
    }

    /// <summary>
    /// Returns Offline for any id not in the status table.
    /// </summary>
    public StatusState GetPlayerStatus(string friendId)
    {
        if (playerStatuses.ContainsKey(friendId))
        {
            return playerStatuses[friendId];
        }

        return StatusState.Offline;
    }

    public void AddMsgCallback(MsgReceivedDelegate callback)
    {
        // Removing first keeps one subscription per callback however many times it is added.
        msgCallback -= callback;
        msgCallback += callback;
    }

    public void RemoveMsgCallback(MsgReceivedDelegate callback)
    {
        msgCallback -= callback;
    }

    /// <summary>
    /// After this, status updates are skipped until OnChatOpened supplies a new listener.
    /// </summary>
    public void ClearStatusCallback()
    {
        statusCallback = null;
    }

    /// <summary>
    /// Message listeners accumulate, but only one status listener is kept, replacing any earlier
    /// one; null arguments are logged and ignored.
    /// </summary>
    public void OnChatOpened(MsgReceivedDelegate msgCallback, PlayerStatusDelegate statusCallback)
    {
        if (msgCallback != null)
        {
            AddMsgCallback(msgCallback);
        }
        else
        {
            gtLogger.LogError("msgCallback was null!");
        }

        if (statusCallback != null)
        {
            this.statusCallback = statusCallback;
        }
        else
        {
            gtLogger.LogError("playerStatusCb was null!");
        }
    }

    public void SendMessageToRoom(gtGluonChat.MessageTypes type, string message)
    {
        // Silently does nothing when not in a room or the message is null or empty.
        if (currentChatRoom != null && gluonChat != null && !string.IsNullOrEmpty(message))
        {
            // Only Chat messages are screened; selfie and leave messages go out unchecked. A hit
            // shows a popup and the message is not sent.
            if (gluonChat.ShouldFilterProfanity && 
                gtScriptableObject<gtStringManager>.Exists() && 
                (type == gtGluonChat.MessageTypes.Chat) && 
                gtScriptableObject<gtStringManager>.Instance.DoesStringContainProfanity(message))
            {
                var popupTitle = listMan.GetRandomItem(gtHelpers.Hash("group_popup_error_text:chat_message_profanity_title"));
                var popupBody = listMan.GetRandomItem(gtHelpers.Hash("group_popup_error_text:chat_message_profanity"));
                popupMan.PopupSimple(popupTitle, popupBody, "ok", null, "popup_generic");
                return;
            }
            
            gluonChat.SendRoomMessage(currentChatRoom.Identifier, player.PlayerId, type, message);
        }
    }

    /// <summary>
    /// The player list is cleared at once, but the room and its saved mutes, reports and index are
    /// cleared only when the leave callback runs.
    /// </summary>
    public void LeaveRoom()
    {
        PlayersInChatRoom.Clear();
        if (currentChatRoom != null)
        {
            // The leave notice is sent while still in the room, before the leave request.
            SendMessageToRoom(gtGluonChat.MessageTypes.LeaveChat, LeaveRoomMessage);
            gluonChat.LeaveRoom(currentChatRoom.Identifier, delegate (string roomId)
            {
                currentChatRoom = null;
                ClearRoomSaveData();
            });
        }
    }

    /// <summary>
    /// Lets outside code ask the status listener to redraw without any status change.
    /// </summary>
    public void RefreshAvatarScroller()
    {
        if (statusCallback != null)
        {
            statusCallback();
        }
    }

    public bool IsPlayerMuted(string friendId)
    {
        return gluonChat.MutedPlayers.Contains(friendId);
    }

    /// <summary>
    /// Mute state lives in the chat client; saving and calling message listeners with null then
    /// lets views refresh without a new message.
    /// </summary>
    public void MutePlayer(string playerId, bool shouldMute)
    {
        gluonChat.MutePlayer(playerId, shouldMute);
        UpdateSaveData();
        msgCallback(null);
    }

    public bool IsPlayerReported(string friendId)
    {
        return reportedPlayers.Contains(friendId);
    }

    /// <summary>
    /// Reporting also mutes the sender; MarkPlayerReported is a separate call that records the
    /// report in save data.
    /// </summary>
    public void ReportPlayer(string friendId, string messageText)
    {
        Server.ReportPlayer(friendId, messageText);
        MutePlayer(friendId, true);
    }

    /// <summary>
    /// Duplicates are ignored so save data is not rewritten for no change.
    /// </summary>
    public void MarkPlayerReported(string friendId)
    {
        if (!reportedPlayers.Contains(friendId))
        {
            reportedPlayers.Add(friendId);
            UpdateSaveData();
        }
    }

    /// <summary>
    /// Players below the minimum group level are not logged in; instead a level-up hook retries
    /// once they reach it.
    /// </summary>
    private void InitAndLogIn()
    {
        if (player.Data.CurrentLevel >= groupManger.MinGroupLevel)
        {
            // If for some reason the chat client is already logged in, don't call Login again!
            if (Gluon.Instance.loginType == LoginType.NONE && !loggingIn)
            {
                loggingIn = true;
                gluonChat.Init();
                gluonChat.LogIn(player.PlayerId);
            }
        }
        // If we're under the min group level we wait until the player finishes leveling to establish a
        // chat connection just in case the player never reaches the min group level as it will be
        // required for joining a group.
        else if (Gluon.Instance.loginType == LoginType.NONE) // Don't bother hooking up if already logged in
        {
            // Removing before adding keeps a single subscription across repeated calls.
            player.Data.OnLevelPostPopup -= OnPlayerLevel;
            player.Data.OnLevelPostPopup += OnPlayerLevel;
        }
    }

    /// <summary>
    /// Runs on every group change once logged in: a group means join its room and drop non-members,
    /// no group means leave.
    /// </summary>
    private void HandleOnGroupUpdatedEvent()
    {
        if (groupManger.JoinedGroup != null)
        {
            JoinRoom();
            CleanupPlayersInRoom();
        }
        else
        {
            LeaveRoom();
        }
    }

    /// <summary>
    /// Removes every listed id that has no matching FriendId in the joined group's members, then
    /// notifies the status listener.
    /// </summary>
    private void CleanupPlayersInRoom()
    {
        PlayersInChatRoom.RemoveAll(delegate (string member)
        {
            return groupManger.JoinedGroup.Members.Find(
                delegate (SocialGroupMember obj)
                {
                    return obj.FriendId == member;
                })
                   == null;
        });
        if (statusCallback != null)
        {
            statusCallback();
        }
    }

    /// <summary>
    /// Logs and reports a handled exception when there is no chat client or group, then gives up.
    /// </summary>
    private void JoinRoom()
    {
        if (gluonChat == null || groupManger.JoinedGroup == null)
        {
            var error = "Failed to join the chat room!";
            gtLogger.LogError("ChatMan", error);
            CrittercismIOS.LogHandledException(new Exception(error));
            return;
        }
        // Acts when there is no room, the room is not the group's (room ids are group ids), or the
        // client is not logged in.
        if (currentChatRoom == null || currentChatRoom.Identifier != groupManger.JoinedGroup.Id ||
            Gluon.Instance.loginType == LoginType.NONE)
        {
            // When logged out it only starts a login; the login event later calls
            // HandleOnGroupUpdatedEvent, which comes back here to join.
            if (Gluon.Instance.loginType == LoginType.NONE)
            {
                if (!loggingIn)
                {
                    gtCrittercism.LeaveBreadcrumb("Not logged in to Gluon on ChatManager.JoinRoom(), retrying");
                    InitAndLogIn();
                }
            }
            else
            {
                gtCrittercism.LeaveBreadcrumb("Attempting to join chat room");
                gluonChat.JoinRoom(groupManger.JoinedGroup.Id, delegate (gtGluonChatRoom room)
                {
                    gtCrittercism.LeaveBreadcrumb("Joined chat room");
                    currentChatRoom = room;
                    // Detaching before attaching stops a room object from getting duplicate
                    // handlers if it is joined again.
                    currentChatRoom.OnSystemMessageEvent -= HandleSystemMessageReceived;
                    currentChatRoom.OnUserMessageEvent -= HandleUserMessageReceived;
                    currentChatRoom.OnSystemMessageEvent += HandleSystemMessageReceived;
                    currentChatRoom.OnUserMessageEvent += HandleUserMessageReceived;
                    // Messages timestamped before this moment are treated as replayed history by
                    // the message handlers.
                    joinedRoomTimestamp = DateTime.Now;
                    PlayersInChatRoom.Clear();
                    // Self goes first; every group member then starts Offline (self Online) until
                    // the member poll below reconciles them.
                    PlayersInChatRoom.Add(player.PlayerId);
                    foreach (var member in groupManger.JoinedGroup.Members)
                    {
                        var friendId = member.FriendId;
                        var friendStatus = friendId == player.PlayerId ? StatusState.Online : StatusState.Offline;
                        playerStatuses[friendId] = friendStatus;
                        if (!PlayersInChatRoom.Contains(friendId))
                        {
                            PlayersInChatRoom.Add(friendId);
                        }
                    }

                    // Marks friends online or offline at once instead of waiting for the first
                    // heartbeat.
                    Gluon.Instance.GetChatRoomMembers(currentChatRoom.Identifier, string.Empty, HandleOnGetChatRoomMembers);

                    currentChatRoom.OnPlayerJoined -= HandleOnPlayerJoined;
                    currentChatRoom.OnPlayerJoined += HandleOnPlayerJoined;
                    currentChatRoom.OnPlayerLeft -= HandleOnPlayerLeft;
                    currentChatRoom.OnPlayerLeft += HandleOnPlayerLeft;
                });
            }
        }
    }

    /// <summary>
    /// Reconciles the status table with the server's member list, which identifies players by
    /// nickname.
    /// </summary>
    private void HandleOnGetChatRoomMembers(GetChatRoomMembersMessage getPlayersMessage)
    {
        if (getPlayersMessage == null)
        {
            return;
        }

        if (getPlayersMessage.response.status == ResponseStatus.OK)
        {
            // Iterates a copy because MarkFriendOnline and MarkFriendOffline write to
            // playerStatuses, and changing a dictionary during its own enumeration throws.
            var oldPlayerStatuses = new Dictionary<string, StatusState>(playerStatuses);
            foreach (var member in oldPlayerStatuses)
            {
                var playerId = member.Key;
                if (playerId == player.PlayerId)
                {
                    continue;
                }
                
                // Falls back to the id itself when no nickname is cached; the local player's
                // nickname is set to its player id at login.
                var nickName = playerId;
                if (playerIdsToNicknames.ContainsKey(playerId))
                {
                    nickName = playerIdsToNicknames[playerId];
                }
                
                var matchedNickName = getPlayersMessage.response.players.Find(
                        (PlayerInfo member1) =>
                        {
                            return member1 == null ? false : member1.nickName == nickName;
                        });
                // Only changes of state trigger updates: a present friend already Online or an
                // absent friend already Offline is left alone.
                if (matchedNickName != null)
                {
                    if (member.Value == StatusState.Offline)
                    {
                        MarkFriendOnline(playerId);
                    }
                }
                else
                {
                    if (member.Value == StatusState.Online)
                    {
                        MarkFriendOffline(playerId);
                    }
                }
            }
        }
        else
        {
            // On a failed response statuses stay as they were and the error type is reported.
            gtCrittercism.LogHandledException("Failed to get chat room members with error type: " + getPlayersMessage.response.errorType);
        }
    }

    private void HandleOnPlayerLeft(gtGluonChatRoom room, PlayerInfo member)
    {
        // Events about the local player, whose nickname is its player id, are ignored.
        if (member == null || string.IsNullOrEmpty(member.nickName) || member.nickName == player.PlayerId)
        {
            return;
        }
        
        var friendId = CheckNickNameForPlayerId(member.nickName);
        if (!string.IsNullOrEmpty(friendId))
        {
            MarkFriendOffline(friendId);
        }
    }

    private void HandleOnPlayerJoined(gtGluonChatRoom room, PlayerInfo member)
    {
        if (member == null || string.IsNullOrEmpty(member.nickName) || member.nickName == player.PlayerId)
        {
            return;
        }
        
        var friendId = CheckNickNameForPlayerId(member.nickName);
        if (!string.IsNullOrEmpty(friendId))
        {
            MarkFriendOnline(friendId);
        }
    }
    
    /// <summary>
    /// Returns the input when it contains a hyphen or is already a known id; otherwise does a
    /// reverse lookup in the nickname cache. Example: with cache {"a-1": "Sam"}, "Sam" gives "a-1"
    /// and an uncached "Bob" gives an empty string, which callers treat as unknown.
    /// </summary>
    private string CheckNickNameForPlayerId(string nickName)
    {
        if (string.IsNullOrEmpty(nickName))
        {
            return string.Empty;
        }
        
        if (!nickName.Contains("-") && !playerIdsToNicknames.ContainsKey(nickName))
        {
            foreach (var kvp in playerIdsToNicknames)
            {
                if (kvp.Value == nickName)
                {
                    nickName = kvp.Key;
                    return nickName;
                }
            }
            
            return string.Empty;
        }
        
        return nickName;
    }    

    /// <summary>
    /// Inserting at index 1 keeps the local player at index 0 and puts the newest online friend
    /// just after it; with one entry Insert(1) appends.
    /// </summary>
    private void AddFriendToRoom(string friendId)
    {
        if (PlayersInChatRoom.Count > 0)
        {
            PlayersInChatRoom.Insert(1, friendId);
        }
        else
        {
            PlayersInChatRoom.Add(friendId);
        }
    }

    /// <summary>
    /// Acts when the id is unknown or currently Online; the friend moves to the end of the list and
    /// unknown ids are added.
    /// </summary>
    private void MarkFriendOffline(string friendId)
    {
        if (!playerStatuses.ContainsKey(friendId) ||
            playerStatuses.ContainsKey(friendId) &&
            playerStatuses[friendId] == StatusState.Online)
        {
            PlayersInChatRoom.Remove(friendId);
            PlayersInChatRoom.Add(friendId);
            playerStatuses[friendId] = StatusState.Offline;
            if (statusCallback != null)
            {
                statusCallback();
            }

            gtLogger.Log("Chat", "Marking friend offline " + friendId);
        }
    }

    /// <summary>
    /// Acts when the id is unknown or currently Offline, moving the friend to just after the local
    /// player.
    /// </summary>
    private void MarkFriendOnline(string friendId)
    {
        if (!playerStatuses.ContainsKey(friendId) ||
            playerStatuses.ContainsKey(friendId) &&
            playerStatuses[friendId] == StatusState.Offline)
        {
            PlayersInChatRoom.Remove(friendId);
            AddFriendToRoom(friendId);
            playerStatuses[friendId] = StatusState.Online;
            if (statusCallback != null)
            {
                statusCallback();
            }

            gtLogger.Log("Chat", "Marking friend online " + friendId);
        }
    }

    /// <summary>
    /// Runs after each level-up popup while below the minimum level; InitAndLogIn ignores repeats
    /// once logged in or logging in.
    /// </summary>
    private void OnPlayerLevel(List<gtPlayerData.LevelReward> rewards)
    {
        if (player.Data.CurrentLevel >= groupManger.MinGroupLevel)
        {
            InitAndLogIn();
        }
    }

    /// <summary>
    /// Room-scoped state is reset on leaving, so a new group starts with no mutes, reports or seen
    /// index.
    /// </summary>
    private void ClearRoomSaveData()
    {
        gluonChat.MutedPlayers.Clear();
        reportedPlayers.Clear();
        LastSeenMsgIndex = 0;
        UpdateSaveData();
    }

    private void LoadSaveData(Dictionary<string, object> loadedData)
    {
        // Without META the data is not used, and fresh save data is set up instead.
        if (!loadedData.ContainsKey("META"))
        {
            SetupSaveData();
            return;
        }
        
        // saveData must exist before LastSeenMsgIndex is assigned further down, because that
        // setter writes into it.
        saveData = new SaveFile(new SaveMetaData(saveFilename, 1), loadedData);
        
        // Load muted and reported players
        if (loadedData.ContainsKey(mutedPlayersKey))
        {
            foreach (string playerId in (loadedData[mutedPlayersKey] as System.Collections.IEnumerable))
            {
                gluonChat.MutePlayer(playerId, true);
            }
        }
        else
        {
            // Any missing key is added so that UpdateInSave later has an entry to update; these
            // arrays are sized to the current count and hold null entries.
            var emptyArray = new string[gluonChat.MutedPlayers.Count];
            saveData.AddToSave(mutedPlayersKey, emptyArray);
        }
        
        if (loadedData.ContainsKey(reportedPlayersKey))
        {
            foreach (string playerId in (loadedData[reportedPlayersKey] as System.Collections.IEnumerable))
            {
                reportedPlayers.Add(playerId);
            }
        }
        else
        {
            var emptyArray = new string[reportedPlayers.Count];
            saveData.AddToSave(reportedPlayersKey, emptyArray);
        }
        
        // Load the last seen chat message, as to not show it twice
        if (loadedData.ContainsKey(lastMsgIndexKey))
        {
            // Convert.ToInt32 accepts whatever boxed numeric type the deserialized data holds.
            LastSeenMsgIndex = Convert.ToInt32(loadedData[lastMsgIndexKey]);
        }
        else
        {
            saveData.AddToSave(lastMsgIndexKey, LastSeenMsgIndex);
        }

        // Load cached player IDs to nicks
        if (loadedData.ContainsKey(playerIdsToNicksKey) && loadedData[playerIdsToNicksKey] is Dictionary<string, object>)
        {
            foreach (var kvp in (loadedData[playerIdsToNicksKey] as Dictionary<string, object>))
            {
                if ((kvp.Value as string) != null)
                {
                    playerIdsToNicknames.Add(kvp.Key, kvp.Value as string);
                }
            }
        }
        else
        {
            // The live dictionary is stored, so later cache changes are visible through the save
            // entry too.
            saveData.AddToSave(playerIdsToNicksKey, playerIdsToNicknames);
        }
    }

    /// <summary>
    /// Creates save data with every key present so later UpdateInSave calls have entries to update.
    /// </summary>
    private void SetupSaveData()
    {
        saveData = new SaveFile(new SaveMetaData(saveFilename, 1));
        var emptyMutes = new string[gluonChat.MutedPlayers.Count];
        saveData.AddToSave(mutedPlayersKey, emptyMutes);
        var emptyReports = new string[reportedPlayers.Count];
        saveData.AddToSave(reportedPlayersKey, emptyReports);
        saveData.AddToSave(lastMsgIndexKey, LastSeenMsgIndex);
        saveData.AddToSave(playerIdsToNicksKey, playerIdsToNicknames);
    }

    /// <summary>
    /// Sets are copied into new arrays for storage; the nickname dictionary is stored as is.
    /// </summary>
    private void UpdateSaveData()
    {
        var arrayToCopy = new string[gluonChat.MutedPlayers.Count];
        gluonChat.MutedPlayers.CopyTo(arrayToCopy);
        saveData.UpdateInSave(mutedPlayersKey, arrayToCopy);
        
        arrayToCopy = new string[reportedPlayers.Count];
        reportedPlayers.CopyTo(arrayToCopy);
        saveData.UpdateInSave(reportedPlayersKey, arrayToCopy);
        
        saveData.UpdateInSave(lastMsgIndexKey, LastSeenMsgIndex);
        saveData.UpdateInSave(playerIdsToNicksKey, playerIdsToNicknames);
    }

    private bool OnSaveGameTriggered(string bucket)
    {
        if (saveData != null)
        {
            // Dirty is read before DoFinalize, so the flag passed on is the state from before
            // finalizing.
            var isDirty = saveData.Dirty;
            
            //This function can be called every time the app Suspends/Loses Focus
            //So we don't want perform unnecessary serialization each time
            if (saveData.DoFinalize())
            {
                GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, isDirty);
                return true;
            }
        }
        
        // Also reached when saveData exists but DoFinalize returns false.
        gtLogger.LogWarning("Chat", "Failed to finalize save data. Must not have loaded or set up save data yet.");
        return false;
    }

    /// <summary>
    /// Any old room is dropped on login; the client's current nickname and the player id are passed
    /// to ChangeNickName, and room handling starts only if that succeeds.
    /// </summary>
    private void HandleOnLoggedInEvent()
    {
        gtCrittercism.LeaveBreadcrumb("Logged in to Gluon");
        loggingIn = false;
        currentChatRoom = null;
        Gluon.Instance.ChangeNickName(Gluon.Instance.playerInfo.nickName, player.PlayerId,
            delegate (bool success, List<string> suggestedNames)
            {
                if (success)
                {
                    currentChatRoom = null;
                    // Joins or leaves for the current group right away, then follows later group
                    // changes through a single subscription.
                    HandleOnGroupUpdatedEvent();
                    groupManger.OnGroupUpdatedEvent -= HandleOnGroupUpdatedEvent;
                    groupManger.OnGroupUpdatedEvent += HandleOnGroupUpdatedEvent;
                }
            });
    }

    /// <summary>
    /// Reconnects immediately; InitAndLogIn still applies the level check.
    /// </summary>
    private void HandleOnDisconnectedEvent()
    {
        gtCrittercism.LeaveBreadcrumb("Gluon disconnected!");
        loggingIn = false;
        InitAndLogIn();
    }

    /// <summary>
    /// System messages update the nickname cache and, when newer than the join time and from
    /// someone else, mark the sender online; nothing is passed to listeners.
    /// </summary>
    private void HandleSystemMessageReceived(gtGluonChatRoom room, gtGluonMessage message, PlayerInfo playerInfo)
    {
        if (message == null || string.IsNullOrEmpty(message.SenderId))
        {
            return;
        }
        
        if (playerInfo != null && !string.IsNullOrEmpty(playerInfo.nickName))
        {
            // The cache and its save entry are refreshed on every message that carries a nickname.
            playerIdsToNicknames[message.SenderId] = playerInfo.nickName;
            saveData.UpdateInSave(playerIdsToNicksKey, playerIdsToNicknames);
        }

        if (message.Timestamp.CompareTo(joinedRoomTimestamp) > 0 &&
            message.SenderId != player.PlayerId)
        {
            MarkFriendOnline(message.SenderId);
        }
    }

    private void HandleUserMessageReceived(gtGluonChatRoom room, gtGluonMessage message, PlayerInfo playerInfo)
    {
        if (message == null || string.IsNullOrEmpty(message.SenderId))
        {
            return;
        }
        
        if (playerInfo != null && !string.IsNullOrEmpty(playerInfo.nickName))
        {
            playerIdsToNicknames[message.SenderId] = playerInfo.nickName;
            saveData.UpdateInSave(playerIdsToNicksKey, playerIdsToNicknames);
        }

        // Messages older than the join time are history replayed by the room. They only set
        // LastSeenMsgIndex to their own index in the room (already added), saving once per
        // message, and are not passed to listeners.
        if (message.Timestamp.CompareTo(joinedRoomTimestamp) < 0)
        {
            LastSeenMsgIndex = room.UserMessages.Count - 1;
        }
        else
        {
            // Live messages from others mark the sender online before listeners receive the
            // message.
            if (message.SenderId != player.PlayerId)
            {
                MarkFriendOnline(message.SenderId);
            }

            if (msgCallback != null)
            {
                msgCallback(message);
            }
        }
    }

    /// <summary>
    /// A posted selfie is announced to the room with its id as a Selfie message.
    /// </summary>
    private void HandleOnSelfiePost(string selfieId)
    {
        SendMessageToRoom(gtGluonChat.MessageTypes.Selfie, selfieId);
    }

    private void HandleOnSelfieGet(string friendId, string selfieId, byte[] imageData,
        ChatNetworkLayer.SelfieTextureDelegate selfieTexCb)
    {
        // The 10x10 size is only a starting value: LoadImage replaces it with the image's own size
        // and pixels. Apply with makeNoLongerReadable true drops the CPU-side copy, so the texture
        // cannot be read back afterwards.
        var texture = new Texture2D(10, 10, TextureFormat.RGB24, false);
        texture.LoadImage(imageData);
        texture.Apply(false, true);
        selfieTexCb(texture);
    }

    public delegate void MsgReceivedDelegate(gtGluonMessage message);
    public delegate void PlayerStatusDelegate();
}
