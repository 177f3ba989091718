/*
 * Popup shown when a project ends, built on the selfie share flow. SetProjectInstance must be
 * called first, because every other method reads the stored instance; it also fills the header,
 * body, stars and rewards. When ShouldOverrideSelfieScene is set, EnableSelfieEngine builds the
 * selfie scene from the project definition. It picks a customization set by performance, adds a
 * party guest, reads the emotion markers and poses a VIP or a date NPC. Both share handlers may
 * set a variable for a full photoshoot score, then may request a match leaderboard. MakePost sends
 * the post with fame, duration and a star count.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo.Manager;
using pellaNo.UI;

[RequireComponent(typeof(gtCanvas))]
public class ProjectCompletePopup : SelfieSharePopup {
	// Member variables
	ProjectManager.ProjectInstance projectInstance;

	// Serialized properties
	[SerializeField] gtUIText headerText;
	[SerializeField] gtUIText bodyText;
	[SerializeField] ProjectFinalStarsUI starsUI;
	[SerializeField] Transform rewardLayout;
	public bool ShouldOverrideSelfieScene { get; set; }

	// Member functions
	protected override void Awake() {
		base.Awake();

		// The missing reference is only logged; SetProjectInstance still calls starsUI and would
		// fail there.
		if (null == starsUI) {
			gtLogger.LogError("Project", "Missing project complete screen stars UI");
		}
	}

	protected override void EnableSelfieEngine() {
		base.EnableSelfieEngine();
		SelfieCustDataSource custSource = GameManager.Instance.GetGtComponent<SelfieCustDataSource>();
		// Any of these cases returns before engine.Select(null), so the scene stays as the base
		// class left it.
		if (false == ShouldOverrideSelfieScene
			|| null == engine
			|| null == custSource) {
			return;
		}

		if (null != projectInstance.ProjectDefinition.SelfieCusts) {
		    // SelfieCusts keys are string indices, and performance is scaled across them. For 6
		    // keys and progress 0.5: 5 × 0.5 = 2.5, so id is 2. Progress over the target can
		    // produce an id past the last key; with progress 1.2, id is 6, and the check below
		    // skips that set.
		    float perf = (projectInstance.ProjectDefinition.SelfieCusts.Keys.Count-1) * GetProgressPercent();
			int id = (int)perf;
			if (id < projectInstance.ProjectDefinition.SelfieCusts.Keys.Count && projectInstance.ProjectDefinition.SelfieCusts.ContainsKey(id.ToString())) {
				List<string> projectSelfieCusts = new List<string>(projectInstance.ProjectDefinition.SelfieCusts[id.ToString()] as List<string>);
				PartyManager pm = GameManager.Instance.GetGtComponent<PartyManager>();
				string guestID = string.Empty;
				// When there is no host or the player is the host, a random guest from the
				// player's party is used. Otherwise the host becomes the guest. An empty party
				// adds no guest.
				if (string.IsNullOrEmpty(projectInstance.ProjectDefinition.PartyHostId)
					|| projectInstance.ProjectDefinition.PartyHostId == GameManager.Instance.GetGtComponent<Player>().PlayerId) {
					PartyManager.Party party = pm.GetPlayersParty();
					if (party != null && party.GuestIds != null && party.GuestIds.Count > 0) {
						int randa = UnityEngine.Random.Range(0, party.GuestIds.Count);
						guestID = party.GuestIds[randa];
					}
				} else {
					guestID = projectInstance.ProjectDefinition.PartyHostId;
				}

				string guestReplace = "guest";
				if (projectSelfieCusts.Contains (guestReplace)) {
					// This edits a copy of the stored list, so the project definition keeps its
					// marker for later popups of the same project.
					projectSelfieCusts.Remove (guestReplace);
				}
				if (!string.IsNullOrEmpty(guestID)) {
					projectSelfieCusts.Add(guestID);
				}
				// The scene keeps only unlocked options whose Id appears in the list, including
				// the added guest id.
				List<ISelfieCustData> projectSelfieScene = custSource.AllCustOptions.FindAll(cust => !custSource.IsOptionLocked(cust) && projectSelfieCusts.Contains(cust.Id));
					// Parse emotions
					string npcEmotion = string.Empty;
					string playerEmotion = string.Empty;
					// Entries containing "n." set the NPC emotion, and entries containing "p." set
					// the player emotion. Substring(2) drops the first two characters, so
					// "n.happy" yields "happy". A later entry overwrites an earlier one.
					for (int i = 0; i < projectSelfieCusts.Count; i++) {
						if (projectSelfieCusts[i].Contains("n.")) {
							npcEmotion = projectSelfieCusts[i].Substring(2);
						} else if (projectSelfieCusts[i].Contains("p.")) {
							playerEmotion = projectSelfieCusts[i].Substring(2);
						}
					}
					List<ISelfieCustData> vipCusts = projectSelfieScene.FindAll(cust => cust.OptionType == SelfieCustDataSource.CustType.KrewVIP);
					KrewVipData custData = null;
					ISelfieCustData custEmotion = null;
					// Only the last VIP found is posed. Its emotion falls back to the first one
					// when none matches or the match is locked. The VIPs are removed from the
					// scene list, so the loop below does not also set them as plain items.
					if (vipCusts.Count > 0) {
						// Assume only one vip cust gets returned for now
						custData = vipCusts[vipCusts.Count - 1] as KrewVipData;
						custEmotion = System.Array.Find(custData.Emotions, emotion => emotion.Emotion == npcEmotion);
						if (custEmotion == null || custSource.IsOptionLocked(custEmotion)) {
							custEmotion = custData.Emotions[0];
						}
						vipCusts.ForEach(v => projectSelfieScene.Remove(v));
					}
					for (int i = 0; i < projectSelfieScene.Count; i++) {
						engine.Set(projectSelfieScene[i], true);
					}
					if (custData != null && custEmotion != null) {
						engine.ShowVIP(custData, false, false);
						engine.Set(custEmotion, false);
					}
					ISelfieCustData playerEmoCust = custSource.AllCustOptions.Find(cust => !custSource.IsOptionLocked(cust) && cust.Id == playerEmotion);
					if (playerEmoCust != null) {
						engine.Set(playerEmoCust, false);
					}
			}
			// Handle dates
			if (projectInstance.IsDate) {
				KrewVipData dateVip = custSource.AllCustOptions.Find(cust => !custSource.IsOptionLocked(cust) && cust.Id == projectInstance.DateNpcId) as KrewVipData;
				KrewVipOption dateEmotion = null;
				if (dateVip != null) {
					string vipEmo = string.Empty;
					// id is capped at 5, so for example id 3 gives "pose_normal" and id 0 or below
					// takes the default. A pose name missing from Emotions shows no date VIP.
					switch(Mathf.Min(id, 5)) {
						case 5: vipEmo = "pose_love"; break;
						case 4: vipEmo = "pose_happy"; break;
						case 3: vipEmo = "pose_normal"; break;
						case 2: vipEmo = "pose_upset"; break;
						case 1: vipEmo = "pose_sad"; break;
						default: vipEmo = "pose_wtf"; break;
					}
					dateEmotion = System.Array.Find(dateVip.Emotions, emo => emo.Emotion == vipEmo);
				}
				if (dateVip != null && dateEmotion != null) {
					engine.ShowVIP(dateVip, false, false);
					engine.Set(dateEmotion, false);
				}
			}
		}
		// Clears the editor selection once all items are placed.
		engine.Select(null);
	}

	public void SetProjectInstance(ProjectManager.ProjectInstance instance) {
		projectInstance = instance;

		headerText.SetText(projectInstance.PopupTitle);
		bodyText.SetText(projectInstance.PopupMessage);
		starsUI.SetProjectProgress(projectInstance);

        // Project reward reads the number of booster/stats/glam assigned by designer
        RewardDisplayer rewardDisplayer = new RewardDisplayer();
		Dictionary<string, int> rewards = GameManager.Instance.GetGtComponent<ProjectManager>().GetRewardsForProject(projectInstance);
		rewardDisplayer.DisplayRewards(rewards, rewardLayout, true, false);


	}

	public override void HandlePostToFeedButtonPressed(){
		base.HandlePostToFeedButtonPressed();
		// Only a photoshoot platform at full progress sets the flag; the same check runs in
		// HandleShareItButtonPressed.
		if (projectInstance.ProjectDefinition.Platform.Contains("photoshoot") && GetProgressPercent() >= 1f) {
			VariableTable gtTable = GameManager.Instance.GetGtComponent<VariableTable>();
			if(gtTable)
			gtTable.SetValue("first_five_star_photoshoot", 1);
		}
		CheckForGvgPopIn();
	}

	public override void HandleShareItButtonPressed(){
		base.HandleShareItButtonPressed();
		if (projectInstance.ProjectDefinition.Platform.Contains("photoshoot") && GetProgressPercent() >= 1f) {
			VariableTable gtTable = GameManager.Instance.GetGtComponent<VariableTable>();
			if(gtTable)
			gtTable.SetValue("first_five_star_photoshoot", 1);
		}
		CheckForGvgPopIn();
	}

	protected override void MakePost(string selfiePath){
		uint duration = 0;
		float perc = 0;
		if (projectInstance.IsDate) {
			// Dates read duration and target from DateData; other projects read them from
			// ProjectRole.
			duration = (uint)projectInstance.DateData.Duration;
			perc = (float)projectInstance.Progress/(float)projectInstance.DateData.TargetPerformance;
		} else {
			duration = (uint)projectInstance.ProjectRole.TimeSeconds;
			perc = (float)projectInstance.Progress/(float)projectInstance.ProjectRole.TargetPerformance;
		}

		int finalStars = 0;
        // The cast truncates, so perc 0.79 gives 3.95 and then 3 stars. Progress beyond the target
        // can exceed 5, for example 1.2 gives 6.
        finalStars = (int)(perc*5.0f);

		SocialNetwork network = GameManager.Instance.GetGtComponent<SocialNetwork>();
		if(network != null){
			network.MakePlayerPost(fullPostMessage, projectInstance.FameReward, duration, selfiePath, false, projectInstance.ProjectDefinition.Name, finalStars);
		}	
	}

	/// <summary>
	/// This is the same progress ratio used by the stars UI. Float division means a zero target
	/// gives infinity or NaN rather than throwing.
	/// </summary>
	float GetProgressPercent() {
		float perc = 0;
		if (projectInstance.IsDate) {
			perc = (float)projectInstance.Progress/(float)projectInstance.DateData.TargetPerformance;
		} else {
			perc = (float)projectInstance.Progress / (float)projectInstance.ProjectRole.TargetPerformance;
		}
		return perc;
	}

	/// <summary>
	/// Stops at the first unmet condition: a party project, a nonzero leaderboard placement, an
	/// active Gvg event promo and a joined group. The leaderboard request is made with a null
	/// callback.
	/// </summary>
	void CheckForGvgPopIn(){
		if(projectInstance == null || projectInstance.ProjectDefinition == null || !projectInstance.ProjectDefinition.IsParty){
			return;
		}

		PromoManager promo = GameManager.Instance.GetGtComponent<PromoManager>();
		if(promo.GvgServer == null || promo.GvgServer.LeaderboardData.Placement == 0){//They don't have a placement
			return;
		}

		Promo pm = promo.GetActiveEventPromo();
		if(pm == null || pm.PromoEventType != PromoEventTypes.Gvg){
			return;
		}

		GroupManager gm = GameManager.Instance.GetGtComponent<GroupManager>();
		if(gm.JoinedGroup == null){
			return;
		}

		promo.GvgServer.GetMatchLeaderboard(pm.GvgEventId, gm.JoinedGroup.Id, null);
	}

}
