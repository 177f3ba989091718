/*
 * Configures a bottom HUD confirm button: it sets the label, shows the cart badge, the old price
 * and the current price only when their amounts are positive, and picks the currency sprite for
 * both price images. Init does all of this and can be called again to reconfigure the button.
 */
using pellaNo.UI;
using UnityEngine;

public class BottomHudOkButton : MonoBehaviour
{
    Sprite defaultSprite = null;
    [SerializeField] private gtImage cart;
    [SerializeField] private gtUIText cartText;
    [SerializeField] private gtUIText mainText;
    [SerializeField] private GameObject oldCost;
    [SerializeField] private gtUIText oldCostText;
    [SerializeField] private gtImage oldCostImage;
    [SerializeField] private GameObject cost;
    [SerializeField] private gtUIText costText;
    [SerializeField] private gtImage costImage;

    public void Init(string buttonText = "OK", int cartAmount = 0, int oldCostAmount = 0, int costAmount = 0, Sprite currencyIcon = null)
    {
        CustIconCache custIconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
        // The sprite on costImage at call time becomes the fallback; it is read before either
        // branch below can replace it.
        defaultSprite = costImage.sprite;
        mainText.text = buttonText;
        if (cartAmount > 0)
        {
            cart.gameObject.SetActive(true);
            cartText.text = cartAmount.ToString();
        }
        else
        {
            cart.gameObject.SetActive(false);
        }

        if (oldCostAmount > 0)
        {
            oldCost.gameObject.SetActive(true);
            oldCostText.text = oldCostAmount.ToString();
        }
        else
        {
            oldCost.gameObject.SetActive(false);
        }
        if (costAmount > 0)
        {
            cost.gameObject.SetActive(true);
            costText.text = costAmount.ToString();
        }
        else
        {
            cost.gameObject.SetActive(false);
        }
        // An explicit icon wins. Otherwise, on 2x assets, the cache is asked for a variant keyed
        // by the fallback sprite's name, with the fallback passed as the default. If neither
        // applies, the fallback is used as it is.
        if (currencyIcon != null)
        {
            costImage.sprite = currencyIcon;
            oldCostImage.sprite = currencyIcon;
        }
        else if (gtScreen.Use2xAssets() && custIconCache != null && defaultSprite != null)
        {
            Sprite sprite = custIconCache.GetIconFromCache(defaultSprite.name, defaultSprite);           
            costImage.sprite = sprite;
            oldCostImage.sprite = sprite;
        }
        else
        {
            costImage.sprite = defaultSprite;
            oldCostImage.sprite = defaultSprite;
        }


    }
}
