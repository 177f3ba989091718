/*
 * Fills a promo reward slot for any reward type. Clothing goes to ClothingItem.Init, while
 * currency, giftbox and sticker rewards pick a sprite for iconSprite from serialized assets, gacha
 * data or the icon cache. Init then sets the quantity badge. For event and community promos it
 * also shows the reward's position number, and a completed check once progress reaches 1.
 * SetAmountText and HideAmount let callers override the quantity badge afterwards.
 */
using pellaNo.UI;
using UnityEngine;

public class ContentsItem : ClothingItem
{
    [SerializeField]
    private gtImage completeCheck;
    [SerializeField]
    private gtImage completeBackground;
    [SerializeField]
    private GameObject amountParent;
    [SerializeField]
    private gtUIText amountText;
    [SerializeField]
    private gtImage amountSticker;
    [SerializeField]
    private GameObject amountStickerParent;
    [SerializeField]
    private GameObject numberParent;
    [SerializeField]
    private gtUIText numberText;

    // placeholders
    [SerializeField]
    private Sprite giftboxPlaceholder;
    /// <summary>
    /// Indexed by currency id in Init: 0 cash, 1 gems, 2 energy, 3 project, 4 xp, 5 date. The
    /// serialized array must keep that order and have an entry at every index used.
    /// </summary>
    [SerializeField]
    private Sprite[] currencyIcons;

    public override void Init(PromoReward reward, Promo promo)
    {
        // Apart from the giftbox placeholder, each branch writes iconSprite only when it finds a
        // sprite, so a miss leaves the previous sprite in place.
        if (reward.RewardType == PromoRewardTypes.Clothing)
        {
            base.Init(reward, promo);
        }
        else if (reward.RewardType == PromoRewardTypes.Currency)
        {
            CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
            // StringValue1 names the currency, and each known id maps to one currencyIcons slot.
            // With 2x assets the sprite is fetched from the icon cache by the serialized sprite's
            // name, with that sprite passed along, instead of being used directly.
            switch (reward.StringValue1)
            {
                case "cash":
                    if (currencyIcons[0] != null)
                    {
                        if (gtScreen.Use2xAssets())
                        {
                            iconSprite.sprite = iconCache.GetIconFromCache(currencyIcons[0].name, currencyIcons[0]);
                        }
                        else
                        {
                            iconSprite.sprite = currencyIcons[0];
                        }
                    }
                    break;
                case "gems":
                    if (currencyIcons[1] != null)
                    {
                        if (gtScreen.Use2xAssets())
                        {
                            iconSprite.sprite = iconCache.GetIconFromCache(currencyIcons[1].name, currencyIcons[1]);
                        }
                        else
                        {
                            iconSprite.sprite = currencyIcons[1];
                        }
                    }
                    break;
                case "energy":
                    if (currencyIcons[2] != null)
                    {
                        if (gtScreen.Use2xAssets())
                        {
                            iconSprite.sprite = iconCache.GetIconFromCache(currencyIcons[2].name, currencyIcons[2]);
                        }
                        else
                        {
                            iconSprite.sprite = currencyIcons[2];
                        }
                    }
                    break;
                case "project":
                    if (currencyIcons[3] != null)
                    {
                        if (gtScreen.Use2xAssets())
                        {
                            iconSprite.sprite = iconCache.GetIconFromCache(currencyIcons[3].name, currencyIcons[3]);
                        }
                        else
                        {
                            iconSprite.sprite = currencyIcons[3];
                        }
                    }
                    break;
                case "xp":
                    if (currencyIcons[4] != null)
                    {
                        if (gtScreen.Use2xAssets())
                        {
                            iconSprite.sprite = iconCache.GetIconFromCache(currencyIcons[4].name, currencyIcons[4]);
                        }
                        else
                        {
                            iconSprite.sprite = currencyIcons[4];
                        }
                    }
                    break;
                case "date":
                    if (currencyIcons[5] != null)
                    {
                        if (gtScreen.Use2xAssets())
                        {
                            iconSprite.sprite = iconCache.GetIconFromCache(currencyIcons[5].name, currencyIcons[5]);
                        }
                        else
                        {
                            iconSprite.sprite = currencyIcons[5];
                        }
                    }
                    break;
                case "droplets":
                    // Droplets have no serialized sprite. The icon comes from the IAP manager's
                    // active special tab, and nothing changes when there is no tab or it has no
                    // popup icon name.
                    IAPManager iapManager = GameManager.Instance.GetGtComponent<IAPManager>();
                    if (iapManager.ActiveSpecialTab != null && !string.IsNullOrEmpty(iapManager.ActiveSpecialTab.PopupIconName))
                    {
                        iconSprite.sprite = iconCache.GetIconFromCache(iapManager.ActiveSpecialTab.PopupIconName);
                    }
                    break;
                default:
                    // An unknown id only logs a warning and leaves the icon unchanged.
                    gtLogger.LogWarning("game", "Invalid currency identifier: " + reward.StringValue1);
                    break;
            }
        }
        else if(reward.RewardType == PromoRewardTypes.Giftbox)
        {
            // Starts from the placeholder, so a missing gacha manager or an unknown giftbox id
            // still shows an icon. This local shadows the iconSprite field, hence this.iconSprite
            // below.
            Sprite iconSprite = giftboxPlaceholder;
            GachaManager manager = GameManager.Instance.GetGtComponent<GachaManager>();

            if(manager && manager.Data.Giftboxes.ContainsKey(reward.StringValue1))
            {
                // Looks up the drop variant of the giftbox icon; for example, GiftboxIcon "box"
                // becomes cache key "box_drop".
                string iconString = manager.Data.Giftboxes[reward.StringValue1].GiftboxIcon + "_drop";

                if (!string.IsNullOrEmpty(iconString))
                {
                    iconSprite = GameManager.Instance.GetGtComponent<CustIconCache>().GetIconFromCache(iconString);
                }
                else
                {
                    gtLogger.LogError("Gacha", string.Format("Blank giftbox icon string for {0}", manager.Data.Giftboxes[reward.StringValue1].UniqueId));
                }
            }
            else if (manager != null)
            {
                gtLogger.LogError("Gacha", string.Format("No giftbox found with id: {0}", reward.StringValue1));
            }

            // If the cache lookup returned null, the current icon is kept rather than falling back
            // to the placeholder.
            if (iconSprite != null)
            {
                this.iconSprite.sprite = iconSprite;
            }
        }
        else if (reward.RewardType == PromoRewardTypes.Sticker)
        {
            // Sticker rewards use StringValue1 directly as the cache key.
            Sprite iconSprite = GameManager.Instance.GetGtComponent<CustIconCache>().GetIconFromCache(reward.StringValue1);
            if (iconSprite != null)
            {
                this.iconSprite.sprite = iconSprite;
            }
        }

        // Amounts of 0 or 1 hide the badge; Amount 5 shows "x5". The sticker amount badge is
        // hidden in every case.
        if (reward.Amount > 1)
        {
            amountParent.gameObject.SetActive(true);
            amountText.text = "x" + reward.Amount.ToString();
            gtLogger.Log("reward amount good");
        }
        else
        {
            amountParent.gameObject.SetActive(false);
        }
        amountStickerParent.gameObject.SetActive(false);

        //Progress indicator
        if (promo != null)
        {
            // Only event and community promos show the position number and completion; other promo
            // types leave these widgets untouched.
            if (promo.PromoType == PromoTypes.EventPromo || promo.PromoType == PromoTypes.Community)
            {
                if (promo.Rewards.Contains(reward))
                {
                    numberParent.SetActive(true);
                    // The position is 1-based: the third reward in promo.Rewards (index 2) shows
                    // "3".
                    numberText.text = (promo.Rewards.IndexOf(reward) + 1).ToString();
                }

                float progress = promo.GetProgressForReward(reward);
                // Progress of 1.0 or more counts as complete.
                if (progress >= 1.0f)
                {
                    PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
                    // The check_giftbox_wwf sprite replaces the serialized check sprite when this
                    // promo is a community promo or a community promo is active. Otherwise the
                    // serialized check sprite stays.
                    if (promoManager != null && (promo.PromoType == PromoTypes.Community || promoManager.GetActivePromo(PromoTypes.Community) != null))
                    {
                        CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
                        if (iconCache != null)
                        {
                            Sprite iconSprite = iconCache.GetIconFromCache("check_giftbox_wwf");
                            if (iconSprite != null)
                            {
                                completeCheck.sprite = iconSprite;
                            }
                        }
                    }
                    completeCheck.gameObject.SetActive(true);
                    completeBackground.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Shows caller-supplied text in place of the "xN" badge and keeps the sticker badge hidden.
    /// </summary>
    public void SetAmountText(string text)
    {
        amountText.text = text;
        amountParent.gameObject.SetActive(true);
        amountStickerParent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides both quantity badges, for example after Init has shown one.
    /// </summary>
    public void HideAmount()
    {
        amountParent.gameObject.SetActive(false);
        amountStickerParent.gameObject.SetActive(false);
    }

}
