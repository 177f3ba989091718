/*
 * A tab in the customization screen's category strip. Setup must run first: it stores the id and
 * selection callback, hides or reskins the tab for male players, and shows a callout when
 * UIManager reports one for the tab's category. ToggleSelected plays a click and reports the
 * selection only when the toggle is on. It then clears the callout both on screen and in
 * UIManager.
 */
using pellaNo.UI;
using UnityEngine;
using UnityEngine.UI;


public class CustType : MonoBehaviour
{
	private int id;
	private CustScreen.TypeSelectedCallback callback;

	[SerializeField] private Toggle tabToggle;
	[SerializeField] private bool hideForMale;
	[SerializeField] private Sprite maleSprite;
	[SerializeField] private Sprite maleSpriteSelected;
	[SerializeField] private gtImage normalImage;
	[SerializeField] private gtImage selectedImage;
	[SerializeField] private gtImage pressedImage;
	[SerializeField] string categoryId = string.Empty;
	[SerializeField] private GameObject callout;

	public string CategoryId
	{
		get
		{
			return categoryId;
		}
	}

	/// <summary>
	/// For any sex other than Male, the object's active state and sprites are left as they are, and
	/// only the callout is refreshed.
	/// </summary>
	public void Setup( int id, CustScreen.TypeSelectedCallback callback, Player.SexType sex )
	{
		this.id = id;
		this.callback = callback;

		if( sex == Player.SexType.Male )
		{
			if( hideForMale )
			{
				gameObject.SetActive( false );
				// Returning here also skips the callout refresh below, so a hidden tab keeps its
				// previous callout state.
				return;
			}
			else
			{
				gameObject.SetActive( true );
	
				CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

				if( maleSprite != null )
				{
					// With 2x assets the sprite is fetched through CustIconCache, keyed by the
					// sprite's name.
					if( gtScreen.Use2xAssets() )
					{
						normalImage.sprite = iconCache.GetIconFromCache( maleSprite.name, maleSprite );
					}
					else
					{
						normalImage.sprite = maleSprite;
					}
				}
	
				if( maleSpriteSelected != null )
				{
					if( gtScreen.Use2xAssets() )
					{
						selectedImage.sprite = iconCache.GetIconFromCache( maleSpriteSelected.name, maleSpriteSelected );
						pressedImage.sprite = iconCache.GetIconFromCache( maleSpriteSelected.name, maleSpriteSelected );
					}
					else
					{
						selectedImage.sprite = maleSpriteSelected;
						pressedImage.sprite = maleSpriteSelected;
					}
				}
			}
		}

		callout.SetActive( GameManager.Instance.GetGtComponent<UIManager>().IsCalloutVisible( categoryId ) );
	}

	public void ToggleSelected()
	{
		AudioManager audioMan = GameManager.Instance.GetGtComponent<AudioManager>();
		if( audioMan != null )
		{
			audioMan.PlaySoundById( "click_02" );
		}

		// The callback fires only when the toggle is on, so switching the tab off does not report
		// a selection.
		if( tabToggle.isOn )
		{
			if( callback != null )
			{
				callback( id, categoryId );
			}
		}
		// The callout is cleared in UIManager as well, so a later Setup call keeps it hidden.
		GameManager.Instance.GetGtComponent<UIManager>().EnableCalloutVisibility( categoryId, false );
		callout.SetActive( false );
	}
}
