/*
 * Tracks a community event promo: it polls the server for the shared progress total and goal
 * thresholds, uploads the droplets the player collected locally, and advances the promo's progress
 * as thresholds are passed. OnPostLoadInit wires dependencies and loads save data;
 * HandlePromoChanged starts tracking a community promo and sends a request at once; OnUpdate then
 * repeats requests on intervals read from remote constants. Both kinds of server reply end in
 * CommunityProgressCallback, which stores the goals, moves goalIndex and updates the save. The
 * save holds the last event, its goal index and its rewards, so rewards for goals reached after
 * the saved index can be granted through ExpiredEventCallback. OnUpdate also shows a thank-you
 * popup that grants pending droplets.
 */
using pellaNo;
using pellaNo.Objects;
using pellaNo.Web;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SaveDict = System.Collections.Generic.Dictionary<string, object>;

public class CommunityEventManager : gtComponent
{
	public delegate void ServerResponseDelegate(int progress, int[] goals);

	private const string playerMaxContributionKey = "dropletcontributionmax";

	private const string playerContributionKey = "dropletcontribution";

	private const string saveFileName = "CEManager";

	private const string activeEventIdKey = "eventId";

	private const string goalIndexKey = "goalIndex";

	private const string rewardsKey = "rewards";

	private const string rewardTypeKey = "rewardType";

	private const string amountKey = "amount";

	private const string costKey = "cost";

	private const string stringValKey = "stringVal";

	[SerializeField]
	private string communityProgressIntervalKey;

	[SerializeField]
	private string playerProgressIntervalKey;

	private string activeEventId = string.Empty;

	/// <summary>
	/// -1 means no goal has been reached, and goalIndex + 1 is the next goal to reach.
	/// HandlePromoChanged sets it to the promo's CurrentEventProgress minus one.
	/// </summary>
	private int goalIndex = -1;

	/// <summary>
	/// Every slot starts at int.MaxValue, so before the first server reply no goal counts as
	/// reached and CommunityGoal returns the maximum.
	/// </summary>
	private int[] communityGoals = new int[]
	{
		2147483647,
		2147483647,
		2147483647,
		2147483647
	};

	private int communityProgress;

	/// <summary>
	/// Unix seconds of the last request of each kind. They start at 0, so the first interval check
	/// in OnUpdate passes as soon as an interval is set.
	/// </summary>
	private uint communityProgressTimeChecked;

	private uint playerProgressTimeChecked;

	private bool dropletsPopupIsActive;

	/// <summary>
	/// Amount sent in the latest upload. It is subtracted from the local count when the server
	/// answers, so droplets collected in the meantime are kept.
	/// </summary>
	private int sentDroplets;

	private CommunityEventNetwork networkLayer;

	private gtRemoteConstantsManager remoteManager;

	private Player player;

	private PromoManager promoManager;

	private UIManager uiMan;

	private VariableTable varTable;

	private QuestManager questMan;

	private SaveGameManager saveManager;

	private SaveFile saveData;

	/// <summary>
	/// Event id, goal index and rewards read from the save; ExpiredEventCallback compares them with
	/// the active event.
	/// </summary>
	private string savedEventId = string.Empty;

	private int savedGoalIndex;

	private List<PromoReward> savedPromoRewards;

	public int CommunityProgress
	{
		get
		{
			return this.communityProgress;
		}
		private set
		{
			this.communityProgress = value;
		}
	}

	/// <summary>
	/// Returns the goal after goalIndex; when goalIndex is the last slot, that goal itself; past
	/// the end, int.MaxValue. With goals [100,500,1000]: goalIndex -1 gives 100, 0 gives 500, 2
	/// gives 1000 and 3 gives int.MaxValue.
	/// </summary>
	public int CommunityGoal
	{
		get
		{
			if (this.communityGoals.Length > this.goalIndex + 1)
			{
				return this.communityGoals[this.goalIndex + 1];
			}
			if (this.communityGoals.Length > this.goalIndex)
			{
				return this.communityGoals[this.goalIndex];
			}
			return int.MaxValue;
		}
	}

	public int GoalIndex
	{
		get
		{
			return this.goalIndex;
		}
	}

	/// <summary>
	/// The order matters here. networkLayer is created first because a loaded save for another
	/// event sends a request through it, and saveManager must be set before ProcessSaveData.
	/// remoteManager, player and promoManager stay null when NetworkManager or its constants are
	/// missing, and the promo change handler is subscribed only when they are present.
	/// </summary>
	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();
		this.networkLayer = new CommunityEventNetwork();
		NetworkManager gtComponent = GameManager.Instance.GetGtComponent<NetworkManager>();
		if (gtComponent != null)
		{
			this.remoteManager = gtComponent.RemoteConstantManager;
			if (this.remoteManager != null)
			{
				this.player = GameManager.Instance.GetGtComponent<Player>();
				this.promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
				this.promoManager.OnPromoChanged += new PromoManager.PromoActivated(this.HandlePromoChanged);
			}
		}
		this.uiMan = GameManager.Instance.GetGtComponent<UIManager>();
		this.varTable = GameManager.Instance.GetGtComponent<VariableTable>();
		this.questMan = GameManager.Instance.GetGtComponent<QuestManager>();
		this.saveManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
		// activeEventId is still empty at this point, so any non-empty saved event id counts as
		// different and starts the saved reward check.
		this.ProcessSaveData();
		// Registered after ProcessSaveData, so saveData has been created or loaded before a save
		// can call back here.
		this.saveManager.OnGameSaveHighestTriggered += new pellaNo.Manager.gtSaveGameManager.SaveGameCallback(this.OnSaveTriggered);
	}

	public override void OnFirstPostFadeIn(gtLocationData sceneData)
	{
	}

	protected override void OnUpdate()
	{
		// Nothing runs, not even the base update, while time is syncing with the server.
		if (GameManager.Instance.SyncingTimeWithServer)
		{
			return;
		}
		base.OnUpdate();
		if (this.networkLayer != null && this.remoteManager != null && !string.IsNullOrEmpty(this.activeEventId) && this.promoManager != null && this.promoManager.CurrentEvent != null)
		{
			Promo activePromo = this.promoManager.GetActivePromo(PromoTypes.Community);
			// Polls only while the active community promo is the event that HandlePromoChanged
			// recorded.
			if (activePromo != null && activePromo.PromoID == this.activeEventId)
			{
				uint num = gtTime.SecondsSince1970(false);
				uint num2 = 0u;
				// An interval of 0, which is also the default when the key is missing, turns that
				// request off.
				num2 = this.remoteManager.Get<uint>(this.playerProgressIntervalKey, num2);
				int num3 = (this.player != null) ? this.player.Data.GetValue("droplets") : 0;
				// Uploading comes first; a progress-only poll is considered only in a frame where
				// no upload was due. For example, with a 60 s interval and the last upload at
				// t=1000, the next upload can go at t>=1060 if droplets > 0.
				if (num3 > 0 && num2 != 0u && num >= this.playerProgressTimeChecked + num2)
				{
					this.sentDroplets = num3;
					this.networkLayer.IncrementCommunityProgress(this.activeEventId, num3, new CommunityEventManager.ServerResponseDelegate(this.PlayerProgressCallback));
					this.playerProgressTimeChecked = num;
				}
				else
				{
					uint num4 = 0u;
					num4 = this.remoteManager.Get<uint>(this.communityProgressIntervalKey, num4);
					if (num4 != 0u && num >= this.communityProgressTimeChecked + num4)
					{
						this.networkLayer.GetCommunityProgress(this.activeEventId, new CommunityEventManager.ServerResponseDelegate(this.CommunityProgressCallback));
						this.communityProgressTimeChecked = num;
					}
				}
			}
		}
		// The popup waits for fade-in, no open UI screen or UI scene, and no active quest chat.
		// dropletsPopupIsActive keeps a second popup from opening while one is shown.
		if (!this.dropletsPopupIsActive && base.HasFadedIn && this.varTable != null && this.varTable.GetValue("droplets_pending") > 0 && this.uiMan != null && this.uiMan.CurrentUIScreen == null && !this.uiMan.IsInUISceneScreen() && this.questMan != null && !this.questMan.HasCallChat && this.questMan.ActiveChat == null)
		{
			PopupManager gtComponent = GameManager.Instance.GetGtComponent<PopupManager>();
			if (gtComponent != null)
			{
				this.dropletsPopupIsActive = true;
				string text = GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager.Get<string>("special_iap_message", "Thank you for your purchase!");
				gtComponent.PopupSimple("Thank you!", text, "ok", delegate(SimplePopup p)
				{
					RewardManager gtComponent2 = GameManager.Instance.GetGtComponent<RewardManager>();
					if (gtComponent2 != null)
					{
						// The pending amount is read when the popup is closed, not when it opened,
						// and is zeroed only after it is granted.
						gtComponent2.GenerateReward(Camera.main.transform.position, gtHelpers.Hash("promoEvent"), this.varTable.GetValue("droplets_pending"), string.Empty, true);
						this.varTable.SetValue("droplets_pending", 0);
						this.dropletsPopupIsActive = false;
					}
				}, "popup_generic", true, false);
			}
		}
	}

	/// <summary>
	/// Adds a verified purchase to both the lifetime contribution counter and the droplets waiting
	/// for upload, unless the contribution has already reached the remote cap. The check uses the
	/// value before adding, so one purchase can pass the cap: at 90 of 100, adding 20 gives 110.
	/// Any open IAP screen is closed afterwards.
	/// </summary>
	public void RedeemOnReceiptVerified(int amount)
	{
		if (this.player != null)
		{
			int value = this.varTable.GetValue("dropletcontribution");
			int num = this.remoteManager.Get<int>("dropletcontributionmax", 2147483647);
			if (value < num)
			{
				this.varTable.SetValue("dropletcontribution", value + amount);
				this.player.Data.IncrementValue("droplets", amount);
			}
		}
		if (this.uiMan != null && this.uiMan.CurrentUIScreen != null)
		{
			IAPScreen iapscreen = this.uiMan.CurrentUIScreen as IAPScreen;
			if (iapscreen != null)
			{
				iapscreen.OnBackButton(false, null, null, string.Empty);
			}
		}
	}

	/// <summary>
	/// Returns the fraction of progress between the current goal and the next one. With goals
	/// [100,500,1000], goalIndex 0 and progress 300, the base is 100 and CommunityGoal is 500, so
	/// (300-100)/(500-100) = 0.5. With goalIndex -1, or at the last goal, the base is 0.
	/// </summary>
	public float GetCommunityProgressPercentDisplay()
	{
		int num = 0;
		if (this.goalIndex + 1 > 0 && this.communityGoals.Length > this.goalIndex + 1)
		{
			num = this.communityGoals[this.goalIndex];
		}
		float result = (float)(this.CommunityProgress - num) / (float)(this.CommunityGoal - num);
		return result;
	}

	/// <summary>
	/// Handles only community promos. It records the event and goal index, then sends an immediate
	/// upload of any held droplets or, if there are none, a plain progress request. It resets the
	/// matching timer so OnUpdate waits a full interval.
	/// </summary>
	private void HandlePromoChanged(Promo promo)
	{
		if (promo == null || promo.PromoType != PromoTypes.Community)
		{
			return;
		}
		this.activeEventId = promo.PromoID;
		this.goalIndex = promo.CurrentEventProgress - 1;
		// Loads nothing new after the first call, because LoadSavedData and SetupSaveData act only
		// while saveData is null.
		this.ProcessSaveData();
		uint num = gtTime.SecondsSince1970(false);
		int value = this.player.Data.GetValue("droplets");
		if (value != 0)
		{
			this.sentDroplets = value;
			this.networkLayer.IncrementCommunityProgress(this.activeEventId, value, new CommunityEventManager.ServerResponseDelegate(this.PlayerProgressCallback));
			this.playerProgressTimeChecked = num;
		}
		else
		{
			this.networkLayer.GetCommunityProgress(this.activeEventId, new CommunityEventManager.ServerResponseDelegate(this.CommunityProgressCallback));
			this.communityProgressTimeChecked = num;
		}
	}

	/// <summary>
	/// Both server replies end here. It copies the goals and finds the highest goal reached. If the
	/// active promo's progress has not caught up, the difference from goalIndex is awarded, and an
	/// open Promos screen showing a community promo is closed and reopened. goalIndex then follows
	/// the server and the save is updated. For example, goalIndex 0, promo progress 1 and progress
	/// 600 with goals [100,500,1000] give index 1; since 1 &lt;= 1, one step is awarded.
	/// </summary>
	private void CommunityProgressCallback(int progress, int[] goals)
	{
		this.CommunityProgress = progress;
		this.communityGoals = new int[goals.Length];
		goals.CopyTo(this.communityGoals, 0);
		int communityGoalIndex = this.GetCommunityGoalIndex(progress, goals, this.goalIndex);
		Promo activePromo = this.promoManager.GetActivePromo(PromoTypes.Community);
		if (activePromo != null && activePromo.CurrentEventProgress <= communityGoalIndex)
		{
			activePromo.AwardEventProgress(communityGoalIndex - this.goalIndex, false);
			UIManager uiMan = GameManager.Instance.GetGtComponent<UIManager>();
			if (uiMan.CurrentUIScreenName == "Promos" && uiMan.CurrentUIScreen != null)
			{
				PromoScreen component = uiMan.CurrentUIScreen.GetComponent<PromoScreen>();
				if (component != null && component.CurrentPromo != null && component.CurrentPromo.PromoType == PromoTypes.Community)
				{
					PromoScreen.OpenData openData;
					openData.promoId = component.CurrentPromo.PromoID;
					openData.openGacha = false;
					component.Close(false, delegate
					{
						uiMan.OpenScreen("Promos", openData, string.Empty);
					}, null, string.Empty);
				}
			}
		}
		this.goalIndex = communityGoalIndex;
		this.UpdateSaveData();
	}

	private void PlayerProgressCallback(int progress, int[] goals)
	{
		if (this.player != null)
		{
			// The server has accepted the contribution, so the amount sent is removed from the local
			// counter before the progress is applied.
			this.player.Data.SetValue("droplets", this.player.Data.GetValue("droplets") - this.sentDroplets);
			this.sentDroplets = 0;
		}
		// The upload reply carries the same count and goals as a progress poll, so it gets the
		// same handling.
		this.CommunityProgressCallback(progress, goals);
	}

	/// <summary>
	/// Handles the reply for a saved event that differs from the active one: grants each saved
	/// reward for goals reached after savedGoalIndex, then clears the saved rewards. The first load
	/// runs before the active event is known, so a saved event that is active by the reply is left
	/// to its promo.
	/// </summary>
	private void ExpiredEventCallback(int progress, int[] goals)
	{
		// savedGoalIndex is the fallback, so progress of 0 or null goals leave nothing to grant.
		int communityGoalIndex = this.GetCommunityGoalIndex(progress, goals, this.savedGoalIndex);
		if (communityGoalIndex > this.savedGoalIndex && this.savedEventId != this.activeEventId)
		{
			List<PromoReward> list = new List<PromoReward>();
			bool flag = false;
			// Saved rewards are indexed by goal index. For example, savedGoalIndex 0 and a new
			// index of 2 try rewards 1 and 2 when they exist and are non-null.
			for (int i = this.savedGoalIndex + 1; i <= communityGoalIndex; i++)
			{
				if (this.savedPromoRewards.Count > i && this.savedPromoRewards[i] != null)
				{
					bool flag2 = this.promoManager.GivePromoReward(this.savedPromoRewards[i], false, PromoTypes.Community, progress, "boogers", false);
					if (flag2)
					{
						list.Add(this.savedPromoRewards[i]);
						// Any gold reward switches to the popup whose close opens gift boxes.
						if (this.savedPromoRewards[i].RewardType == PromoRewardTypes.GOLD)
						{
							flag = true;
						}
					}
				}
			}
			if (list.Count > 0)
			{
				PopupManager gtComponent = GameManager.Instance.GetGtComponent<PopupManager>();
				ListManager gtComponent2 = GameManager.Instance.GetGtComponent<ListManager>();
				if (gtComponent != null)
				{
					// The text is drawn from random lists: the single-reward text, replaced by the
					// multi-reward text when two or more rewards were given.
					string text = gtComponent2.GetRandomItem(gtHelpers.Hash("popup_text:event_reward_single"));
					if (list.Count > 1)
					{
						text = gtComponent2.GetRandomItem(gtHelpers.Hash("popup_text:event_reward_multi"));
					}
					string randomItem = gtComponent2.GetRandomItem(gtHelpers.Hash("popup_text:event_reward_title"));
					if (flag)
					{
						gtComponent.PopupGiftContents(randomItem, text, "Collect", list.ToArray(), null, new GiftContentsPopup.GiftContentsPopupDelegate(this.promoManager.OpenGiftboxes), true);
					}
					else
					{
						gtComponent.PopupGiftContents(randomItem, text, "Collect", list.ToArray(), null, null, true);
					}
				}
			}
		}
		// Runs whether or not anything was granted, so the saved rewards are checked once;
		// UpdateSaveData then stores the active event in place of the saved one.
		this.savedPromoRewards.Clear();
		this.UpdateSaveData();
	}

	/// <summary>
	/// Scans from the highest goal down and returns the first index whose goal the progress meets.
	/// If none is met, progress is 0 or less, or goals is null, it returns defaultIndex. With goals
	/// [100,500,1000], progress 600 gives 1 and progress 50 gives defaultIndex.
	/// </summary>
	private int GetCommunityGoalIndex(int progress, int[] goals, int defaultIndex)
	{
		int result = defaultIndex;
		if (goals != null && progress > 0)
		{
			for (int i = goals.Length - 1; i >= 0; i--)
			{
				if (progress >= goals[i])
				{
					result = i;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Finalizes saveData and registers it under the given bucket, passing the dirty flag read
	/// before finalizing. Returns false and logs a warning when there is no saveData or finalizing
	/// fails.
	/// </summary>
	private bool OnSaveTriggered(string bucket)
	{
		if (this.saveData != null)
		{
			bool dirty = this.saveData.Dirty;
			if (this.saveData.DoFinalize())
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(this.saveData, bucket, dirty);
				return true;
			}
		}
		gtLogger.LogWarning("CEManager", "Failed to finalize save data. Must not have loaded or set up save data yet.");
		return false;
	}

	private void ProcessSaveData()
	{
		Dictionary<string, object> dictionary = (Dictionary<string, object>)this.saveManager.GetSaveData("CEManager");
		if (dictionary != null)
		{
			this.LoadSavedData(dictionary);
		}
		else
		{
			this.SetupSaveData();
		}
	}

	/// <summary>
	/// Acts only when the data has a META key and saveData does not exist yet; it then wraps the
	/// data in a SaveFile. When the saved event id is non-empty, differs from the active one and
	/// has a goal index, it reads the saved rewards and requests that event's progress, returning
	/// true. Conversion errors are logged and leave the wrapped save in place.
	/// </summary>
	private bool LoadSavedData(Dictionary<string, object> loadedData)
	{
		if (loadedData.ContainsKey("META") && this.saveData == null)
		{
			this.saveData = new SaveFile(new SaveMetaData("CEManager", 1), loadedData);
			if (loadedData.ContainsKey("eventId"))
			{
				try
				{
					string text = Convert.ToString(loadedData["eventId"]);
					this.savedEventId = text;
					if (!string.IsNullOrEmpty(text) && text != this.activeEventId && loadedData.ContainsKey("goalIndex"))
					{
						int num = Convert.ToInt32(loadedData["goalIndex"]);
						this.savedGoalIndex = num;
						List<PromoReward> promoRewards = this.DeserializePromoRewards(loadedData);
						this.AwardPromoRewards(promoRewards, text);
						return true;
					}
				}
				catch (Exception ex)
				{
					gtCrittercism.LogHandledException(ex);
				}
			}
		}
		return false;
	}

	/// <summary>
	/// A new save starts with the current event id and goal index and no rewards; UpdateSaveData
	/// refreshes these values later.
	/// </summary>
	private void SetupSaveData()
	{
		if (this.saveData == null)
		{
			this.saveData = new SaveFile(new SaveMetaData("CEManager", 1));
			this.saveData.AddToSave("eventId", this.activeEventId);
			this.saveData.AddToSave("goalIndex", this.goalIndex);
			this.saveData.AddToSave("rewards", null);
		}
	}

	/// <summary>
	/// Always writes the active event and goal index. Rewards are rewritten only when the active
	/// event differs from the one loaded from the save: they come from the active promo when its
	/// progress is at most goalIndex + 1, and null is stored otherwise.
	/// </summary>
	private void UpdateSaveData()
	{
		if (this.saveData != null)
		{
			this.saveData.UpdateInSave("eventId", this.activeEventId, false);
			this.saveData.UpdateInSave("goalIndex", this.goalIndex, false);
			if (this.activeEventId != this.savedEventId)
			{
				object obj = null;
				Promo activePromo = this.promoManager.GetActivePromo(PromoTypes.Community);
				if (activePromo != null && activePromo.CurrentEventProgress <= this.goalIndex + 1)
				{
					List<PromoReward> rewards = activePromo.Rewards;
					if (rewards != null && rewards.Count > 0)
					{
						obj = this.SerializePromoRewards(rewards);
					}
				}
				this.saveData.UpdateInSave("rewards", obj, false);
			}
		}
	}

	/// <summary>
	/// Each reward becomes a dictionary with its type name, amount, cost and stringVal1 to
	/// stringVal5. Null entries and types with no enum name are skipped, so the result can be
	/// shorter than the input.
	/// </summary>
	private List<SaveDict> SerializePromoRewards(List<PromoReward> promoRewards)
	{
		List<SaveDict> list = new List<SaveDict>();
		using (List<PromoReward>.Enumerator enumerator = promoRewards.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				PromoReward promoReward = enumerator.Current;
				if (promoReward != null)
				{
					SaveDict saveDict = new SaveDict();
					string name = Enum.GetName(typeof(PromoRewardTypes), promoReward.RewardType);
					if (string.IsNullOrEmpty(name))
					{
						continue;
					}
					saveDict.Add("rewardType", name);
					saveDict.Add("amount", promoReward.Amount);
					saveDict.Add("cost", promoReward.Cost);
					int num = 1;
					saveDict.Add("stringVal" + num, promoReward.StringValue1);
					num++;
					saveDict.Add("stringVal" + num, promoReward.StringValue2);
					num++;
					saveDict.Add("stringVal" + num, promoReward.StringValue3);
					num++;
					saveDict.Add("stringVal" + num, promoReward.StringValue4);
					num++;
					saveDict.Add("stringVal" + num, promoReward.StringValue5);
					list.Add(saveDict);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Reverses SerializePromoRewards. Fields missing from an entry keep the PromoReward defaults,
	/// and items that are not dictionaries are skipped. Any parse error, such as an unknown type
	/// name, stops the loop and returns the rewards read so far.
	/// </summary>
	private List<PromoReward> DeserializePromoRewards(SaveDict promoRewardDict)
	{
		List<PromoReward> list = new List<PromoReward>();
		try
		{
			if (promoRewardDict.ContainsKey("rewards"))
			{
				IEnumerable enumerable = promoRewardDict["rewards"] as IEnumerable;
				if (enumerable != null)
				{
					foreach (object obj in enumerable)
					{
						SaveDict saveDict = obj as SaveDict;
						if (saveDict != null)
						{
							PromoReward promoReward = new PromoReward();
							if (saveDict.ContainsKey("rewardType"))
							{
								PromoRewardTypes rewardType = (PromoRewardTypes)Enum.Parse(typeof(PromoRewardTypes), Convert.ToString(saveDict["rewardType"]));
								promoReward.RewardType = rewardType;
							}
							if (saveDict.ContainsKey("amount"))
							{
								promoReward.Amount = Convert.ToInt32(saveDict["amount"]);
							}
							if (saveDict.ContainsKey("cost"))
							{
								promoReward.Cost = Convert.ToInt32(saveDict["cost"]);
							}
							int num = 1;
							if (saveDict.ContainsKey("stringVal" + num))
							{
								promoReward.StringValue1 = Convert.ToString(saveDict["stringVal" + num]);
							}
							num++;
							if (saveDict.ContainsKey("stringVal" + num))
							{
								promoReward.StringValue2 = Convert.ToString(saveDict["stringVal" + num]);
							}
							num++;
							if (saveDict.ContainsKey("stringVal" + num))
							{
								promoReward.StringValue3 = Convert.ToString(saveDict["stringVal" + num]);
							}
							num++;
							if (saveDict.ContainsKey("stringVal" + num))
							{
								promoReward.StringValue4 = Convert.ToString(saveDict["stringVal" + num]);
							}
							num++;
							if (saveDict.ContainsKey("stringVal" + num))
							{
								promoReward.StringValue5 = Convert.ToString(saveDict["stringVal" + num]);
							}
							list.Add(promoReward);
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			gtCrittercism.LogHandledException(ex);
		}
		return list;
	}

	/// <summary>
	/// Keeps the saved rewards for ExpiredEventCallback, then requests the saved event's progress
	/// with that method as the callback.
	/// </summary>
	private void AwardPromoRewards(List<PromoReward> savedPromoRewards, string savedEventId)
	{
		this.savedPromoRewards = savedPromoRewards;
		this.networkLayer.GetCommunityProgress(savedEventId, new CommunityEventManager.ServerResponseDelegate(this.ExpiredEventCallback));
	}
}
