/// <summary>
/// Holds one promotional reward: its type, an amount, a cost and five free-form strings.
/// SetRewardType turns a lowercase type name into the enum value.
/// </summary>
public class PromoReward {
    /// <summary>
    /// Strings start empty rather than null, and Amount and Cost keep their default of 0.
    /// </summary>
    public PromoReward()
    {
        rewardType = PromoRewardTypes.Undefined;
        stringValue1 = string.Empty;
        stringValue2 = string.Empty;
        stringValue3 = string.Empty;
        stringValue4 = string.Empty;
        stringValue5 = string.Empty;
    }

    /// <summary>
    /// Stays Undefined until SetRewardType matches a name or the property is set directly.
    /// </summary>
    PromoRewardTypes rewardType;
    public PromoRewardTypes RewardType 
    {
        get { return rewardType; }
        set { rewardType = value; }   
    }
    
    int amount;
    public int Amount
    {
        get{ return amount;}
        set{ amount = value;}
    }
    int cost;
    public int Cost
    {
        get{ return cost;}
        set{ cost = value;}
    }

    string stringValue1;
    public string StringValue1
    {
        get{ return stringValue1;}
        set{ stringValue1 = value;}
    }
    string stringValue2;
    public string StringValue2
    {
        get{ return stringValue2;}
        set{ stringValue2 = value;}
    }
    
    string stringValue3;
    public string StringValue3
    {
        get{ return stringValue3;}
        set{ stringValue3 = value;}
    }
    
    string stringValue4;
    public string StringValue4
    {
        get{ return stringValue4;}
        set{ stringValue4 = value;}
    }
    
    string stringValue5;
    public string StringValue5
    {
        get{ return stringValue5;}
        set{ stringValue5 = value;}
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so "Currency" does not match. An unknown name logs an
    /// error and leaves the current type unchanged, which is Undefined on a new object.
    /// </summary>
    public void SetRewardType(string rewardTypeString)
    {
        switch(rewardTypeString)
        {
            case "currency":
                rewardType = PromoRewardTypes.Currency;
                break;
            case "clothing":
                rewardType = PromoRewardTypes.Clothing;
                break;
            case "giftbox":
                rewardType = PromoRewardTypes.Giftbox;
                break;
            case "sticker":
                rewardType = PromoRewardTypes.Sticker;
                break;
            default:
                gtLogger.LogError("manager", "Invalid Promo Reward Type: " + rewardTypeString + " Supported types are: currency, clothing, giftbox");
            break;
        }
    }
}
