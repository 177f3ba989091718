/*
 * Popup that shows the current SelfieEngine selfie with a post message. From it the player can
 * post to the in-game feed, share through the device, or go back to change the selfie. Awake gets
 * the engine and Start loads the player headshot. OnEnable waits while the engine is in the
 * Headshot or Emoji state, then switches it to Selfie and fades the image in. Posting logs
 * analytics, makes the player post, closes, raises OnShareCompleteEvent and moves to the Feed
 * scene. Sharing also registers a callback that serves the saved image, then posts. OnDestroy
 * turns the engine off after the post handler has run.
 */
using UnityEngine;
using UnityEngine.UI;
using pellaNo.UI;

public class SelfieSharePopup : Popup
{
	public delegate void SharePopupDelegate(SelfieSharePopup popup);

	public event SharePopupDelegate OnShareCompleteEvent;
	public event SharePopupDelegate OnChangeSelfieEvent;
	
	[SerializeField] protected RawImage selfieImage = null;
	[SerializeField] protected gtTMPUIText selfieMessage = null;
	[SerializeField] protected gtUIText title = null;
	[SerializeField] protected gtUIText popupMessage = null;
	[SerializeField] protected RawImage playerHeadshot = null;
	
	/// <summary>
	/// Visible post length; SetPostMessage keeps the full text in fullPostMessage for the actual
	/// post. With 47, a 60-character message shows 47 characters followed by "...".
	/// </summary>
	[SerializeField] protected int maxPostLength = 47;

	protected string fullPostMessage = string.Empty;
	private string selfieSavePath = null;
	private byte[] selfieBytes = null;
	/// <summary>
	/// When true, posting also awards the "selfie" mastery.
	/// </summary>
	private bool selfieOnlySource = false;
	private HeadshotStudio loader;
	private bool shareWasPressed = false;
	private bool postWasPressed = false;
	
	public double FameReward {get; set;}
	
	protected SelfieEngine engine;
	
	/// <summary>
	/// Set whenever HandlePostToFeedButtonPressed passes its first check. OnDestroy then
	/// deactivates the engine and resets its state to None.
	/// </summary>
	private bool shouldDisableSelfieEngine = false;
	
	public void SetTitle(string title)
	{
		this.title.text = title;
	}
	
	public void SetPopupMessage(string popupMessage)
	{
		this.popupMessage.text = popupMessage;
	}
	
	public void SetPostMessage(string postMessage)
	{
		fullPostMessage = postMessage;
		if (postMessage.Length > maxPostLength)
		{
			postMessage = postMessage.Substring(0, maxPostLength);
			postMessage += "...";
		}
		selfieMessage.text = postMessage;
	}
	
	public void SetSelfieSource(bool selfieOnly)
	{
		selfieOnlySource = selfieOnly;
	}
	
	public virtual void HandlePostToFeedButtonPressed()
	{
		// Runs only while the engine is in the Selfie state, and only once, because postWasPressed
		// is never cleared.
		if(engine.engineState != SelfieEngine.State.Selfie || postWasPressed) { return; }
		
		if(IsOpened()) {
			postWasPressed = true;
			// Also marks share as pressed, so a later share press does nothing after a post.
			shareWasPressed = true;
			Player player = GameManager.Instance.GetGtComponent<Player>();
			AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
			VariableTable vars = GameManager.Instance.GetGtComponent<VariableTable>();
			
			// The post counter and analytics event are skipped when a service or the player data
			// is missing, but the post still goes ahead.
			if (player != null && player.Data != null && analytics != null && vars != null)
			{
				vars.SetValue("num_selfie_posts", vars.GetValue("num_selfie_posts") + 1);
				
				var customParamsPost = new System.Collections.Generic.Dictionary<string,object>();
				analytics.AddPlayerData(customParamsPost);
				
				analytics.LogEvent("SELFIE_POST", "SOCIAL", "SELFIE_POST", null, player.Data.CurrentLevel, vars.GetValue("num_selfie_posts"), customParamsPost);
			}
			
			// GetSelfieSavePath generates the texture data on first use, so the file path exists
			// before the post refers to it.
			MakePost(GetSelfieSavePath());
			
			if(selfieOnlySource) {
				GameManager.Instance.GetGtComponent<MasteryManager>().AwardMastery("selfie");		
			}
			
			SaveSelfieToPhotoAlbum();
			OnCloseButton();
			if (OnShareCompleteEvent != null) {
				OnShareCompleteEvent(this);
			}
			GameManager.Instance.GetGtComponent<SocialNetwork>().OpenFeedFromHud = false;
			pellaNo.Manager.gtSceneManager.Instance.StartSceneTransition("Feed");
		}
		
		shouldDisableSelfieEngine = true;
	}
	
	public virtual void HandleShareItButtonPressed()
	{
		if(engine.engineState != SelfieEngine.State.Selfie || shareWasPressed) { return; }
		
		if(IsOpened()) {
			shareWasPressed = true;
			Player player = GameManager.Instance.GetGtComponent<Player>();
			AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
			VariableTable vars = GameManager.Instance.GetGtComponent<VariableTable>();
			
			if (player != null && player.Data != null && analytics != null && vars != null)
			{
				vars.SetValue("num_selfie_shares", vars.GetValue("num_selfie_shares") + 1);
				
				var customParamsShare = new System.Collections.Generic.Dictionary<string,object>();
				analytics.AddPlayerData(customParamsShare);
				
				analytics.LogEvent("SELFIE_SHARE", "SOCIAL", "SELFIE_SHARE", null, player.Data.CurrentLevel, vars.GetValue("num_selfie_shares"), customParamsShare);
			}
			
			// Generates bytes and path if either is missing; later calls reuse them.
			if(selfieBytes == null || string.IsNullOrEmpty(selfieSavePath)) {
				string errorMsg = string.Empty;
				engine.GenerateTextureData(out selfieBytes, out selfieSavePath, out errorMsg);
			}
			
			string socialText = "Check out Ava and Mia! #amgame ";
			
			if(!string.IsNullOrEmpty(GameManager.Instance.AndroidStoreLink)) {
				socialText += GameManager.Instance.AndroidStoreLink;
			}
			
			// The actual share happens when CustomAndroidUtils invokes this callback. With no
			// instance, nothing is shared and only the post below runs.
			if (CustomAndroidUtils.Instance != null) {
				CustomAndroidUtils.Instance.SetImageShareCallback(()=>{
					// The kill switch is checked when the callback runs, not when it is
					// registered. While it is active, the image is served with no text.
					if(KillSwitchManager.IsKilled("auto_share_text")) {
						socialText = null;
					}
					// The image path is SelfieCache's player selfie folder followed by the
					// generated path.
					GameManager.Instance.GetGtComponent<SocialManager>().ServeContent(SelfieCache.GetPlayerSelfieSavePath() + GetSelfieSavePath(), socialText);
					GameManager.Instance.GetGtComponent<MasteryManager>().AwardMastery("share");
				});
			}
			
			// Sharing always ends in a feed post. The post handler checks postWasPressed, not
			// shareWasPressed, so it still runs here.
			HandlePostToFeedButtonPressed();
		}
	}
	
	/// <summary>
	/// The Android back action posts the selfie instead of only closing.
	/// </summary>
	public override void AndroidClose()
	{
		base.AndroidClose();
		HandlePostToFeedButtonPressed();
	}
	
	protected virtual void MakePost(string selfiePath)
	{
		// Passes the current server post TTL to MakePlayerPost. Subclasses can override this to
		// post differently.
		uint previousTtl = SocialNetworkLayer.ServerPostTTL;
		
		GameManager.Instance.GetGtComponent<SocialNetwork>().MakePlayerPost(fullPostMessage, FameReward, previousTtl, selfiePath, false);
	}
	
	public void HandleChangeSelfieButtonPressed()
	{
		if(IsOpened()) {
			OnCloseButton();
			if (OnChangeSelfieEvent != null) {
				OnChangeSelfieEvent(this);
			}
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		engine = GameManager.Instance.GetGtComponent<SelfieEngine>();
	}
	
	protected virtual void Start() 
	{
		loader = GameManager.Instance.GetGtComponent<HeadshotStudio>();
		playerHeadshot.gameObject.SetActive(false);
		// LoadedHeadshot receives the texture. The image stays hidden until a non-null one
		// arrives.
		loader.LoadHeadshot(GameManager.Instance.GetGtComponent<Player>().PlayerId, LoadedHeadshot, true);
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Releases whatever headshot texture the RawImage still holds.
		if(loader != null && playerHeadshot != null) {
			loader.ReleaseHeadshot(playerHeadshot.texture as Texture2D);
		}
		if (shouldDisableSelfieEngine) {
			engine.SetActive(false);
			engine.engineState = SelfieEngine.State.None;
		}
	}
	
	private void OnEnable()
	{
		StartCoroutine(WaitForHeadshot());
	}
	
	private System.Collections.IEnumerator WaitForHeadshot()
	{
		// Keeps the selfie black while the engine is busy with headshot or emoji work, checking
		// once per frame.
		while(engine.engineState == SelfieEngine.State.Headshot || engine.engineState == SelfieEngine.State.Emoji) {
			selfieImage.color = Color.black;
			yield return null;
		}
		
		Color fadeFromColor = selfieImage.color;
		EnableSelfieEngine();
		
		float animElapsedTime = 0.0f;
		float totalAnimTime = .5f;
		// Fades from the current color to white over 0.5 seconds, so at 0.25 seconds the color is
		// halfway. The final assignment makes sure it ends exactly white.
		while (animElapsedTime < totalAnimTime)
		{
			selfieImage.color = Color.Lerp(fadeFromColor, Color.white, animElapsedTime / totalAnimTime);
			animElapsedTime += Time.deltaTime;
			yield return null;
		}
		
		selfieImage.color = Color.white;
	}
	
	protected virtual void EnableSelfieEngine()
	{
		engine.engineState = SelfieEngine.State.Selfie;
		engine.SetActive(true);
		selfieImage.texture = engine.SelfieTexture;
	}
	
	private string GetSelfieSavePath()
	{
		// One GenerateTextureData call fills both the path and the bytes, so this and
		// GetSelfieTextureBytes share the result.
		if(string.IsNullOrEmpty(selfieSavePath)) {
			string errorMsg = string.Empty;
			engine.GenerateTextureData(out selfieBytes, out selfieSavePath, out errorMsg);
		}
		return selfieSavePath;
	}
	
	private byte[] GetSelfieTextureBytes()
	{
		if(selfieBytes == null) {
			string errorMsg = string.Empty;
			engine.GenerateTextureData(out selfieBytes, out selfieSavePath, out errorMsg);
		}
		return selfieBytes;
	}
	
	private void SaveSelfieToPhotoAlbum()
	{
	}

	private void LoadedHeadshot(Texture2D headshot)
	{
		// Releases the previous texture before swapping in the new one.
		if (playerHeadshot != null) {
			loader.ReleaseHeadshot(playerHeadshot.texture as Texture2D);
			playerHeadshot.texture = headshot;
			playerHeadshot.gameObject.SetActive(headshot != null);
		}
	}
}
