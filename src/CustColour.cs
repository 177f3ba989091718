/*
 * Draws one colour swatch in a customization colour picker and handles its clicks and purchase.
 * Setup stores the colour item and the picker's callback, tints the image and redraws. A click
 * asks the callback whether the colour was taken and shows the selection circle to match. The buy
 * button tries a purchase: on success it follows the click path, otherwise it shows a
 * not-enough-currency popup. RefreshUI picks a level lock, a price or no plate from the player's
 * level and unlock state, and it unlocks free colours on the spot.
 */
using pellaNo.UI;
using UnityEngine;

public class CustColour : MonoBehaviour {
    public gtImage ColourImage;
	public GameObject CostPlate;
	public GameObject CostIcon;
	public gtUIText CostText;
	public GameObject LockedIcon;
	public GameObject SelectCircle;
	
	private StoreColourItem colourInfo;
	private CustColourPicker.ColourPicked callback;
	
	private bool selected;

	/// <summary>
	/// Must run before any click or SetSelected call, because those read colourInfo and callback.
	/// customizationHandler is not stored; RefreshUI uses the player's own handler.
	/// </summary>
	public void Setup(StoreColourItem colourInfo, CustomizationHandler customizationHandler, CustColourPicker.ColourPicked callback) {
		this.colourInfo = colourInfo;
		this.callback = callback;

        ColourImage.color = colourInfo.Colour;

        RefreshUI();
	}
	
	public void OnClicked() {
        // The picker's callback decides the outcome; a false result clears this swatch's circle.
        bool result = callback(colourInfo);
		SetSelected(result);
	}
	
	public void OnBuyButtonClicked() {
		Player player = GameManager.Instance.GetGtComponent<Player>();

        // On a successful purchase the click path runs at once, so the new colour is offered to
        // the callback without a second tap.
        if (player.PurchaseItem(colourInfo, null)) {
			OnClicked();
		}
		else {
            // Not enough money to purchase this item
			PopupManager pM = GameManager.Instance.GetGtComponent<PopupManager>();

			// Any positive SoftCost reports a cash shortfall; otherwise the gem price is reported.
			// Both prices are cast to int.
			if (colourInfo.SoftCost > 0) {
				pM.PopupNotEnoughCurrency("cash", (int)colourInfo.SoftCost, string.Empty, null, null, null);
			}
			else {
				pM.PopupNotEnoughCurrency("gems", (int)colourInfo.HardCost, string.Empty, null, null, null);
			}
		}
	}
	
	public void SetSelected(bool selected) {
		this.selected = selected;
		RefreshUI();
	}
	
	/// <summary>
	/// Level lock is checked first, so a colour above the player's level shows "lv" plus its level
	/// even if unlocked. For example, Level 5 at player level 3 shows "lv5" with the lock icon and
	/// no currency icon.
	/// </summary>
	private void RefreshUI() {
		Player player = GameManager.Instance.GetGtComponent<Player>();

		SelectCircle.SetActive(selected);

		if (colourInfo.Level > player.Data.CurrentLevel) {
			// Can't buy this item yet because our level is too low
			LockedIcon.SetActive(true);
			CostPlate.SetActive(true);
			CostIcon.SetActive(false);
			CostText.SetText("lv" + colourInfo.Level);
		}
        else if (!player.CustomizationHandler.IsItemUnlocked(colourInfo.ColourCategory, colourInfo.ColourId)) {
			// Drawing a free, still-locked colour writes an unlock to the player's customization
			// state as a side effect.
			if (colourInfo.SoftCost == 0 && colourInfo.HardCost == 0) {
				// Nothing needs to be purchased, unlock it right away
                player.CustomizationHandler.UnlockItem(colourInfo.ColourCategory, colourInfo.ColourId);

                LockedIcon.SetActive(false);
                CostPlate.SetActive(false);
			}
            else {
                LockedIcon.SetActive(false);
                CostPlate.SetActive(true);
                CostIcon.SetActive(true);
                // Only the soft cost is written as the price text.
                CostText.SetText(colourInfo.SoftCost.ToString());
			}
		}
        else {
            LockedIcon.SetActive(false);
            CostPlate.SetActive(false);
        }
	}
}
