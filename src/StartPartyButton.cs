/*
 * Starts a party through PartyManager when the button is pressed.
 */
using UnityEngine;
using pellaNo.Manager;

public class StartPartyButton : MonoBehaviour {

	public void OnButtonPress()
	{
		GameManager.Instance.GetGtComponent<PartyManager>().StartParty();
	}
}
