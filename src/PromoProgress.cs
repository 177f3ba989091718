/*
 * Shows an event promo's reward tiers as fill bars with cumulative progress text, and shows the
 * event currency icon. Awake hides every tier, and Init hides them again before showing one tier
 * per reward, up to six. Progress text uses a running total of required amounts against the
 * highest progress seen so far.
 */
using System;
using UnityEngine;
using pellaNo.UI;

public class PromoProgress : MonoBehaviour
{
	[Serializable]
	public class ProgressTier
	{
		public GameObject tierParent;
		public gtImage progressFill;
		public gtUIText progressText;
	}

	[SerializeField]
	private ProgressTier[] progressTiers;

	[SerializeField]
	private gtImage eventIcon;

	public void Awake()
	{
		this.DisableAllTiers();
	}

	public void Init(Promo promo)
	{
		// Only event promos are shown; any other type logs a warning and leaves the display
		// unchanged.
		if (promo.PromoType != PromoTypes.EventPromo)
		{
			gtLogger.LogWarning("game", "Can't use promo of non-event type to init a PromoProgress object");
			return;
		}
		CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
		this.DisableAllTiers();
		int currentProgress = 0;
		int totalRequired = 0;
		bool activeTierFound = false;
		for (int i = 0; i < promo.Rewards.Count; i++)
		{
			// The loop stops at index 6, so progressTiers needs at least six entries when the
			// promo has that many rewards.
			if (i > 5)
			{
				gtLogger.LogWarning("game", "PromoProgress can only display 6 event promo rewards. Too many rewards defined in CSV.");
				break;
			}
			PromoReward promoReward = promo.Rewards[i];
			float progress;
			float required;
			float progressForReward = promo.GetProgressForReward(promoReward, out progress, out required, -1);
			// Required amounts add up, so each tier's text shows a running total. For example,
			// tiers of 100 and 200 with progress 150 give "100/100" (only when all amounts are
			// shown) and then "150/300".
			totalRequired += (int)required;
			if (currentProgress < (int)progress)
			{
				currentProgress = (int)progress;
			}
			// Only the first unfinished tier always shows text; finished and later tiers show text
			// only when ShowAllTierAmounts is set.
			if (progress < required && !activeTierFound)
			{
				activeTierFound = true;
				this.progressTiers[i].progressText.text = gtHelpers.FormatNumberSharp(currentProgress) + "/" + gtHelpers.FormatNumberSharp(totalRequired);
			}
			else if (promo.ShowAllTierAmounts)
			{
				if (!activeTierFound)
				{
					this.progressTiers[i].progressText.text = gtHelpers.FormatNumberSharp(totalRequired) + "/" + gtHelpers.FormatNumberSharp(totalRequired);
				}
				else
				{
					this.progressTiers[i].progressText.text = gtHelpers.FormatNumberSharp(currentProgress) + "/" + gtHelpers.FormatNumberSharp(totalRequired);
				}
			}
			else
			{
				this.progressTiers[i].progressText.text = string.Empty;
			}
			this.progressTiers[i].progressFill.color = promo.OverlayColour;
			// The fill uses this reward's own fraction, not the cumulative totals shown in the
			// text.
			this.progressTiers[i].progressFill.fillAmount = progressForReward;
			this.progressTiers[i].tierParent.SetActive(true);
		}
		PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
		if (promoManager && this.eventIcon && !string.IsNullOrEmpty(promo.EventCurrencyIcon))
		{
			Sprite sprite = null;
			// The "_2x" icon variant is tried first, and the base name is the fallback.
			if (gtScreen.Use2xAssets())
			{
				sprite = iconCache.GetIconFromCache(promo.EventCurrencyIcon + "_2x", true);
			}
			if (sprite == null)
			{
				sprite = iconCache.GetIconFromCache(promo.EventCurrencyIcon, true);
			}
			if (sprite != null)
			{
				this.eventIcon.sprite = sprite;
			}
			this.eventIcon.SetNativeSize();
			// The icon is shown at 0.6 of its native size.
			this.eventIcon.LocalScale = new Vector3(0.6f, 0.6f, 0.6f);
			this.eventIcon.gameObject.SetActive(true);
		}
	}

	private void DisableAllTiers()
	{
		ProgressTier[] tiers = this.progressTiers;
		for (int i = 0; i < tiers.Length; i++)
		{
			ProgressTier progressTier = tiers[i];
			// Null entries or entries without a parent are skipped, so partly set up arrays are
			// tolerated.
			if (progressTier != null && progressTier.tierParent != null)
			{
				progressTier.tierParent.SetActive(false);
			}
		}
		if (this.eventIcon)
		{
			this.eventIcon.gameObject.SetActive(false);
		}
	}
}
