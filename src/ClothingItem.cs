/*
 * Fills a reward slot for a clothing promo reward. It picks the item name for the player's sex and
 * hands it to an attached CustItemIcon, and it turns on an event badge when the matching store
 * item has a special icon. ContentsItem extends it for other reward types and writes iconSprite.
 */
using pellaNo.UI;
using UnityEngine;

public class ClothingItem : MonoBehaviour
{
    private Player player;
    [SerializeField]
    protected gtImage iconSprite;
    [SerializeField]
    protected gtImage eventIcon;

    public virtual void Init(PromoReward reward, Promo promo)
    {
        PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
        player = GameManager.Instance.GetGtComponent<Player>();

        // StringValue2 holds the item name for girl; StringValue4 holds it for any other sex
        // value.
        string rewardItemName;
        // Get the item name
        if (player.Sex == Player.SexType.girl)
        {
            rewardItemName = reward.StringValue2;
        }
        else
        {
            rewardItemName = reward.StringValue4;
        }

        CustItemIcon custItemIcon = gameObject.GetComponent<CustItemIcon>();
        if (custItemIcon != null)
        {
            GachaManager.SetGiftboxIcon(custItemIcon, rewardItemName);
        }

        CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

        // Set up the event icon if it exists
        if (promoManager && eventIcon && promo != null && !string.IsNullOrEmpty(rewardItemName))
        {
            // Get the store item for the current reward
            StoreItem storeItem = GameManager.Instance.GetGtComponent<CustomizationEngine>().GetStoreItem(player.Sex, rewardItemName);
            // The badge keeps its current state unless the store item has a SpecialIcon name and
            // the cache returns a sprite for it. The local iconSprite here shadows the field.
            if (storeItem != null && !string.IsNullOrEmpty(storeItem.SpecialIcon))
            {
                Sprite iconSprite = iconCache.GetIconFromCache(storeItem.SpecialIcon);
                if (iconSprite != null)
                {
                    eventIcon.sprite = iconSprite;
                    eventIcon.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Lets callers set and show the badge directly, bypassing the store item lookup in Init.
    /// </summary>
    public void SetEventIconSprite(Sprite sprite)
    {
        eventIcon.sprite = sprite;
        eventIcon.gameObject.SetActive(true);
    }

}
