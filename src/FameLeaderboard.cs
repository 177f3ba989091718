/*
 * Ranks the player and visible NPCs by fame, remembers each entry's index between refreshes, and
 * grants rank-threshold rewards once each. RefreshLeaderboard gathers the player plus NPCs from
 * three NPCManager lists, sorts them, and compares each new index with the lookup table from the
 * last refresh to set its position change. When the player moves up, it checks for a newly reached
 * club or an uncollected rank threshold, raises events, then saves through FameManager. The lookup
 * table and both collected-status lists come from the caller and are changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Exhausive logic behind leaderboard of Star Stylist.
/// In order to get this player's fame use FameManager.
/// </summary>
public class FameLeaderboard
{
    private FameManager fameManager;
    private NPCManager npcManager;
    private Player player;

    private List<LeaderboardItemData> leaderboard = new List<LeaderboardItemData>();
    /// <summary>
    /// Maps an entry id to its index at the last refresh, where 0 is the highest fame; both
    /// GetNPCRank and the position-change comparison read it.
    /// </summary>
    private Dictionary<string, int> leaderboardLookupTable = new Dictionary<string, int>();
    public List<string> ClubCollectedStatus { get; private set; }
    public List<int> RankCollectedStatus { get; private set; }
    public event PlayerRankChangedCallback OnPlayerRankChanged = delegate { };
    public event PlayerRankChangedCallback OnPlayerPassedClub = delegate { };
    public event PlayerRankChangedCallback OnPlayerPassedRank = delegate { };
    public delegate void PlayerRankChangedCallback(int previousRank, int newRank);

    public enum PositionChange
    {
        Decrease = -1,
        Neutral = 0,
        Increase = 1
    }

    /// <summary>
    /// Set at construction and updated only when the player's position increases, so a climb into a
    /// higher-indexed club is detected against this value.
    /// </summary>
    private int previousClubIndex;

    public List<LeaderboardItemData> Leaderboard
    {
        get { return leaderboard; }
    }

    public Dictionary<string, int> LeaderboardLookupTable
    {
        get { return leaderboardLookupTable; }
    }

    public struct LeaderboardItemData
    {
        public String npcName;
        public Double npcFame;
        public string npcId;
        public PositionChange positionChange;
    }

    /// <summary>
    /// RefreshLeaderboard runs here, so any rank change since the saved table fires its events
    /// before callers can subscribe.
    /// </summary>
    public FameLeaderboard(FameManager fameManager, NPCManager npcManager, Player player, Dictionary<string, int> leaderboardLookupTable, List<string> clubCollectedStatus, List<int> rankCollectedStatus)
    {
        this.fameManager = fameManager;
        this.npcManager = npcManager;
        this.player = player;
        this.leaderboardLookupTable = leaderboardLookupTable;
        this.ClubCollectedStatus = clubCollectedStatus;
        this.RankCollectedStatus = rankCollectedStatus;

        this.previousClubIndex = fameManager.Clubs.IndexOf(fameManager.GetPlayerClub());

        RefreshLeaderboard();
    }

    public void ClubCollected(Club club)
    {
        if (!ClubCollectedStatus.Contains(club.ClubName))
        {
            ClubCollectedStatus.Add(club.ClubName);
        }
    }

    /// <summary>
    /// Energy is always added, while cash and gems are added and logged only when positive; the
    /// rank is recorded last, so a second call for it does nothing.
    /// </summary>
    public void RankCollected(int rank)
    {
        if (RankCollectedStatus.Contains(rank)) return;

        List<RankThreshold> thresholds = fameManager.RankThresholds;
        RankThreshold threshold = thresholds.Find((RankThreshold data) => data.rankToPass == rank);
        AnalyticsManager amgr = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        player.Data.IncrementValue("energy", threshold.energyReward);
        if (threshold.cashReward > 0)
        {
            player.Data.IncrementValue("cash", threshold.cashReward);
            amgr.LogCurrencySource(threshold.cashReward, "sc", "Game", "rank_threshold");
        }
        if (threshold.gemsReward > 0)
        {
            player.Data.IncrementValue("gems", threshold.gemsReward);
            amgr.LogCurrencySource(threshold.gemsReward, "hc", "Game", "rank_threshold");
        }
        RankCollectedStatus.Add(rank);
    }

    public string GetCharacterIdAtRank(int rank)
    {
        // Valid ranks run from 0 to Count - 1; anything else logs an error and returns null.
        if (rank < 0 || rank >= leaderboard.Count)
        {
            gtLogger.LogError("leaderboard", "Rank is not in the range.");
            return null;
        }
        return leaderboard[rank].npcId;
    }

    public void RefreshLeaderboard()
    {
        leaderboard.Clear();

        // The player's entry has no npcName and is keyed by player.PlayerId.
        LeaderboardItemData userData;
        userData = new LeaderboardItemData();
        userData.npcFame = fameManager.PlayerFame;
        userData.npcId = player.PlayerId;
        userData.positionChange = PositionChange.Neutral;

        leaderboard.Add(userData);
        // NPCs are appended from Contacts, Unknown and MostFollowed in that order, each passing
        // through ShowNpc.
        AddNPCsToList(npcManager.Contacts);
        AddNPCsToList(npcManager.Unknown);
        AddNPCsToList(npcManager.MostFollowed);

        // OrderByDescending is stable, so ties keep insertion order and the player ranks ahead of
        // any NPC with equal fame.
        leaderboard = new List<LeaderboardItemData>(leaderboard.OrderByDescending(data => data.npcFame));

        int previousRank = -1;
        int newRank = -1;

        bool collectable = false, collectableClub = false;

        Club currentClub = fameManager.GetPlayerClub();

        for (int i = 0; i < leaderboard.Count; i++)
        {
            LeaderboardItemData item = leaderboard[i];
            int previousPosition = 0;

            // An id seen for the first time takes its current index as its previous one, so it
            // counts as unchanged.
            if (!leaderboardLookupTable.TryGetValue(item.npcId, out previousPosition))
            {
                previousPosition = i;
            }

            // CompareTo gives the sign of previous minus current: moving from index 5 to 3 gives
            // 1, which is Increase.
            item.positionChange = (PositionChange)previousPosition.CompareTo(i);
            leaderboard[i] = item;
            // The table is overwritten with this refresh's index, and entries for ids no longer
            // listed are left in place.
            leaderboardLookupTable[item.npcId] = i;

            if (item.npcId != player.PlayerId) continue;

            previousRank = previousPosition;
            newRank = i;

            if (item.positionChange == PositionChange.Increase)
            {
                int newClubIndex = fameManager.Clubs.IndexOf(fameManager.GetPlayerClub());
                collectableClub = newClubIndex > previousClubIndex && !ClubCollectedStatus.Contains(currentClub.ClubName);
                previousClubIndex = newClubIndex;

                List<RankThreshold> thresholds = fameManager.RankThresholds;
                // Scans from the last threshold backwards and stops at the first uncollected one
                // whose rankToPass is at least the player's new index; for example, index 4 with
                // rankToPass 10 sets the flag. Rewards are paid only by RankCollected.
                for (int j = thresholds.Count - 1; j >= 0; j--)
                {
                    if (!RankCollectedStatus.Contains(thresholds[j].rankToPass))
                    {
                        if (thresholds[j].rankToPass >= i)
                        {
                            collectable = true;
                            break;
                        }
                    }
                }
            }
        }

        if (collectable) OnPlayerPassedRank(previousRank, newRank);
        if (collectableClub && currentClub.ShouldReward) OnPlayerPassedClub(previousRank, newRank);

        // Both ranks stay -1 if the player entry is absent, and a new player entry keeps its
        // index, so neither case raises this event.
        if (previousRank != newRank) OnPlayerRankChanged(previousRank, newRank);

        fameManager.Save();
    }

    /// <summary>
    /// Returns -1 for unknown ids; the value reflects the most recent refresh.
    /// </summary>
    public int GetNPCRank(string id)
    {
        int rank = -1;
        if (leaderboardLookupTable.ContainsKey(id))
        {
            rank = leaderboardLookupTable[id];
        }
        return rank;
    }

    private void AddNPCsToList(List<NPC> npcs)
    {
        foreach (NPC npc in npcs)
        {
            if (ShowNpc(npc))
            {
                LeaderboardItemData item;

                item = new LeaderboardItemData();
                item.npcName = npc.Name;
                item.npcFame = npc.Fame;
                item.npcId = npc.UniqueId;
                item.positionChange = PositionChange.Neutral;
                leaderboard.Add(item);
            }
        }
    }

    /// <summary>
    /// Shows only NPCs flagged AppearOnMostFollowed, hiding rival_male from girls and rival_female
    /// from boys; other ids containing "rival" stay visible.
    /// </summary>
    private bool ShowNpc(NPC npc)
    {
        if (!npc.AppearOnMostFollowed) return false;

        if (npc.UniqueId.Contains("rival"))
        {
            if (npc.UniqueId == "rival_male" && player.Sex == Player.SexType.girl) return false;
            if (npc.UniqueId == "rival_female" && player.Sex == Player.SexType.boy) return false;
        }

        return true;
    }
}
