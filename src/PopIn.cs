/*
 * Opens the UI screen picked in the inspector by its fixed name through the UIManager when
 * clicked, doing nothing if that manager is not found.
 */
using UnityEngine;
using System;

public class PopIn : MonoBehaviour {

    public enum UIScreens
    {
        CUSTOMIZATION,
        SELFIE,
        CONTACTS
    }

    [SerializeField]
    private UIScreens screenToOpen;

	public void OnClicked()
    {
        UIManager uim = GameManager.Instance.GetGtComponent<UIManager>();
        if (uim != null)
        {
            // Each enum value maps to one screen name, e.g. SELFIE opens "Selfie".
            switch(screenToOpen)
            {
                case UIScreens.CUSTOMIZATION:
                    uim.OpenScreen("Customization", null, String.Empty);
                    break;

                case UIScreens.SELFIE:
                    uim.OpenScreen("Selfie", null, String.Empty);
                    break;

                case UIScreens.CONTACTS:
                    uim.OpenScreen("Contacts", null, String.Empty);
                    break;

            }
        }
    }
}
