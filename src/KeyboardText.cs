using pellaNo;
using pellaNo.UI;
using UnityEngine;

/// <summary>
/// Encapsulates common behaviour of keyboards on the device like showing, hiding, with onselected and ondone and going from invalid to valid state
/// </summary>
public class KeyboardText : MonoBehaviour
{
    public delegate void KeyboardSubmitted(string text);
    public event KeyboardSubmitted OnKeyboardSubmitted;
    public delegate void KeyboardSelected(bool isSelected);
    public event KeyboardSelected OnKeyboardSelected;

    [SerializeField]
    protected gtUIText text;
    protected TouchScreenKeyboard keyboard;
    [SerializeField]
    protected int characterLimit = 100;
    protected string previousText = string.Empty;

    public void CloseKeyboard()
    {
        if (keyboard != null)
        {
            keyboard.active = false;
            keyboard = null;
        }
    }

    public bool IsKeyboardActive()
    {
        return keyboard != null && keyboard.active;
    }

    /// <summary>
    /// Meant to be polled. It handles live typing, then cancel, then done, in that priority.
    /// </summary>
    protected void UpdateText()
    {
        try
        {
            if (keyboard != null)
            {
                if (keyboard.text == null)
                {
                    // Normalised so that the Length check and Text assignment below do not see
                    // null.
                    keyboard.text = string.Empty;
                }

                if (IsKeyboardActive())
                {
                    if (keyboard.text.Length > characterLimit)
                    {
                        // Example: with a limit of 100, 120 typed characters are cut to the first
                        // 100.
                        keyboard.text = TruncateToCharLimit(keyboard.text);
                    }
                    if (Text != null)
                        Text = keyboard.text;
                }
                else if (keyboard.wasCanceled)
                {
                    if (Text != null)
                        Text = previousText;

                    //need to clear the keyboard focus so that the game doesn't hang
                    if (OnKeyboardSelected != null)
                    {
                        OnKeyboardSelected(false);
                    }
                    keyboard = null;
                }
                else if (keyboard.done)
                {
                    if (OnKeyboardSubmitted != null)
                    {
                        OnKeyboardSubmitted(keyboard.text);
                    }
                    else
                    {
                        gtCrittercism.LeaveBreadcrumb("onKeyBoardSubmitted is null");
                    }
                    // Cleared after submit so that done is reported only once.
                    keyboard = null;
                }
            }
        }
        catch (System.Exception ex)
        {
            gtCrittercism.LeaveBreadcrumb("Keyboardtext Stacktrace : " + ex.StackTrace);
            gtCrittercism.LogHandledException(ex);
        }
    }

    // Callers cannot be from inside a nested property, only a normal property, because we want
    // set to be the 'way' any resulting text is set.
    public virtual string Text
    {
        get
        {
            return text.text;
        }
        set
        {
            text.text = value;
        }
    }

    public int CharacterLimit
    {
        get
        {
            return characterLimit;
        }
        set
        {
            characterLimit = value;
        }
    }

    /// <summary>
    /// setKeyboardActive(true) should be set from anywhere you want to activate the keyboard, but make sure to do
    /// it from gui events(doing it in the update will 'pop open' your keyboard on phones without user interaction
    /// </summary>
    protected void SetKeyboardActive(bool isActive, string previousText, bool useEmojiKeyboard = false)
    {
        // Stores previousText so that a cancel can restore it.
        if (isActive)
        {
            this.previousText = previousText;
            // See https://forum.unity3d.com/threads/ios-8-2s-emoji-keyboard-no-longer-exists.438134/#post-3006202
            // We use the emoji keyboard for Emporio since we need to post emoji, but we can't do that
            // for editbox since editbox doesn't allow emojis.
            if (useEmojiKeyboard)
            {
                keyboard = TouchScreenKeyboard.Open(Text, TouchScreenKeyboardType.Default);
            }
            else
            {
                keyboard = TouchScreenKeyboard.Open(Text, TouchScreenKeyboardType.ASCIICapable);
            }
            // Seeds the keyboard with the current text, so editing starts from what is shown.
            keyboard.text = Text;
            if (OnKeyboardSelected != null)
            {
                OnKeyboardSelected(isActive);
            }
        }
        else
        {
            if (keyboard != null)
            {
                // When the keyboard is hidden after a cancel, the text set before it opened is put
                // back.
                if (keyboard.wasCanceled && text != null)
                {
                    text.text = previousText;
                }

                keyboard.active = false;
            }
        }
    }

    protected string TruncateToCharLimit(string str)
    {
        try
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            // A negative characterLimit makes Substring throw, and the catch then returns empty.
            return str.Substring(0, Mathf.Min(str.Length, characterLimit));
        }
        catch (System.Exception ex)
        {
            gtCrittercism.LeaveBreadcrumb("In TruncateToCharLimit ");
            gtCrittercism.LogHandledException(ex);
            return string.Empty;
        }
    }
}
