using UnityEngine;

using pellaNo.Manager;

namespace pellaNo.Objects
{
	/// <summary>
	/// The loading screen: shows the game manager's loading message while its load sequence runs, and once the game
	/// has loaded, sends the player on to the last saved location (player select on a new save).
	/// </summary>
	public class gtLoadScene : MonoBehaviour
	{
		/// <summary>Optional: the text that shows the loading message.</summary>
		public UnityEngine.UI.Text loadingMessageText;

		private bool leftLoadScene;
		private string shownMessage;

		public virtual void Update()
		{
			gtGameManager manager = gtGameManager.Instance;
			if (manager == null)
			{
				gtGameManager.CreateGameManager();
				return;
			}

			string message = manager.GetLoadingMessage();
			if (loadingMessageText != null && message != shownMessage)
			{
				shownMessage = message;
				loadingMessageText.text = message;
			}

			// LoadLastSaveLocation refuses while the game is still loading; it is asked again each frame until it
			// starts the scene change.
			if (!leftLoadScene && !manager.IsLoading)
			{
				leftLoadScene = manager.LoadLastSaveLocation();
			}
		}
	}
}
