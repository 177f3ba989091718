/*
 * Shows gem, cash and energy cost badges and a timer on a chat option, kept in step across an
 * "Off" and an "On" copy of each element. SetupCosts first hides every element through
 * HideAllCosts, then walks the cost list and reveals only the badges whose names it recognises.
 * The setters only ever show elements and never hide them, so calling one without a prior
 * HideAllCosts leaves earlier badges visible. SetupCosts does not touch the timer, so SetTimeText
 * must be called after it, or HideAllCosts will hide the timer again.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo.UI;
using pellaNo;
using pellaNo.Manager;

[RequireComponent( typeof(Animator) )]
[RequireComponent(typeof(gtButton))]
public class CallChatOption : MonoBehaviour
{
	public gtUIText optionText;
	public gtUIText optionTextOff;
	public GameObject GemsCostOff;
	public GameObject CashCostOff;
	public GameObject EnergyCostOff;
	public GameObject TimerOff;
	public gtUIText GemsCostTextOff;
	public gtUIText CashCostTextOff;
	public gtUIText EnergyCostTextOff;
	public gtUIText TimerTextOff;

	public GameObject GemsCostOn;
	public GameObject CashCostOn;
	public GameObject EnergyCostOn;
	public GameObject TimerOn;
	public gtUIText GemsCostTextOn;
	public gtUIText CashCostTextOn;
	public gtUIText EnergyCostTextOn;
	public gtUIText TimerTextOn;

	/// <summary>
	/// Hides both the icon object and the text object for every cost and the timer in both copies,
	/// because each setter below re-enables the pair together.
	/// </summary>
	public void HideAllCosts()
	{
		GemsCostOff.SetActive( false );
		CashCostOff.SetActive( false );
		EnergyCostOff.SetActive( false );
		TimerOff.SetActive( false );
		GemsCostTextOff.gameObject.SetActive( false );
		CashCostTextOff.gameObject.SetActive( false );
		EnergyCostTextOff.gameObject.SetActive( false );
		TimerTextOff.gameObject.SetActive( false );

		GemsCostOn.SetActive( false );
		CashCostOn.SetActive( false );
		EnergyCostOn.SetActive( false );
		TimerOn.SetActive( false );
		GemsCostTextOn.gameObject.SetActive( false );
		CashCostTextOn.gameObject.SetActive( false );
		EnergyCostTextOn.gameObject.SetActive( false );
		TimerTextOn.gameObject.SetActive( false );
	}

	public void SetupCosts( List< ChatCostItem > optionData )
	{
		HideAllCosts();
		// A null list leaves everything hidden.
		if (optionData != null)
		{
			for ( int iter = 0; iter < optionData.Count; iter++ )
			{
				ChatCostItem optionCostItem = optionData[iter];
				// Matching is exact and case-sensitive, and any other name is skipped. A repeated
				// name rewrites the same text objects, so its last value wins.
				if (optionCostItem.costName == "gems")
				{
					SetGemsCost( optionCostItem.costValue );
				}
				else if (optionCostItem.costName == "cash")
				{
					SetCashCost( optionCostItem.costValue );
				}
				else if (optionCostItem.costName == "energy")
				{
					SetEnergyCost( optionCostItem.costValue );
				}
			}
		}
	}

	public void SetGemsCost( int costToSetToo )
	{
		// Zero or negative costs show nothing. For example, a cost of 0 leaves the gems badge
		// hidden from HideAllCosts.
		if ( costToSetToo > 0 )
		{
			GemsCostOff.SetActive( true );
			GemsCostOn.SetActive( true );
			GemsCostTextOff.gameObject.SetActive( true );
			GemsCostTextOn.gameObject.SetActive( true );

			GemsCostTextOff.text = costToSetToo.ToString();
			GemsCostTextOn.text = costToSetToo.ToString();
		}
	}

	public void SetCashCost( int costToSetToo )
	{
		if ( costToSetToo > 0 )
		{
			CashCostOff.SetActive( true );
			CashCostOn.SetActive( true );
			CashCostTextOff.gameObject.SetActive( true );
			CashCostTextOn.gameObject.SetActive( true );

			CashCostTextOff.text = costToSetToo.ToString();
			CashCostTextOn.text = costToSetToo.ToString();
		}
	}

	public void SetEnergyCost( int costToSetToo )
	{
		if ( costToSetToo > 0 )
		{
			EnergyCostOff.SetActive( true );
			EnergyCostOn.SetActive( true );
			EnergyCostTextOff.gameObject.SetActive( true );
			EnergyCostTextOn.gameObject.SetActive( true );

			EnergyCostTextOff.text = costToSetToo.ToString();
			EnergyCostTextOn.text = costToSetToo.ToString();
		}
	}

	public void SetTimeText( uint seconds )
	{
		// Zero seconds leaves the timer as it is. Otherwise both copies receive the same clock
		// string built from the seconds.
		if ( seconds > 0 )
		{
			TimerOn.SetActive( true );
			TimerOff.SetActive( true );
			TimerTextOn.gameObject.SetActive( true );
			TimerTextOff.gameObject.SetActive( true );

			TimerTextOn.SetText( gtHelpers.SecondsAsClockString( seconds ) );
			TimerTextOff.SetText( gtHelpers.SecondsAsClockString( seconds ) );
		}
	}
}
