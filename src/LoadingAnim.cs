using UnityEngine;

/// <summary>
/// ###Doc
/// This is the generic class for the popup loading screen.  It sets the text that lets the user know what the loading screen is doing (long.)
///####Prefabs
/// Each becomes a post
/// - loading_popup : a recreation of the default loading screen, with its own custom text handling 
///####SERIALIZED FIELDS
///-loadingText - the actual text that changes color and state for the user.
/// </summary>

using pellaNo.UI;   //For gtUIText

public class LoadingAnim : MonoBehaviour
{
    #region Serialized Fields

    public gtUIText loadingText;

    #endregion

    public void SetLoadingText(string loadingText)
    {
        // The parameter hides the field of the same name, so "this." is needed to reach the field.
        this.loadingText.text = loadingText;
    }

}
