/*
 * A paging row with "more" and "back" buttons. Setup chooses which buttons show and stores a start
 * index and two callbacks. Each click passes that index back to the caller, so Setup must run
 * before any click.
 */
using pellaNo;
using pellaNo.UI;
using UnityEngine;
using System;
using UnityEngine.UI;


public class EntranceMoreOption : MonoBehaviour
{
	private int startIndex;

	private Action<int> moreCallback;
	private Action<int> backCallback;
	
	[SerializeField] 
	private GameObject moreButton;
	[SerializeField] 
	private GameObject backButton;

	[SerializeField] 
	private gtImage moreButtonBacking;
	[SerializeField] 
	private gtImage backButtonBacking;
	
	[SerializeField] 
	private Color highlightedColor;


	public void Setup( int startIndex, bool showMore, bool showBack, Action<int> moreCallback, Action<int> backCallback, bool highlighted )
	{
		moreButton.SetActive( showMore );
		backButton.SetActive( showBack );

		this.startIndex = startIndex;
		this.moreCallback = moreCallback;
		this.backCallback = backCallback;

		// When not highlighted, the backing colours are left untouched rather than reset.
		if( highlighted )
		{
			if( showMore )
			{
				moreButtonBacking.color = highlightedColor;
			}

			if( showBack )
			{
				backButtonBacking.color = highlightedColor;
			}
		}
	}

	public void MoreButtonClicked()
	{
		moreCallback( startIndex );
	}

	public void BackButtonClicked()
	{
		backCallback( startIndex );
	}
}
