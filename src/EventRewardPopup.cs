/*
 * Shows a single gift-box clothing reward. Init creates one ContentsItem under the container and
 * sets its gift-box icon. It adds an event icon when the store item has a SpecialIcon in the cache
 * and shows the quantity. Collect and the Android back action run the gift callback and then close
 * the popup.
 */
using UnityEngine;

public class EventRewardPopup : Popup {
	private string clothingItemId;
	private GiftboxOpenUI.GiftCollected giftCollectedCallback;

	[SerializeField] private ContentsItem contentsItemPrefab;
	[SerializeField] private Transform contentsContainer;

	public void Init(GachaDataManager.GiftboxItem clothingItem, GiftboxOpenUI.GiftCollected giftCollectedCallback = null) {
		clothingItemId = clothingItem.ItemId;
		this.giftCollectedCallback = giftCollectedCallback;

		ContentsItem contentsItem = null;

		var custIconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
		// If the icon cache, prefab or container is missing, no entry is created and Init only
		// stores the id and callback.
		if (custIconCache != null && contentsItemPrefab != null && contentsContainer != null) {

			contentsItem = Instantiate(contentsItemPrefab);
			contentsItem.transform.SetParent(contentsContainer);
			contentsItem.transform.localScale = Vector3.one;

			if (contentsItem != null) {
				// Recycle the same way the viewer does.
				var contentsItemIcon = contentsItem.GetComponent<CustItemIcon>();
				if (contentsItemIcon != null) {
					GachaManager.SetGiftboxIcon(contentsItemIcon, clothingItem.ItemId, clothingItem.ItemIcon);
				}
			}

			var customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
			if (customizationEngine != null) {
				// The store item is found by the player's sex and the clothing item id.
				var item = customizationEngine.GetStoreItem(GameManager.Instance.GetGtComponent<Player>().Sex, clothingItemId);
				if (item != null && !string.IsNullOrEmpty(item.SpecialIcon)) {
					Sprite sprite = custIconCache.GetIconFromCache(item.SpecialIcon, true);
					if (sprite != null) {
						contentsItem.SetEventIconSprite(sprite);
					}
				}
			}
		}

		if (contentsItem != null) {
			// A quantity of 1 hides the amount; a quantity of 3 shows "x3".
			if (clothingItem.Quantity >= 2) {
				contentsItem.SetAmountText(string.Format("x{0}", clothingItem.Quantity));
			}
			else {
				contentsItem.HideAmount();
			}
		}
	}

	public override void AndroidClose() {
		OnCollectClicked();
	}

	public void OnCollectClicked() {
		if (giftCollectedCallback != null)
			giftCollectedCallback();

		OnCloseButton();
	}
}
