/*
 * Holds the player's named integer values, level progression and energy regeneration. The values
 * live in one dictionary seeded from the game manager's player value names; Energy and XP read it
 * by key, and writes through SetValue or the general path of AdjustValue raise OnValueChange. The
 * level table is parsed from a CSV asset into a list indexed by the 1-based current level, and
 * CurrentLevelData's MaxEnergy caps energy gains. Energy regenerates by comparing an absolute
 * next-gain time, in seconds since 1970, with the clock, and EnergyUpdate is called repeatedly to
 * catch up.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo.Utilities;
using pellaNo.Manager;

namespace pellaNo.GameSystems
{
    public class gtPlayerData
    {
        /// <summary>
        /// One row of the level table. IsMaxLevel marks the last parsed row, and LevelUpCheck does
        /// not advance past it.
        /// </summary>
        public class PlayerLevelData
        {
            protected int level = 0;
            protected int xpCutoff = 0;
            protected int maxEnergy = 0;
            protected string levelupText;
            protected List<LevelReward> rewards;
            protected bool isMaxLevel = false;

            public PlayerLevelData(int level, int xpCutoff, int maxEnergy, string levelupText, List<LevelReward> rewards, bool isMaxLevel)
            {
                this.level = level;
                this.xpCutoff = xpCutoff;
                this.maxEnergy = maxEnergy;
                this.levelupText = levelupText;
                this.rewards = rewards;
                this.isMaxLevel = isMaxLevel;
            }

            public int Level { get { return level; } set { level = value; } }
            public int XpCutoff { get { return xpCutoff; } }
            public int MaxEnergy { get { return maxEnergy; } }
            public string LevelupText { get { return levelupText; } set { levelupText = value; } }
            public List<LevelReward> Rewards { get { return rewards; } }
            public bool IsMaxLevel { get { return isMaxLevel; } }
        }

        public class LevelReward
        {
            public string rewardName = string.Empty;
            public int rewardAmount = 0;

            public LevelReward(string rewardName, int rewardAmount)
            {
                this.rewardName = rewardName;
                this.rewardAmount = rewardAmount;
            }
        }
        
        public delegate void ValueChanged(string valueName, int newValue);

        public event ValueChanged OnValueChange = delegate(string a, int b) { };
        
        /// <summary>
        /// The keys come from gtGameManager.playerValues. Energy and XP index this dictionary
        /// directly, so "energy" and "xp" must be among those names or those properties throw.
        /// </summary>
        private Dictionary<string, int> playerValueAmounts;
        protected List<PlayerLevelData> levelList;

        /// <summary>
        /// The level is 1-based: level N reads levelList[N - 1], by position in the list rather
        /// than by the Level column.
        /// </summary>
        private int currentLevel = 1;

        /// <summary>
        /// Seconds between regeneration ticks. 300 is the default until SetEnergyTimer changes it.
        /// </summary>
        protected uint energyRefreshTime = 300;

        protected int energyRegenAmount = 1;

        /// <summary>
        /// Absolute time, in seconds since 1970, at which the next energy point is due.
        /// </summary>
        private uint nextEnergyGainTime;

        protected uint dropClickTimeReduction = 5;

        private bool hasInitialized = false;//used to capture data that we only want to captuire once on load

        public gtPlayerData(TextAsset levelUpTable)
        {
            playerValueAmounts = new Dictionary<string, int>();

            foreach (string t in gtGameManager.Instance.playerValues)
            {
                if (!playerValueAmounts.ContainsKey(t))
                {
                    playerValueAmounts.Add(t, 0);
                }
            }

            ParseLevelList(levelUpTable);

            dropClickTimeReduction = gtGameManager.Instance.dropClickTimeReduction;
            energyRegenAmount = gtGameManager.Instance.energyRegenAmount;

			if (hasInitialized)
			{
				while (Energy < CurrentLevelData.MaxEnergy && NextEnergyGainTime < gtTime.SecondsSince1970())
				{
					GainEnergy(energyRegenAmount);
					NextEnergyGainTime += energyRefreshTime;
				}
			}
			else
			{
				// The first tick is scheduled one full refresh period after construction.
				NextEnergyGainTime = gtTime.SecondsSince1970() + energyRefreshTime;

				hasInitialized = true;
			}
        }
		
        public int Energy { get { return playerValueAmounts["energy"]; } set { SetValue("energy", value); } }
        public uint NextEnergyGainTime { get { return nextEnergyGainTime; } 
            set 
            {
                nextEnergyGainTime = value;
			}
        }
		
        public bool HasInitialized { get { return hasInitialized; } set { hasInitialized = value; } }
		public Dictionary<string, int> PlayerValueAmounts { get { return playerValueAmounts; } }
        public int XP { get { return playerValueAmounts["xp"]; } }
        public uint DropClickEnergyReduction { get { return dropClickTimeReduction; } }

        public int SecondsToNextEnergy
        {
            get
            {
                    // The subtraction is unsigned, so an overdue time wraps around and the cast
                    // turns it negative. Example: next 1000 and now 1005 give -5, which
                    // EnergyUpdate treats as due.
                    return (int)(NextEnergyGainTime - gtTime.SecondsSince1970());
            }
        }

        public int SecondsToMaxEnergy
        {
            get
            {
                {
                    // The pending tick supplies one point, so only the remaining points need full
                    // periods. Example: max 20, energy 17, refresh 300 and the next tick in 120 s
                    // give 2 * 300 + 120 = 720. Results below zero are reported as 0.
                    int refreshesLeft = Mathf.Max(0, CurrentLevelData.MaxEnergy - Energy - 1);

                    int seconds = (int)(refreshesLeft * energyRefreshTime + (NextEnergyGainTime - gtTime.SecondsSince1970()));

                    return seconds < 0 ? 0 : seconds;
                }
            }
        }

        /// <summary>
        /// Reads levelList[currentLevel - 2], clamped to the second-last row when currentLevel is
        /// past the end of the list. Returns null at level 1 or with no table. Example: level 3
        /// reads index 1.
        /// </summary>
        public PlayerLevelData PreviousLevelData { get { if (levelList != null && levelList.Count > 0 && currentLevel > 1) { int index = currentLevel; if (currentLevel > levelList.Count) index = levelList.Count; return levelList[index - 2]; } return null; } }
        /// <summary>
        /// Clamps currentLevel to the list size, reapplying it through SetCurrentLevel, before
        /// indexing. It returns null without a level table, and the energy methods dereference it,
        /// so the table must be loaded before energy is used.
        /// </summary>
        public PlayerLevelData CurrentLevelData { get { if (levelList != null && levelList.Count > 0) { if (currentLevel > levelList.Count) { currentLevel = levelList.Count; SetCurrentLevel(levelList.Count); } return levelList[currentLevel - 1]; } return null; } }
        /// <summary>
        /// At the last row this logs a warning and returns null, which AdjustValue uses to detect
        /// the maximum level.
        /// </summary>
        public PlayerLevelData NextLevelData { get { if (levelList != null && levelList.Count > 0) { if (currentLevel + 1 > levelList.Count) { gtLogger.LogWarning("Player", "Tried to get next level data when at max level."); return null; } return levelList[currentLevel]; } return null; } }

        public int CurrentLevel
        {
            get
            {
                return currentLevel;
            }
            set
            {
                SetCurrentLevel(value);
            }
        }

		/// <summary>
		/// Attempt to spend energy, but won't always succeed. Returns success value.
		/// </summary>
		/// <param name="energyToSpend"></param>
		/// <returns></returns>
        public bool SpendEnergy(int energyToSpend)
        {
            // A refused spend leaves energy untouched. After a spend that leaves energy below max,
            // the timer restarts at now plus one period only when it is already past or more than
            // a period away, so a tick in progress keeps its remaining time. Example: refresh 300,
            // now 1000 and a stale next of 900: spending 3 sets next to 1300.
            if (energyToSpend < 0)
            {
                gtLogger.LogWarning("player", "tried to spend a negative amount of energy");
                return false;
            }

            if (Energy - energyToSpend < 0)
                return false;

            Energy -= energyToSpend;

            if (Energy < CurrentLevelData.MaxEnergy && energyToSpend > 0)
            {
                if ((NextEnergyGainTime - gtTime.SecondsSince1970()) > energyRefreshTime || NextEnergyGainTime < gtTime.SecondsSince1970())
                    NextEnergyGainTime = gtTime.SecondsSince1970() + energyRefreshTime;
            }

            return true;
        }
		
        public void GainEnergy(int amount, bool allowPastLimit = false)
        {

            if (amount < 0)
            {
                gtLogger.LogWarning("player", "Tried to gain a negative amount of energy.");
                amount = 0;
            }

            // Over the cap without allowPastLimit, energy is raised to max but never lowered.
            // Example: max 20, energy 18, gain 5 gives 20; energy of 25 left by an earlier
            // past-limit gain stays 25.
            if (Energy + amount > CurrentLevelData.MaxEnergy && !allowPastLimit)
            {

                if (Energy < CurrentLevelData.MaxEnergy)
                    Energy = CurrentLevelData.MaxEnergy;
            }
            else
            {
                Energy += amount;
            }
        }
		
        public void EnergyUpdate()
        {
            // Adds at most one tick per call and moves the due time forward one period, so being
            // three periods overdue is made up over three calls. It stops at max energy.
            if (Energy < CurrentLevelData.MaxEnergy && SecondsToNextEnergy < 0)
            {
                GainEnergy(energyRegenAmount);
                NextEnergyGainTime += energyRefreshTime;
            }
        }
		
        /// <summary>
        /// Unknown names are logged and read as 0.
        /// </summary>
        public int GetValue(string value)
        {
            if (value != null && playerValueAmounts.ContainsKey(value))
                return playerValueAmounts[value];

            gtLogger.LogError("game", "Player does not contain a value with name \"{0}\", please add it to the Player Values in the gtGameManager inspector", value);
            return 0;
        }

        /// <summary>
        /// Stores the amount as given, without the energy cap or the level-up check that
        /// AdjustValue applies.
        /// </summary>
        public void SetValue(string value, int amount)
        {
            if(!playerValueAmounts.ContainsKey(value))
            {
                gtLogger.LogError("game", "Player does not contain a value with name \"{0}\", please add it to the Player Values in the gtGameManager inspector", value);
                return;
            }

            playerValueAmounts[value] = amount;

            OnValueChange.Invoke(value, amount);
        }

        /// <summary>
        /// Routes by name. For energy, negative amounts go to SpendEnergy, whose result is not used
        /// here, and other amounts go to GainEnergy. For xp at the maximum level, the value is set
        /// to the previous level's cutoff without raising OnValueChange. Any other value is added
        /// and reported. After that, xp checks for level-ups; gems feed a gem-spending promo with
        /// the amount spent, copy the total into player_gems and trigger a save; cash copies into
        /// player_cash.
        /// </summary>
        public void AdjustValue(string value, int amount, bool allowPastLimit = false)
        {
            if (string.IsNullOrEmpty(value))
            {
                gtLogger.LogError("game", "Passing null as value");
                return;
            }

            if (!playerValueAmounts.ContainsKey(value))
            {
                gtLogger.LogError("game", "Player does not contain a value with name \"{0}\", please add it to the Player Values in the gtGameManager inspector", value);
                return;
            }

            if (value == "energy")
            {

                if (amount < 0)
                {
                    SpendEnergy(Mathf.Abs(amount));
                }
                else
                {
                    GainEnergy(amount, allowPastLimit);
                }

                return;
            }
            else if (value == "xp" && NextLevelData == null)
            {
                playerValueAmounts[value] = PreviousLevelData.XpCutoff;

                return;
            }
            else
            {
                playerValueAmounts[value] += amount;
                OnValueChange.Invoke(value, playerValueAmounts[value]);

                if (value == "xp")
                {
                    LevelUpCheck();
                }
                else if (value == "gems")
                {
                    var promoMgr = GameManager.Instance.GetGtComponent<PromoManager>();
                    Promo curEventPromo = promoMgr.GetActiveEventPromo();

                    if (curEventPromo != null)
                    {
                        if (curEventPromo.PromoEventType == PromoEventTypes.GemSpending)
                        {
                            if (amount < 0)
                            {
                                promoMgr.RewardActiveEventPromoProgress(Mathf.Abs(amount));
                            }
                        }
                    }

                    gtCrittercism.LeaveBreadcrumb("Gems Changed");
	                var varTable = gtGameManager.Instance.GetGtComponent<gtVariableTable>();

	                if(varTable != null && playerValueAmounts.ContainsKey(value) && playerValueAmounts[value] >= 0)
		                varTable.SetValue("player_gems", playerValueAmounts[value]);

	                gtGameManager.Instance.GetGtComponent<gtSaveGameManager>().TriggerSave(true,false,false);
                }
                else if (value == "cash")
                {
                    var varTable = gtGameManager.Instance.GetGtComponent<gtVariableTable>();

                    if (varTable != null && playerValueAmounts.ContainsKey(value) && playerValueAmounts[value] >= 0)
                        varTable.SetValue("player_cash", playerValueAmounts[value]);
                }
            }
        }

		/// <summary>
		/// Sets the amount of time (in seconds) between each energy point refreshing.
		/// </summary>
		/// <param name="time"></param>
        public void SetEnergyTimer(uint time)
        {
            // Only later periods use the new length. A NextEnergyGainTime that is already
            // scheduled is left as it is.
            energyRefreshTime = time;
        }

        public void IncrementValue(string value, int amount)
        {
            AdjustValue(value, amount);
        }

        public void DecrementValue(string value, int amount)
        {
            // The amount is negated, so a decrement follows AdjustValue's negative path. Example:
            // DecrementValue("energy", 3) becomes SpendEnergy(3).
            AdjustValue(value, amount * -1);
        }

        public bool PlayerHasValue(string value)
        {
            return playerValueAmounts.ContainsKey(value);
        }

        /// <summary>
        /// The rewards granted are those of the row being left, captured before the level changes.
        /// The recursive call repeats the check, so one large xp gain can cross several levels.
        /// Example: cutoffs 100 and 250 with xp 300 move the player from level 1 to level 3,
        /// granting row 1's rewards and then row 2's.
        /// </summary>
        public virtual bool LevelUpCheck(bool ignorePopup = false)
        {
            PlayerLevelData curLevelData = CurrentLevelData;
            if (curLevelData != null && !curLevelData.IsMaxLevel && GetValue("xp") >= curLevelData.XpCutoff)
            {
                SetCurrentLevel(currentLevel + 1);

                for (int i = 0; i < curLevelData.Rewards.Count; i++)
                {
                    AdjustValue(curLevelData.Rewards[i].rewardName, curLevelData.Rewards[i].rewardAmount);
                }

                LevelUpCheck();

                return true;
            }

            return false;
        }

        /// <summary>
        /// CurrentLevelData is read before currentLevel changes, so a player who was full at the
        /// old level gets a fresh one-period timer. The energy value is announced before the level
        /// changes, and player_level is then written to the variable table.
        /// </summary>
        public void SetCurrentLevel(int level)
        {
            if (CurrentLevelData.MaxEnergy == Energy)
                NextEnergyGainTime = gtTime.SecondsSince1970() + energyRefreshTime;

            OnValueChange.Invoke("energy", Energy);

            currentLevel = level;

            gtGameManager.Instance.GetGtComponent<gtVariableTable>().SetValue("player_level", currentLevel);
        }

        private void ParseLevelList(TextAsset levelUpTable)
        {
            // Uses the asset-bundle file of the same name when one loads, and otherwise the given
            // asset. A null asset leaves levelList null.
            if (levelUpTable)
            {
                TextAsset updated = gtAssetBundleManager.LoadFile<TextAsset>(levelUpTable.name);
                if (!updated)
                {
                    updated = levelUpTable;
                }

                List<List<string>> spawnData = gtCSV.GetCSVDataFromTextAsset(updated);

                levelList = new List<PlayerLevelData>();

                for (int i = 0; i < spawnData.Count; i++)
                {
                    List<string> curEntry = spawnData[i];

                    if (curEntry[0] == "#")// if we have commented out a level up value in the list ignore it.
                        continue;

                    // Columns: 1 level, 2 xp cutoff, 3 cash, 4 energy reward, 5 gems, 6 max
                    // energy, 7 text. A failed parse is logged and leaves that number at 0, as
                    // TryParse does.
                    int level;

                    if (!int.TryParse(curEntry[1], out level))
                        gtLogger.LogWarning("managers", "Failed to parse Level column in {0}, value: {1}", levelUpTable.name, curEntry[1]);

                    int xpCutoff;

                    if (!int.TryParse(curEntry[2], out xpCutoff))
                        gtLogger.LogWarning("managers", "Failed to parse Xp Cutoff column in {0}, value: {1}", levelUpTable.name, curEntry[2]);

                    int cash;

                    if (!int.TryParse(curEntry[3], out cash))
                        gtLogger.LogWarning("managers", "Failed to parse cash reward column in {0}, value: {1}", levelUpTable.name, curEntry[3]);

                    int energy;

                    if (!int.TryParse(curEntry[4], out energy))
                        gtLogger.LogWarning("managers", "Failed to parse energy reward column in {0}, value: {1}", levelUpTable.name, curEntry[4]);

                    int gems;

                    if (!int.TryParse(curEntry[5], out gems))
                        gtLogger.LogWarning("managers", "Failed to parse star reward column in {0}, value: {1}", levelUpTable.name, curEntry[5]);

                    int maxEnergy;

                    if (!int.TryParse(curEntry[6], out maxEnergy))
                        gtLogger.LogWarning("managers", "Failed to parse Max Energy column in {0}, value: {1}", levelUpTable.name, curEntry[6]);

                    string levelUpText = curEntry[7];

                    if (string.IsNullOrEmpty(levelUpText))
                        levelUpText = "You reached level " + level;

                    List<LevelReward> rewards = new List<LevelReward>();

                    rewards.Add(new LevelReward("cash", cash));
                    rewards.Add(new LevelReward("energy", energy));
                    rewards.Add(new LevelReward("gems", gems));

                    // Rows are appended in file order, and only the row at the final CSV index is
                    // flagged IsMaxLevel.
                    levelList.Add(new PlayerLevelData(level, xpCutoff, maxEnergy, levelUpText, rewards, i == spawnData.Count - 1));
                }
            }
        }
    }
}
