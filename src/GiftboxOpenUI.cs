using UnityEngine;
using System.Collections;
using pellaNo.UI;
using pellaNo;
using UnityEngine.UI;

/// <summary>
/// Overlay that plays the opening of the chosen box, animates the sticker meter, grants the item,
/// and hands control back through its callback.
/// </summary>
public class GiftboxOpenUI : MonoBehaviour
{
	const string introTrigger = "Intro";
	const string outroTrigger = "Outro";
	const string meterIncreaseTrigger = "Increase";

	[SerializeField]
	private gtImage blackFade;
	[SerializeField]
	private float fadeDuration = 0.67f;
	[SerializeField]
	private GiftItemOpen giftItem;
	[SerializeField]
	private Animator rewardMeterAnim;
	[SerializeField]
	private gtUIText rewardProgress;
	[SerializeField]
	private CustItemIcon rewardItem;
	[SerializeField]
	private gtImage rewardFill;
	[SerializeField]
	private gtImage rewardSticker;
	[SerializeField]
	private gtImage nextIcon;
	[SerializeField]
	private Animator textCounterAnim;
	[SerializeField]
	private gtUIText progressRemaining;
	[SerializeField]
	private gtImage stickerIcon;

	private GachaManager gachaManager;
	private UIManager uiManager;
	private GiftSelectScreen giftSelectScreen;

	private GachaDataManager.GiftboxItem giftboxItem;
	private GachaDataManager.GiftboxItem nextItem;
	private int progressionRemainder;

	// Callbacks
	public delegate void GiftCollected();
	/// <summary>
	/// Starts as a no-op so CollectGift is safe before Init has run.
	/// </summary>
	private GiftCollected GiftCollectedCallback = () =>{};
	// Callback for animations
	private delegate void AnimationComplete();

	private void Start()
	{
		// Start runs after Init has stored giftboxItem, so the open animation uses the chosen
		// item.
		gtTweener.AddTween(blackFade, fadeDuration, gtTweener.ProgressStyle.Linear, false).TweenAlpha(0.8f);
		giftItem.OpenGiftbox(giftboxItem.Fanfare, OnGiftboxOpened);
	}

	public void Init(GachaDataManager.GiftboxItem giftboxItem, Sprite stickerSprite, GachaManager gachaManager,
		GiftCollected callback, GiftSelectScreen giftSelectScreen)
	{
		this.giftboxItem = giftboxItem;
		this.gachaManager = gachaManager;
		uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		GiftCollectedCallback = callback;
		this.giftSelectScreen = giftSelectScreen;
		
		giftItem.Init(gachaManager.Data.Giftboxes[giftboxItem.GiftboxId].GiftboxIcon, null, 0);
		giftItem.DisplayGift(giftboxItem, stickerSprite, false);
		
		rewardMeterAnim.gameObject.SetActive(false);
		textCounterAnim.gameObject.SetActive(false);

		//Sticker icon
		if (giftboxItem.ItemType == GachaDataManager.ItemType.Sticker)
		{
			// nextItem is only set for stickers; for any other item it keeps its previous value.
			nextItem = gachaManager.GetNextItem(giftboxItem.GiftboxId);
		}

		if (nextItem != null)
		{
			if (stickerSprite != null)
				rewardSticker.sprite = stickerSprite;
			rewardFill.markerAlpha = true;
			GachaManager.SetGiftboxIcon(rewardItem, nextItem.ItemId, nextItem.ItemIcon);
			if(stickerSprite != null)
				stickerIcon.sprite = stickerSprite;
		}

		gameObject.SetActive(true);
		BottomHUD bottomHUD = uiManager.GetUIObjectComponent<BottomHUD>();
		bottomHUD.GetComponent<gtCanvas>().IgnoreExclusiveTouch = false;
	}
	
	private void OnGiftboxOpened()
	{
		// Update the meter if this item progressed something
		if (nextItem != null && giftboxItem.ItemType == GachaDataManager.ItemType.Sticker && giftboxItem.Quantity > 0)
		{
			int initialProgress = gachaManager.CurrentGiftboxProgress[giftboxItem.GiftboxId].Progress;

			rewardProgress.text = initialProgress + " / " + nextItem.Threshold;
			// The fill is a 0 to 1 fraction; for example 3 of a threshold of 10 gives 0.3.
			rewardFill.fillAmount = initialProgress / (float)nextItem.Threshold;

			rewardMeterAnim.gameObject.SetActive(true);
			rewardMeterAnim.SetTrigger(introTrigger);
			StartCoroutine(WaitForAnimationComplete(rewardMeterAnim, "ambient", OnRewardCompleted));
		}
		// Give the user whatever this is so it's always triggered if this is the ded of the line
		else
		{
			// Give the user whatever this is ded of the line
			gachaManager.ProgressGift(giftboxItem, 0, null);

			BottomHUD bottomHUD = uiManager.GetUIObjectComponent<BottomHUD>();
			bottomHUD.GetComponent<gtCanvas>().IgnoreExclusiveTouch = true;

			// When the giftbox has nothing left, collecting closes the whole select screen instead
			// of returning to it.
			if (!gachaManager.IsGiftboxComplete(giftboxItem.GiftboxId))
			{
				BottomHUD.BottomHubButtonPressed del = CollectGift;
				BottomHUD.UpdateOkButton(true, "Collect", 0, 0, 0, null, del);	
			}
			else
			{
				BottomHUD.BottomHubButtonPressed del = GTFO;
				BottomHUD.UpdateOkButton(true, "Collect", 0, 0, 0, null, del);
			}
		}
	}

	private void OnRewardCompleted()
	{
		int initialProgress = gachaManager.CurrentGiftboxProgress[giftboxItem.GiftboxId].Progress;
		// For example progress 8 plus 4 stickers against a threshold of 10 gives a remainder of 2,
		// so the bar stops at 10 and the extra 2 carry into the next goal.
		int finalProgress = initialProgress + giftboxItem.Quantity;

		// If the final progress is greater than the threshold, we can proceed to win the current item then start
		// collecting the next item and use the overflow
		progressionRemainder = finalProgress - nextItem.Threshold;

		int progressionBreakpoint = finalProgress;
		// A remainder below zero means the goal is not reached, and the bar only tweens up to the
		// new total.
		if (progressionRemainder >= 0)
			progressionBreakpoint = nextItem.Threshold;

		// Reset the scale and play the meter increase animation
		rewardMeterAnim.SetTrigger(meterIncreaseTrigger);
		StartCoroutine(TweenProgressBar(initialProgress, progressionBreakpoint,
			nextItem.Threshold, 5.0f, OnItemWon));
	}

	private void OnItemWon()
	{
		// Collect the item if it exists and is not complete
		// After this call if this item was already complete, force another giftbox to be given since this giftbox
		// would be able to be reward to the user multiple times
		if (progressionRemainder >= 0)
		{
			// Give the user the current giftbox item that they've finished
			gachaManager.ProgressGift(giftboxItem, 0, OnItemCollected);
		}
		else
		{
			// This giftbox item has not completed the current item, don't show the collection UI
			gachaManager.ProgressGift(giftboxItem, 0, null);

			OnProgressionFinished();
		}
	}

	// This is called after the alert that an item has been won has been displayed. In here we'll start the collection of the
	// next item if there is any extra progress from adding a giftbox item that needs to be added to the progression bar for
	// the next goal
	private void OnItemCollected()
	{
		// The carried progress starts from the old threshold value, not from zero.
		int initialProgress = nextItem.Threshold;
		nextItem = gachaManager.GetNextItem(giftboxItem.GiftboxId);

		if (nextItem != null)
		{
			nextItem = gachaManager.GetNextItem(giftboxItem.GiftboxId);

			// Play the meter animation again
			rewardMeterAnim.SetTrigger(meterIncreaseTrigger);

			// Keep going to the next item
			StartCoroutine(TweenProgressBar(initialProgress, initialProgress + progressionRemainder,
				nextItem.Threshold, 5.0f, OnProgressionFinished));
			GachaManager.SetGiftboxIcon(rewardItem, nextItem.ItemId, nextItem.ItemIcon);
		}
		else
		{
			// There's no rewards left, collect the gift and exit
			GTFO(false);
		}
	}

	private void OnProgressionFinished()
	{
		int remainingItems = nextItem.Threshold - gachaManager.CurrentGiftboxProgress[giftboxItem.GiftboxId].Progress;
		// The countdown appears only when five or fewer are left to reach the next goal.
		if (remainingItems <= 5)
		{
			progressRemaining.text = remainingItems.ToString();

			textCounterAnim.gameObject.SetActive(true);
			textCounterAnim.SetTrigger(introTrigger);
			StartCoroutine(WaitForAnimationComplete(textCounterAnim, "ambient", OnCounterCompleted));
		}
		else
		{
			OnCounterCompleted();
		}
	}

	// This is called after the meter completely fills up and we're ready to collect the item
	private void OnCounterCompleted()
	{
		// Show an alert that this item has been collected and allow for collection on dismiss
		BottomHUD bottomHUD = uiManager.GetUIObjectComponent<BottomHUD>();
		bottomHUD.GetComponent<gtCanvas>().IgnoreExclusiveTouch = true;

		BottomHUD.BottomHubButtonPressed del = CollectGift;
		BottomHUD.UpdateOkButton(true, "Collect", 0, 0, 0, null, del);		
	}

	private void CollectGift(bool awardRewards = false, gtUIScreen.ScreenCallback postShutdown = null, gtUIScreen.ScreenCallback onCancelShutdown = null,
		string openingScreen = "")
	{
		// Indicate that animations are complete and we are ready to collect the gift into the player's inventory
		gameObject.SetActive(false);
		
		GiftCollectedCallback();
	}

	private void GTFO(bool awardRewards = false, gtUIScreen.ScreenCallback postShutdown = null, gtUIScreen.ScreenCallback onCancelShutdown = null,
		string openingScreen = "")
	{
		giftSelectScreen.GetComponent<gtCanvas>().Close();
		BottomHUD.UpdateOkButton(false, "OK");

		// Destroy this reward box
		Destroy(gameObject);
	}

	// Coroutines
	IEnumerator WaitForAnimationComplete(Animator animator, string stateName, AnimationComplete animCompleteCallback)
	{
		// Polls every frame until layer 0 enters the named state; if the state is never reached,
		// the callback never runs.
		while (animator.GetCurrentAnimatorStateInfo(0).IsName(stateName) == false)
		{
			yield return new WaitForEndOfFrame();
		}

		animCompleteCallback();
	}

	IEnumerator TweenProgressBar(int start, int end, int nextThreshold, float speed,
		AnimationComplete animCompleteCallback)
	{
		float current = start;
		float percent = current / nextThreshold;

		rewardProgress.text = ((int)current) + " / " + nextThreshold;
		rewardFill.fillAmount = percent;

		// At speed 5 the bar rises about five units per second; the last step may overshoot end
		// slightly, and an empty range calls back at once.
		while (current < end)
		{
			yield return new WaitForEndOfFrame();
			
			current += Time.deltaTime * speed;
			percent = current / nextThreshold;

			rewardProgress.text = ((int)current) + " / " + nextThreshold;
			rewardFill.fillAmount = percent;
		}

		animCompleteCallback();
	}
}
