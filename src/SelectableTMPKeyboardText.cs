/*
 * Works like the plain keyboard text, but keeps its text in the gtTMPUIText field and hides an
 * optional placeholder object when the keyboard is opened or when the field already holds text.
 */
using pellaNo.UI;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
///  Dependencies: Utility/ExtendedKeyboard.prefab
/// </summary>
public class SelectableTMPKeyboardText : KeyboardText, IPointerClickHandler
{ 
    /// <summary>
    /// Overrides the inherited Text so that reads and writes go to tmpText.
    /// </summary>
    public override string Text
    {
        get
        {
            return tmpText.text;
        }
        set
        {
            tmpText.text = value;
        }
    }
    
    [SerializeField]
    protected gtTMPUIText tmpText;
    
    [SerializeField]
    private GameObject placeholderObject;

    [SerializeField]
    private bool autoSelect = true;

    private void Start()
    {
        // The placeholder is hidden whenever text is already present, even if autoSelect is off.
        if (!string.IsNullOrEmpty(Text) && placeholderObject != null)
        {
            placeholderObject.SetActive(false);
        }

        if (autoSelect) // automatically invoke keyboard.
        {
            if (placeholderObject != null)
            {
                placeholderObject.SetActive(false);
            }
            SetKeyboardActive(true, tmpText.text, true);
        }
    }

    private void Update()
    {
        UpdateText();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (placeholderObject != null)
        {
            placeholderObject.SetActive(false);
        }
        SetKeyboardActive(true, tmpText.text, true);
    }
}
