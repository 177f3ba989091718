/*
 * Drives the choose, preview and buy-or-place flow for one furniture spot that may offer several
 * furniture definitions. A click with one definition goes straight to selection; with more, it
 * lists one button per definition plus Cancel. Selecting an item previews it in place of what
 * stands on the node and offers Buy/Place and Cancel. HideSelectedFurniture, passed along when
 * options open, restores the node. Cash purchases complete at once, while gem purchases go through
 * a confirmation popup that SpendGems completes; the hideFurniture flag keeps the preview up while
 * that popup is open.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using FyberPlugin;

using pellaNo.GameSystems;
using pellaNo.Rendering;

public class FurnitureClickable : MonoBehaviour
{
	/// <summary>
	/// Set from outside through FurnitureDefs before clicks arrive; index 0 also decides the icon
	/// in Start.
	/// </summary>
	private List<FurnitureDef> furnitureDefs = new List<FurnitureDef>();

	public OptionsHandler optionsHandler;
	/// <summary>
	/// While false, HideSelectedFurniture does nothing. It is false only between opening the gem
	/// confirmation and that popup's confirm or cancel.
	/// </summary>
	bool hideFurniture = true;

	[SerializeField]
	public FurnitureOption optionsPrefab;
	[SerializeField]
	private pellaNo.UI.gtImage taskIcon;

	/// <summary>
	/// Set by SelectFurniture and read by the preview, hide and gem-purchase code; it keeps the
	/// last choice after the options close.
	/// </summary>
	private FurnitureDef selectedFurnitureDef;


    public List<FurnitureDef> FurnitureDefs
	{
		get { return furnitureDefs; }
		set { furnitureDefs = value; }
	}

	public void Start()
	{
		var uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		optionsHandler = uiManager.GetUIObject( "bottom_options_canvas" ).GetComponent<OptionsHandler>();

		//If our furniture def is our pet, update our icon to dog shoes or food for cat
		if( furnitureDefs.Count >= 1 && GameManager.Instance.GetGtComponent<FurnitureManager>().PetHandler.IsFurniturePet( furnitureDefs[0].Id ))
		{
			var projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
			Sprite sprite = projectManager.GetTypeIcon( "pet" ).Sprite1x;
			if( sprite != null )
			{
				if( gtScreen.Use2xAssets() )
				{
					// On 2x screens the sprite comes from the icon cache, keyed by the 1x sprite's
					// name. SetNativeSize then sizes the image to whichever sprite ended up set.
					taskIcon.sprite = GameManager.Instance.GetGtComponent<CustIconCache>().GetIconFromCache( (sprite).name, sprite );

				}
				else
				{
					taskIcon.sprite = sprite;
				}
			}
			taskIcon.SetNativeSize();
		}
    }


	public virtual void OnClick()
	{
		//If we only have one furniture defined just select it
		if (furnitureDefs.Count == 1)
		{
			SelectFurniture(furnitureDefs[0]);
		}
		else
		{
			ShowOptionButtons();
		}
	}

	/// <summary>
	/// Purchased items are placed directly. Otherwise a positive HardCost takes the gem route and
	/// returns early, leaving purchase and placement to SpendGems. Items with no hard cost are paid
	/// in cash here, logged to analytics as a pet or furniture sink, bought, and then fall through
	/// to placement.
	/// </summary>
	public void BuyPlaceButtonClicked(FurnitureDef furnitureDef)
	{
		var furnitureManger = GameManager.Instance.GetGtComponent<FurnitureManager>();

		//If furniture is not purchased (non hc or sc)
		if (!furnitureManger.IsFurniturePurchased( furnitureDef.Id ))
		{
			PopupManager popUpMan = GameManager.Instance.GetGtComponent< PopupManager >();
			if (furnitureDef.HardCost > 0)
			{
				if (!GameManager.Instance.CheckCost("gems", furnitureDef.HardCost))
				{
					popUpMan.PopupNotEnoughCurrency("gems", furnitureDef.HardCost);
					return;
				}
				else
				{
					// Cleared before the popup so the preview stays visible while it is open; the
					// cancel handler sets it back and then hides the preview.
					hideFurniture = false;
					popUpMan.PopupSpendGems(furnitureDef.HardCost, SpendGems,
						delegate(Alert a)
					   {
						   hideFurniture = true;
						   HideSelectedFurniture(null);
					   }
					);
					return;
				}
			}
			else
			{
				if (!GameManager.Instance.CheckCost("cash", furnitureDef.SoftCost))
				{
					popUpMan.PopupNotEnoughCurrency("cash", furnitureDef.SoftCost);
					return;
				}
				else
				{
					var analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();

					if( furnitureManger.PetHandler.IsFurniturePet( furnitureDef.Id ) )
					{
						analytics.LogCurrencySink((int)furnitureDef.SoftCost,"sc",furnitureDef.Id,"Pet");
					}
					else
					{
						analytics.LogCurrencySink((int)furnitureDef.SoftCost,"sc",furnitureDef.Id,"Furniture");
					}

					GameManager.Instance.SpendCost("cash", furnitureDef.SoftCost);
					furnitureManger.PurchaseFurniture(furnitureDef.Id);

					if( furnitureManger.PetHandler.IsPetDog( furnitureDef.Id ) )
					{
						var variableTable = GameManager.Instance.GetGtComponent<VariableTable>();
						if( variableTable )
						{
							// Buying a dog sets this variable to 1, both here for cash and in
							// SpendGems for gems.
							variableTable.SetValue( "first_dog_purchase", 1 );
						}
					}
				}
			}
		}

		furnitureManger.PlaceFurniture(furnitureDef);
		optionsHandler.CloseOptions();
    }


	/// <summary>
	/// Cancel from the confirm step: a single-definition spot closes, and a multi-definition spot
	/// goes back to the list.
	/// </summary>
	private void CancelButtonClicked(FurnitureDef furnitureDef)
	{
		HideSelectedFurniture(null);

		if (furnitureDefs.Count == 1)
		{
			optionsHandler.CloseOptions();
		}
		else
		{
			ShowOptionButtons();
		}
	}
	/// <summary>
	/// Cancel in the list step always closes the options.
	/// </summary>
	private void CloseCancelButtonClicked(FurnitureDef furnitureDef)
	{
		HideSelectedFurniture(null);
			optionsHandler.CloseOptions();
	}

	private void ShowOptionButtons(GameObject hideObj = null)
	{
		if( hideObj )
		{
			hideObj.SetActive( false );
		}
		
		if (furnitureDefs != null && furnitureDefs.Count > 0)
		{
			List<GameObject> furnitureOptions = new List<GameObject>();
			// Runs Count + 1 times, and the extra last pass builds the Cancel button; for example,
			// two definitions give three buttons.
			for (int i = 0; i < furnitureDefs.Count + 1; i++)
			{
				GameObject go = Instantiate( optionsPrefab.gameObject );
				FurnitureOption furnitureOption = go.GetComponent<FurnitureOption>();

				if (i < furnitureDefs.Count)
				{
					furnitureOption.Setup(furnitureDefs[i], SelectFurniture, FurnitureOption.FurnitureButtonType.Normal);
				}
				else
				{
					furnitureOption.Setup( null, CloseCancelButtonClicked, FurnitureOption.FurnitureButtonType.Cancel);
				}
				
				furnitureOptions.Add( go );
			}
			
			// HideSelectedFurniture goes along as the second argument, matching its GameObject[]
			// parameter, so the preview can be undone when these options close.
			optionsHandler.OpenOptions( furnitureOptions, HideSelectedFurniture );
		}
	}
	private void ShowConfirmCancelButtons(GameObject hideObj = null)
	{
		if( hideObj != null )
		{
			hideObj.SetActive( false );
		}

		if( furnitureDefs != null && furnitureDefs.Count > 0 )
		{
			List<GameObject> furnitureOptions = new List<GameObject>();
			// Always exactly two buttons: index 0 is Buy/Place for the current selection, and
			// index 1 is Cancel.
			for( int i = 0; i < 2; i++ )
			{
				GameObject go = Instantiate( optionsPrefab.gameObject );
				FurnitureOption furnitureOption = go.GetComponent<FurnitureOption>();
				
				if( i == 0 )
				{
					furnitureOption.Setup( selectedFurnitureDef, BuyPlaceButtonClicked, FurnitureOption.FurnitureButtonType.Buy );
				}
				else
				{
					furnitureOption.Setup( null, CancelButtonClicked, FurnitureOption.FurnitureButtonType.Cancel );
				}
				
				furnitureOptions.Add( go );
			}
			
			optionsHandler.OpenOptions( furnitureOptions, HideSelectedFurniture );
		}
	}

	private void SelectFurniture( FurnitureDef furnitureDef )
    {
		// The previous preview is hidden before selectedFurnitureDef changes, since
		// HideSelectedFurniture works on the current value.
		HideSelectedFurniture(null);
		selectedFurnitureDef = furnitureDef;
		ShowConfirmCancelButtons();
		// Must come after the assignment above, because ShowFurnitureItem looks up its cache by
		// selectedFurnitureDef.Id.
		ShowFurnitureItem( furnitureDef );
    }

	private void ShowFurnitureItem( FurnitureDef furnitureDef )
	{
		var furnitureManger = GameManager.Instance.GetGtComponent<FurnitureManager>();

		// A preview object made earlier is reused from loadedFurnitureObjs. Otherwise
		// PreviewFurniture creates one, which is cached under the definition id; if it returns
		// null, nothing on the node is hidden.
		if( furnitureManger.loadedFurnitureObjs.ContainsKey( selectedFurnitureDef.Id ) )
		{
			furnitureManger.HideFurnitureOnCurrentNode( furnitureDef  );
			furnitureManger.loadedFurnitureObjs[selectedFurnitureDef.Id].SetActive( true );
		}
		else
		{
			GameObject obj = furnitureManger.PreviewFurniture( furnitureDef );
			if( obj != null )
			{
				furnitureManger.HideFurnitureOnCurrentNode( furnitureDef  );
				furnitureManger.loadedFurnitureObjs[furnitureDef.Id] = obj;
			}
		}
	}

	/// <summary>
	/// Ignores its argument. It deactivates the cached preview and shows the node's furniture
	/// again, unless hideFurniture is false or nothing was selected.
	/// </summary>
	private void HideSelectedFurniture(GameObject[] closedObjects)
	{
		var furnitureManager = GameManager.Instance.GetGtComponent<FurnitureManager>();

		if( hideFurniture && selectedFurnitureDef != null )
		{
			if( furnitureManager.loadedFurnitureObjs.ContainsKey( selectedFurnitureDef.Id ) )
			{
				furnitureManager.loadedFurnitureObjs[selectedFurnitureDef.Id].SetActive( false );
			}

			furnitureManager.ShowFurnitureOnCurrentNode( selectedFurnitureDef );
		}
	}

	/// <summary>
	/// Confirm handler of the gem popup: logs the hc sink, spends gems, buys and places
	/// selectedFurnitureDef, then closes the options.
	/// </summary>
	private void SpendGems(Alert popup)
	{
		var furnitureManger = GameManager.Instance.GetGtComponent<FurnitureManager>();
		var analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();

		if( furnitureManger.PetHandler.IsFurniturePet( selectedFurnitureDef.Id ) )
		{
			analytics.LogCurrencySink( selectedFurnitureDef.HardCost, "hc", selectedFurnitureDef.Id, "Pet" );
		}
		else
		{
			analytics.LogCurrencySink( selectedFurnitureDef.HardCost, "hc", selectedFurnitureDef.Id, "Furniture" );
		}

		GameManager.Instance.SpendCost("gems", selectedFurnitureDef.HardCost);
		furnitureManger.PurchaseFurniture(selectedFurnitureDef.Id);
		furnitureManger.PlaceFurniture(selectedFurnitureDef);
		optionsHandler.CloseOptions();
		// Restored only after CloseOptions, so a HideSelectedFurniture call made during
		// CloseOptions still sees false and leaves the placed item alone.
		hideFurniture = true;

		if( furnitureManger.PetHandler.IsPetDog( selectedFurnitureDef.Id ) )
		{
			var variableTable = GameManager.Instance.GetGtComponent<VariableTable>();
			if( variableTable )
			{
				variableTable.SetValue( "first_dog_purchase", 1 );
			}
		}
	}

}
