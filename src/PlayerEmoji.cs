/*
 * Produces textures of the player's head showing a named emotion at a requested size. Each request
 * is answered from memory, then from a file under the temporary cache path, and otherwise queued.
 * A single coroutine works through the queue one item at a time, using the shared SelfieEngine
 * once it is idle. For each item it writes the file, may upload 1x and 2x PNGs, calls every
 * waiting callback and caches the result. OnPostLoadInit must run before any request.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using pellaNo;
using pellaNo.Objects;

public class PlayerEmoji : gtComponent
{
	[SerializeField] private bool shouldSaveAsJpeg = false;

    /// <summary>
    /// Serves as the key for the callback map and cache. As a struct, its default equality compares
    /// emoteName and size, so equal requests share one entry.
    /// </summary>
    private struct CreateEmojiData
    {
        public string emoteName;
        public Vector2 size;

        public CreateEmojiData(string emoteName ,Vector2 size)
        {
            this.emoteName = emoteName;
            this.size = size;
        }

        /// <summary>
        /// Sizes are truncated to ints, so player "p1", emote "happy" and size (64.7, 64) give
        /// "p1_emoji_happy_64_64". GetFullPath adds the extension.
        /// </summary>
        public string GetFileName(string playerId)
        {
            return string.Format(EMOJI_FILENAME_FORMAT, playerId, emoteName, (int)size.x, (int)size.y);
        }
    }

    private const string EMOJI_FILENAME_FORMAT = "{0}_emoji_{1}_{2}_{3}";
    private const string EMOJI_DIRECTORY_NAME = "/Emojis/";
    private const string PNG_EXTENTION = ".png";
    private const string JPG_EXTENTION = ".jpg";
    private const string HeadshotSaltPost = "HEADSHOT_SALT_PLACEHOLDER";

    private const int HeadshotSize1x = 70;
    private const int HeadshotSize2x = 140;
    private SelfieEngine selfieEngine;
    private Player player;
    private VariableTable varTable;
    private string emojiSavePath;
    private Queue<CreateEmojiData> emojisToGenerate = new Queue<CreateEmojiData>();
    /// <summary>
    /// Holds the combined delegate of every caller waiting on a key. The entry lasts until
    /// generation of that key finishes or every callback is cancelled.
    /// </summary>
    private Dictionary<CreateEmojiData, Action<Texture2D>> emojiCallbackMap = new Dictionary<CreateEmojiData, Action<Texture2D>>();
    /// <summary>
    /// Also stores null for failed captures, so later requests for that key get null until
    /// ClearCache.
    /// </summary>
    private Dictionary<CreateEmojiData, Texture2D> cachedEmojis = new Dictionary<CreateEmojiData, Texture2D>();
    private Coroutine generateEmojisCoroutine;

	/// <summary>
	/// Builds the path on first use and recreates the folder whenever it is missing.
	/// </summary>
	private string EmojiSavePath
	{
		get
		{
			if (string.IsNullOrEmpty (emojiSavePath))
			{
				emojiSavePath = Application.temporaryCachePath + EMOJI_DIRECTORY_NAME;
			}

			if (!Directory.Exists (emojiSavePath))
			{
				Directory.CreateDirectory (emojiSavePath);
			}

			return emojiSavePath;
		}
	}

	#region gtComponent Overrides

	public override void OnPostLoadInit ()
	{
		base.OnPostLoadInit ();

		selfieEngine = GameManager.Instance.GetGtComponent<SelfieEngine> ();
		player = GameManager.Instance.GetGtComponent<Player> ();
		varTable = GameManager.Instance.GetGtComponent<VariableTable> ();
	}

	public override void OnPostSceneChange (gtLocationData sceneData)
	{
		//Only generate the emojis if we've done the first run experience, we don't have any emojis and we've never made emojis before because this can run multiple
		//times from the portal screen.
		if (varTable.GetValue("made_initial_emojis") == 0 && GameManager.Instance.IsTutorialDone)
		{
			GenerateAllEmojis();
		}
	}

	#endregion

	#region Public Interface

	public void GetWithEmotion (string emoteName, Vector2 size, Action<Texture2D> callback)
	{
        if (null == callback)
        {
            return;
        }

        CreateEmojiData createData = new CreateEmojiData (emoteName, size);
        
        Texture2D emojiTex = null;
        if(cachedEmojis.TryGetValue(createData, out emojiTex))
        {
            callback (emojiTex);
            return;
        }

        // A disk hit is returned without entering cachedEmojis, so repeated requests read the file
        // again.
        emojiTex = LoadFromDisk(createData);
        if(emojiTex != null)
        {
            callback(emojiTex);
            return;
        }

        // A repeat request while one is pending only adds its callback, keeping one queue entry
        // per key.
        if (emojiCallbackMap.ContainsKey (createData))
        {
            emojiCallbackMap [createData] += callback;
        }
        else
        {
            emojiCallbackMap [createData] = callback;
            emojisToGenerate.Enqueue (createData);
        }
		
        // The worker clears this field when its queue empties, so a later request starts a new
        // one.
        if (null == generateEmojisCoroutine)
        {
            generateEmojisCoroutine = StartCoroutine (GenerateEmojis ());
        }
	}

    /// <summary>
    /// Removing the last callback drops the map entry, but the queued request is still generated
    /// and cached; it just notifies nobody.
    /// </summary>
    public void CancelGetWithEmotion(string emoteName, Vector2 size, Action<Texture2D> callback)
    {
        CreateEmojiData createData = new CreateEmojiData (emoteName, size);
        Action<Texture2D> actionList;
        if (emojiCallbackMap.TryGetValue(createData, out actionList))
        {
            actionList -= callback;
            if (actionList == null)
            {
                emojiCallbackMap.Remove(createData);
            }
            else
            {
                emojiCallbackMap[createData] = actionList;
            }
        }
    }

    public void ClearCache()
    {
        foreach(var kvp in cachedEmojis)
        {
            Destroy(kvp.Value);
        }

        cachedEmojis.Clear();
    }

	public void GenerateAllEmojis ()
	{
		SelfieCustDataSource data = GameManager.Instance.GetGtComponent<SelfieCustDataSource> ();

		List<ISelfieCustData> emotions = data.AllCustOptions.FindAll (delegate(ISelfieCustData option) {
			return option.OptionType == SelfieCustDataSource.CustType.Emotion;
		});

		// The flag is set only when the last callback arrives, so with no emotion options it is
		// never set. Cached or on-disk results call back at once, inside this loop.
		bool failedAnEmoji = false;
		int numCompleted = 0;
		for (int i = 0; i < emotions.Count; ++i)
		{
			string emotionId = emotions [i].Id;
			// Vector2.one makes the in-memory texture 1 by 1 pixel, while the saved file keeps the
			// 70 or 140 pixel image.
			this.GetWithEmotion (emotionId, Vector2.one, delegate(Texture2D headshot) {
				
				numCompleted++;

				if(headshot == null)
				{
					failedAnEmoji = true;
					gtLogger.LogError("PlayerEmoji", "GroupChatScreen - failed to take a headshot with emotion: {0}", emotionId);
				}

				if(numCompleted == emotions.Count)
				{
					if(!failedAnEmoji || KillSwitchManager.IsKilled("ignore_failed_emoji"))
					{
						//Leave this variable in if we want to kill switch it off if emojis cause crashes to not burden the playerbase.
						varTable.SetValue("made_initial_emojis", 1);
					}
				}
			});
		}
	}

	public void DeleteEmojis ()
	{
		if(Directory.Exists(EmojiSavePath))
		{
			Directory.Delete (EmojiSavePath, true);
		}

		ClearCache();
	}

    #endregion

    #region Internal Methods

    /// <summary>
    /// Returns null when no file exists. LoadImage replaces the 10 by 10 starting size with the
    /// decoded image's own size.
    /// </summary>
    private Texture2D LoadFromDisk (CreateEmojiData emojiData)
	{
		Texture2D emojiTex = null;

		string fullPath = GetFullPath (emojiData);

		if(File.Exists(fullPath))
		{
			byte[] data = File.ReadAllBytes(fullPath);
			emojiTex = new Texture2D(10,10,TextureFormat.ARGB32,false);
			emojiTex.LoadImage(data);
		}

		return emojiTex;
    }
	
    private IEnumerator GenerateEmojis()
    {
        while (emojisToGenerate.Count > 0) 
		{
			// Polls every frame until the engine is idle, then marks it Emoji for the capture and
			// resets it to None afterwards.
			while(selfieEngine.engineState != SelfieEngine.State.None)
			{
				yield return new WaitForEndOfFrame();
			}

            CreateEmojiData curData = emojisToGenerate.Dequeue();
			
			selfieEngine.engineState = SelfieEngine.State.Emoji;
			Texture2D emojiTex = null;
			yield return StartCoroutine(selfieEngine.GetHeadshotTexture(null, curData.emoteName, "FFFFFF00", delegate(Texture2D headshot) { emojiTex = headshot; }));
			selfieEngine.engineState = SelfieEngine.State.None;
			yield return new WaitForEndOfFrame();

			if(emojiTex != null)
			{
                //Get the 2x headshot settings 
                pellaNo.TextureScale.Bilinear(emojiTex, HeadshotSize2x, HeadshotSize2x);
                // The 2x PNG is encoded before the in-place downscale to 70 pixels, because
                // scaling first would lose that detail.
                var bytes2x = emojiTex.EncodeToPNG();

                //Now the 1x
                pellaNo.TextureScale.Bilinear(emojiTex, HeadshotSize1x, HeadshotSize1x);
                var bytes1x = emojiTex.EncodeToPNG();

                var headshotId = this.player.PlayerId + curData.emoteName;
                var savePath = GetFullPath(curData);
                // Only one size is written locally, chosen by whether the screen uses 2x assets.
                File.WriteAllBytes(savePath, gtScreen.Use2xAssets() ? bytes2x : bytes1x);

                // The kill switch skips only the uploads. Index 0 sends the 1x bytes and index 1
                // the 2x bytes, each to an endpoint built from player id, emote name and size
                // label.
                if(!KillSwitchManager.IsKilled("headshots_save"))
                {
                    var headshots = new List<string>() {"1x", "2x"};
                    for (int i = 0; i < headshots.Count; i++)
                    {
                        var request = pellaNo.Web.gtRequest.GetRequestGameObject("UploadHeadshot_" + headshots[i]);
                        request.Init(-1f, true, true);
                        request.SetEndpoint("/headshot_nb64/" + headshotId + "/" + headshots[i], false);
                        request.ByteData = i == 0? bytes1x : bytes2x;
                        request.Method = pellaNo.Web.gtRequest.RequestMethod.Post;
                        request.CallOnComplete += (pellaNo.Web.gtResponse response) =>
                            {
                                if (response.StatusCode == 200)
                                {
                                    gtLogger.LogSuccess("player", "Emotional headshot upload success");
                                }
                                else
                                {
                                    gtLogger.LogError("player", string.Format("Upload failed with status {0} - {1}", response.StatusCode, response.GetStatusString()));
                                }
                            };
                        request.SendBinaryFile(HeadshotSaltPost);
                    }
                }

                // We have a new headshot so get rid of the in memory stuff
                GameManager.Instance.GetGtComponent <HeadshotStudio>().InvalidateHeadshot(headshotId);
                
                // This last resize gives the texture that callbacks receive and the cache keeps
                // its requested size.
                var size = curData.size;
                pellaNo.TextureScale.Bilinear(emojiTex, (int)size.x, (int)size.y);
            }

            // The entry is removed before invoking, and callbacks get null when the capture
            // failed.
            Action<Texture2D> finishedCallback;
            if (emojiCallbackMap.TryGetValue(curData, out finishedCallback))
            {
                emojiCallbackMap.Remove(curData);
                if (finishedCallback != null)
                {
                    finishedCallback(emojiTex);
                }
            }

            cachedEmojis[curData] = emojiTex;

            yield return new WaitForEndOfFrame ();
        }
		
        generateEmojisCoroutine = null;
    }

	/// <summary>
	/// Reads and writes share this path. The extension follows shouldSaveAsJpeg, and player must
	/// already be set.
	/// </summary>
	private string GetFullPath (CreateEmojiData data)
	{
		return EmojiSavePath + data.GetFileName (player.PlayerId) + (shouldSaveAsJpeg ? JPG_EXTENTION : PNG_EXTENTION);
    }

	#endregion
}
