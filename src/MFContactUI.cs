using UnityEngine;
using pellaNo.UI;

/// <summary>
/// A most-followed row for one contact. Awake takes the MFBaseUI on the same object, so that
/// component must be present before Init runs. Init fills the follower count and colours the row by
/// whether the id is the local player's. Pressing the row reports its list index, id and select
/// circle to the screen.
/// </summary>
public class MFContactUI : MonoBehaviour
{
    public string FriendId { get; private set; }
    public MFBaseUI Base { get; private set; }

    #region Serialized Fields

    [SerializeField]
    private gtUIText followersText;
    [SerializeField]
    private GameObject followers;
    [SerializeField]
    private GameObject positionIncrease;
    [SerializeField]
    private GameObject positionDecrease;
    [SerializeField]
    private GameObject positionNeutral;
    [SerializeField]
    private GameObject selectCircle;
    [SerializeField]
    private gtButton button;

    [SerializeField]
    public GameObject contactBacking;
    [SerializeField]
    private GameObject playerBacking;

    [SerializeField]
    private GameObject contentBody;
    [SerializeField]
    private GameObject rankPanel;
    [SerializeField]
    private GameObject iconPanel;

    #endregion

    /// <summary>
    /// The player row uses white text and a black select circle, and other rows use the reverse.
    /// </summary>
    private readonly Color TextColorPlayer = Color.white;
    private readonly Color TextColorOther = Color.black;

    private readonly Color SelectCircleColorPlayer = Color.black;
    private readonly Color SelectCircleColorOther = Color.white;

    void Awake()
    {
        Base = GetComponent<MFBaseUI>();
    }

    public void Init(double followers, string friendId)
    {
        // Formatted with group separators and no decimals; in a culture using commas, 1234567.8
        // shows as 1,234,568.
        followersText.text = followers.ToString("N0");
        FriendId = friendId;
        this.followers.gameObject.SetActive(true);
        button.enabled = true;

        bool isPlayer = friendId == GameManager.Instance.GetGtComponent<Player>().PlayerId;

        playerBacking.SetActive(isPlayer);
        contactBacking.SetActive(!isPlayer);
        followersText.color = isPlayer ? TextColorPlayer : TextColorOther;
        Base.Title.GetComponent<gtUIText>().color = isPlayer ? TextColorPlayer : TextColorOther;
        selectCircle.GetComponent<gtImage>().color = isPlayer ? SelectCircleColorPlayer : SelectCircleColorOther;

        
        contentBody.SetActive(true);
        iconPanel.SetActive(true);
        rankPanel.SetActive(true);
    }

    /// <summary>
    /// Shows exactly one of the three position icons; any other value leaves the icons as they
    /// were.
    /// </summary>
    public void SetPositionChange(FameLeaderboard.PositionChange positionChange)
    {
        switch (positionChange)
        {
            case FameLeaderboard.PositionChange.Increase:
                {
                    EnablePositionIcon(positionIncrease);
                }
                break;
            case FameLeaderboard.PositionChange.Decrease:
                {
                    EnablePositionIcon(positionDecrease);
                }
                break;
            case FameLeaderboard.PositionChange.Neutral:
                {
                    EnablePositionIcon(positionNeutral);
                }
                break;
        }
    }

    public void OnPressed()
    {
        // The screen is told first, with this row's select circle, and the circle is shown
        // afterwards.
        Base.MostFollowedScreen.MFItemSelected(Base.ListIndex, FriendId, selectCircle);
        selectCircle.SetActive(true);
    }

    /// <summary>
    /// Returns the circle so the caller can keep hold of it.
    /// </summary>
    public GameObject SetSelected(bool selected)
    {
        selectCircle.SetActive(selected);
        return selectCircle;
    }

    private void EnablePositionIcon(GameObject positionIcon)
    {
        positionIncrease.SetActive(false);
        positionDecrease.SetActive(false);
        positionNeutral.SetActive(false);
        positionIcon.SetActive(true);
    }
}
