using System.Linq;
using UnityEngine;

/// <summary>
/// The Store Item class will contain all of the associated information
/// that we need from the customization handler. This includes the core item, items
/// that will be excluded, and ST2s.
/// This item will be what gets sent to the store manager and what is returned
/// from the customization handler.
/// </summary>
public class StoreItem
{
    /// <summary>
    /// Values of Hidden: 0 shows the item; others hide it, Event until its event unlocks it.
    /// </summary>
    public enum Visibility
    {
        Visible = 0,
        Hidden = 1,
        Event = 2
    }

    /// <summary>
    /// Fallback ST2 and N values for third-party items; both are compile-time constants, so
    /// changing them needs a rebuild of every assembly that reads them.
    /// </summary>
    public const string DefaultST2 = "BRAND";
    public const string DefaultNVal = "thirdparty_equipped";
    public string CategoryId = string.Empty;
    public string Name = string.Empty;
    public string ColourCategory = string.Empty;
    /// <summary>
    /// Required and excluded customization lists start null rather than empty, so readers must
    /// check for null before iterating.
    /// </summary>
    public string[] RequiredCusts = null;
    public string[] ExcludedCusts = null;
    public double CurrencyBonus = 0.0d;
    public int Level = 0;
    public int Hidden = 0;
    public bool NoNpc = false;
    public int NpcRelValue = 0;
    public int SoftCost = 0;
    public int HardCost = 0;
    public int SaleSoftCost = 0;
    public int SaleHardCost = 0;
    public int GiftSoftCost = 0;
    public int GiftHardCost = 0;
    public int NpcSoftCost = 0;
    public int NpcHardCost = 0;
    public bool NpcWearable = false;
    public string PromoId = string.Empty;
    public int Weight = 0;
    public string SpecialIcon = string.Empty;
    public bool ThirdPartyItem = false;
    public string ThirdPartySt2 = string.Empty;
    public string ThirdPartyNVal = string.Empty;

    /// <summary>
    /// Added alongside the group and party systems; zero is the default when the source data leaves
    /// them unset.
    /// </summary>
    public int GroupLevel = 0;
    public int PartyCooldown = 0;

    public string HeaderIcon = string.Empty;
    public string HeaderIconFeature = string.Empty;
}
