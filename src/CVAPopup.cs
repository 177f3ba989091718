using System.Collections.Generic;
using UnityEngine;

public class CVAPopup : Popup
{
    #region Fields
    [SerializeField]
    private pellaNo.UI.gtUIText titleText;
    [SerializeField]
    private pellaNo.UI.gtUIText bodyText;

    [SerializeField]
    private pellaNo.UI.gtImage watchFreeButtonBaseOn;
    [SerializeField]
    private pellaNo.UI.gtImage watchFreeButtonBaseOff;
    [SerializeField]
    private GameObject watchFreeBtn;
    [SerializeField]
    private pellaNo.UI.gtUIText watchFreeOnText;
    [SerializeField]
    private pellaNo.UI.gtImage watchFreeOnIconImage;
    [SerializeField]
    private GameObject watchFreeOnPlusOne;
    [SerializeField]
    private pellaNo.UI.gtUIText watchFreeOffText;
    [SerializeField]
    private pellaNo.UI.gtImage watchFreeOffIconImage;
    [SerializeField]
    private GameObject watchFreeOffPlusOne;

    [SerializeField]
    private pellaNo.UI.gtImage getMoreButtonBaseOn;
    [SerializeField]
    private pellaNo.UI.gtImage getMoreButtonBaseOff;
    [SerializeField]
    private GameObject getMoreFreeBtn;
    [SerializeField]
    private pellaNo.UI.gtUIText getMoreFreeOnText;
    [SerializeField]
    private pellaNo.UI.gtImage getMoreFreeOnIconImage;
    [SerializeField]
    private GameObject getMoreFreeOnPlusOne;
    [SerializeField]
    private pellaNo.UI.gtUIText getMoreFreeOnPlusText;
    [SerializeField]
    private pellaNo.UI.gtUIText getMoreFreeOffPlusText;
    [SerializeField]
    private pellaNo.UI.gtUIText getMoreFreeOffText;
    [SerializeField]
    private pellaNo.UI.gtImage getMoreFreeOffIconImage;
    [SerializeField]
    private GameObject getMoreFreeOffPlusOne;
    
    [SerializeField]
    private pellaNo.UI.gtImage topLeftSprite;
    [SerializeField]
    private Sprite enerySprite = null;
    [SerializeField]
    private Sprite enerySprite2x = null;
    [SerializeField]
    private Sprite eneryTopLeft = null;
    [SerializeField]
    private Sprite eneryTopLeft2x = null;
    [SerializeField]
    private Sprite cashSprite = null;
    [SerializeField]
    private Sprite cashSprite2x = null;
    [SerializeField]
    private Sprite cashTopLeft = null;
    [SerializeField]
    private Sprite cashTopLeft2x = null;
    [SerializeField]
    private Sprite gemsSprite = null;
    [SerializeField]
    private Sprite gemsSprite2x = null;
    [SerializeField]
    private Sprite gemsTopLeft = null;
    [SerializeField]
    private Sprite gemsTopLeft2x = null;

    System.Action callback;

    string currency;
    CVAPopupManager cvaManager;
    #endregion

    #region Methods

    public void OnGetClicked()
    {
        callback();
        OnCloseButton();
    }

    public void OnWatchVideoClicked()
    {
        if (cvaManager == null)
        {
            return;
        }

        cvaManager.IncrementWatchCounter(this.currency);

        GameManager.Instance.GetGtComponent<AdManager>().ShowRewardedAd(this.currency);

        Dictionary<string, object> optionalData = new Dictionary<string, object>();
        AnalyticsManager analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        analyticsManager.AddPlayerData(optionalData);
        analyticsManager.LogEvent(currency + "_POPUP", "ECO", "ADS", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, cvaManager.GetWatchCounter(currency), optionalData);

        OnCloseButton();
    }

    public override void OnCloseButton()
    {
        if (noThanksCallback != null)
            noThanksCallback();

        base.OnCloseButton();
    }

    public override void AndroidClose()
    {
        OnCloseButton();
    }

    public void Init(string currencyName, string title, string body, string watchFreeText, int currencyAmount, double cost, System.Action callback, NoThanksDelegate onClickCallback = null)
    {

        gtLogger.Log("CVAPopup", "Init(string {0}, string {1}, string {2},string {3}, int {4},double {5}, ...)", currencyName, title, body, watchFreeText, currencyAmount, cost);

        // Needs initialising.
        if (GameManager.Instance == null || GameManager.Instance.GetGtComponent<PopupManager>() == null
            || GameManager.Instance.GetGtComponent<PopupManager>().cvaPopupManager == null)
        {
            return;
        }

        this.cvaManager = GameManager.Instance.GetGtComponent<PopupManager>().cvaPopupManager;
        this.currency = currencyName;


        cvaManager.IncrementImpressionCounter(this.currency);
        cvaManager.IncrementDisplayCounter(this.currency);

        titleText.SetText(title);
        bodyText.SetText(body);
        this.callback = callback;

        if (!string.IsNullOrEmpty(watchFreeText))
        {
            watchFreeBtn.SetActive(true);
            if (GameManager.Instance != null && GameManager.Instance.GetGtComponent<VariableTable>() != null)
                GameManager.Instance.GetGtComponent<VariableTable>().SetValue("seen_free_video_button_" + currencyName, 1);
        }
        else
        {
            watchFreeBtn.SetActive(false);
        }

        getMoreFreeOnText.SetText(cost.ToString());
        getMoreFreeOffText.SetText(cost.ToString());

        string amount = "+" + currencyAmount;

        getMoreFreeOnPlusText.SetText(amount);
        getMoreFreeOffPlusText.SetText(amount);


#if UNITY_ANDROID
            getMoreFreeBtn.SetActive (!string.IsNullOrEmpty(cost.ToString()));
#else
        getMoreFreeBtn.SetActive(!string.IsNullOrEmpty(cost.ToString()));
#endif

        getMoreFreeOnPlusOne.SetActive(cost.ToString() != null);
        getMoreFreeOffPlusOne.SetActive(cost.ToString() != null);
        switch (currencyName)
        {
            case "energy":
                {
                    Sprite imageSprite = gtScreen.Use2xAssets() ? enerySprite2x : enerySprite;
                    topLeftSprite.sprite = gtScreen.Use2xAssets() ? eneryTopLeft : eneryTopLeft2x;

                    watchFreeOnIconImage.sprite = imageSprite;
                    watchFreeOffIconImage.sprite = imageSprite;
                    getMoreFreeOnIconImage.sprite = imageSprite;
                    getMoreFreeOffIconImage.sprite = imageSprite;

                    watchFreeButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("3884aeff");
                    watchFreeButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("3884aeff");
                    getMoreButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("3884aeff");
                    getMoreButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("3884aeff");
                    break;
                }
            case "cash":
                {
                    Sprite imageSprite = gtScreen.Use2xAssets() ? cashSprite2x : cashSprite;
                    topLeftSprite.sprite = gtScreen.Use2xAssets() ? cashTopLeft : cashTopLeft2x;

                    watchFreeOnIconImage.sprite = imageSprite;
                    watchFreeOffIconImage.sprite = imageSprite;
                    getMoreFreeOnIconImage.sprite = imageSprite;
                    getMoreFreeOffIconImage.sprite = imageSprite;

                    watchFreeButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("ebc17fff");
                    watchFreeButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("ebc17fff");
                    getMoreButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("ebc17fff");
                    getMoreButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("ebc17fff");
                    break;
                }
            case "gems":
                {
                    Sprite imageSprite = gtScreen.Use2xAssets() ? gemsSprite2x : gemsSprite;
                    topLeftSprite.sprite = gtScreen.Use2xAssets() ? gemsTopLeft : gemsTopLeft2x;

                    watchFreeOnIconImage.sprite = imageSprite;
                    watchFreeOffIconImage.sprite = imageSprite;
                    getMoreFreeOnIconImage.sprite = imageSprite;
                    getMoreFreeOffIconImage.sprite = imageSprite;

                    watchFreeButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("e82867ff");
                    watchFreeButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("e82867ff");
                    getMoreButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("e82867ff");
                    getMoreButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("e82867ff");
                    break;
                }
        }

        if (AAds_Wrapper.Instance != null)
		{
            AAds_Wrapper.Instance.PreloadVideoAd(currencyName);
		}
		else
		{
			gtLogger.Log("CVA", "Unable to preload CVA");
		}

        watchFreeOnIconImage.SetNativeSize();
        watchFreeOffIconImage.SetNativeSize();
        getMoreFreeOnIconImage.SetNativeSize();
        getMoreFreeOffIconImage.SetNativeSize();

        this.noThanksCallback = onClickCallback;

        Dictionary<string, object> optionalData = new Dictionary<string, object>();
        AnalyticsManager analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        analyticsManager.AddPlayerData(optionalData);
        analyticsManager.LogEvent("AD_POPUP", "ECO", "ADS", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, cvaManager.GetDisplayCounter(currencyName), optionalData);
    }

    public delegate void NoThanksDelegate();
    NoThanksDelegate noThanksCallback;
    #endregion
}
