using UnityEngine;

using pellaNo.UI;

/// <summary>
/// A UI screen that opens as a canvas over the current scene. The UI manager instantiates the
/// screen's prefab and calls Open with the prefab's gtCanvas; the screen opens the canvas and plays
/// its open animation (the tweener with the override name, else "open"), and OnOpenAnimFinished
/// runs when that animation ends. Shutdown plays the "close" tweener and then tells the UI manager,
/// destroys the screen and tells the UI manager it has fully closed.
/// </summary>
public abstract class UICanvasScreen : gtUIScreen
{
	public const string OpenAnimId = "open";
	public const string CloseAnimId = "close";

	/// <summary>
	/// The object holding the screen's TweenerAnimationCurve components, found by identifier.
	/// The screen's own object is searched when it is not set.
	/// </summary>
	[SerializeField]
	protected GameObject tweenerAnimationCurves;

	private gtCanvas screenCanvas;
	private bool isOpenAnimFinished;
	private bool isShuttingDown;

	protected override void Awake()
	{
		if (tweenerAnimationCurves == null)
		{
			tweenerAnimationCurves = gameObject;
		}

		base.Awake();
	}

	/// <summary>
	/// Opens the canvas and plays the open animation: the tweener named overrideAnim when there
	/// is one, else the one named "open". Without an animation the open finishes at once.
	/// </summary>
	public virtual void Open(gtCanvas canvas, string overrideAnim = "")
	{
		screenCanvas = canvas;
		isOpenAnimFinished = false;
		isShuttingDown = false;

		if (screenCanvas != null)
		{
			screenCanvas.Open();
		}

		TweenerAnimationCurve openAnim = null;
		if (!string.IsNullOrEmpty(overrideAnim))
		{
			openAnim = FindAnimation(overrideAnim);
		}
		if (openAnim == null)
		{
			openAnim = FindAnimation(OpenAnimId);
		}

		if (openAnim != null)
		{
			openAnim.onFinished = HandleOpenAnimFinished;
			openAnim.Play();
		}
		else
		{
			HandleOpenAnimFinished(null);
		}
	}

	/// <summary>
	/// Runs once the open animation has finished (tweener is null when there was none).
	/// </summary>
	protected virtual void OnOpenAnimFinished(TweenerAnimationCurve tweener)
	{
	}

	/// <summary>
	/// The back button shuts the screen down; screens override it to clean up first and then call
	/// the base method.
	/// </summary>
	public virtual void OnBackButton(bool awardRewards = false, ScreenCallback postShutdown = null, ScreenCallback onCancelShutdown = null, string openingScreen = "")
	{
		Shutdown();
	}

	protected override void Shutdown()
	{
		Shutdown(false);
	}

	/// <summary>
	/// Closes the screen with its "close" animation. With waitForClose the UI manager is told only
	/// once the animation has finished, so the next screen opens after this one has gone; without
	/// it the manager is told at once and the animation plays out while the next screen opens.
	/// A second call while shutting down does nothing.
	/// </summary>
	protected virtual void Shutdown(bool waitForClose)
	{
		if (isShuttingDown)
		{
			return;
		}
		isShuttingDown = true;

		TweenerAnimationCurve closeAnim = (this == null) ? null : FindAnimation(CloseAnimId);
		if (closeAnim == null || !gameObject.activeInHierarchy)
		{
			base.Shutdown();
			DestroyScreen();
			return;
		}

		if (!waitForClose)
		{
			base.Shutdown();
		}

		closeAnim.onFinished = (tweener) =>
		{
			if (waitForClose)
			{
				base.Shutdown();
			}
			DestroyScreen();
		};
		closeAnim.Play();
	}

	protected TweenerAnimationCurve FindAnimation(string id)
	{
		GameObject holder = tweenerAnimationCurves != null ? tweenerAnimationCurves : gameObject;
		if (holder == null)
		{
			return null;
		}
		return TweenerAnimationCurve.FindTweenerAnimationCurveById(id, holder);
	}

	private void HandleOpenAnimFinished(TweenerAnimationCurve tweener)
	{
		if (tweener != null)
		{
			tweener.onFinished = (t) => { };
		}

		if (isShuttingDown)
		{
			return;
		}

		isOpenAnimFinished = true;
		OnOpenAnimFinished(tweener);
	}

	/// <summary>
	/// Closes the canvas and destroys the screen's object (the canvas's object when the screen
	/// sits on it), then tells the UI manager the screen has fully closed.
	/// </summary>
	private void DestroyScreen()
	{
		if (this == null)
		{
			return;
		}

		GameObject toDestroy = gameObject;
		if (screenCanvas != null)
		{
			screenCanvas.Close();
			if (transform.IsChildOf(screenCanvas.transform))
			{
				toDestroy = screenCanvas.gameObject;
			}
		}

		Destroy(toDestroy);
		// The screen is gone: the popups queued while it was open are shown now.
		UIManager uiManager = GameManager.Instance != null ? GameManager.Instance.GetGtComponent<UIManager>() : null;
		if (uiManager != null)
		{
			uiManager.UIScreenFullClose();
		}
	}
}
