/*
 * One destination button in a travel menu. Init takes either an entrance entry or an NPC, builds
 * the label, resolves the target location and calls RefreshCostUI. RefreshCostUI lays out the cost
 * badges or a level lock. ClickOption branches on the same state: it goes to an NPC home, opens a
 * web link, opens the Customization screen, or checks and spends costs before starting a scene
 * transition. FadeOut tweens everything to transparent and then destroys the object, and FadeIn
 * tweens it back to opaque.
 */
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EntranceUIObject : gtBehaviour {

	/// <summary>
	/// Only one of entranceObject and homeNpc is set by an Init call, and ClickOption and
	/// RefreshCostUI check homeNpc first to pick the mode.
	/// </summary>
	private gtEntranceData entranceObject;
	private NPC homeNpc;
	private gtLocationData locationData;

	public gtUIText optionText;

    /// <summary>
    /// These are null until RefreshCostUI reads them from the second child of each cost badge, and
    /// the fade methods tween them.
    /// </summary>
    private gtUIText cashCostText;
    private gtUIText starsCostText;
    private gtUIText energyCostText;

	[SerializeField] private Color defaultOptionColor;
	[SerializeField] private Color projectBackingColor;
	[SerializeField] private gtImage optionBacking;

	public RectTransform cashCost;
	public RectTransform starsCost;
	public RectTransform energyCost;
	public RectTransform travelServiceIcon;

	[SerializeField] private GameObject lockedBacking;

	public GameObject headerContainer;
	public gtUIText   headerText;

	public GameObject	levelContainer;
	public gtUIText	levelText;

	/// <summary>
	/// Set by both Init overloads. ClickOption's location-travel branch requires it.
	/// </summary>
	private bool initialized;

	/// <summary>
	/// Negative, so badges stack leftward from the right edge. For example, with badges 40 wide,
	/// the first badge sits at x = (-40 - 10) * 0 - 10 = -10 and the second at (-40 - 10) * 1 - 10
	/// = -60.
	/// </summary>
	private static int costObjectGap = -10;

	public gtLocationData LocationData
	{
		get
		{
			return locationData;
		}
	}

    /// <summary>
    /// A null entry returns at once. In that case nothing is assigned, initialized stays false and
    /// the cost UI is not refreshed.
    /// </summary>
    public void Init(gtEntranceData ent)
    {
		if( ent != null )
		{
			entranceObject = ent;
			locationData = GameManager.Instance.GetGtComponent<SceneManager>().GetLocationDataFromLocationId(entranceObject.targetLocation);

			if( optionText != null && locationData != null )
			{
				ProjectManager projectMan = GameManager.Instance.GetGtComponent<ProjectManager>();
				VariableTable tbl = GameManager.Instance.GetGtComponent<VariableTable>();

				// An audition project takes precedence over a party project. Either one tints the
				// backing and supplies the title, falling back to the project name when the title
				// is empty.
				ProjectManager.ProjectDefinition auditionProj = projectMan.GetAuditionProject(entranceObject);
				ProjectManager.ProjectInstance partyProj = projectMan.GetProjectInstance(entranceObject);

				string projectName = string.Empty;
				optionBacking.Colour = defaultOptionColor;

				if( auditionProj != null )
				{
					optionBacking.Colour = projectBackingColor;

					projectName = auditionProj.ProjectTitle;
					if( string.IsNullOrEmpty( projectName ) )
					{
						projectName = auditionProj.ProjectName;
					}
				}
				else if( partyProj != null )
				{
					optionBacking.Colour = projectBackingColor;

					projectName = partyProj.ProjectTitle;
					if( string.IsNullOrEmpty( projectName ) )
					{
						projectName = partyProj.ProjectDefinition.ProjectName;
					}

					// The host's name is stored under "host_name" in the VariableTable so that
					// FillInString below can substitute it into the label.
					string npcId = partyProj.ProjectDefinition.PartyHostId;
					if( string.IsNullOrEmpty( npcId ) == false )
					{
                        string npcName = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCName(npcId);
                        tbl.SetString("host_name", npcName);
					}
				}

				// The location closest to the goal is also tinted, even when it has no project.
				string closestLocationId = GameManager.Instance.GetGtComponent<SceneManager>().GetNameOfClosestLocationToGoal();
				if( closestLocationId == locationData.UniqueId )
				{
					optionBacking.Colour = projectBackingColor;
				}

				// project_name is written only when non-empty. Otherwise the table keeps whatever
				// value it held before.
				if( string.IsNullOrEmpty( projectName ) == false )
				{
					tbl.SetString( "project_name", projectName );
				}

                string otherLocName = locationData.label;
				// The raw label is cut before variables are filled in. For example, a 30-character
				// label becomes its first 25 characters plus "...", which is 28 characters.
				if( otherLocName.Length > 25 )
				{
					otherLocName = otherLocName.Remove( 25 ) + "...";
				}

				optionText.SetText( tbl.FillInString( otherLocName ) );
			}
			else if (entranceObject.targetLocation == "Link" || entranceObject.targetLocation == "Wardrobe")
			{
				optionText.SetText(entranceObject.buttonText);
			}
            else
            {
                optionText.SetText(">>> INVALID LOCATION <<<");
            }

			// initialized is set on every non-null entry, including the placeholder case.
			initialized = true;	
		}
		else
		{
			return;
		}

		RefreshCostUI();
	}

	/// <summary>
	/// The label reads "&lt;FirstName&gt;'s place" and the location comes from the NPC's home id.
	/// Because homeNpc is set, RefreshCostUI hides all cost badges.
	/// </summary>
	public void Init( NPC npc )
	{
		this.homeNpc = npc;
        this.locationData = GameManager.Instance.GetGtComponent<SceneManager>().GetLocationDataFromLocationId(npc.HomeLocationId);
        this.optionText.SetText(string.Format("{0}'s place", npc.FirstName));

		initialized = true;

		RefreshCostUI();
	}

	/// <summary>
	/// The NPC-home path is checked first, then the Link, Wardrobe and ordinary location targets of
	/// an entrance entry.
	/// </summary>
	public void ClickOption()
	{
        if (homeNpc != null && locationData != null)
        {
            GameManager.Instance.GetGtComponent<HomeManager>().GoToNpcHomeScene(homeNpc, locationData);
        }
        else if (entranceObject != null)
        {
            if (entranceObject.targetLocation == "Link")
            {
                string url = string.Empty;
                // The URL comes only from the entry's androidLink field. An analytics event
                // carrying player data and level is logged before the URL is opened.
                url = entranceObject.androidLink;

                AnalyticsManager analyticsMan = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                Dictionary<string, object> playerData = new Dictionary<string, object>();
                analyticsMan.AddPlayerData(playerData);
                analyticsMan.LogEvent("w_ctr_storef_web", "ECO", "BRAND", null,
                    GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, playerData);

                Application.OpenURL(url);
            }
            else if (entranceObject.targetLocation == "Wardrobe")
            {
                AnalyticsManager analyticsMan = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                Dictionary<string, object> playerData = new Dictionary<string, object>();
                analyticsMan.AddPlayerData(playerData);
                analyticsMan.LogEvent("w_ctr_storef_cstore", "ECO", "BRAND", null,
                    GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, playerData);

                // The entry's wardrobeLink is passed as an argument to the Customization screen.
                GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Customization", entranceObject.wardrobeLink, string.Empty);
            }
            else if (locationData != null && initialized == true)
            {
                if (entranceObject.isLocked == false)
                {
                    // Subscribers are never charged. The travelled_for_free flag is set to 1 only
                    // if the entry would have cost something.
                    if (GameManager.Instance.GetGtComponent<Player>().TravelSubscriptionActive())
                    {
                        if (entranceObject.softCost > 0 || entranceObject.hardCost > 0 || entranceObject.engeryCost > 0)
                        {
                            GameManager.Instance.GetGtComponent<VariableTable>().SetValue("travelled_for_free", 1);
                        }
                    }
                    else
                    {
                        PopupManager pMgr = GameManager.Instance.GetGtComponent<PopupManager>();

                        // check to make sure the player has enough
                        if (!GameManager.Instance.CheckCost("cash", entranceObject.softCost))
                        {
                            pMgr.PopupNotEnoughCurrency("cash", entranceObject.softCost);
                            return;
                        }
                        else if (!GameManager.Instance.CheckCost("gems", entranceObject.hardCost))
                        {
                            pMgr.PopupNotEnoughCurrency("gems", entranceObject.hardCost);
                            return;
                        }
                        else if (!GameManager.Instance.CheckCost("energy", entranceObject.engeryCost))
                        {
                            pMgr.PopupNotEnoughCurrency("energy", entranceObject.engeryCost);
                            return;
                        }

                        // Air-travel entries are cost-checked but not charged in this method.
                        if (entranceObject.buttonAppearance != gtEntranceData.EntranceButtonTypes.AIR_TRAVEL)
                        {
                            if (entranceObject.softCost > 0)
                            {
                                GameManager.Instance.SpendCost("cash", entranceObject.softCost);
                                // Cash and gem spending are logged as currency sinks, but energy
                                // spending is not.
                                GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(entranceObject.softCost, "sc", entranceObject.locationId, "Travel");
                            }

                            if (entranceObject.hardCost > 0)
                            {
                                GameManager.Instance.SpendCost("gems", entranceObject.hardCost);
                                GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(entranceObject.hardCost, "hc", entranceObject.locationId, "Travel");
                            }

                            if (entranceObject.engeryCost > 0)
                            {
                                GameManager.Instance.SpendCost("energy", entranceObject.engeryCost);
                            }
                        }
                    }

                    // The real destination and the current scene's name go to PrepForAirTravel,
                    // and the transition then targets an "AirTravel" location instead. This
                    // replaces the stored locationData field.
                    if (entranceObject.buttonAppearance == gtEntranceData.EntranceButtonTypes.AIR_TRAVEL)
                    {
                        GameManager.Instance.GetGtComponent<SceneManager>().PrepForAirTravel(locationData, entranceObject, gtLocation.CurrentLocation.Data.UserFacingSceneName);
                        locationData = new gtLocationData("AirTravel", "AirTravel", "Air Travel", true);
                    }

                    GameManager.Instance.GetGtComponent<VariableTable>().SetString("npc_home", string.Empty);
                    // The entry's project name is copied onto the destination before the
                    // transition starts.
                    locationData.ProjectName = entranceObject.ProjectName;
                    GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition(locationData, string.Empty);
                }
                else
                {
                    ListManager listMan = GameManager.Instance.GetGtComponent<ListManager>();

                    // The locked-location popup draws random title and body lines from lists
                    // looked up by hashed ids.
                    string title = listMan.GetRandomItem(gtHelpers.Hash("popup_text:location_lock_title"));
                    string body = listMan.GetRandomItem(gtHelpers.Hash("popup_text:location_lock"));

                    GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple(title, body, "okay", null, "popup_lock", true, false);
                }
            }
        }
	}
	
	/// <summary>
	/// The completion callback is attached only to the background image's tween, and it destroys
	/// the whole object when that tween ends. Only cost badges active in the hierarchy are faded.
	/// The default time of 0 fades at once.
	/// </summary>
	public void FadeOut(float animationTime = 0)
	{
        gtTweener.AddTween(GetComponent<gtImage>(), animationTime, gtTweener.ProgressStyle.EaseInOut)
            .TweenAlpha(0)
            .WithCallback(OnFinishClosing);

        gtTweener.AddTween(optionText, animationTime, gtTweener.ProgressStyle.EaseInOut)
            .TweenAlpha(0);

        if( cashCost.gameObject.activeInHierarchy )
        {
            gtTweener.AddTween(cashCost.GetComponent<gtImage>(), animationTime, gtTweener.ProgressStyle.EaseInOut)
            .TweenAlpha(0);

            gtTweener.AddTween(cashCostText, animationTime, gtTweener.ProgressStyle.EaseInOut)
            .TweenAlpha(0);
        }

        if( energyCost.gameObject.activeInHierarchy )
        {
            gtTweener.AddTween(energyCost.GetComponent<gtImage>(), animationTime, gtTweener.ProgressStyle.EaseInOut)
            .TweenAlpha(0);

            gtTweener.AddTween(energyCostText, animationTime, gtTweener.ProgressStyle.EaseInOut)
            .TweenAlpha(0);
        }

        if( starsCost.gameObject.activeInHierarchy )
        {
            gtTweener.AddTween(starsCost.GetComponent<gtImage>(), animationTime, gtTweener.ProgressStyle.EaseInOut)
            .TweenAlpha(0);

            gtTweener.AddTween(starsCostText, animationTime, gtTweener.ProgressStyle.EaseInOut)
            .TweenAlpha(0);
        }
    }

    /// <summary>
    /// The same set of tweens as FadeOut, but toward alpha 1 and with no destroy callback.
    /// </summary>
    public void FadeIn(float animationTime = 0)
    {
        gtTweener.AddTween(GetComponent<gtImage>(), animationTime, gtTweener.ProgressStyle.EaseInOut)
            .TweenAlpha(1, 0);

        gtTweener.AddTween(optionText, animationTime, gtTweener.ProgressStyle.EaseInOut)
            .TweenAlpha(1, 0);

        if (cashCost.gameObject.activeInHierarchy)
        {
            gtTweener.AddTween(cashCost.GetComponent<gtImage>(), animationTime, gtTweener.ProgressStyle.EaseInOut)
            .TweenAlpha(1, 0);

            gtTweener.AddTween(cashCostText, animationTime, gtTweener.ProgressStyle.EaseInOut)
            .TweenAlpha(1, 0);
        }

        if (energyCost.gameObject.activeInHierarchy)
        {
            gtTweener.AddTween(energyCost.GetComponent<gtImage>(), animationTime, gtTweener.ProgressStyle.EaseInOut)
            .TweenAlpha(1, 0);

            gtTweener.AddTween(energyCostText, animationTime, gtTweener.ProgressStyle.EaseInOut)
            .TweenAlpha(1, 0);
        }

        if (starsCost.gameObject.activeInHierarchy)
        {
            gtTweener.AddTween(starsCost.GetComponent<gtImage>(), animationTime, gtTweener.ProgressStyle.EaseInOut)
            .TweenAlpha(1, 0);

            gtTweener.AddTween(starsCostText, animationTime, gtTweener.ProgressStyle.EaseInOut)
            .TweenAlpha(1, 0);
        }
    }

	/// <summary>
	/// There are three outcomes: an NPC home hides all cost UI, a player below the entry's minLevel
	/// sees a level lock, and otherwise the cost badges are laid out. The NPC path leaves
	/// levelContainer and lockedBacking as they were.
	/// </summary>
	public void RefreshCostUI()
	{
		if( homeNpc != null )
		{
			cashCost.gameObject.SetActive( false );
			starsCost.gameObject.SetActive( false );
			energyCost.gameObject.SetActive( false );
			travelServiceIcon.gameObject.SetActive( false );
		}
		else
		{
	        Player playerMan = GameManager.Instance.GetGtComponent<Player>();
	        
	        // For example, a player at level 3 with a minLevel of 5 sees no costs, the text "LVL5"
	        // and the locked backing.
	        if( playerMan.Data.CurrentLevel < entranceObject.minLevel )
	        {
	            cashCost.gameObject.SetActive( false );
	            starsCost.gameObject.SetActive( false );
	            energyCost.gameObject.SetActive( false );
	            travelServiceIcon.gameObject.SetActive( false );
	        
	            levelContainer.SetActive( true );
	            levelText.SetText( "LVL" + entranceObject.minLevel );
				lockedBacking.SetActive( true );
	        }
	        else
	        {
	            levelContainer.SetActive( false );
				lockedBacking.SetActive( false );
	
	            // Subscribers see no cost badges. They see only the travel service icon, and only
	            // when some cost is positive.
	            bool isSubscribed = playerMan.TravelSubscriptionActive();
	
	            int cashAmount = entranceObject.softCost;
	            int gemAmount = entranceObject.hardCost;
	            int eneryAmount = entranceObject.engeryCost;
	
	            //Starting x location is different if we have one, two, or three active objects
	            int costObjectsShown = 0;
	
	            // A badge shows for any non-zero amount. Badges are placed right to left in the
	            // order cash, energy, gems, and each one's x comes from how many badges were
	            // placed before it.
	            if (cashAmount != 0 && cashCost && !isSubscribed)
	            {
	                cashCost.gameObject.SetActive( true );
	                cashCost.anchoredPosition = new Vector2((-cashCost.sizeDelta.x + costObjectGap) * costObjectsShown + costObjectGap, cashCost.anchoredPosition.y);
	
	                // The badge's text is its second child. With fewer than two children, the
	                // previously cached text reference is kept.
	                if( cashCost.childCount >= 2 )
	                {
	                    cashCostText = cashCost.GetChild(1).GetComponent<gtUIText>();
	                }
	
	                if( cashCostText )
	                {
	                    cashCostText.SetText( cashAmount.ToString() );
	                }
	
	                costObjectsShown++;
	            }
	            else if (cashCost)
	            {
	                cashCost.gameObject.SetActive( false );
	            }
	
	            if (eneryAmount != 0 && energyCost && !isSubscribed)
	            {
	                energyCost.gameObject.SetActive( true );
	                energyCost.anchoredPosition = new Vector2((-energyCost.sizeDelta.x + costObjectGap) * costObjectsShown + costObjectGap, energyCost.anchoredPosition.y);
	
	                if( energyCost.childCount >= 2 )
	                {
	                    energyCostText = energyCost.GetChild(1).GetComponent<gtUIText>();
	                }
	
	                if( energyCostText )
	                {
	                    energyCostText.SetText( eneryAmount.ToString() );
	                }
	
	                costObjectsShown++;
	            }
	            else if (energyCost)
	            {
	                energyCost.gameObject.SetActive( false );
	            }
	
	            if (gemAmount != 0 && starsCost && !isSubscribed)
	            {
	                starsCost.gameObject.SetActive( true );
	                starsCost.anchoredPosition = new Vector2((-starsCost.sizeDelta.x + costObjectGap) * costObjectsShown + costObjectGap, starsCost.anchoredPosition.y);
	
	                if( starsCost.childCount >= 2 )
	                {
	                    starsCostText = starsCost.GetChild(1).GetComponent<gtUIText>();
	                }
	
	                if( starsCostText )
	                {
	                    starsCostText.SetText( gemAmount.ToString() );
	                }
	            }
	            else if (starsCost)
	            {
	                starsCost.gameObject.SetActive( false );
	            }
	
	            if (travelServiceIcon && isSubscribed && (cashAmount > 0 || gemAmount > 0 || eneryAmount > 0))
	            {
	                travelServiceIcon.gameObject.SetActive( true );
	            }
	            else if (travelServiceIcon)
	            {
	                travelServiceIcon.gameObject.SetActive( false );
	            }
	        }
	    }
    }

	/// <summary>
	/// A null or empty text hides the header container, but the text is still assigned.
	/// </summary>
	public void SetHeaderText( string text )
	{
		headerContainer.SetActive( !string.IsNullOrEmpty( text ) );
		headerText.SetText( text );
	}

	/// <summary>
	/// Runs when FadeOut's background tween finishes.
	/// </summary>
	void OnFinishClosing( gtEvent e )
	{
		Destroy(this.gameObject);
	}
}
