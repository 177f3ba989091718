/*
 * Mirrors the player's group from the game server and sends every group change as an HTTP request.
 * Each public request method builds an endpoint from LocalPlayerId and the group id, then goes
 * through SendGroupRequest, HandleResponse and GetServerError. The outcome goes to an adapter:
 * ApplyGroupResult and UpdateCurrentGroup turn a returned group dictionary into JoinedGroup, and
 * ListResult turns a returned list into gtSocialGroupData. joinedGroup and groupInvites are the
 * shared state, and within this class SetJoinedGroup is the one place that replaces the group,
 * always calling OnGroupChanged and then OnGroupUpdatedEvent. ParseGroup and GroupToDictionary
 * convert between the dictionary form and gtSocialGroup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using pellaNo;
using pellaNo.Objects;
using pellaNo.Web;
using UnityEngine;

/// <summary>
/// Keeps the group (krew) the player belongs to, its members, invitations and bans, and talks to
/// the game server's group endpoints. Every request answers through a callback with the updated
/// group and a GroupServerError; a successful answer that carries a group replaces JoinedGroup and
/// raises OnGroupUpdatedEvent.
/// </summary>
public class gtGroupManager : gtComponent
{
	/// <summary>
	/// Outcome of a group request: NoError (also Ok / NONE), a server code 13000-13011, or a
	/// failure to reach the server.
	/// </summary>
	public enum GroupServerErrorCode
	{
		NoError = 0,
		/// <summary>
		/// Ok and NONE share the value 0 with NoError, so comparisons and IsOk treat all three
		/// alike, but Enum.ToString of that value may print any of the three names.
		/// </summary>
		Ok = NoError,
		NONE = NoError,
		/// <summary>
		/// InternalException through InvalidName must stay consecutive and in the server's order,
		/// because GetServerError computes them as 13000 + (value - 1); reordering or inserting
		/// here changes the mapping.
		/// </summary>
		InternalException = 1,
		GroupNotFound = 2,
		GroupIsFull = 3,
		LeaderActionOnly = 4,
		AlreadyInGroup = 5,
		NotInGroup = 6,
		NameTaken = 7,
		PlayerBanned = 8,
		InviteNotFound = 9,
		OnCooldown = 10,
		GroupIsPrivate = 11,
		InvalidName = 12,
		/// <summary>
		/// These two are never taken from a server code: NoConnection comes from a missing response
		/// or a status of 0 or less, and Unknown from an unmapped code or a body that is not a JSON
		/// object.
		/// </summary>
		NoConnection = 13,
		Unknown = 14
	}

	/// <summary>
	/// The names some callers use for the error codes.
	/// </summary>
	public static class GroupError
	{
		public const GroupServerErrorCode NoError = GroupServerErrorCode.NoError;
	}

	public static class ErrorCode
	{
		public const GroupServerErrorCode NONE = GroupServerErrorCode.NoError;
	}

	/// <summary>
	/// ServerCode is the raw error code of the response, or 0 when it carried none; a null message
	/// is stored as an empty string, so Message is never null.
	/// </summary>
	public class GroupServerError
	{
		public GroupServerErrorCode ErrorCode;
		public int ServerCode;
		public string Message;

		public GroupServerError(GroupServerErrorCode errorCode, int serverCode = 0, string message = "")
		{
			ErrorCode = errorCode;
			ServerCode = serverCode;
			Message = message ?? string.Empty;
		}

		/// <summary>
		/// Only the code decides success; ServerCode and Message are not looked at.
		/// </summary>
		public bool IsOk
		{
			get { return ErrorCode == GroupServerErrorCode.NoError; }
		}

		public override string ToString()
		{
			// Example: NameTaken with server code 13006 and message "x" prints "NameTaken (13006)
			// x".
			return string.Format("{0} ({1}) {2}", ErrorCode, ServerCode, Message);
		}
	}

	/// <summary>
	/// One row of the group level table: level LevelIndex is reached below XpCutoff xp (the next
	/// level starts at the cutoff); XpSendAmount is what a member may send to another at that
	/// level.
	/// </summary>
	public class GroupLevel
	{
		public int LevelIndex;
		public int XpCutoff;
		public int XpSendAmount;

		public GroupLevel(int levelIndex, int xpCutoff, int xpSendAmount)
		{
			LevelIndex = levelIndex;
			XpCutoff = xpCutoff;
			XpSendAmount = xpSendAmount;
		}

		/// <summary>
		/// Prints the level number alone, so a row with LevelIndex 3 shows as "3".
		/// </summary>
		public override string ToString()
		{
			return LevelIndex.ToString();
		}
	}

	/// <summary>
	/// Every group request hands this the value of joinedGroup after the answer is applied, so a
	/// failed request passes the unchanged earlier group, or null.
	/// </summary>
	public delegate void GroupCallback(gtSocialGroup group, GroupServerError serverError);
	/// <summary>
	/// success always equals serverError.IsOk where this class calls it, except for the local
	/// NotInGroup failure, which also passes false.
	/// </summary>
	public delegate void SuccessCallback(bool success, GroupServerError serverError);
	public delegate void GroupListCallback(List<gtSocialGroupData> groups);

	/// <summary>
	/// Starting with an empty handler lets SetJoinedGroup raise the event without a null check even
	/// when nobody has subscribed.
	/// </summary>
	public event Action OnGroupUpdatedEvent = delegate { };

	/// <summary>
	/// Server group error codes start here; GetServerError subtracts it to find the enum value.
	/// </summary>
	private const int ServerErrorBase = 13000;

	private const string SaltGroup = "SALT_GROUP_PLACEHOLDER";

	/// <summary>
	/// Replaced only through SetJoinedGroup in this class, so every change raises
	/// OnGroupUpdatedEvent.
	/// </summary>
	protected gtSocialGroup joinedGroup;

	/// <summary>
	/// Ids of the players who asked to join the joined group (the leader answers them).
	/// </summary>
	protected List<string> groupInvites = new List<string>();

	/// <summary>
	/// Returns the live list, not a copy. ApplyGroupDictionary swaps in a new list object, so a
	/// reference taken earlier keeps the old ids, while clearing the group empties the current list
	/// in place.
	/// </summary>
	public List<string> GroupInvites
	{
		get { return groupInvites; }
	}

	public gtSocialGroup JoinedGroup
	{
		get { return joinedGroup; }
	}

	/// <summary>
	/// Empty when there is no GameManager or no gtPlayer component; the endpoints are then built
	/// with an empty player segment, such as "/group_by_player/".
	/// </summary>
	protected virtual string LocalPlayerId
	{
		get
		{
			gtPlayer player = GameManager.Instance != null ? GameManager.Instance.GetGtComponent<gtPlayer>() : null;
			return player != null ? player.PlayerId : string.Empty;
		}
	}

	/// <summary>
	/// Drops the joined group locally (the server is not told).
	/// </summary>
	public virtual void ClearGroup()
	{
		// Also empties GroupInvites and raises OnGroupUpdatedEvent through SetJoinedGroup.
		SetJoinedGroup(null);
	}

	/// <summary>
	/// Takes the group (and its pending join requests) from a server or save dictionary; null or
	/// empty means no group.
	/// </summary>
	protected void ApplyGroupDictionary(Dictionary<string, object> groupDict)
	{
		// A fresh list first, so the previous group's requests never carry over, and a dictionary
		// without "requests" leaves none.
		groupInvites = new List<string>();
		if (groupDict == null || groupDict.Count == 0)
		{
			SetJoinedGroup(null);
			return;
		}
		// Ids are turned into strings (a number 42 becomes "42"); null entries and duplicates are
		// skipped.
		foreach (object id in ReadList(groupDict, "requests"))
		{
			if (id != null && !groupInvites.Contains(Convert.ToString(id)))
			{
				groupInvites.Add(Convert.ToString(id));
			}
		}
		// The requests are filled before the group is set, so OnGroupChanged and the event already
		// see the new GroupInvites.
		SetJoinedGroup(ParseGroup(groupDict));
	}

	protected void SetJoinedGroup(gtSocialGroup group)
	{
		// The list is cleared only for null; for a real group the caller must fill groupInvites
		// beforehand, as ApplyGroupDictionary does.
		if (group == null)
		{
			groupInvites.Clear();
		}
		// The field is set first so OnGroupChanged overrides and event handlers read the new
		// JoinedGroup; the hook runs before the event.
		joinedGroup = group;
		OnGroupChanged();
		OnGroupUpdatedEvent();
	}

	/// <summary>
	/// Called whenever the joined group is replaced, before OnGroupUpdatedEvent.
	/// </summary>
	protected virtual void OnGroupChanged()
	{
	}

	/// <summary>
	/// Gives null when there is no group, no member list, an empty id or no match; ids are compared
	/// with exact, case-sensitive string equality.
	/// </summary>
	public SocialGroupMember GetGroupMember(string friendId)
	{
		if (joinedGroup == null || joinedGroup.Members == null || string.IsNullOrEmpty(friendId))
		{
			return null;
		}
		return joinedGroup.Members.Find(m => m.FriendId == friendId);
	}

	public SocialGroupMember GetSelfMember()
	{
		// Null whenever LocalPlayerId is empty, since GetGroupMember rejects an empty id.
		return GetGroupMember(LocalPlayerId);
	}

	/// <summary>
	/// Whether the group has an open invitation for the player that can be withdrawn.
	/// </summary>
	public bool CanCancelInviteByID(string playerId)
	{
		if (joinedGroup == null || joinedGroup.Invitations == null)
		{
			return false;
		}
		// Only the presence of a matching invitation is checked, not who sent it or whether the
		// local player leads the group.
		return joinedGroup.Invitations.Exists(i => i.playerId == playerId);
	}

	#region requests

	/// <summary>
	/// Sends one group request. The answer's "result" is handed on: as a group when it holds one,
	/// else as the raw dictionary (for lists).
	/// </summary>
	protected void SendGroupRequest(string name, string endpoint, gtRequest.RequestMethod method, Dictionary<string, object> body,
		Action<Dictionary<string, object>, object, GroupServerError> onResult)
	{
		gtRequest request = gtRequest.GetRequestGameObject(name);
		request.Init(-1, true, true);
		request.SetEndpoint(endpoint, true);
		request.Method = method;
		if (body != null)
		{
			// Only requests with a body get one; GET requests pass null and send no body.
			request.BodyData = Json.Serialize(body, false);
		}
		// The handler captures name and onResult, so each request answers its own callback and
		// logs under its own name.
		request.CallOnComplete += (gtResponse response) => HandleResponse(name, response, onResult);
		gtErrorCode sent = request.Send(SaltGroup);
		// A failed Send is only logged; this method never calls onResult itself, so the caller
		// hears back only through CallOnComplete.
		if (sent != gtErrorCode.Success)
		{
			gtLogger.LogWarning("groups", "{0} could not be sent: {1}", name, sent);
		}
	}

	private void HandleResponse(string name, gtResponse response, Action<Dictionary<string, object>, object, GroupServerError> onResult)
	{
		// The status is checked first, and the body is parsed only on success; on failure the raw
		// response text ends up in the error's Message instead.
		GroupServerError error = GetServerError(response);
		Dictionary<string, object> responseDict = null;
		object result = null;
		if (error.IsOk)
		{
			// The body must be a JSON object; an array or bare value gives null here and turns the
			// answer into Unknown with the message "bad response".
			responseDict = Json.Deserialize(response.ResponseString) as Dictionary<string, object>;
			if (responseDict == null)
			{
				gtLogger.LogError("groups", "{0}: failed to parse json: {1}", name, response.ResponseString);
				error = new GroupServerError(GroupServerErrorCode.Unknown, 0, "bad response");
			}
			else if (responseDict.ContainsKey("result"))
			{
				result = responseDict["result"];
			}
		}
		else
		{
			gtLogger.LogWarning("groups", "{0} failed: {1}", name, error);
		}

		// Called for every outcome; on failure responseDict and result are both null.
		if (onResult != null)
		{
			onResult(responseDict, result, error);
		}
	}

	/// <summary>
	/// Checked in order: no response gives NoConnection, exactly 200 gives NoError, a status of 0
	/// or less gives NoConnection, and any other status, 201 included, is read as a server error.
	/// </summary>
	protected GroupServerError GetServerError(gtResponse response)
	{
		if (response == null)
		{
			return new GroupServerError(GroupServerErrorCode.NoConnection, 0, "no response");
		}
		if (response.StatusCode == 200)
		{
			return new GroupServerError(GroupServerErrorCode.NoError);
		}
		if (response.StatusCode <= 0)
		{
			return new GroupServerError(GroupServerErrorCode.NoConnection, 0, response.ResponseString);
		}
		GroupServerErrorCode code = GroupServerErrorCode.Unknown;
		int serverCode = 0;
		// Without an error object the answer stays Unknown with ServerCode 0.
		if (response.Error != null)
		{
			serverCode = response.Error.ErrorCode;
			int offset = serverCode - ServerErrorBase;
			// Server codes 13000-13011 map in order onto InternalException..InvalidName.
			if (offset >= 0 && offset <= (int)GroupServerErrorCode.InvalidName - (int)GroupServerErrorCode.InternalException)
			{
				// Example: 13003 gives offset 3, and 3 + 1 = 4 is LeaderActionOnly; 13012 gives
				// offset 12, above 11, so the code stays Unknown while ServerCode keeps 13012.
				code = (GroupServerErrorCode)(offset + (int)GroupServerErrorCode.InternalException);
			}
		}
		return new GroupServerError(code, serverCode, response.ResponseString);
	}

	/// <summary>
	/// The standard answer of a request that changes the joined group: on success the returned group
	/// replaces the joined one (a "left" group or an empty result leaves none).
	/// </summary>
	protected Action<Dictionary<string, object>, object, GroupServerError> ApplyGroupResult(GroupCallback callback)
	{
		// Also used by SendGroupSetting, wrapped so OnSettingsEdited runs first.
		return (responseDict, result, error) =>
		{
			if (error.IsOk)
			{
				Dictionary<string, object> groupDict = result as Dictionary<string, object>;
				// Only a non-empty dictionary replaces the group; an empty dictionary, a missing
				// result or a value of another type leaves joinedGroup as it was.
				if (groupDict != null && groupDict.Count > 0)
				{
					ApplyGroupDictionary(groupDict);
				}
			}
			if (callback != null)
			{
				// The callback always gets the group as it stands now, the earlier one when the
				// request failed.
				callback(joinedGroup, error);
			}
		};
	}

	public void UpdateCurrentGroup(GroupCallback callback = null)
	{
		// Unlike ApplyGroupResult, a successful answer with an empty or missing result clears the
		// joined group, because ApplyGroupDictionary treats null or empty as no group; on failure
		// the group is kept.
		SendGroupRequest("GetPlayerGroup", string.Format("/group_by_player/{0}", LocalPlayerId), gtRequest.RequestMethod.Get, null,
			(responseDict, result, error) =>
			{
				if (error.IsOk)
				{
					Dictionary<string, object> groupDict = result as Dictionary<string, object>;
					ApplyGroupDictionary(groupDict);
				}
				if (callback != null)
				{
					callback(joinedGroup, error);
				}
			});
	}

	public virtual void StartGroup(string name, string slogan, bool isPrivate, GroupCallback callback)
	{
		Dictionary<string, object> body = new Dictionary<string, object>();
		body["name"] = name;
		// A null slogan is sent as an empty string; the name is sent as given.
		body["slogan"] = slogan ?? string.Empty;
		body["private"] = isPrivate;
		SendGroupRequest("StartGroup", string.Format("/group_create/{0}", LocalPlayerId), gtRequest.RequestMethod.Post, body, ApplyGroupResult(callback));
	}

	public void JoinGroup(string groupId, GroupCallback callback)
	{
		// The group id is the path segment after the player id; the answer's group becomes
		// JoinedGroup through ApplyGroupResult.
		SendGroupRequest("JoinGroup", string.Format("/group_join/{0}/{1}", LocalPlayerId, groupId), gtRequest.RequestMethod.Post, null, ApplyGroupResult(callback));
	}

	public void JoinRandomGroup(GroupCallback callback)
	{
		SendGroupRequest("JoinRandomGroup", string.Format("/group_join_random/{0}", LocalPlayerId), gtRequest.RequestMethod.Post, null, ApplyGroupResult(callback));
	}

	public void LeaveJoinedGroup(SuccessCallback callback = null)
	{
		// Without a joined group nothing is sent and the callback gets false with NotInGroup at
		// once.
		if (joinedGroup == null)
		{
			if (callback != null)
			{
				callback(false, new GroupServerError(GroupServerErrorCode.NotInGroup));
			}
			return;
		}
		SendGroupRequest("LeaveGroup", string.Format("/group_leave/{0}/{1}", LocalPlayerId, joinedGroup.Id), gtRequest.RequestMethod.Post, null,
			(responseDict, result, error) =>
			{
				if (error.IsOk)
				{
					// On success the group is dropped locally whatever the answer's result holds.
					SetJoinedGroup(null);
				}
				if (callback != null)
				{
					callback(error.IsOk, error);
				}
			});
	}

	public void SendGroupInvite(string playerId, GroupCallback callback)
	{
		SendGroupChange("SendGroupInvite", "group_invite", playerId, callback);
	}

	/// <summary>
	/// Withdraws an invitation the group sent, or (isJoinRequest) declines a player's request to
	/// join the group groupId.
	/// </summary>
	public void CancelGroupInvite(string playerId, GroupCallback callback, bool isJoinRequest = false, string groupId = null)
	{
		// An explicit groupId wins, then the joined group's id, else an empty segment; unlike
		// SendGroupChange this sends even when no group is joined.
		string group = !string.IsNullOrEmpty(groupId) ? groupId : (joinedGroup != null ? joinedGroup.Id : string.Empty);
		// Both routes share the shape /route/self/group/player; isJoinRequest only picks which
		// one.
		string endpoint = isJoinRequest
			? string.Format("/group_decline_request/{0}/{1}/{2}", LocalPlayerId, group, playerId)
			: string.Format("/group_cancel_invite/{0}/{1}/{2}", LocalPlayerId, group, playerId);
		SendGroupRequest("CancelGroupInvite", endpoint, gtRequest.RequestMethod.Post, null, ApplyGroupResult(callback));
	}

	/// <summary>
	/// Asks to join a private group; the leader sees the request.
	/// </summary>
	public void RequestGroupInvite(string groupId, SuccessCallback callback)
	{
		// The answer's result is not applied to the joined group; success is just error.IsOk.
		SendGroupRequest("RequestGroupInvite", string.Format("/group_request_invite/{0}/{1}", LocalPlayerId, groupId), gtRequest.RequestMethod.Post, null,
			(responseDict, result, error) =>
			{
				if (callback != null)
				{
					callback(error.IsOk, error);
				}
			});
	}

	public void KickGroupMember(string playerId, GroupCallback callback)
	{
		SendGroupChange("KickGroupMember", "group_kick", playerId, callback);
	}

	public void BanPlayerFromGroup(string playerId, GroupCallback callback)
	{
		SendGroupChange("BanPlayerFromGroup", "group_ban", playerId, callback);
	}

	public void UnbanPlayerFromGroup(string playerId, GroupCallback callback = null)
	{
		SendGroupChange("UnbanPlayerFromGroup", "group_unban", playerId, callback);
	}

	public void SetGroupLeader(string playerId, GroupCallback callback)
	{
		SendGroupChange("SetGroupLeader", "group_set_leader", playerId, callback);
	}

	/// <summary>
	/// Shared by invite, kick, ban, unban and set leader, giving paths such as
	/// /group_kick/self/group/player, with the returned group applied through ApplyGroupResult.
	/// </summary>
	private void SendGroupChange(string name, string route, string playerId, GroupCallback callback)
	{
		if (joinedGroup == null)
		{
			// Nothing is sent without a joined group; the callback gets null and NotInGroup.
			if (callback != null)
			{
				callback(null, new GroupServerError(GroupServerErrorCode.NotInGroup));
			}
			return;
		}
		SendGroupRequest(name, string.Format("/{0}/{1}/{2}/{3}", route, LocalPlayerId, joinedGroup.Id, playerId), gtRequest.RequestMethod.Post, null, ApplyGroupResult(callback));
	}

	public void RenameGroup(string name, GroupCallback callback)
	{
		SendGroupSetting("RenameGroup", "name", name, callback);
	}

	public void SetGroupSlogan(string slogan, GroupCallback callback)
	{
		SendGroupSetting("SetGroupSlogan", "slogan", slogan ?? string.Empty, callback);
	}

	public void SetGroupPrivacy(bool isPrivate, GroupCallback callback)
	{
		SendGroupSetting("SetGroupPrivacy", "private", isPrivate, callback);
	}

	/// <summary>
	/// The body holds one setting, for example {"private": true}, and needs a joined group like
	/// SendGroupChange.
	/// </summary>
	private void SendGroupSetting(string name, string key, object value, GroupCallback callback)
	{
		if (joinedGroup == null)
		{
			if (callback != null)
			{
				callback(null, new GroupServerError(GroupServerErrorCode.NotInGroup));
			}
			return;
		}
		Dictionary<string, object> body = new Dictionary<string, object>();
		body[key] = value;
		// Order of work on success: OnSettingsEdited first, while JoinedGroup is still the old
		// group, then the returned group is applied, OnGroupChanged and the event run, and the
		// callback comes last.
		Action<Dictionary<string, object>, object, GroupServerError> apply = ApplyGroupResult(callback);
		SendGroupRequest(name, string.Format("/group_settings/{0}/{1}", LocalPlayerId, joinedGroup.Id), gtRequest.RequestMethod.Post, body,
			(responseDict, result, error) =>
			{
				if (error.IsOk)
				{
					OnSettingsEdited();
				}
				apply(responseDict, result, error);
			});
	}

	/// <summary>
	/// Called when a change of the group's name, slogan or privacy went through.
	/// </summary>
	protected virtual void OnSettingsEdited()
	{
	}

	public void SearchGroups(string text, Action<List<gtSocialGroupData>> callback)
	{
		// A null text is sent as empty, and the text is escaped for the query, so "red krew"
		// becomes "red%20krew".
		SendGroupRequest("SearchGroups", string.Format("/group_search/{0}?name={1}", LocalPlayerId, Uri.EscapeDataString(text ?? string.Empty)), gtRequest.RequestMethod.Get, null,
			ListResult(callback));
	}

	public void GetRandomGroups(int count, Action<List<gtSocialGroupData>> callback)
	{
		SendGroupRequest("GetRandomGroups", string.Format("/group_random/{0}?count={1}", LocalPlayerId, count), gtRequest.RequestMethod.Get, null,
			ListResult(callback));
	}

	/// <summary>
	/// The groups that the player's friends are in.
	/// </summary>
	public void GetFriendGroups(Action<List<gtSocialGroupData>> callback)
	{
		Dictionary<string, object> body = new Dictionary<string, object>();
		// The base GetFriendIds gives an empty list, so without an override the body is
		// {"friends": []}.
		body["friends"] = GetFriendIds();
		SendGroupRequest("GetFriendGroups", string.Format("/group_friends/{0}", LocalPlayerId), gtRequest.RequestMethod.Post, body,
			ListResult(callback));
	}

	protected virtual List<object> GetFriendIds()
	{
		return new List<object>();
	}

	/// <summary>
	/// The callback gets null on failure and a list, possibly empty, on success; entries that are
	/// not dictionaries are skipped.
	/// </summary>
	private Action<Dictionary<string, object>, object, GroupServerError> ListResult(Action<List<gtSocialGroupData>> callback)
	{
		return (responseDict, result, error) =>
		{
			List<gtSocialGroupData> groups = null;
			if (error.IsOk)
			{
				groups = new List<gtSocialGroupData>();
				IEnumerable list = result as IEnumerable;
				// A string also counts as IEnumerable (of chars), so it is excluded here and gives
				// an empty list.
				if (list != null && !(result is string))
				{
					foreach (object entry in list)
					{
						Dictionary<string, object> dict = entry as Dictionary<string, object>;
						if (dict != null)
						{
							groups.Add(ParseGroupData(dict));
						}
					}
				}
			}
			else
			{
				// Only the list requests send failures to HandleServerError; the group requests
				// leave failures to their callbacks.
				HandleServerError(error);
			}
			if (callback != null)
			{
				callback(groups);
			}
		};
	}

	/// <summary>
	/// Reports a failed request to the player; the base only logs it.
	/// </summary>
	public virtual void HandleServerError(GroupServerError serverError, SimplePopup.PopupDelegate onClose = null)
	{
		gtLogger.LogWarning("groups", "Group server error: {0}", serverError);
	}

	#endregion

	#region parsing

	protected static string ReadString(Dictionary<string, object> dict, string key)
	{
		object value;
		// A missing key or null value gives an empty string; other values go through
		// Convert.ToString, so 5 becomes "5".
		return dict.TryGetValue(key, out value) && value != null ? Convert.ToString(value) : string.Empty;
	}

	protected static int ReadInt(Dictionary<string, object> dict, string key)
	{
		object value;
		if (dict.TryGetValue(key, out value) && value != null)
		{
			try
			{
				// MiniJSON numbers arrive as long or double: 2.5 rounds to even (2), and a value
				// outside the int range throws OverflowException, which ends in the fallback 0
				// below.
				return Convert.ToInt32(value);
			}
			catch (Exception)
			{
				gtLogger.LogWarning("groups", "{0} is not a number: {1}", key, value);
			}
		}
		return 0;
	}

	protected static bool ReadBool(Dictionary<string, object> dict, string key)
	{
		object value;
		if (dict.TryGetValue(key, out value) && value != null)
		{
			if (value is bool)
			{
				return (bool)value;
			}
			// Non-bool values count as true only as "1" or "true" in any case, so a number 1 gives
			// true, while 2 or "yes" give false.
			string text = Convert.ToString(value);
			return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
		}
		return false;
	}

	protected static IEnumerable ReadList(Dictionary<string, object> dict, string key)
	{
		object value;
		// Missing keys, non-lists and strings all give a new empty list, so callers can loop
		// without checks.
		if (dict.TryGetValue(key, out value) && value is IEnumerable && !(value is string))
		{
			return (IEnumerable)value;
		}
		return new List<object>();
	}

	public static gtSocialGroupData ParseGroupData(Dictionary<string, object> dict)
	{
		// Missing keys leave empty strings and false, never null.
		gtSocialGroupData data = new gtSocialGroupData();
		data.Id = ReadString(dict, "group_id");
		data.Name = ReadString(dict, "name");
		data.Slogan = ReadString(dict, "slogan");
		data.LeaderId = ReadString(dict, "leader_id");
		data.isPrivate = ReadBool(dict, "private");
		return data;
	}

	/// <summary>
	/// Builds a group from the server's (or the save's) dictionary; the leader is put first among
	/// the members.
	/// </summary>
	public static gtSocialGroup ParseGroup(Dictionary<string, object> dict)
	{
		gtSocialGroup group = new gtSocialGroup();
		gtSocialGroupData data = ParseGroupData(dict);
		group.Id = data.Id;
		group.Name = data.Name;
		group.Slogan = data.Slogan;
		group.LeaderId = data.LeaderId;
		group.isPrivate = data.isPrivate;
		// Missing or non-numeric values read as 0.
		group.MaxMembers = ReadInt(dict, "max_members");
		group.GigsCompleted = ReadInt(dict, "gigs_completed");
		group.kickCooldown = ReadInt(dict, "kick_cooldown");

		group.Members = new List<SocialGroupMember>();
		foreach (object entry in ReadList(dict, "members"))
		{
			Dictionary<string, object> m = entry as Dictionary<string, object>;
			if (m == null)
			{
				continue;
			}
			SocialGroupMember member = new SocialGroupMember();
			member.FriendId = ReadString(m, "id");
			member.JoinedTime = ReadInt(m, "joined");
			member.groupXp = ReadInt(m, "xp");
			foreach (object s in ReadList(m, "senders"))
			{
				Dictionary<string, object> sd = s as Dictionary<string, object>;
				if (sd != null)
				{
					// Negative times are raised to 0 before the uint cast, so -5 becomes 0 instead
					// of wrapping to a huge number.
					member.senders.Add(new GroupXpSender(ReadString(sd, "id"), ReadInt(sd, "amount"), (uint)Math.Max(0, ReadInt(sd, "time"))));
				}
			}
			group.Members.Add(member);
		}
		// Moves the leader to the front and keeps the others' order, e.g. [a, b, L, c] becomes [L,
		// a, b, c]; an index of 0 or -1 (leader not among members) changes nothing.
		int leaderIndex = group.Members.FindIndex(m => m.FriendId == group.LeaderId);
		if (leaderIndex > 0)
		{
			SocialGroupMember leader = group.Members[leaderIndex];
			group.Members.RemoveAt(leaderIndex);
			group.Members.Insert(0, leader);
		}

		group.Invitations = new List<SocialGroupInvite>();
		foreach (object entry in ReadList(dict, "invitations"))
		{
			Dictionary<string, object> i = entry as Dictionary<string, object>;
			if (i != null)
			{
				SocialGroupInvite invite = new SocialGroupInvite();
				invite.playerId = ReadString(i, "id");
				invite.Timestamp = ReadInt(i, "time");
				group.Invitations.Add(invite);
			}
		}

		group.bannedPlayers = new List<string>();
		foreach (object entry in ReadList(dict, "banned"))
		{
			if (entry != null)
			{
				// Ids are kept as strings; null entries are dropped.
				group.bannedPlayers.Add(Convert.ToString(entry));
			}
		}

		group.kickedPlayers = new List<KickedGroupMember>();
		foreach (object entry in ReadList(dict, "kicked"))
		{
			Dictionary<string, object> k = entry as Dictionary<string, object>;
			if (k != null)
			{
				KickedGroupMember kicked = new KickedGroupMember();
				kicked.FriendId = ReadString(k, "id");
				kicked.KickedTime = (uint)Math.Max(0, ReadInt(k, "time"));
				group.kickedPlayers.Add(kicked);
			}
		}
		return group;
	}

	/// <summary>
	/// The group as the dictionary ParseGroup reads, for the save file.
	/// </summary>
	public static Dictionary<string, object> GroupToDictionary(gtSocialGroup group)
	{
		// Writes the keys ParseGroup reads, but no "requests", so ApplyGroupDictionary on this
		// output leaves GroupInvites empty.
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict["group_id"] = group.Id;
		dict["name"] = group.Name;
		dict["slogan"] = group.Slogan;
		dict["leader_id"] = group.LeaderId;
		dict["private"] = group.isPrivate;
		dict["max_members"] = group.MaxMembers;
		dict["gigs_completed"] = group.GigsCompleted;
		dict["kick_cooldown"] = group.kickCooldown;

		List<object> members = new List<object>();
		if (group.Members != null)
		{
			foreach (SocialGroupMember member in group.Members)
			{
				List<object> senders = new List<object>();
				foreach (GroupXpSender sender in member.senders)
				{
					// The uint time is stored as long; when read back, ReadInt turns times above
					// int.MaxValue into 0.
					senders.Add(new Dictionary<string, object> { { "id", sender.senderId }, { "amount", sender.xpAmount }, { "time", (long)sender.sentTime } });
				}
				members.Add(new Dictionary<string, object> { { "id", member.FriendId }, { "joined", member.JoinedTime }, { "xp", member.groupXp }, { "senders", senders } });
			}
		}
		dict["members"] = members;

		List<object> invitations = new List<object>();
		if (group.Invitations != null)
		{
			foreach (SocialGroupInvite invite in group.Invitations)
			{
				invitations.Add(new Dictionary<string, object> { { "id", invite.playerId }, { "time", invite.Timestamp } });
			}
		}
		dict["invitations"] = invitations;

		// The banned ids are copied into a new list of objects, so later edits to the group do not
		// reach the dictionary.
		dict["banned"] = group.bannedPlayers != null ? new List<object>(group.bannedPlayers.ConvertAll(b => (object)b)) : new List<object>();

		List<object> kicked = new List<object>();
		if (group.kickedPlayers != null)
		{
			foreach (KickedGroupMember k in group.kickedPlayers)
			{
				// Kick times are stored as long, like the senders' times, and read back through
				// the same ReadInt clamp.
				kicked.Add(new Dictionary<string, object> { { "id", k.FriendId }, { "time", (long)k.KickedTime } });
			}
		}
		dict["kicked"] = kicked;
		return dict;
	}

	#endregion
}
