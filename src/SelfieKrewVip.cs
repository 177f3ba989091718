/*
 * Controls a VIP character placed in a selfie. It reports whether a pointer hits its rect or its
 * delete button, raises OnDeleteButton for delete clicks, and tints the character while its VIP or
 * emotion option is locked. Lock changes have no visible effect until SetUp has supplied the
 * character factory. The character's display object may not exist yet, so the tint is applied by a
 * coroutine that waits for it.
 */
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Rendering;
using System.Collections;
using UnityEngine;

public class SelfieKrewVip : MonoBehaviour, ISelfieClickListener
{
    public delegate void KrewVipDelegate();
    public event KrewVipDelegate OnDeleteButton;

    [SerializeField]
	private RectTransform deleteButtonRect;
    [SerializeField]
    private GameObject lockIcon;

    private gtCharacterFactory krewVipFactory;
    private RectTransform selectableRect;
    /// <summary>
    /// The locked tint stays white until SetUp provides a colour.
    /// </summary>
    private Color lockedTintColour = Color.white;
    private bool isVipLocked;
    private bool isEmotionLocked;

    public ISelfieCustData vipData;
    public ISelfieCustData emotionData;

    public void SetVipLocked(bool isLocked)
    {
        isVipLocked = isLocked;
        UpdateLockedState();
    }

    public void SetEmotionLocked(bool isLocked)
    {
        isEmotionLocked = isLocked;
        UpdateLockedState();
    }

    public void SetUp(gtCharacterFactory factory, Color lockTintColour)
    {
        krewVipFactory = factory;
        lockedTintColour = lockTintColour;
    }

    #region Unity Lifecycle
    private void Awake()
    {
        selectableRect = transform as RectTransform;
    }
    #endregion

    public bool CanHandlePointerEvent(Vector3 screenPosition, Camera eventCam)
    {
        // The delete button is checked separately, so it still counts where it extends outside the
        // selectable rect.
        return IsScreenPositionInDeleteButton(screenPosition, eventCam) 
			|| RectTransformUtility.RectangleContainsScreenPoint(selectableRect, screenPosition, eventCam);
    }

    public void HandleClick(Vector3 screenPosition, Camera eventCam)
    {
		if (IsScreenPositionInDeleteButton(screenPosition, eventCam) && OnDeleteButton != null)
		{
			OnDeleteButton();
		}
    }

    private void UpdateLockedState()
    {
        if (krewVipFactory != null)
        {
            // Either lock alone keeps the character shown as locked.
            bool isLocked = isVipLocked || isEmotionLocked;

            lockIcon.SetActive(isLocked);

            // Any earlier tint coroutine still waiting is stopped so that the latest state wins;
            // nothing starts while the object is inactive, because coroutines cannot run then.
            StopAllCoroutines();
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(SetTintColor(krewVipFactory, isLocked));
            }
        }
    }

    private IEnumerator SetTintColor(gtCharacterFactory factory, bool shouldDisplayAsLocked)
    {
        // This polls once per frame until the factory has created its display object.
        while (factory.GetDisplayObjectInstance() == null)
        {
            yield return null;
        }

        gtFlashScene flashScene = krewVipFactory.GetDisplayObjectInstance().GetComponent<gtFlashScene>();
        if (flashScene != null)
        {
            flashScene.tintColour = shouldDisplayAsLocked ? lockedTintColour : Color.white;
        }
    }

    private bool IsScreenPositionInDeleteButton(Vector3 screenPosition, Camera eventCam)
    {
        return deleteButtonRect.gameObject.activeSelf 
			&& RectTransformUtility.RectangleContainsScreenPoint(deleteButtonRect, screenPosition, eventCam);
    }
}
