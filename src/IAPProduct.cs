/*
 * Holds one purchasable product's settings and turns a completed purchase into in-game value for
 * the player. Redeem branches on IsConsumable first and then on ProductType. It adjusts amounts by
 * SaleManager's multipliers and records progress in VariableTable keys: the ProductId flag,
 * GemsToRestore, CashToRestore and droplets_pending. It then hands any bundled RewardList entries
 * to AwardRewardList. RedeemOnReceipt is a separate, earlier step that acts only for Droplets
 * products.
 */
using System.Collections.Generic;
using pellaNo.IAP;

/// <summary>
/// IAP products get instantiated from the csv file named iap_products.
/// </summary>
public class IAPProduct : gtIAPProduct
{
    /// <summary>
    /// Selects the Redeem branch. KGems and Alternate grant gems; Cash, AlternateCash and Special
    /// fall through to cash. Special also lets Giftbox rewards be granted without a group.
    /// </summary>
    public enum ProductType
    {
        KGems,
        Cash,
        Energy,
        Special,
        Droplets,
        Alternate,
        AlternateCash
    }

    public enum SetUpType
    {
        Iap,
        Energy,
        Free
    }

    /// <summary>
    /// One bundled grant. item names a clothing item or a giftbox key, and sexType limits clothing
    /// rewards to players of that sex.
    /// </summary>
    public class Reward
    {
        public RewardType type;
        public int amount;
        public string item;
        public Player.SexType sexType;

        public Reward(RewardType t, int a, string i, Player.SexType s)
        {
            type = t;
            amount = a;
            item = i;
            sexType = s;
        }
    }

    /// <summary>
    /// AwardRewardList has a case for every value except Droplets, which reaches its default case
    /// and grants nothing.
    /// </summary>
    public enum RewardType
    {
        KGems,
        Cash,
        Energy,
        Clothing,
        Droplets,
        Giftbox,
    }

    /// <summary>
    /// Values are stored as given; rewardList is kept as the same list object and may be null,
    /// which every caller of AwardRewardList checks.
    /// </summary>
    public IAPProduct(string productId, bool isConsumable, string iconAnim, SetUpType setUpType, ProductType productType,
        int amount, double cost, int moreValue, string packName, List<Reward> rewardList, bool isHidden)
    {
        ProductId = productId;
        IsConsumable = isConsumable;
        IconAnim = iconAnim;
        SetUp = setUpType;
        Product = productType;
        Amount = amount;
        Cost = cost;
        MoreValue = moreValue;
        PackName = packName;
        RewardList = rewardList;
        IsHidden = isHidden;
    }

    public string ProductId { get; private set; }

    public bool IsConsumable { get; private set; }

    public string IconAnim { get; private set; }

    public SetUpType SetUp { get; private set; }

    public ProductType Product { get; private set; }

    public int Amount { get; private set; }

    /// <summary>
    /// For Energy products this is charged in gems after truncation to int, so 25.0 costs 25 gems.
    /// </summary>
    public double Cost { get; private set; }

    public int MoreValue { get; private set; }

    public string PackName { get; private set; }

    /// <summary>
    /// May be null; when it is, a non-consumable product grants nothing and is never flagged as
    /// awarded.
    /// </summary>
    public List<Reward> RewardList;

    public bool IsHidden { get; private set; }

    /// <summary>
    /// Gives to the player the value of this gtIAPProduct.
    /// </summary>
    public void Redeem(Player player)
    {
        var vartable = GameManager.Instance.GetGtComponent<VariableTable>();
        SaleManager saleManager = GameManager.Instance.GetGtComponent<SaleManager>();

        // Prevent player from being given items multiple times in the event that crittercism tries to restore a
        // purchase when the app starts; happens when the app crashes while processing a payment.
        if (!IsConsumable)
        {
            // The ProductId itself is the VariableTable key, and any nonzero value means the pack
            // was already granted.
            if (vartable.GetValue(ProductId) != 0)
            {
                gtLogger.Log("iap", "Already awarded rewards from nonconsumable pack: {0}", ProductId);
                return;
            }

            if (RewardList != null)
            {
                AwardRewardList(player);
                // Set only after the rewards, so a repeated redeem for this product returns early.
                vartable.SetValue(ProductId, 1);
            }
            else
            {
                gtLogger.LogError("iap", "RewardList for {0} is null! Make sure it is set up in the iap_products.csv.", ProductId);
            }
        }
        else if (Product == ProductType.Energy)
        {
            GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink((int)Cost, "hc", ProductId, "Energy");

            // Energy is bought with gems, so the gem cost is logged as a hard-currency sink and
            // then deducted.
            player.Data.DecrementValue("gems", (int) Cost);
            int energyToGive = Amount;
            if (saleManager.GetSaleActive("energy"))
            {
                float multiplyer = saleManager.GetIapMultiplier("energy");
                // Truncates toward zero: Amount 7 with multiplier 1.5 gives 10.5, so 10 energy.
                energyToGive = (int)((float)Amount * multiplyer);
            }
            player.Data.GainEnergy(energyToGive, true);
        }
        else if (Product == ProductType.Droplets)
        {
            AnalyticsManager analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
            if (analyticsManager != null)
            {
                analyticsManager.LogCurrencySource(Amount, "droplets", ProductId, "IAP");
            }

            // Give the player water even on restore.
            if (vartable != null)
            {
                // Droplets go into a pending counter that accumulates, so two redeems of Amount 50
                // leave 100 pending.
                vartable.SetValue("droplets_pending", vartable.GetValue("droplets_pending") + Amount);
            }

            if (RewardList != null)
            {
                AwardRewardList(player);
            }
        }
        else // Cash, AlternateCash, KGems, Special or Alternate
        {
            // The string is both the player data key and SaleManager's category key, and both must
            // stay "gems" or "cash".
            string type = "cash";
            if (Product == ProductType.KGems || Product == ProductType.Alternate)
            {
                type = "gems";
            }

            int amount = Amount;
            if (type == "gems")
            {
                if (saleManager.GetSaleActive("gems"))
                {
                    float multiplyer = saleManager.GetIapMultiplier("gems");
                    // Amount 100 during a gems sale with multiplier 1.25 gives 125 gems.
                    amount = (int)((float)Amount * multiplyer);
                }
                // Running total of gems granted by purchases, sale bonus included.
                vartable.SetValue("GemsToRestore", vartable.GetValue("GemsToRestore") + amount);
                GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySource(amount, "hc", ProductId, "IAP");
            }
            else if (type == "cash")
            {
                if (saleManager.GetSaleActive("cash"))
                {
                    float multiplyer = saleManager.GetIapMultiplier("cash");
                    amount = (int) ((float)Amount * multiplyer);
                }
                vartable.SetValue("CashToRestore", vartable.GetValue("CashToRestore") + amount);
                GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySource(amount, "sc", ProductId, "IAP");
            }

            // Grants the sale-adjusted amount; bundled rewards below come on top of it.
            player.Data.IncrementValue(type, amount);

            if (RewardList != null)
            {
                AwardRewardList(player);
            }
        }
    }

    /// <summary>
    /// Redeems the product immediately upon receiving a receipt, avoiding issues that could arise from the user
    /// not having an internet connection when the game is opened and they are retrying to verify.
    /// </summary>
    /// <param name="player"></param>
    public void RedeemOnReceipt(Player player)
    {
        // Only Droplets products react to a receipt: a purchased flag is set and Amount goes to
        // the community event manager. Any other type returns with no effect.
        if (Product == ProductType.Droplets)
        {
            VariableTable vt = GameManager.Instance.GetGtComponent<VariableTable>();
            if (vt != null)
            {
                vt.SetValue("droplets_iap_purchased", 1);
            }
            CommunityEventManager cem = GameManager.Instance.GetGtComponent<CommunityEventManager>();
            if (cem != null)
            {
                cem.RedeemOnReceiptVerified(Amount);
            }
            return;
        }
    }

    /// <summary>
    ///   Loops through rewards in RewardList and awards each of them.
    /// </summary>
    private void AwardRewardList(Player player)
    {
        // Rewards are granted in list order. The caller must ensure RewardList is not null.
        for (int i = 0; i < RewardList.Count; i++)
        {
            switch (RewardList[i].type)
            {
                case RewardType.KGems:
                    player.Data.IncrementValue("gems", RewardList[i].amount);
                    break;
                case RewardType.Cash:
                    player.Data.IncrementValue("cash", RewardList[i].amount);
                    break;
                case RewardType.Energy:
                    player.Data.GainEnergy(RewardList[i].amount, true);
                    break;
                case RewardType.Clothing:
                    // A clothing reward whose sexType differs from the player's is skipped without
                    // any message. A granted item raises a callout on the Customization screen.
                    if (player.Sex == RewardList[i].sexType)
                    {
                        player.CustomizationHandler.UnlockItem(RewardList[i].item);
                        GameManager.Instance.GetGtComponent<UIManager>().ActivateBreadCrumbCallouts("Customization", RewardList[i].item);
                    }
                    break;
                case RewardType.Giftbox:
                    GroupManager gm = GameManager.Instance.GetGtComponent<GroupManager>();
                    bool inGroup = gm.JoinedGroup != null;
                    bool isSpecial = Product == ProductType.Special;

                    // A giftbox is granted only when the player is in a group or the product is
                    // Special; otherwise it is dropped.
                    if (inGroup || isSpecial)
                    {
                        GachaManager gacha = GameManager.Instance.GetGtComponent<GachaManager>();

                        // Unknown giftbox keys and amounts of zero or less are skipped.
                        if (gacha.Data.Giftboxes.ContainsKey(RewardList[i].item) && RewardList[i].amount > 0)
                        {
                            gacha.UnlockGiftbox(RewardList[i].item, RewardList[i].amount);

                            // Send a group message that a giftbox was purchased if it's a group giftbox.
                            if (gacha.Data.Giftboxes[RewardList[i].item].Type == GachaDataManager.GiftboxType.GroupBox)
                            {
                                gm.SendGroupGiftbox(RewardList[i].item, RewardList[i].amount);
                            }
                        }
                    }

                    break;
                default:
                    break;
            }
        }
    }
}
