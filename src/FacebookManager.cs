using Prime31;
using System;
using System.Collections.Generic;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Social;
using UnityEngine;

/// <summary>
/// Facebook manager. Handles logging in and out of facebook, posting to facebook, and retrieving friends.
/// </summary>
public class FacebookManager : gtFacebook
{
    public delegate void OnFbFail(string err);

    public event Action OnFacebookLogin;
    public OnFbFail OnFacebookLoginFail;

    private List<TaskCurrency> facebookLoginRewards;
    /// <summary>
    /// Gets or sets the facebook login rewards.
    /// </summary>
    /// <value>The facebook login rewards.</value>
    public List<TaskCurrency> FacebookLoginRewards
    {
        set { facebookLoginRewards = value; }
    }

    /// <summary>
    /// Called on login success after getting the game profile, handles popping up the customizer popup
    /// </summary>
    public void OnFacebookLoginFromPopup()
    {
        // The handlers unsubscribe themselves, so the rewards are granted once per subscription
        // even if the session opens again.
        OnFacebookLogin -= OnFacebookLoginFromPopup;
        if (ASocial_Wrapper.Instance != null) ASocial_Wrapper.Instance.OnFacebookLoginFail -= OnFacebookFailLoginFromPopup;
        // Assumes FacebookLoginRewards was set before login; a null list throws here.
        for (int i = 0; i < facebookLoginRewards.Count; i++)
            GameManager.Instance.GetGtComponent<RewardManager>().GenerateReward(Camera.main.transform.position, facebookLoginRewards[i].Name, facebookLoginRewards[i].Amount, string.Empty, true);
        // Set after the rewards are generated.
        GameManager.Instance.GetGtComponent<VariableTable>().SetValue("FacebookLoggedIn", 1);
    }

    /// <summary>
    /// Called when the fb session fails to login
    /// </summary>
    /// <param name="err">Error info from ASocial_Plugin.</param>
    public void OnFacebookFailLoginFromPopup(P31Error err)
    {
        // On failure the success handler is removed too, so a later successful login does not
        // grant the popup rewards.
        OnFacebookLogin -= OnFacebookLoginFromPopup;
        if (ASocial_Wrapper.Instance != null) ASocial_Wrapper.Instance.OnFacebookLoginFail -= OnFacebookFailLoginFromPopup;
    }

    /// <summary>
    /// Handles the session opened event.
    /// </summary>
    protected override void HandleSessionOpenedEvent()
    {
        base.HandleSessionOpenedEvent();
        // The base handler runs first so subscribers see the opened session.
        if (OnFacebookLogin != null)
            OnFacebookLogin();
    }

    /// <summary>
    /// Handles the login failed event.
    /// </summary>
    /// <param name="error">Error.</param>
    protected override void HandleLoginFailedEvent(P31Error error)
    {
        base.HandleLoginFailedEvent(error);
        if (OnFacebookLoginFail != null)
            OnFacebookLoginFail(error.message);
    }
}
