using System;

using UnityEngine;

/// <summary>
/// A UI screen that is a scene of its own (customization, selfie, feed). Canvas screens can open
/// over it; when one of them has closed, OnUICanvasScreenClosed runs with its name and the scene
/// screen becomes the UI manager's current screen again.
/// </summary>
public abstract class UISceneScreen : gtUIScreen
{
	private UIManager uiManager;
	private string openCanvasScreenName;

	protected override void Start()
	{
		base.Start();

		uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		if (uiManager != null)
		{
			uiManager.OnUIScreenChanged += HandleUIScreenChanged;
		}
	}

	/// <summary>
	/// Called when a canvas screen that was open over this screen has closed. The base makes this
	/// screen the current one again when no other screen has taken its place.
	/// </summary>
	public virtual void OnUICanvasScreenClosed(string canvasScreenName)
	{
		if (uiManager != null && uiManager.CurrentUIScreen == null)
		{
			uiManager.SetCurrentScreen(this);
		}
	}

	/// <summary>
	/// Shuts the screen down; with no other screen opening next, the game leaves the screen's scene for the place it
	/// resumes at (player select, or the last location).
	/// </summary>
	protected override void Shutdown()
	{
		bool leavingScene = PostShutdownCallback == null;
		StopListening();
		base.Shutdown();
		if (leavingScene)
		{
			GameManager.Instance.LoadLastSaveLocation();
		}
	}

	private void StopListening()
	{
		if (uiManager != null)
		{
			uiManager.OnUIScreenChanged -= HandleUIScreenChanged;
			uiManager = null;
		}
	}

	private void HandleUIScreenChanged(string newScreenName)
	{
		// A destroyed screen that missed its shutdown stops listening here.
		if (this == null)
		{
			StopListening();
			return;
		}

		if (newScreenName == ScreenName)
		{
			return;
		}

		if (!string.IsNullOrEmpty(newScreenName) && Array.IndexOf(UIManager.CanvasScreens, newScreenName) >= 0)
		{
			openCanvasScreenName = newScreenName;
			return;
		}

		// The canvas screen has shut down and no screen is current.
		if (openCanvasScreenName != null && string.IsNullOrEmpty(newScreenName))
		{
			string closedScreen = openCanvasScreenName;
			openCanvasScreenName = null;
			OnUICanvasScreenClosed(closedScreen);
		}
	}
}
