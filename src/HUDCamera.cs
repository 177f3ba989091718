/*
 * Sizes this orthographic camera at start so one world unit spans one screen pixel.
 */
using UnityEngine;
using pellaNo.GameSystems;

public class HUDCamera : MonoBehaviour
{

	private Camera thisCamera;

	void Start () {
		thisCamera = GetComponent<Camera>();
		thisCamera.orthographicSize = Screen.height / 2;
	}
}
