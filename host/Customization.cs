// The customization area: the Customization scene's screen (CustScreen) with its parts, and the found-save popup of
// player select; the button calls of player select, the wardrobe and its popups.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static partial class Program
{
    /// <summary>The player area's buttons (ButtonTable): player select's, the found-save popup's and the sign-in popup's.</summary>
    static readonly (Type, string, string, object)[] PlayerButtons =
    {
        (typeof(PlayerSelect), "SexButtonClicked", "girlSexButton", (int)Player.SexType.girl),
        (typeof(PlayerSelect), "SexButtonClicked", "boySexButton", (int)Player.SexType.boy),
        (typeof(PlayerSelect), "RandomizeButtonClicked", null, null),
        (typeof(PlayerSelect), "StartButtonClicked", null, null),
        (typeof(PlayerSelect), "KustomizeButtonClicked", null, null),
        (typeof(PlayerSelect), "OnPrivacyButton", null, null),
        (typeof(PlayerSelect), "UseSaveButtonClicked", "useSavedGameButton", null),
        (typeof(SaveFoundPopup), "Button1Clicked", null, null),
        (typeof(SaveFoundPopup), "Button2Clicked", null, null),
        (typeof(FacebookLoginPopup), "HandleLoginPressed", null, null),
    };

    /// <summary>
    /// The wardrobe's buttons (ButtonTable): a category tab's toggle, the owned-only toggle and the featured item's "see
    /// it" button of the screen; an item cell's tap, buy and remove (X) buttons; a colour swatch's tap and buy; the buy
    /// confirm popup's OK and cancel; the unpaid items popup's three (its send back and view buttons, as the received
    /// gift's popup shows them, are buy now and remove).
    /// </summary>
    static readonly (Type, string, string, object)[] WardrobeButtons =
    {
        (typeof(CustType), "ToggleSelected", "tabToggle", null),
        (typeof(CustScreen), "ToggleViewOnlyPurchased", "PurchaseOnlyToggle", null),
        (typeof(CustScreen), "OnSeeItButtonClicked", "seeItButton", null),
        (typeof(CustItem), "OnClicked", null, null),
        (typeof(CustItem), "OnBuyButtonClicked", "BuyButton", null),
        (typeof(CustItem), "OnRemoveButtonClicked", "XButton", null),
        (typeof(CustColour), "OnClicked", null, null),
        (typeof(CustColour), "OnBuyButtonClicked", null, null),
        (typeof(ClothesBuyConfirmPopup), "OnAcceptPress", null, null),
        (typeof(ClothesBuyConfirmPopup), "OnDenyPress", null, null),
        (typeof(UnpaidItemsPopup), "HandleBuyNowButtonPressed", "sendBackButton", null),
        (typeof(UnpaidItemsPopup), "HandleRemoveDoneButtonPressed", "viewButton", null),
        (typeof(UnpaidItemsPopup), "HandleKeepLookingButtonPressed", null, null),
    };

    static partial void RegisterCustomization()
    {
        ButtonTable.AddRange(PlayerButtons);
        ButtonTable.AddRange(WardrobeButtons);
        // The customization scene holds its screen.
        SceneParts.Add((location, data, sceneName) =>
        {
            if (sceneName == UIManager.CUSTOMIZATION_SCREEN) CustomizationScreen();
        });
        // The popup that offers a found save, and player select's sign-in choice, with its character preview.
        SceneReferences[(typeof(PopupManager), "saveFoundPrefab")] = owner =>
        {
            Component popup = PopupPrefab(typeof(SaveFoundPopup));
            PartField(popup, "characterPreview", CharacterDisplay<PlacedCharacter>(popup, "CharacterPreview"));
            return popup;
        };
    }

    /// <summary>
    /// The customization scene's screen: its canvas and menu animator, a tab per store item category (in the store
    /// file's order), the scroll list of item cells (two items a row), the colour picker with its swatch prefab, and the
    /// placed character.
    /// </summary>
    static void CustomizationScreen()
    {
        // The scene holds its bottom HUD (where other scenes hold the node the UI manager loads it under), awake and
        // in the UI manager's HUDs before the screen, whose Awake sets the HUD's OK to its own.
        GameObject hud = UnityEngine.Object.Instantiate(BottomHudPrefab.gameObject);
        hud.name = BottomHudPrefab.name;
        hud.GetComponent<pellaNo.UI.gtCanvas>().AddToUIManager();
        var screenObject = new GameObject("CustScreen");
        screenObject.SetActive(false);
        screenObject.AddComponent<pellaNo.UI.gtCanvas>();
        screenObject.AddComponent<Animator>().runtimeAnimatorController = new TriggerStateController();
        var screen = screenObject.AddComponent<CustScreen>();
        PartField(screen, "placedCharacter", CharacterDisplay<PlacedCharacter>(screen, "PlacedCharacter"));

        screen.CustomizationTypes = CsvRows("Scene/CustomizationEngine/StoreItemsGirlCSV").Concat(CsvRows("Scene/CustomizationEngine/StoreItemsBoyCSV"))
            .Where(r => r.Length > 5).Select(r => r[0]).Distinct().Select(category =>
            {
                GameObject tab = NewChild(screen, category);
                var toggle = tab.AddComponent<UnityEngine.UI.Toggle>();
                var type = tab.AddComponent<CustType>();
                PartField(type, "tabToggle", toggle);
                PartField(type, "categoryId", category);
                WireParts(type, 0);
                return type;
            }).ToList();

        screen.CustItemSetPrefab = CustCellsPrefab("cust_item_set");
        screen.CustItemFeaturedSetPrefab = CustCellsPrefab("cust_featured_item_set");
        screen.FeaturedHeaderPrefab = FrameDriver.NewPrefab("cust_featured_header");
        screen.FeaturedHeaderPrefab.AddComponent<RectTransform>();

        GameObject list = NewChild(screen, "ScrollRect");
        list.AddComponent<RectTransform>();
        screen.ScrollRect = list.AddComponent<gtScrollRect>();
        screen.ScrollRect.ItemCreator = screenObject;
        screen.ScrollRect.content = NewChild(screen.ScrollRect, "Content").AddComponent<RectTransform>();

        screen.CustColourPicker = NewChild(screen, "CustColourPicker").AddComponent<CustColourPicker>();
        screen.CustColourPicker.ColourContainer = NewChild(screen.CustColourPicker, "ColourContainer");
        screen.CustColourPicker.ColourPrefab = FrameDriver.NewPrefab("CustColour").AddComponent<CustColour>();
        WireParts(screen.CustColourPicker.ColourPrefab, 0);

        WireParts(screen, 0);
        screenObject.SetActive(true);
    }

    /// <summary>A row prefab of the item list: a cells set of two item cells, each with its icon and parts (the cooldown text in its timer group).</summary>
    static CellsSet CustCellsPrefab(string name)
    {
        GameObject row = FrameDriver.NewPrefab(name);
        row.AddComponent<RectTransform>();
        var cells = row.AddComponent<CellsSet>();
        PartField(cells, "items", Enumerable.Range(0, 2).Select(i =>
        {
            GameObject cell = NewChild(cells, "CustItem" + i);
            var item = cell.AddComponent<CustItem>();
            // The party cooldown text sits in its own timer group, which the cell shows and hides.
            GameObject timer = NewChild(item, "CooldownTimer");
            PartField(item, "cooldownTimerText", NewChild(timer.transform, "cooldownTimerText").AddComponent<pellaNo.UI.gtUIText>());
            timer.SetActive(false);
            WireParts(item, 0);
            WireParts(cell.AddComponent<CustItemIcon>(), 1);
            return cell;
        }).ToArray());
        return cells;
    }
}
