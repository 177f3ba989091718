/*
 * Extends the base scene camera: it hides the SelfieEngine layer, pans to the player once scene
 * loading has settled, and unlocks itself when the tutorial is done or "task_lockcamera" is 1.
 * Start defers the pan to SceneManager's scene-change or flash-loading event when either is still
 * in progress. OnDestroy removes the flash-loading subscription.
 */
using UnityEngine;
using pellaNo;
using pellaNo.Objects;
using pellaNo.Manager;

public class SceneCamera : gtSceneCamera 
{
	private VariableTable varTable;

	public override void Start ()
	{
		base.Start();
		varTable = GameManager.Instance.GetGtComponent<VariableTable>();
		// Make sure selfie engine layer does not show up in this camera.
		CameraObj.cullingMask &= ~LayerMask.GetMask("SelfieEngine");
		SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
		if (sceneManager != null && sceneManager.IsChangingScenes)
		{
			sceneManager.OnScenesFinishedChanging += PanCameraToPlayer;
		}
		else if (sceneManager != null && !sceneManager.IsFlashScenesFinishedLoading)
		{
			sceneManager.OnFlashScenesFinishedLoading += PanCameraToPlayer;
		}
		else
		{
			PanCameraToPlayer();
		}
	}

	public override void Update()
	{
		if (IsLocked)
		{
			// The unlock check runs before base.Update, so the unlock applies on the same frame.
			if (GameManager.Instance.IsTutorialDone || varTable.GetValue("task_lockcamera") == 1)
			{
				IsLocked = false;
			}
		}
		base.Update();
	}

	/// <summary>
	/// Cleans up camera
	/// </summary>
	public void OnDestroy()
	{
		SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
		if (sceneManager)
		{
			sceneManager.OnFlashScenesFinishedLoading -= PanCameraToPlayer;
		}
	}

	/// <summary>
	/// Pans the camera to player location.
	/// </summary>
	private void PanCameraToPlayer()
	{
		if (sceneBackground != null)
		{
			// A "_pointcamerahere_marker" in the background takes priority. Without one, the
			// camera pans to the marker on the player's avatar.
			gtMarker pointCameraHere = sceneBackground.FindMarkerByName("_pointcamerahere_marker");

			if (pointCameraHere != null)
			{
				Vector3 position = GetParallaxedMarkerPosition(pointCameraHere, sceneBackground);
				PanCameraTo(position, 0);
			}
			else
			{
				CharacterFactory player = GameManager.Instance.GetGtComponent<Player>().Avatar;

				if (player != null)
				{
					Vector3 position = GetParallaxedMarkerPosition(player.GetComponent<gtMarker>(), sceneBackground);
					PanCameraTo(position, 0);
				}
			}
		}
	}
}
