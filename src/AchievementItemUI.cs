/*
 * Fills one achievement row from mastery data: the name, a progress bar with a percent label, the
 * level description, one reward entry per reward of the current level, a mastery icon and a
 * callout flag. Awake builds the pool of reward items from RewardItemPrefab, so it must run before
 * SetAchievementItem. Each SetAchievementItem call first hides every child of RewardsContainer, so
 * pooled items from an earlier call are reused instead of piling up. The progress value comes from
 * the mastery manager by masteryId, not from the passed points.
 */
using UnityEngine;
using pellaNo.Manager;
using pellaNo.UI;

using MasteryDef =  MasteryManager.MasteryDef;
using MasteryLevel = MasteryManager.MasteryLevel;
public class AchievementItemUI: MonoBehaviour {

	private MasteryDef masteryDef; 

	public Vector2 BasePlateSize;
	public float TextAreaWidth;
	public float RewardContainerHeight;

	public gtUIText AchievementName;
	public gtImage ProgressBarFill;
	public gtUIText ProgressText;
	public gtUIText AchievementDescription;

	public GameObject RewardsContainer;
	public QuestRewardUI RewardPrefab;
	public RewardUIItem RewardItemPrefab;

	public gtImage MasteryIcon;

	[SerializeField] private GameObject callout;

	private gtObjectPooler rewardObjectPool;

	public void Awake() {
		rewardObjectPool = new gtObjectPooler(1, RewardItemPrefab.gameObject, true, true, false);
	}
	
	public void SetAchievementItem(MasteryDef def, string masteryId, int masteryPoints, bool atMaxLevel, MasteryLevel levDesc, Sprite masterySprite, bool calloutActive) {
		// Clear old rewards if any
		for (int i = 0; i < RewardsContainer.transform.childCount; ++i) {
			RewardsContainer.transform.GetChild(i).gameObject.SetActive(false);
		}

		AchievementName.SetText(def.name);
		float progress = GameManager.Instance.GetGtComponent<MasteryManager>().GetLevelPercent(masteryId);
		ProgressBarFill.fillAmount = progress;

		// A level percent of 1 or more shows "Max"; anything lower is truncated, so 0.997 shows as
		// 99%, not 100%.
		if (progress >= 1f) {
			ProgressText.SetText("Max");
		} else {
			ProgressText.SetText(((int)(progress * 100f)).ToString() + "%");
		}

		AchievementDescription.SetText(levDesc.description);
		// At max level no reward items are added, so the container keeps every child hidden.
		if(!atMaxLevel) {
			for( int i = 0; i < levDesc.rewards.Count; i++ ) {
				GameObject obj = rewardObjectPool.GetPooledObject();
				// A null pooled object skips that reward. The scale reset is needed because
				// SetParent keeps the world scale by default, which can leave the item with a
				// non-unit local scale.
				if( obj != null ) {
					RewardUIItem item = obj.GetComponent<RewardUIItem>();
					if( item != null ) {
						item.SetRewardIcon(levDesc.rewards[i].Name, false);
						item.RewardText = string.Format("+{0}", levDesc.rewards[i].Amount);
					}
					obj.SetActive(true);
					obj.transform.SetParent( RewardsContainer.transform );
					obj.transform.localScale = Vector3.one;
				}
			}
		}

		// Set mastery type icon
		if (masterySprite != null) {
			// A null sprite leaves the icon from the previous call in place.
			MasteryIcon.sprite = masterySprite;
		}

		callout.SetActive(calloutActive);

	}
}
