/*
 * Button handler that opens the Contacts screen with the Costar argument.
 */
using UnityEngine;
using pellaNo.GameSystems;

public class AddCostarButton : MonoBehaviour
{
	public void OnButtonPress()
	{
		GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Contacts", "Costar");
	}
}
