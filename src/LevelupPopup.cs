/*
 * Shows either a level-up reward summary or a buy confirmation with costs, depending on which Init
 * runs. The level-up Init clears BackKeyManager's CustomizationPopup flag and the buy Init sets
 * it, and AndroidClose reads that flag to choose cancel or confirm. Opening waits until scene
 * loading or changing ends, and during a fade-out the object is destroyed instead. Confirm and
 * cancel only record okClicked and start the close. The matching callback runs once the close
 * animation finishes, and on confirm the friend record is saved first.
 */
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.UI;
using System.Collections.Generic;
using UnityEngine;

public class LevelupPopup : Popup
{
	public delegate void LevelupDelegate(LevelupPopup popup);

    LevelupDelegate buttonCallback;
    LevelupDelegate cancelCallback;
    PlayerData.LevelUpPrePopup prePopupCallback;
    bool playLevelSound = true;
    /// <summary>
    /// Read when the close animation ends: true runs buttonCallback, and false runs cancelCallback
    /// if one is set.
    /// </summary>
    bool okClicked = false;

    [SerializeField]
    gtUIText title;

    [SerializeField]
    gtUIText message;

    [SerializeField]
    gtUIText confirmOnText;

    [SerializeField]
    gtUIText confirmOffText;

    [SerializeField]
    gtButton cancelButton;

    [SerializeField]
    Transform rewardContainer;
    
    [SerializeField]
    gtImage levelupIcon;

    public void Init(gtPlayerData.PlayerLevelData data, LevelupDelegate onClickCallback, PlayerData.LevelUpPrePopup prePopupCallback, bool playSound=true)
    {
        BackKeyManager.Instance.CustomizationPopup = false;
        message.text = data.LevelupText;

        Dictionary<string, int> items = new Dictionary<string, int>(data.Rewards.Count);
        bool hasEnergy = false;
        // Energy needed to refill to the level's maximum, e.g. max 50 with 20 held gives 30.
        int missingEnergy = data.MaxEnergy - GameManager.Instance.GetGtComponent<Player>().Data.Energy;
        for (int i = 0; i < data.Rewards.Count; ++i)
        {
            int additionalEnergy = 0;
            if (data.Rewards[i].rewardName == "energy")
            {
                hasEnergy = true;
                // The refill is added to the energy reward, so a reward of 10 with 30 missing
                // shows 40.
                additionalEnergy = missingEnergy;
            }
            // This is indexer assignment, so a repeated reward name keeps only its last amount.
            items[data.Rewards[i].rewardName] = data.Rewards[i].rewardAmount + additionalEnergy;
        }
        if (!hasEnergy)
        {
            // Energy is always listed, and without an energy reward it shows just the refill
            // amount.
            items["energy"] = missingEnergy;
        }
        RewardDisplayer rewards = new RewardDisplayer();
        rewards.DisplayRewards(items, rewardContainer, true, true);
        playLevelSound = playSound;
        this.buttonCallback = onClickCallback;
        this.prePopupCallback = prePopupCallback;
        // Callbacks run from HandleOnCloseAnimFinished rather than from the button handlers.
        OnCloseAnimFinished += HandleOnCloseAnimFinished;
    }

    public void Init(string title, string body, Dictionary<string, int> costs, LevelupDelegate onClickBuy, LevelupDelegate onClickCancel, bool playSound = true)
    {
        BackKeyManager.Instance.CustomizationPopup = true;
        if (levelupIcon) levelupIcon.gameObject.SetActive(false);
        if (cancelButton) cancelButton.gameObject.SetActive(true);
        this.title.text = title;
        message.text = body;
        playLevelSound = playSound;
        confirmOffText.text = "Buy";
        confirmOnText.text = "Buy";
        buttonCallback = onClickBuy;
        cancelCallback = onClickCancel;
        RewardDisplayer rewards = new RewardDisplayer();
        rewards.DisplayRewards(costs, rewardContainer, false, true);
        OnCloseAnimFinished += HandleOnCloseAnimFinished;
    }

    public void HandleButtonPressed()
    {
        okClicked = true;
        HandleButtonClicked();
    }

    public override void AndroidClose()
    {
        if (BackKeyManager.Instance.CustomizationPopup)
        {
            HandleCancelPressed();
        }
        else
        {
            HandleButtonPressed();
        }
    }

    public void HandleCancelPressed()
    {
        okClicked = false;
        HandleButtonClicked();
    }

    private void HandleButtonClicked()
    {
        // Clicks outside the "open_idle" state are ignored: okClicked may still change, but no
        // second close starts.
        if(!IsOpened())
        {
            return;
        }
        OnCloseButton();
    }

    protected override void Open()
    {
		SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
	    // Without a SceneManager the popup never opens.
	    if (sceneManager != null)
	    {
	        if (sceneManager.TransitionStage == SceneManager.TransitionType.FadeOut)
	        {
				UnityEngine.Object.Destroy (gameObject); // destroy instead. It was getting in the way of the loading screen
	        }
	        else if (!sceneManager.IsFlashScenesFinishedLoading)
	        {
	            // DoOpen is unsubscribed in OnDestroy, which covers this subscription and the next
	            // one.
	            sceneManager.OnFlashScenesFinishedLoading += DoOpen;
	        }
			else if (sceneManager.IsChangingScenes)
			{
				sceneManager.OnScenesFinishedChanging += DoOpen;
			}
            else
            {
                DoOpen();
            }
		}
    }

    private void OnDestroy()
    {
        base.OnDestroy();
        SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
        if (sceneManager)
        {
            sceneManager.OnFlashScenesFinishedLoading -= DoOpen;
			sceneManager.OnScenesFinishedChanging -= DoOpen;
        }
    }

    private void DoOpen()
    {
        // Subscribed before base.Open, which starts the coroutine that raises OnOpenAnimFinished.
        OnOpenAnimFinished += HandleOnOpenAnimFinished;
        if(prePopupCallback != null)
        {
            prePopupCallback();
        }
        base.Open();
    }

    private void HandleOnCloseAnimFinished()
    {
        if(okClicked && buttonCallback != null)
        {
			// The friend record is saved before the callback, and only on the confirm path.
			GameManager.Instance.GetGtComponent<Player>().SaveFriendRecord();
            buttonCallback(this);
        }
        else if(cancelCallback != null)
        {
            cancelCallback(this);
        }
        OnCloseAnimFinished -= HandleOnCloseAnimFinished;
    }

	private void HandleOnOpenAnimFinished()
	{
		// The playSound argument from Init can turn the sound off, and the handler unsubscribes
		// whether or not the sound plays.
		if(playLevelSound)
		{
			AudioManager audioManager = GameManager.Instance.GetGtComponent<AudioManager>();
			if (audioManager != null)
			{
				audioManager.PlaySoundById("level_up", false);
				Debug.Log ("PLAYING LEVEL UP");
			}
		}
		OnOpenAnimFinished -= HandleOnOpenAnimFinished;
	}
}
