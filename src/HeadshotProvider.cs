/*
 * Shows a player's headshot texture, which the headshot loader fetches asynchronously, with a
 * loading image visible until it arrives. SetHeadshot cancels the pending load for the previous
 * id, returns the current texture to the loader and requests the new one. SetLoadedHeadshot is the
 * load callback that swaps the texture in. Awake must run before SetHeadshot.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeadshotProvider : MonoBehaviour
{
    [SerializeField]
    private RawImage headshotImage;

    [SerializeField]
    private Image loadingImage;

    /// <summary>
    /// Id of the last requested headshot. Repeating SetHeadshot with this id does nothing unless
    /// forceReload is set.
    /// </summary>
    private string lastHeadshotId;

    private HeadshotStudio headshotLoader;

    public void DisableHeadshot()
    {
        this.loadingImage.enabled = false;
        this.headshotImage.gameObject.SetActive(false);
    }

    public void SetHeadshot(string headshotId, bool forceReload = false)
    {
        if (headshotId != this.lastHeadshotId || forceReload)
        {
            if(this.loadingImage != null)
            {
                this.loadingImage.enabled = true;
            }
            this.headshotImage.gameObject.SetActive(false);

            // The earlier request is cancelled with the same callback before its texture is
            // released, then the new load starts.
            this.headshotLoader.CancelLoadHeadshot(this.lastHeadshotId, this.SetLoadedHeadshot);
            this.ReleaseHeadshotTexture();
            this.headshotImage.texture = null;

            this.headshotLoader.LoadHeadshot(headshotId, this.SetLoadedHeadshot, true);

            this.lastHeadshotId = headshotId;
        }
    }

    public void SetHeadshotColor(Color color)
    {
        this.headshotImage.color = color;
    }

    protected virtual void Awake()
    {
        this.headshotLoader = GameManager.Instance.GetGtComponent<HeadshotStudio>();
    }

    protected virtual void OnDestroy()
    {
        this.ReleaseHeadshotTexture();

        if (this.headshotLoader != null)
        {
            this.headshotLoader.CancelLoadHeadshot(lastHeadshotId, this.SetLoadedHeadshot);
        }
    }

    /// <summary>
    /// Releases the texture already shown before assigning the new one. A null headshot turns off
    /// the loading image and leaves the headshot image hidden.
    /// </summary>
    private void SetLoadedHeadshot(Texture2D headshot)
    {
        this.ReleaseHeadshotTexture();

        if (this.headshotImage != null)
        {
            this.headshotImage.texture = headshot;

            if (this.loadingImage != null)
            {
                this.loadingImage.enabled = false;
            }

            if (this.headshotImage.gameObject != null)
            {
                this.headshotImage.gameObject.SetActive(headshot != null);
            }
        }
    }

    /// <summary>
    /// Hands the displayed texture back to the loader; the cast gives null for a texture that is
    /// not a Texture2D.
    /// </summary>
    private void ReleaseHeadshotTexture()
    {
        if (this.headshotLoader != null)
        {
            this.headshotLoader.ReleaseHeadshot(this.headshotImage.texture as Texture2D);
        }
    }
}
