/*
 * Project end popup without a share option: it shows stars and rewards, then moves the scene to
 * the current location after the close animation ends. The handler unsubscribes itself, so each
 * subscription fires once. Calling SetProjectInstance twice before closing would subscribe twice
 * and start two transitions.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo;
using pellaNo.UI;
using pellaNo.Manager;
using pellaNo.GameSystems;

public class ProjectNoPostPopup : SimplePopup {

	//Serialized properties
	[SerializeField] ProjectFinalStarsUI starsUI;
	[SerializeField] Transform rewardContainer;

	//Member functions
	public void SetProjectInstance(ProjectManager.ProjectInstance instance) {
		starsUI.SetProjectProgress(instance);

        //Project reward reads the number of booster/stats/glam assigned by designer
        RewardDisplayer rewardDisplayer = new RewardDisplayer();
		Dictionary<string, int> rewards = GameManager.Instance.GetGtComponent<ProjectManager>().GetRewardsForProject(instance);
		rewardDisplayer.DisplayRewards(rewards, rewardContainer, true, false);

		this.OnCloseAnimFinished += HandleOnCloseAnimFinished;
	}

	void HandleOnCloseAnimFinished ()
	{
		this.OnCloseAnimFinished -= HandleOnCloseAnimFinished;
		GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition( gtLocation.CurrentLocation.Data, string.Empty );
	}
}
