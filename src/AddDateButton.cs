/*
 * Button handler that opens the Contacts screen with the Date argument.
 */
using UnityEngine;
using pellaNo.GameSystems;

public class AddDateButton : MonoBehaviour
{
	public void OnButtonPress()
	{
		GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Contacts", "Date");
	}
}
