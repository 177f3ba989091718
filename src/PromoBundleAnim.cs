using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Animated bundle art shown in the promo screen's general art area. The prefab holds one
/// animator whose states are named after the promo's female/male animation, and one object per
/// currency that the bundle can show; Initialize plays the named state and shows only the
/// currencies the promo lists (its "displayed_currencies" row).
/// </summary>
public class PromoBundleAnim : MonoBehaviour
{
	/// <summary>
	/// A currency's art in the bundle, found by the currency name used in the promo data.
	/// </summary>
	[Serializable]
	public class CurrencyDisplay
	{
		public string currency;
		public GameObject display;
	}

	[SerializeField]
	private Animator animator;
	[SerializeField]
	private List<CurrencyDisplay> currencyDisplays = new List<CurrencyDisplay>();

	private string currentAnimation = string.Empty;

	private void Awake()
	{
		if (animator == null)
		{
			animator = GetComponentInChildren<Animator>();
		}
	}

	/// <summary>
	/// Plays the animation state named animName and shows the currencies named in
	/// displayedCurrencies (null or empty hides them all). Names match without regard to case
	/// or surrounding spaces.
	/// </summary>
	public void Initialize(string animName, string[] displayedCurrencies)
	{
		gameObject.SetActive(true);
		currentAnimation = animName ?? string.Empty;

		if (animator == null)
		{
			animator = GetComponentInChildren<Animator>();
		}
		if (animator != null && !string.IsNullOrEmpty(currentAnimation))
		{
			animator.Play(currentAnimation, 0, 0f);
		}

		for (int i = 0; i < currencyDisplays.Count; i++)
		{
			CurrencyDisplay entry = currencyDisplays[i];
			if (entry == null || entry.display == null)
			{
				continue;
			}
			entry.display.SetActive(IsDisplayed(entry.currency, displayedCurrencies));
		}
	}

	private static bool IsDisplayed(string currency, string[] displayedCurrencies)
	{
		if (string.IsNullOrEmpty(currency) || displayedCurrencies == null)
		{
			return false;
		}
		for (int i = 0; i < displayedCurrencies.Length; i++)
		{
			string shown = displayedCurrencies[i];
			if (shown != null && string.Equals(shown.Trim(), currency.Trim(), StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}
}
