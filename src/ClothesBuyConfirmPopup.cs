/*
 * Asks the player to confirm a clothing purchase. Init stores the yes and no delegates and fills
 * the body from a ListManager text chosen by currency, falling back to built-in text, with the
 * cost put into the template. Accept runs the buy delegate and closes the popup. Deny and the
 * Android back action run the no delegate and close the popup.
 */
using UnityEngine;

public class ClothesBuyConfirmPopup : Popup
{
    [SerializeField]
    private pellaNo.UI.gtUIText bodyText;

    #region Fields
    private BuyYesDelegate onBuyYes;
    #endregion

    #region Methods
    public void Init(int cost, bool costIsGems, BuyYesDelegate buyDelegate, NoThanksDelegate noDelegate = null)
    {
        onBuyYes = buyDelegate;
        onNoThanks = noDelegate;

        // With no body text assigned, the delegates are still stored and only the text step is
        // skipped.
        if (bodyText != null)
        {
            ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
            string body = string.Empty;
            if (costIsGems)
            {
                body = listManager.GetRandomItem(gtHelpers.Hash("popup_text:clothes_buy_body_gemscost"));
                // When the list has no entry, the fallback template is used; for a cash cost of
                // 250 the body reads "This costs $250. Touch the "ok" button to buy it now."
                if (body == null)
                {
                    body = "This costs {0} K-Gems. Touch the \"ok\" button to buy it now.";
                }
            }
            else
            {
                body = listManager.GetRandomItem(gtHelpers.Hash("popup_text:clothes_buy_body_cashcost"));
                if (body == null)
                {
                    body = "This costs ${0}. Touch the \"ok\" button to buy it now.";
                }
            }
            bodyText.SetText(string.Format(body, cost.ToString()));
        }
    }

    public void OnAcceptPress()
    {
        // Accept is ignored while IsOpened is false; deny has no such check.
        if (!IsOpened())
        {
            return;
        }

        if (onBuyYes != null)
        {
            onBuyYes();
        }
        OnCloseButton();
    }

    public void OnDenyPress()
    {
        if (onNoThanks != null)
            onNoThanks();

        OnCloseButton();
    }

    public override void AndroidClose()
    {
        OnDenyPress();
    }

    public delegate void BuyYesDelegate();

    public delegate void NoThanksDelegate();
    NoThanksDelegate onNoThanks;

    #endregion
}
