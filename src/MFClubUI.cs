using UnityEngine;

/// <summary>
/// A threshold row for a club reward. Init runs the shared setup, stores the club index and shows
/// the icon container. When the row is enabled, collecting reports that index to the screen and
/// requests a save, and DisableComponentObjects also hides the icon.
/// </summary>
public class MFClubUI : MFThresholdUI
{
    #region Serialized Fields

    [SerializeField]
    private GameObject clubIconContainer;

    #endregion

    private int clubIndex;

    public override void DisableComponentObjects()
    {
        base.DisableComponentObjects();

        clubIconContainer.SetActive(false);
    }

    public void Init(int clubIndex, bool showCollectButton, int energyReward, int cashReward, int gemsReward)
    {
        InitCommon(showCollectButton, energyReward, cashReward, gemsReward);

        this.clubIndex = clubIndex;
        clubIconContainer.SetActive(true);
    }

	public override void OnCollectButton()
    {
        if (IsEnabled)
        {
            Base.MostFollowedScreen.ClubCollected(clubIndex);
			GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave(true, false, false);
        }
    }
}
