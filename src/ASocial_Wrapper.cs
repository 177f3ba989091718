using AJavaTools;
using Zenmetor.Plugins.ASocial;
using Prime31;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base social wrapper and singleton. Init picks the store-specific subclass; the Facebook flow is
/// shared by all subclasses.
/// </summary>
public class ASocial_Wrapper
{
	public enum FacebookLoginStep
	{
		Info,
		Friends
	}

	protected bool mHasInitialized;

	protected string mPlayerName = string.Empty;

	protected string mPlayerId = string.Empty;

	protected bool mIsConnected;

	protected string mSocialPlatformName = string.Empty;

	protected string mMarketPrefix = string.Empty;

	/// <summary>
	/// Stays null until Init runs; Instance does not create it.
	/// </summary>
	private static ASocial_Wrapper _instance = null;

	/// <summary>
	/// Set only by LoginFB, so the combined login event fires from the step callbacks only for a
	/// login this class started.
	/// </summary>
	private bool isLoggingIn;

	private FacebookMeResult GetMeResult;

	private Action<string, FacebookMeResult> facebookGetMeCallback;

	private FacebookFriendsResult FriendsResult;

	private Action<string, FacebookFriendsResult> facebookGetFriendsCallback;

	/// <summary>
	/// Login completes only when both the info step and the friends step have reported, in either
	/// order.
	/// </summary>
	private bool infoStepComplete;

	private bool friendStepComplete;

	public static ASocial_Wrapper Instance
	{
		get
		{
			return _instance;
		}
	}

	public event Action OnMarketLoginSuccess;

	public event Action<string> OnMarketLoginFailed;

	public event Action OnMarketLogout;

	public event Action OnFacebookLogin;

	public event Action<P31Error> OnFacebookLoginFail;

	public static void Init()
	{
		if (_instance == null)
		{
			if (AJavaTools.Properties.IsBuildAmazon())
			{
				_instance = new ASocial_Amazon_Wrapper();
			}
			else
			{
				_instance = new ASocial_PGS_Wrapper();
			}
			// Initialize runs once, when the instance is first created; later calls to Init do
			// nothing.
			_instance.Initialize();
		}
	}

	public string GetDisplayName()
	{
		if (string.IsNullOrEmpty(mPlayerName))
		{
			TryUpdatePlayerName();
		}
		return mPlayerName;
	}

	public void RefreshSocialButtons()
	{
		if (CustomAndroidUtils.Instance != null)
		{
			CustomAndroidUtils.Instance.ChangeGameCenterForAndroid();
		}
		GameObject gameObject = GameObject.Find("CanvasScreens/contacts-dev");
		ContactsScreen contactsScreen = null;
		if (gameObject != null)
		{
			contactsScreen = gameObject.GetComponent<ContactsScreen>();
		}
		if (contactsScreen != null)
		{
			contactsScreen.OnResume();
		}
		GameObject gameObject2 = GameObject.Find("CanvasScreens/options_canvas-dev");
		OptionsScreen optionsScreen = null;
		if (gameObject2 != null)
		{
			optionsScreen = gameObject2.GetComponent<OptionsScreen>();
		}
		// This refreshes the options screen when it is open.
		if (optionsScreen != null)
		{
			optionsScreen.OnResume();
		}
		// Instance is dereferenced without a null check, so this needs Init to have run first.
		if (CustomAndroidUtils.SocialLoginPopup != null && !Instance.IsSignedIn())
		{
			CustomAndroidUtils.SocialLoginPopup.OnCloseButton();
			CustomAndroidUtils.SocialLoginPopup = null;
		}
	}

	public void UpdateAchievements()
	{
		MasteryManager gtComponent = GameManager.Instance.GetGtComponent<MasteryManager>();
		if ((bool)gtComponent)
		{
			gtComponent.UpdateAllAchievements();
		}
	}

	protected virtual void Initialize()
	{
	}

	protected virtual void AddCallbacks()
	{
		global::Zenmetor.Plugins.ASocial.Facebook.FacebookLoginHandler += OnFacebookLogInSuccess;
		global::Zenmetor.Plugins.ASocial.Facebook.FacebookFeedPostCompleteHandler += OnFacebookFeedPostCompleteHandler;
		global::Zenmetor.Plugins.ASocial.Facebook.FacebookRequestCompleteHandler += OnFacebookRequestCompleteHandler;
		global::Zenmetor.Plugins.ASocial.Facebook.FacebookUserInfoRetrievalSuccessHandler += OnFacebookUserInfoSuccess;
		global::Zenmetor.Plugins.ASocial.Facebook.FacebookUserInfoRetrievalFailedHandler += OnFacebookUserInfoFailed;
		global::Zenmetor.Plugins.ASocial.Facebook.FriendsDataRetrievalComplete += OnFriendsDataRetrievalComplete;
	}

	protected virtual void RemoveCallbacks()
	{
		global::Zenmetor.Plugins.ASocial.Facebook.FacebookLoginHandler -= OnFacebookLogInSuccess;
		global::Zenmetor.Plugins.ASocial.Facebook.FacebookFeedPostCompleteHandler -= OnFacebookFeedPostCompleteHandler;
		global::Zenmetor.Plugins.ASocial.Facebook.FacebookRequestCompleteHandler -= OnFacebookRequestCompleteHandler;
		global::Zenmetor.Plugins.ASocial.Facebook.FacebookUserInfoRetrievalSuccessHandler -= OnFacebookUserInfoSuccess;
		global::Zenmetor.Plugins.ASocial.Facebook.FacebookUserInfoRetrievalFailedHandler -= OnFacebookUserInfoFailed;
		global::Zenmetor.Plugins.ASocial.Facebook.FriendsDataRetrievalComplete -= OnFriendsDataRetrievalComplete;
	}

	protected virtual IEnumerator InitializeCoroutine()
	{
		yield break;
	}

	public virtual void SignIn()
	{
	}

	public virtual bool IsSignedIn()
	{
		return false;
	}

	public virtual void ShowAchievements()
	{
	}

	public virtual void UpdateAchievementProgress(string achievementId, float achievementProgress)
	{
	}

	public virtual void UnlockAchievement(string achievementId)
	{
	}

	public virtual float GetAchievementProgress(string achievementId)
	{
		return 0f;
	}

	public virtual void ShowLeaderboards()
	{
	}

	public virtual void UpdateLeaderboard(string leaderboardId, long score)
	{
	}

	public virtual Sprite GetIconSprite()
	{
		return null;
	}

	public virtual string GetUserIdentifier()
	{
		return mPlayerId;
	}

	public virtual string GetSocialPlatformName()
	{
		return mSocialPlatformName;
	}

	public virtual void TryUpdatePlayerName()
	{
	}

	public virtual string GetMarketPrefix()
	{
		return mMarketPrefix;
	}

	public virtual void HandleOnMarketLoginSuccess()
	{
		if (this.OnMarketLoginSuccess != null)
		{
			this.OnMarketLoginSuccess();
		}
	}

	public virtual void HandleOnMarketLogout()
	{
		if (this.OnMarketLogout != null)
		{
			this.OnMarketLogout();
		}
	}

	public virtual void HandleOnMarketLoginFailed(string message)
	{
		if (this.OnMarketLoginFailed != null)
		{
			this.OnMarketLoginFailed(message);
		}
	}

	public void InitFB()
	{
		global::Zenmetor.Plugins.ASocial.Facebook.Init();
	}

	public bool IsFacebookLoggedIn()
	{
		return global::Zenmetor.Plugins.ASocial.Facebook.IsLoggedIn();
	}

	public void LogoutFB()
	{
		global::Zenmetor.Plugins.ASocial.Facebook.Logout();
		GetMeResult = null;
	}

	public void LoginFB()
	{
		gtLogger.Log("SEM: ASocial_Wrapper.LoginFB()");
		if (!global::Zenmetor.Plugins.ASocial.Facebook.IsLoggedIn())
		{
			// The progress indicator shown here is stopped either on login failure or when both
			// login steps have completed.
			AJavaTools.UI.StartIndeterminateProgress(17);
			isLoggingIn = true;
			global::Zenmetor.Plugins.ASocial.Facebook.Login();
		}
		else
		{
			// When already logged in, listeners are told right away and the info and friends steps
			// are not waited for.
			if (this.OnFacebookLogin != null)
			{
				this.OnFacebookLogin();
			}
			gtLogger.Log("SEM: Already logged in FB");
		}
		gtLogger.Log("SEM: Login succesful : " + global::Zenmetor.Plugins.ASocial.Facebook.GetID() + " Name is : " + global::Zenmetor.Plugins.ASocial.Facebook.GetName());
	}

	public void RequestFacebookInvite(Dictionary<global::Zenmetor.Plugins.ASocial.Facebook.AppRequestType, string> fbInviteParams)
	{
		if (IsFacebookLoggedIn())
		{
			global::Zenmetor.Plugins.ASocial.Facebook.Request(fbInviteParams);
			return;
		}
		// The added handler removes itself when it runs, so this invite is sent once after the
		// next OnFacebookLogin raise.
		Action handler = null;
		handler = delegate
		{
			OnFacebookLogin -= handler;
			global::Zenmetor.Plugins.ASocial.Facebook.Request(fbInviteParams);
		};
		OnFacebookLogin += handler;
		LoginFB();
	}

	public void ShareImageToFacebook(Alert popup)
	{
		gtLogger.Log("RJM", "ShareImageToFacebook, " + popup.AdditionalData);
		if (popup.AdditionalData != null)
		{
			// The cast throws if the data parses to something other than a JSON object; a parse
			// that yields null is skipped.
			SimpleJSON.JSONClass jSONClass = (SimpleJSON.JSONClass)SimpleJSON.JSON.Parse(popup.AdditionalData);
			if (jSONClass != null)
			{
				global::Zenmetor.Plugins.ASocial.Facebook.PostPhoto(jSONClass["path"]);
			}
		}
	}

	public void ShareTextToFacebook(Alert popup)
	{
		gtLogger.Log("RJM", "ShareTextToFacebook, " + popup.AdditionalData);
		string additionalData = popup.AdditionalData;
		// Everything before the first "http" is the description and the rest is the link; with no
		// "http" the store link is used.
		int num = additionalData.IndexOf("http");
		Dictionary<global::Zenmetor.Plugins.ASocial.Facebook.FeedType, string> dictionary = new Dictionary<global::Zenmetor.Plugins.ASocial.Facebook.FeedType, string>();
		dictionary[global::Zenmetor.Plugins.ASocial.Facebook.FeedType.Title] = "Style Sisters";
		if (num != -1)
		{
			dictionary[global::Zenmetor.Plugins.ASocial.Facebook.FeedType.Description] = additionalData.Substring(0, num);
			dictionary[global::Zenmetor.Plugins.ASocial.Facebook.FeedType.Link] = additionalData.Substring(num);
		}
		else
		{
			dictionary[global::Zenmetor.Plugins.ASocial.Facebook.FeedType.Description] = additionalData;
			dictionary[global::Zenmetor.Plugins.ASocial.Facebook.FeedType.Link] = CustomAndroidUtils.AndroidStoreLink;
		}
		global::Zenmetor.Plugins.ASocial.Facebook.Post(dictionary, true);
	}

	public void GetMe(Action<string, FacebookMeResult> callback)
	{
		gtLogger.Log("SEM", "ASocial_Wrapper.GetMe()");
		if (GetMeResult != null)
		{
			callback(null, GetMeResult);
		}
		else
		{
			// Callers always get a result object; a non-null first argument marks it as an empty
			// placeholder.
			callback("GetMeResult is null", new FacebookMeResult());
		}
	}

	public void GetFriends(Action<string, FacebookFriendsResult> callback)
	{
		gtLogger.Log("SEM", "ASocial_Wrapper.GetFriends()");
		if (FriendsResult != null)
		{
			callback(null, FriendsResult);
		}
		else
		{
			callback("FriendResult is null", new FacebookFriendsResult());
		}
	}

	private void OnFacebookLogInSuccess(object sender, FacebookEventArgs args)
	{
		Debug.Log("SEM: OnFacebookLogInSuccess " + args.GetStatus());
		// This status is ignored and does not end the login flow.
		if (args.GetStatus() == FacebookEventArgs.FaceBookLoginStatus.OpenDownloadTask)
		{
			return;
		}
		// The failure reset runs only when someone is subscribed to OnFacebookLoginFail, so with
		// no subscriber the flags and progress indicator are left as they are.
		if (this.OnFacebookLoginFail != null && args.GetStatus() == FacebookEventArgs.FaceBookLoginStatus.Failed)
		{
			isLoggingIn = false;
			infoStepComplete = false;
			friendStepComplete = false;
			AJavaTools.UI.StopIndeterminateProgress();
			P31Error obj = new P31Error();
			this.OnFacebookLoginFail(obj);
		}
	}

	private void OnFacebookFeedPostCompleteHandler(object sender, FacebookFeedEventArgs args)
	{
		Debug.Log("SEM: onFacebookFeedPostCompleteHandler" + args.GetStatus());
	}

	private void OnFacebookRequestCompleteHandler(object sender, FacebookRequestEventArgs args)
	{
		Debug.Log("SEM: onFacebookRequestCompleteHandler" + args.GetStatus());
		if (args.GetStatus() == FacebookRequestEventArgs.FacebookRequestStatus.Sent)
		{
			Debug.Log("SEM: onFacebookRequestCompleteHandler " + global::Zenmetor.Plugins.ASocial.Facebook.GetInvitedFriendIds().Count());
			foreach (string current in global::Zenmetor.Plugins.ASocial.Facebook.GetInvitedFriendIds())
			{
				Debug.Log("SEM: GetInvitedFriends " + current);
			}
		}
	}

	private void OnFacebookUserInfoSuccess(object sender, EventArgs args)
	{
		Debug.Log("SEM: OnFacebookUserInfoSuccess - " + args + " details-> " + global::Zenmetor.Plugins.ASocial.Facebook.GetID() + " " + global::Zenmetor.Plugins.ASocial.Facebook.GetName());
		if (ACS_Wrapper.Instance != null)
		{
			ACS_Wrapper.Instance.SetUserData("facebookId", "fb_" + global::Zenmetor.Plugins.ASocial.Facebook.GetID());
		}
		FacebookMeResult facebookMeResult = new FacebookMeResult();
		facebookMeResult.id = global::Zenmetor.Plugins.ASocial.Facebook.GetID();
		facebookMeResult.name = global::Zenmetor.Plugins.ASocial.Facebook.GetName();
		// Throws if the returned name is null. The text before the first space becomes the first
		// name and the rest the last name; a one-word name leaves both unset.
		int num = facebookMeResult.name.IndexOf(" ");
		if (num >= 0 && num < facebookMeResult.name.Length)
		{
			facebookMeResult.first_name = facebookMeResult.name.Substring(0, num);
			facebookMeResult.last_name = facebookMeResult.name.Substring(num + 1);
		}
		GetMeResult = facebookMeResult;
		FacebookLoginStepComplete(FacebookLoginStep.Info);
	}

	private void OnFacebookUserInfoFailed(object sender, EventArgs args)
	{
		Debug.Log("SEM: OnFacebookUserInfoFailed()");
		// A failed info fetch still counts as the info step done, so login can complete with no
		// profile.
		GetMeResult = null;
		FacebookLoginStepComplete(FacebookLoginStep.Info);
	}

	private void OnFriendsDataRetrievalComplete(object sender, EventArgs args)
	{
		gtLogger.Log("SEM", "ASocial_Wrapper.OnFriendsDataRetrievalComplete()");
		// Replaced on each retrieval, so an empty or null list leaves an empty result rather than
		// a stale one.
		FriendsResult = new FacebookFriendsResult();
		IList<FacebookUser> list = global::Zenmetor.Plugins.ASocial.Facebook.GetFriendsWithApp();
		if (list == null || list.Count == 0)
		{
			gtLogger.Log("SEM", "ASocial.Facebook.GetFriendsWithApp() returned null!!!");
			FacebookLoginStepComplete(FacebookLoginStep.Friends);
			return;
		}
		foreach (FacebookUser item in list)
		{
			FacebookFriend facebookFriend = new FacebookFriend();
			facebookFriend.id = item.id;
			facebookFriend.name = item.name;
			gtLogger.Log("SEM", "ASocial_Wrapper.GetFriends() - f.id = " + item.id + ", f.name = " + item.name);
			FriendsResult.data.Add(facebookFriend);
		}
		FacebookLoginStepComplete(FacebookLoginStep.Friends);
	}

	private void FacebookLoginStepComplete(FacebookLoginStep loginStep)
	{
		switch (loginStep)
		{
		case FacebookLoginStep.Info:
			infoStepComplete = true;
			break;
		case FacebookLoginStep.Friends:
			friendStepComplete = true;
			break;
		}
		// The flags are cleared after success, so each login raises OnFacebookLogin once.
		if (infoStepComplete && friendStepComplete && isLoggingIn && IsFacebookLoggedIn())
		{
			isLoggingIn = false;
			infoStepComplete = false;
			friendStepComplete = false;
			try
			{
				if (this.OnFacebookLogin != null)
				{
					this.OnFacebookLogin();
				}
			}
			catch (Exception ex)
			{
				gtLogger.Log("ASocial_Wrapper", "Caught exception while executing OnFacebookLogin() - " + ex.Message);
			}
			finally
			{
				AJavaTools.UI.StopIndeterminateProgress();
			}
		}
	}
}
