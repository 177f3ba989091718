/*
 * Routes Facebook login, logout, profile, friends and invite calls to ASocial_Wrapper.Instance,
 * and quietly does nothing or returns false when that instance is null. Several methods first
 * check the "sdk_facebook" kill switch and return early when it is active. OnPostLoadInit
 * initializes the wrapper and subscribes the session-opened and login-failed handlers, so login
 * results are logged only after it has run. Profile images come straight from Prime31.Facebook
 * rather than the wrapper. The virtual handlers only log under LoggerTag, and subclasses can
 * override them.
 */
using System;
using System.Collections.Generic;
using static Zenmetor.Plugins.ASocial.Facebook;
using pellaNo.Objects;
using Prime31;
using UnityEngine;

namespace pellaNo.Social
{
    /// <summary>
    /// This class is intended to be the interface for performing social networking functions
	/// of Facebook.
    /// </summary>
    public class gtFacebook : gtStaticComponent<gtFacebook>
    {
        /// <summary>
        /// Category used by every handler's gtLogger.Log call.
        /// </summary>
        private const string LoggerTag = "social";

        [SerializeField]
        private string[] readPermissions;

        [SerializeField]
        private string[] publishPermissions;

        [SerializeField]
        private string appId = string.Empty;

        /// <summary>
        /// Permissions granted in the current session, which HasPublishPermissions compares
        /// against.
        /// </summary>
        private List<string> currentSessionPermissions = new List<string>();

        /// <summary>
        /// Open a Facebook session allowing the user the opportunity to log in if necessary.
        /// If already logged in, will callback with success.
        /// </summary>
        public void LogIn()
        {
			if( ASocial_Wrapper.Instance != null )
			{
				ASocial_Wrapper.Instance.LoginFB();
			}
        }

        public void ReauthorizeWithPublishPermissions()
        {
        }

        /// <summary>
        /// Tells if currently logged into the Facebook session.
        /// </summary>
        /// <returns>Like I said! Are we logged in or not.</returns>
        public bool IsLoggedIn()
        {
			// A missing wrapper counts as logged out.
			if( ASocial_Wrapper.Instance != null )
			{
				return ASocial_Wrapper.Instance.IsFacebookLoggedIn();
			}
			return false;
        }

        public void LogOut()
        {
			if( ASocial_Wrapper.Instance != null )
			{
            	ASocial_Wrapper.Instance.LogoutFB();
			}

            // The VariableTable's "sendCIDSRequest" value is reset to 0 even when no wrapper
            // exists and no logout call was made.
            VariableTable table = GameManager.Instance.GetGtComponent<VariableTable>();
            table.SetValue("sendCIDSRequest", 0);
        }

        public bool HasPublishPermissions()
        {
            // This is true only when every configured publish permission is in
            // currentSessionPermissions. Array.TrueForAll returns true for an empty array, so zero
            // configured permissions gives true, and a null array throws ArgumentNullException.
            return Array.TrueForAll(publishPermissions, (permission) => currentSessionPermissions.Contains(permission));
        }

        public void PostToWall(string message, Action<string, object> callback)
        {
        }

        public void PostToWall(byte[] imageData, string message, Action<string, object> callback)
        {
        }

        public void GetMe(Action<string, FacebookMeResult> callback)
        {
			if( ASocial_Wrapper.Instance != null )
			{
				ASocial_Wrapper.Instance.GetMe(callback);
			}
        }

        public void GetFriends(Action<string, FacebookFriendsResult> callback)
        {
			if( ASocial_Wrapper.Instance != null )
			{
				ASocial_Wrapper.Instance.GetFriends(callback);
			}
        }

        public void GetProfileImage(string profileId, Action<string, Texture2D> callback)
        {
			// When the kill switch is on, the callback is never invoked, so callers must not wait
			// on it.
			if(KillSwitchManager.IsKilled("sdk_facebook")) { return; }

            // The loaded texture is paired with the requested profileId so that overlapping
            // requests can be matched to their users. A null callback is ignored.
            Prime31.Facebook.instance.fetchProfileImageForUserId(profileId, (loadedTexture) =>
            {
                if (callback != null)
                {
                    callback(profileId, loadedTexture);
                }
            });
        }

        public bool CanUseFacebookComposer()
        {
			// This returns false whether or not the kill switch is active.
			if(KillSwitchManager.IsKilled("sdk_facebook")) { return false; }	
			return false;
        }

        public void ShowFacebookComposer(string message, string localImagePath)
        {
			if(KillSwitchManager.IsKilled("sdk_facebook")) { return; }
        }

        public void ShowInviteWindow(string inviteTitle, string inviteMessage)
        {
            if (KillSwitchManager.IsKilled("sdk_facebook"))
			{
				return;
			}

            // Without an app id, an error is logged and no invite is sent.
            if (string.IsNullOrEmpty(appId))
            {
                gtLogger.LogError("gtFacebook", "Tried to show the invite window without having set the Facebook app id for the game.");
            }
            else
            {
                Dictionary<string, string> args = new Dictionary<string, string>();
                args.Add("app_id", appId);
                args.Add("title", inviteTitle);
                args.Add("message", inviteMessage);

                // The wrapper receives the invite text keyed by AppRequestType: the message under
                // Invite and the title under InviteTitle.
                Dictionary<AppRequestType, string> cfIviteLocData = new Dictionary<AppRequestType, string>();
                cfIviteLocData.Add(AppRequestType.Invite, inviteMessage);
				cfIviteLocData.Add(AppRequestType.InviteTitle, inviteTitle);

				if( ASocial_Wrapper.Instance != null )
				{
					ASocial_Wrapper.Instance.RequestFacebookInvite( cfIviteLocData );
				}
            }

        }

        public override void OnPostLoadInit()
        {
            base.OnPostLoadInit();

            // With the kill switch active, neither initialization nor handler subscription
            // happens, so the session and login-failure handlers never fire.
            if (KillSwitchManager.IsKilled("sdk_facebook"))
            {
                gtLogger.Log("FACEBOOK killswitch is active");
                return;
            }
			if( ASocial_Wrapper.Instance != null )
			{
				ASocial_Wrapper.Instance.InitFB();
				
	            // These subscriptions connect the wrapper's login outcomes to the logging handlers
	            // below.
	            ASocial_Wrapper.Instance.OnFacebookLogin += HandleSessionOpenedEvent;
	            ASocial_Wrapper.Instance.OnFacebookLoginFail += HandleLoginFailedEvent;
			}
        }

        protected virtual void HandleSessionOpenedEvent()
        {
            gtLogger.Log(LoggerTag, "Facebook session opened successfully.");
        }

        protected virtual void HandlePreLoginSucceededEvent()
        {
            gtLogger.Log(LoggerTag, "Facebook Pre Login event.");
        }

        protected virtual void HandleLoginFailedEvent(P31Error error)
        {
            // The error is formatted with ToString, so a null error would throw here.
            gtLogger.Log(LoggerTag, "Facebook login failed with error: {0}", error.ToString());
        }

        protected virtual void HandleDialogCompletedWithUrlEvent(string urlEvent)
        {
            gtLogger.Log(LoggerTag, "Facebook dialog completed with url: {0}", urlEvent);
        }

        protected virtual void HandleDialogFailedEvent(P31Error error)
        {
            gtLogger.Log(LoggerTag, "Facebook dialogue failed with error: {0}", error.ToString());
        }

        protected virtual void HandleGraphRequestCompletedEvent(object graphRequestReponse)
        {
            gtLogger.Log(LoggerTag, "Facebook graph request completed with response: {0}", graphRequestReponse);
        }

        protected virtual void HandleGraphRequestFailedEvent(P31Error error)
        {
            gtLogger.Log(LoggerTag, "Facebook graph request failed with error: {0}", error.ToString());
        }

        protected virtual void HandleFacebookComposerCompletedEvent(bool isSuccessful)
        {
            gtLogger.Log(LoggerTag, "Facebook composer completed. isSuccessful={0}", isSuccessful);
        }

        protected virtual void HandleReauthorizationSucceededEvent()
        {
            gtLogger.Log(LoggerTag, "Facebook reauthorization successful!");
        }

        protected virtual void HandleReauthorizationFailedEvent(P31Error error)
        {
            gtLogger.Log(LoggerTag, "Facebook reauthorization failed.");
        }

        protected virtual void HandleShareDialogSucceededEvent(string data)
        {
            gtLogger.Log(LoggerTag, "Facebook share dialogue succeeded with data: {0}", data);
        }

        protected virtual void HandleShareDialogFailedEvent(P31Error error)
        {
            gtLogger.Log(LoggerTag, "Facebook share dialogue failed with error: {0}", error.ToString());
        }

        private void UpdatePermissions()
        {
        }

    }
}
