/*
 * Queues a location-name notification on start when the player arrives in a different scene with
 * the bot HUD shown. It removes queued location notifications when destroyed.
 */
using System;
using pellaNo.GameSystems;
using pellaNo.Objects;
using UnityEngine;

public class Location : pellaNo.GameSystems.gtLocation
{
	public void Start()
	{
		bool isBotHUDVisible = GameManager.Instance.GetGtComponent<VariableTable>().GetValue("show_bot_hud") == 1;
		ProjectManager pm = GameManager.Instance.GetGtComponent<ProjectManager>();

		// Requires a user-facing name, a non-UI scene, the show_bot_hud variable equal to 1, and
		// no project in the scene for this location's unique id.
		if (Data != null
		    && !String.IsNullOrEmpty(Data.UserFacingSceneName)
		    && !Data.isUIScreen
		    && isBotHUDVisible
		    && !pm.ProjectInScene(Data.UniqueId)
		   )
		{
			// Only a scene-name change from the previous location triggers it; with no previous
			// location it always qualifies.
			if (PreviousGameLocationData == null || Data.SceneName != PreviousGameLocationData.SceneName)
			{
				LocationUI locationUI = GameManager.Instance.GetGtComponent<NotificationTray>().QueueItem("LocationNotif")
					.GetComponent<LocationUI>();
				locationUI.Initialize(gtLocation.CurrentLocation.Data.UserFacingSceneName);
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Both are checked because the manager or tray may already be destroyed during teardown.
		if (GameManager.Instance && GameManager.Instance.GetGtComponent<NotificationTray>())
		{
			GameManager.Instance.GetGtComponent<NotificationTray>().RemoveItems("LocationNotif");
		}
	}
}
