/*
 * Fills a container with pooled colour swatches for one customization category and passes picks on
 * to the customization screen. Initialize must run once before Setup, because Setup takes swatches
 * from the pool it creates. Setup hides every existing child, then wires one pooled swatch per
 * eligible colour to OnColourPicked. It marks the swatch that matches the player's equipped colour
 * for the category and parents it under the container. When a pick is accepted, every child is
 * deselected, and the clicked swatch then selects itself from the true result.
 */
using System.Collections.Generic;
using pellaNo.Rendering;
using UnityEngine;

public class CustColourPicker : MonoBehaviour {
    public delegate bool ColourPicked(StoreColourItem colourInfo);

    public CustColour ColourPrefab;
    public GameObject ColourContainer;

    private CustScreen.ColourSelectedCallback callback;
    private gtObjectPooler colourObjPool;
    private bool isOpen;
    private string displayedCustItem;

    /// <summary>
    /// Only stores a flag; nothing in this class reads it.
    /// </summary>
    public bool IsOpen {
        get {
            return isOpen;
        }

        set {
            isOpen = value;
        }
    }
    /// <summary>
    /// Builds a pool of 20 ColourPrefab copies; Setup dereferences colourObjPool and would fail if
    /// run first.
    /// </summary>
    public void Initialize()
    {
        //Awake/Start will occur before GM is defined, so have to call this manually after GM is instantiated
        colourObjPool = new gtObjectPooler(20, ColourPrefab.gameObject, true, true, false);
    }


	public void Setup(string colourCategory, List<StoreColourItem> colourInfos, CustomizationHandler customizationHandler, CustScreen.ColourSelectedCallback callback, CustItem selectedCustItem) {
		this.callback = callback;
        // The item's Name is recorded so IsDisplayingCustomization can tell which item these
        // colours were built for.
        this.displayedCustItem = selectedCustItem.CustInfo.Name;

	    // Hides swatches left from an earlier Setup, so only colours placed by this call end up
	    // active.
	    for(int i = 0; i < ColourContainer.transform.childCount; i++) {
	        ColourContainer.transform.GetChild(i).gameObject.SetActive(false);
	    }

	    // While "player_selected" is 0, only colours of level 1 or lower are listed; for example,
	    // a Level 2 colour is skipped.
	    bool isNew = GameManager.Instance.GetGtComponent<VariableTable>().GetValue("player_selected") == 0;
		
		for (int i = 0; i < colourInfos.Count; ++i)
		{
		    if (isNew && colourInfos[i].Level > 1)
		    {
		        continue;
		    }

            if(colourInfos[i].Exclude) {
                continue;
            }

#pragma warning disable
            GameObject go = colourObjPool.GetPooledObject();
#pragma warning restore

            // When the pool yields nothing, the colour is skipped, so fewer swatches than colours
            // can appear.
            if (go == null) {
                continue;
            }

			CustColour custColour = go.GetComponent<CustColour>();
			// The swatch gets OnColourPicked rather than the screen callback, so deselection of
			// the other swatches happens here first.
			custColour.Setup(colourInfos[i], customizationHandler, OnColourPicked);
			
			Player player = GameManager.Instance.GetGtComponent<Player>();
			// A swatch is marked only when the category has an equipped entry whose id matches; a
			// missing category logs a warning instead.
			if (player.CustomizationHandler.EquippedColours.ContainsKey(colourCategory)) {
				custColour.SetSelected(player.CustomizationHandler.EquippedColours[colourCategory] == colourInfos[i].ColourId);
			}
			else {
                gtLogger.LogWarning("customization", "Player does not have a entry for colour category \"{0}\"", colourCategory);
            }
            
			go.transform.SetParent(ColourContainer.transform);

		    // SetParent keeps world scale by default, which can distort local scale under the
		    // container; resetting it gives the prefab's own size.
		    go.transform.localScale = Vector3.one;

		    go.SetActive(true);
		}
	}

    /// <summary>
    /// Matches by item Name alone.
    /// </summary>
    public bool IsDisplayingCustomization(CustItem selectedCustItem) {
        return selectedCustItem.CustInfo.Name == displayedCustItem;
    }

    /// <summary>
    /// With no callback the pick counts as rejected. On acceptance every swatch is cleared before
    /// the clicked one re-selects itself from the returned true.
    /// </summary>
    private bool OnColourPicked(StoreColourItem colourInfo) {
        bool isSelected = false;
		if (callback != null) {
			isSelected = callback(colourInfo);
        }
        if (isSelected) {
            DeselectAllColours();
        }
        return isSelected;
	}
	
	private void DeselectAllColours() {
        for (int i = 0; i < ColourContainer.transform.childCount; ++i) {
            ColourContainer.transform.GetChild(i).gameObject.GetComponent<CustColour>().SetSelected(false);
        }
	}
	
}
