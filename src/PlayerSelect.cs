/*
 * Runs the new-player screen and lets the player recover an existing save through Facebook or the
 * platform social login. Once startStarted is set, the other buttons ignore input. Start begins
 * the game, deletes server saves recorded in savesToDelete and waits for the headshot before the
 * next scene. UseSaveButtonClicked opens a popup whose two callbacks sign in, subscribe handlers
 * that unsubscribe themselves, and request save info for an id derived from the account. OnLoaded
 * then shows found saves and records them for later deletion, or offers the other login, using
 * tryingGcLogin to tell which one was just tried.
 */
using UnityEngine;
using System.Collections;
using pellaNo;
using Prime31;
using pellaNo.Objects;
using pellaNo.Utilities;
using System.Collections.Generic;
using pellaNo.Manager;
using pellaNo.UI;
using pellaNo.GameSystems;

public class PlayerSelect : MonoBehaviour
{
	private SaveFoundPopup socialLoginPopup;
	private PopupManager popupManager;
	private SaveGameManager saveManager;
	private FacebookManager facebookManager;
	private ListManager listMan;

	/// <summary>
	/// True after the platform login was attempted and false after Facebook. OnLoaded uses it to
	/// offer the other network.
	/// </summary>
	private bool tryingGcLogin = false;
	private bool startStarted = false;
	private bool sexSet = false;

	/// <summary>
	/// Serialized fallback name. UseSaveButtonClicked overwrites it when the platform wrapper
	/// exists.
	/// </summary>
	public string storeName;
	
	[SerializeField] private AvatarSelecter avatarSelecter;
	[SerializeField] private gtToggle girlSexButton;
	[SerializeField] private gtToggle boySexButton;
	[SerializeField] private GameObject introPostScene;
	[SerializeField] private GameObject useSavedGameButton;
	
	private Player player;
	
	/// <summary>
	/// Filled by OnLoaded. Saves are deleted from the server only when the player presses Start;
	/// browsing saves alone never deletes them.
	/// </summary>
	private List<pellaNo.Manager.gtSaveGameInfo> savesToDelete = new List<pellaNo.Manager.gtSaveGameInfo>();
	
	private void Start()
	{
		facebookManager = GameManager.Instance.GetGtComponent<FacebookManager>();
		saveManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
		popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
		player = GameManager.Instance.GetGtComponent<Player>();
		listMan = GameManager.Instance.GetGtComponent<ListManager>();

		// When the "saving" kill switch is on, the save-recovery entry point is hidden.
		if (KillSwitchManager.IsKilled ("saving")) {
			useSavedGameButton.SetActive(false);
		} else {
			useSavedGameButton.SetActive(true);
		}
	}

	public void Update()
	{
		// Syncs the toggles with the player's sex once, on the first Update after Start.
		if (!sexSet)
		{
			SetSelectedSexButton();
			sexSet = true;
		}
	}
	
	public void SexButtonClicked(int sexInt)
	{
		if (startStarted)
			return;
		
		// sexInt is cast directly to Player.SexType. A click on the sex already chosen changes
		// nothing.
		if ((int)player.Sex != sexInt)
		{
			avatarSelecter.SetSex((Player.SexType)sexInt);
			
			SetSelectedSexButton();
		}
	}
	
	public void StartButtonClicked()
	{
		if (startStarted)
			return;

		// Set first, so repeated taps and the other buttons are ignored while startup proceeds.
		startStarted = true;
		player.CommitPlayerSelected();
		
		GameManager.Instance.GetGtComponent<AdManager>().InitializeSDKs ();

		// Only delete save game data if user has entered "Start Game" on their PlayerSelect
		if (savesToDelete != null)
		{
			foreach (gtSaveGameInfo saveGameInfo in savesToDelete)
			{
				saveManager.DeleteSaveDataFromServer(saveGameInfo);
			}
			savesToDelete.Clear();
		}


		if (CustomAndroidUtils.Instance != null)
		{
			CustomAndroidUtils.Instance.PlayerSelected();
		}

		SocialManager socialMgr = GameManager.Instance.GetGtComponent<SocialManager>();
		if (ASocial_Wrapper.Instance != null && ASocial_Wrapper.Instance.IsSignedIn() && socialMgr != null)
		{
			socialMgr.HandleGameCenterAuthenticated();
		}

		StartCoroutine(WaitForHeadGen());
	}
	
	private IEnumerator WaitForHeadGen()
	{
		int sanityBreakout = 0;
		// Waits at most 100 end-of-frame yields. If the headshot never appears, the flow continues
		// anyway after about 100 frames.
		while (!GameManager.Instance.GetGtComponent<HeadshotStudio>().HeadshotExists(player.PlayerId) && sanityBreakout < 100)
		{
			sanityBreakout ++;
			yield return new WaitForEndOfFrame();
		}
		
		// The intro prefab, when assigned, replaces the direct transition to the default scene.
		if (introPostScene != null)
		{
			Instantiate(introPostScene);
		}
		else
		{
			gtSceneManager.Instance.StartSceneTransition(GameManager.Instance.GetGtComponent<SceneManager>().GetDefaultScene());
		}
	}
	
	
	public void KustomizeButtonClicked()
	{
		if (startStarted)
			return;
		
		GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Customization", "player_select", string.Empty);
	}
	
	public void RandomizeButtonClicked()
	{
		if (startStarted)
			return;
		
		player.CustomizationHandler.Randomize(false);
	}

	public void UseSaveButtonClicked()
	{
		if (startStarted)
			return;

		// storeName is refreshed before the texts are built. The platform button says "Use" when
		// already signed in and "Login to" otherwise.
		if(popupManager)
		{
			if (ASocial_Wrapper.Instance != null)
			{
				storeName = ASocial_Wrapper.Instance.GetSocialPlatformName();
			}
			string androidButtonText = "Login to " + storeName;
			if (ASocial_Wrapper.Instance != null && ASocial_Wrapper.Instance.IsSignedIn())
			{
				androidButtonText = "Use " + storeName;
			}
			socialLoginPopup = popupManager.PopupSocialLoginForSave(
				"Log In", 
				"You'll need to log in to Facebook or " + storeName + " so we can find your save game.",
				"Login to Facebook", 
				androidButtonText, 
				LoginFacebook, 
				LoginAndroid);

		}
	}

	/// <summary>
	/// Used as the OK callback of the failure popups, so dismissing one reopens the login choice.
	/// </summary>
	public void OpenSaveWindowCB(SimplePopup popup)
	{
		UseSaveButtonClicked();
	}

	public void OnPrivacyButton()
	{
		if (startStarted)
			return;

		if (GameManager.Instance.Links.ContainsKey("privacy"))
		{
			Application.OpenURL(GameManager.Instance.Links["privacy"]);
		}
	}
	
	//Helpers
	private void SetSelectedSexButton()
	{
		if (player.Sex == Player.SexType.girl)
		{
			girlSexButton.isOn = true;
			boySexButton.isOn = false;
		}
		else
		{
			girlSexButton.isOn = false;
			boySexButton.isOn = true;
		}
	}

	private void LoginFacebook()
	{
		tryingGcLogin = false;
		
		if (socialLoginPopup)
		{
			socialLoginPopup.StartLoading("Finding your saved game using Facebook...", -1);
		}
		
		if(facebookManager)
		{

			// When Facebook is already logged in, handlers are skipped and the profile is fetched
			// directly.
			if(facebookManager.IsLoggedIn())
			{
				gtLogger.Log("---Player is already logged in. Handling FB login right away.---");
                HandleFacebookLoggedIn();
			}
			else 
			{
				facebookManager.OnFacebookLogin += HandleFacebookLoggedIn;
				facebookManager.OnFacebookLoginFail += HandleFacebookLoginFailed;
				facebookManager.LogIn();
			}
		}
		else
		{
			if (socialLoginPopup)
			{
				socialLoginPopup.EndLoading();
			}
			gtLogger.LogError("manager", "Facebook manager is null. Couldn't use facebook to load save.");
		}
	}
	
	private void LoginAndroid()
	{
		tryingGcLogin = true;
		
		if (socialLoginPopup)
		{
			socialLoginPopup.StartLoading("Finding your saved game using " + storeName + "...", -1);
		}
		
		// A missing wrapper goes down the same failure path as a failed sign-in.
		if (ASocial_Wrapper.Instance == null)
		{
			HandleGameCenterAuthenticateFailed("ASocial_Wrapper.Instance == null");
			return;
		}

		if (ASocial_Wrapper.Instance.IsSignedIn())
		{
			HandleGameCenterAuthenticated();
		}
		else
		{
			// Handlers unsubscribe themselves on success or failure, as the Facebook ones do.
			ASocial_Wrapper.Instance.OnMarketLoginSuccess += HandleGameCenterAuthenticated;
			ASocial_Wrapper.Instance.OnMarketLoginFailed += HandleGameCenterAuthenticateFailed;
			CustomAndroidUtils.SocialLoginPopup = socialLoginPopup;
			ASocial_Wrapper.Instance.SignIn();
		}
	}
	
	private void LoginGameCenter()
	{
		tryingGcLogin = true;
		
		if (socialLoginPopup)
		{
			socialLoginPopup.StartLoading("Finding your saved game using Game Center...", -1);
		}
	}
	
	private void LoadTestingSave(params string[] testStrings)
	{
		saveManager.LoadSaveInfoFromServer(OnLoaded, saveManager.TestServerId);
	}
	
	private void HandleFacebookGetMe_BothNetworks(string errorString, FacebookMeResult result)
	{
		
	}
	
	private void HandleFacebookLoggedIn()
	{
		// The returned profile id is prefixed with "fb_" to form the save lookup key in
		// HandleFacebookGetMe.
		facebookManager.GetMe(HandleFacebookGetMe);

		facebookManager.OnFacebookLogin -= HandleFacebookLoggedIn;
		facebookManager.OnFacebookLoginFail -= HandleFacebookLoginFailed;
	}
	
	private void HandleFacebookLoginFailed(string error)
	{
		gtLogger.LogError("social", "Error getting facebook player data. Can't load save data from FB account!: " + error);
		facebookManager.OnFacebookLogin -= HandleFacebookLoggedIn;
		facebookManager.OnFacebookLoginFail -= HandleFacebookLoginFailed;
		
		string title = listMan.GetRandomItem (gtHelpers.Hash("popup_text:fb_login_fail_title"));
		string message = listMan.GetRandomItem (gtHelpers.Hash("popup_text:fb_login_fail"));

		popupManager.PopupSimple(title, message, "ok", OpenSaveWindowCB, "popup_generic", true);
		
		if (socialLoginPopup)
		{
			socialLoginPopup.OnCloseButton();
		}
	}
	
	private void HandleFacebookGetMe(string errorString, FacebookMeResult result)
	{
		if (string.IsNullOrEmpty(errorString))
		{	
			// get the facebook saved game
			saveManager.LoadSaveInfoFromServer(OnLoaded, "fb_" + result.id);
		}
		else
		{
			gtLogger.LogError("social", "Error getting facebook player data. Can't load save data from FB account!: " + errorString);

			string title = listMan.GetRandomItem (gtHelpers.Hash("popup_text:fb_login_fail_title"));
			string message = listMan.GetRandomItem (gtHelpers.Hash("popup_text:fb_login_fail"));

			popupManager.PopupSimple(title, message, "ok", OpenSaveWindowCB, "popup_generic", true);
			
			if (socialLoginPopup)
			{
				socialLoginPopup.OnCloseButton();
			}
		}
	}
	
	private void HandleGameCenterAuthenticated()
	{
		if (ASocial_Wrapper.Instance != null)
		{
			ASocial_Wrapper.Instance.OnMarketLoginSuccess -= HandleGameCenterAuthenticated;
			ASocial_Wrapper.Instance.OnMarketLoginFailed -= HandleGameCenterAuthenticateFailed;
			// The save lookup key is the market prefix joined to the platform user identifier.
			saveManager.LoadSaveInfoFromServer(OnLoaded, ASocial_Wrapper.Instance.GetMarketPrefix() + ASocial_Wrapper.Instance.GetUserIdentifier());
		}
	}
	
	private void HandleGameCenterAuthenticateFailed(string error)
	{
		if (ASocial_Wrapper.Instance != null)
		{
			ASocial_Wrapper.Instance.OnMarketLoginSuccess -= HandleGameCenterAuthenticated;
			ASocial_Wrapper.Instance.OnMarketLoginFailed -= HandleGameCenterAuthenticateFailed;
		}
		if (socialLoginPopup)
		{
			socialLoginPopup.EndLoading();
		}
		
		// Failure ends the loading state, shows a retry popup whose OK reopens the login choice,
		// and closes the login popup.
		popupManager.PopupSimple("Whoops!", "We were unable to sign you in to " + storeName + ". Please try signing in again.", "ok", OpenSaveWindowCB, "popup_generic", true);
		
		if (socialLoginPopup)
		{
			socialLoginPopup.OnCloseButton();
		}
	}
	
	private void OnLoaded(gtSaveGameInfo[] saveGameInfos)
	{
		// If no save data is found, offer to try the other login
		if (saveGameInfos == null || saveGameInfos.Length == 0)
		{
			if (socialLoginPopup)
			{
				// Any pending confirm is ended before a new one is set, so only one offer to try
				// the other network is showing.
				if (socialLoginPopup.IsConfirming)
				{
					socialLoginPopup.EndConfirm();
				}
				
				socialLoginPopup.EndLoading();
				
				if (tryingGcLogin)
				{
					socialLoginPopup.SetConfirm(LoginFacebook, 
					                            "Login to Facebook",
					                            "No Save Game", 
					                            "We were unable to find a saved game tied to your " + storeName + " account. " +
					                            "Please try logging in to Facebook.");
				}
				else
				{
					socialLoginPopup.SetConfirm(LoginAndroid, 
					                            "Login to "+storeName,
					                            "No Save Game", 
					                            "We were unable to find a saved game tied to your Facebook account. " +
					                            "Please try logging in to " + storeName + ".");
				}
			}
		}
		else // If save data is found, call popup to ask user to import or ignore
		{
			if (socialLoginPopup)
			{
				socialLoginPopup.OnCloseButton();
			}
			
			if (popupManager)
			{
				// The found-save popup is shown first. The saves are then recorded so that Start
				// can delete them later.
				popupManager.PopupSaveGameFound(saveGameInfos);
				
				// add the save info to the list. dont add dupes.
				// Note: There really shouldn't be dupes when this function is being called.
				foreach (gtSaveGameInfo save in saveGameInfos)
				{
					bool dupe = false;
					
					foreach (gtSaveGameInfo savesToPotentiallyDelete in savesToDelete)
					{
						// same object or same account counts as a dupe
						if (save == savesToPotentiallyDelete || 
						    save.accountId == savesToPotentiallyDelete.accountId)
						{
							dupe = true;
							break;
						}
					}
					
					if (!dupe)
					{
						savesToDelete.Add(save);
					}
				}
			}
		}
	}
}
