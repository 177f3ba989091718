/*
 * Fills a popup with reward entries and closes it with up to two optional callbacks when its
 * button is pressed or the Android back action fires. One overload builds icon entries from
 * customization ids. The other builds ContentsItem rows from PromoReward data and keeps the array,
 * so the close path can collect giftbox ids from it. Callbacks must be set before the press to be
 * used.
 */
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Rendering;

/// <summary>
/// Gift contents.
/// 
/// This can be general purpose gift contents or show EVENT_CALENDAR rewards.
/// </summary>
public class GiftContentsPopup : SimplePopup
{
   /// <summary>
   /// Receives the popup and the StringValue1 of every Giftbox reward; the array is empty when the
   /// string overload filled the popup.
   /// </summary>
   public delegate void GiftContentsPopupDelegate(GiftContentsPopup popup, string[] giftboxes);

   [SerializeField]
   private EventRewardUIItem eventRewardPrefab;

   [SerializeField]
   private Transform eventRewardContainer;

   [SerializeField]
   private ContentsItem contentsItemPrefab;

   private GiftContentsPopupDelegate giftContentsCallback;
   private PromoReward[] rewards;

   public void SetGiftItems(string[] items, gtFlashScene flashScene)
   {
      CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

      foreach(string item in items)
      {
         Customization cust = flashScene.GetSceneData().GetCustomization(item);
         // An item whose icon isn't cached comes back null and is skipped, so fewer entries than
         // ids may appear.
         Sprite itemSprite = iconCache.GetIconFromCache(cust.icon, true);

         if(itemSprite != null)
         {
            EventRewardUIItem eventRewardItem = Instantiate(eventRewardPrefab);
            eventRewardItem.transform.SetParent(eventRewardContainer);
            eventRewardItem.SetImage(itemSprite);
         }
      }
   }

   public void SetGiftItems(PromoReward[] rewards)
   {
      // Kept for HandleButtonClicked, which scans it for giftboxes.
      this.rewards = rewards;

      foreach (var reward in rewards)
      {
         ContentsItem contentsItem = Instantiate(contentsItemPrefab.gameObject).GetComponent<ContentsItem>();
         contentsItem.transform.SetParent(eventRewardContainer.transform);
         contentsItem.Init(reward, null);
      }
   }
    
   public override void HandleButtonPressed()
   {
      HandleButtonClicked(buttonCallback, giftContentsCallback);
   }

   public override void AndroidClose()
   {
      HandleButtonPressed();
   }

   public void SetGiftboxButtonCallback(GiftContentsPopupDelegate onClickCallback)
   {
      giftContentsCallback = onClickCallback;
   }

   private void HandleButtonClicked(PopupDelegate callback, GiftContentsPopupDelegate giftCallback)
   {
      if(IsOpened())
      {
         // Openness is checked once, before closing, so both callbacks still run after
         // OnCloseButton; the plain callback fires before the gift callback.
         OnCloseButton();

         if(callback != null)
         {
            callback(this);
         }

         if (giftCallback != null)
         {
            List<string> giftboxes = new List<string>();
            if (rewards != null)
            {
               foreach (var reward in rewards)
               {
                  if (reward.RewardType == PromoRewardTypes.Giftbox)
                  {
                     giftboxes.Add(reward.StringValue1);
                  }
               }
            }
            giftCallback(this, giftboxes.ToArray());
         }
      }
   }
}
