// The play area's prefabs and scene parts: the Quest screen (goals and mastery tabs) with its row prefabs, the mastery
// and project complete popups, the project task button, a task object at each marker of an active project's task file,
// the add-date and add-costar buttons' markers and canvases, and a character at each audition marker.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static partial class Program
{
    /// <summary>
    /// The play area's buttons (ButtonTable): a task's button and its option row, the Quest screen's goals button and
    /// mastery tab (its toggle), a quest row's call now button, the goal notice (its tap, text now, close), and the
    /// level-up (OK, and cancel when it asks to buy), goal complete, project complete (post, share), project no-post,
    /// mastery (collect, show me) and gig start (OK, close) popups.
    /// </summary>
    static readonly (System.Type, string, string, object)[] PlayButtons =
    {
        (typeof(TaskUIObject), "OpenTaskOptions", null, null),
        (typeof(TaskOptionUIObject), "ClickOption", null, null),
        (typeof(QuestScreenUI), "OnGoalsButton", null, null),
        (typeof(QuestScreenUI), "OnAchievementsButton", "AchievementButton", null),
        (typeof(QuestItemUI), "HandleButtonClicked", "CallNowButton", null),
        (typeof(GoalNotification), "OnClicked", null, null),
        (typeof(GoalNotification), "TextNowClicked", "textNowButton", null),
        (typeof(GoalNotification), "CloseAndSuspendGoalNotif", null, null),
        (typeof(LevelupPopup), "HandleButtonPressed", null, null),
        (typeof(LevelupPopup), "HandleCancelPressed", "cancelButton", null),
        (typeof(GoalCompletePopup), "HandleButtonPressed", null, null),
        (typeof(ProjectCompletePopup), "HandlePostToFeedButtonPressed", null, null),
        (typeof(ProjectCompletePopup), "HandleShareItButtonPressed", null, null),
        (typeof(ProjectNoPostPopup), "HandleButtonPressed", null, null),
        (typeof(MasteryPopup), "HandleButtonPressed", null, null),
        (typeof(MasteryPopup), "HandleShowButtonPressed", null, null),
        (typeof(GigStartPopup), "OnOkButtonClicked", null, null),
        (typeof(GigStartPopup), "OnCloseButton", null, null),
    };

    static partial void RegisterPlay()
    {
        // The mastery popup; the project and date complete popups (a selfie share popup with its five star rating).
        SceneReferences[(typeof(PopupManager), "masteryPopupPrefab")] = owner => PopupPrefab(typeof(MasteryPopup));
        SceneReferences[(typeof(PopupManager), "projectCompletePrefab")] = owner => PopupPrefab(typeof(ProjectCompletePopup));
        SceneReferences[(typeof(PopupManager), "dateCompletePrefab")] = owner => PopupPrefab(typeof(ProjectCompletePopup));
        SceneReferences[(typeof(ProjectCompletePopup), "starsUI")] = SceneReferences[(typeof(ProjectNoPostPopup), "starsUI")];
        // The reward row that the popups' reward lists copy (Resources/RewardUIItem).
        FrameDriver.Prefabs[RewardDisplayer.TemplateResourcePath] = ItemPrefab(typeof(RewardUIItem)).gameObject;
        // The task manager's task button at a project task's marker.
        SceneReferences[(typeof(pellaNo.Manager.gtTaskManager), "ProjectTaskPrefab")] = owner => PopupPrefab(typeof(TaskUIObject));

        // The Quest screen's rows: a quest (its animator's selection, its goal and reward rows) and a mastery.
        SceneReferences[(typeof(QuestScreenUI), "QuestItemPrefab")] = owner =>
            {
                Component item = ItemPrefab(typeof(QuestItemUI));
                item.gameObject.AddComponent<Animator>().runtimeAnimatorController = new TriggerStateController();
                return item;
            };
        SceneReferences[(typeof(QuestItemUI), "GoalItemUIPrefab")] = owner => ItemPrefab(typeof(GoalItemUI));
        SceneReferences[(typeof(QuestItemUI), "RewardItemPrefab")] = owner => ItemPrefab(typeof(RewardUIItem));
        // A mastery row's plate (laid out at its size, its description's text below).
        SceneReferences[(typeof(QuestScreenUI), "AchievementPrefab")] = owner =>
            {
                var item = (AchievementItemUI)ItemPrefab(typeof(AchievementItemUI));
                item.BasePlateSize = new Vector2(600f, 120f);
                return item;
            };
        SceneReferences[(typeof(AchievementItemUI), "RewardItemPrefab")] = owner => ItemPrefab(typeof(RewardUIItem));
        // The mastery tab's list: a scroll rect (its view's size) with its content, whose rows the screen itself creates.
        SceneReferences[(typeof(QuestScreenUI), "masteryScroller")] = owner =>
            {
                GameObject scrollerObject = NewChild(owner, "masteryScroller");
                scrollerObject.AddComponent<RectTransform>().sizeDelta = new Vector2(600f, 900f);
                var scroller = scrollerObject.AddComponent<gtScrollRect>();
                scroller.content = NewChild(scroller, "Content").AddComponent<RectTransform>();
                scroller.ItemCreator = owner.gameObject;
                return scroller;
            };
        Component quest = CanvasScreenPrefab("Quest", typeof(QuestScreenUI));
        // The mastery tab's button is a toggle; the area's calls are wired once it is one (the screen's among them).
        ((GameObject)typeof(QuestScreenUI).GetField("AchievementButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(quest)).AddComponent<pellaNo.UI.gtToggle>();
        ButtonTable.AddRange(PlayButtons);
        WireCalls(quest);

        // A task object at each marker that the task file of an active project in this location names.
        SceneParts.Add((location, data, sceneName) =>
        {
            var projects = GameManager.Instance ? GameManager.Instance.GetGtComponent<ProjectManager>() : null;
            if (data == null || data.isUIScreen || projects == null || projects.ProjectInstances == null) return;
            foreach (var scene in projects.ProjectInstances.SelectMany(p => p.ProjectDefinition.ProjectScenes).Where(s => s.SceneName == data.UniqueId))
            {
                var taskFile = Resources.Load<TextAsset>("GameContent/Tasks/" + scene.TaskCategory.CategoryId);
                var tasks = taskFile != null ? MiniJSON.Json.Deserialize(taskFile.text) as Dictionary<string, object> : null;
                if (tasks == null) continue;
                foreach (Dictionary<string, object> task in tasks.Values.OfType<Dictionary<string, object>>())
                {
                    if (GameObject.Find((string)task["marker_name"]) != null) continue;
                    var marker = new GameObject((string)task["marker_name"]);
                    marker.AddComponent<pellaNo.Objects.gtMarker>();
                    marker.AddComponent<Task>();
                }
            }
        });

        // The add-date button's marker in each location, the add-costar button's marker where a project's working
        // helper names it, and a character at each NPC marker of an audition held in the location.
        FrameDriver.Prefabs["Prefabs/UI/add_date_button_canvas-dev"] = ButtonCanvasPrefab("add_date_button_canvas-dev", typeof(AddDateButton));
        FrameDriver.Prefabs["Prefabs/UI/add_costar_button_canvas-dev"] = ButtonCanvasPrefab("add_costar_button_canvas-dev", typeof(AddCostarButton));
        SceneParts.Add((location, data, sceneName) =>
        {
            var projects = GameManager.Instance ? GameManager.Instance.GetGtComponent<ProjectManager>() : null;
            if (data == null || data.isUIScreen || projects == null) return;
            NewChild(location, "add_date_marker").AddComponent<AddDateButtonPlacer>();
            var definitions = projects.ProjectDefinitions.OfType<ProjectManager.ProjectDefinition>().ToList();
            foreach (string marker in definitions.SelectMany(d => d.ProjectScenes).Where(s => s.SceneName == data.UniqueId && s.WorkingHelper != null)
                         .Select(s => s.WorkingHelper.AddNpcAnchorNode).Distinct())
                NewChild(location, marker).AddComponent<AddCostarButtonPlacer>();
            foreach (string marker in definitions.Where(d => d.AuditionScene != null && d.AuditionScene.SceneName == data.UniqueId)
                         .SelectMany(d => d.AuditionScene.Npcs.Keys).Distinct().Where(m => location.transform.Find(m) == null))
                SceneCharacter(location, marker);
        });
    }

    /// <summary>A canvas holding a button whose press calls the OnButtonPress of its script.</summary>
    static GameObject ButtonCanvasPrefab(string name, System.Type script)
    {
        GameObject prefab = FrameDriver.NewPrefab(name);
        prefab.AddComponent<Canvas>();
        GameObject button = NewChild(prefab.transform, "button");
        ButtonCalls(button, (MonoBehaviour)button.AddComponent(script), "OnButtonPress");
        return prefab;
    }

    /// <summary>
    /// A prefab's or scene's object made a button (or its own button; a toggle where it is one) whose press calls the
    /// handler on the script (asleep while wired), with the call's argument if it has one (a tab's index).
    /// </summary>
    static void ButtonCalls(GameObject button, MonoBehaviour target, string handler, object argument = null)
    {
        var call = button.AddComponent<ButtonCall>();
        call.Toggle = button.GetComponent<UnityEngine.UI.Toggle>();
        if (call.Toggle == null) call.Button = button.GetComponent<UnityEngine.UI.Button>() ?? button.AddComponent<UnityEngine.UI.Button>();
        call.Target = target;
        call.Handler = handler;
        call.Argument = argument;
        // A live scene object's button woke as it was added, before it had its call.
        if (button.activeInHierarchy) call.Awake();
    }

    /// <summary>
    /// The persistent calls of the buttons and toggles of the prefabs' and scenes' scripts, as each area's table lists
    /// them (script, handler, the script's field that holds the button or null for a child named after the handler, the
    /// call's argument or null): made for a script once the host has built its parts.
    /// </summary>
    static readonly List<(System.Type Script, string Handler, string Button, object Argument)> ButtonTable = new List<(System.Type, string, string, object)>();

    /// <summary>Wires the buttons of the table's rows for the script's type (once each).</summary>
    static void WireCalls(Component owner)
    {
        var target = owner as MonoBehaviour;
        if (target == null) return;
        foreach (var row in ButtonTable.Where(r => r.Script.IsInstanceOfType(owner)))
        {
            if (owner.GetComponentsInChildren<ButtonCall>(true).Any(c => c.Target == target && c.Handler == row.Handler && Equals(c.Argument, row.Argument))) continue;
            GameObject button;
            if (row.Button == null)
            {
                string name = row.Handler + row.Argument;
                Transform child = owner.transform.Find(name);
                button = child != null ? child.gameObject : NewChild(owner, name);
            }
            else
            {
                object part = PartField(owner, row.Button);
                button = part as GameObject ?? ((Component)part).gameObject;
            }
            ButtonCalls(button, target, row.Handler, row.Argument);
        }
    }

    /// <summary>A list row prefab (laid out by its rect): its script with a child for each of its parts, and the row prefabs it makes.</summary>
    static Component ItemPrefab(System.Type type)
    {
        GameObject prefab = FrameDriver.NewPrefab(type.Name);
        prefab.AddComponent<RectTransform>();
        Component item = prefab.AddComponent(type);
        WireParts(item, 0);
        FillSerializedFields(item);
        return item;
    }
}

/// <summary>
/// A prefab's button's or toggle's persistent call, as the editor saves it: once awake, the button's press (the
/// toggle's change; one with an argument, as it turns on) calls its handler on the prefab's script, with the call's
/// argument; a handler that takes a toggle is given its own.
/// </summary>
public class ButtonCall : MonoBehaviour
{
    public UnityEngine.UI.Button Button;
    public UnityEngine.UI.Toggle Toggle;
    public string Handler;
    public MonoBehaviour Target;
    public object Argument;

    public void Awake()
    {
        if (Target == null) return;
        MethodInfo handler = Target.GetType().GetMethods().First(m => m.Name == Handler && m.GetParameters().Length == (Argument != null || (Toggle != null && HasToggleParameter()) ? 1 : 0));
        object[] arguments = Argument != null ? new[] { Argument } : handler.GetParameters().Length == 1 ? new object[] { Toggle } : null;
        // A toggle with an argument (one of a set of tabs) calls as it turns on.
        if (Toggle != null) Toggle.onValueChanged.AddListener(on => { if (on || Argument == null) handler.Invoke(Target, arguments); });
        else Button.onClick.AddListener(() => handler.Invoke(Target, arguments));
    }

    bool HasToggleParameter()
    {
        return Target.GetType().GetMethods().Any(m => m.Name == Handler && m.GetParameters().Length == 1 && typeof(UnityEngine.UI.Toggle).IsAssignableFrom(m.GetParameters()[0].ParameterType));
    }
}
