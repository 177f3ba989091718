/*
 * Base display for one gift item: a threshold amount with an optional sticker, a selected circle,
 * a dark overlay and an item icon. DisplayGift fills these from a GiftboxItem, and Reset hides
 * them so the item can be reused; GiftItemOpen overrides both.
 */
using UnityEngine;
using pellaNo.UI;

public class GiftItemUI : MonoBehaviour
{
	[SerializeField] private gtImage iconImage;
	[SerializeField] private GameObject selectedCircle;
	[SerializeField] private GameObject darkOverlay;
	[SerializeField] private GameObject amountObject;
	[SerializeField] protected gtUIText amountText;
	[SerializeField] private gtImage amountSticker;

	protected CustIconCache iconCache;

	private void Start()
	{
		iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
	}

	public virtual void DisplayGift(GachaDataManager.GiftboxItem giftboxItem, Sprite stickerSprite = null, bool selected = true)
	{
		// A threshold of 0 hides the amount object; otherwise the threshold is shown, so 5 shows
		// "5". If amountObject is unassigned, a threshold of 0 is still written out.
		if (giftboxItem.Threshold == 0 && amountObject != null)
		{
			amountObject.SetActive(false);
		}
		else
		{
			if (stickerSprite != null && amountSticker != null)
			{
				amountSticker.sprite = stickerSprite;
				amountSticker.gameObject.SetActive(true);
			}

			if (amountText != null)
			{
				amountText.SetText(giftboxItem.Threshold.ToString());
				amountText.gameObject.SetActive(true);
			}
		}

		if (selectedCircle != null)
		{
			selectedCircle.SetActive(selected);
		}

		if (darkOverlay != null)
		{
			// The overlay follows the same selected flag as the circle.
			darkOverlay.SetActive(selected);
		}

        // The icon is set through GachaManager only when a CustItemIcon component is present on
        // this object.
        CustItemIcon custItemIcon = GetComponent<CustItemIcon>();
        if (custItemIcon != null)
        {
			GachaManager.SetGiftboxIcon(custItemIcon, giftboxItem.ItemId, giftboxItem.ItemIcon);
        }
    }

	public virtual void Reset()
	{
		if (selectedCircle != null)
		{
			selectedCircle.SetActive(false);
		}

		if (darkOverlay != null)
		{
			darkOverlay.SetActive(false);
		}

		if (amountText != null)
		{
			amountText.gameObject.SetActive(false);
		}

		if (amountSticker != null)
		{
			amountSticker.gameObject.SetActive(false);
		}
	}

	public void SetIcon(Sprite iconSprite)
	{
		// A null sprite is ignored and the previous icon is kept; the color is reset to white on
		// each set.
		if (iconImage != null && iconSprite != null)
		{
			iconImage.gameObject.SetActive(true);
			iconImage.enabled = true;
			iconImage.sprite = iconSprite;
			iconImage.color = Color.white;
		}
	}
}
