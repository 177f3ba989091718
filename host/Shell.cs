// The shell's scenes and prefabs: the notification tray's items, the HUDs, the Options screen and the travel buttons.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static partial class Program
{
    /// <summary>
    /// The notification tray's items, as its prefab lists them (name, script, queue): every item the game queues. HUD
    /// items (the goal preview, the running project's progress) stay until removed; notifications close after their time.
    /// </summary>
    static readonly (string Name, Type Script, NotificationTray.QueueType Queue)[] TrayItems =
    {
        ("LocationNotif", typeof(LocationUI), NotificationTray.QueueType.Notification),
        ("goal", typeof(GoalNotification), NotificationTray.QueueType.Hud),
        ("goal_complete", typeof(GoalNotification), NotificationTray.QueueType.Notification),
        ("project_5star", typeof(ProjectProgressUI), NotificationTray.QueueType.Hud),
        ("MasteryProgress", typeof(MasteryNotification), NotificationTray.QueueType.Notification),
        ("EventProgress", typeof(EventPopIn), NotificationTray.QueueType.Notification),
        (FameManager.NotifTypeOther, typeof(SocialPostNotification), NotificationTray.QueueType.Notification),
        (FameManager.NotifTypePlayer, typeof(SocialPostNotification), NotificationTray.QueueType.Notification),
        // Plain notices (a text and art) whose tap opens the screen they tell of (PopIn): a new contact, a new selfie
        // item, a new customization item.
        ("new_contact", typeof(PopIn), NotificationTray.QueueType.Notification),
        ("new_selfie", typeof(PopIn), NotificationTray.QueueType.Notification),
        ("new_customization", typeof(PopIn), NotificationTray.QueueType.Notification)
    };

    /// <summary>The screen that a plain notice's tap opens.</summary>
    static readonly Dictionary<string, PopIn.UIScreens> PopInScreens = new Dictionary<string, PopIn.UIScreens>
    {
        { "new_contact", PopIn.UIScreens.CONTACTS }, { "new_selfie", PopIn.UIScreens.SELFIE }, { "new_customization", PopIn.UIScreens.CUSTOMIZATION }
    };

    /// <summary>
    /// The shell's buttons (ButtonTable): the top HUD's options button, its gems, cash and energy boxes and its kred
    /// ticker (the krew XP card, in krew chat); the Options screen's panel tabs, back button, settings toggles and its
    /// panels' buttons (the about panel's links); the travel button, its entrance list's options and more/back
    /// buttons; the alert's yes and no, the simple popup's OK (its kinds' too), the three-button popup's buttons, the
    /// chat HUD's button and a plain tray notice's tap.
    /// </summary>
    static readonly (Type, string, string, object)[] ShellButtons =
    {
        (typeof(TopHUD), "ToggleOptions", null, null),
        (typeof(TopHUD), "OpenGemsIAPScreen", "getMoreGemsBox", null),
        (typeof(TopHUD), "OpenCashIAPScreen", "getMoreCashBox", null),
        (typeof(TopHUD), "OpenEnergyIAPScreen", "getMoreEnergyBox", null),
        (typeof(TopHUD), "OpenGroupXPUI", "kredTicker", null),
        (typeof(OptionsScreen), "SwitchOptionButton", null, (int)OptionsScreen.OptionsStates.Options),
        (typeof(OptionsScreen), "SwitchOptionButton", null, (int)OptionsScreen.OptionsStates.Settings),
        (typeof(OptionsScreen), "SwitchOptionButton", null, (int)OptionsScreen.OptionsStates.Help),
        (typeof(OptionsScreen), "SwitchOptionButton", null, (int)OptionsScreen.OptionsStates.About),
        (typeof(OptionsScreen), "BackButton", "backButton", null),
        (typeof(OptionsScreen), "SoundToggle", "soundToggle", null),
        (typeof(OptionsScreen), "NotificationToggle", "notificationToggle", null),
        (typeof(OptionsScreen), "GoalPreviewToggle", "goalToggle", null),
        (typeof(OptionsScreen), "RestartGameBtn", null, null),
        (typeof(OptionsScreen), "FbLoginBtn", null, null),
        (typeof(OptionsScreen), "HelpshiftBtn", null, null),
        (typeof(OptionsScreen), "CopyIdBtn", null, null),
        (typeof(OptionsScreen), "PlayVideoBtn", null, null),
        // The about panel's links (the keys of the links file).
        (typeof(OptionsScreen), "URLButton", null, "privacy"),
        (typeof(OptionsScreen), "URLButton", null, "facebook"),
        (typeof(NavigationButton), "OnNavButtonClicked", null, null),
        (typeof(EntranceUIObject), "ClickOption", null, null),
        (typeof(EntranceMoreOption), "MoreButtonClicked", "moreButton", null),
        (typeof(EntranceMoreOption), "BackButtonClicked", "backButton", null),
        (typeof(Alert), "HandlePositiveButtonPressed", null, null),
        (typeof(Alert), "HandleNegativeButtonPressed", null, null),
        (typeof(SimplePopup), "HandleButtonPressed", null, null),
        (typeof(ThreeButtonPopup), "OnTopLeftButtonPressed", "topLeftBtn", null),
        (typeof(ThreeButtonPopup), "OnTopRightButtonPressed", "topRightBtn", null),
        (typeof(ThreeButtonPopup), "OnBottomButtonPressed", "bottomBtn", null),
        (typeof(ChatHUD), "OnChatButton", "chatButton", null),
        // A plain tray notice's tap opens the screen it tells of.
        (typeof(PopIn), "OnClicked", null, null),
    };

    /// <summary>The Options screen's panels and what each holds besides the screen's own tabs and back button (its settings toggles, its buttons).</summary>
    static readonly (string Panel, string[] Parts)[] OptionsPanels =
    {
        ("options", new[] { "FbLoginBtn" }),
        ("settings", new[] { "soundToggle", "notificationToggle", "goalToggle", "RestartGameBtn" }),
        ("help", new[] { "HelpshiftBtn", "CopyIdBtn", "PlayVideoBtn" }),
        ("about", new[] { "URLButtonprivacy", "URLButtonfacebook" })
    };

    /// <summary>The bottom HUD's prefab, and the node of each scene's that the UI manager loads it under.</summary>
    static pellaNo.UI.gtCanvas BottomHudPrefab;
    const string BottomHudNode = "BottomHudLayer";

    /// <summary>The variable that unlocks the bottom HUD's buttons (the tutorial's end).</summary>
    const string HudButtonsUnlock = "kk_tutorial_done";

    static partial void RegisterShell()
    {
        ButtonTable.AddRange(ShellButtons);
        // The HUD prefabs that the UI manager loads under each scene's HUD node: the bottom HUD (its screen buttons,
        // with the goals and giftbox buttons' own scripts; its OK and Done buttons, which share a place, call its OK
        // handler), the followers HUD (a button that opens MostFollowed) and the krew chat HUD.
        BottomHudPrefab = HudPrefab(typeof(BottomHUD), hud =>
        {
            foreach (var button in new[] { ("goalsButton", typeof(GoalsButton)), ("giftboxButton", typeof(GiftboxButton)), ("okButton", typeof(BottomHudOkButton)) })
            {
                Component part = NewChild(hud, button.Item1).AddComponent(button.Item2);
                WireParts(part, 0);
                typeof(BottomHUD).GetField(button.Item1, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(hud, part);
            }
            ButtonCalls(((Component)PartField(hud, "okButton")).gameObject, (MonoBehaviour)hud, "HandleOkButtonPressed");
            ButtonCalls((GameObject)PartField(hud, "doneButton"), (MonoBehaviour)hud, "HandleOkButtonPressed");
        });
        HudPrefabs.Add(new pellaNo.Manager.gtUIManager.HudPrefab { canvasPrefab = BottomHudPrefab, HudNodeName = BottomHudNode });
        HudPrefabs.Add(new pellaNo.Manager.gtUIManager.HudPrefab { canvasPrefab = HudPrefab(typeof(FollowersHUD), hud => ButtonCalls(hud.gameObject, (MonoBehaviour)hud, "OnPressed")) });
        HudPrefabs.Add(new pellaNo.Manager.gtUIManager.HudPrefab { canvasPrefab = HudPrefab(typeof(ChatHUD), null) });
        // The Options screen (opened by the top HUD's options button): its panels, each holding its toggles and buttons;
        // only the one shown (the options panel, on opening) is awake.
        Component options = CanvasScreenPrefab("Options", typeof(OptionsScreen));
        foreach (var panel in OptionsPanels)
        {
            var panelObject = (GameObject)PartField(options, panel.Panel);
            foreach (string part in panel.Parts)
                options.transform.Find(part).SetParent(panelObject.transform, false);
            if (panel.Panel != "options") panelObject.SetActive(false);
        }
        // The travel button canvas that each entrance marker's placer loads (Resources/Prefabs/UI), with its entrance
        // list's option prefabs.
        FrameDriver.Prefabs["Prefabs/UI/navigation_button_canvas-dev"] = NavigationButtonPrefab();
        // A location's entrance markers (entrances.csv), each with its travel button placer; the air travel scene's
        // animator, whose clip ends by calling AirTravel.FinishedAnimation.
        SceneParts.Add((location, data, sceneName) =>
        {
            if (sceneName == "AirTravel")
            {
                location.gameObject.AddComponent<Animator>();
                location.gameObject.AddComponent<ClipEndEvent>().Function = "FinishedAnimation";
            }
            if (data == null || data.isUIScreen) return;
            foreach (string marker in CsvRows("GameContent/Locations/entrances").Where(r => r[0] == data.UniqueId).Select(r => r[1]).Distinct())
            {
                var markerObject = new GameObject(marker) { tag = "Marker" };
                markerObject.transform.SetParent(location.mainScene.transform, false);
                markerObject.AddComponent<pellaNo.Objects.gtMarker>();
                markerObject.AddComponent<NavigationButtonPlacer>();
            }
        });
        // Each scene past player select holds the HUD nodes that the HUD prefabs load under; the Customization scene
        // holds its bottom HUD itself (host/Customization.cs).
        SceneParts.Add((location, data, sceneName) =>
        {
            if (sceneName != "PlayerSelect") new GameObject("HudLayer");
            if (sceneName != "PlayerSelect" && sceneName != UIManager.CUSTOMIZATION_SCREEN) new GameObject(BottomHudNode);
        });

        PrefabSetups.Add(component =>
        {
            if (!(component is NotificationTray)) return;
            var items = (List<NotificationTray.TrayItem>)typeof(NotificationTray).GetField("trayItems", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(component);
            foreach (var item in TrayItems)
                items.Add(new NotificationTray.TrayItem { Name = item.Name, Prefab = TrayItemPrefab(item.Name, item.Script), QueueType = item.Queue, Priority = item.Name == "LocationNotif" ? 0 : 1 });
        });
    }

    /// <summary>The persistent calls of the toggles of a prefab's or scene's script: each calls its handler on the script (asleep while wired).</summary>
    static void ToggleCallsOn(MonoBehaviour target, UnityEngine.UI.Toggle[] toggles, params string[] handlers)
    {
        for (int i = 0; i < toggles.Length; i++)
            ButtonCalls(toggles[i].gameObject, target, handlers[i]);
    }

    /// <summary>
    /// A HUD's canvas prefab: its script and parts as PopupPrefab wires them, the parts the script set up first (set
    /// up, may be null), then the game's own scripts it holds with their parts; its screen buttons unlock at the
    /// tutorial's end.
    /// </summary>
    static pellaNo.UI.gtCanvas HudPrefab(Type type, Action<Component> setUp)
    {
        Component hud = PopupPrefab(type);
        if (setUp != null) setUp(hud);
        WireParts(hud, 1);
        foreach (BottomHUDButton button in hud.GetComponentsInChildren<BottomHUDButton>(true))
            typeof(BottomHUDButton).GetField("lockVariableName", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(button, HudButtonsUnlock);
        return hud.GetComponent<pellaNo.UI.gtCanvas>();
    }

    /// <summary>The travel button's canvas prefab: a canvas holding the button (its animator, icon, colour, selector and backing images).</summary>
    static GameObject NavigationButtonPrefab()
    {
        GameObject prefab = FrameDriver.NewPrefab("navigation_button_canvas-dev");
        prefab.AddComponent<Canvas>();
        GameObject buttonObject = NewChild(prefab.transform, "nav_button");
        buttonObject.AddComponent<Animator>();
        var button = buttonObject.AddComponent<NavigationButton>();
        WireParts(button, 0);
        button.EntranceObjectPrefab = (EntranceUIObject)OptionPrefab(typeof(EntranceUIObject));
        button.MoreBackOptionPrefab = (EntranceMoreOption)OptionPrefab(typeof(EntranceMoreOption));
        return prefab;
    }

    /// <summary>A tray item's prefab: drawn on the tray's canvas, its script with its texts, images and parts.</summary>
    static GameObject TrayItemPrefab(string name, Type script)
    {
        GameObject prefab = FrameDriver.NewPrefab(name);
        prefab.AddComponent<Canvas>();
        if (script != null) WireParts(prefab.AddComponent(script), 1);
        if (script == typeof(PopIn)) PartField(prefab.GetComponent<PopIn>(), "screenToOpen", PopInScreens[name]);
        return prefab;
    }
}

/// <summary>An animator's clips as the engine plays them: a clip's state, once played a frame, ends in the state that follows it.</summary>
public class ClipEnds : MonoBehaviour
{
    public Dictionary<string, string> Next = new Dictionary<string, string> { { "open", "open_idle" }, { "close", "close_idle" } };

    void LateUpdate()
    {
        Animator animator = GetComponent<Animator>();
        foreach (KeyValuePair<string, string> clip in Next)
            if (animator.GetCurrentAnimatorStateInfo(0).IsName(clip.Key))
            {
                animator.Play(clip.Value);
                return;
            }
    }
}

/// <summary>
/// An animator's clips with a Mecanim event at their end, as the engine plays them: a clip's state, once played a
/// frame, sends its event to the object's scripts (OnMecanimEvent) and settles in its idle state.
/// </summary>
public class ClipMecanimEvents : MonoBehaviour
{
    public Dictionary<string, string> Events = new Dictionary<string, string>();

    void LateUpdate()
    {
        Animator animator = GetComponent<Animator>();
        foreach (KeyValuePair<string, string> clip in Events)
            if (animator.GetCurrentAnimatorStateInfo(0).IsName(clip.Key))
            {
                animator.Play(clip.Key + "_idle");
                SendMessage("OnMecanimEvent", clip.Value);
                return;
            }
    }
}

/// <summary>An animator's clip with an event at its end, as the engine plays it: once the clip has played, the event calls its function on the object's scripts.</summary>
public class ClipEndEvent : MonoBehaviour
{
    public float Length = 3f;
    public string Function;
    float played;

    void Update()
    {
        played += Time.deltaTime;
        if (played < Length || Function == null) return;
        string function = Function;
        Function = null;
        SendMessage(function);
    }
}
