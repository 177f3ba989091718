/*
 * Drives one chat option row. InitOption binds an option and its ChatWindow, then fills the text,
 * the cost badges from the option's callback data, the style colour and time, and the sticker
 * icon, then hides the button and queues an animation. Update replays the queued animation until
 * the animator reaches that state. While the "open" state is current, Update re-shows the button
 * and calls OnOpenFinished, which enlarges the text rect once for 2x world-space canvases. A press
 * forwards a click event to the option's callback unless a close animation is playing. Awake must
 * run before InitOption, because it fills backingMap.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using pellaNo;
using pellaNo.GameSystems;
using pellaNo.UI;

public class ChatUIOption : MonoBehaviour
{
	[Serializable]
	public class CostItemUI
	{
		public GameObject	costBacking;
		public gtUIText		costText;
	}

	private Animator		optionAnimator;
	public Animator OptionAnimator { get { return optionAnimator; } }
	
	private ChatWindow 							chatWindow;
	/// <summary>
	/// Maps cost names to badge slots, and "gems" uses starsBacking. Awake fills it with three
	/// entries.
	/// </summary>
	private Dictionary< string, CostItemUI >	backingMap	= new Dictionary< string, CostItemUI >( 3 );
	
	public gtButton		OptionButton;
	public gtUIText 	OptionText;
	public gtImage		stickerIcon;
	
	public	CostItemUI	cashBacking;
	public	CostItemUI	starsBacking;
	public	CostItemUI	energyBacking;
	
	public gtImage 		optionBacking;

	public Color		projectColour;
	public Color		dateColour;
	
	public GameObject	projectTime;
	public gtUIText		projectTimeText;
	
	
	/// <summary>
	/// Makes the text enlargement happen once, since Update calls OnOpenFinished on every frame the
	/// "open" state is current.
	/// </summary>
	private bool							setSize2x		= false;
	private gtBaseChatWindow.Option			optionInfo;

	/// <summary>
	/// Animation state queued by InitOption. An empty value means nothing is pending.
	/// </summary>
	private string playAnim = string.Empty;
	
	public void Awake()
	{
		optionAnimator = gameObject.GetComponent<Animator>();
		
		backingMap[ "gems" ]   = starsBacking;
		backingMap[ "cash" ]   = cashBacking;
		backingMap[ "energy" ] = energyBacking;
		
		OptionButton.onClick.AddListener( HandleButtonPressed );
	}
	
	public void Update()
	{
		if ( !string.IsNullOrEmpty( playAnim ) )
		{
			// Play is reissued each frame until layer 0 reports the state as current, and then the
			// request is cleared.
			if ( !optionAnimator.GetCurrentAnimatorStateInfo( 0 ).IsName( playAnim ) )
			{
				OptionAnimator.Play( playAnim );
			}
			else
			{
				playAnim = string.Empty;
			}
		}

		if ( optionAnimator.GetCurrentAnimatorStateInfo( 0 ).IsName( "open" ) )
		{
			// Re-enables the button that InitOption hid, so presses are only possible once the row
			// has opened.
			OptionButton.gameObject.SetActive( true  );
			OnOpenFinished();
		}
	}
	
	public void InitOption( gtBaseChatWindow.Option optionInfo, ChatWindow chatWindow, string playAnim = "" )
	{
		this.optionInfo = optionInfo;
		this.chatWindow = chatWindow;

		OptionText.SetText( optionInfo.Text );
		
		// setup costs 
		foreach ( KeyValuePair< string, CostItemUI > pair in backingMap )
		{
			pair.Value.costBacking.SetActive( false );
		}
		
		// CallbackData must be a ChatOptionData, and any other type throws InvalidCastException
		// here.
		var optionData = (pellaNo.Manager.ChatOptionData)optionInfo.CallbackData;
		var costs = optionData.costs;
		
		for ( int iter = 0; iter < costs.Count; ++iter )
		{
			// Costs without a matching slot are skipped.
			if ( backingMap.ContainsKey( costs[ iter ].costName ) )
			{
				var curCost = backingMap[ costs[ iter ].costName ];
				curCost.costBacking.SetActive( true );
				curCost.costText.text = costs[ iter ].costValue.ToString( );
			}
		}
		
		// Compares counts only, so four costs against three slots logs the warning.
		if ( costs.Count > backingMap.Count )
		{
			gtLogger.LogWarning( "chat", "More chat option costs defined than space available in the UI." );
		}		

		// Any non-empty style shows the time, but only "professional" and "romantic" recolour the
		// backing. Other styles keep the current colour.
		if (!string.IsNullOrEmpty(optionData.style))
		{
			projectTime.gameObject.SetActive(true);
			projectTimeText.text = gtHelpers.SecondsAsClockString(optionData.time);

			if (optionData.style == "professional")
			{
				optionBacking.color = projectColour;
			}
			else if (optionData.style == "romantic")
			{
				optionBacking.color = dateColour;
			}
		}
		SetStickerIcon( optionInfo, chatWindow );
		
		this.playAnim = playAnim;
		OptionButton.gameObject.SetActive(false);
	}
	
	public void Clear()
	{
		// With the option cleared, HandleButtonPressed no longer invokes any callback.
		optionInfo = null;
	}
	
	public void OnCloseFinished()
	{
		if ( OptionAnimator != null )
		{
			// The chat window is told only when the animator is actually in the "close" state.
			if ( OptionAnimator.GetCurrentAnimatorStateInfo( 0 ).IsName( "close" ) )
			{
				chatWindow.OnCloseChatOptionsFinished();
			}
		}
	}
	
	public void OnOpenFinished()
	{
		if ( setSize2x == false
			&& gtScreen.Use2xAssets()
			&& OptionText.canvas
			&& OptionText.canvas.renderMode == RenderMode.WorldSpace )
		{
			float screenScaleFactor = gtScreen.ScreenScaleFactor( false, true, true );
			RectTransform txt = OptionText.GetComponent<RectTransform>();
			
			// Moves each edge outward by the parent's size divided by the scale factor. For
			// example, a 200x50 parent with factor 2 shifts offsetMax by (100,25) and offsetMin by
			// (-100,-25).
			txt.offsetMax += new Vector2( txt.transform.parent.GetComponent<RectTransform>().rect.width   / screenScaleFactor, txt.transform.parent.GetComponent<RectTransform>().rect.height  / screenScaleFactor );
			txt.offsetMin -= new Vector2( txt.transform.parent.GetComponent<RectTransform>().rect.width   / screenScaleFactor, txt.transform.parent.GetComponent<RectTransform>().rect.height  / screenScaleFactor );
			
			setSize2x = true;
		}
	}
	
	private void SetStickerIcon( gtBaseChatWindow.Option optionInfo, ChatWindow chatWindow )
	{
		stickerIcon.gameObject.SetActive( false );
		
		if ( stickerIcon == null
			|| optionInfo == null
			|| string.IsNullOrEmpty( optionInfo.emotion ) )
		{
			return;
		}
		
		// Uses the first style sprite whose name equals the option's emotion, and that match ends
		// the method.
		for ( int iter = 0; iter < chatWindow.styleSprites.Length; ++iter )
		{
			var styleSprite = chatWindow.styleSprites[ iter ];
			if ( styleSprite.styleName == optionInfo.emotion )
			{
				if ( styleSprite.sprite != null )
				{
					if( gtScreen.Use2xAssets() )
					{
						// With 2x assets, the sprite comes from CustIconCache keyed by its name,
						// with the original sprite passed along.
						stickerIcon.sprite = GameManager.Instance.GetGtComponent<CustIconCache>( ).GetIconFromCache( styleSprite.sprite.name, styleSprite.sprite );
					}
					else
					{
						stickerIcon.sprite = styleSprite.sprite;
					}
				}
				
				// Tests the icon's current sprite, which stays unchanged when the matched entry
				// has none.
				if ( stickerIcon.sprite != null )
				{
					stickerIcon.SetNativeSize();
					stickerIcon.gameObject.SetActive( true );
				}
				return;
			}
		}
	}

	private void HandleButtonPressed()
	{
		var cur_anim = optionAnimator.GetCurrentAnimatorStateInfo( 0 );
		// Presses during either close animation are ignored.
		if ( cur_anim.IsName( "close_bounce" ) || cur_anim.IsName( "close" ) )
		{
			return;
		}

		if ( optionInfo != null
			&& optionInfo.Callback != null )
		{
			var evt = new gtEvent(
				TouchEventType.Click,
				optionInfo.CallbackData
				);
			optionInfo.Callback( evt );
		}
	}

}
