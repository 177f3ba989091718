/*
 * A simple popup whose only addition is a settable info message.
 */
using UnityEngine;
using pellaNo.UI;

public class GroupJoinPopup : SimplePopup 
{
   [SerializeField]
   private gtUIText infoText;

   public void SetInfoMessage(string message)
   {
      infoText.text = message;
   }
}
