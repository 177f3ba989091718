using System;
using System.Collections.Generic;
using pellaNo.GameSystems;
using pellaNo.UI;
using UnityEngine;

/// <summary>
/// One button of a pet's options menu (feed, play, cuddle). A press first progresses the task
/// option (which spends its costs), then hands the option to the food bowl's handler for that
/// button, which feeds the pet or plays with it and closes the menu when it is done.
/// </summary>
public class PetOption : MonoBehaviour
{
	[Serializable]
	public class OptionIcon
	{
		public string OptionName = string.Empty;
		public Sprite Icon;
	}

	#region Private Serialized Variables

	[SerializeField]
	private gtUIText optionText;

	[SerializeField]
	private gtImage optionIcon;

	[SerializeField]
	private List<OptionIcon> optionIcons = new List<OptionIcon>();

	[SerializeField]
	private gtImage progressBar;

	[SerializeField]
	private GameObject energyContainer;

	[SerializeField]
	private gtUIText energyText;

	[SerializeField]
	private GameObject cashContainer;

	[SerializeField]
	private gtUIText cashText;

	#endregion

	#region Private Variables

	private gtTaskOption optionData;
	private FoodBowl.PetOptionDelegate pressedCallback;
	private FoodBowl.PetOptionDelegate progressCallback;
	private bool initialized;

	#endregion

	/// <summary>
	/// pressedCallback is the button's own action (feed, or play/cuddle); progressCallback moves the
	/// task option on. Either may be null.
	/// </summary>
	public void Setup(TaskUIObject taskObject, gtTaskOption option, FoodBowl.PetOptionDelegate pressedCallback, FoodBowl.PetOptionDelegate progressCallback)
	{
		this.optionData = option;
		this.pressedCallback = pressedCallback;
		this.progressCallback = progressCallback;

		if (optionText != null)
		{
			optionText.SetText(option != null ? option.Text : string.Empty);
		}

		if (optionIcon != null && option != null)
		{
			for (int i = 0; i < optionIcons.Count; i++)
			{
				if (optionIcons[i] != null && optionIcons[i].OptionName == option.Text && optionIcons[i].Icon != null)
				{
					optionIcon.sprite = optionIcons[i].Icon;
					break;
				}
			}
		}

		RefreshUI();
		initialized = true;
	}

	/// <summary>
	/// Clicks before Setup are ignored.
	/// </summary>
	public void OnClick()
	{
		if (!initialized || optionData == null)
		{
			return;
		}

		if (progressCallback != null)
		{
			int clicks = optionData.TotalClicks;
			progressCallback(optionData);
			// Not progressed (its cost can't be paid: the task shows the not-enough popup): the button does nothing more.
			if (optionData.TotalClicks == clicks)
			{
				return;
			}
		}

		if (pressedCallback != null)
		{
			pressedCallback(optionData);
		}

		// The handler may have closed the menu and destroyed this button.
		if (this != null)
		{
			RefreshUI();
		}
	}

	/// <summary>
	/// Shows the clicks done against the clicks needed, and what the next click costs.
	/// </summary>
	public void RefreshUI()
	{
		if (optionData == null)
		{
			return;
		}

		if (progressBar != null)
		{
			float progress = optionData.TotalClicksRequired > 0
				? Mathf.Clamp01((float)optionData.TotalClicks / (float)optionData.TotalClicksRequired)
				: 0f;
			progressBar.fillAmount = progress;
		}

		int cash = 0;
		int energy = 0;
		for (int i = 0; i < optionData.PerClickCosts.Count; i++)
		{
			TaskCurrency cost = optionData.PerClickCosts[i];
			if (cost.Name == "cash")
			{
				cash += cost.Amount;
			}
			else if (cost.Name == "energy")
			{
				energy += cost.Amount;
			}
		}
		// First-time costs are paid on the first click only.
		if (optionData.TotalClicks == 0)
		{
			for (int i = 0; i < optionData.FirstTimeCosts.Count; i++)
			{
				TaskCurrency cost = optionData.FirstTimeCosts[i];
				if (cost.Name == "cash")
				{
					cash += cost.Amount;
				}
				else if (cost.Name == "energy")
				{
					energy += cost.Amount;
				}
			}
		}

		if (cashContainer != null)
		{
			cashContainer.SetActive(cash > 0);
		}
		if (cashText != null)
		{
			cashText.SetText(cash.ToString());
		}
		if (energyContainer != null)
		{
			energyContainer.SetActive(energy > 0);
		}
		if (energyText != null)
		{
			energyText.SetText(energy.ToString());
		}
	}
}
