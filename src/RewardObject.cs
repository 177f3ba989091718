/*
 * Customizes reward pickups by type: Awake swaps in the active event's currency icon for promo
 * event rewards, and Initialize swaps in a giftbox drop icon chosen by ExtraData. OnTriggered runs
 * the base trigger, reports the reward to RewardManager, then plays a floating text halo and the
 * top HUD energy ticker animation.
 */
using pellaNo.Rendering;
using UnityEngine;

public class RewardObject : gtRewardObject
{
    public Sprite textHaloIcon;
    public Color  textHaloColor;

    // Some rewards have different visual properties than others
    public override void Awake()
    {
        base.Awake();
        PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
        CustIconCache customIconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

        if (promoManager && RewardType == "promoEvent" && iconImage != null)
        {
            Promo eventPromo = promoManager.GetActiveEventPromo();
            if (eventPromo == null)
            {
                //just self-distruct; reward will be shortly granted via other promo state
                Destroy(gameObject);
                // Destroy only takes effect at the end of the frame, so returning here keeps the
                // icon lookup from running on an object that is going away.
                return;
            }

            Sprite icon = null;
            // The 2x variant is tried first on 2x screens, and the plain name is the fallback. For
            // example, an icon named "coin" tries "coin_2x", then "coin".
            if(gtScreen.Use2xAssets())
            {
                icon = customIconCache.GetIconFromCache(eventPromo.EventCurrencyIcon + "_2x", true);
            }

            if(icon == null)
            {
                icon = customIconCache.GetIconFromCache(eventPromo.EventCurrencyIcon, true);
            }


            if (icon != null)
            {
                iconImage.sprite = icon;
                iconImage.SetNativeSize();
            }
            else
            {
                // If neither name is cached, the prefab's own sprite stays in place.
                gtLogger.LogWarning("game", "No event currency icon found: " + eventPromo.EventCurrencyIcon);
            }
        }
    }

    public override void Initialize(int amount, string rewardType, RewardTriggered triggerCallback, string extraData)
    {
        base.Initialize(amount, rewardType, triggerCallback, extraData);
        if (RewardType == "giftbox")
        {

            GachaManager gacha = GameManager.Instance.GetGtComponent<GachaManager>();
            CustIconCache customIconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
            // Checking ContainsKey before the indexer keeps a missing giftbox key from throwing.
            // In that case the default icon is kept.
            if (customIconCache != null && gacha != null && gacha.Data != null && gacha.Data.Giftboxes.ContainsKey(ExtraData))
            {
                GachaDataManager.Giftbox gift = gacha.Data.Giftboxes[ExtraData];
                if (gift != null)
                {
                    // The drop art uses the giftbox icon name plus "_drop", so "box1" looks up
                    // "box1_drop".
                    Sprite icon = customIconCache.GetIconFromCache(gift.GiftboxIcon + "_drop", true);
                    if (icon != null)
                    {
                        iconImage.sprite = icon;
                        iconImage.SetNativeSize();
                    }
                }
            }
        }
    }

    protected override void OnTriggered()
    {
        base.OnTriggered();

        //this is needed by the tutorials...
        RewardManager manager = GameManager.Instance.GetGtComponent<RewardManager>();
        manager.OnTriggered(RewardType, Value, ExtraData);

        // Executes the reward animation regardless of the reward type

        // TextHalo
        TextHalo textHalo = Instantiate(manager.textHaloPrefab);
        // The halo appears at the icon's world position and shows the amount with a plus sign, so
        // a Value of 5 shows "+5".
        textHalo.Initialize(iconImage.transform.position, "+" + Value, textHaloColor, textHaloIcon);
        GameManager.Instance.GetGtComponent<UIManager>().GetUIObjectComponent<TopHUD>().TriggerEnergyTickerAnimation();
    }
}
