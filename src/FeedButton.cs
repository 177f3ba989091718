/*
 * Refines the hub button callout for the feed: it picks between a numbered badge for new friend
 * posts and a plain badge, and refreshes the choice each time the callout is shown.
 */
using UnityEngine;
using pellaNo.UI;

public class FeedButton : BottomHUDButton
{
    public override void ShowCallout()
    {
        // The base call handles the outer callout and its stored visibility flag, so this method
        // only picks the inner badge.
        base.ShowCallout();

        if (!counterCallout || !normalCallout || !counterText)
        {
            gtLogger.LogError("feed button", "Missing reference for counterCallout/normalCallout/counterText!");
            return;
        }

        SocialNetwork socialNetwork = GameManager.Instance.GetGtComponent<SocialNetwork>();

        int numFriendUploads = socialNetwork.NumNewFriendPosts;
        // Exactly one badge ends up active. With 12 friend posts and no news, the counter shows
        // "9+" in the 10-plus font size. Any news item selects the plain badge instead.
        counterCallout.SetActive(numFriendUploads > 0 && socialNetwork.NumNewNewsItems == 0);
        normalCallout.SetActive(numFriendUploads == 0 || socialNetwork.NumNewNewsItems > 0);

        if (numFriendUploads > 9)
        {
            counterText.fontSize = calloutFontSize10Plus;
            counterText.SetText("9+");
        }
        else
        {
            counterText.fontSize = calloutFontSize1To9;
            counterText.SetText(numFriendUploads.ToString());
        }
    }

    #region Inspector Variables
    [SerializeField]
    private GameObject counterCallout = null;

    [SerializeField]
    private GameObject normalCallout = null;

    [SerializeField]
    private gtUIText counterText = null;

    [SerializeField]
    private int calloutFontSize1To9 = 30;

    [SerializeField]
    private int calloutFontSize10Plus = 25;
    #endregion
}
