/*
 * A popup with a title, a message and three labeled buttons, each bound in Init to an optional
 * callback. Each press handler runs its callback, if there is one, and then closes the popup.
 */
using System;
using pellaNo.UI;
using UnityEngine;

public class ThreeButtonPopup : Popup
{
    [SerializeField]
    private gtUIText title;

    [SerializeField]
    private gtUIText message;

    [SerializeField]
    private gtButton topLeftBtn;

    [SerializeField]
    private gtButton topRightBtn;

    [SerializeField]
    private gtButton bottomBtn;

    private Action TopLeftButtonPressed;

    private Action TopRightButtonPressed;

    private Action BottomButtonPressed;

    public void Init(string title, string message, string topLeftText, string topRightText
        , string bottomText, Action topLeftCallback, Action topRightCallback, Action bottomCallback)
    {
        this.title.text = title;
        this.message.text = message;

        topLeftBtn.SetButtonText(topLeftText);
        topRightBtn.SetButtonText(topRightText);
        bottomBtn.SetButtonText(bottomText);

        // Callbacks may be null; the press handlers then only close the popup.
        TopLeftButtonPressed = topLeftCallback;
        TopRightButtonPressed = topRightCallback;
        BottomButtonPressed = bottomCallback;
    }

    public void OnTopLeftButtonPressed()
    {
        // The callback runs before OnCloseButton here, the reverse of the order in SimplePopup and
        // UnpaidItemsPopup.
        if (TopLeftButtonPressed != null)
        {
            TopLeftButtonPressed();
        }

        OnCloseButton();
    }

    public void OnTopRightButtonPressed()
    {
        if (TopRightButtonPressed != null)
        {
            TopRightButtonPressed();
        }

        OnCloseButton();
    }

    public void OnBottomButtonPressed()
    {
        if (BottomButtonPressed != null)
        {
            BottomButtonPressed();
        }

        OnCloseButton();
    }
}
