using System;
using System.Collections.Generic;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using UnityEngine;

/// <summary>
/// Krew parties: the one the player hosts at a home they own, the parties of the other members
/// (which the player can RSVP to), and the party projects that run for them. Talks to the server
/// through PartyNetworkLayer; the parties the player is part of are saved and refreshed on load.
/// </summary>
public class PartyManager : gtComponent
{
	public class Party
	{
		public string PartyId;
		public string HostId;
		public string HouseLocationId;
		public uint StartTime;
		public uint Expiry;
		public List<string> FurnitureIds;
		public List<string> GuestIds;
		public bool Active;
		public int Progress;

		public Party(string partyId, string hostId, string houseLocationId, uint startTime, uint expiry, List<string> furnitureIds, List<string> guestIds, bool active, int progress)
		{
			PartyId = partyId ?? string.Empty;
			HostId = hostId ?? string.Empty;
			HouseLocationId = houseLocationId ?? string.Empty;
			StartTime = startTime;
			Expiry = expiry;
			FurnitureIds = furnitureIds ?? new List<string>();
			GuestIds = guestIds ?? new List<string>();
			Active = active;
			Progress = progress;
		}

		public bool IsExpired
		{
			get { return Expiry != 0 && Expiry <= gtTime.SecondsSince1970(); }
		}

		public bool IsRunning
		{
			get { return Active && !IsExpired; }
		}
	}

	private const int currentSaveVersion = 1;
	private const string saveDataId = "PartyManager";

	/// <summary>
	/// How long a party runs, in seconds.
	/// </summary>
	public int partyDuration = 4 * 3600;
	public int partyMaxProgress = 100;
	public int hostPoints = 50;
	public int guestPoints = 10;
	/// <summary>
	/// Seconds between looks for the parties of the krew members.
	/// </summary>
	public float friendPartyPollSeconds = 120f;

	private PartyNetworkLayer networkLayer;
	private Party hostedParty;
	private Party joinedParty;
	private readonly Dictionary<string, Party> friendParties = new Dictionary<string, Party>();
	private Dictionary<string, string> partyProjectLookup = new Dictionary<string, string>();
	private float nextFriendPoll;
	private SaveFile saveData;
	private string savedHostedPartyId = string.Empty;
	private string savedJoinedPartyId = string.Empty;

	/// <summary>
	/// Party project name (project name plus host id) to party id.
	/// </summary>
	public Dictionary<string, string> PartyProjectLookup
	{
		get { return partyProjectLookup; }
	}

	private string PlayerId
	{
		get
		{
			Player player = GameManager.Instance.GetGtComponent<Player>();
			return player != null ? player.PlayerId : string.Empty;
		}
	}

	private PartyNetworkLayer Network
	{
		get
		{
			if (networkLayer == null)
			{
				networkLayer = new PartyNetworkLayer(this);
			}
			return networkLayer;
		}
	}

	#region life cycle

	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();
		if (Application.isPlaying)
		{
			SaveGameManager sgm = GameManager.Instance.GetGtComponent<SaveGameManager>();
			Dictionary<string, object> loaded = sgm != null ? sgm.GetSaveData(saveDataId) as Dictionary<string, object> : null;
			saveData = new SaveFile(new SaveMetaData(saveDataId, currentSaveVersion));
			if (loaded != null)
			{
				LoadSavedData(loaded);
			}
			UpdateSaveData();
			if (sgm != null)
			{
				sgm.OnGameSaveHighestTriggered += OnSaveTriggered;
			}
		}
	}

	public override void OnFirstPostFadeIn(gtLocationData sceneData)
	{
		base.OnFirstPostFadeIn(sceneData);
		if (string.IsNullOrEmpty(PlayerId))
		{
			return;
		}
		// The saved parties are asked for again; the answers come through UpdateParty.
		if (!string.IsNullOrEmpty(savedHostedPartyId))
		{
			Network.GetPartyProgress(savedHostedPartyId);
		}
		if (!string.IsNullOrEmpty(savedJoinedPartyId))
		{
			Network.GetPartyProgress(savedJoinedPartyId);
		}
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (GameManager.Instance == null || GameManager.Instance.IsLoading || Time.realtimeSinceStartup < nextFriendPoll)
		{
			return;
		}
		if (PollFriendParties())
		{
			nextFriendPoll = Time.realtimeSinceStartup + friendPartyPollSeconds;
		}
	}

	public override void OnDestroy()
	{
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

	/// <summary>
	/// Asks for the parties of the other krew members; false when there is none to ask (the next frame looks again,
	/// so a krewmate who has just joined, or a krew whose members have just come from the server, is asked at once).
	/// </summary>
	private bool PollFriendParties()
	{
		GroupManager groupManager = GameManager.Instance.GetGtComponent<GroupManager>();
		if (groupManager == null || groupManager.JoinedGroup == null || groupManager.JoinedGroup.Members == null || string.IsNullOrEmpty(PlayerId))
		{
			return false;
		}
		bool asked = false;
		foreach (SocialGroupMember member in groupManager.JoinedGroup.Members)
		{
			if (member.FriendId != PlayerId)
			{
				Network.GetFriendParties(member.FriendId);
				asked = true;
			}
		}
		return asked;
	}

	#endregion

	#region queries

	/// <summary>
	/// The party the player is at: the one they joined as a guest, else the one they host.
	/// </summary>
	public Party GetCurrentParty()
	{
		if (joinedParty != null && joinedParty.IsRunning)
		{
			return joinedParty;
		}
		if (hostedParty != null && hostedParty.IsRunning)
		{
			return hostedParty;
		}
		return null;
	}

	public Party GetPlayersParty()
	{
		return hostedParty;
	}

	public bool PlayerIsHostingParty()
	{
		return hostedParty != null && hostedParty.IsRunning;
	}

	/// <summary>
	/// A krew member's running party that the player is not at yet and that has room.
	/// </summary>
	public bool CanShowRSVPButton(string friendId)
	{
		Party party;
		if (string.IsNullOrEmpty(friendId) || friendId == PlayerId || !friendParties.TryGetValue(friendId, out party) || !party.IsRunning)
		{
			return false;
		}
		if (party.GuestIds.Contains(PlayerId) || (joinedParty != null && joinedParty.IsRunning))
		{
			return false;
		}
		HomeManager homeManager = GameManager.Instance.GetGtComponent<HomeManager>();
		HomeManager.PlayerHomeData homeData = homeManager != null ? homeManager.GetPlayerHomeData(party.HouseLocationId) : null;
		return homeData == null || homeData.MaxGuests <= 0 || party.GuestIds.Count < homeData.MaxGuests;
	}

	/// <summary>
	/// The NPC that stands for the guest at the index of the current party's guest list.
	/// </summary>
	public NPC GetNpcFromGuestList(int index)
	{
		Party party = GetCurrentParty();
		if (party == null || index < 0 || index >= party.GuestIds.Count)
		{
			return null;
		}
		return GetNpcForPlayer(party.GuestIds[index]);
	}

	public NPC GetHostNpc()
	{
		Party party = GetCurrentParty();
		return party != null && party.HostId != PlayerId ? GetNpcForPlayer(party.HostId) : null;
	}

	private NPC GetNpcForPlayer(string playerId)
	{
		NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
		SocialManager socialManager = GameManager.Instance.GetGtComponent<SocialManager>();
		if (npcManager == null)
		{
			return null;
		}
		NPC npc = npcManager.GetNPCByUniqueId(playerId);
		if (npc == null && socialManager != null)
		{
			Friend friend = socialManager.GetFriend(playerId);
			if (friend != null)
			{
				npcManager.AddOrUpdateSocialFriend(friend, true);
				npc = npcManager.GetNPCByUniqueId(playerId);
			}
		}
		return npc;
	}

	#endregion

	#region hosting and joining

	/// <summary>
	/// Starts a party at the home the player is in, once its party table's cooldown from the last
	/// party is over; the server answers through UpdateParty, which starts the host project.
	/// </summary>
	public void StartParty()
	{
		if (PlayerIsHostingParty())
		{
			gtLogger.LogWarning("party", "The player already hosts a party.");
			return;
		}
		HomeManager homeManager = GameManager.Instance.GetGtComponent<HomeManager>();
		if (homeManager == null || gtLocation.CurrentLocation == null)
		{
			return;
		}
		string homeId = gtLocation.CurrentLocation.Data.UniqueId;
		HomeManager.PlayerHomeData homeData = homeManager.GetPlayerHomeData(homeId);
		if (homeData == null || !homeData.CanHostParty || homeData.LocationIds.Count == 0)
		{
			gtLogger.LogWarning("party", "No party can be hosted at {0}.", homeId);
			return;
		}
		if (homeManager.GetPartyCooldownRemaining(homeId) > 0)
		{
			gtLogger.LogWarning("party", "The party table at {0} is still cooling down.", homeId);
			return;
		}

		FurnitureManager furnitureManager = GameManager.Instance.GetGtComponent<FurnitureManager>();
		List<string> furniture = furnitureManager != null ? furnitureManager.GetPurchasedAndPlacedFurnitureForLoc(homeId) : new List<string>();

		string gvgEventId = string.Empty;
		PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
		Promo eventPromo = promoManager != null ? promoManager.GetActiveEventPromo() : null;
		if (eventPromo != null && eventPromo.PromoEventType == PromoEventTypes.Gvg)
		{
			gvgEventId = eventPromo.GvgEventId;
		}

		Network.StartParty(homeData, partyDuration, furniture, partyMaxProgress, hostPoints, guestPoints, gvgEventId, error =>
		{
			if (error == PartyNetworkLayer.PartyServerErrorCode.SUCCESS && hostedParty != null)
			{
				StartPartyProject(hostedParty, true);
				homeManager.StartPartyCooldown(homeId, gtTime.SecondsSince1970());
				if (!string.IsNullOrEmpty(homeData.ActivePartyVar))
				{
					GameManager.Instance.GetGtComponent<VariableTable>().SetValue(homeData.ActivePartyVar, 1);
				}
			}
			else if (error != PartyNetworkLayer.PartyServerErrorCode.SUCCESS)
			{
				ShowPartyError(error);
			}
		});
	}

	/// <summary>
	/// Joins the running party of a krew member; the guest project starts once the server agrees.
	/// </summary>
	public void RsvpParty(string friendId, Action<bool> callback)
	{
		Party party;
		if (!friendParties.TryGetValue(friendId, out party) || !party.IsRunning)
		{
			if (callback != null)
			{
				callback(false);
			}
			return;
		}
		Network.JoinParty(party.PartyId, PlayerId, error =>
		{
			bool success = error == PartyNetworkLayer.PartyServerErrorCode.SUCCESS;
			if (success)
			{
				Party joined;
				joinedParty = friendParties.TryGetValue(friendId, out joined) ? joined : party;
				if (!joinedParty.GuestIds.Contains(PlayerId))
				{
					joinedParty.GuestIds.Add(PlayerId);
				}
				savedJoinedPartyId = joinedParty.PartyId;
				StartPartyProject(joinedParty, false);
				UpdateSaveData();
			}
			else
			{
				ShowPartyError(error);
			}
			if (callback != null)
			{
				callback(success);
			}
		});
	}

	/// <summary>
	/// Starts the home's host or guest project for the party and remembers which party it is for.
	/// </summary>
	private void StartPartyProject(Party party, bool host)
	{
		HomeManager homeManager = GameManager.Instance.GetGtComponent<HomeManager>();
		ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
		if (homeManager == null || projectManager == null)
		{
			return;
		}
		string projectName = homeManager.GetProjectNameForHome(party.HouseLocationId, host, host ? string.Empty : party.HostId);
		if (string.IsNullOrEmpty(projectName))
		{
			gtLogger.LogWarning("party", "No party project for home {0}.", party.HouseLocationId);
			return;
		}
		// The name is the project's (a guest's with the host id appended, as GetProjectName gives it for the
		// audition); the audition starts from the home's definition, a guest's with its host.
		partyProjectLookup[projectName] = party.PartyId;
		HomeManager.PlayerHomeData homeData = homeManager.GetPlayerHomeData(party.HouseLocationId);
		string definitionId = host ? homeData.HostProjectDefId : homeData.GuestProjectDefId;
		projectManager.GetProjectDefinition(definitionId).PartyHostId = host ? string.Empty : party.HostId;
		projectManager.StartProjectAudition(definitionId);

		QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
		if (questManager != null)
		{
			QuestData quest = host
				? CreatePartyHostQuestData(party.HostId, party.PartyId, Math.Max(1, party.GuestIds.Count))
				: CreateGuestPartyQuestData(party.HostId, party.PartyId, SystemInfo.deviceModel, 0);
			questManager.Data.StartQuest(quest.questName, host ? "party_host_quest" : "party_guest_quest");
		}
		UpdateSaveData();
		// The characters look for their projects as they start: at the party's house it is loaded again (as a chat's
		// start_project is followed by its load_scene), so the audition's character stands at its marker.
		if (gtLocation.CurrentLocation != null && gtLocation.CurrentLocation.Data.UniqueId == party.HouseLocationId)
		{
			GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition(gtLocation.CurrentLocation.Data);
		}
	}

	/// <summary>
	/// Adds progress to the party that the project belongs to.
	/// </summary>
	public void IncrementPartyProgress(string projectName, int amount)
	{
		string partyId;
		if (string.IsNullOrEmpty(projectName) || !partyProjectLookup.TryGetValue(projectName, out partyId) || amount <= 0)
		{
			return;
		}
		Network.IncrementPartyProgress(partyId, amount, error =>
		{
			if (error != PartyNetworkLayer.PartyServerErrorCode.SUCCESS)
			{
				gtLogger.LogWarning("party", "Party progress was not counted: {0}", error);
			}
		});
	}

	/// <summary>
	/// The project of a party was finished: a hosted party is closed on the server.
	/// </summary>
	public void EndParty(string projectName)
	{
		string partyId;
		if (string.IsNullOrEmpty(projectName) || !partyProjectLookup.TryGetValue(projectName, out partyId))
		{
			return;
		}
		RemoveLookups(partyId);
		FinishParty(partyId);
	}

	/// <summary>
	/// Leaves every party (the player left the krew): hosted ones are closed on the server.
	/// </summary>
	public void EndAllParties()
	{
		List<string> partyIds = new List<string>(new HashSet<string>(partyProjectLookup.Values));
		partyProjectLookup.Clear();
		foreach (string partyId in partyIds)
		{
			FinishParty(partyId);
		}
		if (hostedParty != null && !partyIds.Contains(hostedParty.PartyId))
		{
			FinishParty(hostedParty.PartyId);
		}
		joinedParty = null;
		hostedParty = null;
		savedHostedPartyId = string.Empty;
		savedJoinedPartyId = string.Empty;
		friendParties.Clear();
		UpdateSaveData();
	}

	private void FinishParty(string partyId)
	{
		if (hostedParty != null && hostedParty.PartyId == partyId)
		{
			Network.FinishParty(partyId, null);
			hostedParty = null;
		}
		if (joinedParty != null && joinedParty.PartyId == partyId)
		{
			joinedParty = null;
		}
		if (savedHostedPartyId == partyId)
		{
			savedHostedPartyId = string.Empty;
		}
		if (savedJoinedPartyId == partyId)
		{
			savedJoinedPartyId = string.Empty;
		}
		UpdateSaveData();
	}

	private void RemoveLookups(string partyId)
	{
		List<string> keys = new List<string>();
		foreach (KeyValuePair<string, string> kvp in partyProjectLookup)
		{
			if (kvp.Value == partyId)
			{
				keys.Add(kvp.Key);
			}
		}
		foreach (string key in keys)
		{
			partyProjectLookup.Remove(key);
		}
	}

	/// <summary>
	/// The guest finished the call that invites them to the party of the host.
	/// </summary>
	public void CompletePartyCall(string hostId)
	{
		QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
		if (questManager != null)
		{
			questManager.Data.GoalProgressCheck(gtHelpers.Hash("party_call"), gtHelpers.Hash(hostId ?? string.Empty), 0, 0);
		}
	}

	#endregion

	#region quests

	/// <summary>
	/// The guest's quest: answer the host's call, then go to the party.
	/// </summary>
	public QuestData CreateGuestPartyQuestData(string host, string hostCode, string device, int deviceId)
	{
		QuestData quest = NewPartyQuest(hostCode, "Party at " + GetHostName(host));

		QuestGoalData callGoal = new QuestGoalData();
		callGoal.goalName = "Answer the party invitation";
		callGoal.localizedName = callGoal.goalName;
		callGoal.goalCategory = "party_call";
		callGoal.goalLocation = device ?? string.Empty;
		callGoal.hashData.Add(host ?? string.Empty);
		quest.questGoals.Add(callGoal);

		QuestGoalData locationGoal = new QuestGoalData();
		locationGoal.goalName = "Go to the party";
		locationGoal.localizedName = locationGoal.goalName;
		locationGoal.goalCategory = "party_location";
		locationGoal.hashData.Add(hostCode ?? string.Empty);
		quest.questGoals.Add(locationGoal);

		RegisterQuest(quest);
		return quest;
	}

	/// <summary>
	/// The host's quest: welcome the guests.
	/// </summary>
	public QuestData CreatePartyHostQuestData(string host, string hostCode, int numGuests)
	{
		QuestData quest = NewPartyQuest(hostCode, "Host your party");

		QuestGoalData guestGoal = new QuestGoalData();
		guestGoal.goalName = string.Format("Welcome {0} guests", numGuests);
		guestGoal.localizedName = guestGoal.goalName;
		guestGoal.goalCategory = "party_location";
		guestGoal.timesToComplete = Math.Max(1, numGuests);
		guestGoal.hashData.Add(hostCode ?? string.Empty);
		quest.questGoals.Add(guestGoal);

		RegisterQuest(quest);
		return quest;
	}

	private static QuestData NewPartyQuest(string hostCode, string title)
	{
		QuestData quest = new QuestData();
		quest.questName = hostCode ?? string.Empty;
		quest.localizedName = title;
		quest.hidePopup = true;
		quest.lowPriority = true;
		return quest;
	}

	private static void RegisterQuest(QuestData quest)
	{
		QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
		if (questManager != null)
		{
			questManager.Data.AddQuestDataToList(quest, false);
		}
	}

	private string GetHostName(string hostId)
	{
		SocialManager socialManager = GameManager.Instance.GetGtComponent<SocialManager>();
		Friend friend = socialManager != null ? socialManager.GetFriend(hostId) : null;
		return friend != null && !string.IsNullOrEmpty(friend.Name) ? friend.Name : "your friend";
	}

	#endregion

	#region server answers

	/// <summary>
	/// A party as the server sent it back: the player's own becomes the hosted one, others update
	/// the krew's parties (and the joined one).
	/// </summary>
	public void UpdateParty(Party party)
	{
		if (party == null || string.IsNullOrEmpty(party.PartyId))
		{
			return;
		}
		if (party.HostId == PlayerId)
		{
			hostedParty = party.IsRunning ? party : null;
			savedHostedPartyId = hostedParty != null ? hostedParty.PartyId : string.Empty;
		}
		else
		{
			UpdateFriendParty(party);
			if ((joinedParty != null && joinedParty.PartyId == party.PartyId) || party.PartyId == savedJoinedPartyId)
			{
				joinedParty = party.IsRunning ? party : null;
				savedJoinedPartyId = joinedParty != null ? joinedParty.PartyId : string.Empty;
			}
		}
		if (!party.IsRunning)
		{
			RemoveLookups(party.PartyId);
		}
		UpdateSaveData();
	}

	public void UpdateFriendParty(Party party)
	{
		if (party == null || string.IsNullOrEmpty(party.HostId))
		{
			return;
		}
		if (party.IsRunning)
		{
			friendParties[party.HostId] = party;
		}
		else
		{
			friendParties.Remove(party.HostId);
		}
	}

	private void ShowPartyError(PartyNetworkLayer.PartyServerErrorCode error)
	{
		gtLogger.LogWarning("party", "Party request failed: {0}", error);
		ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
		PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
		if (listManager == null || popupManager == null)
		{
			return;
		}
		string key = error.ToString().ToLowerInvariant();
		string title = listManager.GetRandomItem(gtHelpers.Hash("parties_popup_text:" + key + "_title"));
		string body = listManager.GetRandomItem(gtHelpers.Hash("parties_popup_text:" + key));
		popupManager.PopupSimple(string.IsNullOrEmpty(title) ? "Oops!" : title,
			string.IsNullOrEmpty(body) ? "The party could not be reached. Please try again later." : body, "OK", null);
	}

	#endregion

	#region save data

	private void UpdateSaveData()
	{
		if (saveData == null)
		{
			return;
		}
		Dictionary<string, object> lookup = new Dictionary<string, object>();
		foreach (KeyValuePair<string, string> kvp in partyProjectLookup)
		{
			lookup[kvp.Key] = kvp.Value;
		}
		saveData.UpdateInSave("hosted_party", savedHostedPartyId, true);
		saveData.UpdateInSave("joined_party", savedJoinedPartyId, true);
		saveData.UpdateInSave("party_projects", lookup, true);
	}

	private void LoadSavedData(Dictionary<string, object> loaded)
	{
		if (!loaded.ContainsKey("META"))
		{
			return;
		}
		SaveMetaData meta = new SaveMetaData((Dictionary<string, object>)loaded["META"]);
		if (meta.Version != currentSaveVersion)
		{
			return;
		}
		savedHostedPartyId = loaded.ContainsKey("hosted_party") ? Convert.ToString(loaded["hosted_party"]) : string.Empty;
		savedJoinedPartyId = loaded.ContainsKey("joined_party") ? Convert.ToString(loaded["joined_party"]) : string.Empty;
		partyProjectLookup = new Dictionary<string, string>();
		Dictionary<string, object> lookup = loaded.ContainsKey("party_projects") ? loaded["party_projects"] as Dictionary<string, object> : null;
		if (lookup != null)
		{
			foreach (KeyValuePair<string, object> kvp in lookup)
			{
				partyProjectLookup[kvp.Key] = Convert.ToString(kvp.Value);
			}
		}
	}

	private bool OnSaveTriggered(string bucket)
	{
		if (saveData != null)
		{
			UpdateSaveData();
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
