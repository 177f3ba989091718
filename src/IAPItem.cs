/*
 * Fills one purchasable offer tile from an IAPProduct and reports clicks on it. Initialize does
 * all the setup in one pass. It works out the amount and any sale-boosted amount, the value
 * sticker, the colour tint, the currency icon, the price text and an optional giftbox reward. It
 * reads shared services from GameManager.Instance and the icon cache as it goes. OnIAPItemClicked
 * passes the tile itself to OnItemClicked listeners, who can then read Product.
 */
using pellaNo;
using pellaNo.UI;
using pellaNo.Rendering;

using UnityEngine;

/// <summary>
/// A single Gem IAP item
/// </summary>
public class IAPItem : MonoBehaviour
{
	/// <summary>
	/// These four images all get the same product-type colour at the end of Initialize.
	/// </summary>
	[SerializeField]
	pellaNo.UI.gtImage backgroundImage;
	[SerializeField]
	pellaNo.UI.gtImage titleBackground;
	[SerializeField]
	pellaNo.UI.gtImage buttonOnBg;
	[SerializeField]
	pellaNo.UI.gtImage buttonOffBg;
	[SerializeField]
	pellaNo.UI.gtUIText AmountText;
	/// <summary>
	/// Initialize hides this first, then shows it only when an active sale has replaced the
	/// displayed amount.
	/// </summary>
	[SerializeField]
	GameObject OldAmountObject;
	[SerializeField]
	pellaNo.UI.gtUIText OldAmountText;
	/// <summary>
	/// Price texts come in On/Off pairs, one for each button state. Initialize writes the same
	/// string to both, so the price reads the same whichever state is showing.
	/// </summary>
	[SerializeField]
	GameObject OldPriceOn;
	[SerializeField]
	GameObject OldPriceOff;
	[SerializeField]
	pellaNo.UI.gtUIText CurrentPriceTextOn;
	[SerializeField]
	pellaNo.UI.gtUIText CurrentPriceTextOff;
	[SerializeField]
	pellaNo.UI.gtUIText OldPriceTextOn;
	[SerializeField]
	pellaNo.UI.gtUIText OldPriceTextOff;


	[SerializeField]
	GameObject GemIconOn;
	[SerializeField]
	GameObject GemIconOff;

	/// <summary>
	/// If set, each Initialize call creates a new instance of this prefab. Its Animator, if it has
	/// one, plays product.IconAnim.
	/// </summary>
	[SerializeField]
	gtFlashScene IapFlashScenePrefab;
	[SerializeField]
	RectTransform IapAttach;

	gtFlashScene iapFlashScene;

	/// <summary>
	/// Shows a percentage badge or a named sticker, chosen by product.MoreValue.
	/// </summary>
	[SerializeField]
	gtImage MoreValueImage;
	[SerializeField]
	gtUIText MoreValueText;

	[SerializeField]
	gtImage CurrencyImage;

	[SerializeField]
	GameObject GiftboxGroup;
	[SerializeField]
	gtImage GiftboxImage;
	[SerializeField]
	gtUIText GiftboxAmountText;

	/// <summary>
	/// Colours default to white, and the product type picks one of them. Any type that the switch
	/// does not handle keeps gemsColour.
	/// </summary>
	[SerializeField]
	Color cashColour = Color.white;
	[SerializeField]
	Color energyColour = Color.white;
	[SerializeField]
	Color gemsColour = Color.white;
	[SerializeField]
	Color dropletsColour = Color.white;

	#region Public
	/// <summary>
	/// Fires when the IAP is clicked
	/// </summary>
	public event ItemDelegate OnItemClicked;

	/// <summary>
	/// The IAP product this item is initialized with
	/// </summary>
	public IAPProduct Product { get; private set; }

	/// <summary>
	/// Set up the IAP item
	/// </summary>
	/// <param name="product">Product that will be displayed</param>
	/// <param name="iapMan">IAP manager used to format the prices</param>
	/// <param name="animIndex">Animation index</param>
	/// <param name="oldProduct">if not null, will show as crossed out </param>
	public void Initialize(IAPProduct product, IAPManager iapMan, int animIndex, IAPProduct oldProduct = null)
	{
		Product = product;

		string price = null;
		// A free product shows "Get Free" as its amount and "OK" as its price. Droplets are the
		// exception: they always show the formatted price.
		bool free = product.SetUp == IAPProduct.SetUpType.Free;
		string gemAmount = free ? "Get Free" : product.Amount.ToString();
		string oldAmount = string.Empty;

		SaleManager sman = GameManager.Instance.GetGtComponent<SaleManager>();
		// Only Cash, KGems and Energy map to a sale key. Every other type keeps the empty string,
		// so it never gets a sale multiplier.
		string sale = string.Empty;
		switch (product.Product)
		{
			case IAPProduct.ProductType.Cash: sale = "cash"; break;
			case IAPProduct.ProductType.KGems: sale = "gems"; break;
			case IAPProduct.ProductType.Energy: sale = "energy"; break;
		}

		// Short-circuiting means sman is only queried for a mapped type. Example: with Amount 500
		// and a multiplier of 1.5, the old amount shows "500" and the new one "750". The int cast
		// truncates, so 333 × 1.5 = 499.5 shows as 499.
		if (!string.IsNullOrEmpty(sale) && sman.GetSaleActive(sale) && !free)
		{
			float multiplier = sman.GetIapMultiplier(sale);
			oldAmount = product.Amount.ToString();
			gemAmount = ((int)(product.Amount * multiplier)).ToString();
		}

		Animator animController = null;

		// These toggles are reset before the product-type branches, so a tile that was set up
		// earlier does not keep markers from its previous product.
		OldPriceOn.SetActive(false);
		OldPriceOff.SetActive(false);
		GemIconOn.SetActive(false);
		GemIconOff.SetActive(false);
		OldAmountObject.SetActive(false);

		if (IapFlashScenePrefab)
		{
			iapFlashScene = Instantiate(IapFlashScenePrefab);
			animController = iapFlashScene.GetComponent<Animator>();

			// SetParent keeps the world position, so the local scale and position are reset
			// afterwards. This puts the scene at IapAttach's origin at unit scale.
			if (IapAttach)
			{
				iapFlashScene.transform.SetParent(IapAttach);
				iapFlashScene.transform.localScale = Vector3.one;
				iapFlashScene.transform.localPosition = Vector3.zero;
			}
		}

		CustIconCache cic = GameManager.Instance.GetGtComponent<CustIconCache>();

		// If the scene references are missing, every sticker choice is skipped. In each branch
		// below, the sprite is only replaced when the cache returns one; otherwise the prefab's
		// sprite stays.
		if (MoreValueText == null || MoreValueImage == null)
		{
			gtLogger.LogError("iap", "The IAPItem prefab is missing a reference to MoreValueText or MoreValueObject. Please attach them in the inspector.");
		}
		else if (product.MoreValue > 0)
		{
			// For example, a MoreValue of 20 shows "20%" on the discount sticker.
			MoreValueText.SetText(product.MoreValue.ToString() + "%");
			MoreValueImage.gameObject.SetActive(true);

			if (cic != null)
			{
				Sprite sticker = cic.GetIconFromCache("iap_discount_sticker", true);
				if (sticker != null)
				{
					MoreValueImage.sprite = sticker;
				}
			}
		}
		else if (product.MoreValue == -1)
		{
			// MoreValue -1 and -2 hide the percentage text and show only the sticker.
			MoreValueText.gameObject.SetActive(false);

			if (cic != null)
			{
				Sprite sticker = cic.GetIconFromCache("iap_best_value_sticker", true);
				if (sticker != null)
				{
					MoreValueImage.sprite = sticker;
				}
			}
		}
		else if (product.MoreValue == -2)
		{
			MoreValueText.gameObject.SetActive(false);

			if (cic != null)
			{
				Sprite sticker = cic.GetIconFromCache("iap_most_popular_sticker", true);
				if (sticker != null)
				{
					MoreValueImage.sprite = sticker;
				}
			}
		}
		else if (product.Product == IAPProduct.ProductType.Droplets && iapMan.ActiveSpecialTab != null &&
			!string.IsNullOrEmpty(iapMan.ActiveSpecialTab.ValueStickerName))
		{
			MoreValueText.gameObject.SetActive(false);
			
			if (cic != null)
			{
				Sprite sticker = cic.GetIconFromCache(iapMan.ActiveSpecialTab.ValueStickerName, true);
				if (sticker != null)
				{
					MoreValueImage.sprite = sticker;
				}
			}
		}
		else
		{
			MoreValueImage.gameObject.SetActive(false);
		}

		Color finalColour = gemsColour;
		Sprite icon = null;

		switch (product.Product)
		{
			case IAPProduct.ProductType.Cash:
			{
				finalColour = cashColour;
				// Cash, KGems and the Alternate types use the manager's formatted price unless the
				// product is free.
				price = free ? "OK" : iapMan.GetFormattedPrice(product);

				if (cic != null)
				{
					icon = cic.GetIconFromCache("cash_icon", true);
				}

				break;
			}
			case IAPProduct.ProductType.KGems:
			{
				finalColour = gemsColour;
				price = free ? "OK" : iapMan.GetFormattedPrice(product);

				if (cic != null)
				{
					icon = cic.GetIconFromCache("k_icon", true);
				}

				break;
			}
			case IAPProduct.ProductType.Alternate:
			{
				finalColour = gemsColour;
				price = free ? "OK" : iapMan.GetFormattedPrice(product);

				// If an older product is given, its formatted price is shown next to the current
				// one as the old price.
				if (oldProduct != null)
				{
					OldPriceOn.SetActive(true);
					OldPriceOff.SetActive(true);

					string oldPrice = iapMan.GetFormattedPrice(oldProduct);
					OldPriceTextOn.SetText(oldPrice);
					OldPriceTextOff.SetText(oldPrice);
				}

				if (cic != null)
				{
					icon = cic.GetIconFromCache("k_icon", true);
				}

				break;
			}
			case IAPProduct.ProductType.AlternateCash:
			{
				finalColour = cashColour;
				price = free ? "OK" : iapMan.GetFormattedPrice(product);

				if (oldProduct != null)
				{
					OldPriceOn.SetActive(true);
					OldPriceOff.SetActive(true);

					string oldPrice = iapMan.GetFormattedPrice(oldProduct);
					OldPriceTextOn.SetText(oldPrice);
					OldPriceTextOff.SetText(oldPrice);
				}

				if (cic != null)
				{
					icon = cic.GetIconFromCache("cash_icon", true);
				}

				break;
			}
			case IAPProduct.ProductType.Energy:
			{
				finalColour = energyColour;
				// Energy shows its raw Cost number rather than a formatted price. The gem icons
				// next to it appear only when the product is not free.
				price = free ? "OK" : product.Cost.ToString();

				GemIconOn.SetActive(!free);
				GemIconOff.SetActive(!free);

				if (cic != null)
				{
					icon = cic.GetIconFromCache("energy_icon", true);
				}

				break;
			}
			case IAPProduct.ProductType.Droplets:
			{
				finalColour = dropletsColour;
				// The free flag is not checked here, so a Droplets product always shows a
				// formatted price.
				price = iapMan.GetFormattedPrice(product);

				if (cic != null && iapMan.ActiveSpecialTab != null &&
					!string.IsNullOrEmpty(iapMan.ActiveSpecialTab.CurrencyIconName))
				{
					icon = cic.GetIconFromCache(iapMan.ActiveSpecialTab.CurrencyIconName, true);
				}

				break;
			}
		}

		backgroundImage.color = finalColour;
		titleBackground.color = finalColour;
		buttonOnBg.color = finalColour;
		buttonOffBg.color = finalColour;

		// A null icon keeps whatever sprite CurrencyImage already has. SetNativeSize resizes the
		// image to match the new sprite.
		if (icon != null)
		{
			CurrencyImage.sprite = icon;
			CurrencyImage.SetNativeSize();
		}

		// This is null when there is no prefab or the prefab has no Animator. In that case no
		// animation plays.
		if (animController)
		{
			animController.Play(product.IconAnim);
		}

		AmountText.SetText(gemAmount);

		// oldAmount is only non-empty when the sale branch ran.
		if (!string.IsNullOrEmpty(oldAmount))
		{
			OldAmountObject.SetActive(true);
			OldAmountText.SetText(oldAmount);
		}

		CurrentPriceTextOn.SetText(price);
		CurrentPriceTextOff.SetText(price);

		// Only the first Giftbox reward is shown, and only while the player is in a group. The
		// loop breaks after handling it.
		if (product.RewardList != null)
		{
			for (int i =0; i < product.RewardList.Count; i++)
			{
				if (product.RewardList[i].type == IAPProduct.RewardType.Giftbox &&
					GameManager.Instance.GetGtComponent<GroupManager>().JoinedGroup != null)
				{
					GiftboxGroup.SetActive(true);
					GiftboxAmountText.SetText("x" + product.RewardList[i].amount.ToString());

					GachaManager gachamanager = GameManager.Instance.GetGtComponent<GachaManager>();

					if (gachamanager.Data.Giftboxes.ContainsKey(product.RewardList[i].item))
					{
						// The giftbox icon name is the giftbox's GiftboxIcon with "_drop" added.
						// An unknown item keeps the prefab's sprite.
						Sprite sprite = cic.GetIconFromCache(gachamanager.Data.Giftboxes[product.RewardList[i].item].GiftboxIcon + "_drop", true);

						if (sprite != null)
						{
							GiftboxImage.sprite = sprite;
						}
					}

					break;
				}
			}
		}
	}
	#endregion

	/// <summary>
	/// Item was clicked on
	/// </summary>
	public void OnIAPItemClicked()
	{
		// The null check covers the case where no listener has subscribed.
		if (OnItemClicked != null)
			OnItemClicked(this);
	}

	public delegate void ItemDelegate(IAPItem item);
}
