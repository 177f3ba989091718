/*
 * Plays a random completion sound on start and hands reward amounts to RewardDisplayer for layout
 * under rewardLayout.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo.Rendering;

public class GoalCompletePopup : SimplePopup
{

   [SerializeField]
   private Transform rewardLayout;

   // Use this for initialization
   protected void Start () 
   {
      AudioManager audioMan = GameManager.Instance.GetGtComponent<AudioManager>();
      if(audioMan != null)
      {
         // Range with ints excludes the upper bound, so this yields 0 or 1 and picks each sound
         // about half the time.
         if(UnityEngine.Random.Range(0,2) == 0)
         {
            audioMan.PlaySoundById("goal_complete", false);
         }
         else
         {
            audioMan.PlaySoundById("quest_complete", false);
         }
      }
   }

   public void SetRewards(Dictionary<string, int> rewards)
   {
      RewardDisplayer rewardDisplayer = new RewardDisplayer();
      rewardDisplayer.DisplayRewards(rewards, rewardLayout, true, true);
   }
}
