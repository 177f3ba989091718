using System;
using System.Collections.Generic;

namespace pellaNo.Manager
{
    /// @class pellaNo.Manager.QuestRewardData
    /// @brief A POD that contains a reward for a quest outcome.
    [Serializable]
    public class QuestRewardData
    {
        public int rewardAmount;
		public string rewardId = string.Empty;
	}

    [Serializable]
    public class QuestVarChangeData
    {
        public VarChangeType changeType;
        public int variableValue;
        public string variableName = string.Empty;
	}

    /// @class pellaNo.Manager.QuestEventData
    /// @brief A POD that triggers an event on quest completion.
    [Serializable]
    public class QuestEventData
    {
		public string eventType = string.Empty;
		public List<string> eventParams = new List<string>();
	}

    /// @class pellaNo.Manager.QuestOutcome
    /// @brief A POD that encapsulates what a quest's result (be it completion or failure), will entail.
    [Serializable]
    public class QuestOutcome
    {
		public List<QuestRewardData> outcomeRewards = new List<QuestRewardData>();
		public List<QuestVarChangeData> outcomeVarChanges = new List<QuestVarChangeData>();
		public List<QuestEventData> outcomeEvents = new List<QuestEventData>();
	}

    /// @class pellaNo.Manager.QuestGoalData
    /// @brief A POD that encapsulates a single goal of a quest and the outcome of completing it.
    [Serializable]
    public class QuestGoalData
    {
        /////////// The type of thing to check against goals
        //
        // if the input data for a goal is an integer range, it uses the range and additional minimum values
        // if it's just a list of valid values, it only needs hashData
        // if the input data for a goal is just an integer event, i.e. enter this scene x times, it'll only need max times to complete
        
        public int rangeMinimum;
        public int rangeMaximum;
        public int additionalMinimum;
        public string goalName = string.Empty;
        public string localizedName = string.Empty;

        public QuestOutcome goalCompletionOutcome = new QuestOutcome();

        public string goalCategory = string.Empty;		// the thing that corresponds to the type of input in the input data
		public string goalLocation = string.Empty;		// platform, store

		/// <summary>
		/// Number of matching progress calls needed; a value of 0 or less completes on the first
		/// match.
		/// </summary>
		public int timesToComplete = 1;

		public List<string> hashData = new List<string>();        // Data links to a glossaryID or a cardId, or it can be a required track ID for the 'You've Had This Track Looped X times' or whatever
    }

    [Serializable]
    public class QuestData
    {
        public int failTime;
        public bool absoluteTime;
		public bool hideTimer;
		public bool lowPriority;
		public bool hidePopup;

		public string questName = string.Empty;
		public string localizedName = string.Empty;

        public QuestOutcome successOutcome = new QuestOutcome();
		public QuestOutcome failOutcome = new QuestOutcome();
		
		public List<QuestGoalData> questGoals = new List<QuestGoalData>();
	}

	// GoalStatus and VarChangeType stand in their own files (GoalStatus.cs, VarChangeType.cs).

	/// @class pellaNo.Manager.ActiveGoal
	/// @brief A class used to keep track of the state of a Goal for the player
	[Serializable]
	public class ActiveGoal
	{
		/// <summary>
		/// Not serialized; relinked from quest definitions in Init after loading.
		/// </summary>
		[NonSerialized]
		public QuestGoalData linkedGoal;

		public GoalStatus currentStatus;
		public int progressCount;
		public int optionalNPCIndex;
		public string extraData = string.Empty;
	}

	/// @class pellaNo.Manager.ActiveQuest
	/// @brief A class used to keep track of active quests
	[Serializable]
	public class ActiveQuest
	{
		public int extraNumData;
		public uint startTime;
		/// <summary>
		/// Not serialized; Init relinks it by matching questIdentifier to a definition's questName.
		/// </summary>
		[NonSerialized]
		public QuestData linkedQuest;
		public bool goalsComplete;
		public string extraData = string.Empty;
		public string extraData2 = string.Empty;
		public string questIdentifier = string.Empty;

		public List<ActiveGoal> activeGoals = new List<ActiveGoal>();
	}

	/// @class pellaNo.Manager.gtQuestDataManager
	/// @brief Handles all quest-related functionalities: quests, goals, outcomes and their save notifications.
	public class gtQuestDataManager
	{
		////////////
		// member variables
		private List<QuestData> m_quests = new List<QuestData>();

		/// @var activeQuests
		/// @brief Currently active quests in the game.
		protected List<ActiveQuest> activeQuests = new List<ActiveQuest>();

        /////////////
        // delegates
        public delegate void QuestStartCallback(ActiveQuest newQuest);
        /// <summary>
        /// Each event starts with an empty handler so raising it never needs a null check.
        /// </summary>
        public event QuestStartCallback OnQuestStart = delegate (ActiveQuest q) {};

        public delegate void VariableAdjustCallback(QuestVarChangeData varAdjust);
        public event VariableAdjustCallback OnVariableAdjust = delegate (QuestVarChangeData v) {};

        public delegate void RewardCallback(QuestRewardData reward);
        public event RewardCallback OnReward = delegate (QuestRewardData r) {};

        public delegate void QuestEventCallback(QuestEventData qEvent);
        public event QuestEventCallback OnQuestEvent = delegate (QuestEventData q) {};

        public delegate void GoalCompleteCallback(ActiveQuest activeQuest, ActiveGoal completeGoal);
        public event GoalCompleteCallback OnGoalComplete = delegate (ActiveQuest a, ActiveGoal g) {};

        public delegate void GoalProgressedCallback(ActiveQuest activeQuest, ActiveGoal goal);
        public event GoalProgressedCallback OnGoalProgressed = delegate (ActiveQuest a, ActiveGoal g) {};

        public delegate void GoalResetCallback(ActiveQuest activeQuest, ActiveGoal resetGoal);
        public event GoalResetCallback OnGoalReset = delegate (ActiveQuest a, ActiveGoal g) {};

        public delegate void QuestCompleteCallback(ActiveQuest completeQuest);
        public event QuestCompleteCallback OnQuestComplete = delegate (ActiveQuest c) {};

        public delegate void QuestCollectedCallback(ActiveQuest collectedQuest);
        public event QuestCollectedCallback OnQuestCollected = delegate (ActiveQuest c) {};

        public delegate void QuestFailedCallback(ActiveQuest failedQuest);
        public event QuestFailedCallback OnQuestFailed = delegate (ActiveQuest f) {};

        ////////////
        //start save delegates

        public delegate void SaveTriggerCallback();
        public event SaveTriggerCallback OnSaveTrigger = delegate () {};

        public delegate void SaveStartup();
        public event SaveStartup OnSaveStartup = delegate () {};

        public delegate void AddQuestToSave(ActiveQuest quest);
        public event AddQuestToSave OnAddQuestToSave = delegate (ActiveQuest a) {};

        public delegate void RemoveQuestFromSave(ActiveQuest quest);
        public event RemoveQuestFromSave OnRemoveQuestFromSave = delegate (ActiveQuest a) {};

        public delegate void UpdateQuestInSave(ActiveQuest quest);
        public event UpdateQuestInSave OnUpdateQuestInSave = delegate (ActiveQuest a) {};

        ///////////
        //end save delegates

        /// @fn void AddQuestDataToList(QuestData quest)
        /// @brief Adds a quest to the master list after validating it.
        /// @param quest The quest to add to the database
        public void AddQuestDataToList(QuestData quest, bool isRandomProject = false)
		{
			if (quest.questName.Length == 0)
			{
				gtLogger.LogWarning("managers", "Warning: Quest has a blank name. Skipping adding it to the quest list.");
				return;
			}

			// int.MaxValue marks "no existing quest with this name".
			int existingIndex = int.MaxValue;
			for (int i = 0; i < m_quests.Count; ++i)
			{
				// Names are compared by hash, so two names with the same hash count as duplicates.
				if (gtHelpers.Hash(quest.questName) == gtHelpers.Hash(m_quests[i].questName))
				{
					existingIndex = i;
					// skip if it's not a random project
					if (!isRandomProject)
					{
						return;
					}
				}
			}
			// Each check below rejects the whole quest on the first blank field; nothing is
			// partially added.
			if (quest.questGoals.Count == 0)
			{
				gtLogger.LogWarning("managers", String.Format("Warning: Quest {0} contains no goals. Skipping adding it to the quest list.", quest.questName));
				return;
			}
			// Only success outcome events are checked here; success rewards and var changes are
			// not validated.
			for (int i = 0; i < quest.successOutcome.outcomeEvents.Count; ++i)
			{
				if (quest.successOutcome.outcomeEvents[i].eventType.Length == 0)
				{
					gtLogger.LogWarning("managers", String.Format("Warning: One of quest {0}'s success outcome events does not have an event type. Skipping adding it to the quest list.", quest.questName));
					return;
				}
			}
			for (int i = 0; i < quest.failOutcome.outcomeRewards.Count; ++i)
			{
				if (quest.failOutcome.outcomeRewards[i].rewardId.Length == 0)
				{
					gtLogger.LogWarning("managers", String.Format("Warning: One of quest {0}'s fail outcome rewards does not have an id. Skipping adding it to the quest list.", quest.questName));
					return;
				}
			}
			for (int i = 0; i < quest.failOutcome.outcomeVarChanges.Count; ++i)
			{
				if (quest.failOutcome.outcomeVarChanges[i].variableName.Length == 0)
				{
					gtLogger.LogWarning("managers", String.Format("Warning: One of quest {0}'s fail outcome var changes does not have a varable name. Skipping adding it to the quest list.", quest.questName));
					return;
				}
			}
			for (int i = 0; i < quest.failOutcome.outcomeEvents.Count; ++i)
			{
				if (quest.failOutcome.outcomeEvents[i].eventType.Length == 0)
				{
					gtLogger.LogWarning("managers", String.Format("Warning: One of quest {0}'s fail outcome events does not have an event type. Skipping adding it to the quest list.", quest.questName));
					return;
				}
			}
			for (int i = 0; i < quest.questGoals.Count; ++i)
			{
				if (quest.questGoals[i].goalCategory.Length == 0)
				{
					gtLogger.LogWarning("managers", String.Format("Warning: Quest {0}, goal {1} does not have a goalCategory specified. Skipping adding it to the quest list.", quest.questName, quest.questGoals[i].goalName));
					return;
				}
				for (int j = 0; j < quest.questGoals[i].goalCompletionOutcome.outcomeRewards.Count; ++j)
				{
					if (quest.questGoals[i].goalCompletionOutcome.outcomeRewards[j].rewardId.Length == 0)
					{
						gtLogger.LogWarning("managers", String.Format("Warning: One of the rewards for the outcome of quest {0}, goal {1} does not have an id. Skipping adding it to the quest list.", quest.questName, quest.questGoals[i].goalName));
						return;
					}
				}
				for (int j = 0; j < quest.questGoals[i].goalCompletionOutcome.outcomeVarChanges.Count; ++j)
				{
					if (quest.questGoals[i].goalCompletionOutcome.outcomeVarChanges[j].variableName.Length == 0)
					{
						gtLogger.LogWarning("managers", String.Format("Warning: One of the varchanges for the outcome of quest {0}, goal {1} does not have a variable name. Skipping adding it to the quest list.", quest.questName, quest.questGoals[i].goalName));
						return;
					}
				}
				for (int j = 0; j < quest.questGoals[i].goalCompletionOutcome.outcomeEvents.Count; ++j)
				{
					if (quest.questGoals[i].goalCompletionOutcome.outcomeEvents[j].eventType.Length == 0)
					{
						gtLogger.LogWarning("managers", String.Format("Warning: One of the events for the outcome of quest {0}, goal {1} does not have an eventType. Skipping adding it to the quest list.", quest.questName, quest.questGoals[i].goalName));
						return;
					}
				}
			}
			// The old entry is removed only after all checks pass, so a rejected replacement
			// leaves the previous definition in place.
			if (isRandomProject && existingIndex != int.MaxValue && existingIndex < m_quests.Count)
			{
				m_quests.RemoveAt(existingIndex);
			}
			m_quests.Add(quest);
		}

		/// @fn List<ActiveQuest> GetActiveQuests()
		/// @brief Returns all active quests.
		/// @return List<ActiveQuest>
		public List<ActiveQuest> GetActiveQuests()
		{
            // Returns the live list; changes by the caller affect the manager.
            return (activeQuests);
		}

        public void AddActiveQuest(ActiveQuest quest)
        {
            activeQuests.Add(quest);
        }

        /// @fn void SetActiveQuests(List<ActiveQuest> questList)
        /// @brief Assigns a list of active quests in the manager.
        /// @param questList The list of quests to assign to the Quest Data Manager
        public void SetActiveQuests(List<ActiveQuest> questList)
		{
			if (questList != null)
			{
				// A null list is ignored; otherwise the caller's list becomes the active list
				// itself, not a copy.
				activeQuests = questList;
			}
		}
		
		/// @fn ActiveGoal FindNextActiveGoal(ActiveQuest activeQuest)
		/// @brief Finds the earliest incomplete goal in an active quest.
		/// @param activeQuest The currently active quest to scan for goals to return
		/// @return ActiveGoal
		public virtual ActiveGoal FindNextActiveGoal(ActiveQuest activeQuest)
		{
			if (activeQuest != null && activeQuest.goalsComplete == false)
			{
				ActiveGoal activeGoal = null;
				for (int i = 0; i < activeQuest.activeGoals.Count; ++i)
				{
					if (activeQuest.activeGoals[i].currentStatus == GoalStatus.Incomplete)
					{
						activeGoal = activeQuest.activeGoals[i];
						break;
					}
				}
				return (activeGoal);
			}
			return (null);
		}
		
		/// @fn List<QuestData> GetQuests()
		/// @brief Returns all potential quests.
		/// @return List<QuestData>
		public List<QuestData> GetQuests()
		{
			return (m_quests);
		}

		/// @fn void Init()
		/// @brief Initializes the quest data manager, removes duplicate and unknown active quests and links the rest to their data.
		public void Init()
		{
			// Raised before any pruning or linking so listeners can prepare the save before
			// removal calls arrive.
			OnSaveStartup();
			
			// Duplicate removal runs only while the "remove_dupe_goals" kill switch is not set.
			if (KillSwitchManager.IsKilled("remove_dupe_goals") == false)
			{
				// if there are any dupe quests, remove all except the first one.
				List<string> questIdStrings = new List<string>();
				List<int> removeIndexes = new List<int>();
				for (int i = 0; i < activeQuests.Count; ++i)
				{
					// The first occurrence of each questIdentifier wins; later copies are queued
					// for removal.
					bool found = questIdStrings.Contains(activeQuests[i].questIdentifier);
					if (found == false)
					{
						questIdStrings.Add(activeQuests[i].questIdentifier);
					}
					else
					{
						removeIndexes.Add(i);
					}
				}
				// Removal runs from the highest index down so earlier indexes in removeIndexes
				// stay valid after each RemoveAt.
				for (int i = removeIndexes.Count - 1; i >= 0; --i)
				{
					OnRemoveQuestFromSave(activeQuests[removeIndexes[i]]);
					activeQuests.RemoveAt(removeIndexes[i]);
				}
			}

			for (int i = 0; i < activeQuests.Count; ++i)
			{
				ActiveQuest activeQuest = activeQuests[i];

				bool found = false;
				for (int j = 0; j < m_quests.Count; ++j)
				{
					if (activeQuest != null && activeQuest.questIdentifier == m_quests[j].questName)
					{
						found = true;

						activeQuest.linkedQuest = m_quests[j];
						
						for (int k = 0; k < activeQuest.activeGoals.Count; k++)
						{
							// Saved goals beyond the definition's goal count stay unlinked; the
							// definition's length bounds the loop.
							if (k >= m_quests[j].questGoals.Count)
							{
								break;
							}

							if (m_quests[j].questGoals[k] == null)
							{
								break;
							}
							if (activeQuest.activeGoals.Count > m_quests[j].questGoals.Count)
							{
								if (k + 1 < activeQuest.activeGoals.Count)
								{
									// When the save holds more goals than the definition, each
									// goal links to the definition one index earlier, so saved
									// goal 0 is left unlinked by this loop.
									activeQuest.activeGoals[k + 1].linkedGoal = m_quests[j].questGoals[k];
								}
							}
							else
							{
								activeQuest.activeGoals[k].linkedGoal = m_quests[j].questGoals[k];
							}
						}
						break;
					}
				}
				if (found == false)
				{
					// Quests with no matching definition are kept only when extraData marks them
					// as rebuildable: party quests are regenerated, "random_project_" ones are
					// left as they are, and everything else is dropped from the list and the save.
					if (String.IsNullOrEmpty(activeQuests[i].extraData) == false)
					{
						if (activeQuests[i].extraData == "wait_for")
						{
							OnRemoveQuestFromSave(activeQuests[i]);
							// Removing while iterating forward, so the index is stepped back to
							// revisit the element that shifted into slot i.
							activeQuests.RemoveAt(i--);

							GameManager.Instance.GetGtComponent<QuestManager>().CreateQuestForDeclinedProject();
						}
						else if (activeQuests[i].extraData == "party_guest_quest")
						{
							RebuildLoadedPartyGuestQuest(activeQuests[i]);
						}
						else if (activeQuests[i].extraData == "party_host_quest")
						{
							RebuildLoadedPartyHostQuest(activeQuests[i]);
						}
						else if (activeQuests[i].extraData.StartsWith("random_project_") == false)
						{
							OnRemoveQuestFromSave(activeQuests[i]);
							activeQuests.RemoveAt(i--);
						}
					}
					else
					{
						OnRemoveQuestFromSave(activeQuests[i]);
						activeQuests.RemoveAt(i--);
					}
				}
			}
		}

		private void RebuildLoadedPartyGuestQuest(ActiveQuest quest)
		{
			string hostCode = quest.questIdentifier;
			string host = quest.extraData2;
			// Expects at least two saved goals, with the device string stored on the first goal's
			// extraData; fewer goals throws.
			string device = quest.activeGoals[0].extraData;
			int deviceId = quest.extraNumData;

			QuestData reloadQuest = GameManager.Instance.GetGtComponent<PartyManager>().CreateGuestPartyQuestData(host, hostCode, device, deviceId);
			quest.linkedQuest = reloadQuest;
			// Goal definitions come from the freshly built quest data because linkedGoal is not
			// serialized.
			quest.activeGoals[0].linkedGoal = reloadQuest.questGoals[0];
			quest.activeGoals[1].linkedGoal = reloadQuest.questGoals[1];
		}

		private void RebuildLoadedPartyHostQuest(ActiveQuest quest)
		{
			string hostCode = quest.questIdentifier;
			string host = quest.extraData2;
			int numGuests = quest.extraNumData;

			QuestData reloadQuest = GameManager.Instance.GetGtComponent<PartyManager>().CreatePartyHostQuestData(host, hostCode, numGuests);
			quest.linkedQuest = reloadQuest;
			// Expects at least one saved goal; the host quest links only the first.
			quest.activeGoals[0].linkedGoal = reloadQuest.questGoals[0];
		}

		/// @fn void Cleanup()
		/// @brief Cleans up the quest data manager, clears out quests and active quests.
		public void Cleanup()
		{
			m_quests.Clear();
			activeQuests.Clear();
		}

		/// @fn QuestData GetQuestById(int id)
		/// @brief Gets a quest by hashed id.
		/// @param id The hashed id of the quest to search for
		/// @return QuestData
		public QuestData GetQuestById(int id)
		{
			for (int i = 0; i < m_quests.Count; ++i)
			{
				if (gtHelpers.Hash(m_quests[i].questName) == id)
				{
					return (m_quests[i]);
				}
			}
			return (null);
		}

		public ActiveQuest GetActiveQuestById(string questId)
		{
			for (int i = 0; i < activeQuests.Count; ++i)
			{
				if (activeQuests[i].questIdentifier == questId)
				{
					return (activeQuests[i]);
				}
			}

			return (null);
		}

		public void DEBUG_CompleteOldestQuest()
		{
			if (UnityEngine.Debug.isDebugBuild == false)
			{
				return;
			}

			int oldestIndex = -1;
			for (int i = 0; i < activeQuests.Count; ++i)
			{
				if (oldestIndex == -1)
				{
					oldestIndex = i;
					continue;
				}

				// Oldest means the smallest startTime; ties keep the earlier list entry.
				if (activeQuests[i].startTime < activeQuests[oldestIndex].startTime)
				{
					oldestIndex = i;
				}
			}

			if (oldestIndex != -1)
			{
				ActiveQuest oldestQuest = activeQuests[oldestIndex];
				
				for (int i = 0; i < oldestQuest.activeGoals.Count; ++i)
				{
					// Goal outcomes already paid are not repeated; the quest's success outcome
					// runs here directly rather than at collection.
					if (oldestQuest.activeGoals[i].currentStatus != GoalStatus.Complete)
					{
						HandleOutcome(oldestQuest.activeGoals[i].linkedGoal.goalCompletionOutcome);
					}

					oldestQuest.activeGoals[i].currentStatus = GoalStatus.Complete;
				}

				HandleOutcome(oldestQuest.linkedQuest.successOutcome);

				OnQuestComplete(oldestQuest);

				OnUpdateQuestInSave(oldestQuest);
				OnSaveTrigger();
			}
		}

        public bool QuestHasRewards(int id)
        {
            for (int i = 0; i < m_quests.Count; i++)
            {
                if (gtHelpers.Hash(m_quests[i].questName) == id)
                {
                    return m_quests[i].successOutcome.outcomeRewards.Count > 0;
                }
            }
            return false;
        }

        public GoalStatus GetGoalStatus(string questId, int typeHash, int secondaryHash)
        {
            ActiveQuest activeQuest = null;
            for (int i = 0; i < activeQuests.Count; ++i)
            {
                if (activeQuests[i].questIdentifier == questId)
                {
                    activeQuest = activeQuests[i];
                    break;
                }
            }
            if (activeQuest == null)
            {
                return (GoalStatus.Incomplete);
            }

            for (int i = 0; i < activeQuest.activeGoals.Count; ++i)
            {
                // Matches only against the first hashData entry; goals without hashData are never
                // found and report Incomplete.
                if (gtHelpers.Hash(activeQuest.activeGoals[i].linkedGoal.goalCategory) == typeHash &&
                    activeQuest.activeGoals[i].linkedGoal.hashData.Count > 0 &&
                    gtHelpers.Hash(activeQuest.activeGoals[i].linkedGoal.hashData[0]) == secondaryHash)
                {
                    return (activeQuest.activeGoals[i].currentStatus);
                }
            }

            return (GoalStatus.Incomplete);
		}

		public void MakeSaveCall()
        {
			OnSaveTrigger();
		}

		public int GetNumGoalsCompleted(string questId)
        {
			for (int i = 0; i < activeQuests.Count; ++i)
			{
				if (activeQuests[i].questIdentifier == questId)
				{
					int numGoalsComplete = 0;
					for (int j = 0; j < activeQuests[i].activeGoals.Count; j++)
					{
						if (activeQuests[i].activeGoals[j].currentStatus == GoalStatus.Complete)
						{
							numGoalsComplete++;
						}
					}
					return (numGoalsComplete);
				}
			}
			return (0);
		}

		/// @fn void StartQuest(string questId, string extraData = "")
		/// @brief Starts a quest by id.
		/// @param questId The unhashed id of the quest to start
		public void StartQuest(string questId, string extraData = "")
		{
			if (m_quests == null)
			{
				return;
			}

			if (activeQuests == null)
			{
				activeQuests = new List<ActiveQuest>();
			}
            // A quest already active under this id is not started twice.
            for (int i = 0; i < activeQuests.Count; ++i)
            {
                if (activeQuests[i].questIdentifier == questId)
                {
                    return;
                }
            }

            QuestData baseQuest = null;
			for (int i = 0; i < m_quests.Count; ++i)
			{
                if(m_quests[i].questName == questId)
                {
                    baseQuest = m_quests[i];
                    break;
                }
			}
			if (baseQuest == null)
			{
				return;
			}

			ActiveQuest newQuest = new ActiveQuest();
			newQuest.linkedQuest = baseQuest;
			newQuest.questIdentifier = baseQuest.questName;
			newQuest.extraData = extraData;
			// Start time in seconds since 1970; relative fail times are measured from this.
			newQuest.startTime = gtTime.SecondsSince1970();
			for (int i = 0; i < baseQuest.questGoals.Count; ++i)
			{
				ActiveGoal newGoal = new ActiveGoal();
				newGoal.linkedGoal = baseQuest.questGoals[i];
				newGoal.currentStatus = GoalStatus.Incomplete;
				newGoal.progressCount = 0;
				newGoal.optionalNPCIndex = 0;
				newQuest.activeGoals.Add(newGoal);
			}

			// Low priority quests go to the end; others go just before the first low priority
			// quest, keeping all high priority quests ahead of low priority ones in start order.
			if (newQuest.linkedQuest.lowPriority)
			{
				activeQuests.Add(newQuest);
			}
			else
			{
				// we want to insert high priority quest at the front of the low priority quests
				bool ok = false;
				for (int i = 0; i < activeQuests.Count; ++i)
				{
					// Entries with no linked quest are treated as not low priority and are skipped
					// over when finding the insertion point.
					if (activeQuests[i].linkedQuest != null && activeQuests[i].linkedQuest.lowPriority == true)
					{
						activeQuests.Insert(i, newQuest);
						ok = true;
						break;
					}
				}
				if (ok == false)
				{
					activeQuests.Add(newQuest);
				}
			}

			// Listeners hear about the start before the quest is added to the save.
			OnQuestStart(newQuest);

			OnAddQuestToSave(newQuest);
			OnSaveTrigger();
		}

        /// @fn void HandleOutcome(QuestOutcome outcome)
        /// @brief Raises the events for all variable changes, rewards and events declared in the outcome passed.
        /// @param outcome The outcome to process through
        public void HandleOutcome(QuestOutcome outcome)
		{
			// Order of processing is var changes, then rewards, then events.
			for (int i = 0; i < outcome.outcomeVarChanges.Count; ++i)
			{
				OnVariableAdjust(outcome.outcomeVarChanges[i]);
			}
			for (int i = 0; i < outcome.outcomeRewards.Count; ++i)
			{
				OnReward(outcome.outcomeRewards[i]);
			}
			for (int i = 0; i < outcome.outcomeEvents.Count; ++i)
			{
				// Events of this type start the quest named by the first parameter instead of
				// being raised; an empty parameter list throws.
				if (outcome.outcomeEvents[i].eventType == "TODO")
				{
					StartQuest(outcome.outcomeEvents[i].eventParams[0]);

					OnSaveTrigger();
				}
				else
				{
					OnQuestEvent(outcome.outcomeEvents[i]);
				}
			}
		}

        /// @fn void GoalProgressCheck(int typeId, int dataHash, int rangeOrCollectionValue = 0, int secondaryOrRankValue = 0)
        /// @brief Call for progress on currently active quests with a hashed category type and integral data check, the second argument can be ranges for collections or progress for item ranks.
        /// @param typeId The hashed integer used to validate the quest's Type
        /// @param dataHash The hashed integer used to validate the quest's Data, used only for categories that require it
        /// @param rangeOrCollectionValue The integer used to validate the quest's range for the Type
        /// @param secondaryOrRankValue The other integer used to validate the rarity
        public void GoalProgressCheck(int typeId, int dataHash = 0, int rangeOrCollectionValue = 0, int secondaryOrRankValue = 0)
		{
			// Walks from the back so listeners that remove the current quest during a callback do
			// not shift quests not yet visited.
			for (int i = activeQuests.Count - 1; i >= 0; --i)
			{
				ActiveQuest activeQuest = activeQuests[i];
				for (int j = 0; j < activeQuest.activeGoals.Count; ++j)
				{
					ActiveGoal activeGoal = activeQuest.activeGoals[j];
					bool requiredRange = false;
					bool requiredCollection = false;
					bool requiredRarity = false;
					if (gtHelpers.Hash(activeGoal.linkedGoal.goalCategory) == typeId &&
						activeGoal.currentStatus == GoalStatus.Incomplete)
					{
						// A goal with no hashData accepts any dataHash.
						if (activeGoal.linkedGoal.hashData.Count == 0)
						{
							requiredCollection = true;
						}
						else
						{
							for (int k = 0; k < activeGoal.linkedGoal.hashData.Count; ++k)
							{
								if (dataHash == gtHelpers.Hash(activeGoal.linkedGoal.hashData[k]))
								{
									requiredCollection = true;
									break;
								}
							}
						}

						// start range check
						// there is no minimum, or the value reaches a positive minimum
						if (activeGoal.linkedGoal.rangeMinimum == 0 ||
							(activeGoal.linkedGoal.rangeMinimum > 0 &&
							activeGoal.linkedGoal.rangeMinimum <= rangeOrCollectionValue))
						{
							// there is no maximum, or the value stays within a positive maximum
							if (activeGoal.linkedGoal.rangeMaximum == 0 ||
								(activeGoal.linkedGoal.rangeMaximum > 0 &&
								activeGoal.linkedGoal.rangeMaximum >= rangeOrCollectionValue))
							{
								requiredRange = true;
							}
						}
						// end range check

						// start rarity check
						if (activeGoal.linkedGoal.additionalMinimum == 0 ||
							(activeGoal.linkedGoal.additionalMinimum > 0 &&
							activeGoal.linkedGoal.additionalMinimum <= secondaryOrRankValue))
						{
							requiredRarity = true;
						}
						// end rarity check

						if (requiredCollection &&
							requiredRange &&
							requiredRarity)
						{
							// Progress counts matching calls, not the passed values;
							// timesToComplete 3 completes on the third match.
							activeGoal.progressCount++;
                            if(activeGoal.progressCount >= activeGoal.linkedGoal.timesToComplete)
                            {
                                // The goal outcome is applied before the goal is marked complete
                                // and before the goal and quest events fire.
                                HandleOutcome(activeGoal.linkedGoal.goalCompletionOutcome);
                                activeGoal.currentStatus = GoalStatus.Complete;

                                // goalsComplete is derived from every goal's status, so goals
                                // completed in any order end the quest.
                                if (GetNumGoalsCompleted(activeQuest.questIdentifier) >= activeQuest.activeGoals.Count)
                                {
                                    activeQuest.goalsComplete = true;
                                }

                                OnGoalComplete(activeQuest, activeGoal);

                                if (activeQuest.goalsComplete)
                                {
                                    OnQuestComplete(activeQuest);
                                }
                            }
                            else
                            {
                                OnGoalProgressed(activeQuest, activeGoal);
                            }

							// Every matching call triggers a save, whether the goal progressed or
							// completed.
							OnUpdateQuestInSave(activeQuest);
							OnSaveTrigger();
						}
					}
				}
			}
		}

		/// @fn void ClearQuest(string typeId, string dataHash, bool onlyIfNotComplete = false)
		/// @brief Clears the first matching active quest, applying its fail outcome and removing it from the save data.
		/// @param typeId The string identifier (id) of the goal category as stored in JSON data
		/// @param dataHash The string identifier (id) of the goal data as stored in JSON data
		/// @param onlyIfNotComplete Should the quest only be cleared if it has not all goals completed
		public void ClearQuest(string typeId, string dataHash, bool onlyIfNotComplete = false)
		{
			int activeQuestIndex = -1;
			// Stops at the first quest with any goal matching category and data; later matches are
			// left alone.
			for (int i = 0; i < activeQuests.Count && activeQuestIndex == -1; ++i)
			{
				ActiveQuest activeQuest = activeQuests[i];
				for (int j = 0; j < activeQuest.activeGoals.Count && activeQuestIndex == -1; ++j)
				{
					ActiveGoal activeGoal = activeQuest.activeGoals[j];
					if (activeGoal.linkedGoal.goalCategory == typeId)
					{
						// As with progress checks, a goal without hashData matches any dataHash.
						if (activeGoal.linkedGoal.hashData.Count == 0)
						{
							if (onlyIfNotComplete == false || (onlyIfNotComplete && activeQuest.goalsComplete == false))
							{
								activeQuestIndex = i;
							}
						}
						else
						{
							for (int k = 0; k < activeGoal.linkedGoal.hashData.Count && activeQuestIndex == -1; ++k)
							{
								if (activeGoal.linkedGoal.hashData[k] == dataHash)
								{
									if (onlyIfNotComplete == false || (onlyIfNotComplete && activeQuest.goalsComplete == false))
									{
										activeQuestIndex = i;
									}
								}
							}
						}
					}
				}
			}

			if (activeQuestIndex > -1)
			{
				ActiveQuest clearedQuest = activeQuests[activeQuestIndex];

				// A cleared quest is treated as failed: its fail outcome runs and it leaves the
				// list and the save.
				HandleOutcome(clearedQuest.linkedQuest.failOutcome);

				OnQuestFailed(clearedQuest);

				OnRemoveQuestFromSave(clearedQuest);
				activeQuests.RemoveAt(activeQuestIndex);
				OnSaveTrigger();
			}
		}

		/// @fn void CollectQuest(string questId)
		/// @brief Collects a completed quest by its id.
		public void CollectQuest(string questId)
		{
			if (activeQuests == null)
			{
				return;
			}

			ActiveQuest activeQuest = null;
			for (int i = 0; i < activeQuests.Count; ++i)
			{
				if (activeQuests[i] != null &&
					questId == activeQuests[i].questIdentifier)
				{
					activeQuest = activeQuests[i];
					break;
				}
			}
			// Only quests whose goals are all complete and whose definition is linked can be
			// collected; otherwise nothing happens.
			if (activeQuest == null ||
				activeQuest.linkedQuest == null ||
				activeQuest.goalsComplete == false)
			{
				return;
			}

			// The success outcome is applied at collection, not at completion.
			HandleOutcome(activeQuest.linkedQuest.successOutcome);
			OnQuestCollected(activeQuest);

			activeQuests.Remove(activeQuest);

			OnRemoveQuestFromSave(activeQuest);
			OnSaveTrigger();
		}

        /// @fn void ResetGoal(string questId, string typeId, int dataHash)
        /// @brief Resets a goal in a quest back to incomplete with no progress.
        /// @param questId The quest identifier (hosting the goal to reset)
        /// @param typeId The goal identifier (goal to reset)
        /// @param dataHash The hashed id of the type of data to expect in above goal
        public void ResetGoal(string questId, string typeId, int dataHash)
		{
			for (int i = 0; i < activeQuests.Count; ++i)
			{
				if (activeQuests[i].questIdentifier == questId)
				{
					for (int j = 0; j < activeQuests[i].activeGoals.Count; ++j)
					{
						if (activeQuests[i].activeGoals[j].linkedGoal.goalCategory == typeId)
						{
							bool foundMatch = false;
							// A goal with no hashData can never match here, unlike in progress
							// checks, so it cannot be reset by this call.
							for (int k = 0; k < activeQuests[i].activeGoals[j].linkedGoal.hashData.Count; ++k)
							{
								if (gtHelpers.Hash(activeQuests[i].activeGoals[j].linkedGoal.hashData[k]) == dataHash)
								{
									foundMatch = true;
									break;
								}
							}

							// Resets only the first matching goal, then returns.
							if (foundMatch)
							{
								activeQuests[i].activeGoals[j].currentStatus = GoalStatus.Incomplete;
								activeQuests[i].activeGoals[j].progressCount = 0;
								activeQuests[i].goalsComplete = false;

								OnGoalReset(activeQuests[i], activeQuests[i].activeGoals[j]);

								OnUpdateQuestInSave(activeQuests[i]);
								OnSaveTrigger();

								return;
							}
						}
					}
				}
			}
		}

		/// @fn uint GetQuestTimeRemaining(ActiveQuest quest)
		/// @brief Returns the seconds remaining on an active quest's time limit
		/// @param quest The quest being examined
		/// @return uint
		public uint GetQuestTimeRemaining(ActiveQuest quest)
		{
			// uint.MaxValue means "no time limit applies".
			if (quest == null || quest.linkedQuest == null)
			{
				return (uint.MaxValue);
			}

			int numComplete = 0;
			for (int j = 0; j < quest.activeGoals.Count; ++j)
			{
				if (quest.activeGoals[j].currentStatus == GoalStatus.Complete)
				{
					numComplete += 1;
				}
			}

			// no fail time OR quest is completed
			if ((quest.linkedQuest != null &&
				quest.linkedQuest.failTime == 0) ||
				numComplete >= quest.activeGoals.Count)
			{
				return (uint.MaxValue);
			}

			// the current time
			uint now = gtTime.SecondsSince1970();
            
            // if the failtime is absolute, it's a single calculation, done
			if (quest.linkedQuest.absoluteTime)
			{
				if (now >= (uint)quest.linkedQuest.failTime)
				{
					return (0);
				}

				return ((uint)quest.linkedQuest.failTime - now);
			}

			// it's a time after the quest was started, now + that duration
			if (now >= (uint)(quest.startTime + quest.linkedQuest.failTime))
			{
				return (0);
			}

			return ((quest.startTime + (uint)quest.linkedQuest.failTime) - now);
		}

		/// @fn void CheckQuestExpiries()
		/// @brief Checks whether any quests have expired, applies their fail outcome and removes them from the save data.
		public void CheckQuestExpiries()
		{
			for (int i = 0; i < activeQuests.Count; ++i)
			{
				ActiveQuest quest = activeQuests[i];
				// Zero remaining means expired; uint.MaxValue marks quests that never expire.
				if (GetQuestTimeRemaining(quest) == 0)
				{
			    	HandleOutcome(quest.linkedQuest.failOutcome);
					OnQuestFailed(quest);

					OnRemoveQuestFromSave(quest);
					// Index stepped back after removal so the shifted quest is still checked.
					activeQuests.RemoveAt(i--);
					OnSaveTrigger();
				}
			}
		}
	}
}
