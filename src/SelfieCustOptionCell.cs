/*
 * Displays one customization option in a list. SetUp stores the option and its callbacks, looks up
 * the shared game components, and sets the lock icons, the price tag text and colour, the icon and
 * the callout. For the label, a level lock takes precedence over a group lock, which takes
 * precedence over a soft cost and then a hard cost. SetSelected is called after SetUp to show the
 * selection marker and the buy button. Clicks reach the callbacks only when the option is neither
 * level-locked nor group-locked; otherwise a lock popup is shown instead.
 */
using UnityEngine;
using UnityEngine.UI;
using pellaNo.UI;
using pellaNo.Utilities;

public class SelfieCustOptionCell : MonoBehaviour
{
    public delegate void CellDelegate(SelfieCustOptionCell cell);

    private const string IconResourcesDirectoryFormat = "Selfie/OptionAssets{0}/";

    private CellDelegate onCellSelected;
    private CellDelegate onBuySelected;

    [SerializeField]
    protected RawImage iconImage;
    [SerializeField]
    private AspectRatioFitter aspectRatioFitter;
    [SerializeField]
    private gtImage unlockReqContainer;
    [SerializeField]
    private GameObject softCurrencyIcon;
    [SerializeField]
    private GameObject hardCurrencyIcon;
    [SerializeField]
    private GameObject lockIconObject;
    [SerializeField]
    private gtImage lockIcon;
    [SerializeField]
    private gtImage groupLockIcon;
    [SerializeField]
    private Text unlockReqText;
    [SerializeField]
    private GameObject selectedIndicator;
    [SerializeField]
    private GameObject buyButton;
    [SerializeField]
    private GameObject callout;

    /// <summary>
    /// Hex colour strings are converted by gtConvert.ConvertStringToColor for the level label text
    /// and for the soft and hard price tags.
    /// </summary>
    private readonly string LowLevelTextCol = "838ca5";
    private readonly string SoftCostCol = "eab96d";
    private readonly string HardCostCol = "e82867";

    public ISelfieCustData CustOption { get; private set; }
    /// <summary>
    /// Selection is read back from the indicator's active state, so Sticker and Chat options report
    /// not selected once SetSelected has run.
    /// </summary>
    public bool IsSelected { get { return selectedIndicator.activeSelf; } }

    private Player player;
    private PopupManager popupManager;
    private VariableTable varTable;
    private ListManager listMan;

    public virtual void SetUp(ISelfieCustData custOption, CellDelegate onCellSelected, CellDelegate onBuySelected)
    {
        CustOption = custOption;
        this.onCellSelected = onCellSelected;
        this.onBuySelected = onBuySelected;

        // These components are fetched on each SetUp, and the click lock checks rely on them, so
        // SetUp must run before any click.
        player = GameManager.Instance.GetGtComponent<Player>();
        popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
        varTable = GameManager.Instance.GetGtComponent<VariableTable>();
        listMan = GameManager.Instance.GetGtComponent<ListManager>();

        // With a LevelRequirement of 12 and a player level of 10 the option is level-locked; the
        // group check compares against the "highest_group_level" variable in the same way.
        var isLevelLocked = custOption.LevelRequirement > player.Data.CurrentLevel;
        var isGroupLocked = custOption.GroupLevel > varTable.GetValue("highest_group_level");
        var hasSoftCost = custOption.SoftCost > 0;
        var hasHardCost = custOption.HardCost > 0;

        // The price tag's visibility follows the data source's own lock rule, which is separate
        // from the level and group checks here.
        unlockReqContainer.gameObject.SetActive(GameManager.Instance.GetGtComponent<SelfieCustDataSource>().IsOptionLocked(custOption));
        // A currency icon shows only when the option has that cost and is not locked.
        softCurrencyIcon.SetActive(hasSoftCost && !isLevelLocked && !isGroupLocked);
        hardCurrencyIcon.SetActive(hasHardCost && !isLevelLocked && !isGroupLocked);
        lockIconObject.SetActive(isLevelLocked || isGroupLocked);
        lockIcon.gameObject.SetActive(isLevelLocked);
        // When both locks apply, only the level lock icon is shown.
        groupLockIcon.gameObject.SetActive(!isLevelLocked && isGroupLocked);

        string unlockString = "Locked";
        unlockReqText.color = Color.white;
        // The tag's image is drawn only when there is a price; its text still shows "Locked" or a
        // level otherwise.
        unlockReqContainer.enabled = hasSoftCost || hasHardCost;

        // For example, a LevelRequirement of 5 at player level 3 shows "Lv5" in the level colour,
        // even if the option also has a price.
        if (isLevelLocked)
        {
            unlockString = "Lv" + custOption.LevelRequirement;
            unlockReqText.color = gtConvert.ConvertStringToColor(LowLevelTextCol);
        }
        else if (isGroupLocked)
        {
            unlockString = "Lv" + custOption.GroupLevel;
            unlockReqText.color = gtConvert.ConvertStringToColor(LowLevelTextCol);
        }
        else if (hasSoftCost)
        {
            unlockString = custOption.SoftCost.ToString();
            // The price branches keep the white text set above and tint the container instead.
            unlockReqContainer.Colour = gtConvert.ConvertStringToColor(SoftCostCol);
        }
        else if (hasHardCost)
        {
            unlockString = custOption.HardCost.ToString();
            unlockReqContainer.Colour = gtConvert.ConvertStringToColor(HardCostCol);
        }

        unlockReqText.text = unlockString;

        // SetIcon is virtual, so a subclass's icon loading runs after the lock UI is already set.
        SetIcon(custOption);

        // The buy button stays hidden until SetSelected decides whether to show it.
        buyButton.SetActive(false);

        var showCallout = GameManager.Instance.GetGtComponent<UIManager>().IsCalloutVisible(CustOption.Id);
        callout.SetActive(showCallout);
    }

    public void SetSelected(bool isSelected, bool isPurchased)
    {
		// Sticker and Chat options never show the selected indicator, whatever isSelected is.
		if (CustOption.OptionType == SelfieCustDataSource.CustType.Sticker 
			|| CustOption.OptionType == SelfieCustDataSource.CustType.Chat)
		{
			selectedIndicator.SetActive(false);
		}
		else
		{
			selectedIndicator.SetActive(isSelected);
		}

        // The buy button appears only for a selected option that is not purchased.
        buyButton.SetActive(isSelected && !isPurchased);

        var ui = GameManager.Instance.GetGtComponent<UIManager>();
        // Selecting an option whose callout is visible turns the callout flag off in UIManager and
        // hides it here.
        if (ui.IsCalloutVisible(CustOption.Id) && isSelected)
        {
            ui.EnableCalloutVisibility(CustOption.Id, false);
            callout.SetActive(false);
        }
    }

    public void HandleButtonClicked()
    {
        // IsLocked runs first and shows its own popup; IsGroupLocked is checked only when the
        // option is not level-locked, so at most one popup appears.
        if (!IsLocked() && !IsGroupLocked())
        {
            if (onCellSelected != null)
            {
                onCellSelected(this);
            }
        }
    }

    public void HandleBuyButtonClicked()
    {
        if (!IsLocked() && !IsGroupLocked())
        {
            if (onBuySelected != null)
            {
                onBuySelected(this);
            }
        }
    }

    protected virtual void SetIcon(ISelfieCustData data)
    {
        string iconId = data.GetIconIdentifier();

        CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

        // The "_icon" suffixed id is tried first, with the bare id as the fallback.
        var customizationIcon = iconCache.GetIconFromCache(iconId + "_icon", true);
        if (customizationIcon == null)
        {
            customizationIcon = iconCache.GetIconFromCache(iconId, true);
        }

        if (customizationIcon != null)
        {
            iconImage.texture = customizationIcon.texture;
            // The aspect ratio is width over height, so a 256 by 128 texture gives 2.
            aspectRatioFitter.aspectRatio = (float)customizationIcon.texture.width / (float)customizationIcon.texture.height;
        }
        else
        {
            // When no icon is found, whatever texture iconImage already had stays in place.
            gtLogger.LogError("Selfie", "You are missing Icons for selfie customization {0}", iconId);
        }
    }

    private bool IsLocked()
    {
        if (CustOption.LevelRequirement > player.Data.CurrentLevel)
        {
            // The title and body are random picks from hashed list keys; the level is stored as
            // "item_level" so that FillInString can insert it into the body.
            string lockedTitle = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_locked_item_title"));
            string lockedText = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_locked_item"));
            varTable.SetString("item_level", CustOption.LevelRequirement.ToString());
            lockedText = varTable.FillInString(lockedText);

            popupManager.PopupSimple(lockedTitle, lockedText, "ok", null, "popup_lock", true, false);

            return true;
        }

        return false;
    }

    private bool IsGroupLocked()
    {
        // This mirrors IsLocked, but compares against "highest_group_level" and fills the
        // "group_level" variable.
        if (CustOption.GroupLevel > varTable.GetValue("highest_group_level"))
        {
            string lockedTitle = listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:group_level_lock_title"));
            string lockedText = listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:group_level_lock"));
            varTable.SetString("group_level", CustOption.GroupLevel.ToString());
            lockedText = varTable.FillInString(lockedText);

            popupManager.PopupSimple(lockedTitle, lockedText, "ok", null, "popup_lock", true, false);

            return true;
        }

        return false;
    }
}
