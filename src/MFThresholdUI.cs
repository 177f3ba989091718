/*
 * Shared base for reward-threshold row components that sit alongside an MFBaseUI on the same
 * object. Subclasses call InitCommon to show their rewards and collect button.
 * DisableOtherComponentObjects hides the collect button and background of every sibling threshold
 * component, so only the caller's stay visible.
 */
using UnityEngine;
using pellaNo.UI;

public abstract class MFThresholdUI : MonoBehaviour 
{
	[SerializeField] private GameObject collectButton;
	
	[SerializeField] private gtUIText cashRewardText;
	[SerializeField] private gtUIText gemsRewardText;
	[SerializeField] private gtUIText energyRewardText;
	[SerializeField] private GameObject cashRewardObj;
	[SerializeField] private GameObject gemsRewardObj;
	[SerializeField] private GameObject energyRewardObj;
	[SerializeField] private GameObject background;

    private MFThresholdUI[] thresholdComponents = null;

    public MFBaseUI Base { get; private set; }

	protected bool IsEnabled { get; private set; }
	
	private void Awake()
	{
		Base = GetComponent<MFBaseUI>();
        // The array includes this component itself, and DisableOtherComponentObjects skips it by
        // reference. Awake must run before that call, since the array starts null.
        thresholdComponents = GetComponents<MFThresholdUI>();
    }
	
	public void DisableOtherComponentObjects()
	{
		for (int i = 0; i < thresholdComponents.Length; ++i)
		{
			if (thresholdComponents[i] != this)
			{
				thresholdComponents[i].DisableComponentObjects();
			}
		}
	}
	
	public abstract void OnCollectButton();

	public virtual void DisableComponentObjects()
	{
		IsEnabled = false;
		collectButton.SetActive(false);
		background.SetActive(false);
	}
	
	protected void InitCommon(bool showCollectButton, int energyReward, int cashReward, int gemsReward)
	{
		IsEnabled = true;
		// Each reward row shows only for a positive amount, but its text is still set: a cash
		// reward of 0 writes "+0" into a hidden row.
		cashRewardObj.SetActive (cashReward > 0);
		gemsRewardObj.SetActive (gemsReward > 0);
		energyRewardObj.SetActive (energyReward > 0);
		
		cashRewardText.text = '+' + cashReward.ToString();
		gemsRewardText.text = '+' + gemsReward.ToString();
		energyRewardText.text = '+' + energyReward.ToString();
		collectButton.SetActive(showCollectButton);
		background.SetActive(true);
	}
}
