using System;
using System.Collections.Generic;
using pellaNo.UI;
using UnityEngine;

/// <summary>
/// One reward row in a reward list (quest rewards, mastery rewards, login rewards): an icon picked by
/// the reward's id and a "+amount" text.
/// </summary>
public class RewardUIItem : MonoBehaviour
{
	[Serializable]
	public class RewardIcon
	{
		public string Name = string.Empty;
		public Sprite Image1x;
	}

	[SerializeField]
	private gtUIText rewardText;

	[SerializeField]
	private gtImage rewardImage;

	[SerializeField]
	private List<RewardIcon> rewardIcons = new List<RewardIcon>();

	/// <summary>
	/// The reward id of the current icon; empty until SetRewardIcon finds one.
	/// </summary>
	public string RewardId { get; private set; }

	public string RewardText
	{
		get { return rewardText != null ? rewardText.text : string.Empty; }
		set
		{
			if (rewardText != null)
			{
				rewardText.SetText(value);
			}
		}
	}

	/// <summary>
	/// Shows the icon listed under the reward id. The "promoEvent" reward is the running event's own
	/// currency, so when useEventIcon is set its icon comes from the active event promo instead (the
	/// 2x variant first on 2x screens). An id with no icon leaves the previous sprite.
	/// </summary>
	public void SetRewardIcon(string rewardId, bool useEventIcon = true)
	{
		if (rewardImage == null || string.IsNullOrEmpty(rewardId))
		{
			return;
		}

		Sprite sprite = null;
		CustIconCache iconCache = GameManager.Instance != null ? GameManager.Instance.GetGtComponent<CustIconCache>() : null;

		if (useEventIcon && rewardId == "promoEvent")
		{
			PromoManager promoManager = GameManager.Instance != null ? GameManager.Instance.GetGtComponent<PromoManager>() : null;
			Promo promo = promoManager != null ? promoManager.GetActiveEventPromo() : null;
			if (promo != null && iconCache != null && !string.IsNullOrEmpty(promo.EventCurrencyIcon))
			{
				if (gtScreen.Use2xAssets())
				{
					sprite = iconCache.GetIconFromCache(promo.EventCurrencyIcon + "_2x", true);
				}
				if (sprite == null)
				{
					sprite = iconCache.GetIconFromCache(promo.EventCurrencyIcon, true);
				}
			}
		}

		if (sprite == null)
		{
			for (int i = 0; i < rewardIcons.Count; i++)
			{
				if (rewardIcons[i] != null && rewardIcons[i].Name == rewardId && rewardIcons[i].Image1x != null)
				{
					sprite = rewardIcons[i].Image1x;
					// On 2x screens the sprite goes through the icon cache, keyed by the 1x sprite's name.
					if (gtScreen.Use2xAssets() && iconCache != null)
					{
						sprite = iconCache.GetIconFromCache(sprite.name, sprite);
					}
					break;
				}
			}
		}

		if (sprite != null)
		{
			rewardImage.sprite = sprite;
			RewardId = rewardId;
		}
		else
		{
			gtLogger.LogWarning("game", "No reward icon found for: " + rewardId);
		}
	}
}
