/*
 * Extends task options so completing one also refreshes chat windows and awards one point of any
 * named mastery, and so requirements also fail when the player's level or fame falls outside the
 * option's limits.
 */
using pellaNo;
using pellaNo.GameSystems;

/// <summary>
/// Game specific requirements and completion behaviour for task options.
///</summary>
public class TaskOption : gtTaskOption
{
    public override void CompleteTaskOption(UnityEngine.Vector3 rewardPosition, gtTask task)
    {
        base.CompleteTaskOption(rewardPosition, task);

        GameManager.Instance.GetGtComponent<QuestManager>().RefreshAllChatWindows();

        if (!string.IsNullOrEmpty(Mastery))
        {
            MasteryManager masteryMan = GameManager.Instance.GetGtComponent<MasteryManager>();
            if (masteryMan)
            {
                masteryMan.AwardMastery(Mastery, 1);
            }
        }
    }

	public override bool PassVarReqs()
	{
		return base.PassVarReqs() && !IsLevelLocked() && !IsFameLocked();
	}

	private bool IsLevelLocked()
	{
		Player player = GameManager.Instance.GetGtComponent<Player>();

		// A limit of 0 or less is ignored; with MinLevel 5 and MaxLevel 10, levels 4 and 11 are
		// locked and 5 through 10 pass. Fame limits below follow the same rule.
		return (MinLevel > 0 && MinLevel > player.Data.CurrentLevel) ||
					(MaxLevel > 0 && MaxLevel < player.Data.CurrentLevel);
	}

	private bool IsFameLocked()
	{
		FameManager fameManager = GameManager.Instance.GetGtComponent<FameManager>();

		return (MinFame > 0.0 && MinFame > fameManager.PlayerFame) ||
				(MaxFame > 0.0 && MaxFame < fameManager.PlayerFame);
	}
}
