/*
 * Builds and sends social-feed HTTP requests through gtRequest, and turns the server's JSON
 * replies into SocialPostData objects. MakePost puts the post into the URL as Base64 JSON and
 * sends the image bytes as the request body. MakePost_AWSUpload instead sends the JSON in the
 * body, then uploads the image file to the S3 bucket and key the server returns. Feed fetches and
 * likes report back through the OnGetGlobalFeed and OnLikePost delegates, while posting reports
 * through a callback passed to each call. Feed and like replies are parsed by ProcessPostsJson and
 * ProcessFeedPostData, post replies by ProcessPostJson and ProcessPostData, and all of them use
 * TryInt for numeric fields.
 */
using System;
using System.Collections.Generic;
using System.Text;


using pellaNo;
using pellaNo.Manager;
using pellaNo.Web;

using UnityEngine;

using MiniJSON;

public class SocialNetworkLayer : MonoBehaviour {
    /// <summary>
    /// Fallback TTL, sent as the post's "ttl" whenever the remote constant "server_feed_post_ttl"
    /// cannot be read.
    /// </summary>
    private const uint DefaultServerPostTTL = 2592000;
    /// <summary>
    /// Salts passed to request.Send or SendBinaryFile, one for each kind of endpoint: like, post,
    /// and global feed.
    /// </summary>
    private const string SaltLike = "SALT_LIKE_PLACEHOLDER";
    private const string SaltPost = "SALT_POST_PLACEHOLDER";
    private const string SaltFeedGlobal = "SALT_FEED_GLOBAL_PLACEHOLDER";

    /// <summary>
    /// Read fresh on every access, so a remote constant that changes at runtime is picked up by the
    /// next post; returns the default when the network manager or its RemoteConstantManager is
    /// missing.
    /// </summary>
    public static uint ServerPostTTL {
        get {
            var remoteConstantManager = gtGameManager.Instance.GetGtComponent<gtNetworkManager>();
            if (remoteConstantManager != null && remoteConstantManager.RemoteConstantManager != null) {
                return remoteConstantManager.RemoteConstantManager.Get<uint>("server_feed_post_ttl", DefaultServerPostTTL);
            }

            return DefaultServerPostTTL;
        }
    }

    /// <summary>
    /// Looked up from the Player component on every use and sent to the server as poster_id, liker,
    /// or feed owner.
    /// </summary>
    private string playerId {
        get {
            return GameManager.Instance.GetGtComponent<Player>().PlayerId;
        }
    }

    /// <summary>
    /// Called with the parsed feed, or with null when the request fails, the response cannot be
    /// parsed, or the "feed" kill switch is on.
    /// </summary>
    public delegate void HandleFeed (List<SocialPostData> posts);
    public HandleFeed OnGetGlobalFeed;

    /// <summary>
    /// Called only with the first post of a successful like response; a failed or empty response
    /// does not call it.
    /// </summary>
    public delegate void HandlePost (SocialPostData post);
    public HandlePost OnLikePost;

    /// <summary>
    /// Creates a new GameObject that already has this component attached and returns that
    /// component; each call makes a separate object.
    /// </summary>
    public static SocialNetworkLayer GetNetworkLayerGameObject () {
        GameObject go = new GameObject("SocialNetworkLayer",
                                       new System.Type[] { typeof(SocialNetworkLayer) });
        return go.GetComponent<SocialNetworkLayer>();
    }

    /// <summary>
    /// Sends a post to recipientId with optional image bytes, and calls makePostComplete with the
    /// created post, or null on failure. A null postData is logged and returns before any request
    /// is made, so the callback is never called in that case.
    /// </summary>
    public void MakePost (string recipientId, SocialPostData postData,
                          byte[] imageData, Action<SocialPostData> makePostComplete) {
        if (postData == null) {
            gtLogger.LogError("socnet", "MakePost() called with null postData");
            return;
        }

        gtRequest request = gtRequest.GetRequestGameObject("MakePostRequest");

        var feedData = new Dictionary<string, object>();
        feedData["post_text"] =   postData.PostText;
        feedData["life_time"] =   postData.LifeTime;
        feedData["gig_id"] =      postData.GigId;
        feedData["is_project"] =  postData.IsProjectItem;
        feedData["project_stars"] = postData.ProjectStars;
        // video_id is sent only when the post carries video data; the parsers later resolve it
        // back through SocialNetwork.GetVideoPost.
        if (postData.VideoData != null) {
            feedData["video_id"] = postData.VideoData.VideoId;
        }

        var postBody = new Dictionary<string, object>();
        bool haveImage = imageData != null;
        postBody["post_type"] = (int)postData.PostType;
        postBody["poster_id"] = playerId;
        // The category depends only on whether image bytes were passed, not on what they contain.
        postBody["category"] = haveImage ? "selfie" : "generic";
        postBody["ttl"] = ServerPostTTL;
        postBody["feedData"] = feedData;

        // The JSON body is UTF-8 encoded and then Base64 encoded so it can travel in the URL path;
        // the image bytes take the request body instead.
        string postDataString = Convert.ToBase64String(Encoding.UTF8.GetBytes(Json.Serialize(postBody)));
        string endpoint = string.Format("/feed_post_nb64/{0}/{1}", recipientId, postDataString);

        request.Init();
        request.SetEndpoint(endpoint);
        request.Method = gtRequest.RequestMethod.Post;
        request.ByteData = imageData;
        // The handler is attached before SendBinaryFile so the completion callback is registered
        // before the request starts.
        request.CallOnComplete += (gtResponse response) => {
            OnMakePostComplete(response, makePostComplete);
        };
        request.SendBinaryFile(SaltPost);
    }

    /// <summary>
    /// Same post body as MakePost, except the video_id is never added and there is no Base64 step.
    /// The image is not sent with this request: after the server replies, UploadPostToAWS uploads
    /// the file at imagePath.
    /// </summary>
    public void MakePost_AWSUpload (string recipientId, SocialPostData postData,
                          string imagePath, Action<SocialPostData> makePostComplete) {
        if (postData == null) {
            gtLogger.LogError("socnet", "MakePost() called with null postData");
            return;
        }

        gtRequest request = gtRequest.GetRequestGameObject("MakePostRequest");

        var feedData = new Dictionary<string, object>();
        feedData["post_text"] =   postData.PostText;
        feedData["life_time"] =   postData.LifeTime;
        feedData["gig_id"] =      postData.GigId;
        feedData["is_project"] =  postData.IsProjectItem;
        feedData["project_stars"] = postData.ProjectStars;

        var postBody = new Dictionary<string, object>();
        bool haveImage = imagePath != null;
        postBody["post_type"] = (int)postData.PostType;
        postBody["poster_id"] = playerId;
        postBody["category"] = haveImage ? "selfie" : "generic";
        postBody["ttl"] = ServerPostTTL;
        postBody["feedData"] = feedData;

        string endpoint = string.Format("/feed_post_url/{0}", recipientId);

        request.Init();
        request.SetEndpoint(endpoint);
        request.Method = gtRequest.RequestMethod.Post;
        request.BodyData = Json.Serialize(postBody);
        // The upload starts before the caller's callback runs. On a non-200 status both handlers
        // log the error, and the callback still gets null.
        request.CallOnComplete += (gtResponse response) => {
            UploadPostToAWS(response, imagePath);
            OnMakePostComplete(response, makePostComplete);
        };
        request.Send(SaltPost);
    }

    /// <summary>
    /// A timestamp of 0 adds no filter. For example, numPosts 20 with afterTimestamp 1500 requests
    /// "/feed_global/{playerId}?count=20&amp;after=1500".
    /// </summary>
    public gtRequest GetGlobalFeedAfter (int numPosts, uint afterTimestamp= 0) {
        string afterPostTime = afterTimestamp > 0 ? "&after=" + afterTimestamp : string.Empty;
        return GetGlobalFeed(numPosts, afterPostTime);
    }

    /// <summary>
    /// Like GetGlobalFeedAfter but adds "&amp;before=". The returned request is null when the feed
    /// kill switch is on.
    /// </summary>
    public gtRequest GetGlobalFeedBefore (int numPosts, uint beforeTimestamp=0) {
        string beforePostTime = beforeTimestamp > 0 ? "&before=" + beforeTimestamp : string.Empty;
        return GetGlobalFeed(numPosts, beforePostTime);
    }

    /// <summary>
    /// Sends a like for post.Id by post.AuthorId, along with the liker's id, fame and URL-escaped
    /// name; the result comes back through OnLikePost. A null post is logged and nothing is sent.
    /// </summary>
    public void LikePost (SocialPostData post, double playerFame, string playerName) {
        if (post == null) {
            gtLogger.LogError("socnet", "LikePost() called with no post!");
            return;
        }

        gtRequest request = gtRequest.GetRequestGameObject("LikePostRequest");
        string endpoint = string.Format("/like/{0}/{1}?liker={2}&fame={3}&name={4}",
                                        post.AuthorId, post.Id, playerId, playerFame, WWW.EscapeURL(playerName));

        request.Init();
        request.SetEndpoint(endpoint);
        request.Method = gtRequest.RequestMethod.Post;
        request.CallOnComplete += OnLikePostComplete;
        request.Send(SaltLike);
    }

    /// <summary>
    /// Continues MakePost_AWSUpload: it reads result.upload_info.bucket and .key from the post
    /// response and passes them with imagePath to AWSManager.UploadFile. It stops with an error log
    /// at the first missing or wrongly typed piece.
    /// </summary>
    void UploadPostToAWS (gtResponse response, string imagePath) {
        if (response.StatusCode != 200) {
            gtLogger.LogError("Feed", string.Format("Received {0} status code from feed_post - {1}",
                                                    response.StatusCode, response.GetStatusString()));
            return;
        }

        Dictionary<string, object> json = Json.Deserialize(response.ResponseString) as Dictionary<string, object>;
        if (json == null) {
            gtLogger.LogError("Feed", "Received null JSON!");
            return;
        }

        Dictionary<string, object> uploadInfo = json.ContainsKey("upload_info") ? json["upload_info"] as Dictionary<string, object> : null;
        if (uploadInfo == null) {
            gtLogger.LogError("Feed", "Upload Info JSON is null!");
            return;
        }

        string bucket = uploadInfo["bucket"] as string;
        string key = uploadInfo["key"] as string;
        if (bucket == null || key == null) {
            gtLogger.LogError("Feed", "Received invalid S3 Bucket or Key");
            return;
        }

        AWSManager awsManager = gtGameManager.Instance.GetGtComponent<AWSManager>();
        awsManager.UploadFile(bucket, key, imagePath, null);
    }

    /// <summary>
    /// Logs are cleared first, so the success or error entry and the raw response logged last make
    /// up this request's log. The callback always runs, getting null on any non-200 status or
    /// unparseable body.
    /// </summary>
    void OnMakePostComplete (gtResponse response, Action<SocialPostData> makePostComplete) {
        gtLogger.ClearLogs();

        SocialPostData post = null;
        if (response.StatusCode == 200) {
            gtLogger.LogSuccess("socnet", "MakePost succeeded!");
            post = ProcessPostJson(response.ResponseString);
        } else {
            gtLogger.LogError("socnet", "MakePost failed with status {0} {1}",
                              response.StatusCode, response.GetStatusString());
        }

        if (makePostComplete != null) {
            makePostComplete(post);
        }

        gtLogger.Log("socnet", response.ResponseString);
    }

    /// <summary>
    /// results starts as an empty list so the Count check is safe on a non-200 status;
    /// ProcessPostsJson can still return null, which is why results is also null-checked.
    /// </summary>
    void OnLikePostComplete (gtResponse response) {
        gtLogger.ClearLogs();

        List<SocialPostData> results = new List<SocialPostData>();
        if (response.StatusCode == 200) {
            gtLogger.LogSuccess("socnet", "Like Post succeeded!");
            results = ProcessPostsJson(response.ResponseString);
        } else {
            gtLogger.LogError("socnet", " Like Post failed with status {0} {1}",
                              response.StatusCode, response.GetStatusString());
        }

        if (OnLikePost != null && results != null && results.Count > 0 && results[0] != null)
            OnLikePost(results[0]);

        gtLogger.Log("socnet", response.ResponseString);
    }

    /// <summary>
    /// Shared by GetGlobalFeedAfter and GetGlobalFeedBefore. When the "feed" kill switch is on,
    /// listeners get null at once and no request is made, so callers must handle a null return.
    /// </summary>
    gtRequest GetGlobalFeed (int numPosts, string timeFilter) {
        if (KillSwitchManager.IsKilled("feed")) {
            if (OnGetGlobalFeed != null)
                OnGetGlobalFeed(null);
            return null;
        }

        gtRequest request = gtRequest.GetRequestGameObject("GetGlobalFeedRequest");
        string endpoint = string.Format("/feed_global/{0}?count={1}{2}", playerId, numPosts, timeFilter);

        request.Init();
        request.SetEndpoint(endpoint);
        request.Method = gtRequest.RequestMethod.Get;
        request.CallOnComplete += OnGetGlobalFeedComplete;
        request.Send(SaltFeedGlobal);

        return request;
    }

    /// <summary>
    /// A non-200 status leaves results null, so listeners cannot tell a failure from an unparseable
    /// feed; a feed with no posts arrives as an empty list.
    /// </summary>
    void OnGetGlobalFeedComplete (gtResponse response) {
        List<SocialPostData> results = null;
        if (response.StatusCode == 200) {
            gtLogger.LogSuccess("socnet", "GetGlobalFeed succeeded!");
            results = ProcessPostsJson(response.ResponseString);
        } else {
            gtLogger.LogError("socnet", "GetGlobalFeed failed with status {0} {1}",
                              response.StatusCode, response.GetStatusString());
        }

        if (OnGetGlobalFeed != null)
            OnGetGlobalFeed(results);

        gtLogger.Log("socnet", response.ResponseString);
    }

    /// <summary>
    /// Accepts "posts" either at the top level or inside "result", and returns null when neither
    /// holds a list. Entries that fail ProcessFeedPostData are skipped, so three array entries with
    /// one bad one give a list of two.
    /// </summary>
    List<SocialPostData> ProcessPostsJson (string jsonString) {
        Dictionary<string, object> jsonDict = Json.Deserialize(jsonString) as Dictionary<string, object>;
        if (jsonDict == null) {
            gtLogger.LogError("socnet", "Failed to parse feed json: {0}", jsonString);
            return null;
        }

        List<object> postsArray = null;
        if (!jsonDict.ContainsKey("posts")) {
            if (jsonDict.ContainsKey("result")) {
                var resultDict = jsonDict["result"] as Dictionary<string, object>;
                if (resultDict == null || !resultDict.ContainsKey("posts")) {
                    gtLogger.LogError("socnet", "Server's feed response contained no posts section: {0}", jsonString);
                    return null;
                }
                postsArray = resultDict["posts"] as List<object>;
            }
            else {
                gtLogger.LogError("socnet", "Server's feed response contained no posts section: {0}", jsonString);
                return null;
            }
        }
        else {
            postsArray = jsonDict["posts"] as List<object>;
        }

        if (postsArray == null) {
            gtLogger.LogError("socnet", "Failed to parse feed json's 'posts' element: {0}", jsonString);
            return null;
        }

        List<SocialPostData> posts = new List<SocialPostData>();
        foreach (object postObject in postsArray) {
            SocialPostData newPost = ProcessFeedPostData(postObject, jsonString);
            if (newPost != null) {
                posts.Add(newPost);
            }
        }

        return posts;
    }

    /// <summary>
    /// Parses one feed entry; it must have post_id, poster_id, raw_ts, post_type and data, all
    /// present and non-null. post_id and poster_id are cast straight to string, and is_project to
    /// bool.
    /// </summary>
    SocialPostData ProcessFeedPostData (object postObject, string jsonString) {
        Dictionary<string, object> postDict = postObject as Dictionary<string, object>;
        if (postDict == null) {
            gtLogger.LogWarning("socnet", "Failed to parse post json in feed json: {0}", jsonString);
            return null;
        }

        var requiredFields = new List<string> { "post_id", "poster_id", "raw_ts", "post_type", "data" };
        foreach (string field in requiredFields) {
            if (!postDict.ContainsKey(field)) {
                gtLogger.LogWarning("socnet", "Post json didn't contained required field '{0}': {1}", field, jsonString);
                return null;
            }
            if (postDict[field] == null) {
                gtLogger.LogWarning("socnet", "Post json contained a null required field '{0}': {1}", field, jsonString);
                return null;
            }
        }

        SocialPostData post = new SocialPostData();
        post.Id = (string)postDict["post_id"];
        post.AuthorId = (string)postDict["poster_id"];
        // raw_ts passes through TryInt, so a value that does not parse becomes 0 before the cast
        // to uint.
        post.PostTime = (uint)TryInt("raw_ts", postDict, jsonString);
        post.PostType = (SocialPostData.PostTypes)TryInt("post_type", postDict, jsonString);
        post.IsProjectItem = postDict.ContainsKey("is_project") ? (bool)postDict["is_project"] : false;
        // project_stars is optional in practice: when it is missing, TryInt logs a warning and
        // returns 0.
        post.ProjectStars = TryInt("project_stars", postDict, jsonString);

        var messageData = postDict["data"] as Dictionary<string, object>;
        if (messageData == null) {
            gtLogger.LogWarning("socnet", "Failed to parse post json for required field 'data' in feed json: {0}", jsonString);
            return null;
        }

        post.PostText = (string)messageData["post_text"];
        post.PostImageURL = messageData.ContainsKey("post_image") ? (string)messageData["post_image"] : null;
        post.LifeTime = TryInt("life_time", messageData, jsonString);
        post.GigId = messageData.ContainsKey("gig_id") ? (string)messageData["gig_id"] : string.Empty;

        var socialNetwork = GameManager.Instance.GetGtComponent<SocialNetwork>();
        // SocialNetwork is a Unity object, so this check also treats a destroyed component as
        // absent.
        if (socialNetwork && messageData.ContainsKey("video_id")) {
            post.VideoData = socialNetwork.GetVideoPost((string)messageData["video_id"]);
        }

        if (postDict.ContainsKey("friend_like_data")) {
            var socialData = postDict["friend_like_data"] as Dictionary<string, object>;
            if (socialData == null) {
                gtLogger.LogWarning("socnet", "Failed to parse post json for required field 'friend_like_data' in feed json: {0}", jsonString);
                return null;
            }
            post.FriendLikes = TryInt("like_count", socialData, jsonString);
            post.IsLiked = false;
            if (socialData.ContainsKey("liked")) {
                // ToString().ToLower() handles both a JSON boolean (True becomes "true") and a
                // number (1 becomes "1"); any other value leaves IsLiked false.
                string val = socialData["liked"].ToString().ToLower();
                post.IsLiked = val == "true" || val == "1";
            }
        }

        if (postDict.ContainsKey("likes")) {
            post.LikesAwarded = Convert.ToDouble(postDict["likes"]);
        }

        // A non-empty gig id overrides any post_type from the server, so a post with type
        // PlayerPost and gig_id "g1" ends up as GigPost.
        if (!string.IsNullOrEmpty(post.GigId)) {
            post.PostType = SocialPostData.PostTypes.GigPost;
        }

        return post;
    }

    /// <summary>
    /// Parses the reply to a new post, which must hold result.posts with at least one entry; only
    /// the first entry is used. Errors thrown by the deserializer are reported to Crittercism and
    /// give null instead of reaching the completion handler.
    /// </summary>
    SocialPostData ProcessPostJson (string jsonString) {
        Dictionary<string, object> jsonDict = null;
        try {
            jsonDict = Json.Deserialize(jsonString) as Dictionary<string, object>;
        } catch (Exception ex) {
            CrittercismIOS.LogHandledException(ex);
            return null;
        }

        if (jsonDict == null) {
            gtLogger.LogError("socnet", "Failed to parse feed json: {0}", jsonString);
            return null;
        }

        if (!jsonDict.ContainsKey("result")) {
            gtLogger.LogError("socnet", "Server's post response contained no result section: {0}", jsonString);
            return null;
        }

        var resultDict = jsonDict["result"] as Dictionary<string, object>;
        if (resultDict == null || !resultDict.ContainsKey("posts")) {
            gtLogger.LogError("socnet", "Server's post response result contained no post section");
            return null;
        }

        var postsArray = resultDict["posts"] as List<object>;
        if (postsArray == null) {
            gtLogger.LogError("socnet", "Failed to parse feed json's 'posts' element: {0}", jsonString);
            return null;
        }
        if (postsArray.Count == 0) {
            gtLogger.LogError("socnet", "No posts in post element: {0}", jsonString);
            return null;
        }

        return ProcessPostData(postsArray[0], jsonString);
    }

    /// <summary>
    /// Builds the post from the local player id and the current clock, not from the response, and
    /// always starts it as PlayerPost. Only post_text, life_time and post_id are required here, and
    /// unlike the feed parser a null value is not rejected.
    /// </summary>
    SocialPostData ProcessPostData (object postObject, string jsonString) {
        Dictionary<string, object> postDict = postObject as Dictionary<string, object>;
        if (postDict == null) {
            gtLogger.LogWarning("socnet", "Failed to parse post json in feed json: {0}", jsonString);
            return null;
        }

        var requiredFields = new List<string> { "post_text", "life_time", "post_id" };
        foreach (string field in requiredFields) {
            if (!postDict.ContainsKey(field)) {
                gtLogger.LogWarning("socnet", "Post json didn't contained required field '{0}': {1}", field, jsonString);
                return null;
            }
        }

        SocialPostData post = new SocialPostData();
        post.Id = (string)postDict["post_id"];
        post.AuthorId = playerId;
        post.PostTime = gtTime.SecondsSince1970(false);
        post.PostType = SocialPostData.PostTypes.PlayerPost;
        post.PostText = (string)postDict["post_text"];
        post.PostImageURL = postDict.ContainsKey("post_image") ? (string)postDict["post_image"] : null;
        post.LifeTime = TryInt("life_time", postDict, jsonString);

        SocialNetwork socialNetwork = GameManager.Instance.GetGtComponent<SocialNetwork>();
        if (socialNetwork && postDict.ContainsKey("video_id")) {
            post.VideoData = socialNetwork.GetVideoPost((string)postDict["video_id"]);
        }

        post.GigId = postDict.ContainsKey("gig_id") ? (string)postDict["gig_id"] : string.Empty;
        if (postDict.ContainsKey("friend_like_data")) {
            var socialData = postDict["friend_like_data"] as Dictionary<string, object>;
            if (socialData == null) {
                gtLogger.LogWarning("socnet", "Post json... couldn't parse 'friend_like_data'");
                return null;
            }
            post.FriendLikes = TryInt("like_count", socialData, jsonString);
            post.IsLiked = false;
            if (socialData.ContainsKey("liked")) {
                string val = socialData["liked"].ToString().ToLower();
                post.IsLiked = val == "true" || val == "1";
            }
        }

        if (!string.IsNullOrEmpty(post.GigId)) {
            post.PostType = SocialPostData.PostTypes.GigPost;
        }

        return post;
    }

    /// <summary>
    /// Reads field as an int by parsing its ToString() form. A missing or null field returns
    /// defaultVal with a warning. A value like 3.5 or "abc" fails to parse and yields 0, because
    /// TryParse writes 0 to val on failure.
    /// </summary>
    int TryInt (string field, Dictionary<string, object> postDict, string srcJson, int defaultVal = 0) {
        int val = defaultVal;
        if (!postDict.ContainsKey(field)) {
            gtLogger.LogWarning("socnet", "Post json didn't contained required field '{0}': {1}", field, srcJson);
            return val;
        }
        object valObj = postDict[field];
        if (valObj == null) {
            gtLogger.LogWarning("socnet", "Failed to parse '{0}' because it was null in post json: {1}", field, srcJson);
            return val;
        }
        string valStr = valObj.ToString();
        if (!int.TryParse(valStr, out val)) {
            gtLogger.LogWarning("socnet", "Failed to parse '{0}' in post json: {1}", field, srcJson);
        }
        return val;
    }
}
