// Stand-in for the game's Android billing bridge (AIAP_Wrapper). A purchase request is handed to
// the AInAppPurchase stand-in, which answers unpaid unless a test asked for the next purchase to
// be paid. Owned items are not re-sent and there is no store page to rate the game on.
using UnityEngine;
using Zenmetor.Plugins.AInAppPurchase;

public class AIAP_Wrapper
{
    private static AIAP_Wrapper instance;

    public static AIAP_Wrapper Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new AIAP_Wrapper();
            }
            return instance;
        }
    }

    public void RequestPurchase(string sku, ItemType itemType, string developerPayload)
    {
        AInAppPurchase.RequestPurchase(sku, itemType, developerPayload);
    }

    public void QueryOwnedItems()
    {
        Debug.Log("AIAP_Wrapper: owned items not queried");
    }

    public void LaunchRateGame()
    {
        Debug.Log("AIAP_Wrapper: no store page to rate the game on");
    }
}
