using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Social;
using pellaNo.Utilities;

using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Club data class, holds info about how clout is received and what the in game club looks like
/// </summary>
public class Club
{
    /// <summary>
    /// Backing variable for Fame
    /// </summary>
    private double fame = 0;
    /// <summary>
    /// The fame of this club
    /// </summary>
    public double Fame { get { return fame; } set { fame = value; } }

    /// <summary>
    /// Backing variable for the number of followers
    /// </summary>
    private double followers = 0;
    /// <summary>
    /// Gets or sets the followers.
    /// </summary>
    /// <value>The followers.</value>
    public double Followers { get { return followers; } set { followers = value; } }

    /// <summary>
    /// Backing variable for the number of likes
    /// </summary>
    private double likes = 0;
    /// <summary>
    /// Gets the likes.
    /// </summary>
    /// <value>The likes.</value>
    public double Likes { get { return likes; } set { likes = value; } }

    private string imgName = string.Empty;
    /// <summary>
    /// The ui club image name for this club
    /// </summary>
    public string ImgName { get { return imgName; } set { imgName = value; } }

    /// <summary>
    /// Backing variable for Energy Reward
    /// </summary>
    private int energyReward = 0;
    /// <summary>
    /// The energy reward
    /// </summary>
    public int EnergyReward { get { return energyReward; } set { energyReward = value; } }

    /// <summary>
    /// Backing variable for Cash Reward
    /// </summary>
    private int cashReward = 0;
    /// <summary>
    /// The cash reward
    /// </summary>
    public int CashReward { get { return cashReward; } set { cashReward = value; } }

    /// <summary>
    /// Backing variable for Gems Reward
    /// </summary>
    private int gemsReward = 0;
    /// <summary>
    /// The gems reward
    /// </summary>
    public int GemsReward { get { return gemsReward; } set { gemsReward = value; } }

    /// <summary>
    /// Backing variable for the club name
    /// </summary>
    private string clubName = string.Empty;
    /// <summary>
    /// Name of club ex: "Social Butterfly"
    /// </summary>
    public string ClubName { get { return clubName; } set { clubName = value; } }

    /// <summary>
    /// Backing variable for the pop up body text
    /// </summary>
    private string popupBodyText = string.Empty;
    /// <summary>
    /// The text shown to the player upon leveling up
    /// </summary>
    public string PopupBodyText { get { return popupBodyText; } set { popupBodyText = value; } }

    /// <summary>
    /// Backing variable for the social body text
    /// </summary>
    private string socialBodyText = string.Empty;
    /// <summary>
    /// The text shown in social alerts upon leveling up
    /// </summary>
    public string SocialBodyText { get { return socialBodyText; } set { socialBodyText = value; } }

    /// <summary>
    /// Backing variable for the rewards bool
    /// </summary>
    private bool shouldReward = true;
    /// <summary>
    /// Whether or not this fame level gives out a reward
    /// </summary>
    public bool ShouldReward { get { return shouldReward; } set { shouldReward = value; } }

}

/// <summary>
/// FriendBonus is retrieved from CSV file and used to create bonuses based on fame from a like
/// / post / comment etc
/// </summary>
public class FriendBonus
{
    /// <summary>
    /// Backing variable for the min friend fame
    /// </summary>
    private int minFame = 0;
    /// <summary>
    /// Min friend fame amount
    /// </summary>
    public int MinFame { get { return minFame; } set { minFame = value; } }

    /// <summary>
    /// Backing variable for the max friend fame
    /// </summary>
    private int maxFame = 0;
    /// <summary>
    /// Max friend fame amount
    /// </summary>
    public int MaxFame { get { return maxFame; } set { maxFame = value; } }

    /// <summary>
    /// Backing variable for the bonus fame percent
    /// </summary>
    private double bonusFame = 0;
    /// <summary>
    /// Bonus credited to fame multiplier if friend fame lies between Min and Max
    /// </summary>
    public double BonusFame { get { return bonusFame; } set { bonusFame = value; } }
}

/// <summary>
/// TimePeriod is retrieved from CSV file and used to give bonuses depending on the time of day
/// </summary>
public class TimePeriod
{
    /// <summary>
    /// Backing variable for the Min percentage
    /// </summary>
    private int min = 0;
    /// <summary>
    /// Min percentage amount for start of the time period
    /// ex: "40" traslates to 40% of the day had passed from 12am
    /// </summary>
    public int Min { get { return min; } set { min = value; } }

    /// <summary>
    /// Backing variable for the Max percentage
    /// </summary>
    private int max = 0;
    /// <summary>
    /// Max percentage amount for end of the time period
    /// ex: "70" traslates to 70% of the day had passed from 12am
    /// </summary>
    public int Max { get { return max; } set { max = value; } }

    /// <summary>
    /// Backing variable for the fame percent
    /// </summary>
    private int fame = 0;
    /// <summary>
    /// The percent of normal fame this period will give
    /// ex: "50" translates to this period magnifying likes for a period of time by giving 1.5x more fame
    /// </summary>
    public int Fame { get { return fame; } set { fame = value; } }

    /// <summary>
    /// The Min percentage as a decimal
    /// </summary>
    public double MinPercent { get { return min / 100d; } }

    /// <summary>
    /// The Max percentage as a decimal
    /// </summary>
    public double MaxPercent { get { return max / 100d; } }

    /// <summary>
    /// The fame Percent as a decimal
    /// </summary>
    public double FamePercent { get { return Fame / 100d; } }
}

/// <summary>
/// Class that stores how much probability of chance of getting fame everytime a user posts on their wall, bonusFame is that amount of probability
/// </summary>
public class FamePercentage
{
    /// <summary>
    /// Backing variable for the chance %
    /// </summary>
    private int chance = 0;
    /// <summary>
    /// The chance as a % to receive fame from wall posting
    /// </summary>
    public int Chance { get { return chance; } set { chance = value; } }

    /// <summary>
    /// Backing variable for the fee amount, to prevent recursion by property reading from itself
    /// </summary>
    private int fameAmount = 0;
    /// <summary>
    /// How much fame it will give
    /// </summary>
    public int FameAmount { get { return fameAmount; } set { fameAmount = value; } }

    /// <summary>
    /// How much fame it will give as a decimal
    /// </summary>
    public double FamePercent { get { return (FameAmount / 100.000d); } }
}

public class NPCLikeInfo
{
    public string Id = string.Empty;
    public float LikeProjectPostProb;
    public float LikeNormalPostProb;
    public double ProjectPostFame;
    public double NormalPostFame;
    public string varLockName;
}

public class FameDataSource
{
    public FameDataSource(TextAsset fameThresholdsFile, 
                          TextAsset friendBonusesFile,
                          TextAsset timePeriodsFile,
						  TextAsset famePercentagesFile,
						  TextAsset npcLikesFile,
							TextAsset rankThresholdsFile,
							TextAsset postLikesThresholdsFile)
    {
        LoadFameThresholds(fameThresholdsFile);
        LoadFriendBonuses(friendBonusesFile);
        LoadTimePeriods(timePeriodsFile);
        LoadFamePercentages(famePercentagesFile);
        LoadNpcLikeInfos(npcLikesFile);
        LoadRankThresholds(rankThresholdsFile);
        LoadPostLikesThresholds(postLikesThresholdsFile);
    }

    public List<Club> Clubs { get; private set; }
    public List<FriendBonus> FriendBonuses { get; private set; }
    public List<TimePeriod> TimePeriods { get; private set; }
    public List<FamePercentage> FamePercentages { get; private set; }
    public Dictionary<string, NPCLikeInfo> NpcLikeInfos { get; private set; }
    public List<RankThreshold> RankThresholds { get; private set; }
    /// <summary>
    /// The fame of the last club row is the cap; 0 when no clubs loaded. Rows are expected in
    /// ascending fame order.
    /// </summary>
    public double FameCap { get { return Clubs.Count  > 0 ? Clubs[Clubs.Count-1].Fame : 0; } }

    public double PostLikesHotThreshold { get; private set; }
    public double PostLikesTrendingThreshold { get; private set; }
    public double PostLikesViralThreshold { get; private set; }

    public void GetMinMaxClubs(double characterFame, out Club minClub, out Club maxClub)
    {
        minClub = null;
        maxClub = null;

        // Stops one short of the end because each match also takes the next club as the upper
        // bound; the last match wins, so ascending order gives the bracket that contains the fame.
        // Fame below the first club or fewer than two clubs leave both null.
        for (int i = 0; i < Clubs.Count - 1; i++)
        {
            if (characterFame >= Clubs[i].Fame)
            {
                minClub = Clubs[i];
                maxClub = Clubs[i + 1];
            }
        }
    }

    /// <summary>
    /// Same bracket search as GetMinMaxClubs but on follower counts.
    /// </summary>
    public void GetMinMaxClubsByFollowers(double followers, out Club minClub, out Club maxClub)
    {
        minClub = null;
        maxClub = null;

        for (int i = 0;  i < Clubs.Count - 1; i++)
        {
            if (followers >= Clubs[i].Followers)
            {
                minClub = Clubs[i];
                maxClub = Clubs[i + 1];
            }
        }
    }

    /// <summary>
    /// Fame is converted at the slope of the current bracket; e.g. clubs at fame 100/likes 50 and
    /// fame 300/likes 250 give 200/200 = 1 like per fame. Throws if no bracket was found.
    /// </summary>
    public double ConvertToLikes(double fame, double characterFame)
    {
        Club minClub, maxClub;
        GetMinMaxClubs(characterFame, out minClub, out maxClub);

        double deltaFame = maxClub.Fame - minClub.Fame;
        double deltaLikes = maxClub.Likes - minClub.Likes;

        double fameToLikes = 0;
        // Two clubs with equal fame would divide by zero, so the rate stays 0.
        if (deltaFame != 0)
            fameToLikes = deltaLikes / deltaFame;

        return fame * fameToLikes;
    }

    public double GetFollowers(double characterFame)
    {
        Club minClub, maxClub;
        GetMinMaxClubs(characterFame, out minClub, out maxClub);

        double deltaFame = maxClub.Fame - minClub.Fame;
        double deltaFollowers = maxClub.Followers - minClub.Followers;

        double fameToFollowersRate = 0;
        if (deltaFame != 0)
            fameToFollowersRate = deltaFollowers / deltaFame;

        // Linear interpolation; e.g. clubs at fame 100/followers 1000 and fame 300/followers 3000
        // give 1000 + (200-100)*10 = 2000 for fame 200. Fame beyond the cap extrapolates with the
        // last bracket's slope.
        return minClub.Followers + (characterFame - minClub.Fame) * fameToFollowersRate;
    }

    private void LoadRankThresholds(TextAsset rankThresholdsFile)
    {
        var rankThresholdsCSV = gtCSV.GetCSVDataFromTextAsset(rankThresholdsFile);
        
        RankThresholds = new List<RankThreshold>(rankThresholdsCSV.Count);

        // Row 0 is the header. Rows must have exactly four columns.
        for(int i = 1; i < rankThresholdsCSV.Count; ++i)
        {
            var row = rankThresholdsCSV[i];
            if(row.Count != 4)
            {
                gtLogger.LogError("fame", "Invalid column count. Row: ", i);
                continue;
            }

            int column = 0;
            RankThreshold rankThreshold;
            rankThreshold = new RankThreshold();

            int rankToPass = 0;
            if(!int.TryParse(row[column++], out rankToPass))
            {
                gtLogger.LogError("fame", "Error parsing rankToPass. Row: ", i);
            }
            else
            {
                // The file holds 1-based ranks; they are stored 0-based, so 1 becomes 0. A failed
                // parse leaves the default value.
                rankThreshold.rankToPass = rankToPass - 1;
            }

            if(!int.TryParse(row[column++], out rankThreshold.cashReward))
            {
                gtLogger.LogError("fame", "Error parsing cashReward. Row: ", i);
            }

            if(!int.TryParse(row[column++], out rankThreshold.gemsReward))
            {
                gtLogger.LogError("fame", "Error parsing gemsReward. Row: ", i);
            }

            if(!int.TryParse(row[column++], out rankThreshold.energyReward))
            {
                gtLogger.LogError("fame", "Error parsing energyReward. Row: ", i);
            }

            RankThresholds.Add(rankThreshold);
        }
    }

    private void LoadPostLikesThresholds(TextAsset postLikesThresholdsFile)
    {
        var likesThresholdsCSV = gtCSV.GetCSVDataFromTextAsset(postLikesThresholdsFile);
        
        // Only row 1 is read, after the header; further rows are ignored.
        if(likesThresholdsCSV.Count < 2)
        {
            gtLogger.LogError("fame", "Post likes threshold file does not contain 2 rows!");
            return;
        }

        var row = likesThresholdsCSV[1];
        if(row.Count < 3)
        {
            gtLogger.LogError("fame", "Row does not contain enough columns!");
            return;
        }

        int column = 0;

        // Column order is trending, hot, viral, unlike the property order. double.Parse throws on
        // a bad value rather than logging.
        PostLikesTrendingThreshold = double.Parse(row[column++]);
        PostLikesHotThreshold = double.Parse(row[column++]);
        PostLikesViralThreshold = double.Parse(row[column++]);
    }


    private void LoadFameThresholds(TextAsset fameThresholdsFile)
    {
        Clubs = new List<Club>();

        if (fameThresholdsFile == null)
        {
            gtLogger.LogError("fame", "FameManager has no Fame Thresholds File set in the inspector.");
            return;
        }

        var csvData = gtCSV.GetCSVDataFromTextAsset(fameThresholdsFile);
        if (csvData != null)
        {
            // No header skip here; header and other rows are skipped only when they start with
            // '#'. Rows need at least eleven columns or indexing throws.
            for (int rowIt = 0; rowIt < csvData.Count; ++rowIt)
            {
                var row = csvData[rowIt];

                // comment?
                if (row[0].Length > 0 && row[0][0] == '#')
                    continue;

                // The club's thresholds
                double fame = 0, followers = 0, likes = 0;
                int energyReward = 0, cashReward = 0, gemsReward = 0;
                bool shouldReward = true;

                // Additional stuff
                string clubImgName = null;
                string clubName = null, popupText = null, socialText = null;

                int col = 0;
                if (!double.TryParse(row[col++], out fame))
                {
                    // A failed parse logs and keeps going with 0, so the row is still added.
                    gtLogger.LogWarning("fame", "Failed to parse fame column in {0}, value: {1}", fameThresholdsFile.name, row[col - 1]);
                }

                if (!double.TryParse(row[col++], out followers))
                {
                    gtLogger.LogWarning("fame", "Failed to parse followers column in {0}, value: {1}", fameThresholdsFile.name, row[col - 1]);
                }

                if (!double.TryParse(row[col++], out likes))
                {
                    gtLogger.LogWarning("fame", "Failed to parse likes column in {0}, value: {1}", fameThresholdsFile.name, row[col - 1]);
                }

                // Additional stuff
                clubName = row[col++];
                clubImgName = row[col++];

                // The logs for this and the following reward columns reuse the likes message, so
                // the logged column name is misleading; the value shown is the right one.
                if (!bool.TryParse(row[col++], out shouldReward))
                {
                    gtLogger.LogWarning("fame", "Failed to parse likes column in {0}, value: {1}", fameThresholdsFile.name, row[col - 1]);
                }

                if (!int.TryParse(row[col++], out energyReward))
                {
                    gtLogger.LogWarning("fame", "Failed to parse likes column in {0}, value: {1}", fameThresholdsFile.name, row[col - 1]);
                }

                if (!int.TryParse(row[col++], out cashReward))
                {
                    gtLogger.LogWarning("fame", "Failed to parse likes column in {0}, value: {1}", fameThresholdsFile.name, row[col - 1]);
                }

                if (!int.TryParse(row[col++], out gemsReward))
                {
                    gtLogger.LogWarning("fame", "Failed to parse likes column in {0}, value: {1}", fameThresholdsFile.name, row[col - 1]);
                }

                popupText = row[col++];
                socialText = row[col++];

                Club club = new Club();
                club.Fame = fame;
                club.Followers = followers;
                club.Likes = likes;
                club.ClubName = clubName;
                club.ImgName = clubImgName;
                club.ShouldReward = shouldReward;
                club.EnergyReward = energyReward;
                club.CashReward = cashReward;
                club.GemsReward = gemsReward;
                club.PopupBodyText = popupText;
                club.SocialBodyText = socialText;
                Clubs.Add(club);
            }
        }
    }

    private void LoadTimePeriods(TextAsset timePeriodsFile)
    {
        TimePeriods = new List<TimePeriod>();

        if (timePeriodsFile == null)
        {
            gtLogger.LogError("fame", "FameManager has no Time Periods File set in the inspector.");
            return;
        }

        var csvData = gtCSV.GetCSVDataFromTextAsset(timePeriodsFile);
        if (csvData != null)
        {
            for (int rowIt = 0; rowIt < csvData.Count; ++rowIt)
            {
                var row = csvData[rowIt];

                // wrong column count? - skip row
                if (row.Count != 3)
                {
                    continue;
                }

                // comment?
                if (row[0].Length > 0 && row[0][0] == '#')
                    continue;

                // The time period's bounds and fame percent
                int minPercent = 0, maxPercent = 0, percentFame = 0;                

                // Values are whole percents of the day; 40 becomes MinPercent 0.4.
                if (!int.TryParse(row[0], out minPercent))
                {
                    gtLogger.LogWarning("fame", "Failed to parse Min Percent column in {0}, value: {1}", timePeriodsFile.name, row[0]);
                }

                if (!int.TryParse(row[1], out maxPercent))
                {
                    gtLogger.LogWarning("fame", "Failed to parse Max Percent column in {0}, value: {1}", timePeriodsFile.name, row[1]);
                }

                if (!int.TryParse(row[2], out percentFame))
                {
                    gtLogger.LogWarning("fame", "Failed to parse Percent Fame column in {0}, value: {1}", timePeriodsFile.name, row[2]);
                }


                TimePeriod timePeriod = new TimePeriod();
                timePeriod.Min = minPercent;
                timePeriod.Max = maxPercent;
                timePeriod.Fame = percentFame;
                TimePeriods.Add(timePeriod); 
            }
        }
    }

    private void LoadFamePercentages(TextAsset famePercentagesFile)
    {
        FamePercentages = new List<FamePercentage>();

        if (famePercentagesFile == null)
        {
            gtLogger.LogError("fame", "FameManager has no Fame Percentages File set in the inspector.");
            return;
        }

        var csvData = gtCSV.GetCSVDataFromTextAsset(famePercentagesFile);
        if (csvData != null)
        {
            for (int rowIt = 0; rowIt < csvData.Count; ++rowIt)
            {
                var row = csvData[rowIt];

                // wrong column count? - skip row
                if (row.Count != 2)
                {
                    continue;
                }

                // comment?
                if (row[0].Length > 0 && row[0][0] == '#')
                    continue;

                // The chance and fame amount
                int chance = 0, feeAmount = 0;

                if (!int.TryParse(row[0], out chance))
                {
                    gtLogger.LogWarning("fame", "Failed to parse Chance column in {0}, value: {1}", famePercentagesFile.name, row[0]);
                }

                if (!int.TryParse(row[1], out feeAmount))
                {
                    gtLogger.LogWarning("fame", "Failed to parse Fame Amount column in {0}, value: {1}", famePercentagesFile.name, row[1]);
                }


                FamePercentage famePercentage = new FamePercentage();
                famePercentage.Chance = chance;
                famePercentage.FameAmount = feeAmount;
                FamePercentages.Add(famePercentage);
            }
        }
    }

    private void LoadFriendBonuses(TextAsset friendBonusesFile)
    {
        FriendBonuses = new List<FriendBonus>();

        if (friendBonusesFile == null)
        {
            gtLogger.LogError("fame", "FameManager has no Friend Bonuses File set in the inspector.");
            return;
        }

        var csvData = gtCSV.GetCSVDataFromTextAsset(friendBonusesFile);
        if (csvData != null)
        {
            for (int rowIt = 0; rowIt < csvData.Count; ++rowIt)
            {
                var row = csvData[rowIt];

                // wrong column count? - skip row
                if (row.Count != 3)
                {
                    continue;
                }

                // comment?
                if (row[0].Length > 0 && row[0][0] == '#')
                    continue;

                // The friend fame range and bonus
                int minFame = 0, maxFame = 0;
                double bonusFame = 0;                

                if (!int.TryParse(row[0], out minFame))
                {
                    gtLogger.LogWarning("fame", "Failed to parse Min Fame column in {0}, value: {1}", friendBonusesFile.name, row[0]);
                }

                if (!int.TryParse(row[1], out maxFame))
                {
                    gtLogger.LogWarning("fame", "Failed to parse Max Fame column in {0}, value: {1}", friendBonusesFile.name, row[1]);
                }

                if (!double.TryParse(row[2], out bonusFame))
                {
                    gtLogger.LogWarning("fame", "Failed to parse Bonus Fame column in {0}, value: {1}", friendBonusesFile.name, row[2]);
                }

                FriendBonus friendBonus = new FriendBonus();
                friendBonus.MinFame = minFame;
                friendBonus.MaxFame = maxFame;
                friendBonus.BonusFame = bonusFame;
                FriendBonuses.Add(friendBonus);
            }
        }
    }

    private void LoadNpcLikeInfos(TextAsset npcLikeInfosFile)
    {
        NpcLikeInfos = new Dictionary<string, NPCLikeInfo>();

        if (npcLikeInfosFile == null)
        {
            gtLogger.LogError("fame", "FameManager has no NPCLikes File set in the inspector.");
            return;
        }

        var csvData = gtCSV.GetCSVDataFromTextAsset(npcLikeInfosFile);

        if (csvData != null)
        {
            // skip the first row since its the headers
            for (int rowIt = 1; rowIt < csvData.Count; ++rowIt)
            {
                var row = csvData[rowIt];

                // wrong column count? - skip row
                if (row.Count != 6)
                {
                    gtLogger.LogError("fame", "Unable to load row {0} - column count mismatch!.", rowIt);
                    continue;
                }

                int column = 0;
                NPCLikeInfo npcLikeInfo = new NPCLikeInfo();
                npcLikeInfo.Id = row[column++];

                // Column order in the file is project probability, project fame, normal
                // probability, normal fame, which differs from the field order.
                if (!float.TryParse(row[column++], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out npcLikeInfo.LikeProjectPostProb))
                {
                    gtLogger.LogError("fame", "Unable to parse like project post probability.");
                }

                if (!double.TryParse(row[column++], out npcLikeInfo.ProjectPostFame))
                {
                    gtLogger.LogError("fame", "Unable to parse project post awarded fame.");
                }

                if (!float.TryParse(row[column++], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out npcLikeInfo.LikeNormalPostProb))
                {
                    gtLogger.LogError("fame", "Unable to parse like normal post probability.");
                }

                if (!double.TryParse(row[column++], out npcLikeInfo.NormalPostFame))
                {
                    gtLogger.LogError("fame", "Unable to parse normal post awarded fame.");
                }

                npcLikeInfo.varLockName = row[column++];
                
                // The first row with a given id wins; later duplicates are logged and dropped.
                if (NpcLikeInfos.ContainsKey(npcLikeInfo.Id))
                {
                    gtLogger.LogError("fame", "Id already exists! id={0}", npcLikeInfo.Id);
                    continue;
                }

                NpcLikeInfos[npcLikeInfo.Id] = npcLikeInfo;
            }
        }
    }
}
