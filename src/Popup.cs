using pellaNo;
using pellaNo.Manager;
using pellaNo.UI;
using System.Collections;
using UnityEngine;

/// <summary>
/// Base popup class
/// </summary>
public class Popup : MonoBehaviour
{
	public delegate void CloseAnimFinishedCallback();

    /// <summary>
    /// animator of the popup
    /// </summary>
    [SerializeField]
    private Animator animator;

    /// <summary>
    /// canvas of the popup
    /// </summary>
    [SerializeField]
    private gtCanvas canvas;

    /// <summary>
    /// FinishedClose of gtCanvas
    /// </summary>
	private gtCanvas.OnFinishCloseCallback FinishedClose;

    /// <summary>
    /// Skip closing all quest chat boxes when popup has been opened, for cases when popup
    /// should show over chat box.
    /// </summary>
    private bool skipCloseChats = false;

    /// <summary>
    /// Coroutine handle of the open anim
    /// </summary>
    private Coroutine waitOpenAnimCompleteCoroutine = null;

    /// <summary>
    /// Coroutine handle of the close anim
    /// </summary>
    private Coroutine waitCloseAnimCompleteCoroutine = null;

    /// <summary>
    /// Returns true if there is a popup that is active
    /// </summary>
    private static bool popupIsActive = false;
    /// <summary>
    /// A single static flag for all popups: it goes true on any open and false when any one
    /// finishes closing, so with two open it reads false while the other is still on screen.
    /// </summary>
    public static bool PopupIsActive
    {
        get
        {
            return popupIsActive;
        }
    }

    /// <summary>
    /// Skip closing all quest chat boxes when popup has been opened, for cases when popup
    /// should show over chat box.
    /// </summary>
    public bool SkipCloseChats
    {
        set { skipCloseChats = value; }
    }

    /// <summary>
    /// Started with an empty delegate so the handlers can be invoked without a null check after
    /// subscribers leave.
    /// </summary>
    public event CloseAnimFinishedCallback OnCloseAnimFinished = new CloseAnimFinishedCallback(() => { });
    public event CloseAnimFinishedCallback OnOpenAnimFinished = new CloseAnimFinishedCallback(() => { });

    /// <summary>
    /// Can be called to trigger play of close animation, then destroy
    /// </summary>
    public virtual void OnCloseButton()
    {
        // Closing waits for the open animation to finish first, so both paths share this coroutine
        // and restarting it prevents a duplicate.
        if(waitOpenAnimCompleteCoroutine != null)
        {
            StopCoroutine(waitOpenAnimCompleteCoroutine);
        }
        waitOpenAnimCompleteCoroutine = StartCoroutine(WaitForOpenAnimationComplete(true));
    }

    /// <summary>
    /// Open callback from gtCanvas
    /// </summary>
    protected virtual void Open()
    {
        if (!skipCloseChats)
        {
            GameManager.Instance.GetGtComponent<QuestManager>().CloseAllChatWindows();
        }

        OptionsHandler handler = GameManager.Instance.GetGtComponent<UIManager>().GetUIObjectComponent<OptionsHandler>();
        if (handler)
            handler.CloseOptions();
        
        animator.SetTrigger("open");
        popupIsActive = true;
        // A pending close started during opening is cancelled by this restart.
        if (waitOpenAnimCompleteCoroutine != null)
        {
            StopCoroutine(waitOpenAnimCompleteCoroutine);
        }
        waitOpenAnimCompleteCoroutine = StartCoroutine(WaitForOpenAnimationComplete(false));

    }

    /// <summary>
    /// Close callback from gtCanvas
    /// This function will not be called when popup is destroyed directly.
    /// You must call OnCloseButton to actually close the popup from user interaction.
    /// When user presses the exit button in the canvas, this function will be called.
    /// Since waiting for the canvas to play its exit animation, this function will not
    /// immediately close the popup.
    /// </summary>
    protected virtual void Close(gtCanvas.OnFinishCloseCallback cb)
    {
        // A second close request during the close animation is ignored, keeping the first callback
        // and coroutine.
        if(!IsClosing())
        {
            FinishedClose = cb;
            animator.SetTrigger("close");
            if (waitCloseAnimCompleteCoroutine != null)
            {
                StopCoroutine(waitCloseAnimCompleteCoroutine);
            }
            waitCloseAnimCompleteCoroutine = StartCoroutine(WaitForCloseAnimationComplete());
        }
        // Runs even when the close was ignored, so the popup leaves the back-key stack when
        // closing starts.
        BackKeyManager.Instance.removeFromStack(this.gameObject); 
    }

    /// <summary>
    /// Member variable value instantiating functions
    /// </summary>
    protected virtual void Awake()
    {
        canvas.OnStartOpen += Open;
        canvas.OnStartClose += Close;
		// Registered in Awake, so the popup is on the back-key stack from creation, before it
		// opens.
		BackKeyManager.Instance.AddToStack(this.gameObject);
    }

    /// <summary>
    /// Called when back button is pressed on Android.
    /// Triggers OnCloseButton call.
    /// </summary>
    public virtual void AndroidClose()
    {
        OnCloseButton();
    }

    /// <summary>
    /// Member variable value destroying
    /// </summary>
    protected virtual void OnDestroy()
    {
        canvas.OnStartOpen -= Open;
        canvas.OnStartClose -= Close;
    }

    /// <summary>
    /// Waits until open animation is complete to trigger close of popup, if asked.
    /// </summary>
    /// <param name="doClose"></param>
    /// <returns></returns>
    private IEnumerator WaitForOpenAnimationComplete(bool doClose)
    {
        // Lets the animator take up the trigger first, then polls once per frame; any animator state
        // other than "open" ends the wait once no transition is in progress, including idle states.
        yield return new WaitForEndOfFrame();
        while(IsOpening() || animator.IsInTransition(0))
        {
            yield return new WaitForEndOfFrame();
        }
        // Fires on every completion, also when this run was started to close, so handlers should
        // remove themselves.
        OnOpenAnimFinished();
        if(doClose)
        {
            canvas.Close();
        }
    }

    /// <summary>
    /// Waits until close animation is complete to destroy popup.
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitForCloseAnimationComplete()
    {
        // Waits for "close_idle"; without that state in the animator the coroutine never ends and
        // the popup is never destroyed.
        while (!IsClosed())
        {
            yield return new WaitForEndOfFrame();
        }
        OnCloseAnimFinished();
        if(FinishedClose != null)
        {
            // Hands control back to gtCanvas before the object is destroyed.
            FinishedClose(false, true);
        }
        popupIsActive = false;
        Destroy(gameObject);
    }

    /// <summary>
    /// Returns true if the current state of the animator is closing
    /// </summary>
    /// <returns></returns>
    protected bool IsClosing()
    {
        // These checks read only the current state of layer 0, so a transition in progress still
        // reports the old state.
        return animator.GetCurrentAnimatorStateInfo(0).IsName("close");
    }

    /// <summary>
    /// Returns true if the current state of the animator is close_idle
    /// </summary>
    /// <returns></returns>
    protected bool IsClosed()
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName("close_idle");
    }

    /// <summary>
    /// Returns true if the current state of the animator is open
    /// </summary>
    /// <returns></returns>
    protected bool IsOpening()
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName("open");
    }

    /// <summary>
    /// Returns true if the current state of the animator is open_idle
    /// </summary>
    /// <returns></returns>
    protected bool IsOpened()
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName("open_idle");
    }
}
