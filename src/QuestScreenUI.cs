/*
 * Runs the quest screen, which has two tabs chosen by currentFilter. On the Quests tab,
 * QuestContainer holds pooled QuestItemUI rows inside goalScroller. On the Achievements tab,
 * masteryScroller lists the masteries, and it pulls each row through the four scroll-callback
 * methods in this class. RefreshAchievementsContainer builds defList in display order, and those
 * callbacks read it by index. They return nothing unless the Achievements filter is active. The
 * screen subscribes to quest starts in Start and unsubscribes in OnDestroy, so the Quests list
 * redraws whenever a quest starts. Callouts for the mastery tab and for each mastery are hidden as
 * the player visits them.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using pellaNo.Manager;
using pellaNo.UI;

public class QuestScreenUI : UICanvasScreen, gtScrollRectItemCreator
{
    /// <summary>
    /// This is the only pool key registered with masteryScroller in Awake, and GetItemIdentifier
    /// returns it for every index.
    /// </summary>
    private const string MasteryItemIdentifier = "mastery_item";

    [SerializeField]
    private GameObject AchievementButton;
    [SerializeField]
    private GameObject QuestContainer;
    [SerializeField]
    private QuestItemUI QuestItemPrefab;
    [SerializeField]
    private AchievementItemUI AchievementPrefab;
    [SerializeField]
    private gtUIText NoGoalsText;
    [SerializeField]
    private GameObject masteryCallout;
    [SerializeField]
    private ScrollRect goalScroller;
    [SerializeField]
    private gtScrollRect masteryScroller;

    private gtObjectPooler questItemObjectPool;
    private UIManager uiManager;

    private enum Filter
    {
        Quests,
        Achievements,
    }

    /// <summary>
    /// This selects the tab, and the scroller callbacks check it before touching defList.
    /// </summary>
    private Filter currentFilter;

    // store it off on refresh so we don't have to iterate the dict when we need the mastery at and index
    private List<KeyValuePair<string, MasteryManager.MasteryDef>> defList;

    /// <summary>
    /// Works out a row's size from the achievement prefab without building the row. It starts from
    /// BasePlateSize, adds the wrapped height of the description for the next level, and subtracts
    /// RewardContainerHeight at max level. For example, a base height of 120 plus 48 of text gives
    /// 168, less the reward height when hidden. On the Quests tab, or on any lookup failure, it
    /// returns zero.
    /// </summary>
    public Vector2 GetItemSize(int index)
    {
        Vector2 size = Vector2.zero;
        if (null != defList && Filter.Achievements == currentFilter)
        {
            if (index >= defList.Count)
            {
                gtLogger.LogError("debug", "QuestScreenUI.GetItemHeight - the index is outside the range of defList (count = {0}, index = {1}).", defList.Count, index);
                return size;
            }
            var mservice = GameManager.Instance.GetGtComponent<MasteryManager>();
            if (null == mservice)
            {
                gtLogger.LogError("debug", "QuestScreenUI.GetItemHeight - MasteryManager is null.");
                return size;
            }
            // The displayed level is the current mastery level plus one, and ConfigureItem uses
            // the same offset so sizes and contents agree.
            var level = mservice.GetMasteryLevel(defList[index].Key) + 1;
            var levelDesc = mservice.GetMasteryLevelInfo(defList[index].Key, level);
            if (null == levelDesc)
            {
                gtLogger.LogError("debug", "QuestScreenUI.GetItemHeight - levelDesc is null (mastery = {0}, level = {1}).", defList[index].Key, level);
                return size;
            }
            var hideReward = mservice.MaxLevel(defList[index].Key, level);
            var comp = AchievementPrefab.GetComponent<AchievementItemUI>();
            if (null == comp)
            {
                gtLogger.LogError("debug", "QuestScreenUI.GetItemHeight - The AchievementItemUI script was not found on the achievement_item prefab.");
                return size;
            }

            size = comp.BasePlateSize;

            if (!String.IsNullOrEmpty(levelDesc.description))
            {
                // Use our width if we have it, otherwise the base plate width
                float width = comp.TextAreaWidth == 0.0f ? comp.BasePlateSize.x : comp.TextAreaWidth;
                // The text is measured with a width bound only, so GetPreferredHeight returns the
                // height after wrapping at that width.
                TextGenerationSettings descSettings = comp.AchievementDescription.GetGenerationSettings(new Vector2(width, 0.0f));

                float textHeight = comp.AchievementDescription.cachedTextGenerator.GetPreferredHeight(levelDesc.description, descSettings);
                size.y += textHeight;
            }

            if (hideReward)
            {
                size.y -= comp.RewardContainerHeight;
            }
        }

        return size;
    }

    /// <summary>
    /// Returning zero on the Quests tab leaves the mastery scroller empty.
    /// </summary>
    public int GetCount()
    {
        if (null != defList && Filter.Achievements == currentFilter)
        {
            return defList.Count;
        }
        return 0;
    }

    public string GetItemIdentifier(int index)
    {
        return MasteryItemIdentifier;
    }

    /// <summary>
    /// Fills a pooled achievement row for the mastery at index in defList. It uses the same
    /// level-plus-one lookup as GetItemSize and passes points, the max-level flag, the icon and the
    /// mastery's own callout state. It needs uiManager, which is set in Start, in Open for the
    /// open_mastery path, or in DeactivateCallouts.
    /// </summary>
    public void ConfigureItem(GameObject item, int index, bool isScrollSlowingDown)
    {
        var obj = item;
        if (null == defList || Filter.Achievements != currentFilter)
        {
            return;
        }
        if (index >= defList.Count)
        {
            gtLogger.LogError("debug", "QuestScreenUI.GetItem - the index is outside the range of defList (count = {0}, index = {1}).", defList.Count, index);
            return;
        }
        if (null == obj)
        {
            gtLogger.LogError("debug", "QuestScreenUI.GetItem - obj is null. Failed to GetPooledItem for {0}.", MasteryItemIdentifier);
            return;
        }
        var mservice = GameManager.Instance.GetGtComponent<MasteryManager>();
        if (null == mservice)
        {
            gtLogger.LogError("debug", "QuestScreenUI.GetItem - MasteryManager is null.");
            return;
        }
        var comp = obj.GetComponent<AchievementItemUI>();
        if (null == comp)
        {
            gtLogger.LogError("debug", "QuestScreenUI.GetItem - The AchievementItemUI script was not found on the achievement_item prefab.");
            return;
        }
        var currentLevel = mservice.GetMasteryLevel(defList[index].Key) + 1;
        var masterPoints = mservice.GetMasterPoints(defList[index].Key);
        var pastLast = mservice.MaxLevel(defList[index].Key, currentLevel);
        var levelDesc = mservice.GetMasteryLevelInfo(defList[index].Key, currentLevel);
        if (null == levelDesc)
        {
            gtLogger.LogError("debug", "QuestScreenUI.GetItem - levelDesc is null (mastery = {0}, level = {1}).", defList[index].Key, currentLevel);
            return;
        }
        var icon = mservice.GetMasterySprite(defList[index].Key, defList[index].Value);
        var showCallout = uiManager.IsCalloutVisible(defList[index].Key);
        comp.SetAchievementItem(defList[index].Value, defList[index].Key, masterPoints, pastLast, levelDesc, icon, showCallout);
    }

    protected override void Awake()
    {
        base.Awake();
        // The quest pool is created only when the prefab is assigned; RefreshQuestContainer uses
        // it without a check.
        if (QuestItemPrefab != null)
        {
            questItemObjectPool = new gtObjectPooler(1, QuestItemPrefab.gameObject, true, true);
        }
        else
        {
            gtLogger.LogError("debug", "QuestScreenUI.Awake - QuestItemPrefab on the goals prefab is null. Please attach it in the inspector.");
        }

        if (AchievementPrefab != null)
        {
            Dictionary<string, GameObject> pools = new Dictionary<string, GameObject>();
            pools[MasteryItemIdentifier] = AchievementPrefab.gameObject;
            if (null != masteryScroller)
            {
                masteryScroller.SetItemPools(pools);
            }
            else
            {
                gtLogger.LogError("debug", "QuestScreenUI.Awake - masteryScroller is null. Please attach it in the inspector.");
            }
        }
        else
        {
            gtLogger.LogError("debug", "AchievementPrefab on the goals prefab is null. Please attach it in the inspector.");
        }

        // The bottom HUD's OK button is set to close this screen the same way as the back button.
        BottomHUD.BottomHubButtonPressed btnCallback = new BottomHUD.BottomHubButtonPressed(OnBackButton);
        BottomHUD.UpdateOkButton(true, "OK", 0, 0, 0, null, btnCallback);
    }

    protected override void Start()
    {
        base.Start();
        // Quest starts rebuild the quest list. OnDestroy removes this handler.
        GameManager.Instance.GetGtComponent<QuestManager>().Data.OnQuestStart += QuestStarted;

        uiManager = GameManager.Instance.GetGtComponent<UIManager>();

        if (null != masteryCallout)
        {
            if (null != uiManager)
            {
                masteryCallout.SetActive(uiManager.IsCalloutVisible("mastery"));
            }
        }
        else
        {
            gtLogger.LogError("debug", "The masteryCallout on the goals prefab is null. Please attach it in the inspector.");
        }
    }

    /// <summary>
    /// The mastery tab callout is synced with UIManager every frame, so a change made elsewhere
    /// appears without a refresh.
    /// </summary>
    private void Update()
    {
        if (null != masteryCallout && null != uiManager)
        {
            masteryCallout.SetActive(uiManager.IsCalloutVisible("mastery"));
        }
    }

    void OnDestroy()
    {
        QuestManager qm = GameManager.Instance.GetGtComponent<QuestManager>();
        if (null != qm && null != qm.Data)
        {
            qm.Data.OnQuestStart -= QuestStarted;
        }
    }

    /// <summary>
    /// DeactivateCallouts runs before the filter changes, so leaving the Achievements tab still
    /// clears each mastery's callout.
    /// </summary>
    public void OnGoalsButton()
    {
        DeactivateCallouts();

        currentFilter = Filter.Quests;

        RefreshQuestContainer();
    }

    public void OnAchievementsButton()
    {
        currentFilter = Filter.Achievements;

        // Visiting the tab permanently hides the mastery callout, but only if it was showing.
        if (masteryCallout.activeSelf)
        {
            uiManager.EnableCalloutVisibility("mastery", false);
        }
        RefreshAchievementsContainer();
    }

    public override string ScreenName
    {
        get
        {
            return "Quest";
        }
    }

    public override void Open(pellaNo.UI.gtCanvas canvas, string overrideAnim = "")
    {
        base.Open(canvas, overrideAnim);

        if (GameManager.Instance.GetGtComponent<VariableTable>().GetValue("show_achievement_menu") == 0)
        {
            AchievementButton.SetActive(false);
        }
        // An "open_mastery" animation opens straight onto the Achievements tab and turns its
        // toggle on. uiManager is fetched here in case Start has not set it yet, since
        // ConfigureItem reads it.
        if (overrideAnim == "open_mastery")
        {
            if (null == uiManager)
            {
                uiManager = GameManager.Instance.GetGtComponent<UIManager>();
            }
            currentFilter = Filter.Achievements;
            RefreshAchievementsContainer();
            AchievementButton.GetComponent<gtToggle>().isOn = true;
        }
        else
        {
            currentFilter = Filter.Quests;
            RefreshQuestContainer();
        }
    }

    protected override void HandleUICloseEvent(string openingScreen = "")
    {
        // Only when the next screen is "Contacts" is the root canvas shutdown delayed.
        bool delayRootCanvas = !string.IsNullOrEmpty(openingScreen) && openingScreen == "Contacts";

        BottomHUD.UpdateOkButton(false);

        Shutdown(delayRootCanvas);
    }

    public override void AndroidClose()
    {
        OnBackButton();
    }

    /// <summary>
    /// Every parameter is ignored, and the base call always passes false for awardRewards with
    /// defaults for the rest.
    /// </summary>
    public override void OnBackButton(bool awardRewards = false, ScreenCallback postShutdown = null, ScreenCallback onCancelShutdown = null, string openingScreen = "")
    {
        BottomHUD.UpdateOkButton(false);

        DeactivateCallouts();

        base.OnBackButton(false);
    }

    private void QuestStarted(ActiveQuest quest)
    {
        RefreshQuestContainer();
    }

    /// <summary>
    /// Every row is deselected except the clicked one, and SetSelected(true) on it updates
    /// QuestManager.CurrentQuest. GetComponentsInChildren skips inactive objects, so hidden pooled
    /// rows are left alone.
    /// </summary>
    private void HandleQuestItemSelected(QuestItemUI item)
    {
        QuestItemUI[] items = QuestContainer.GetComponentsInChildren<QuestItemUI>();

        for (int i = 0; i < items.Length; i++)
        {
            items[i].SetSelected(items[i] == item);
        }
    }

    /// <summary>
    /// Both refresh methods call this, so rows of the other tab never stay visible.
    /// </summary>
    private void ClearQuestContainer()
    {
        for (int i = 0; i < QuestContainer.transform.childCount; i++)
        {
            QuestContainer.transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Both scrollers have to be assigned. goalScroller is activated before masteryScroller is
    /// checked. Each active quest takes a pooled row, and the selection callback is set again each
    /// time, because rows can be reused.
    /// </summary>
    private void RefreshQuestContainer()
    {
        if (null == goalScroller)
        {
            gtLogger.LogError("debug", "QuestScreenUI.RefreshQuestContainer - goalScroller is null. Please attach it in the inspector.");
            return;
        }
        goalScroller.gameObject.SetActive(true);
        if (null == masteryScroller)
        {
            gtLogger.LogError("debug", "QuestScreenUI.RefreshQuestContainer - masteryScroller is null. Please attach it in the inspector.");
            return;
        }
        masteryScroller.gameObject.SetActive(false);

        ClearQuestContainer();
        QuestManager qm = GameManager.Instance.GetGtComponent<QuestManager>();
        List<ActiveQuest> activeQuests = qm.Data.GetActiveQuests();

        for (int i = 0; i < activeQuests.Count; i++)
        {
            GameObject item = questItemObjectPool.GetPooledObject();
            if (item != null)
            {
                QuestItemUI questUI = item.GetComponent<QuestItemUI>();
                questUI.SetQuestItem(activeQuests[i], this);
                questUI.SetOnSelectCallback(HandleQuestItemSelected);
                item.SetActive(true);
                item.transform.SetParent(QuestContainer.transform);
                item.transform.localScale = Vector3.one;
            }
        }

        // NoGoalsText is shown only when there are no active quests, and the Achievements tab
        // always hides it.
        if (activeQuests.Count == 0)
        {
            NoGoalsText.gameObject.SetActive(true);
        }
        else
        {
            NoGoalsText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds defList in display order: started masteries, then unstarted ones, then completed
    /// ones. It then asks masteryScroller to rebuild, which pulls rows back through GetCount,
    /// GetItemSize and ConfigureItem.
    /// </summary>
    private void RefreshAchievementsContainer()
    {
        if (null == goalScroller)
        {
            gtLogger.LogError("debug", "QuestScreenUI.RefreshAchievementsContainer - goalScroller is null. Please attach it in the inspector.");
            return;
        }
        goalScroller.gameObject.SetActive(false);
        if (null == masteryScroller)
        {
            gtLogger.LogError("debug", "QuestScreenUI.RefreshAchievementsContainer - masteryScroller is null. Please attach it in the inspector.");
            return;
        }
        masteryScroller.gameObject.SetActive(true);

        NoGoalsText.gameObject.SetActive(false);
        ClearQuestContainer();

        defList = new List<KeyValuePair<string, MasteryManager.MasteryDef>>();
        var mservice = GameManager.Instance.GetGtComponent<MasteryManager>();
        Dictionary<string, MasteryManager.MasteryDef> masteries = mservice.Masteries;

        List<KeyValuePair<string, MasteryManager.MasteryDef>> started = new List<KeyValuePair<string, MasteryManager.MasteryDef>>();
        List<KeyValuePair<string, MasteryManager.MasteryDef>> completed = new List<KeyValuePair<string, MasteryManager.MasteryDef>>();

        // first split the masteries into completed or started
        List<KeyValuePair<string, MasteryManager.MasteryDef>> unstarted = new List<KeyValuePair<string, MasteryManager.MasteryDef>>();
        foreach (var each in masteries)
        {
            int level = mservice.GetMasteryLevel(each.Key);

            // A mastery counts as completed when its next level is already past the maximum.
            if (mservice.MaxLevel(each.Key, level + 1))
            {
                completed.Add(each);
            }
            else
            {
                int masterPoints = mservice.GetMasterPoints(each.Key);

                // Unstarted means level 0 with zero points; such masteries keep the dictionary's
                // enumeration order.
                if (level == 0 && masterPoints == 0)
                {
                    unstarted.Add(each);
                }
                else
                {
                    bool inserted = false;

                    // Insertion keeps started masteries sorted by level, highest first, then by
                    // points. An entry goes in before the first one that is strictly lower, so
                    // ties keep enumeration order. For example, A at level 2 with 10 points, then
                    // B at level 2 with 30 points, then C at level 1, are ordered B, A, C.
                    for (int i = 0; i < started.Count && !inserted; i++)
                    {
                        int insertLevel = mservice.GetMasteryLevel(started[i].Key);
                        int insertMasterPoints = mservice.GetMasterPoints(started[i].Key);

                        if (level > insertLevel || (level == insertLevel && masterPoints > insertMasterPoints))
                        {
                            started.Insert(i, each);
                            inserted = true;
                        }
                    }

                    if (!inserted)
                    {
                        started.Add(each);
                    }
                }
            }
        }

        foreach (var each in started)
        {
            defList.Add(each);
        }

        foreach (var each in unstarted)
        {
            defList.Add(each);
        }

        foreach (var each in completed)
        {
            defList.Add(each);
        }

        masteryScroller.RefreshContainer();
    }

    /// <summary>
    /// uiManager is fetched lazily, and nothing happens if it is unavailable. The tab callout is
    /// always hidden, but per-mastery callouts are hidden only while the Achievements tab is the
    /// current filter.
    /// </summary>
    private void DeactivateCallouts()
    {
        if (null == uiManager)
        {
            uiManager = GameManager.Instance.GetGtComponent<UIManager>();
        }
        if (null == uiManager)
        {
            return;
        }

        uiManager.EnableCalloutVisibility("mastery", false);

        if (Filter.Achievements == currentFilter)
        {
            var masteries = GameManager.Instance.GetGtComponent<MasteryManager>().Masteries;
            foreach (var each in masteries.Keys)
            {
                if (uiManager.IsCalloutVisible(each))
                {
                    uiManager.EnableCalloutVisibility(each, false);
                }
            }
        }
    }
}
