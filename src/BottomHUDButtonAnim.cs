using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Class that handles different graphical states for BottomHudButtons.
/// </summary>
public class BottomHUDButtonAnim : MonoBehaviour,
    IPointerEnterHandler, IPointerDownHandler, IPointerExitHandler, IPointerUpHandler
{
    #region Inspector Variables
    [SerializeField]
    private Animator anim = null;

    [SerializeField]
    private string normalAnimName = string.Empty;

    [SerializeField]
    private string highlightedAnimName = string.Empty;

    [SerializeField]
    private string pressedAnimName = string.Empty;
    #endregion

    /// <summary>
    /// Called on hover, plays the hightlighted animation
    /// </summary>
    /// <param name="eventData"></param>
    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        if (anim != null && !string.IsNullOrEmpty(highlightedAnimName))
        {
            anim.Play(highlightedAnimName);
        }
    }

    /// <summary>
    /// Called on press, plays the pressed animation
    /// </summary>
    /// <param name="eventData"></param>
    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        if (anim != null && !string.IsNullOrEmpty(pressedAnimName))
        {
            anim.Play(pressedAnimName);
        }
    }

    /// <summary>
    /// Called when the pointer exits the button collider, plays the normal animation
    /// </summary>
    /// <param name="eventData"></param>
    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        if (anim != null && !string.IsNullOrEmpty(normalAnimName))
        {
            anim.Play(normalAnimName);
        }
    }

    /// <summary>
    /// Plays the normal animation when the button is released
    /// </summary>
    /// <param name="eventData"></param>
    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        if (anim != null && !string.IsNullOrEmpty(normalAnimName))
        {
            anim.Play(normalAnimName);
        }
    }
}
