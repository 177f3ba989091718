/*
 * Shows a queue of short follower messages that slide down, wait and slide up: rank thresholds,
 * club thresholds, and passing or being passed by other characters. QueuePopIn adds an entry under
 * AddPopIn's ordering and size rules and tries to show it. ShowNextPopIn takes the head of the
 * queue, builds its text and marker, and triggers SlideDown. OnSlideDownComplete starts the
 * dismiss timer that Update counts down, Dismiss triggers SlideUp, and OnSlideUpComplete shows the
 * next entry. Rank-change entries are throttled by a cooldown and are left out of saved state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script handles the logic for populating and showing/hiding the
/// follower pop-ins that surface whenever the player passes a new one.
/// </summary>
public class FollowersPopIn : MonoBehaviour, IPersistentUI
{
    public enum PopInType
    {
        RankThreshold,
        ClubThreshold,
        RankChange
    }

    /// <summary>
    /// One queued message. For ClubThreshold the extra data is the club name shown; for a
    /// single-step RankChange it is the other character's name.
    /// </summary>
    public struct PopInData
    {
        public PopInType popInType;
        public int oldRank;
        public int newRank;
        public string additionalData;

        public PopInData(PopInType type, int oldRank, int newRank, string additionalData)
        {
            this.popInType = type;
            this.oldRank = oldRank;
            this.newRank = newRank;
            this.additionalData = additionalData;
        }

        /// <summary>
        /// Rebuilds an entry from a ToDict dictionary; each missing key is logged and its default
        /// from the chained constructor is kept. The type is stored as the enum name, which
        /// Enum.Parse turns back.
        /// </summary>
        public PopInData(Dictionary<string, object> data)
            : this(PopInType.RankChange, 0, 0, null)
        {
            object value = null;
            if (data.TryGetValue(PopInTypeKey, out value))
            {
                popInType = (PopInType)Enum.Parse(typeof(PopInType), value as string);
            }
            else
            {
                gtLogger.LogError(FollowersPopIn.LogCategory, "Data does not contain key {0}", FollowersPopIn.PopInTypeKey);
            }

            if (data.TryGetValue(PopInOldRankKey, out value))
            {
                oldRank = Convert.ToInt32(value);
            }
            else
            {
                gtLogger.LogError(FollowersPopIn.LogCategory, "Data does not contain key {0}", FollowersPopIn.PopInOldRankKey);
            }
            if (data.TryGetValue(PopInNewRankKey, out value))
            {
                newRank = Convert.ToInt32(value);
            }
            else
            {
                gtLogger.LogError(FollowersPopIn.LogCategory, "Data does not contain key {0}", FollowersPopIn.PopInNewRankKey);
            }

            if(data.TryGetValue(PopInAddDataKey, out value))
            {
                additionalData = value as string;
            }
            else
            {
                gtLogger.LogError(FollowersPopIn.LogCategory, "Data does not contain key {0}", FollowersPopIn.PopInAddDataKey);
            }
        }

        public Dictionary<string, object> ToDict()
        {
            var dict = new Dictionary<string, object>();

            dict.Add(PopInTypeKey, popInType.ToString());
            dict.Add(PopInOldRankKey, oldRank);
            dict.Add(PopInNewRankKey, newRank);
            dict.Add(PopInAddDataKey, additionalData);

            return dict;
        }
    }
    /// <summary>
    /// Queue capacity; a rank-change add that reaches it starts the cooldown.
    /// </summary>
    const int MaxQueueSize = 2;
    const float SecondsToDismissShort = 5.0f;
    const float SecondsToDismissLong = 60.0f;
    const float CooldownSeconds = 30.0f;

    const string LogCategory = "followers_pop-in";

    const string RankThresholdTextFormat = "#{0} on the Most Followed list!";
    const string ClubReachedTextFormat = "Reached the {0}!";
    const string PassedSingleCharTextFormat = "Passed {0}!";
    const string PassedMultiCharTextFormat = "Passed {0} people!";
    const string PassedBySingleCharTextFormat = "{0} passed you!";
    const string PassedByMultiCharTextFormat = "{0} people passed you!";

    const string PopInTypeKey = "popInType";
    const string PopInOldRankKey = "oldRank";
    const string PopInNewRankKey = "newRank";
    const string PopInAddDataKey = "additionalData";

    [SerializeField] private Animator anim;
    [SerializeField] private Text popInText;

    /// <summary>
    /// The head of the list is shown next.
    /// </summary>
    private List<PopInData> popInQueue = new List<PopInData>(MaxQueueSize);

    // keep this around for save data
    private PopInData currentlyShownData = new PopInData(PopInType.RankChange, 0, 0, null);

    [SerializeField] private GameObject[] rankMovementMarkers;
    
    /// <summary>
    /// Seconds until automatic dismissal; zero or less means no timer is running.
    /// </summary>
    float dismissTimeLeft;

    /// <summary>
    /// Non-null while the cooldown runs, and rank-change entries are dropped for that time.
    /// </summary>
    Coroutine cooldown;
    bool isShowingPopIn;

    void Start()
    {
        // Shows anything already queued at startup, such as entries restored by LoadState.
        ShowNextPopIn();
    }

    void Update()
    {
        if (dismissTimeLeft <= 0f)
        {
            return;
        }

        dismissTimeLeft -= Time.deltaTime;

        if (dismissTimeLeft <= 0f)
        {
            Dismiss();
        }
    }

    public bool IsShowingPopin
    {
        get { return isShowingPopIn; }
    }

    public PopInData CurrentlyShownData
    {
        get { return currentlyShownData; }
    }

    public void QueuePopIn(PopInType type, int oldRank, int newRank, string additionalData)
    {
        // cooldown prevents spamming of the queue
        if (cooldown != null && type == PopInType.RankChange)
        {
            return;
        }

        AddPopIn(new PopInData(type, oldRank, newRank, additionalData));

        ShowNextPopIn();
    }

    public void Dismiss()
    {
        // Returns early when nothing is showing, so a second call does not retrigger SlideUp.
        if (!isShowingPopIn)
        {
            return;
        }
        anim.SetTrigger("SlideUp");
        dismissTimeLeft = 0.0f;
        isShowingPopIn = false;
    }

    public void ClearQueue()
    {
        popInQueue.Clear();
    }

    public void LoadState(object data)
    {
        var list = data as List<object>;
        if (list == null)
        {
            return;
        }

        // Entries go through AddPopIn, so its size, ordering and cooldown rules apply to restored
        // items too.
        for (int i = 0; i < list.Count; ++i)
        {
            AddPopIn(new PopInData(list[i] as Dictionary<string, object>));
        }
    }

    public object SaveState()
    {
        List<object> list = null;

        // A non-rank-change entry on screen is saved first so it is restored ahead of the queued
        // ones; the method returns null when there is nothing to save.
        if (isShowingPopIn && currentlyShownData.popInType != PopInType.RankChange)
        {
            if (list == null)
            {
                list = new List<object>();
            }
            list.Add(currentlyShownData.ToDict());
        }

        // We handle rank change types separately
        var popinData = popInQueue.FindAll(queuedData => queuedData.popInType != PopInType.RankChange);
        if (popinData.Count > 0)
        {
            if (list == null)
            {
                list = new List<object>(popinData.Count);
            }

            for (int i = 0; i < popinData.Count; ++i)
            {
                list.Add(popinData[i].ToDict());
            }
        }

        return list;
    }

    public string SaveKey { get { return "FollowersPopIn"; } }

    public void OnSlideUpComplete()
    {
        ShowNextPopIn();
    }

    public void OnSlideDownComplete()
    {
        // Rank changes stay up for 5 seconds and threshold messages for 60, unless Dismiss is
        // called sooner.
        dismissTimeLeft = currentlyShownData.popInType == PopInType.RankChange ? SecondsToDismissShort : SecondsToDismissLong;
    }

    private void ShowNextPopIn()
    {
        // One entry shows at a time; the next is taken after the current one slides up.
        if (isShowingPopIn || popInQueue.Count == 0)
        {
            return;
        }

        currentlyShownData = popInQueue[0];
        popInQueue.RemoveAt(0);

        // Int CompareTo gives -1, 0 or 1, so this yields marker index 0, 1 or 2. Example: oldRank
        // 5 and newRank 3 give 2, and equal ranks give 1.
        int rankChange = currentlyShownData.oldRank.CompareTo(currentlyShownData.newRank) + 1;
        if (currentlyShownData.popInType == PopInType.RankThreshold)
        {
            // Ranks are zero-based here, so newRank 0 reads as #1.
            popInText.text = string.Format(RankThresholdTextFormat, currentlyShownData.newRank + 1);
        }
        else
        {
            int rankDiff = currentlyShownData.oldRank - currentlyShownData.newRank;
            int passAmount = Mathf.Abs(rankDiff);
            // A positive difference means the player moved to a smaller rank number and passed
            // others; otherwise the player was passed. Example: oldRank 7 and newRank 4 give 3 and
            // the text "Passed 3 people!".
            float passSign = Mathf.Sign(rankDiff);
            if (currentlyShownData.popInType == PopInType.ClubThreshold)
            {
                popInText.text = string.Format(ClubReachedTextFormat, currentlyShownData.additionalData);
            }
            else if (passAmount == 1)
            {
                popInText.text = string.Format(passSign > 0f ? PassedSingleCharTextFormat : PassedBySingleCharTextFormat, currentlyShownData.additionalData);
            }
            else
            {
                popInText.text = string.Format(passSign > 0f ? PassedMultiCharTextFormat : PassedByMultiCharTextFormat, passAmount);
            }
        }
        var audio = GameManager.Instance.GetGtComponent<AudioManager>();
        if (audio != null)
        {
            audio.PlaySoundById("follower_milestone");
        }

        EnableRankMovementMarker(rankChange);

        isShowingPopIn = true;
        anim.SetTrigger("SlideDown");
    }

    private void AddPopIn(PopInData data)
    {
        // Threshold entries make room: when the queue holds exactly two entries, the one at index
        // 1 is removed.
        if (data.popInType != PopInType.RankChange)
        {
            // A PopInType.RankThreshold or PopInType.ClubThreshold can bump a PopInType.RankChange if we're full
            if (popInQueue.Count == MaxQueueSize)
            {
                popInQueue.RemoveAt(1);
            }

            // ClubThreshold PopIn displays before RankThreshold if there's a tie
            int insertIndex = 0;
            if (data.popInType == PopInType.ClubThreshold)
            {
                // A club entry goes just after the last rank-threshold entry, or to the front if
                // there is none; a rank-threshold entry goes to the front. Example: a full queue
                // of [RankThreshold, RankChange] drops the rank change, and the club entry then
                // lands at index 1.
                insertIndex = popInQueue.FindLastIndex(queuedData => queuedData.popInType == PopInType.RankThreshold) + 1;
            }

            // An index at or past capacity drops the entry.
            if (insertIndex < MaxQueueSize)
            {
                popInQueue.Insert(insertIndex, data);
            }
        }
        //PopInType.RankChange
        else if (cooldown == null) // Don't add to queue if we're cooling down
        {
            popInQueue.Add(data);

            // When a rank-change add brings the queue to capacity, a 30-second cooldown starts;
            // during it, further rank changes are ignored here and in QueuePopIn.
            if (popInQueue.Count == MaxQueueSize)
            {
                cooldown = StartCoroutine(CooldownCoroutine());
            }
        }
    }

    private void EnableRankMovementMarker(int index)
    {
        for (int i = 0; i < rankMovementMarkers.Length; ++i)
        {
            // Only the marker at the given index is active; an index outside the array hides them
            // all.
            rankMovementMarkers[i].SetActive(i == index);
        }
    }

    private IEnumerator CooldownCoroutine()
    {
        yield return new WaitForSeconds(CooldownSeconds);

        // Clearing the handle lets rank changes into the queue again.
        cooldown = null;
    }
}
