/*
 * Keeps the player's friends list and a cache of other players' profiles, both filled from the
 * game server's JSON through StoreProfile and FillFriend. GetFriendFromServer answers from the
 * cache while an entry is younger than profileCacheSeconds. It merges concurrent requests for one
 * id, so only one request goes out and every waiting callback gets the same result. The Facebook
 * and platform sign-in handlers store the local ids, link the account on the server, then call
 * GetFriends, which sends those ids and replaces the list with the players the server returns.
 * StoreProfile reuses one Friend instance per id, so friends and knownPlayers share the same
 * objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using pellaNo;
using pellaNo.Objects;
using pellaNo.Web;
using Prime31;
using UnityEngine;

/// <summary>
/// The player's friends (from the Facebook and platform sign-ins, matched to players by the game
/// server) and the profiles of other players, fetched once and kept; uploads the player's own
/// profile and shares content through the platform.
/// </summary>
public class SocialManager : gtComponent
{
	/// <summary>
	/// data is handed back to the callback unchanged.
	/// </summary>
	public delegate void OnFriendFromServer(Friend friend, object data);

	/// <summary>
	/// Passed to gtRequest.Send for the matching requests.
	/// </summary>
	private const string SaltFriends = "SALT_FRIENDS_PLACEHOLDER";
	private const string SaltProfile = "SALT_PROFILE_PLACEHOLDER";
	private const string SaltLink = "SALT_LINK_PLACEHOLDER";

	/// <summary>
	/// A fetched profile older than this is fetched again.
	/// </summary>
	public float profileCacheSeconds = 600f;

	private readonly List<Friend> friends = new List<Friend>();
	/// <summary>
	/// Every profile StoreProfile has stored, keyed by id; entries are only ever added.
	/// </summary>
	private readonly Dictionary<string, Friend> knownPlayers = new Dictionary<string, Friend>();
	/// <summary>
	/// realtimeSinceStartup when each id's profile was last stored; drives the cache age check.
	/// </summary>
	private readonly Dictionary<string, float> fetchTimes = new Dictionary<string, float>();
	/// <summary>
	/// Callbacks, with their data, waiting on the profile fetch in flight for each id; an entry
	/// exists only while its request is out.
	/// </summary>
	private readonly Dictionary<string, List<KeyValuePair<OnFriendFromServer, object>>> pendingFetches = new Dictionary<string, List<KeyValuePair<OnFriendFromServer, object>>>();
	/// <summary>
	/// Filled after a Facebook sign-in and sent with every GetFriends.
	/// </summary>
	private readonly List<string> facebookFriendIds = new List<string>();
	private string localFacebookId = string.Empty;
	private string localPlatformId = string.Empty;

	public event Action<List<Friend>> OnFriendsListUpdated = delegate { };

	public List<Friend> Friends
	{
		get { return friends; }
	}

	public string LocalFacebookId
	{
		get { return localFacebookId; }
	}

	private string PlayerId
	{
		get
		{
			Player player = GameManager.Instance.GetGtComponent<Player>();
			return player != null ? player.PlayerId : string.Empty;
		}
	}

	/// <summary>
	/// The friend or known player with the id; the player's own id gives the player's record.
	/// </summary>
	public Friend GetFriend(string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return null;
		}
		Player player = GameManager.Instance.GetGtComponent<Player>();
		// The player's own id never looks in friends or knownPlayers.
		if (player != null && id == player.PlayerId)
		{
			return player.FriendRecord;
		}
		// friends is searched before knownPlayers.
		Friend friend = friends.Find(f => f.Id == id);
		if (friend != null)
		{
			return friend;
		}
		knownPlayers.TryGetValue(id, out friend);
		return friend;
	}

	/// <summary>
	/// Hands the player's profile to the callback, from the cache when it is fresh, else from the
	/// server (null when it can't be had). data is passed through to the callback.
	/// </summary>
	public void GetFriendFromServer(string id, OnFriendFromServer callback, object data = null)
	{
		if (string.IsNullOrEmpty(id))
		{
			if (callback != null)
			{
				callback(null, data);
			}
			return;
		}

		Friend cached = GetFriend(id);
		float fetched;
		// The player's own record always counts as fresh; others need a fetch time within
		// profileCacheSeconds. An entry fetched at 100 s is served until 700 s with the default of
		// 600. A friend never stored by StoreProfile has no fetch time, so it is fetched.
		if (cached != null && (id == PlayerId || (fetchTimes.TryGetValue(id, out fetched) && Time.realtimeSinceStartup - fetched < profileCacheSeconds)))
		{
			if (callback != null)
			{
				callback(cached, data);
			}
			return;
		}

		List<KeyValuePair<OnFriendFromServer, object>> waiting;
		// A fetch for this id is already in flight, so this callback joins it.
		if (pendingFetches.TryGetValue(id, out waiting))
		{
			waiting.Add(new KeyValuePair<OnFriendFromServer, object>(callback, data));
			return;
		}
		waiting = new List<KeyValuePair<OnFriendFromServer, object>>();
		waiting.Add(new KeyValuePair<OnFriendFromServer, object>(callback, data));
		pendingFetches[id] = waiting;

		gtRequest request = gtRequest.GetRequestGameObject("GetPlayerProfile");
		request.Init(-1, true, true);
		request.SetEndpoint(string.Format("/player_profile/{0}", id), true);
		request.Method = gtRequest.RequestMethod.Get;
		request.CallOnComplete += (gtResponse response) =>
		{
			// On a failed or unparsable response, the callbacks get the old cached entry, which
			// may be null.
			Friend friend = cached;
			if (response != null && response.StatusCode == 200)
			{
				Dictionary<string, object> result = GetResult(response.ResponseString) as Dictionary<string, object>;
				if (result != null)
				{
					friend = StoreProfile(id, result);
				}
			}
			else
			{
				gtLogger.LogWarning("social", "Could not get the profile of {0}", id);
			}

			List<KeyValuePair<OnFriendFromServer, object>> callbacks;
			// The entry is removed before the callbacks run, so a callback that asks again starts
			// a new request.
			if (pendingFetches.TryGetValue(id, out callbacks))
			{
				pendingFetches.Remove(id);
				foreach (KeyValuePair<OnFriendFromServer, object> entry in callbacks)
				{
					if (entry.Key != null)
					{
						entry.Key(friend, entry.Value);
					}
				}
			}
		};
		request.Send(SaltProfile);
	}

	/// <summary>
	/// Asks the server which of the player's Facebook and platform friends play, and replaces the
	/// friends list with them.
	/// </summary>
	public void GetFriends(Action<List<Friend>> callback, bool force)
	{
		// Without a player id, the current list is handed back and no request is made.
		if (string.IsNullOrEmpty(PlayerId))
		{
			if (callback != null)
			{
				callback(friends);
			}
			return;
		}

		Dictionary<string, object> body = new Dictionary<string, object>();
		body["facebook_ids"] = new List<object>(facebookFriendIds.ConvertAll(f => (object)f));
		body["facebook_id"] = localFacebookId;
		body["platform_id"] = localPlatformId;
		body["force"] = force;

		gtRequest request = gtRequest.GetRequestGameObject("GetFriends");
		request.Init(-1, true, true);
		request.SetEndpoint(string.Format("/friends/{0}", PlayerId), true);
		request.Method = gtRequest.RequestMethod.Post;
		request.BodyData = Json.Serialize(body, false);
		request.CallOnComplete += (gtResponse response) =>
		{
			if (response != null && response.StatusCode == 200)
			{
				// The result must be a JSON list; any other shape leaves friends unchanged and
				// raises no update event, but the callback still runs.
				IEnumerable list = GetResult(response.ResponseString) as IEnumerable;
				if (list != null)
				{
					friends.Clear();
					foreach (object entry in list)
					{
						Dictionary<string, object> dict = entry as Dictionary<string, object>;
						if (dict != null)
						{
							string id = dict.ContainsKey("Id") ? Convert.ToString(dict["Id"]) : string.Empty;
							// Entries without an id, and the player's own entry, are left out.
							if (!string.IsNullOrEmpty(id) && id != PlayerId)
							{
								friends.Add(StoreProfile(id, dict));
							}
						}
					}
					OnFriendsListUpdated(friends);
				}
			}
			else
			{
				gtLogger.LogWarning("social", "Could not get the friends list.");
			}
			if (callback != null)
			{
				callback(friends);
			}
		};
		request.Send(SaltFriends);
	}

	/// <summary>
	/// After a Facebook sign-in: keeps the player's and the friends' Facebook ids, links the account
	/// on the server and fetches the friends.
	/// </summary>
	public void HandleFacebookLoggedIn()
	{
		FacebookManager facebook = GameManager.Instance.GetGtComponent<FacebookManager>();
		if (facebook == null || !facebook.IsLoggedIn())
		{
			return;
		}
		// Facebook friends are fetched whether or not GetMe succeeded, and GetFriends runs even
		// when the friends call failed, using the ids kept from before.
		facebook.GetMe((error, me) =>
		{
			if (string.IsNullOrEmpty(error) && me != null && !string.IsNullOrEmpty(me.id))
			{
				localFacebookId = me.id;
				LinkAccount("facebook", me.id);
			}
			facebook.GetFriends((friendsError, result) =>
			{
				if (string.IsNullOrEmpty(friendsError) && result != null)
				{
					facebookFriendIds.Clear();
					foreach (FacebookFriend f in result.data)
					{
						if (!string.IsNullOrEmpty(f.id))
						{
							facebookFriendIds.Add(f.id);
						}
					}
				}
				GetFriends(null, true);
			});
		});
	}

	/// <summary>
	/// After the platform (game services) sign-in: links the account and fetches the friends.
	/// </summary>
	public void HandleGameCenterAuthenticated()
	{
		if (ASocial_Wrapper.Instance == null || !ASocial_Wrapper.Instance.IsSignedIn())
		{
			return;
		}
		string id = ASocial_Wrapper.Instance.GetUserIdentifier();
		if (!string.IsNullOrEmpty(id))
		{
			localPlatformId = id;
			LinkAccount("platform", id);
		}
		// Runs even when no platform id was found.
		GetFriends(null, true);
	}

	private void LinkAccount(string service, string accountId)
	{
		if (string.IsNullOrEmpty(PlayerId))
		{
			return;
		}
		gtRequest request = gtRequest.GetRequestGameObject("LinkAccount");
		request.Init(-1, true, true);
		// Only the account id is escaped for the path; the player id and service name go in as
		// they are.
		request.SetEndpoint(string.Format("/link_account/{0}/{1}/{2}", PlayerId, service, Uri.EscapeDataString(accountId)), true);
		request.Method = gtRequest.RequestMethod.Post;
		request.CallOnComplete += (gtResponse response) =>
		{
			if (response == null || response.StatusCode != 200)
			{
				gtLogger.LogWarning("social", "Could not link the {0} account.", service);
			}
		};
		request.Send(SaltLink);
	}

	/// <summary>
	/// Sends the player's profile (name, level, look, group) to the server for other players.
	/// </summary>
	public void UploadPlayerRecord(Friend record, bool headshotChanged)
	{
		if (record == null || string.IsNullOrEmpty(PlayerId))
		{
			return;
		}
		// UnlockedItems is rewritten as an object list for serialization.
		Dictionary<string, object> body = record.GetDataAsDictionary();
		body["UnlockedItems"] = new List<object>(record.UnlockedItems.ConvertAll(i => (object)i));
		body["headshot_changed"] = headshotChanged;

		gtRequest request = gtRequest.GetRequestGameObject("UploadPlayerProfile");
		request.Init(-1, true, true);
		request.SetEndpoint(string.Format("/player_profile/{0}", PlayerId), true);
		request.Method = gtRequest.RequestMethod.Post;
		request.BodyData = Json.Serialize(body, false);
		request.CallOnComplete += (gtResponse response) =>
		{
			if (response == null || response.StatusCode != 200)
			{
				gtLogger.LogWarning("social", "Could not upload the player's profile.");
			}
		};
		request.Send(SaltProfile);
	}

	/// <summary>
	/// The character summary of a found save game as a friend entry.
	/// </summary>
	public Friend BuildFriend(string accountId, Dictionary<string, object> charSummary)
	{
		Friend friend = new Friend();
		// A null account id becomes empty.
		friend.Id = accountId ?? string.Empty;
		if (charSummary != null)
		{
			FillFriend(friend, charSummary);
		}
		return friend;
	}

	/// <summary>
	/// Shares an image and/or text through the platform's share sheet; a desktop has none, so it is
	/// only logged there. onComplete gets whether the content was handed on.
	/// </summary>
	public void ServeContent(string imagePath, string text, Action<bool> onComplete = null)
	{
		bool served = false;
		// An image path that does not exist serves nothing; an empty path goes on to the platform
		// branches.
		if (!string.IsNullOrEmpty(imagePath) && !System.IO.File.Exists(imagePath))
		{
			gtLogger.LogWarning("social", "ServeContent - image {0} does not exist.", imagePath);
		}
		else if (Application.platform == RuntimePlatform.Android && CustomAndroidUtils.Instance != null)
		{
			// Neither the path nor the text is passed to this call; served only means the call was
			// made.
			CustomAndroidUtils.Instance.CallImageShareCallback();
			served = true;
		}
		else
		{
			gtLogger.Log("social", "Share: {0} {1}", imagePath ?? string.Empty, text ?? string.Empty);
		}
		if (onComplete != null)
		{
			onComplete(served);
		}
	}

	#region parsing

	private static object GetResult(string responseString)
	{
		// Responses are objects carrying a "result" field; a missing field gives null without a
		// log.
		Dictionary<string, object> dict = Json.Deserialize(responseString) as Dictionary<string, object>;
		if (dict == null)
		{
			gtLogger.LogError("social", "Failed to parse json: {0}", responseString);
			return null;
		}
		return dict.ContainsKey("result") ? dict["result"] : null;
	}

	private Friend StoreProfile(string id, Dictionary<string, object> data)
	{
		Friend friend;
		// An existing friends entry is reused, so both collections hold the same object.
		if (!knownPlayers.TryGetValue(id, out friend))
		{
			friend = friends.Find(f => f.Id == id) ?? new Friend();
			knownPlayers[id] = friend;
		}
		friend.Id = id;
		FillFriend(friend, data);
		// Every store restarts the cache age.
		fetchTimes[id] = Time.realtimeSinceStartup;
		return friend;
	}

	/// <summary>
	/// Copies the keys Friend.GetDataAsDictionary writes; missing keys keep the current values.
	/// </summary>
	private static void FillFriend(Friend friend, Dictionary<string, object> data)
	{
		object value;
		if (data.TryGetValue("Name", out value) && value != null) friend.Name = Convert.ToString(value);
		if (data.TryGetValue("UserName", out value) && value != null) friend.Username = Convert.ToString(value);
		if (data.TryGetValue("level", out value) && value != null) friend.Level = Convert.ToInt32(value);
		if (data.TryGetValue("Fame", out value) && value != null) friend.Fame = Convert.ToDouble(value);
		// Any value other than "boy" gives girl.
		if (data.TryGetValue("Sex", out value) && value != null) friend.Sex = Convert.ToString(value) == "boy" ? Player.SexType.boy : Player.SexType.girl;
		if (data.TryGetValue("GroupName", out value) && value != null) friend.GroupName = Convert.ToString(value);
		if (data.TryGetValue("GroupId", out value) && value != null) friend.GroupID = Convert.ToString(value);
		if (data.TryGetValue("hard_currency", out value) && value != null) friend.HardCurrency = Convert.ToInt32(value);
		if (data.TryGetValue("soft_currency", out value) && value != null) friend.SoftCurrency = Convert.ToInt32(value);
		if (data.TryGetValue("facebook_name", out value) && value != null) friend.FacebookName = Convert.ToString(value);
		// The save summary's short names.
		if (data.TryGetValue("hard", out value) && value != null) friend.HardCurrency = Convert.ToInt32(value);
		if (data.TryGetValue("soft", out value) && value != null) friend.SoftCurrency = Convert.ToInt32(value);
		// Read after "Name", so when both keys are present the "name" value is kept.
		if (data.TryGetValue("name", out value) && value != null) friend.Name = Convert.ToString(value);

		// A customizations map replaces the current one whole, with every value turned into a
		// string.
		Dictionary<string, object> custs = data.TryGetValue("Customizations", out value) ? value as Dictionary<string, object> : null;
		if (custs != null)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			foreach (KeyValuePair<string, object> kvp in custs)
			{
				result[kvp.Key] = Convert.ToString(kvp.Value);
			}
			friend.Customizations = result;
		}
		Dictionary<string, object> colours = data.TryGetValue("CustomizationColours", out value) ? value as Dictionary<string, object> : null;
		if (colours != null)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			foreach (KeyValuePair<string, object> kvp in colours)
			{
				result[kvp.Key] = Convert.ToString(kvp.Value);
			}
			friend.CustomizationColours = result;
		}
		IEnumerable unlocked = data.TryGetValue("UnlockedItems", out value) ? value as IEnumerable : null;
		// A string is enumerable too, so it is excluded rather than split into characters.
		if (unlocked != null && !(value is string))
		{
			List<string> items = new List<string>();
			foreach (object item in unlocked)
			{
				items.Add(Convert.ToString(item));
			}
			friend.UnlockedItems = items;
		}
	}

	#endregion
}
