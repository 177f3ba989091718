/*
 * Event-progress notifications for the NotificationTray. The detailed Init fills the title, a
 * "current/target" count and the fill bar, stores an optional click handler and picks the reward
 * icon by reward type. The simple Init sets only the texts it is given and an icon, empties the
 * bar and drops any click handler. CloseNotification asks the tray to remove this exact object
 * from its "EventProgress" items.
 */
using pellaNo.UI;
using pellaNo;

using UnityEngine;


public class EventPopIn : MonoBehaviour 
{
	[SerializeField] private gtImage rewardImage;
	[SerializeField] private gtImage progressBar;
	[SerializeField] private gtUIText progressText;
	[SerializeField] private gtUIText eventText;

	[SerializeField] private Sprite[] currencyIcons;

	[SerializeField] private Sprite giftboxPlaceholder;

	public delegate void EventNotificationClick();
	private EventNotificationClick onClick;

	public string EventText
	{
		get
		{
			return eventText.text;
		}
	}

	public void Init( string achievementText, float current, float target, PromoReward reward, string eventCurrencyIcon, Color barColour, EventNotificationClick onClick = null )
	{
		// Set up UI

		eventText.text = achievementText;
		// The casts truncate. For example, current 7.9 with target 10 shows "7/10" and a fill of
		// 0.79. A target of 0 makes the float division give infinity or NaN rather than throw.
		progressText.text = ((int)current).ToString() + "/" + ((int)target).ToString();
		progressBar.fillAmount = current / target;
		progressBar.color = barColour;

		this.onClick = onClick;

		CustIconCache costumeIconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

		// One icon, looked up by eventCurrencyIcon, is used for every reward type.
		Sprite rewardSprite = costumeIconCache.GetIconFromCache(eventCurrencyIcon, true);

		if( reward != null )
		{
			if( reward.RewardType == PromoRewardTypes.Clothing )
			{
				if( rewardSprite != null )
				{
					rewardImage.sprite = rewardSprite;
				}
				else
				{
					gtLogger.LogWarning("game", "Trying to set clothing icon to null! Using default image. " + eventCurrencyIcon );
				}
			}
			else if( reward.RewardType == PromoRewardTypes.Currency )
			{
				if( rewardSprite != null )
				{
					rewardImage.sprite = rewardSprite;
				}
			}
			else if( reward.RewardType == PromoRewardTypes.Giftbox )
			{
				// A giftbox first shows the placeholder, which the cached icon then overrides when
				// one is found.
				if( giftboxPlaceholder )
				{
					rewardImage.sprite = giftboxPlaceholder;
				}

				if( rewardSprite != null )
				{
					rewardImage.sprite = rewardSprite;
				}
			}
			else if( reward.RewardType == PromoRewardTypes.Sticker )
			{
				if( rewardSprite != null )
				{
					rewardImage.sprite = rewardSprite;
				}
			}

			// Runs for any non-null reward, even if no new sprite was assigned.
			rewardImage.SetNativeSize();
		}
	}

	/// <summary>
	/// Null texts leave the current labels in place. The click handler is cleared, so OnClick does
	/// nothing afterward.
	/// </summary>
	public void Init( string titleText, string progressBarText, string eventCurrencyIcon )
	{
		if( titleText != null )
		{
			eventText.SetText( titleText );
		}

		if( progressBarText != null )
		{
			progressText.SetText( progressBarText );
		}

		Sprite rewardSprite = GameManager.Instance.GetGtComponent<CustIconCache>().GetIconFromCache( eventCurrencyIcon, true );

		if( rewardSprite != null )
		{
			rewardImage.sprite = rewardSprite;
			rewardImage.SetNativeSize();
		}

		onClick = null;
		progressBar.fillAmount = 0;
	}

	public void OnClick()
	{
		if( onClick != null )
		{
			onClick();
		}
	}

	public void CloseNotification()
	{
		// The predicate matches only this object, so other event popins in the tray stay.
		GameManager.Instance.GetGtComponent<NotificationTray>().RemoveItems( "EventProgress", delegate(GameObject eventPopin)
		{
			return eventPopin == this.gameObject;
		} );
	}
}
