/*
 * A sticker placed in a selfie. It answers pointer hits on its image and on its delete and buy
 * buttons, and forwards clicks to the delegates together with its option and image. SetLockedState
 * shows the locked marker and the buy button and tints the image.
 */
using pellaNo.UI;
using UnityEngine;

public class SelfieSticker : MonoBehaviour, ISelfieClickListener
{
    public delegate void StickerDelegate(SelfieCustOption stickerOption, gtImage sticker);

    /// <summary>
    /// The empty default delegates let a callback be invoked with no subscriber; HandleClick still
    /// guards against it being set to null.
    /// </summary>
    public StickerDelegate OnDeleteButton = delegate 
    { 
        //Do nothing.
    };

    public StickerDelegate OnBuyButton = delegate
    {
        //Do nothing.
    };

    [SerializeField]
    private gtImage stickerImage;
    [SerializeField]
    private RectTransform deleteButton;
    [SerializeField]
    private RectTransform buyButton;
    [SerializeField]
    private GameObject lockedIndicator;
    [SerializeField]
    private Color lockedOverlayColour;

    public SelfieCustOption selfieCustOption;

    public bool CanHandlePointerEvent(Vector3 screenPosition, Camera eventCam)
    {
        return IsScreenPositionInRectTrans(deleteButton, screenPosition, eventCam)
            || IsScreenPositionInRectTrans(buyButton, screenPosition, eventCam)
            || RectTransformUtility.RectangleContainsScreenPoint(stickerImage.rectTransform, screenPosition, eventCam);
    }

    public void HandleClick(Vector3 screenPosition, Camera eventCam)
    {
        // Buy is checked before delete, so when a point falls on both buttons only buy fires.
        if (IsScreenPositionInRectTrans(buyButton, screenPosition, eventCam) && OnBuyButton != null)
        {
            OnBuyButton(selfieCustOption, stickerImage);
        }
        else if (IsScreenPositionInRectTrans(deleteButton, screenPosition, eventCam) && OnDeleteButton != null)
        {
            OnDeleteButton(selfieCustOption, stickerImage);
        }
    }

    public void SetLockedState(bool isLocked, Color tintColour)
    {
        lockedIndicator.SetActive(isLocked);
        stickerImage.color = tintColour;
        // The buy button is shown only while the sticker is locked.
        buyButton.gameObject.SetActive(isLocked);
    }

    private bool IsScreenPositionInRectTrans(RectTransform rectTrans, Vector3 screenPosition, Camera eventCam)
    {
        // Using activeInHierarchy means a hidden button, such as buy on an unlocked sticker,
        // captures no hits.
        return rectTrans.gameObject.activeInHierarchy
			&& RectTransformUtility.RectangleContainsScreenPoint(rectTrans, screenPosition, eventCam);
    }
}
