/*
 * Adds the game's krew rules to gtGroupManager. At post-load init the level table is parsed, any
 * saved state is read back, and the manager subscribes to every highest save. After the first
 * fade-in it refreshes the krew from the server, but only for players who are high enough in
 * level. Every group change reaches OnGroupChanged, which copies the member's xp into currentXp,
 * drops collected sends from pendingXpSends, rewrites the save data and runs the xp callback. The
 * xp methods send requests through the base class and start cooldowns in nextSendXpTimes on
 * success. On failure they show popups through HandleServerError. The cooldown maps hold Unix
 * seconds and are saved only while still in the future.
 */
using System;
using System.Collections.Generic;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Utilities;
using UnityEngine;

/// <summary>
/// The game's krew rules on top of gtGroupManager: creation costs and text limits, invite, request
/// and send cooldowns, group xp (kred) with its level table, xp sent between members, unlocks at a
/// new group level, and the popups for server errors. The joined group and the cooldowns are saved
/// so the krew shows while the server can't be reached.
/// </summary>
public class GroupManager : gtGroupManager
{
	/// <summary>
	/// A save with any other version is ignored by LoadSavedData, not migrated.
	/// </summary>
	private const int currentSaveVersion = 1;
	private const string saveDataId = "GroupManager";
	/// <summary>
	/// UpdateSaveData writes each part under these keys and LoadSavedData reads the same keys, so a
	/// renamed key reads back nothing from an older save.
	/// </summary>
	private const string GroupKey = "group";
	private const string InviteTimesKey = "next_invite_times";
	private const string RequestTimesKey = "next_request_times";
	private const string SendXpTimesKey = "next_send_xp_times";
	private const string PendingSendsKey = "pending_xp_sends";
	private const string CurrentXpKey = "current_xp";

	/// <summary>
	/// Rows "level,xp cutoff,xp send amount"; "#" in the first column comments a row out.
	/// </summary>
	public TextAsset groupLevelTable;

	/// <summary>
	/// The cooldowns are in seconds; sendXpCooldownTime is added to the current Unix time after a
	/// successful send.
	/// </summary>
	public int groupCreateGemsCost = 0;
	public int groupCreateCashCost = 500;
	public int groupSettingsCooldown = 3600;
	public int invitationCooldownTime = 86400;
	public int requestCooldownTime = 86400;
	public int sendXpCooldownTime = 86400;
	public float updateInterval = 30f;
	/// <summary>
	/// OnFirstPostFadeIn refreshes the group from the server only for players at or above this
	/// player level.
	/// </summary>
	public int minGroupLevel = 5;
	public int minPopupTextLength = 3;
	public int maxPopupTextLength = 20;
	public string validSpecialChars = " -_!?.'&";

	/// <summary>
	/// Sorted by ascending xp cutoff once parsed; GetGroupLevel scans it in order and relies on
	/// that order.
	/// </summary>
	private readonly List<GroupLevel> groupLevels = new List<GroupLevel>();
	/// <summary>
	/// Friend id to the Unix second when the next invite, request or xp send to them is allowed;
	/// TimesToSave drops entries already past.
	/// </summary>
	private Dictionary<string, uint> nextInviteTimes = new Dictionary<string, uint>();
	private Dictionary<string, uint> nextRequestTimes = new Dictionary<string, uint>();
	private Dictionary<string, uint> nextSendXpTimes = new Dictionary<string, uint>();
	/// <summary>
	/// Members we sent xp to that have not collected it yet.
	/// </summary>
	private HashSet<string> pendingXpSends = new HashSet<string>();
	/// <summary>
	/// Last known group xp, used by CurrentXp when there is no self member entry; restored from the
	/// save and refreshed in OnGroupChanged.
	/// </summary>
	private int currentXp;
	/// <summary>
	/// Holds a single listener, which SetXPUpdateCallback replaces; it runs after every group
	/// change and every successful send.
	/// </summary>
	private Action xpUpdateCallback;
	/// <summary>
	/// Created only in play mode; while it is null, UpdateSaveData does nothing and OnSaveTriggered
	/// reports failure.
	/// </summary>
	private SaveFile saveData;

	/// <summary>
	/// Raised with the key "kred" and the xp, from OnGroupChanged when the member xp differs and
	/// from UpdateKredBar.
	/// </summary>
	public event gtPlayerData.ValueChanged OnPlayerGroupXPChanged = delegate { };

	public int GroupCreateGemsCost { get { return groupCreateGemsCost; } }
	public int GroupCreateCashCost { get { return groupCreateCashCost; } }
	public int GroupSettingsCooldown { get { return groupSettingsCooldown; } }
	public int InvitationCooldownTime { get { return invitationCooldownTime; } }
	public int RequestCooldownTime { get { return requestCooldownTime; } }
	public float UpdateInterval { get { return updateInterval; } }
	public int MinGroupLevel { get { return minGroupLevel; } }
	public int MinPopupTextLength { get { return minPopupTextLength; } }
	public int MaxPopupTextLength { get { return maxPopupTextLength; } }
	public string ValidSpecialChars { get { return validSpecialChars; } }

	public Dictionary<string, uint> NextInviteTimes { get { return nextInviteTimes; } }
	public Dictionary<string, uint> NextRequestTimes { get { return nextRequestTimes; } }
	public Dictionary<string, uint> NextSendXpTimes { get { return nextSendXpTimes; } }

	/// <summary>
	/// The player's group xp: the member entry's when in a group, else the last known.
	/// </summary>
	public int CurrentXp
	{
		get
		{
			SocialGroupMember self = GetSelfMember();
			return self != null ? self.groupXp : currentXp;
		}
	}

	protected override string LocalPlayerId
	{
		get
		{
			// Empty string when there is no GameManager or Player component.
			Player player = GameManager.Instance != null ? GameManager.Instance.GetGtComponent<Player>() : null;
			return player != null ? player.PlayerId : string.Empty;
		}
	}

	#region life cycle

	public override void OnPostLoadInit()
	{
		// Base init runs first, then the table is parsed so GetGroupLevel has rows before any
		// saved group is applied.
		base.OnPostLoadInit();
		ParseGroupLevels();

		// Save handling only runs in play mode, so outside it saveData stays null.
		if (Application.isPlaying)
		{
			SaveGameManager sgm = GameManager.Instance.GetGtComponent<SaveGameManager>();
			Dictionary<string, object> loaded = sgm != null ? sgm.GetSaveData(saveDataId) as Dictionary<string, object> : null;
			// A fresh SaveFile is always made; LoadSavedData fills the fields, and UpdateSaveData
			// then writes them into it.
			saveData = new SaveFile(new SaveMetaData(saveDataId, currentSaveVersion));
			if (loaded != null)
			{
				LoadSavedData(loaded);
			}
			// Writes the current state straight away, so the save file holds the defaults even
			// when nothing was loaded.
			UpdateSaveData();
			if (sgm != null)
			{
				// Removed again in OnDestroy.
				sgm.OnGameSaveHighestTriggered += OnSaveTriggered;
			}
		}
	}

	public override void OnFirstPostFadeIn(gtLocationData sceneData)
	{
		base.OnFirstPostFadeIn(sceneData);
		Player player = GameManager.Instance.GetGtComponent<Player>();
		// The refresh needs a player id and the minimum player level; otherwise no server refresh
		// happens here.
		if (player != null && player.Data != null && player.Data.CurrentLevel >= minGroupLevel && !string.IsNullOrEmpty(player.PlayerId))
		{
			UpdateCurrentGroup(null);
		}
	}

	public override void OnDestroy()
	{
		// GameManager may already be gone during teardown, hence the check before unsubscribing.
		if (GameManager.Instance != null)
		{
			SaveGameManager sgm = GameManager.Instance.GetGtComponent<SaveGameManager>();
			if (sgm != null)
			{
				sgm.OnGameSaveHighestTriggered -= OnSaveTriggered;
			}
		}
		base.OnDestroy();
	}

	protected override void OnGroupChanged()
	{
		base.OnGroupChanged();
		// The members' profiles, which the krew's screens (member rows, chat names, the kred card) and parties (the
		// host's character) look up with SocialManager.GetFriend.
		SocialManager socialManager = GameManager.Instance.GetGtComponent<SocialManager>();
		if (joinedGroup != null && joinedGroup.Members != null && socialManager != null)
		{
			// Each profile is requested with no callback; GetFriendFromServer answers from its
			// cache when fresh and merges repeated requests for one id.
			foreach (SocialGroupMember member in joinedGroup.Members)
			{
				socialManager.GetFriendFromServer(member.FriendId, null);
			}
		}
		SocialGroupMember self = GetSelfMember();
		if (self != null)
		{
			// The event fires only on a real change: with currentXp 40 and a member entry of 55,
			// currentXp becomes 55 and "kred" is raised once, and a second change at 55 raises
			// nothing.
			if (self.groupXp != currentXp)
			{
				currentXp = self.groupXp;
				OnPlayerGroupXPChanged("kred", currentXp);
			}
			// A send that the receiver has collected no longer waits.
			pendingXpSends.RemoveWhere(id =>
			{
				SocialGroupMember member = GetGroupMember(id);
				// A member who has left the group also clears the entry.
				return member == null || !member.senders.Exists(s => s.senderId == LocalPlayerId);
			});
		}
		// Every group change rewrites the save data, so the saved krew follows the server.
		UpdateSaveData();
		if (xpUpdateCallback != null)
		{
			xpUpdateCallback();
		}
	}

	protected override List<object> GetFriendIds()
	{
		// Ids are boxed as objects for the base class; the list is empty when there is no
		// SocialManager.
		List<object> ids = new List<object>();
		SocialManager socialManager = GameManager.Instance.GetGtComponent<SocialManager>();
		if (socialManager != null)
		{
			foreach (Friend friend in socialManager.Friends)
			{
				ids.Add(friend.Id);
			}
		}
		return ids;
	}

	#endregion

	#region levels

	private void ParseGroupLevels()
	{
		// Clearing first makes a second parse replace the rows rather than append to them.
		groupLevels.Clear();
		if (groupLevelTable != null)
		{
			List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(groupLevelTable);
			foreach (List<string> row in rows)
			{
				// Short rows are skipped silently; rows whose numbers don't parse are logged and
				// skipped.
				if (row.Count < 3 || row[0].StartsWith("#"))
				{
					continue;
				}
				int level, cutoff, send;
				if (int.TryParse(row[0], out level) && int.TryParse(row[1], out cutoff) && int.TryParse(row[2], out send))
				{
					groupLevels.Add(new GroupLevel(level, cutoff, send));
				}
				else
				{
					gtLogger.LogWarning("groups", "Bad group level row: {0}", string.Join(",", row.ToArray()));
				}
			}
			// Sorted by cutoff, not by level number, because GetGroupLevel compares cutoffs.
			groupLevels.Sort((a, b) => a.XpCutoff.CompareTo(b.XpCutoff));
		}

		// Also reached when a table exists but gave no valid rows.
		if (groupLevels.Count == 0)
		{
			// Without a table: ten levels, each needing 1.5 times the xp of the one before.
			int cutoff = 100;
			for (int level = 1; level <= 10; level++)
			{
				groupLevels.Add(new GroupLevel(level, cutoff, 10 * level));
				// Each step adds 1.5 times the cutoff, truncated: 100, 250, 625, 1562, 3905 and
				// on; level 1 sends 10 xp and level 10 sends 100.
				cutoff = cutoff + (int)(cutoff * 1.5f);
			}
		}
	}

	/// <summary>
	/// The level that xp falls in: the first whose cutoff is above it (the last level past the
	/// table).
	/// </summary>
	public GroupLevel GetGroupLevel(int xp)
	{
		// Parses lazily when called before OnPostLoadInit; the fallback rows mean the list is
		// never empty after this.
		if (groupLevels.Count == 0)
		{
			ParseGroupLevels();
		}
		for (int i = 0; i < groupLevels.Count; i++)
		{
			// Strict less-than: with the fallback rows 99 xp is level 1 and 100 xp is level 2; xp
			// at or past the last cutoff gets the last level.
			if (xp < groupLevels[i].XpCutoff)
			{
				return groupLevels[i];
			}
		}
		return groupLevels[groupLevels.Count - 1];
	}

	/// <summary>
	/// The level before the one xp falls in (the first level at the bottom).
	/// </summary>
	public GroupLevel GetPreviousGroupLevel(int xp)
	{
		GroupLevel current = GetGroupLevel(xp);
		// IndexOf finds the same instance GetGroupLevel returned; at index 0 the first level is
		// returned again, so the bottom level is its own previous level.
		int index = groupLevels.IndexOf(current);
		return index > 0 ? groupLevels[index - 1] : groupLevels[0];
	}

	/// <summary>
	/// A new highest group level is stored, unlocks its items and is announced.
	/// </summary>
	public void CheckForGroupLevelUp(int xp)
	{
		VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
		if (varTable == null)
		{
			return;
		}
		int level = GetGroupLevel(xp).LevelIndex;
		// highest_group_level only ever rises here, so falling back and regaining a level
		// announces nothing.
		if (level <= varTable.GetValue("highest_group_level"))
		{
			return;
		}
		varTable.SetValue("highest_group_level", level);
		// Runs after the store, because CheckForUnlockedItems reads the new highest level from the
		// VariableTable.
		CheckForUnlockedItems();

		ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
		PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
		if (listManager != null && popupManager != null)
		{
			// Set before FillInString so the popup body can show the level.
			varTable.SetString("group_level", level.ToString());
			string title = listManager.GetRandomItem(gtHelpers.Hash("group_popup_text:group_level_up_title"));
			string body = varTable.FillInString(listManager.GetRandomItem(gtHelpers.Hash("group_popup_text:group_level_up")));
			popupManager.PopupSimple(title, body, "OK", null);
		}

		AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
		Player player = GameManager.Instance.GetGtComponent<Player>();
		if (analytics != null && player != null)
		{
			Dictionary<string, object> extraData = new Dictionary<string, object>();
			analytics.AddPlayerData(extraData);
			analytics.LogEvent("GROUP_LEVEL_UP", "SOCIAL", "GROUP_LEVEL_UP", level.ToString(), player.Data.CurrentLevel, level, extraData);
		}
	}

	/// <summary>
	/// Marks the selfie options and clothes that the highest group level unlocks as new.
	/// </summary>
	public void CheckForUnlockedItems()
	{
		VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
		// 0 without a VariableTable, which skips the clothes part below.
		int groupLevel = varTable != null ? varTable.GetValue("highest_group_level") : 0;

		SelfieCustDataSource selfieData = GameManager.Instance.GetGtComponent<SelfieCustDataSource>();
		if (selfieData != null)
		{
			// The selfie customizations are checked whatever groupLevel is.
			foreach (string id in selfieData.CheckForUnlockedCustomizations(true))
			{
				selfieData.SetCallouts(id);
			}
		}

		CustomizationEngine customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
		Player player = GameManager.Instance.GetGtComponent<Player>();
		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		if (customizationEngine != null && player != null && uiManager != null && groupLevel > 0)
		{
			foreach (KeyValuePair<string, List<StoreItem>> category in customizationEngine.GetStoreItems(player.Sex))
			{
				foreach (StoreItem item in category.Value)
				{
					// Only items of exactly this level get callouts, not every level up to it.
					if (item.GroupLevel == groupLevel)
					{
						uiManager.ActivateBreadCrumbCallouts("Customization", item.Name);
					}
				}
			}
		}
	}

	#endregion

	#region group xp

	public void SetXPUpdateCallback(Action callback)
	{
		xpUpdateCallback = callback;
	}

	/// <summary>
	/// Whether xp we sent to the member is still waiting to be collected.
	/// </summary>
	public bool XpIsWaitingForAccept(string friendId)
	{
		// The server's senders list on the member is checked first; pendingXpSends still marks a
		// send that a group refresh has not shown yet.
		SocialGroupMember member = GetGroupMember(friendId);
		if (member != null && member.senders.Exists(s => s.senderId == LocalPlayerId))
		{
			return true;
		}
		return pendingXpSends.Contains(friendId);
	}

	/// <summary>
	/// Whether another send to the member must still wait.
	/// </summary>
	public bool XpIsWaitingForCooldown(string friendId)
	{
		uint next;
		// A missing entry means no cooldown; with a stored time of 1000, a send at 999 still waits
		// and a send at 1000 does not.
		return nextSendXpTimes.TryGetValue(friendId, out next) && next > gtTime.SecondsSince1970();
	}

	/// <summary>
	/// Sends group xp to a member, who collects it later; the next send to them waits out the
	/// cooldown.
	/// </summary>
	public void SendGroupXp(string friendId, int amount, GroupCallback callback = null)
	{
		// Every refusal reports NotInGroup without a group and OnCooldown otherwise, including a
		// zero amount or a send still waiting to be collected.
		if (joinedGroup == null || amount <= 0 || XpIsWaitingForAccept(friendId) || XpIsWaitingForCooldown(friendId))
		{
			if (callback != null)
			{
				callback(joinedGroup, new GroupServerError(joinedGroup == null ? GroupServerErrorCode.NotInGroup : GroupServerErrorCode.OnCooldown));
			}
			return;
		}
		// Sender, group, receiver and amount all go in the path; no body is sent.
		SendGroupRequest("SendGroupXp", string.Format("/group_send_xp/{0}/{1}/{2}/{3}", LocalPlayerId, joinedGroup.Id, friendId, amount),
			pellaNo.Web.gtRequest.RequestMethod.Post, null,
			(responseDict, result, error) =>
			{
				if (error.IsOk)
				{
					// Recorded before ApplyGroupResult runs, so anything it calls back already
					// sees the send as pending and cooling down.
					pendingXpSends.Add(friendId);
					nextSendXpTimes[friendId] = gtTime.SecondsSince1970() + (uint)sendXpCooldownTime;
				}
				ApplyGroupResult(callback)(responseDict, result, error);
				// Failures get a popup; the xp callback runs only on success.
				if (!error.IsOk)
				{
					HandleServerError(error);
				}
				else if (xpUpdateCallback != null)
				{
					xpUpdateCallback();
				}
			});
	}

	/// <summary>
	/// Collects the xp a member sent us.
	/// </summary>
	public void AcceptGroupXp(string friendId, GroupCallback callback = null)
	{
		SocialGroupMember self = GetSelfMember();
		// The request is made only when our own senders list has an entry from friendId.
		GroupXpSender sender = self != null ? self.senders.Find(s => s.senderId == friendId) : null;
		if (joinedGroup == null || sender == null)
		{
			if (callback != null)
			{
				callback(joinedGroup, new GroupServerError(GroupServerErrorCode.InviteNotFound));
			}
			return;
		}
		SendGroupRequest("AcceptGroupXp", string.Format("/group_accept_xp/{0}/{1}/{2}", LocalPlayerId, joinedGroup.Id, friendId),
			pellaNo.Web.gtRequest.RequestMethod.Post, null,
			(responseDict, result, error) =>
			{
				if (error.IsOk)
				{
					Dictionary<string, object> groupDict = result as Dictionary<string, object>;
					if (groupDict == null || groupDict.Count == 0)
					{
						// The server only confirmed: apply the collect here.
						self.senders.Remove(sender);
						// For example, 120 xp and a sender entry of 30 gives 150; OnGroupChanged
						// then raises the kred event and saves.
						self.groupXp += sender.xpAmount;
						OnGroupChanged();
					}
					// Unlocks and level-up run before ApplyGroupResult, on whatever xp CurrentXp
					// holds at this point.
					CheckForUnlockedItems();
					CheckForGroupLevelUp(CurrentXp);
				}
				else
				{
					HandleServerError(error);
				}
				// Unlike in SendGroupXp, the error popup here comes before the callback.
				ApplyGroupResult(callback)(responseDict, result, error);
			});
	}

	/// <summary>
	/// Adds group xp earned by the player (a reward drop).
	/// </summary>
	public void IncreaseGroupXp(int amount, GroupCallback callback = null)
	{
		if (joinedGroup == null)
		{
			if (callback != null)
			{
				callback(null, new GroupServerError(GroupServerErrorCode.NotInGroup));
			}
			return;
		}
		SendGroupRequest("IncreaseGroupXp", string.Format("/group_inc_xp/{0}/{1}/{2}", LocalPlayerId, joinedGroup.Id, amount),
			pellaNo.Web.gtRequest.RequestMethod.Post, null,
			(responseDict, result, error) =>
			{
				if (error.IsOk)
				{
					Dictionary<string, object> groupDict = result as Dictionary<string, object>;
					SocialGroupMember self = GetSelfMember();
					// Same confirm-only rule as AcceptGroupXp: 200 xp plus a drop of 25 gives 225
					// locally. No level-up check runs here.
					if ((groupDict == null || groupDict.Count == 0) && self != null)
					{
						self.groupXp += amount;
						OnGroupChanged();
					}
				}
				// Failures reach the callback but show no popup here.
				ApplyGroupResult(callback)(responseDict, result, error);
			});
	}

	/// <summary>
	/// Sets the kred bar of the HUD to the player's group xp.
	/// </summary>
	public void UpdateKredBar()
	{
		// Raises the event even when the xp has not changed.
		OnPlayerGroupXPChanged("kred", CurrentXp);
	}

	#endregion

	#region group actions

	/// <summary>
	/// Joins the group; when the player is in another group they are asked first, and leave it.
	/// </summary>
	public void JoinOrConfirmLeaveGroup(string groupId, GroupCallback callback)
	{
		// Wraps the caller's callback: on success it advances the join_group quest goal, on
		// failure it shows the error popup, and in both cases it passes the result on.
		GroupCallback onJoined = (group, serverError) =>
		{
			if (serverError.IsOk)
			{
				QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
				if (questManager != null)
				{
					questManager.Data.GoalProgressCheck(gtHelpers.Hash("join_group"), 0);
				}
			}
			else
			{
				HandleServerError(serverError);
			}
			if (callback != null)
			{
				callback(group, serverError);
			}
		};

		if (joinedGroup == null)
		{
			JoinGroup(groupId, onJoined);
			return;
		}
		// Joining the krew the player is already in counts as a failure with AlreadyInGroup, so
		// its popup shows.
		if (joinedGroup.Id == groupId)
		{
			onJoined(joinedGroup, new GroupServerError(GroupServerErrorCode.AlreadyInGroup));
			return;
		}

		ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
		PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
		string title = listManager.GetRandomItem(gtHelpers.Hash("group_popup_text:leave_to_join_title"));
		string body = listManager.GetRandomItem(gtHelpers.Hash("group_popup_text:leave_to_join"));
		// Cancel passes null, so on cancel the caller's callback is never called.
		popupManager.PopupAlert(title, body, "ok", "cancel", (Alert popup) =>
		{
			// The old group is left only after OK; on success every party is ended before the new
			// group is joined.
			LeaveJoinedGroup((success, serverError) =>
			{
				if (success)
				{
					PartyManager partyManager = GameManager.Instance.GetGtComponent<PartyManager>();
					if (partyManager != null)
					{
						partyManager.EndAllParties();
					}
					JoinGroup(groupId, onJoined);
				}
				else
				{
					// A failed leave is reported with the group the player is still in.
					onJoined(joinedGroup, serverError);
				}
			});
		}, null);
	}

	public void OpenAssignLeaderPage()
	{
		// Acts on the first ContactsScreen in the scene; does nothing when none exists.
		ContactsScreen screen = UnityEngine.Object.FindObjectOfType<ContactsScreen>();
		if (screen != null)
		{
			screen.OpenAssignLeaderPage();
		}
	}

	public void OpenUnbanPlayerPage()
	{
		ContactsScreen screen = UnityEngine.Object.FindObjectOfType<ContactsScreen>();
		if (screen != null)
		{
			screen.OpenUnbanPlayerPage();
		}
	}

	/// <summary>
	/// Tells the group that the player bought a group giftbox, so every member gets one.
	/// </summary>
	public void SendGroupGiftbox(string giftboxId, int amount)
	{
		if (joinedGroup == null)
		{
			return;
		}
		// Giftbox id and count go in the body; failures are only logged, with no popup or
		// callback.
		Dictionary<string, object> body = new Dictionary<string, object>();
		body["giftbox"] = giftboxId;
		body["amount"] = amount;
		SendGroupRequest("SendGroupGiftbox", string.Format("/group_giftbox/{0}/{1}", LocalPlayerId, joinedGroup.Id),
			pellaNo.Web.gtRequest.RequestMethod.Post, body,
			(responseDict, result, error) =>
			{
				if (!error.IsOk)
				{
					gtLogger.LogError("groups", "SendGroupGiftbox failed: {0}", error);
				}
			});
	}

	/// <summary>
	/// Tells the player what went wrong; onClose runs when the popup is closed.
	/// </summary>
	public override void HandleServerError(GroupServerError serverError, SimplePopup.PopupDelegate onClose = null)
	{
		// Base handling runs for every error, including ok and null ones.
		base.HandleServerError(serverError, onClose);
		if (serverError == null || serverError.IsOk)
		{
			return;
		}
		ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
		PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
		if (listManager == null || popupManager == null)
		{
			return;
		}
		// The code name in lower case picks the list entries: NoConnection looks up
		// group_popup_error_text:noconnection_title and group_popup_error_text:noconnection.
		string key = serverError.ErrorCode.ToString().ToLowerInvariant();
		string title = listManager.GetRandomItem(gtHelpers.Hash("group_popup_error_text:" + key + "_title"));
		string body = listManager.GetRandomItem(gtHelpers.Hash("group_popup_error_text:" + key));
		// Missing list text falls back to fixed English strings.
		if (string.IsNullOrEmpty(title))
		{
			title = "Oops!";
		}
		if (string.IsNullOrEmpty(body))
		{
			body = serverError.ErrorCode == GroupServerErrorCode.NoConnection
				? "Could not reach the server. Please try again later."
				: "Something went wrong with your krew. Please try again later.";
		}
		popupManager.PopupSimple(title, body, "OK", onClose);
	}

	public override void StartGroup(string name, string slogan, bool isPrivate, GroupCallback callback)
	{
		// The settings-edit cooldown starts only when the server accepted the new group.
		base.StartGroup(name, slogan, isPrivate, (group, serverError) =>
		{
			if (serverError.IsOk)
			{
				MarkSettingsEdited();
			}
			if (callback != null)
			{
				callback(group, serverError);
			}
		});
	}

	protected override void OnSettingsEdited()
	{
		base.OnSettingsEdited();
		MarkSettingsEdited();
	}

	/// <summary>
	/// Starts the cooldown before the group's name, slogan or privacy can be edited again.
	/// </summary>
	public void MarkSettingsEdited()
	{
		VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
		if (varTable != null)
		{
			// Stored as Unix seconds cast to int in the VariableTable.
			varTable.SetValue("last_group_edit_time", (int)gtTime.SecondsSince1970());
		}
	}

	#endregion

	#region save data

	/// <summary>
	/// Keeps only times still ahead of now, written as long, so expired cooldowns are dropped at
	/// each save.
	/// </summary>
	private static Dictionary<string, object> TimesToSave(Dictionary<string, uint> times)
	{
		Dictionary<string, object> result = new Dictionary<string, object>();
		uint now = gtTime.SecondsSince1970();
		foreach (KeyValuePair<string, uint> kvp in times)
		{
			if (kvp.Value > now)
			{
				result[kvp.Key] = (long)kvp.Value;
			}
		}
		return result;
	}

	/// <summary>
	/// A missing or non-dictionary entry gives an empty map; each value goes through
	/// Convert.ToUInt32.
	/// </summary>
	private static Dictionary<string, uint> TimesFromSave(Dictionary<string, object> loaded, string key)
	{
		Dictionary<string, uint> result = new Dictionary<string, uint>();
		Dictionary<string, object> times = loaded.ContainsKey(key) ? loaded[key] as Dictionary<string, object> : null;
		if (times != null)
		{
			foreach (KeyValuePair<string, object> kvp in times)
			{
				result[kvp.Key] = Convert.ToUInt32(kvp.Value);
			}
		}
		return result;
	}

	private void UpdateSaveData()
	{
		if (saveData == null)
		{
			return;
		}
		// Without a group, an empty dictionary is saved in its place.
		object group = null;
		if (joinedGroup != null)
		{
			Dictionary<string, object> groupDict = GroupToDictionary(joinedGroup);
			// groupInvites is saved under "requests" next to the group's own fields.
			groupDict["requests"] = new List<object>(groupInvites.ConvertAll(id => (object)id));
			group = groupDict;
		}
		else
		{
			group = new Dictionary<string, object>();
		}
		List<object> pending = new List<object>();
		foreach (string id in pendingXpSends)
		{
			pending.Add(id);
		}
		saveData.UpdateInSave(GroupKey, group, true);
		saveData.UpdateInSave(InviteTimesKey, TimesToSave(nextInviteTimes), true);
		saveData.UpdateInSave(RequestTimesKey, TimesToSave(nextRequestTimes), true);
		saveData.UpdateInSave(SendXpTimesKey, TimesToSave(nextSendXpTimes), true);
		saveData.UpdateInSave(PendingSendsKey, pending, true);
		// CurrentXp prefers the member entry, so while in a group the saved xp follows the server.
		saveData.UpdateInSave(CurrentXpKey, CurrentXp, true);
	}

	private void LoadSavedData(Dictionary<string, object> loaded)
	{
		// Data without META is logged and ignored; a version mismatch is ignored silently, and
		// both leave the defaults.
		if (!loaded.ContainsKey("META"))
		{
			gtLogger.LogError("Saving", "GroupManager.LoadSavedData() was handed data with no {0} key!", "META");
			return;
		}
		SaveMetaData meta = new SaveMetaData((Dictionary<string, object>)loaded["META"]);
		if (meta.Version != currentSaveVersion)
		{
			return;
		}
		nextInviteTimes = TimesFromSave(loaded, InviteTimesKey);
		nextRequestTimes = TimesFromSave(loaded, RequestTimesKey);
		nextSendXpTimes = TimesFromSave(loaded, SendXpTimesKey);
		// Ids are read back as strings, whatever type the save held.
		pendingXpSends = new HashSet<string>();
		foreach (object id in ReadList(loaded, PendingSendsKey))
		{
			pendingXpSends.Add(Convert.ToString(id));
		}
		currentXp = ReadInt(loaded, CurrentXpKey);
		// The group is applied last; a missing key passes null.
		ApplyGroupDictionary(loaded.ContainsKey(GroupKey) ? loaded[GroupKey] as Dictionary<string, object> : null);
	}

	/// <summary>
	/// Called by SaveGameManager with the bucket to save into; refreshes the data first so the save
	/// is current, and returns whether it was handed on.
	/// </summary>
	private bool OnSaveTriggered(string bucket)
	{
		if (saveData != null)
		{
			UpdateSaveData();
			// Dirty is read before DoFinalize and passed along with the registration.
			bool wasDirty = saveData.Dirty;
			if (saveData.DoFinalize())
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, wasDirty);
				return true;
			}
		}
		gtLogger.LogWarning(saveDataId, "Failed to finalize save data!");
		return false;
	}

	#endregion
}
