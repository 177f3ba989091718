using UnityEngine;

using pellaNo.Manager;
using pellaNo.UI;

/// <summary>
/// ###Doc
/// This is the  mastery notification. It creates the gui object that controls 
///####Prefabs
/// Each becomes a shelf for the lists
/// mastery_notification: the gui faceplate for the mastery notification. contains generated text
///####SERIALIZED FIELDS
///progressBar - Type: gtImage : progress bar on the backface of the notification. Goes from 0-1 and is filled
///progressText - Type: gtUIText : the progress % of the mastery level displayed on the notification 
///achievementText - Type: gtUIText : the text representing the actual accomplishment that the user has made
///masteryIcon - Type: gtImage : the icon pic for the mastery category
/// </summary>

public class MasteryNotification : MonoBehaviour 
{

    #region Serialized Fields

    [SerializeField]
    private gtImage progressBar;
    [SerializeField]
    private gtUIText progressText;

    [SerializeField]
    private gtUIText achievementText;

    [SerializeField]
    private gtImage masteryIcon;

    #endregion

    #region Property Redirectors
    public string AchievementText
    {
        get
        {
            return achievementText.text;
        }
    }

    #endregion

    /// <summary>
    /// progress is expected in the range 0 to 1. For example, 0.456 shows "45%", because the value
    /// is truncated.
    /// </summary>
    public void Init(string achievementText, float progress, Sprite icon)
    {
        this.achievementText.text = achievementText;
        // The percentage is truncated, not rounded.
        progressText.text = ((int)(progress * 100)).ToString() + "%";
        progressBar.fillAmount = progress;
        if (icon != null)
        {
            masteryIcon.sprite = icon;
        }
    }

    public void Init(string achievementText, float current, float target, Sprite icon)
    {
        this.achievementText.text = achievementText;
        progressText.text = ((int)current) + "/" + ((int)target);
        // If target is 0, this divides by zero and gives Infinity or NaN.
        progressBar.fillAmount = current / target;
        if (icon != null)
        {
            masteryIcon.sprite = icon;
        }
    }

    public void CloseNotification()
    {
        // Removes only the tray entry whose object is this notification.
        GameManager.Instance.GetGtComponent<NotificationTray>().RemoveItems("MasteryProgress",
            mastNotif => mastNotif == gameObject);
    }
}
