/*
 * Supplies headshot textures by id and keeps them in a reference-counted memory cache. A lookup
 * tries the memory cache, then for NPCs the icon cache, then a PNG file under the temporary cache
 * path. Failing those, it makes a two-step server download for real friends and plain ids, or
 * queues an on-device render through the selfie engine. ReleaseHeadshot lowers an entry's count,
 * and UnloadUnusedHeadshots, run after every scene change, drops entries at zero and destroys the
 * textures built here a frame at a time. Pending downloads and renders merge callbacks per id, so
 * one fetch serves all callers, and friends-list updates delete stale files.
 */
using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Web;


using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using MiniJSON;

using UnityEngine;
using UnityEngine.Serialization;
using AWS.Core;
using AWS.S3;

public class HeadshotStudio : gtComponent
{
    /// <summary>
    /// Cache entry holding the texture, where it came from (this decides whether unloading destroys
    /// it) and how many holders it has.
    /// </summary>
    private class HeadshotMeta
    {
        public Texture2D headshotTexture;
        public Source source;
        public int refCount;

        public HeadshotMeta(Texture2D headshotTexture, Source source, int refCount = 1)
        {
            this.headshotTexture = headshotTexture;
            this.source = source;
            this.refCount = refCount;
        }
    }
    
    /// <summary>
    /// Resources textures come from the icon cache and are only forgotten on unload; Local ones are
    /// built here from PNG bytes and are destroyed.
    /// </summary>
    private enum Source
    {
        Resources,
        Local
    }

    /// <summary>
    /// Passed to Send for downloads and to SendBinaryFile for uploads.
    /// </summary>
    private const string HeadshotSaltGet = "HEADSHOT_GET_SALT_PLACEHOLDER";
    private const string HeadshotSaltPost = "HEADSHOT_POST_SALT_PLACEHOLDER";
    private const string HeadshotFilenameFormat = "headshot_{0}.png";
    private const string HeadshotCacheDirectory = "/Headshots/";
    /// <summary>
    /// Side lengths in pixels of the square PNGs encoded for rendered headshots.
    /// </summary>
    private const int HeadshotSize1x = 70;
    private const int HeadshotSize2x = 140;

    /// <summary>
    /// Keyed by headshot id; one texture can be shared by several holders, counted in refCount.
    /// </summary>
    private Dictionary<string, HeadshotMeta> loadedHeadshots = new Dictionary<string, HeadshotMeta>();
    /// <summary>
    /// A pending download per id, with the combined callback waiting on each request in
    /// callbackMap; entries in the two maps are added and removed together.
    /// </summary>
    private Dictionary<string, gtRequest> requestMap = new Dictionary<string, gtRequest>();
    private Dictionary<gtRequest, Action<Texture2D>> callbackMap = new Dictionary<gtRequest, Action<Texture2D>>();
    /// <summary>
    /// Callbacks waiting on a render, keyed by NPC UniqueId; GenerateHeadshots invokes and removes
    /// them.
    /// </summary>
    private Dictionary<string, Action<Texture2D>> generateHeadshotCallbackMap = new Dictionary<string, Action<Texture2D>>();
    /// <summary>
    /// NPCs waiting to be rendered; a null entry stands for the local player.
    /// </summary>
    private Queue<NPC> generateHeadshotQueue = new Queue<NPC>();
    /// <summary>
    /// Non-null while textures are being destroyed; UnloadUnusedHeadshots returns early until it is
    /// cleared.
    /// </summary>
    private Coroutine unloadHeadshotsCoroutine;
    private Coroutine generateHeadshotCoroutine;
    private Player player;
    private CustIconCache iconCache;

    /// <summary>
    /// A headshot is stored as headshot_&lt;id&gt;.png in this directory; id 42 becomes
    /// .../Headshots/headshot_42.png.
    /// </summary>
    private static string HeadshotCachePath
    {
        get
        {
            return Application.temporaryCachePath + HeadshotCacheDirectory;
        }
    }

    #region MonoBehaviour/gtComponent

    /// <summary>
    /// Checks for both the GameManager and the SocialManager before undoing the subscription made
    /// in OnPostLoadInit.
    /// </summary>
    public void OnDestroy()
    {
        if (GameManager.Instance != null && GameManager.Instance.GetGtComponent<SocialManager>() != null)
        {
            GameManager.Instance.GetGtComponent<SocialManager>().OnFriendsListUpdated -= HandleFriendsListUpdated;
        }
    }
    
    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        player = GameManager.Instance.GetGtComponent<Player>();
        GameManager.Instance.GetGtComponent<SocialManager>().OnFriendsListUpdated += HandleFriendsListUpdated;
        iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
    }
    
    public override void OnPostSceneChange(gtLocationData sceneData)
    {
        base.OnPostSceneChange(sceneData);
        
        UnloadUnusedHeadshots();
    }

    #endregion

    #region Public Functions

    public void LoadHeadshot(string id, Action<Texture2D> callback, bool loadFromDisk = true)
    {
        if (id == null)
        {
            gtLogger.LogError("Cannot load headshot with null id!");
            callback.Invoke(null);
            return;
        }

        // With the calbelix_headshots kill switch on, the player's own headshot is replaced by a
        // fixed NPC's, chosen by is_syvania or is_dordania in the VariableTable or the remote
        // constants; if neither is set, normal loading follows.
        if (KillSwitchManager.IsKilled("calbelix_headshots") && id == player.PlayerId)
        {
            NPC npc = null;
            if ((GameManager.Instance.GetGtComponent<VariableTable>().GetValue("is_syvania") >= 1) ||
                (GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager.Get<int>("is_syvania", 0) >= 1))
                npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId("syvania_style01");
            else if ((GameManager.Instance.GetGtComponent<VariableTable>().GetValue("is_dordania") >= 1) ||
                     (GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager.Get<int>("is_dordania", 0) >= 1))
                npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId("dordania_style01");

            if (npc != null)
            {
                LoadHeadshot(npc, callback, loadFromDisk);
                return;
            }
        }

        // Ids belonging to an NPC take the NPC path; other ids try memory, then disk, then the
        // server.
        NPC _npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(id);
        if (_npc != null)
        {
            LoadHeadshot(_npc, callback, loadFromDisk);
            return;
        }

        Texture2D headshot = LoadFromCache(id);
        if (headshot != null)
        {
            callback.Invoke(headshot);
            return;
        }

        headshot = LoadFromDisk(id);
        if (headshot != null)
        {
            callback.Invoke(headshot);
            return;
        }

        LoadFromRemote(id, callback);
    }

    /// <summary>
    /// Removes one callback from a pending download and from a pending render. A download left with
    /// no callback is dropped and its request object destroyed; a render stays queued, but with no
    /// callback its texture is destroyed when it finishes.
    /// </summary>
    public void CancelLoadHeadshot(string id, Action<Texture2D> callback)
    {
        if (id == null)
        {
            return;
        }

        gtRequest request = null;
        Action<Texture2D> requestCallback = null;

        if (requestMap.TryGetValue(id, out request)
            && callbackMap.TryGetValue(request, out requestCallback))
        {
            requestCallback -= callback;
            if (requestCallback == null)
            {
                requestMap.Remove(id);
                callbackMap.Remove(request);
                Destroy(request.gameObject);
            }
            else
            {
                callbackMap[request] = requestCallback;
            }
        }

        if (generateHeadshotCallbackMap.TryGetValue(id, out requestCallback))
        {
            requestCallback -= callback;
            if (requestCallback == null)
            {
                generateHeadshotCallbackMap.Remove(id);
            }
            else
            {
                generateHeadshotCallbackMap[id] = requestCallback;
            }
        }
    }

    /// <summary>
    /// Finds the entry by texture reference and lowers only the first match with a positive count;
    /// the texture itself is destroyed later, by UnloadUnusedHeadshots at count zero.
    /// </summary>
    public void ReleaseHeadshot(Texture2D headshotTexture)
    {
        if (headshotTexture == null)
        {
            return;
        }

        foreach (KeyValuePair<string, HeadshotMeta> meta in loadedHeadshots)
        {
            if (meta.Value.headshotTexture == headshotTexture
                && meta.Value.refCount > 0)
            {
                meta.Value.refCount--;
                break;
            }
        }
    }

    /// <summary>
    /// Reloads a cached texture in place from its file so every holder sees the new image; if the
    /// file is gone, the texture is destroyed and the entry dropped whatever its refCount.
    /// </summary>
    public void InvalidateHeadshot(string headshotId)
    {
        HeadshotMeta meta = null;
        if (!loadedHeadshots.TryGetValue(headshotId, out meta))
        {
            return;
        }

        Texture2D headshotTexture = meta.headshotTexture;
        string fullPath = GetHeadshotSavePath(headshotId);
        if (File.Exists(fullPath))
        {
            byte[] fileData = File.ReadAllBytes(fullPath);
            headshotTexture.LoadImage(fileData);
        }
        else
        {
            Destroy(headshotTexture);
            loadedHeadshots.Remove(headshotId);
        }
    }

    public void UnloadUnusedHeadshots()
    {
        if (unloadHeadshotsCoroutine != null)
        {
            return;
        }

        // Ids are collected first because the dictionary can't be changed while it is being
        // enumerated.
        List<string> ids = new List<string>(loadedHeadshots.Count);
        List<Texture2D> texturesToDestroy = new List<Texture2D>(loadedHeadshots.Count);
        foreach (KeyValuePair<string, HeadshotMeta> meta in loadedHeadshots)
        {
            if (meta.Value.refCount == 0)
            {
                ids.Add(meta.Key);

                // Textures from the icon cache are only forgotten, never destroyed here.
                if (meta.Value.source == Source.Local)
                {
                    texturesToDestroy.Add(meta.Value.headshotTexture);
                }
            }
        }

        for (int i = 0; i < ids.Count; i++)
        {
            loadedHeadshots.Remove(ids[i]);
        }

        // With nothing to destroy the coroutine ends inside StartCoroutine, and the handle kept here would block
        // every later unload.
        if (texturesToDestroy.Count > 0)
        {
            unloadHeadshotsCoroutine = StartCoroutine(DestroyTextures(texturesToDestroy));
        }
    }
    
    /// <summary>
    /// A null npc means the local player; an NPC already waiting is not queued twice, and only one
    /// processing coroutine runs at a time.
    /// </summary>
    public void GenerateHeadshot(NPC npc = null)
    {
        if (!generateHeadshotQueue.Contains(npc))
        {
            generateHeadshotQueue.Enqueue(npc);
        }

        if (generateHeadshotCoroutine == null)
        {
            generateHeadshotCoroutine = StartCoroutine(GenerateHeadshots());
        }
    }

    /// <summary>
    /// GetHeadshotSavePath also creates the cache directory if it is missing.
    /// </summary>
    public bool HeadshotExists(string id)
    {
        return File.Exists(GetHeadshotSavePath(id));
    }

    /// <summary>
    /// Emotion variants are separate headshots whose id is the friend id followed by the option id,
    /// so friend "42" with option "7" uses id "427"; each file is deleted and then invalidated,
    /// which destroys any cached texture because the file is gone.
    /// </summary>
    public void DeleteEmojis(string friendId)
    {
        SelfieCustDataSource custDataSource = GameManager.Instance.GetGtComponent<SelfieCustDataSource>();
        List<ISelfieCustData> emotionOptions = custDataSource.AllCustOptions.FindAll(option => option.OptionType == SelfieCustDataSource.CustType.Emotion);
        
        for (int i = 0; i < emotionOptions.Count; i++)
        {
            string emotionHeadshotId = friendId + emotionOptions[i].Id;

            if (HeadshotExists(emotionHeadshotId))
            {
                File.Delete(GetHeadshotSavePath(emotionHeadshotId));
            }

            InvalidateHeadshot(emotionHeadshotId);
        }

        // Avatars are refreshed only while the Chat screen is showing.
        if (GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreenName == "Chat")
        {
            GameManager.Instance.GetGtComponent<ChatManager>().RefreshAvatarScroller();
        }
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// A file is stale when the friend's LastHeadshotUpdateTime, in Unix seconds, is later than the
    /// file's last write time converted to Unix seconds; a file written at 1000 with an update time
    /// of 1005 is deleted along with its cached texture and its emotion headshots.
    /// </summary>
    private void HandleFriendsListUpdated(List<Friend> friendsList)
    {
        if (friendsList == null)
        {
            gtLogger.LogError("Social", "HeadshotStudio.HandleFriendsListUpdated was handed a null friendsList");
            return;
        }

        for (int i = 0; i < friendsList.Count; i++)
        {
            Friend friend = friendsList[i];
            string filepath = GetHeadshotSavePath(friend.Id);
            if (File.Exists(filepath))
            {
                DateTime friendsFileTimestampUtc = File.GetLastWriteTimeUtc(filepath);
                uint fileUnixTime = (uint)(friendsFileTimestampUtc - gtTime.UnixEpoch).TotalSeconds;

                if (friend.LastHeadshotUpdateTime > fileUnixTime)
                {
                    File.Delete(filepath);
                    InvalidateHeadshot(friend.Id);
                    DeleteEmojis(friend.Id);
                }
            }
        }
    }
    
    /// <summary>
    /// Callbacks for the same NPC are combined so one render serves every caller.
    /// </summary>
    private void GenerateNPCHeadshot(NPC npc, Action<Texture2D> callback)
    {
        Action<Texture2D> existingCallback = null;
        if (generateHeadshotCallbackMap.TryGetValue(npc.UniqueId, out existingCallback))
        {
            existingCallback += callback;
            generateHeadshotCallbackMap[npc.UniqueId] = existingCallback;
        }
        else
        {
            generateHeadshotCallbackMap[npc.UniqueId] = callback;
        }

        GenerateHeadshot(npc);
    }

    private void LoadHeadshot(NPC npc, Action<Texture2D> callback, bool loadFromDisk = true)
    {
        if (npc == null)
        {
            gtLogger.LogError("Cannot load headshot for a null NPC!");
            callback.Invoke(null);
            return;
        }

        // Real friends and NPCs without a Headshot value are keyed by UniqueId; others by their
        // Headshot value, which GenerateHeadshots sets to the UniqueId after rendering.
        string id = (npc.isRealFriend || String.IsNullOrEmpty(npc.Headshot)) ? npc.UniqueId : npc.Headshot;

        Texture2D headshot = LoadFromCache(id);
        if (headshot != null)
        {
            callback.Invoke(headshot);
            return;
        }

        // A non-friend NPC may have a prebuilt icon; its texture is cached as a Resources entry,
        // so unloading never destroys it.
        if (!npc.isRealFriend)
        {
            Sprite icon = iconCache.GetIconFromCache(id, true);
            if (icon != null)
            {
                headshot = icon.texture;
                loadedHeadshots[id] = new HeadshotMeta(headshot, Source.Resources);
                callback.Invoke(headshot);
                return;
            }
        }

        // Disk, server and render are tried only when loadFromDisk is true.
        if (loadFromDisk)
        {
            headshot = LoadFromDisk(id);
            if (headshot != null)
            {
                callback.Invoke(headshot);
                return;
            }

            if (npc.isRealFriend)
            {
                LoadFromRemote(id, callback);
            }
            else
            {
                GenerateNPCHeadshot(npc, callback);
            }
        }
    }

    /// <summary>
    /// Each hit counts as one more holder, so each hit needs a matching ReleaseHeadshot before the
    /// entry can unload.
    /// </summary>
    private Texture2D LoadFromCache(string id)
    {
        Texture2D headshot = null;
        HeadshotMeta meta = null;
        if (loadedHeadshots.TryGetValue(id, out meta))
        {
            meta.refCount++;
            headshot = meta.headshotTexture;
        }
        return headshot;
    }

    /// <summary>
    /// LoadImage resizes the texture to the PNG's own dimensions, so the initial 10x10 size does
    /// not matter; the new entry starts with one holder and replaces any entry for the id.
    /// </summary>
    private Texture2D LoadFromDisk(string id)
    {
        Texture2D headshot = null;
        string fullPath = GetHeadshotSavePath(id);
        if (File.Exists(fullPath))
        {
            byte[] fileData = File.ReadAllBytes(fullPath);
            headshot = new Texture2D(10, 10, TextureFormat.ARGB32, false);
            headshot.LoadImage(fileData);
            loadedHeadshots[id] = new HeadshotMeta(headshot, Source.Local);
        }
        return headshot;
    }

    /// <summary>
    /// With the headshots_load kill switch on, the callback gets null. A caller for an id already
    /// downloading only joins its callback; otherwise a request asks the headshot_noredirect
    /// endpoint, at 1x or 2x to match the screen, for the image location.
    /// </summary>
    private void LoadFromRemote(string id, Action<Texture2D> callback)
    {
        if (KillSwitchManager.IsKilled("headshots_load"))
        {
            gtLogger.LogWarning("Didn't find headshot locally. Avoiding server load because of kill switch.");
            callback.Invoke(null);
            return;
        }
        gtRequest request = null;
        if (requestMap.TryGetValue(id, out request))
        {
            callbackMap[request] += callback;
        }
        else
        {
            // create request
            request = gtRequest.GetRequestGameObject(string.Format("get_headshot_{0}", id));
            requestMap[id] = request;
            callbackMap[request] = callback;

            request.Init();
            request.SetEndpoint(string.Format("/headshot_noredirect/{0}/{1}x", id, gtScreen.Use2xAssets() ? 2 : 1));
            request.Method = gtRequest.RequestMethod.Get;
            request.CallOnComplete = (response) => { HandleRedirectRoundHeadshotComplete(id, response); };
            request.Send(HeadshotSaltGet);
        }
    }
    
    /// <summary>
    /// On 200 the bytes become a texture and are written to the cache file, and refCount equals the
    /// number of merged callbacks, since each one receives the texture; three waiting callers give
    /// a count of 3. On failure the callbacks get null. The maps are cleared before any callback
    /// runs, so a callback that loads the same id again starts a fresh request.
    /// </summary>
    private void HandleGetHeadshotComplete(string id, gtResponse response)
    {
        Texture2D headshotTexture = null;
        gtRequest request = null;
        Action<Texture2D> requestCallback = null;

        if (response.StatusCode == 200)
        {
            gtLogger.LogSuccess("headshot loader", "Get headshot success!");

            if (requestMap.TryGetValue(id, out request)
                && callbackMap.TryGetValue(request, out requestCallback))
            {
                byte[] fileData = response.WWWRequest.bytes;
                headshotTexture = new Texture2D(10, 10, TextureFormat.ARGB32, false);
                headshotTexture.LoadImage(fileData);

                // Save file to local dirctory
                string fullPath = GetHeadshotSavePath(id);
                File.WriteAllBytes(fullPath, fileData);

                loadedHeadshots[id] = new HeadshotMeta(headshotTexture, Source.Local, requestCallback.GetInvocationList().Length);
            }
        }
        else
        {
            requestMap.TryGetValue(id, out request);
            if (request != null)
            {
                callbackMap.TryGetValue(request, out requestCallback);
            }

            gtLogger.LogError("headshot loader", "Unable to find headshot for id: " + id);
        }

        requestMap.Remove(id);
        if (request != null)
        {
            callbackMap.Remove(request);
        }

        if (requestCallback != null)
        {
            requestCallback(headshotTexture);      
        }
    }

    /// <summary>
    /// Reads the bucket and key fields and hands the file to AWSManager for upload to S3; a null
    /// bucket, or a null bucket or key value, logs an error and uploads nothing.
    /// </summary>
    private void ParseHeadshotResponseBucket(Dictionary<string, object> bucket, string filePath)
    {
        if (bucket == null)
        {
            gtLogger.LogError("headshots", "NULL upload info bucket!");
            return;
        }
        string s3Bucket = bucket["bucket"] as string;
        if (s3Bucket == null)
        {
            gtLogger.LogError("headshots", "S3 bucket not provided!");
            return;
        }
        string s3Key = bucket["key"] as string;
        if (s3Key == null)
        {
            gtLogger.LogError("headshots", "S3 Key not provided!");
            return;
        }
        gtGameManager.Instance.GetGtComponent<AWSManager>().UploadFile(s3Bucket, s3Key, filePath);
    }

    /// <summary>
    /// Expects JSON with an upload_info object holding 1x and 2x entries, each uploaded from its
    /// matching file path.
    /// </summary>
    private void OnHeadshotUrlComplete(gtResponse response, string headshot_1x, string headshot_2x)
    {
        if (response.StatusCode != 200)
        {
            gtLogger.LogError("headshots", "Headshot upload failed with response code {0} - {1}", response.StatusCode, response.GetStatusString());
            return;
        }

        Dictionary<string, object> responseDict = Json.Deserialize(response.ResponseString) as Dictionary<string, object>;
        if (responseDict == null)
        {
            gtLogger.LogError("headshots", "Response JSON was NULL");
            return;
        }
        
        Dictionary<string, object> uploadInfo = responseDict.ContainsKey("upload_info") ? responseDict["upload_info"] as Dictionary<string, object> : null;
        if (uploadInfo == null)
        {
            gtLogger.LogError("headshots", "upload info JSON was NULL");
            return;
        }

        ParseHeadshotResponseBucket(uploadInfo["1x"] as Dictionary<string, object>, headshot_1x);
        ParseHeadshotResponseBucket(uploadInfo["2x"] as Dictionary<string, object>, headshot_2x);
    }

    /// <summary>
    /// Renders the queued NPCs one at a time, until the queue is empty.
    /// </summary>
    private IEnumerator GenerateHeadshots()
    {
        SelfieEngine engine = GameManager.Instance.GetGtComponent<SelfieEngine>();

        while (generateHeadshotQueue.Count > 0)
        {
            NPC npc = generateHeadshotQueue.Dequeue();
            Texture2D headshot = null;
            // Waits until the selfie engine is idle, then holds it in the Headshot state for the
            // render so other users of the engine wait in turn.
            while (engine.engineState != SelfieEngine.State.None)
            {
                yield return null;
            }

            engine.engineState = SelfieEngine.State.Headshot;
            yield return StartCoroutine(engine.GetHeadshotTexture(npc, createdHeadshot => { headshot = createdHeadshot; }));
            engine.engineState = SelfieEngine.State.None;

            yield return null;

            if (headshot != null)
            {
                // The 2x size is encoded first because the texture is scaled in place, and scaling
                // back up from 1x would lose detail.
                TextureScale.Bilinear(headshot, HeadshotSize2x, HeadshotSize2x);
                byte[] bytes2x = headshot.EncodeToPNG();

                TextureScale.Bilinear(headshot, HeadshotSize1x, HeadshotSize1x);
                byte[] bytes1x = headshot.EncodeToPNG();

                // A null NPC is the local player, so the file is saved under the player id; only
                // one size is written to disk, chosen by the screen's asset scale.
                string headshotId = npc == null ? player.PlayerId : npc.UniqueId;
                string fullPath = GetHeadshotSavePath(headshotId);
                File.WriteAllBytes(fullPath, gtScreen.Use2xAssets() ? bytes2x : bytes1x);

                // Only the player's own headshot is uploaded, each size as a separate POST; the
                // headshots_save kill switch skips it, as does calbelix_headshots together with
                // is_syvania or is_dordania set.
                if (npc == null && !KillSwitchManager.IsKilled("headshots_save"))
                {
                    bool skipUpload = KillSwitchManager.IsKilled("calbelix_headshots") &&
                         ((GameManager.Instance.GetGtComponent<VariableTable>().GetValue("is_syvania") >= 1) ||
                          (GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager.Get<int>("is_syvania", 0) >= 1) ||
                          (GameManager.Instance.GetGtComponent<VariableTable>().GetValue("is_dordania") >= 1) ||
                          (GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager.Get<int>("is_dordania", 0) >= 1));

                    List<string> headshots = new List<string> { "1x", "2x" };
                    for (int i = 0; !skipUpload && i < 2; i++)
                    {
                        gtRequest request = gtRequest.GetRequestGameObject("UploadHeadshot_" + headshots[i]);
                        request.Init();
                        request.SetEndpoint(string.Format("/headshot_nb64/{0}/{1}", player.PlayerId, headshots[i]));
                        request.ByteData = (i == 0) ? bytes1x : bytes2x;
                        request.Method = gtRequest.RequestMethod.Post;
                        request.CallOnComplete += response =>
                        {
                            if (response.StatusCode == 200)
                                gtLogger.LogSuccess("player", "Headshot upload success");
                            else
                                gtLogger.LogError("player", "Upload failed with status {0} - {1}", response.StatusCode, response.GetStatusString());
                        };
                        request.SendBinaryFile(HeadshotSaltPost);
                    }
                }

                // Later LoadHeadshot calls for this NPC then use the UniqueId key and the file
                // just written.
                if (npc != null)
                {
                    npc.Headshot = npc.UniqueId;
                }

                // With callers waiting, the texture is cached with one holder per callback; with
                // none, it is destroyed.
                Action<Texture2D> callback = null;
                if (generateHeadshotCallbackMap.TryGetValue(headshotId, out callback))
                {
                    loadedHeadshots[headshotId] = new HeadshotMeta(headshot, Source.Local, callback.GetInvocationList().Length);
                    callback.Invoke(headshot);
                    generateHeadshotCallbackMap.Remove(headshotId);
                }
                else
                {
                    Destroy(headshot);
                }

                // Reloads any cached entry from the file just written, so its texture matches the
                // saved size instead of the 1x size it was last scaled to.
                InvalidateHeadshot(headshotId);
            }
        }

        // Cleared so that the next GenerateHeadshot call starts a new coroutine.
        generateHeadshotCoroutine = null;
    }

    /// <summary>
    /// Destroys one texture per frame, then clears the handle so unloading can run again.
    /// </summary>
    private IEnumerator DestroyTextures(List<Texture2D> texturesToDestroy)
    {
        for (int i = 0; i < texturesToDestroy.Count; i++)
        {
            Destroy(texturesToDestroy[i]);
            yield return null;
        }

        unloadHeadshotsCoroutine = null;
    }

    private string GetHeadshotSavePath(string headshotId)
    {
        if (!Directory.Exists(HeadshotCachePath))
        {
            Directory.CreateDirectory(HeadshotCachePath);
        }

        return HeadshotCachePath + string.Format(HeadshotFilenameFormat, headshotId);
    }
    
    private void HandleRedirectRoundHeadshotComplete(string id, gtResponse response)
    {
        // The entries for the first request are moved onto the follow-up request; on failure the
        // callbacks are called with null.
        gtRequest currentHeadShotRequest = requestMap[id];
        Action<Texture2D> callback = callbackMap[currentHeadShotRequest];

        requestMap.Remove(id);
        callbackMap.Remove(currentHeadShotRequest);

        // On 200 the response body is the URL of the image itself, which a second request fetches.
        if (response.StatusCode == 200)
        {
            gtRequest request = null;

            request = gtRequest.GetRequestGameObject(string.Format("get_headshot_{0}", id));
            requestMap[id] = request;
            callbackMap[request] = callback;

            request.Init();
            request.SetUrl(response.ResponseString);
            request.Method = gtRequest.RequestMethod.Get;
            request.CallOnComplete = (responseRedirect) => { HandleGetHeadshotComplete(id, responseRedirect); };
            request.Send(HeadshotSaltGet);
        }
        else
        {
            gtLogger.LogError("headshot loader", "HeadshotStudio redirect call failed. error code --> " + response.StatusCode);
            if (callback != null)
            {
                callback(null);
            }
        }
    }

    #endregion
}
