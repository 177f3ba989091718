/*
 * Drives the air-travel transition: Awake stops the background music and plays the travel sound,
 * Start copies origin and destination from SceneManager into the labels, and FinishedAnimation
 * reports the trip as finished.
 */
using UnityEngine;
using pellaNo.Manager;
using pellaNo.UI;

public class AirTravel : MonoBehaviour 
{
	[SerializeField]
	private gtUIText destinationText;
	
	[SerializeField]
	private gtUIText originText;
	
	public void Awake()
	{
		AudioManager audio = GameManager.Instance.GetGtComponent<AudioManager>();
		audio.StopBGM();
		audio.PlaySoundById("airport_travel");
	}
	
	private void Start()
	{
		SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
		if (sceneManager != null)
		{
			destinationText.text = sceneManager.AirTravelDestination;
			originText.text = sceneManager.AirTravelOrigin;
		}
	}
		
	public void FinishedAnimation()
	{
		GameManager.Instance.GetGtComponent<SceneManager>().FinishedAirTravel();
	}
}
