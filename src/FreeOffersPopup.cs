/*
 * Offers free currency through a rewarded video or an offer wall. SetCurrency picks title and body
 * texts by currency name, records the currency and shows the other-offers button. It shows the
 * video button only when PromoManager allows free video offers for that currency. The video and
 * other-offer buttons pass the recorded currency to AdManager and close the popup; no-thanks and
 * the Android back action just close it.
 */
using UnityEngine;

public class FreeOffersPopup : Popup
{
    #region Fields
    [SerializeField]
    private pellaNo.UI.gtUIText titleText;

    [SerializeField]
    private pellaNo.UI.gtUIText bodyText;

    [SerializeField]
    private GameObject videoOfferButton;

    [SerializeField]
    private GameObject otherOfferButton;

    private string currency;
    #endregion

    #region Methods
    /// <summary>
    /// SetCurrency overwrites the title and body, so custom text set here must come after it.
    /// </summary>
    public void SetTitle(string text)
    {
        titleText.SetText(text);
    }

    public void SetBody(string text)
    {
        bodyText.SetText(text);
    }

    public void SetCurrency(string text)
    {
        ListManager lm = GameManager.Instance.GetGtComponent<ListManager>();
        string title = string.Empty;
        string body = string.Empty;
        // Only "gems", "cash" and "energy" are matched; any other name leaves the title and body
        // empty, keeps the earlier currency (null at first) and leaves the other-offers button as
        // it was.
        if (text == "gems")
        {
            title = lm.GetRandomItem(gtHelpers.Hash("popup_text:free_gems_offer_title"));
            body = lm.GetRandomItem(gtHelpers.Hash("popup_text:free_gems_offer"));
            currency = "gems";
            otherOfferButton.SetActive(true);
        }
        else if (text == "cash")
        {
            title = lm.GetRandomItem(gtHelpers.Hash("popup_text:free_cash_offer_title"));
            body = lm.GetRandomItem(gtHelpers.Hash("popup_text:free_cash_offer"));
            currency = "cash";
            otherOfferButton.SetActive(true);
        }
        else if (text == "energy")
        {
            title = lm.GetRandomItem(gtHelpers.Hash("popup_text:free_energy_offer_title"));
            body = lm.GetRandomItem(gtHelpers.Hash("popup_text:free_energy_offer"));
            currency = "energy";
            otherOfferButton.SetActive(true);
        }

        titleText.SetText(title);
        bodyText.SetText(body);

        if (this.videoOfferButton != null)
        {
            // The video button is hidden when no currency has been recorded, without asking
            // PromoManager.
            videoOfferButton.SetActive(!string.IsNullOrEmpty(currency) && GameManager.Instance.GetGtComponent<PromoManager>().CanSeeFreeVideoOffers(currency));
        }
    }

    public void OnNoThanksClicked()
    {
        OnCloseButton();
    }

    public override void AndroidClose()
    {
        OnNoThanksClicked();
    }

    public void OnVideoOfferClicked()
    {
        GameManager.Instance.GetGtComponent<AdManager>().ShowRewardedAd(currency);
        OnCloseButton();
        return;
    }

    public void OnOtherOffersClicked()
    {
        GameManager.Instance.GetGtComponent<AdManager>().LaunchOfferWall(currency);
        OnCloseButton();
    }
    #endregion
}
