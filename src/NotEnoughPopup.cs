/*
 * Tells the player they lack a currency and offers to get more, either through a supplied action
 * or a rewarded video. Init fills the texts and hides the free button when no free text is given.
 * It picks the icons, top-left sprite and button colours for energy, cash or gems, using the icon
 * cache when 2x assets are in use, and preloads a video ad for that currency. The get-more button
 * runs the action and closes through the base class, which skips the no-thanks callback. The video
 * button, Android back and close all go through the override, which runs that callback first.
 */
using pellaNo;
using pellaNo.Manager;
using pellaNo.UI;
using UnityEngine;

public class NotEnoughPopup : Popup
{
	public delegate void NoThanksDelegate();

	/// <summary>
	/// OnGetClicked calls this without a null check, so Init must have set it before the button is
	/// pressed.
	/// </summary>
	private System.Action callback;
    /// <summary>
    /// The currency name from Init, passed to ShowRewardedAd when the video button is pressed.
    /// </summary>
    private string currency;
    /// <summary>
    /// Optional, and run by every close that goes through this class's OnCloseButton.
    /// </summary>
    private NoThanksDelegate noThanksCallback;
    [SerializeField]
	private gtUIText titleText;

    [SerializeField]
	private gtUIText bodyText;

    [SerializeField]
    private gtImage currencyButtonBaseOn;

    [SerializeField]
    private gtImage currencyButtonBaseOff;

    [SerializeField]
    private gtImage freeButtonBaseOn;

    [SerializeField]
    private gtImage freeButtonBaseOff;

    [SerializeField]
	private gtUIText getMoreOnText;

    [SerializeField]
    private gtImage getMoreOnIconImage;

    [SerializeField]
	private gtUIText getMoreOffText;

    [SerializeField]
    private gtImage getMoreOffIconImage;

    [SerializeField]
    private GameObject getMoreFreeBtn;

    [SerializeField]
    private gtUIText getMoreFreeOnText;

    [SerializeField]
    private gtImage getMoreFreeOnIconImage;

    [SerializeField]
    private gtUIText getMoreFreeOffText;

    [SerializeField]
    private gtImage getMoreFreeOffIconImage;

    [SerializeField]
    private gtImage topLeftSprite;

    [SerializeField]
    private Sprite enerySprite;

    [SerializeField]
    private Sprite eneryTopLeft;

    [SerializeField]
    private Sprite cashSprite;

    [SerializeField]
    private Sprite cashTopLeft;

    [SerializeField]
    private Sprite gemsSprite;

    [SerializeField]
    private Sprite gemsTopLeft;

    /// <summary>
	/// Triggers the get-more action and closes the popup.
	/// This function should be linked to the button in the inspector
	/// </summary>
	public void OnGetClicked()
	{
		callback();
	    // Calling the base method skips noThanksCallback after a get-more choice.
	    base.OnCloseButton();
	}

    public void OnWatchVideoClicked()
    {
        GameManager.Instance.GetGtComponent<AdManager>().ShowRewardedAd(currency);
        // This goes through the override, so noThanksCallback still runs after the ad is
        // requested.
        OnCloseButton();
    }

    public override void OnCloseButton()
    {
        if(noThanksCallback != null)
        {
            noThanksCallback();
        }
        base.OnCloseButton();
    }

    public override void AndroidClose()
    {
        OnCloseButton();
    }

    public void Init(string title, string body, string currencyName, string moreText, string moreFreeText, System.Action callback, NoThanksDelegate onClickCallback=null)
    {
        titleText.SetText(title);
        bodyText.SetText(body);
        this.callback = callback;

        getMoreOnText.SetText(moreText);
        getMoreOffText.SetText(moreText);

        getMoreFreeOnText.SetText(moreFreeText);
        getMoreFreeOffText.SetText(moreFreeText);

        // Null or empty free text hides the free button, though its texts are still set above.
        getMoreFreeBtn.SetActive(!string.IsNullOrEmpty(moreFreeText));

        currency = currencyName;

        CustIconCache component = GameManager.Instance.GetGtComponent<CustIconCache>();
        // Stays null if the matching sprite field is unassigned, which leaves the four icons with
        // no sprite.
        Sprite currencySprite = null;

        // Other currency names match no case, so the icons, top-left sprite and colours keep their
        // prefab values.
        switch (currencyName)
        {
            case "energy":
                    if (enerySprite != null)
                    {
                        // With 2x assets the sprite is looked up in CustIconCache by name, with
                        // the serialized sprite passed along.
                        if (gtScreen.Use2xAssets())
                            currencySprite = component.GetIconFromCache(enerySprite.name,
                                enerySprite);
                        else
                            currencySprite = enerySprite;
                    }
                    // The top-left sprite is set separately, so it can be present when the main
                    // icon is missing.
                    if (eneryTopLeft != null)
                    {
                        if (gtScreen.Use2xAssets())
                            topLeftSprite.sprite = component.GetIconFromCache(eneryTopLeft.name,
                                eneryTopLeft);
                        else
                            topLeftSprite.sprite = eneryTopLeft;
                    }

                    // The paid and free buttons share one icon, for both the on and off states.
                    getMoreOnIconImage.sprite = currencySprite;
                    getMoreOffIconImage.sprite = currencySprite;

                    getMoreFreeOnIconImage.sprite = currencySprite;
                    getMoreFreeOffIconImage.sprite = currencySprite;

                    // Each currency has one hex colour, applied to all four button bases.
                    currencyButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("3884aeff");
                    currencyButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("3884aeff");
                
                    freeButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("3884aeff");
                    freeButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("3884aeff");
                break;
            case "cash":
                    if (cashSprite != null)
                    {
                        if (gtScreen.Use2xAssets())
                            currencySprite = component.GetIconFromCache(cashSprite.name,
                                cashSprite);
                        else
                            currencySprite = cashSprite;
                    }
                    if (cashTopLeft != null)
                    {
                        if (gtScreen.Use2xAssets())
                            topLeftSprite.sprite = component.GetIconFromCache(cashTopLeft.name,
                                cashTopLeft);
                        else
                            topLeftSprite.sprite = cashTopLeft;
                    }
                    getMoreOnIconImage.sprite = currencySprite;
                    getMoreOffIconImage.sprite = currencySprite;

                    getMoreFreeOnIconImage.sprite = currencySprite;
                    getMoreFreeOffIconImage.sprite = currencySprite;

                    currencyButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("ebc17fff");
                    currencyButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("ebc17fff");

                    freeButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("ebc17fff");
                    freeButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("ebc17fff");
                break;
            case "gems":
                    if (gemsSprite != null)
                    {
                        if (gtScreen.Use2xAssets())
                            currencySprite = component.GetIconFromCache(gemsSprite.name,
                                gemsSprite);
                        else
                            currencySprite = gemsSprite;
                    }
                    if (gemsTopLeft != null)
                    {
                        if (gtScreen.Use2xAssets())
                            topLeftSprite.sprite = component.GetIconFromCache(gemsTopLeft.name,
                                gemsTopLeft);
                        else
                            topLeftSprite.sprite = gemsTopLeft;
                    }
                    getMoreOnIconImage.sprite = currencySprite;
                    getMoreOffIconImage.sprite = currencySprite;

                    getMoreFreeOnIconImage.sprite = currencySprite;
                    getMoreFreeOffIconImage.sprite = currencySprite;

                    currencyButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("e82867ff");
                    currencyButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("e82867ff");

                    freeButtonBaseOn.Colour = gtHelpers.Colour_FromHexString("e82867ff");
                    freeButtonBaseOff.Colour = gtHelpers.Colour_FromHexString("e82867ff");
                break;
        }

        // Preloading is skipped when no wrapper instance exists.
        if (AAds_Wrapper.Instance != null)
            AAds_Wrapper.Instance.PreloadVideoAd(currencyName);
        
        // Runs after the sprites are assigned, so each image resizes to its new sprite.
        getMoreOnIconImage.SetNativeSize();
        getMoreOffIconImage.SetNativeSize();

        getMoreFreeOnIconImage.SetNativeSize();
        getMoreFreeOffIconImage.SetNativeSize();

        // Assigned last, and the null default means closing runs no extra callback.
        noThanksCallback = onClickCallback;
    }
}
