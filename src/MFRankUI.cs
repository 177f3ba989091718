using UnityEngine;

/// <summary>
/// A threshold row for a rank reward. Init runs the shared setup, stores the rank and shows the
/// rank panel. When the row is enabled, collecting reports that rank to the screen and requests a
/// save, and DisableComponentObjects also hides the panel.
/// </summary>
public class MFRankUI : MFThresholdUI
{
    #region Serialized Fields

    [SerializeField]
    private GameObject rankPanel;

    #endregion

    private int rank;

    public override void DisableComponentObjects()
    {
        base.DisableComponentObjects();

        rankPanel.SetActive(false);
    }

    public void Init(int rank, bool showCollectButton, int energyReward, int cashReward, int gemsReward)
    {
        InitCommon(showCollectButton, energyReward, cashReward, gemsReward);

        this.rank = rank;
        rankPanel.SetActive(true);
    }

	public override void OnCollectButton()
    {
        if (IsEnabled)
        {
            Base.MostFollowedScreen.RankCollected(rank);
			GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave(true, false, false);
        }
    }
}
