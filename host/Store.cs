// The store's part of the host: the IAP, promo, gacha and gift select screens with the parts and item prefabs their
// prefabs wire, and the store's popups.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Program
{
    /// <summary>
    /// The store's buttons (ButtonTable): an IAP row's buy, the IAP screen's restore, the promo screen's link and no
    /// thanks, a gift box card's select and buy, the gift select screen's done, and the get, video, offer and close buttons of
    /// the not-enough, CVA and free offers popups. The IAP filter toggles and the gift select screen's boxes are wired as
    /// they are built (below).
    /// </summary>
    static readonly (Type, string, string, object)[] StoreButtons =
    {
        (typeof(IAPItem), "OnIAPItemClicked", null, null),
        (typeof(IAPScreen), "OnRestorePurchasesButton", null, null),
        (typeof(PromoScreen), "OnUrlButtonClicked", "urlButton", null),
        (typeof(PromoScreen), "CloseCurrentPromo", "noThanksBtn", null),
        (typeof(GiftboxUI), "OnClicked", null, null),
        (typeof(GiftboxUI), "OnBuyButton", "buyButton", null),
        (typeof(GiftSelectScreen), "OnDoneClicked", "doneButton", null),
        (typeof(NotEnoughPopup), "OnGetClicked", null, null),
        (typeof(NotEnoughPopup), "OnWatchVideoClicked", "getMoreFreeBtn", null),
        (typeof(CVAPopup), "OnGetClicked", "getMoreFreeBtn", null),
        (typeof(CVAPopup), "OnWatchVideoClicked", "watchFreeBtn", null),
        // Their close buttons (no thanks).
        (typeof(NotEnoughPopup), "OnCloseButton", null, null),
        (typeof(CVAPopup), "OnCloseButton", null, null),
        (typeof(FreeOffersPopup), "OnVideoOfferClicked", "videoOfferButton", null),
        (typeof(FreeOffersPopup), "OnOtherOffersClicked", "otherOfferButton", null),
        (typeof(FreeOffersPopup), "OnNoThanksClicked", null, null),
    };

    static partial void RegisterStore()
    {
        ButtonTable.AddRange(StoreButtons);
        // The IAP screen: its row prefab, its list's open and close tweens, one filter toggle per tab the screen fills (gems,
        // cash, energy and droplets, in the filter type's order; each turned on sets its filter).
        SceneReferences[(typeof(IAPScreen), "iapItemPrefab")] = owner => PopupPrefab(typeof(IAPItem));
        Component iap = CanvasScreenPrefab("IAP", typeof(IAPScreen));
        GameObject curves = (GameObject)PartField(iap, "listAnimationCurves");
        foreach (string id in new[] { "list_open", "list_close" })
        {
            var tween = curves.AddComponent<TweenPositionVectors>();
            tween.Identifier = id;
            tween.enabled = false;
        }
        var toggles = new pellaNo.UI.gtToggle[(int)IAPScreen.FilterType.Droplets + 1];
        for (int i = 0; i < toggles.Length; i++)
        {
            toggles[i] = NewChild(iap, "FilterToggle" + i).AddComponent<pellaNo.UI.gtToggle>();
            ButtonCalls(toggles[i].gameObject, (MonoBehaviour)iap, "SetFilter", i);
        }
        PartField(iap, "filterToggles", toggles);

        // The promo screen: its progress bar, placed character, GvG parts, item prefabs and the fill images it tints (none).
        SceneReferences[(typeof(PromoScreen), "clothingItemPrefab")] = owner => PopupPrefab(typeof(ClothingItem));
        SceneReferences[(typeof(PromoScreen), "contentsItemPrefab")] = SceneReferences[(typeof(GiftContentsPopup), "contentsItemPrefab")];
        SceneReferences[(typeof(PromoScreen), "giftboxItemPrefab")] = owner => GiftboxCardPrefab();
        Component promos = CanvasScreenPrefab("Promos", typeof(PromoScreen));
        WireParts(promos, 1);
        PartField(promos, "fillImages", new List<pellaNo.UI.gtImage>());
        // The progress bar's tiers, one a reward of an event (three).
        var progress = (Component)PartField(promos, "progressBar");
        var tiers = new PromoProgress.ProgressTier[3];
        for (int i = 0; i < tiers.Length; i++)
        {
            GameObject tier = NewChild(progress, "Tier" + i);
            tiers[i] = new PromoProgress.ProgressTier { tierParent = tier, progressFill = NewChild(tier.transform, "Fill").AddComponent<pellaNo.UI.gtImage>(), progressText = NewChild(tier.transform, "Text").AddComponent<pellaNo.UI.gtUIText>() };
        }
        PartField(progress, "progressTiers", tiers);
        // The GvG panel's three headers (ranking, wave timer, final wave): each an object with its text(s).
        var gvg = (Component)PartField(promos, "gvgPromoUI");
        foreach (string name in new[] { "rankingHeader", "waveHeader", "finalWaveHeader" })
        {
            object header = PartField(gvg, name);
            for (System.Type t = header.GetType(); t != typeof(object); t = t.BaseType)
                foreach (FieldInfo part in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    part.SetValue(header, part.FieldType == typeof(GameObject) ? (object)NewChild(gvg, name) : NewChild(gvg, name + part.Name).AddComponent<pellaNo.UI.gtUIText>());
        }

        // The gacha screen: its gift box card prefab, listed by its scroller, and the placed character.
        SceneReferences[(typeof(GachaScreen), "giftboxPrefab")] = owner => GiftboxCardPrefab();
        Component gacha = CanvasScreenPrefab("Gacha", typeof(GachaScreen));
        OpenTween(gacha);
        PartField(gacha, "scroller", ScrollerPart(gacha));
        WireParts(gacha, 1);

        // The gift select screen: the gift box prefab (nine in the box) and the opened gift's canvas.
        SceneReferences[(typeof(GiftSelectScreen), "giftItemPrefab")] = owner => GiftItemOpenPrefab();
        SceneReferences[(typeof(GiftboxOpenUI), "giftItem")] = owner => GiftItemOpenPrefab();
        SceneReferences[(typeof(GiftSelectScreen), "giftboxOpenPrefab")] = owner =>
        {
            Component open = PopupPrefab(typeof(GiftboxOpenUI));
            WireParts(open, 1);
            return open;
        };
        OpenTween(CanvasScreenPrefab("GiftSelect", typeof(GiftSelectScreen)));

        // The store's popups: unpaid items, a received gift (the same popup), free offers and an event's reward.
        SceneReferences[(typeof(PopupManager), "unpaidItemsPrefab")] = owner => PopupPrefab(typeof(UnpaidItemsPopup));
        SceneReferences[(typeof(PopupManager), "giftReceivedPrefab")] = owner => PopupPrefab(typeof(UnpaidItemsPopup));
        SceneReferences[(typeof(PopupManager), "freeOffersPrefab")] = owner => PopupPrefab(typeof(FreeOffersPopup));
        SceneReferences[(typeof(PopupManager), "eventRewardPopupPrefab")] = owner => PopupPrefab(typeof(EventRewardPopup));
        SceneReferences[(typeof(EventRewardPopup), "contentsItemPrefab")] = SceneReferences[(typeof(GiftContentsPopup), "contentsItemPrefab")];
    }

    /// <summary>A screen's open tween (a short one): the screen fills its list once it has finished, after its Start.</summary>
    static void OpenTween(Component screen)
    {
        var tween = ((GameObject)PartField(screen, "tweenerAnimationCurves")).AddComponent<TweenPositionVectors>();
        tween.Identifier = UICanvasScreen.OpenAnimId;
        tween.animDuration = 0.1f;
        tween.enabled = false;
    }

    /// <summary>A gift box card (gacha list, promo) laid out by its rect.</summary>
    static Component GiftboxCardPrefab()
    {
        Component card = PopupPrefab(typeof(GiftboxUI));
        card.gameObject.AddComponent<RectTransform>();
        return card;
    }

    /// <summary>
    /// A gift box of the gift select screen: its own button picks it; its box animation (a flash scene with blank art)
    /// opens to its idle state.
    /// </summary>
    static Component GiftItemOpenPrefab()
    {
        Component item = PopupPrefab(typeof(GiftItemOpen));
        item.gameObject.AddComponent<pellaNo.UI.gtButton>();
        ButtonCalls(item.gameObject, (MonoBehaviour)item, "OnPressed");
        pellaNo.Rendering.gtFlashScene box = RewardTriggerPrefab();
        box.transform.SetParent(item.transform, false);
        var controller = (TriggerStateController)box.GetComponent<Animator>().runtimeAnimatorController;
        foreach (string trigger in new[] { "Tier1Open", "Tier2Open", "Tier3Open" }) controller.StateAfterTrigger[trigger] = "tier_1_ambient";
        PartField(item, "giftboxAnimator", box.GetComponent<Animator>());
        return item;
    }

    /// <summary>A screen's list scroller: its view rect, content rect and the screen as the creator of its items.</summary>
    static gtScrollRect ScrollerPart(Component screen)
    {
        GameObject view = NewChild(screen, "Scroller");
        view.SetActive(false);
        view.AddComponent<RectTransform>();
        var scroller = view.AddComponent<gtScrollRect>();
        scroller.content = NewChild(scroller, "Content").AddComponent<RectTransform>();
        scroller.ItemCreator = screen.gameObject;
        view.SetActive(true);
        return scroller;
    }
}
