/*
 * Keeps the top bar's cash, gems, energy, XP, level and group-XP displays in step with player
 * data, and opens the purchase or options screens from its buttons. Awake fills the tickers at
 * once and subscribes to value-change and level-up events. Start adds the group XP handler, and
 * OnDestroy removes whichever handlers were added. ValueChangeCallback sends each named value to a
 * setter, which either snaps a ValueTicker or sets its End so it animates there. Update polls the
 * notification count, energy timer, promo buttons and sale tags every frame.
 */
using UnityEngine;
using pellaNo;
using pellaNo.UI;
using System.Collections.Generic;
using pellaNo.GameSystems;

public class TopHUD : MonoBehaviour
{
	/// <summary>
	/// The get-more-energy box shows when energy is at or below this value.
	/// </summary>
	private const int MoreEnergyVisibleThreashold = 3;

	[SerializeField]
	private GameObject menuCallout;
	[SerializeField]
	private pellaNo.UI.gtUIText levelText;
	[SerializeField]
	private ValueTicker energyTicker;
	[SerializeField]
	private ValueTicker cashTicker;
	[SerializeField]
	private ValueTicker gemsTicker;
	[SerializeField]
	private ValueTicker xpTicker;
	[SerializeField]
	private ValueTicker kredTicker;
	[SerializeField]
	private pellaNo.UI.gtUIText energyTickTimer;

	[Header("Buttons")]
	[SerializeField]
	private GameObject getMoreEnergyBox;
	[SerializeField]
	private GameObject getMoreCashBox;
	[SerializeField]
	private GameObject getMoreGemsBox;

	[Header("Heading")]
	[SerializeField]
	private GameObject statsObj;
	[SerializeField]
	private GameObject headingObj;
	[SerializeField]
	private pellaNo.UI.gtUIText headingText;

	[Header("Sales")]
	[SerializeField]
	private GameObject saleSticker;
	[SerializeField]
	private GameObject energyActiveSaleTag;
	[SerializeField]
	private GameObject cashActiveSaleTag;
	[SerializeField]
	private GameObject gemsActiveSaleTag;

	private Player playerReference;
	private PlayerData playerDataReference;
	/// <summary>
	/// Follows whether menuCallout is shown because of a positive notification count.
	/// </summary>
	private bool helpshiftNotifActive = false;
	private VariableTable varTableRef;
	private PromoManager promoManager;
	private GroupManager groupManager;
	private UIManager uiMan;

	private SaleManager saleMan;

	private void Awake()
	{
		playerReference = GameManager.Instance.GetGtComponent<Player>();
		playerDataReference = (playerReference == null) ? null : playerReference.Data;
		varTableRef = GameManager.Instance.GetGtComponent<VariableTable>();

		// With no player, the tickers are zeroed and Awake returns before subscribing to anything.
		// OnDestroy then has nothing to remove, and Update logs once and exits each frame.
		if (playerDataReference == null)
		{
			gtLogger.LogWarning("HUD", "No player to get data from for the top hud.");
			SetCashTextAmount(0);
			SetGemsTextAmount(0);
			SetLevelText(0);
			return;
		}

		// Only values the player actually has are seeded. A missing value leaves the ticker at its
		// prefab state.
		if (playerDataReference.PlayerHasValue("cash"))
		{
			SetCashTextAmount(playerDataReference.GetValue("cash"), true);
		}

		if (playerDataReference.PlayerHasValue("gems"))
		{
			SetGemsTextAmount(playerDataReference.GetValue("gems"), true);
		}

		if (ACS_Wrapper.Instance.NotificationCount > 0)
		{
			menuCallout.SetActive(true);
			helpshiftNotifActive = true;
		}

		SetPlayerLevel(true);
		// Passing immediate=true makes the first frame show the real values instead of animating
		// up to them.
		SetEnergyText(playerDataReference.Energy, playerDataReference.CurrentLevelData.MaxEnergy, true);

		playerDataReference.OnValueChange += ValueChangeCallback;
		playerDataReference.OnLevelPostPopup += OnPlayerLevel;

		saleMan = GameManager.Instance.GetGtComponent<SaleManager>();
	}

	private void Start()
	{
		promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
		uiMan = GameManager.Instance.GetGtComponent<UIManager>();
		groupManager = GameManager.Instance.GetGtComponent<GroupManager>();
		// groupManager is assigned here, after Awake, so the handler is only added once Start has
		// run.
		groupManager.OnPlayerGroupXPChanged += ValueChangeCallback;
	}

	private void Update()
	{
		if (playerDataReference == null)
		{
			gtLogger.LogWarningOnce("HUD", "No player to get energy data from.");
			return;
		}

		// The callout follows the count every frame: it is shown for any positive count and hidden
		// otherwise.
		if (ACS_Wrapper.Instance.NotificationCount > 0)
		{
			menuCallout.SetActive(true);
			helpshiftNotifActive = true;
		}
		else if (ACS_Wrapper.Instance.NotificationCount <= 0)
		{
			menuCallout.SetActive(false);
			helpshiftNotifActive = false;
		}
		
		// The countdown text only updates while seconds remain. At zero it keeps its last text.
		if (playerDataReference.SecondsToNextEnergy > 0)
		{
			energyTickTimer.SetText(gtHelpers.SecondsAsClockString((uint)playerDataReference.SecondsToNextEnergy));
		}

		if (promoManager != null)
		{
			getMoreCashBox.SetActive(promoManager.CanSeeFreeOtherOffers("gems") && promoManager.MeetsVideoButtonLevelReq("cash") && varTableRef.GetValue("opened_cash_iap") == 0);

			// Any active IAP offer shows the sale sticker and hides the free gems box.
			if (GameManager.Instance.GetGtComponent<IAPManager>().ActiveIAPOffers.Count > 0)
			{
				saleSticker.SetActive(true);
				getMoreGemsBox.SetActive(false);
			}
			else
			{
				saleSticker.SetActive(false);
				getMoreGemsBox.SetActive(promoManager.CanSeeFreeOtherOffers("gems") && promoManager.MeetsVideoButtonLevelReq("gems") && varTableRef.GetValue("opened_gems_iap") == 0);
			}
		}


		// SaleManager is looked up again until one is found. Without one, Update returns early and
		// the sale tags keep their last state.
		if (saleMan == null)
		{
			saleMan = GameManager.Instance.GetGtComponent<SaleManager>();
			if (saleMan == null)
			{
				return;
			}
		}

		cashActiveSaleTag.SetActive(saleMan.GetSaleActive("cash"));
		energyActiveSaleTag.SetActive(saleMan.GetSaleActive("energy"));
		gemsActiveSaleTag.SetActive(saleMan.GetSaleActive("gems"));
	}

	private void OnDestroy()
	{
		if (playerDataReference != null)
		{
			playerDataReference.OnValueChange -= ValueChangeCallback;
			playerDataReference.OnLevelPostPopup -= OnPlayerLevel;
		}

		// A HUD hidden before its first frame (during the tutorial) never ran Start, which sets
		// groupManager.
		if (groupManager != null)
			groupManager.OnPlayerGroupXPChanged -= ValueChangeCallback;
	}

	public void ToggleHeader(bool enable, string headerText = "")
	{
		// This does nothing unless both the stats object and the heading object are assigned.
		// Otherwise it shows exactly one of them.
		if (statsObj != null && headingObj != null)
		{
			statsObj.SetActive(!enable);
			headingObj.SetActive(enable);

			if (headingText != null)
			{
				headingText.text = headerText;
			}
		}
	}

	public void ToggleKred(bool enable)
	{
		// The group-XP ticker takes the place of the cash and gems tickers.
		kredTicker.gameObject.SetActive(enable);
		cashTicker.gameObject.SetActive(!enable);
		gemsTicker.gameObject.SetActive(!enable);
	}

	public void TriggerEnergyTickerAnimation()
	{
		energyTicker.TriggerAnimation();
	}

	/// <summary>
	/// Returns true when the popup was shown, so callers skip opening the IAP screen.
	/// </summary>
	public bool ShowCVAPopup(string currency)
	{
		if (GameManager.Instance.GetGtComponent<PopupManager>() != null &&
			GameManager.Instance.GetGtComponent<PopupManager>().cvaPopupManager != null &&
			GameManager.Instance.GetGtComponent<PopupManager>().cvaPopupManager.IsActiveForCurrency(currency) && 
			GameManager.Instance.GetGtComponent<PopupManager>().cvaPopupManager.ShouldRedirect(currency))
		{
			gtLogger.Log("TopHUD", "ShowCVAPopup({0}) - showing popup", currency);
			GameManager.Instance.GetGtComponent<PopupManager>().PopupCVA(currency, 0, true);
			return true;
		}
		gtLogger.Log("TopHUD", "ShowCVAPopup({0}) - NOT showing popup", currency);

		return false;
	}

	public void OpenGemsIAPScreen()
	{
		if (ShowCVAPopup("gems"))
		{
			return;
		}

		// If the IAP screen is already open, it is refiltered in place instead of being opened
		// again.
		IAPScreen screen = uiMan.CurrentUIScreen as IAPScreen;
		if (screen == null)
		{
			uiMan.OpenScreen("IAP", IAPScreen.FilterType.KGems, string.Empty);
		}
		else
		{
			screen.SetFilter(IAPScreen.FilterType.KGems, true, false);
		}
	}

	public void OpenCashIAPScreen()
	{
		if (ShowCVAPopup("cash"))
		{
			return;
		}

		IAPScreen screen = uiMan.CurrentUIScreen as IAPScreen;
		if (screen == null)
		{
			uiMan.OpenScreen("IAP", IAPScreen.FilterType.Cash, string.Empty);
		}
		else
		{
			screen.SetFilter(IAPScreen.FilterType.Cash, true, false);
		}
	}

	public void OpenEnergyIAPScreen()
	{
		if (ShowCVAPopup("energy"))
		{
			return;
		}

		IAPScreen screen = uiMan.CurrentUIScreen as IAPScreen;
		if (screen == null)
		{
			uiMan.OpenScreen("IAP", IAPScreen.FilterType.Energy, string.Empty);
		}
		else
		{
			screen.SetFilter(IAPScreen.FilterType.Energy, true, false);
		}
	}

	public void ToggleOptions()
	{
		gtUIScreen curUI = uiMan.CurrentUIScreen;
		// A second press while Options is current resets the bottom HUD's OK button and then
		// closes the screen.
		if (curUI == null || curUI.ScreenName != "Options")
		{
			uiMan.OpenScreen("Options", null, string.Empty);
		}
		else
		{
			BottomHUD.UpdateOkButton(false, "OK", 0, 0, 0, null, null, false);
			curUI.Close(false, null, null, string.Empty);
		}
	}

	public void OpenGroupXPUI()
	{
		GroupChatScreen screen = uiMan.CurrentUIScreen as GroupChatScreen;
		if (screen != null)
		{
			screen.OpenGroupXPUI(playerReference.PlayerId);
		}
	}

	private void SetCashTextAmount(int amount, bool immediate = false)
	{
		// A falling amount snaps at once and a rising one animates. For example, with Current at
		// 100, 80 calls Initialize(80, 80), while 150 sets End to 150 and the ticker counts up.
		if (immediate || cashTicker.Current > amount)
		{
			cashTicker.Initialize(amount, amount);
		}
		else
		{
			cashTicker.End = amount;
		}
	}

	private void SetGemsTextAmount(int amount, bool immediate = false)
	{
		if (immediate || gemsTicker.Current > amount)
		{
			gemsTicker.Initialize(amount, amount);
		}
		else
		{
			gemsTicker.End = amount;
		}
	}

	private void SetLevelText(int amount)
	{
		levelText.SetText(amount.ToString());
	}

	private void SetEnergyText(int newAmount, int max, bool immediate = false)
	{
		// Energy always runs from 0 to the level's max energy. Unlike cash and gems, it animates
		// in both directions unless immediate is set.
		energyTicker.Min = 0;
		energyTicker.Max = max;
		if (immediate)
		{
			energyTicker.Initialize(newAmount, newAmount);
		}
		else
		{
			energyTicker.End = newAmount;
		}

		getMoreEnergyBox.SetActive(newAmount <= MoreEnergyVisibleThreashold);
	}

	private void SetXpSlider(int newValue, PlayerData.PlayerLevelData currentData, PlayerData.PlayerLevelData previousData, bool immediate = false)
	{
		int min = 0;
		if (currentData == null)
		{
			gtLogger.LogError("tophud", "Cannot update slider value with no current data!");
			return;
		}
		// The bar runs from the previous level's cutoff to the current one. Example: with cutoffs
		// 1000 and 2500 and XP of 1800, the range is 1000–2500. At max level, min equals max. With
		// no previous data, min stays 0.
		int max = currentData.XpCutoff;
		if (currentData.IsMaxLevel)
		{
			min = currentData.XpCutoff;
		}
		else if (previousData != null)
		{
			min = previousData.XpCutoff;
		}

		xpTicker.Min = min;
		xpTicker.Max = max;

		if (immediate)
		{
			xpTicker.Initialize(newValue, newValue);
		}
		else
		{
			xpTicker.End = newValue;
		}
	}

	public void SetKredText(int newAmount, int max, bool immediate = false)
	{
		GroupManager groupMan = GameManager.Instance.GetGtComponent<GroupManager>();
		int min = 0;
		// Above the first group level, the bar starts at the previous level's cutoff; otherwise it
		// starts at 0.
		if (groupMan.GetGroupLevel(newAmount).LevelIndex > 1)
		{
			min = groupMan.GetPreviousGroupLevel(newAmount).XpCutoff;
		}

		kredTicker.Min = min;
		kredTicker.Max = max;

		if (immediate)
		{
			kredTicker.Initialize(newAmount, newAmount);
		}
		else
		{
			kredTicker.End = newAmount;
		}
	}

	private void ValueChangeCallback(string valueName, int newValue)
	{
		// Comparisons are case-sensitive, and value names not listed here are ignored.
		if (string.Compare("cash", valueName) == 0)
		{
			SetCashTextAmount(newValue);
		}
		else if (string.Compare("gems", valueName) == 0)
		{
			SetGemsTextAmount(newValue);
		}
		else if (valueName == "energy")
		{
			SetEnergyText(newValue, playerDataReference.CurrentLevelData.MaxEnergy);
		}
		else if (valueName == "xp")
		{
			SetXpSlider(newValue, playerDataReference.CurrentLevelData, playerDataReference.PreviousLevelData);
		}
		else if (valueName == "kred")
		{
			// The kred bar's max is the cutoff of the group level for the member's own groupXp. If
			// the player is not a member, groupManager.CurrentXp is used instead.
			SocialGroupMember memberInGroup = groupManager.GetSelfMember();
			if (memberInGroup != null)
			{
				gtGroupManager.GroupLevel currentGroupLevel = groupManager.GetGroupLevel(memberInGroup.groupXp);
				SetKredText(newValue, currentGroupLevel.XpCutoff);
			}
			else
			{
				gtGroupManager.GroupLevel currentGroupLevel = groupManager.GetGroupLevel(groupManager.CurrentXp);
				SetKredText(newValue, currentGroupLevel.XpCutoff);
			}
		}
	}

	/// <summary>
	/// This expects playerDataReference to be set. Awake only calls it after checking that.
	/// </summary>
	public void SetPlayerLevel(bool immediate)
	{
		SetLevelText(playerDataReference.CurrentLevel);
		SetXpSlider(playerDataReference.XP, playerDataReference.CurrentLevelData, playerDataReference.PreviousLevelData, immediate);
	}

	private void OnPlayerLevel(List<PlayerData.LevelReward> rewards)
	{
		// The rewards are not used. Leveling up just snaps the level text and the XP bar to the
		// new level.
		if (playerDataReference != null)
		{
			SetPlayerLevel(true);
		}
	}
}
