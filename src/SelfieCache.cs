using System;
using System.Collections.Generic;
using System.IO;
using pellaNo.Web;
using UnityEngine;

/// <summary>
/// Loads selfie textures for posts, merging concurrent loads of the same post into one request and
/// caching the image bytes on disk.
/// </summary>
public class SelfieCache
{
    private const string GetSelfieSalt = "GET_SELFIE_SALT_PLACEHOLDER";

    /// <summary>
    /// Both maps hold an entry for a post exactly while its request is in flight; every path that
    /// removes from one removes from the other.
    /// </summary>
    private Dictionary<SocialPostData, gtRequest> requestMap = new Dictionary<SocialPostData, gtRequest>();
    private Dictionary<gtRequest, Action<Texture>> callbackMap = new Dictionary<gtRequest, Action<Texture>>();

    /// <summary>
    /// Gets the path to the player selfie save folder, creating it
    /// if it does not exist. The folder is stored persistently.
    /// </summary>
    /// <returns>
    /// The path to the player selfie save folder
    /// </returns>
    public static string GetPlayerSelfieSavePath()
    {
        string folder = Application.persistentDataPath + "/PlayerSelfie/";
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        return folder;
    }

    /// <summary>
    /// Gets the path to the temp selfie cache folder, creating it
    /// if it does not exist. The folder will be erased when the app
    /// is closed.
    /// </summary>
    /// <returns>
    /// The path to the temp selfie cache folder
    /// </returns>
    public static string GetTempSelfieCachePath()
    {
        string folder = Application.temporaryCachePath + "/Selfie/";
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        return folder;
    }

    /// <summary>
    /// Loads a texture from the server or local cache.
    /// </summary>
    /// <param name="post">The post the selfie is linked to</param>
    public void LoadSelfie(SocialPostData post, Action<Texture> callback)
    {
        if (callback == null)
        {
            gtLogger.LogError("selfie cache", "Callback is null. Please provide a callback for loading selfie.");
            return;
        }

        // Sanity check the post has an image URL.
        if (string.IsNullOrEmpty(post.PostImageURL))
        {
            gtLogger.LogError("selfie cache", "No selfie for post! Post ID: {0}", post.Id);
            callback(null);
            return;
        }

        gtRequest request = null;

        // Do we already have a request for this post?
        if (requestMap.TryGetValue(post, out request))
        {
            // Combine the new callback.
            callbackMap[request] += callback;
            return;
        }

        // Check if we have it cached.
        string selfieCachePath = null;
        // Player selfies persist and keep the whole PostImageURL as a relative path; others go to
        // the temp cache under just the file name.
        if (post.PostType == SocialPostData.PostTypes.PlayerPost)
        {
            selfieCachePath = SelfieCache.GetPlayerSelfieSavePath() + post.PostImageURL;
        }
        else
        {
            selfieCachePath = SelfieCache.GetTempSelfieCachePath() + Path.GetFileName(post.PostImageURL);
        }

        // A cache hit invokes the callback synchronously, before LoadSelfie returns.
        if (File.Exists(selfieCachePath))
        {
            // Cached
            byte[] selfieData = File.ReadAllBytes(selfieCachePath);
            Texture2D newTexture = GetConfiguredTexture();
            newTexture.LoadImage(selfieData);
            FinalizeTexture(newTexture);
            callback(newTexture);
            return;
        }

        // Sanity check the player is actually uploaded before dispatching.
        if (post.PostType == SocialPostData.PostTypes.PlayerPost
            && string.IsNullOrEmpty(post.Id))
        {
            gtLogger.LogError("selfie cache", "Player post not uploaded to server yet.");
            callback(null);
            return;
        }

        // Not cached yet, have to load it from the server.
        request = gtRequest.GetRequestGameObject("load_selfie");
        request.Init(-1f, true, true);
        // Two-step fetch: this endpoint returns the real image URL as text, which
        // HandleRedirectSelfieRequestComplete then requests.
        request.SetEndpoint(string.Format("/selfie_url_noredirect/{0}/{1}", post.AuthorId, post.Id), false);
        request.Method = gtRequest.RequestMethod.Get;
        request.CallOnComplete += (response) => { this.HandleRedirectSelfieRequestComplete(post, response); };
        request.Send(SelfieCache.GetSelfieSalt);

        // Track the request.
        requestMap[post] = request;
        callbackMap[request] = callback;
    }

    /// <summary>
    /// Unloads the selfie texture. The class is no longer
    /// tracking the texture so do not refer to it after this call.
    /// </summary>
    /// <param name="selfie">The selfie texture to unload.</param>
    public void UnloadSelfie(Texture selfie)
    {
        GameObject.Destroy(selfie);
    }

    /// <summary>
    /// Cancels a load operation.
    /// </summary>
    /// <param name="post">Post to cancel load for</param>
    /// <param name="callback">Callback to cancel. Only removes the callback from the current batch of subscribed.</param>
    public void CancelLoad(SocialPostData post, Action<Texture> callback)
    {
        gtRequest request = null;

        // Do we have a request for this post?
        if (requestMap.TryGetValue(post, out request))
        {
            // Remove the callback.
            callbackMap[request] -= callback;

            // Check if the request has no more callbacks.
            if (callbackMap[request] == null)
            {
                callbackMap.Remove(request);
                requestMap.Remove(post);
                // Destroying the request object stops its completion, so the removed callbacks are
                // never invoked.
                GameObject.Destroy(request.gameObject);
            }
        }
    }

    /// <summary>
    /// Cancels all pending load operations.
    /// All callbacks will NOT be invoked.
    /// </summary>
    public void CancelPendingLoads()
    {
        foreach (KeyValuePair<SocialPostData, gtRequest> kvp in requestMap)
        {
            GameObject.Destroy(kvp.Value.gameObject);
        }

        requestMap.Clear();
        callbackMap.Clear();
    }

    /// <summary>
    /// Gets a configured texture that this class expects.
    /// </summary>
    /// <returns>A configured Texture2D</returns>
    private Texture2D GetConfiguredTexture()
    {
        // Size doesn't matter, selfies are always the size sent by the server.
        return new Texture2D(10, 10, TextureFormat.RGB24, false);
    }

    /// <summary>
    /// Finalize the texture after it has been sized and
    /// filled with image data.
    /// </summary>
    /// <param name="texture">The texture to finalize.</param>
    private void FinalizeTexture(Texture2D texture)
    {
        // Makes the texture non-readable, freeing the CPU-side pixel copy; its pixels cannot be
        // read or changed afterwards.
        texture.Apply(updateMipmaps: false, makeNoLongerReadable: true);
    }

    /// <summary>
    /// Handles the request complete.
    /// </summary>
    /// <param name="post">The post the selfie is linked to.</param>
    /// <param name="response">The response.</param>
    private void HandleSelfieRequestComplete(SocialPostData post, gtResponse response)
    {
        if (!requestMap.ContainsKey(post))
        {
            gtCrittercism.LogHandledException("HandleSelfieRequestComplete - requestMap did not contain post");
            return;
        }

        gtRequest requestObj = requestMap[post];

        if (!callbackMap.ContainsKey(requestObj))
        {
            gtCrittercism.LogHandledException("HandleSelfieRequestComplete - callbackMap did not contain requestObj");
            return;
        }

        Action<Texture> callback = callbackMap[requestObj];
        // Entries are removed before the callback runs, so a callback may call LoadSelfie for the
        // same post again and start a fresh request.
        requestMap.Remove(post);
        callbackMap.Remove(requestObj);

        // HTTP status code 200 == OK.
        if (response.StatusCode == 200)
        {
            // Got the Selfie
            Texture2D texture = GetConfiguredTexture();

            byte[] rawData = response.WWWRequest.bytes;
            texture.LoadImage(rawData);

            FinalizeTexture(texture);

            // Save the file to disk.
            string filename = null;
            if (post.PostType == SocialPostData.PostTypes.PlayerPost)
            {
                filename = SelfieCache.GetPlayerSelfieSavePath() + post.PostImageURL;
            }
            else
            {
                filename = SelfieCache.GetTempSelfieCachePath() + Path.GetFileName(post.PostImageURL);
            }

            // The raw server bytes are written, not a re-encoding, so a later cache hit decodes
            // exactly what the server sent.
            File.WriteAllBytes(filename, rawData);

            // Invoke the callback.
            callback(texture);
        }
        else
        {
            gtLogger.LogError("selfie cache", "Selfie does not exist remotely.");
            // null = no selfie exists.
            callback(null);
        }
    }

    /// <summary>
    /// Handles the selfie noredirect request complete.
    /// </summary>
    /// <param name="post">The post the selfie is linked to.</param>
    /// <param name="response">The response.</param>
    private void HandleRedirectSelfieRequestComplete(SocialPostData post, gtResponse response)
    {
        // Unlike HandleSelfieRequestComplete this indexes directly, so a missing entry throws
        // KeyNotFoundException.
        gtRequest requestObj = requestMap[post];
        Action<Texture> callback = callbackMap[requestObj];
        requestMap.Remove(post);
        callbackMap.Remove(requestObj);

        // HTTP status code 200 == OK.
        if (response.StatusCode == 200)
        {
            // Got the redirect url, follow it
            gtRequest request = null;
            request = gtRequest.GetRequestGameObject("load_selfie");
            request.Init(-1f, true, true);
            // The whole response body is used as the URL.
            request.SetUrl(response.ResponseString, false);
            request.Method = gtRequest.RequestMethod.Get;
            request.CallOnComplete += (responseRedirect) => { this.HandleSelfieRequestComplete(post, responseRedirect); };
            request.Send(SelfieCache.GetSelfieSalt);

            // Track the request.
            requestMap[post] = request;
            callbackMap[request] = callback;
        }
        else
        {
            gtLogger.LogError("selfie cache", "Selfie noredirect did not work. Error code is --> " + response.StatusCode);
            // null = no selfie exists.
            callback(null);
        }
    }
}
