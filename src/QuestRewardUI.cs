/*
 * Shows one reward: it writes the amount as "+N" and picks a sprite by matching the reward name
 * against the RewardImages list set in the inspector.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using pellaNo.UI;

public class QuestRewardUI : MonoBehaviour
{
    [Serializable]
    public class RewardImage
    {
        public Sprite Image1x;
        public string Name = string.Empty;
    }

    public gtUIText RewardText;
    public gtImage RewardImageObj;

    public List<RewardImage> RewardImages;

    public void SetGoalReward(string rewardName, int rewardAmount)
    {
        RewardText.SetText("+" + rewardAmount);
        // The loop does not stop at a match, so a later matching entry wins. If nothing matches,
        // the current sprite stays.
        for (int i = 0; i < RewardImages.Count; i++)
        {
            if ((rewardName == RewardImages[i].Name) && RewardImages[i].Image1x != null)
            {
                // On 2x screens, the 1x sprite's name and the sprite itself are passed to
                // CustIconCache, which supplies the sprite instead.
                if (gtScreen.Use2xAssets())
                {
                    RewardImageObj.sprite = GameManager.Instance.GetGtComponent<CustIconCache>().GetIconFromCache(RewardImages[i].Image1x.name, RewardImages[i].Image1x);
                }
                else
                {
                    RewardImageObj.sprite = RewardImages[i].Image1x;
                }
            }
        }

    }
}
