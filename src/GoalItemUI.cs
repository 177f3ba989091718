/*
 * Shows one quest goal row: its text plus a complete or an incomplete check image. Two placeholder
 * goal names switch the row into a waiting mode. In that mode SetGoalItem only raises a flag, and
 * Update rewrites the text every frame with a countdown. The countdown uses the player's next
 * offer time for random projects, or the next call time of the delayed project whose id matches.
 * When a countdown runs out, its flag is cleared, so the last text stays fixed until new data
 * arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo;
using pellaNo.Manager;
using pellaNo.UI;

public class GoalItemUI: MonoBehaviour {

	public gtImage CompleteImage;
	public gtImage IncompleteImage;

	public gtUIText GoalName;

	bool isWaitForRandomQuest = false;
	bool isWaitForDelayed = false;
	string delayedId = string.Empty;

	public void SetGoalItem(ActiveGoal activeGoal) {
		// No text is set for the random-project placeholder; Update writes it on the next frame.
		if(activeGoal.linkedGoal.goalName == "waiting_for_new_random_project"){
			isWaitForRandomQuest = true;

		}else if(activeGoal.linkedGoal.goalName == "waiting_for_delayed_project") {
			if(activeGoal.currentStatus == GoalStatus.Complete){
				GoalName.SetText("Wait for text from Perry");
			}else{
				// hashData index 1 holds the delayed project id that Update matches. With fewer
				// than two entries, the raw goal name is shown through the variable table instead.
				if(activeGoal.linkedGoal.hashData.Count < 2){
					gtLogger.LogError("quests","For some reason delayed quest goal was missing a second hashdata item for the projectname.");
					GoalName.SetText(GameManager.Instance.GetGtComponent<VariableTable>().FillInString(activeGoal.linkedGoal.goalName));
				}else{
					isWaitForDelayed = true;
					delayedId = activeGoal.linkedGoal.hashData[1];
				}
			}
		} else {
			GoalName.SetText(GameManager.Instance.GetGtComponent<VariableTable>().FillInString(activeGoal.linkedGoal.goalName));	
		}
		
		// Statuses other than Complete and Incomplete leave both images as they were.
		switch(activeGoal.currentStatus) {
			case GoalStatus.Complete:
				CompleteImage.gameObject.SetActive(true);
				IncompleteImage.gameObject.SetActive(false);
				break;
			case GoalStatus.Incomplete:
				CompleteImage.gameObject.SetActive(false);
				IncompleteImage.gameObject.SetActive(true);
				break;
			default:
				break;
		}
	}

	public void Update(){
		if(GoalName != null){
			if(isWaitForRandomQuest && GoalName){
				Player player = gtGameManager.Instance.GetGtComponent<Player>();
				
				if(player != null && player.NextOfferTime > gtTime.SecondsSince1970(false)){
					GoalName.SetText("Perry will text you in " + gtHelpers.SecondsAsDurationString(player.NextOfferTime - gtTime.SecondsSince1970(false),false));
				}else{
					isWaitForRandomQuest = false;
					GoalName.SetText("Wait 0s for your manager to call back");
				}
			}else if(isWaitForDelayed && GoalName){
				string goalText = "Wait for text from Perry ";
				// nextCallTime stays 0 when the quest manager is missing or no delayed project
				// matches delayedId. The check below then falls through to "(available soon)" and
				// stops the updates.
				uint nextCallTime = 0;
				QuestManager questMan = GameManager.Instance.GetGtComponent<QuestManager>();
				if(questMan != null){
					List<QuestManager.DelayedProject> delayedProjects = questMan.DelayedProjects;
					for(int i = 0; i < delayedProjects.Count; i++){
						if(delayedId == delayedProjects[i].delayedProjectId){
							nextCallTime = delayedProjects[i].nextCallTime;
							break;
						}
					}
				}
				// For a call due 90 seconds from now, the text gets the 90-second duration string
				// in parentheses. Once the time is reached, the flag is cleared and the text stops
				// changing.
				if(nextCallTime > gtTime.SecondsSince1970(false)){
					goalText += "(" + gtHelpers.SecondsAsDurationString(nextCallTime - gtTime.SecondsSince1970(false),false) + ")";
				}else{
					isWaitForDelayed = false;
					goalText += "(available soon)";
				}
				GoalName.SetText(goalText);
			}
		}
	}
}
