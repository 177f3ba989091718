/*
 * Offers a Facebook login with listed rewards. Init sets the title and message and adds one
 * RewardUIItem per reward under the reward parent. The login press hooks FacebookManager's popup
 * handlers to the login success and failure events, starts the login and closes the popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class FacebookLoginPopup : Popup
{
    [SerializeField]
    private pellaNo.UI.gtUIText title;
    [SerializeField]
    private pellaNo.UI.gtUIText message;
    [SerializeField]
    private GameObject rewardParent;
    [SerializeField]
    private RewardUIItem rewardPrefab;

    public void Init(string title, string text, List<pellaNo.GameSystems.TaskCurrency> rewards)
    {
        this.title.text = title;
        this.message.text = text;
        if (rewards != null)
        {
            foreach (var reward in rewards)
            {
                RewardUIItem instance = Instantiate<RewardUIItem>(this.rewardPrefab);
                instance.SetRewardIcon(reward.Name, false);
                // An amount of 20 is shown as "+20".
                instance.RewardText = "+" + reward.Amount;
                instance.transform.SetParent(this.rewardParent.transform);
            }
        }
    }

    public void HandleLoginPressed()
    {
        FacebookManager facebookManager = GameManager.Instance.GetGtComponent<FacebookManager>();
        // Handlers are attached before LogIn so that this login's result reaches them; the failure
        // hook is skipped when the social wrapper has no instance.
        facebookManager.OnFacebookLogin += facebookManager.OnFacebookLoginFromPopup;
        if (ASocial_Wrapper.Instance != null)
        {
            ASocial_Wrapper.Instance.OnFacebookLoginFail += facebookManager.OnFacebookFailLoginFromPopup;
        }
        facebookManager.LogIn();
        OnCloseButton();
    }
}
