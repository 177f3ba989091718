using pellaNo.Manager;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD canvas with the krew chat button: the button shows only while the player is in a group.
/// UIManager.ToggleChatHud hides the whole canvas while the chat screen itself is open.
/// </summary>
public class ChatHUD : MonoBehaviour
{
	public GameObject chatButton;

	/// <summary>
	/// Shows the number of members in the krew, when set.
	/// </summary>
	public Text memberCountText;

	private void Update()
	{
		if (GameManager.Instance == null)
		{
			return;
		}
		GroupManager groupManager = GameManager.Instance.GetGtComponent<GroupManager>();
		bool inGroup = groupManager != null && groupManager.JoinedGroup != null;
		if (chatButton != null && chatButton.activeSelf != inGroup)
		{
			chatButton.SetActive(inGroup);
		}
		if (memberCountText != null && inGroup && groupManager.JoinedGroup.Members != null)
		{
			string count = groupManager.JoinedGroup.Members.Count.ToString();
			if (memberCountText.text != count)
			{
				memberCountText.text = count;
			}
		}
	}
}
