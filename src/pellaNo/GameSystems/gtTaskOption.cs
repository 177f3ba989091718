using System;
using System.Collections.Generic;
using pellaNo.Analytics;
using pellaNo.Manager;
using pellaNo.Objects;
using UnityEngine;

namespace pellaNo.GameSystems
{
	/// <summary>
	/// A task option contains information about the costs to complete a unit of work, clicks required and rewards for work completed
	/// </summary>
	public class gtTaskOption
	{
		public const string TargetIdKey = "target_id";
		public const string TitleKey = "text";
		public const string MinLevelKey = "min_level";
		public const string MaxLevelKey = "max_level";
		public const string MinFameKey = "min_fame";
		public const string MaxFameKey = "max_fame";
		public const string TotalClicksKey = "total_clicks";
		public const string CostsKey = "costs";
		public const string PerClickCostsKey = "per_click_costs";
		public const string FirstTimeCostsKey = "first_time_costs";
		public const string ProjectKey = "project";
		public const string RewardsKey = "rewards";
		public const string FameRewardKey = "famereward";
		public const string EnergyRewardKey = "energyreward";
		public const string EnergyRewardAmountKey = "amount";
		public const string EnergyRewardChanceKey = "chance";
		public const string CooldownKey = "cooldown";
		public const string VarReqsKey = "var_reqs";
		public const string VarChangesKey = "var_changes";
		public const string EventNameKey = "name";
		public const string EventParamsKey = "params";
		public const string EventKey = "event";
		public const string MasteryKey = "mastery";
		public const string PartyTypeKey = "partyType";
		private string text = string.Empty;									// The text that would display on the dialog about this task
		private int minLevel;																// The minimum level to see this task option
		private int maxLevel;																// The maximum level to allow for this task option
		private double minFame;															// the minimum amount of fame to see this task option
		private double maxFame;															// the maximum amount of fame to allow this task option
		private int totalClicksRequired;					// the number of clicks required to complete this task option
		private int totalClicks;							// the number of clicks made on this task option
		private List<TaskCurrency> perClickCosts = new List<TaskCurrency>();						// the costs required to reach the next step in this task option
		private List<TaskCurrency> firstTimeCosts = new List<TaskCurrency>();
		private List<TaskCurrency> rewards = new List<TaskCurrency>();				// the rewards for completing this task option
		private double fameReward;										// the fame rewards for completing the task option
		private int gemReward;											// the gem rewards for completing the task option
		private float gemRewardChance;									// the chance to get a gem reward
		private int energyRewardAmount;									// the energy rewards for compelting the task option
		private float energyRewardChance;									// the chance to get an energy reward
		private int cooldown;												// the amount of time to cooldown this task option
		private uint cooldownTimer;										// the time in secondssince1970 of when this task option will finish cooldown
		private List<TaskVarReq> varReqs = new List<TaskVarReq>();						// the variables that need to be met to see this task option
		private List<TaskVarChange> varChanges = new List<TaskVarChange>();				// the variable changes to complete this task option
		private TaskEvent evnt;											// a custom event to trigger for completing this task option
		private string mastery = string.Empty;									// mastery that is awarded for this task option
		private string partyType = string.Empty;
		public gtTaskOption() { }

		public string TaskTargetId { get; set; }

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public int MinLevel
		{
			get { return minLevel; }
			set { minLevel = value; }
		}

		public int MaxLevel
		{
			get { return maxLevel; }
			set { maxLevel = value; }
		}
		
		public double MinFame
		{
			get { return minFame; }
			set { minFame = value; }
		}

		public double MaxFame
		{
			get { return maxFame; }
			set { maxFame = value; }
		}

		public int TotalClicksRequired
		{
			get { return totalClicksRequired; }
			set { totalClicksRequired = value; }
		}

		public int TotalClicks
		{
			get { return totalClicks; }
			set { totalClicks = value; }
		}

		public List<TaskCurrency> PerClickCosts
		{
			get { return perClickCosts; }
			set { perClickCosts = value; }
		}

		public List<TaskCurrency> FirstTimeCosts
		{
			get { return firstTimeCosts; }
			set { firstTimeCosts = value; }
		}

		public List<TaskCurrency> Rewards
		{
			get { return rewards; }
			set { rewards = value; }
		}

		public double FameReward
		{
			get { return fameReward; }
			set { fameReward = value; }
		}

		public int GemReward
		{
			get
			{
				return gemReward;
			}
			set
			{
				gemReward = value;
			}
		}

		public float GemRewardChance
		{
			get
			{
				return gemRewardChance;
			}
			set
			{
				gemRewardChance = value;
			}
		}

		public int EnergyRewardAmount
		{
			get
			{
				return energyRewardAmount;
			}
			set
			{
				energyRewardAmount = value;
			}
		}

		public float EnergyRewardChance
		{
			get
			{
				return energyRewardChance;
			}
			set
			{
				energyRewardChance = value;
			}
		}

		public int Cooldown
		{
			get
			{
				return cooldown;
			}
			set
			{
				cooldown = value;
			}
		}

		public uint CooldownTimer
		{
			get
			{
				return cooldownTimer;
			}
			set
			{
				cooldownTimer = value;
			}
		}

		public List<TaskVarReq> VarReqs
		{
			get
			{
				return varReqs;
			}
			set
			{
				varReqs = value;
			}
		}

		public List<TaskVarChange> VarChanges
		{
			get { return varChanges; }
			set { varChanges = value;
			}
		}

		public TaskEvent Event
		{
			get
			{
				return evnt;
			}
			set
			{
				evnt = value;
			}
		}

		public string Mastery { get { return mastery; } set { mastery = value; } }
		public string PartyType { get { return partyType; } set { partyType = value; } }
		public bool IsPartyTask { get; set; }

		public virtual bool IsOptionComplete()
		{
			// Zero required clicks makes the option complete from the start, so Progress can never
			// advance it.
			return totalClicks >= totalClicksRequired;
		}

		public virtual bool IsFinishedCooldown()
		{
			// CooldownTimer holds an absolute end time in Unix seconds; the default of 0 means the
			// option is ready.
			return CooldownTimer <= gtTime.SecondsSince1970();
		}

		public virtual bool PassVarReqs()
		{
			return CheckVarReqs();
		}

		public virtual bool CompleteOnlyOnce()
		{
			// unique task options, you can only complete once
			return (PartyType == "host" || PartyType == "guest");
		}

		public virtual void ResetOption()
		{
			if (!CompleteOnlyOnce() || !IsOptionComplete())
			{
				totalClicks = 0;
			}
		}

		public virtual bool Progress()
		{
			if (this.IsOptionComplete())
			{
				return false;
			}
			// Costs are checked in full before anything is spent, so a click that fails spends
			// nothing.
			if (CanSpendCosts())
			{
				SpendCosts();
				this.TotalClicks += 1;
				return true;
			}
			return false;
		}

		private bool EventValid()
		{
			PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
			ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
			var projectInstance = projectManager.GetProjectInstance(gtLocation.CurrentLocation.Data);
			if (promoManager != null && projectInstance != null && promoManager.HasActivePromo())
			{
				var promoEvent = promoManager.GetActiveEventPromo();
				if (promoEvent != null)
				{
					// Any promo type other than Project matches when its kind of project is
					// active; Project only matches a plain project that is not a date, a collab or
					// a party.
					if (promoEvent.PromoEventType == PromoEventTypes.Any ||
						(promoEvent.PromoEventType == PromoEventTypes.Date && projectInstance.IsDate) ||
						(promoEvent.PromoEventType == PromoEventTypes.CollaborativeProject && projectInstance.ProjectDefinition.IsCollab()) ||
						(promoEvent.PromoEventType == PromoEventTypes.HouseParty && projectInstance.ProjectDefinition.IsParty))
					{
						return true;
					}
					if (promoEvent.PromoEventType == PromoEventTypes.Project && !projectInstance.IsDate && !projectInstance.ProjectDefinition.IsCollab() && !projectInstance.ProjectDefinition.IsParty)
					{
						return true;
					}
				}
			}
			return false;
		}

		public virtual void CompleteTaskOption(Vector3 rewardPosition, gtTask task)
		{
			gtRewardManager rewards = gtGameManager.Instance.GetGtComponent<gtRewardManager>();
			gtVariableTable variables = gtGameManager.Instance.GetGtComponent<gtVariableTable>();
			gtAnalyticsManager analyticsManager = gtGameManager.Instance.GetGtComponent<gtAnalyticsManager>();
			ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
			PartyManager partyManager = GameManager.Instance.GetGtComponent<PartyManager>();
			var projectInstance = projectManager.CurrentActiveProject;
			int projectRewardAmount = 0;
			for (int i = 0; i < Rewards.Count; i++)
			{
				string rewardType = Rewards[i].Name;
				string additionalTargetId = string.Empty;
				// Every "project" reward adds to the party progress total; on a date it is
				// generated as a "date" reward instead, and when the project is a party, the
				// reward carries the party's target id.
				if (string.Compare(rewardType, ProjectKey) == 0)
				{
					projectRewardAmount += Rewards[i].Amount;
					if (projectInstance != null)
					{
						var projectName = projectManager.GetProjectName(projectInstance.ProjectDefinition);
						if (partyManager.PartyProjectLookup.ContainsKey(projectName))
						{
							additionalTargetId = partyManager.PartyProjectLookup[projectName];
						}
						if (projectInstance.IsDate)
						{
							rewardType = "date";
						}
					}
				}

				// A promo reward is dropped unless an active promo matches the current project
				// type.
				if (rewardType == "promoEvent" && !this.EventValid())
				{
					continue;
				}
				rewards.GenerateReward(rewardPosition, rewardType, Rewards[i].Amount, additionalTargetId);
				if (rewardType == "cash")
				{
					analyticsManager.TaskSCSourceTotal += Rewards[i].Amount;
				}
				else if (rewardType == "gems")
				{
					analyticsManager.TaskHCSourceTotal += Rewards[i].Amount;
				}
			}

			// only deal with party progress if this is a party project (projectInstance) active while executing task (PartyType)
			if (projectInstance != null)
			{
				if (PartyType == "guest" || PartyType == "host")
				{
					GameManager.Instance.GetGtComponent<PartyManager>().IncrementPartyProgress(projectManager.GetProjectName(projectInstance.ProjectDefinition), projectRewardAmount);
				}
			}
			// Bonus rolls: Random.Range(0f, 1f) < chance, so a chance of 0.25 wins about one time
			// in four, and a chance of 1 or more always wins.
			if (EnergyRewardAmount > 0 && EnergyRewardChance > 0 && UnityEngine.Random.Range(0f, 1f) < EnergyRewardChance)
			{
				rewards.GenerateReward(rewardPosition, "energy", EnergyRewardAmount, string.Empty);
			}
			if (GemReward > 0 && GemRewardChance > 0 && UnityEngine.Random.Range(0f, 1f) < GemRewardChance)
			{
				rewards.GenerateReward(rewardPosition, "gems", GemReward, string.Empty);
				analyticsManager.TaskHCSourceTotal += GemReward;
			}

			for (int i = 0; i < VarChanges.Count; i++)
			{
				TaskVarChange change = VarChanges[i];
				int varValue = variables.GetValue(change.Name);

				// Change types other than "set" or "change" leave the value as it was, but it is
				// still written back.
				switch (change.Type)
				{
					case "set":
						varValue = change.Amount;
						break;
					case "change":
						varValue += change.Amount;
						break;
				}
				variables.SetValue(change.Name, varValue);
			}

			CooldownTimer = (uint)(gtTime.SecondsSince1970() + Cooldown);
		}

		public virtual bool CanSpendCosts()
		{
			// First-time costs apply only on the first click, when TotalClicks is 0, and must
			// match the same condition in SpendCosts.
			if (this.TotalClicks == 0)
			{
				for (int i = 0; i < FirstTimeCosts.Count; i++)
				{
					if (!gtGameManager.Instance.CheckCost(FirstTimeCosts[i].Name, FirstTimeCosts[i].Amount))
					{
						return false;
					}
				}
			}

			for (int i = 0; i < PerClickCosts.Count; i++)
			{
				if (!gtGameManager.Instance.CheckCost(PerClickCosts[i].Name, PerClickCosts[i].Amount))
				{
					return false;
				}
			}
			return true;
		}

		public virtual void SpendCosts()
		{
			if (this.TotalClicks == 0)
			{
				for (int i = 0; i < FirstTimeCosts.Count; i++)
				{
					gtGameManager.Instance.SpendCost(FirstTimeCosts[i].Name, FirstTimeCosts[i].Amount);
				}
			}
			for (int i = 0; i < PerClickCosts.Count; i++)
			{
				gtGameManager.Instance.SpendCost(PerClickCosts[i].Name, PerClickCosts[i].Amount);
			}
		}

		private bool CheckVarReqs()
		{
			for (int i = 0; i < VarReqs.Count; ++i)
			{
				// perform Costar test
				if (VarReqs[i].Name == "##_costar")
				{
					// check if there is an active costar
					var project = GameManager.Instance.GetGtComponent<ProjectManager>();
					var pInstance = project.GetProjectInstance(gtLocation.CurrentLocation.Data);
					if (pInstance == null || (pInstance != null && string.IsNullOrEmpty(pInstance.CostarNpcId)))
					{
						return false;
					}
				}
				else
				{
					int varValue = gtGameManager.Instance.GetGtComponent<gtVariableTable>().GetValue(VarReqs[i].Name);

					// Ranges is read as min/max pairs, all inclusive, and the value must fall
					// inside every pair, e.g. [0,5,3,9] passes only for values 3 to 5. A list with
					// an odd number of entries throws on its last index.
					for (int ii = 0; ii < VarReqs[i].Ranges.Count; ii += 2)
					{
						int min = VarReqs[i].Ranges[ii];
						int max = VarReqs[i].Ranges[ii + 1];
						if (varValue < min || varValue > max)
						{
							return false;
						}
					}
				}
			}
			return true;
		}
	}
}
