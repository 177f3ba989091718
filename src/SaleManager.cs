/*
 * Loads timed sale rows from a CSV asset once at awake and answers sale queries against them. A
 * query key is either a category string ("cash", "gems", "energy", "clothing", "giftbox") or, for
 * any other string, a product id matched against a row's original IAP id. A row counts as running
 * only inside its start-to-end window and, for most queries, only when the player's level reaches
 * its minimum. Every lookup walks activeSales in file order and uses the first matching row.
 * IAPProduct calls GetSaleActive and GetIapMultiplier while redeeming.
 */
using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Utilities;
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class SaleManager : gtComponent
{
    /// <summary>
    /// These strings serve both as query keys and as the type column in the CSV;
    /// GetSaleType(string) maps any other string to Item.
    /// </summary>
    public const string CLOTHING_SALE_STRING = "clothing";
    public const string GIFTBOX_SALE_STRING = "giftbox";
    public const string CASH_SALE_STRING = "cash";
    public const string GEMS_SALE_STRING = "gems";
    public const string ENERGY_SALE_STRING = "energy";

    /// <summary>
    /// Invalid marks rows that cannot be classified; such rows are never stored.
    /// </summary>
    public enum SaleType
    {
        Invalid,
        Clothing,
        Giftbox,
        Cash,
        Gems,
        Energy,
        Item
    }

    /// <summary>
    /// One parsed row. Times are seconds since 1970. ItemBaseType is set only for Item rows whose
    /// iap column is Cash, KGems or Energy, so category queries also match those item sales.
    /// </summary>
    public class ActiveSaleData
    {
        public SaleType Category { get; private set; }
        public string ItemBaseType { get; private set; }
        public int MinLevel { get; private set; }
        public uint StartTime { get; private set; }
        public uint EndTime { get; private set; }
        public string SaleText { get; private set; }
        public float IapMultiplier { get; private set; }
        public string OriginalIapId { get; private set; }
        public string UsedIapId { get; private set; }

        public ActiveSaleData(SaleType category, string itemBaseType, int minLevel, uint startTime, uint endTime, string saleText, float iapMultiplier, string originalIapId, string usedIapId)
        {
            Category = category;
            ItemBaseType = itemBaseType;
            MinLevel = minLevel;
            StartTime = startTime;
            EndTime = endTime;
            SaleText = saleText;
            IapMultiplier = iapMultiplier;
            OriginalIapId = originalIapId;
            UsedIapId = usedIapId;
        }
    }

    /// <summary>
    /// Filled once in OnAwake; order follows the file, and lookups take the first match.
    /// </summary>
    private List<ActiveSaleData> activeSales;
    /// <summary>
    /// Normally set in OnPostLoadInit. GetSaleActive fetches it if it is still null, and
    /// GetIapMultiplier relies on having called GetSaleActive first.
    /// </summary>
    private Player player;
    /// <summary>
    /// Built-in CSV, used when no file of the same name comes from the asset bundles.
    /// </summary>
    [SerializeField] TextAsset activeSaleData;

    protected override void OnAwake()
    {
        activeSales = new List<ActiveSaleData>();
        ParseActiveSaleData();
    }

    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();
        player = GameManager.Instance.GetGtComponent<Player>();
    }

    /// <summary>
    /// Returns true if there are any sales active right now.
    /// </summary>
    public bool AnySaleActive()
    {
        // Only the time window is tested here; MinLevel is ignored.
        for (int i = 0; i < activeSales.Count; i++)
        {
            if (TimeCheck(activeSales[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A category key matches a row by Category or by ItemBaseType. "gems" is therefore active when
    /// either a Gems row or an item row with iap column KGems is running and the player's level is
    /// high enough.
    /// </summary>
    public bool GetSaleActive(string type)
    {
        SaleType saleType = GetSaleType(type);

        // Covers calls that arrive before OnPostLoadInit.
        if (player == null)
        {
            player = GameManager.Instance.GetGtComponent<Player>();
        }

        for (int i = 0; i < activeSales.Count; i++)
        {
            if (saleType == SaleType.Item)
            {
                if (type == activeSales[i].OriginalIapId && TimeCheck(activeSales[i]) && player.Data.CurrentLevel >= activeSales[i].MinLevel)
                {
                    return true;
                }
            }
            else if (saleType == activeSales[i].Category ||
                     type == activeSales[i].ItemBaseType)
            {
                if (TimeCheck(activeSales[i]) && player.Data.CurrentLevel >= activeSales[i].MinLevel)
                {
                    return true;
                }
            }


        }


        return false;
    }

    /// <summary>
    /// No time or level check is made, so the first matching row's EndTime is returned even if that
    /// sale is over or not started; 0 when nothing matches.
    /// </summary>
    public uint GetSaleEndTime(string type)
    {
        SaleType saleType = GetSaleType(type);

        for (int i = 0; i < activeSales.Count; i++)
        {
            if (saleType == SaleType.Item)
            {
                if (type == activeSales[i].OriginalIapId)
                {
                    return activeSales[i].EndTime;
                }
            }
            else if (saleType == activeSales[i].Category ||
                     type == activeSales[i].ItemBaseType)
            {
                return activeSales[i].EndTime;
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns 1.0 for non-currency keys and inactive sales. If "gems" is active only through an
    /// item row, no Gems row passes the loop, so the result is still 1.0.
    /// </summary>
    public float GetIapMultiplier(string type)
    {
        SaleType saleType = GetSaleType(type);

        if (!GetSaleActive(type) || (saleType != SaleType.Cash && saleType != SaleType.Gems && saleType != SaleType.Energy))
        {
            return 1.0f;
        }

        for (int i = 0; i < activeSales.Count; i++)
        {
            // Only rows whose category matches exactly are considered, so a multiplier is never
            // taken from an item sale; it comes from the first such row in file order that is
            // inside its time window and level range.
            if (activeSales[i].Category == saleType && TimeCheck(activeSales[i]) && player.Data.CurrentLevel >= activeSales[i].MinLevel)
            {
                return activeSales[i].IapMultiplier;
            }
        }

        return 1.0f;
    }

    /// <summary>
    /// Gives UsedIapId for a product id with a running sale, and an empty string for category keys
    /// or when no such sale runs.
    /// </summary>
    public string GetReplacementIapId(string type)
    {
        if (GetSaleType(type) != SaleType.Item || !GetSaleActive(type))
        {
            return string.Empty;
        }

        for (int i = 0; i < activeSales.Count; i++)
        {
            if (activeSales[i].OriginalIapId == type)
            {
                return activeSales[i].UsedIapId;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// No time or level check. A category row's own text wins wherever it appears in the file; if
    /// only item rows share the base type, the result is "SALE!".
    /// </summary>
    public string GetSaleString(string type)
    {
        SaleType saleType = GetSaleType(type);

        bool existsInSale = false;

        for (int i = 0; i < activeSales.Count; i++)
        {
            if (saleType == SaleType.Item)
            {
                if (type == activeSales[i].OriginalIapId)
                {
                    return activeSales[i].SaleText;
                }
            }
            else if (saleType == activeSales[i].Category)
            {
                return activeSales[i].SaleText;
            }
            else if (type == activeSales[i].ItemBaseType)
            {
                existsInSale = true;
            }
        }

        // If it exists in a sale deal without its own sale text, return "SALE!".
        if (existsInSale)
        {
            return "SALE!";
        }

        return string.Empty;
    }

    private void ParseActiveSaleData()
    {
        // A bundle copy with the serialized asset's name takes precedence over the built-in asset.
        TextAsset temp = gtAssetBundleManager.LoadFile<TextAsset>(activeSaleData.name);
        if (temp == null)
        {
            temp = activeSaleData;
        }

        List<List<string>> csvData = gtCSV.GetCSVDataFromTextAsset(temp);

        if (csvData != null)
        {
            // Row 0 is the header.
            for (int i = 1; i < csvData.Count; i++)
            {
                List<string> rowData = csvData[i];

                // Columns read: 0 type, 2 min level, 3 start, 4 end, 5 text, 6 iap, 7 multiplier,
                // 8 ids. Column 1 is not read.
                if (rowData.Count < 9)
                {
                    gtCrittercism.LogHandledException(string.Format("SaleManager.ParseActiveSaleData() - Row {0} is missing some data", i));
                    continue;
                }

                SaleType type = GetSaleType(rowData);
                string itemBaseType = string.Empty;
                if (type == SaleType.Invalid)
                {
                    continue;
                }
                else if (type == SaleType.Item)
                {
                    string iap = rowData[6];
                    if (iap == "Cash")
                    {
                        itemBaseType = CASH_SALE_STRING;
                    }
                    else if (iap == "KGems")
                    {
                        itemBaseType = GEMS_SALE_STRING;
                    }
                    else if (iap == "Energy")
                    {
                        itemBaseType = ENERGY_SALE_STRING;
                    }
                }

                int minLevel = 0;
                // A failed parse logs and keeps 0. A min level of 0 admits every level, and an end
                // time of 0 makes TimeCheck reject the row.
                if (!int.TryParse(rowData[2], out minLevel))
                {
                    gtCrittercism.LogHandledException(string.Format("SaleManager.ParseActiveSaleData() - Could not convert minLevel: {0} to int", rowData[2]));
                }

                uint startTime = 0U;
                if (!uint.TryParse(rowData[3], out startTime))
                {
                    gtCrittercism.LogHandledException(string.Format("SaleManager.ParseActiveSaleData() - Could not convert startTime: {0} to uint", rowData[3]));
                }

                uint endTime = 0U;
                if (!uint.TryParse(rowData[4], out endTime))
                {
                    gtCrittercism.LogHandledException(string.Format("SaleManager.ParseActiveSaleData() - Could not convert endTime: {0} to uint", rowData[4]));
                }

                string saleText = rowData[5];

                float iapMultiplier = 0.0f;
                // Invariant culture makes "1.5" parse the same on every device locale; a failed
                // parse leaves 0.
                if (!float.TryParse(rowData[7], NumberStyles.Float, CultureInfo.InvariantCulture, out iapMultiplier))
                {
                    gtCrittercism.LogHandledException(string.Format("SaleManager.ParseActiveSaleData() - Could not convert iapMultiplier: {0} to float", rowData[7]));
                }

                // Column 8 is "original:used". With fewer than two parts both ids stay empty;
                // extra parts are ignored.
                string[] iaps = rowData[8].Split(':');
                string originalIapId = string.Empty;
                string usedIapId = string.Empty;
                if (iaps.Length >= 2)
                {
                    originalIapId = iaps[0];
                    usedIapId = iaps[1];
                }

                ActiveSaleData saleData = new ActiveSaleData(type, itemBaseType, minLevel, startTime, endTime, saleText, iapMultiplier, originalIapId, usedIapId);



                activeSales.Add(saleData);
            }
        }
    }

    /// <summary>
    /// Both ends are inclusive: with start 100 and end 200, a row is running at 200 and not at 201.
    /// </summary>
    private bool TimeCheck(ActiveSaleData data)
    {
        return !(data.StartTime > gtTime.SecondsSince1970() || data.EndTime < gtTime.SecondsSince1970());
    }

    /// <summary>
    /// Every unknown string, including product ids, maps to Item.
    /// </summary>
    private SaleType GetSaleType(string name)
    {
        switch(name)
        {
            case CLOTHING_SALE_STRING:
                return SaleType.Clothing;
            case GIFTBOX_SALE_STRING:
                return SaleType.Giftbox;
            case CASH_SALE_STRING:
                return SaleType.Cash;
            case GEMS_SALE_STRING:
                return SaleType.Gems;
            case ENERGY_SALE_STRING:
                return SaleType.Energy;
            default:
                return SaleType.Item;
        }
    }

    /// <summary>
    /// An "iap" row with anything in column 8 is an Item sale before its iap column is considered.
    /// Otherwise that column picks Cash, Gems or Energy. Any other type logs and returns Invalid.
    /// </summary>
    private SaleType GetSaleType(List<string> rowData)
    {
        string type = rowData[0];
        string iap = rowData[6];
        bool isOriginalIapOfferItem = !string.IsNullOrEmpty(rowData[8]);

        if (type == CLOTHING_SALE_STRING)
        {
            return SaleType.Clothing;
        }
        else if (type == GIFTBOX_SALE_STRING)
        {
            return SaleType.Giftbox;
        }
        else if (type == "iap")
        {
            if (isOriginalIapOfferItem)
            {
                return SaleType.Item;
            }
            else if (iap == "Cash")
            {
                return SaleType.Cash;
            }
            else if (iap == "KGems")
            {
                return SaleType.Gems;
            }
            else if (iap == "Energy")
            {
                return SaleType.Energy;
            }
            gtLogger.LogError("SaleManager", "Incorrect iap type for iap sale item: {0}", iap);
        }
        else
        {
            gtLogger.LogError("SaleManager", "Invalid type: {0}.", type);
        }

        return SaleType.Invalid;
    }
}
