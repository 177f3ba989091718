/*
 * Holds the parts shared by every most-followed list row: the owning screen, the row's list index,
 * a club icon, a title and a rank number. Init fills all of them at once, and OnEnable shows the
 * title again each time the row is enabled.
 */
using UnityEngine;
using pellaNo.UI;

/// <summary>
/// The MostFollowedScreen and ListIndex properties are only set through Init, so they are null and
/// 0 until it runs.
/// </summary>
public class MFBaseUI : MonoBehaviour
{
    public MostFollowedScreen MostFollowedScreen { get; private set; }
    public GameObject Title { get { return title.gameObject; } }
    public int ListIndex { get; private set; }

    #region Serialized Fields

    [SerializeField]
    private gtImage clubIcon;
    [SerializeField]
    private gtUIText title;
    [SerializeField]
    private gtUIText rank;

    #endregion

    void OnEnable()
    {
        title.gameObject.SetActive(true);
    }

    public void Init(MostFollowedScreen mostFollowedScreen, Sprite clubSprite, string titleString, int listIndex, int rank)
    {
        MostFollowedScreen = mostFollowedScreen;
        clubIcon.sprite = clubSprite;
        title.text = titleString;
        ListIndex = listIndex;
        this.rank.text = rank.ToString();  
    }
}
