using UnityEngine;

using pellaNo.Objects;
using pellaNo.Manager;

public abstract class gtUIScreen : MonoBehaviour
{
	public delegate void ScreenCallback();

	ScreenCallback onCancelCallback;

	object data;

	protected ScreenCallback PostShutdownCallback
	{
		get;
		private set;
	}

	public abstract string ScreenName { get; }

	/// <param name="openingScreen">Optional parameter containing the name of the ui screen you are navigating to.</param>
	protected abstract void HandleUICloseEvent(string openingScreen = "");

	protected virtual void Awake()
	{
		PostShutdownCallback = null;

		// Registering here, in Awake, hands back the data for this screen, which is held until
		// Start so that HandleUIOpenEvent runs only after every Awake has finished.
		data = gtGameManager.Instance.GetGtComponent<gtUIManager>().SetCurrentScreen(this);

		gtLogger.Log("SEM: Back_2 Adding to the back stack == " + gameObject);
		BackKeyManager.Instance.AddToStack(gameObject);
	}

	protected virtual void Start()
	{
		HandleUIOpenEvent(data);
	}
	
	protected virtual void HandleUIOpenEvent(object data)
	{
		
	}

	/// <param name="openingScreen">Optional parameter containing the name of the ui screen you are navigating to.</param>
    public virtual void Close(bool awardRewards = false, ScreenCallback postShutdown = null, ScreenCallback onCancelShutdown = null, string openingScreen = "")
	{
		// Close only stores the callbacks and defers to the subclass; Shutdown or CancelShutdown
		// uses them later.
		PostShutdownCallback = postShutdown;
		onCancelCallback = onCancelShutdown;

		HandleUICloseEvent(openingScreen);
	}
	
	/// <summary>
	/// This can used to close the screen if it is open when the Android back button is pressed. 
	/// </summary>
	public virtual void AndroidClose()
	{
		// This bypasses HandleUICloseEvent and uses whatever callback Close last stored.
		Shutdown();	
	}

	protected virtual void Shutdown()
	{
		gtGameManager.Instance.GetGtComponent<gtUIManager>().ShutdownScreen(this);

		// A post-shutdown callback replaces the level-up check rather than running alongside it.
		if (PostShutdownCallback != null)
		{
			PostShutdownCallback();
		}
		else
		{
            GameManager.Instance.GetGtComponent<Player>().Data.LevelUpCheck(false);
		}
		
		BackKeyManager.Instance.removeFromStack(gameObject);
	}

	protected virtual void CancelShutdown()
	{
		// Clearing this makes a later Shutdown run the level-up check again.
		PostShutdownCallback = null;

		if (onCancelCallback != null)
		{
			onCancelCallback();
		}
	}
}
