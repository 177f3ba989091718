/*
 * Extends the gift item display with an openable gift box whose top, bottom and backing sprites
 * come from the icon cache and whose opening is driven by an Animator. Init resets the item and
 * loads sprites named from the icon id with the "_top", "_bottom" and "_bg" suffixes.
 * InitGiftboxLoading hides those parts until the attached flash scene reports that its sprites
 * have loaded. OpenGiftbox fires a tier trigger and, if a callback is given, polls until the
 * animator reaches "tier_1_ambient". The Open and Idle methods disable the button and hide the box
 * images before changing the animator state.
 */
using UnityEngine;
using System.Collections;
using pellaNo.UI;
using pellaNo.Rendering;

public class GiftItemOpen : GiftItemUI
{
	public delegate void StateComplete();
	public delegate void OnLoadComplete();

	[SerializeField] private Animator giftboxAnimator;
	[SerializeField] private gtImage backingImage = null;
	[SerializeField] private gtImage boxTopImage;
	[SerializeField] private gtImage boxBottomImage;
	[SerializeField] private GameObject costPlate;
	[SerializeField] private GameObject mainBacking = null;

	private const string tier1OpenTrigger = "Tier1Open";
	private const string tier2OpenTrigger = "Tier2Open";
	private const string tier3OpenTrigger = "Tier3Open";

	private GiftSelectScreen.ItemSelectedCallback openCallback;

	private GachaDataManager.GiftboxItem giftboxItem;

	/// <summary>
	/// Set from Init so the receiver of openCallback, which gets this item, can tell which slot was
	/// pressed.
	/// </summary>
	public int GiftSelectIndex { get; private set; }

	public void Init(string giftboxIcon, GiftSelectScreen.ItemSelectedCallback callback = null, int giftSelectIndex = 0)
	{
		Reset();

        GiftSelectIndex = giftSelectIndex;
		openCallback = callback;

		iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

		if (iconCache != null && boxTopImage != null && boxBottomImage != null)
		{
			Sprite sprite;

			// A sprite is replaced only when the cache returns one; otherwise the image keeps its
			// current sprite. The backing is loaded only when backingImage is assigned.
			sprite = iconCache.GetIconFromCache(giftboxIcon + "_top", true);
			if (sprite != null)
			{
				boxTopImage.sprite = sprite;
			}

			sprite = iconCache.GetIconFromCache(giftboxIcon + "_bottom", true);
			if (sprite != null)
			{
				boxBottomImage.sprite = sprite;
			}

            if (backingImage != null)
            { 
				sprite = iconCache.GetIconFromCache(giftboxIcon + "_bg", true);
				if (sprite != null)
				{
					backingImage.sprite = sprite;
				}
			}
		}
	}

	// New gift box loading
	public void InitGiftboxLoading(OnLoadComplete onLoadComplete = null)
	{
		boxTopImage.gameObject.SetActive(false);
		boxBottomImage.gameObject.SetActive(false);
		backingImage.gameObject.SetActive(false);

		// The parts stay hidden until the coroutine reports the sprites are loaded; they are shown
		// again before onLoadComplete runs.
		StartCoroutine(WaitForSpritesLoaded(delegate
		{
			boxTopImage.gameObject.SetActive(true);
			boxBottomImage.gameObject.SetActive(true);
			backingImage.gameObject.SetActive(true);

			if (onLoadComplete != null)
			{
				onLoadComplete();
			}
		}));
	}

	public override void DisplayGift(GachaDataManager.GiftboxItem giftboxItem, Sprite stickerSprite = null, bool selected = false)
	{
		base.DisplayGift(giftboxItem, stickerSprite, selected);

		// A quantity above 1 overwrites the threshold text set by the base class and shows the
		// cost plate; for example, a quantity of 3 shows "3". A quantity of 1 or less hides the
		// amount text.
		if (giftboxItem.Quantity > 1)
		{
			if (amountText != null)
			{
				amountText.text = giftboxItem.Quantity.ToString();
				amountText.gameObject.SetActive(true);
			}

			if (costPlate != null)
			{
				costPlate.SetActive(true);
			}
		}
		else if (amountText != null)
		{
			amountText.gameObject.SetActive(false);
		}
	}

	public override void Reset()
	{
		base.Reset();

		// Re-enables the button and box images that Disable turns off, so a reused item becomes
		// pressable again.
		gtButton button = this.gameObject.GetComponent<gtButton>();
		if(button != null)
		{
			button.enabled = true;
		}

		if(boxTopImage != null)
		{
			boxTopImage.gameObject.SetActive(true);
		}

		if(boxBottomImage != null)
		{
			boxBottomImage.gameObject.SetActive(true);
		}

		if(costPlate != null)
		{
			costPlate.SetActive(false);
		}
	}

	public void OnPressed()
	{
		if (openCallback != null)
		{
			openCallback(this);
		}
	}

	public void OpenGiftbox(int fanfareIndex, StateComplete callback)
	{
		string openTrigger = tier1OpenTrigger;

		// Values 1 to 3 pick a tier; any other value keeps the tier 1 trigger, so 5 plays
		// Tier1Open.
		switch (fanfareIndex)
		{
			case 1: openTrigger = tier1OpenTrigger; break;
			case 2: openTrigger = tier2OpenTrigger; break;
			case 3: openTrigger = tier3OpenTrigger; break;
		}

		giftboxAnimator.SetTrigger(openTrigger);

		if (callback != null)
		{
			StartCoroutine(WaitForOpenAnimationComplete(callback));
		}
	}

	public void ToggleMarkerScale(int enabled)
	{
		// Any nonzero value turns the flag on and 0 turns it off; only the top image's rotation is
		// toggled by the next method.
		boxTopImage.markerScale = enabled == 0 ? false : true;
		boxBottomImage.markerScale = enabled == 0 ? false : true;
	}

	public void ToggleMarkerRotation(int enabled)
	{
		boxTopImage.imageMarker.rotate = enabled == 0 ? false : true;
	}

	public void OpenIdle()
	{
		Disable();
		giftboxAnimator.SetTrigger("OpenIdle");
	}

	public void OpenGrey()
	{
		Disable();
		giftboxAnimator.SetTrigger("OpenGrey");
	}

	public void IdleGrey()
	{
		Disable();
		giftboxAnimator.Play("inactive_box_ambient");		
	}

	private IEnumerator WaitForOpenAnimationComplete(StateComplete openAnimCompleteCallback)
	{
		// Checks layer 0 once per frame for the "tier_1_ambient" state, whichever tier trigger was
		// fired.
		while (!giftboxAnimator.GetCurrentAnimatorStateInfo(0).IsName("tier_1_ambient"))
		{
			yield return new WaitForEndOfFrame();
		}

		openAnimCompleteCallback();
	}

	private IEnumerator WaitForSpritesLoaded(StateComplete spritesLoadedCallback)
	{
		// Starts the flash scene on the animator's object, then polls doneLoadingSprites at the
		// end of each frame.
		gtFlashScene giftbox = giftboxAnimator.GetComponent<gtFlashScene>();
		giftbox.InitFlashScene();

		// Wait until the sprites are done loading
		while (!giftbox.doneLoadingSprites)
		{
			yield return new WaitForEndOfFrame();
		}

		spritesLoadedCallback();
	}

	private void Disable()
	{
		this.gameObject.GetComponent<gtButton>().enabled = false;
		boxTopImage.gameObject.SetActive(false);
		boxBottomImage.gameObject.SetActive(false);
		backingImage.gameObject.SetActive(false);
	}
}
