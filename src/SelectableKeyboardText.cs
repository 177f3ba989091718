/*
 * Opens the keyboard through the inherited SetKeyboardActive, on Start when autoSelect is set and
 * on each pointer click, and calls UpdateText every frame.
 */
using pellaNo.UI;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
///  Dependencies: Utility/ExtendedKeyboard.prefab
/// </summary>
public class SelectableKeyboardText : KeyboardText, IPointerClickHandler
{
    [SerializeField]
    private bool autoSelect = true;

    private void Start()
    {
        if (autoSelect) // automatically invoke keyboard.
        {
            SetKeyboardActive(true, text.text, false);
        }
    }

    private void Update()
    {
        UpdateText();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicking opens the keyboard even when autoSelect is false.
        SetKeyboardActive(true, text.text, false);
    }
}
