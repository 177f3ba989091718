// Stand-in for Zenmetor's Android social bridge (Zenmetor.Plugins.ASocial): Facebook and Google
// Play Games. No one is signed in on this machine: a login or sign-in answers with a failure,
// there is no profile, no friends and no invited friends, and nothing is posted or submitted.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.Plugins.ASocial
{
    public class FacebookEventArgs : EventArgs
    {
        public enum FaceBookLoginStatus
        {
            OpenDownloadTask,
            Failed
        }

        private readonly FaceBookLoginStatus status;

        public FacebookEventArgs(FaceBookLoginStatus status)
        {
            this.status = status;
        }

        public FaceBookLoginStatus GetStatus()
        {
            return status;
        }
    }

    public class FacebookFeedEventArgs : EventArgs
    {
        public enum FacebookFeedStatus
        {
            Posted,
            Failed
        }

        private readonly FacebookFeedStatus status;

        public FacebookFeedEventArgs(FacebookFeedStatus status)
        {
            this.status = status;
        }

        public FacebookFeedStatus GetStatus()
        {
            return status;
        }
    }

    public class FacebookRequestEventArgs : EventArgs
    {
        public enum FacebookRequestStatus
        {
            Sent,
            Failed
        }

        private readonly FacebookRequestStatus status;

        public FacebookRequestEventArgs(FacebookRequestStatus status)
        {
            this.status = status;
        }

        public FacebookRequestStatus GetStatus()
        {
            return status;
        }
    }

    public class FacebookUser
    {
        public string id;

        public string name;
    }

    public class RetrievedLeaderboardScoresArgs : EventArgs
    {
    }

    public static class Facebook
    {
        public enum AppRequestType
        {
            Invite,
            InviteTitle
        }

        public enum FeedType
        {
            Title,
            Description,
            Link
        }

        public static event EventHandler<FacebookEventArgs> FacebookLoginHandler;

        public static event EventHandler<FacebookFeedEventArgs> FacebookFeedPostCompleteHandler;

        public static event EventHandler<FacebookRequestEventArgs> FacebookRequestCompleteHandler;

        public static event EventHandler FacebookUserInfoRetrievalSuccessHandler;

        public static event EventHandler FacebookUserInfoRetrievalFailedHandler;

        public static event EventHandler FriendsDataRetrievalComplete;

        public static void Init()
        {
            Debug.Log("ASocial.Facebook: Init");
        }

        public static bool IsLoggedIn()
        {
            return false;
        }

        /// <summary>
        /// Answers at once that the login failed.
        /// </summary>
        public static void Login()
        {
            Debug.Log("ASocial.Facebook: login failed (not signed in)");
            if (FacebookLoginHandler != null)
            {
                FacebookLoginHandler(null, new FacebookEventArgs(FacebookEventArgs.FaceBookLoginStatus.Failed));
            }
        }

        public static void Logout()
        {
            Debug.Log("ASocial.Facebook: Logout");
        }

        public static string GetID()
        {
            return string.Empty;
        }

        public static string GetName()
        {
            return string.Empty;
        }

        /// <summary>
        /// Answers at once that the request was not sent.
        /// </summary>
        public static void Request(Dictionary<AppRequestType, string> requestParams)
        {
            Debug.Log("ASocial.Facebook: request not sent (not signed in)");
            if (FacebookRequestCompleteHandler != null)
            {
                FacebookRequestCompleteHandler(null, new FacebookRequestEventArgs(FacebookRequestEventArgs.FacebookRequestStatus.Failed));
            }
        }

        /// <summary>
        /// Answers at once that nothing was posted.
        /// </summary>
        public static void Post(Dictionary<FeedType, string> feedParams, bool showDialog)
        {
            Debug.Log("ASocial.Facebook: nothing posted (not signed in)");
            if (FacebookFeedPostCompleteHandler != null)
            {
                FacebookFeedPostCompleteHandler(null, new FacebookFeedEventArgs(FacebookFeedEventArgs.FacebookFeedStatus.Failed));
            }
        }

        /// <summary>
        /// Answers at once that nothing was posted.
        /// </summary>
        public static void PostPhoto(string path)
        {
            Debug.Log("ASocial.Facebook: photo " + path + " not posted (not signed in)");
            if (FacebookFeedPostCompleteHandler != null)
            {
                FacebookFeedPostCompleteHandler(null, new FacebookFeedEventArgs(FacebookFeedEventArgs.FacebookFeedStatus.Failed));
            }
        }

        public static IEnumerable<string> GetInvitedFriendIds()
        {
            return new List<string>();
        }

        public static IList<FacebookUser> GetFriendsWithApp()
        {
            return new List<FacebookUser>();
        }
    }

    public static class PlayGameServices
    {
        public static event EventHandler onConnectedToPGSHandler;

        public static event EventHandler onDisconnectedFromPGSHandler;

        public static event EventHandler onConnectionToPGSFailed;

        public static event EventHandler<RetrievedLeaderboardScoresArgs> onLeaderboardScoresRetrievalCompleteHandler;

        public static event EventHandler<RetrievedLeaderboardScoresArgs> onLeaderboardScoresRetrievalCompleteNoDataHandler;

        public static event EventHandler onLeaderboardScoresRetrievalFailedHandler;

        public static bool IsSignedIn
        {
            get { return false; }
        }

        public static void Init(bool signInOnStart, bool enableSavedGames, int maxSnapshots)
        {
            Debug.Log("ASocial.PlayGameServices: Init");
        }

        /// <summary>
        /// Answers at once that the connection failed.
        /// </summary>
        public static void SignIn()
        {
            Debug.Log("ASocial.PlayGameServices: sign-in failed (not signed in)");
            if (onConnectionToPGSFailed != null)
            {
                onConnectionToPGSFailed(null, EventArgs.Empty);
            }
        }

        public static void ShowAchievements()
        {
            Debug.Log("ASocial.PlayGameServices: ShowAchievements");
        }

        public static void ShowLeaderboards()
        {
            Debug.Log("ASocial.PlayGameServices: ShowLeaderboards");
        }

        public static void UpdateProgress(string achievementId, float progress)
        {
            Debug.Log("ASocial.PlayGameServices: progress of " + achievementId + " not sent (not signed in)");
        }

        public static void UnlockAchievement(string achievementId)
        {
            Debug.Log("ASocial.PlayGameServices: " + achievementId + " not unlocked (not signed in)");
        }

        public static float GetAchievementProgress(string achievementId)
        {
            return 0f;
        }

        public static void SubmitScore(string leaderboardId, long score)
        {
            Debug.Log("ASocial.PlayGameServices: score " + score + " for " + leaderboardId + " not submitted (not signed in)");
        }

        public static string GetPlayerID()
        {
            return string.Empty;
        }

        public static string GetDisplayName()
        {
            return string.Empty;
        }
    }
}
