/*
 * Shows a live selfie preview while the popup is open and, on OK, asks GigManager to start a group
 * gig for GroupId. SelfieEngine is enabled in Start and disabled in OnCloseButton, which also
 * raises OnCloseEvents. A successful start posts a PNG snapshot, closes the popup and moves to the
 * Feed scene; a failed start leaves the popup open.
 */
using UnityEngine;

/// <summary>
/// Gig start popup. Displays when user enters a new gig selection.
/// </summary>
public class GigStartPopup : Popup
{
    /// <summary>
    /// RawImage of local Helpie actor.
    /// </summary>
    [SerializeField]
    private UnityEngine.UI.RawImage helpieImage;

    /// <summary>
    /// The group identifier (NULL/EMPTY if not a GROUP gig).
    /// </summary>
    private string groupId = string.Empty;

    public string GroupId
    {
        get { return groupId; }
        set { groupId = value; }
    }

    public  delegate void OnCloseEvent();
    public event OnCloseEvent OnCloseEvents;

    protected virtual void Start()
    {
        // The engine may be absent, in which case the preview texture stays unset.
        SelfieEngine selfieEngine = GameManager.Instance.GetGtComponent<SelfieEngine>();
        if (selfieEngine != null)
        {
            selfieEngine.SetActive(true, null);
            helpieImage.texture = selfieEngine.SelfieTexture;
        }
    }

    public override void AndroidClose()
    {
        OnCloseButton();
    }

    public override void OnCloseButton()
    {
        base.OnCloseButton();

        SelfieEngine selfieEngine = GameManager.Instance.GetGtComponent<SelfieEngine>();
        if (selfieEngine != null)
        {
            selfieEngine.SetActive(false, null);
        }

        if (OnCloseEvents != null)
        {
            OnCloseEvents();
        }
    }

    public void OnOkButtonClicked()
    {
        GigManager gigMan = GameManager.Instance.GetGtComponent<GigManager>();
        gigMan.StartGroupGig(groupId, "gig_beach_party", GigStartResponse);
    }

    /// <summary>
    /// GigManager calls this with the start result; false does nothing.
    /// </summary>
    private void GigStartResponse(bool succeeded)
    {
        if(succeeded)
        {
            SocialNetwork socialNetwork = GameManager.Instance.GetGtComponent<SocialNetwork>();
            GigManager gigMan = GameManager.Instance.GetGtComponent<GigManager>();

            SelfieEngine selfieEngine = pellaNo.Objects.gtStaticComponent<SelfieEngine>.Instance;
            // The snapshot is needed only as PNG bytes, so it is destroyed right after encoding.
            Texture2D captureTexture = selfieEngine.GetTexture();
            socialNetwork.MakeGigPost(gigMan.ActiveGroupGig.GigId, 28800, captureTexture.EncodeToPNG());
            UnityEngine.Object.Destroy(captureTexture);

            // Closing before the scene transition turns the selfie engine off and fires
            // OnCloseEvents.
            OnCloseButton();

            GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition("Feed", string.Empty);
        }
    }
}
