// Stand-in for Prime31's Facebook plug-in: the result records the game fills in and reads, and a
// profile image fetch that finds nothing because no one is signed in on this machine.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public class P31Error
    {
        public string message = string.Empty;

        public override string ToString()
        {
            return message;
        }
    }

    public class FacebookMeResult
    {
        public string id;

        public string name;

        public string first_name;

        public string last_name;
    }

    public class FacebookFriend
    {
        public string id;

        public string name;
    }

    public class FacebookFriendsResult
    {
        public List<FacebookFriend> data = new List<FacebookFriend>();
    }

    public class Facebook
    {
        public static readonly Facebook instance = new Facebook();

        /// <summary>
        /// Not signed in, so there is no profile image: the callback receives null.
        /// </summary>
        public void fetchProfileImageForUserId(string userId, Action<Texture2D> completionHandler)
        {
            Debug.Log("Prime31.Facebook: no profile image for " + userId + " (not signed in)");
            if (completionHandler != null)
            {
                completionHandler(null);
            }
        }
    }
}
