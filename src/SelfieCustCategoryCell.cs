/*
 * Shows a category tab's callout while UIManager reports the "selfie_category_" plus category key
 * as visible, and turns that flag off the first time the tab is toggled on.
 */
using UnityEngine;

public class SelfieCustCategoryCell : MonoBehaviour
{
    private SelfieCustDataSource.CustType categoryId;

    [SerializeField]
    private GameObject callout;

    public void Init(int categoryId)
    {
        this.categoryId = (SelfieCustDataSource.CustType)categoryId;
        callout.SetActive(GameManager.Instance.GetGtComponent<UIManager>().IsCalloutVisible("selfie_category_" + this.categoryId));
    }

    public void HandleOnToggle(pellaNo.UI.gtToggle button)
    {
        var ui = GameManager.Instance.GetGtComponent<UIManager>();
        // The callout is cleared only when the toggle turns on, not when it turns off.
        if (ui.IsCalloutVisible("selfie_category_" + categoryId) && button.isOn)
        {
            ui.EnableCalloutVisibility("selfie_category_" + categoryId, false);
            callout.SetActive(false);
        }
    }
}
