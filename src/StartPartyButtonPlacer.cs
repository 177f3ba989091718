/*
 * Runs once in Start: it clears any children under this object, then spawns a start-party button
 * canvas as a child only when the home data exists, the player is in a group, owns the current
 * home, is not hosting a party, auditioning or on a project there, is not flagged IsFullCheater,
 * has finished the tutorial, and the home allows parties.
 */
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using UnityEngine;

/// <summary>
/// Creates a button on the current location, if config requires it, to allow a player to start or cancel a party.
/// </summary>
public class StartPartyButtonPlacer : MonoBehaviour
{
	private const string PrefabDirectory = @"Prefabs/UI";
	private const string PrefabName = @"start_party_button_canvas-dev";

	private void Start()
	{
		if (Application.isPlaying)
		{
			PurgeChildGameObjects();

			HomeManager homeMan = GameManager.Instance.GetGtComponent<HomeManager>();
			ProjectManager projMan = GameManager.Instance.GetGtComponent<ProjectManager>();
			string homeId = gtLocation.CurrentLocation.Data.UniqueId;

			bool playerHasHome = homeMan.PlayerOwnsHome(homeId);
			bool playerInGroup = GameManager.Instance.GetGtComponent<GroupManager>().JoinedGroup != null;
			bool playerHostingParty = GameManager.Instance.GetGtComponent<PartyManager>().PlayerIsHostingParty();
			bool playerAuditioningHome = projMan.GetAuditionProject(gtLocation.CurrentLocation.Data) != null;
			bool playerOnAProject = projMan.GetProjectInstance(gtLocation.CurrentLocation.Data) != null;

			bool isFullCheater = GameManager.Instance.GetGtComponent<Player>().IsFullCheater;

			HomeManager.PlayerHomeData homeData = homeMan.GetPlayerHomeData(homeId);
			if (homeData == null)
			{
				return;
			}

			if (playerInGroup && playerHasHome && !playerHostingParty && !playerAuditioningHome && !playerOnAProject && homeData.CanHostParty &&
				!isFullCheater &&
				GameManager.Instance.IsTutorialDone)
			{
				// Tries the asset bundle first and falls back to the Resources path built from
				// PrefabDirectory and PrefabName.
				GameObject navigationButtonPrefab = gtAssetBundleManager.LoadFile<GameObject>(PrefabName + ".prefab");
				if (navigationButtonPrefab == null)
				{
					navigationButtonPrefab = Resources.Load<GameObject>(string.Format("{0}/{1}", PrefabDirectory, PrefabName));
				}

				if (navigationButtonPrefab != null)
				{
					GameObject navigationButtonInstance = Instantiate<GameObject>(navigationButtonPrefab);
					navigationButtonInstance.transform.SetParent(this.transform);
					navigationButtonInstance.transform.localPosition = Vector2.zero;

					// Set proper render priority for the UI canvas
					gtMarker marker = GetComponent<gtMarker>();
					// Copies sorting layer and order from a gtMarker on this object so the button
					// canvas draws with it; without one the prefab's own values stay.
					if (marker != null)
					{
						Canvas canvas = navigationButtonInstance.GetComponent<Canvas>();

						canvas.sortingLayerName = marker.sortingLayer;
						canvas.sortingOrder = marker.sortOrder;
					}
				}
				else
				{
					gtLogger.LogError("nav", "Could not load the NavigationButton prefab located at {0}", string.Format("{0}/{1}", PrefabDirectory, PrefabName));
				}
			}
		}
	}

	private void PurgeChildGameObjects()
	{
		// Destroy is deferred to the end of the frame, so childCount does not shrink while the
		// index loop runs and every child is removed.
		for (int i = 0; i < transform.childCount; i++)
		{
			Destroy(transform.GetChild(i).gameObject);
		}
	}

}
