/*
 * Shows the fame leaderboard as a scrolling list that mixes player and NPC contact rows with
 * uncollected rank-threshold reward rows. RefreshScreen rebuilds mfItemList from FameManager data
 * and asks the scroller to refresh. GetCount, GetItemIdentifier, GetItemSize and ConfigureItem
 * implement gtScrollRectItemCreator over that list. ConfigureItem and MFItemSelected share
 * lastSelectedIndex and lastSelectedCircle to keep one highlighted row in step with the placed
 * character. After the open animation, the list is rebuilt and the scroll position is set from
 * openType.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo.Objects;
using pellaNo;
using System.Linq;

public class MostFollowedScreen : UICanvasScreen, gtScrollRectItemCreator
{
	public enum MFItemType
	{
		Contact,
		Club,
		Rank
	}
	
	/// <summary>
	/// One row of the list. Contact rows use the npc fields, rank, clubIndex and positionChange,
	/// while Rank rows use the reward fields and showCollectButton.
	/// </summary>
	public struct MFItemData
	{
		public int clubIndex;
		public int rank;
		public bool showCollectButton;
		public int energyReward;
		public int cashReward;
		public int gemsReward;
		public string npcName;
		public double npcFame;
		public string npcId;
		public FameLeaderboard.PositionChange positionChange;
		public MFItemType mfItemType;
	}
	
	/// <summary>
	/// Pool keys that map each row type to its prefab: Contact rows use the contact pool, and every
	/// other type uses the collect pool.
	/// </summary>
	private const string ContactItemIdentifier = "contact_item";
	private const string CollectItemIdentifier = "collect_item";
	
	[SerializeField] private MFBaseUI mostFollowedItemPrefab;
	[SerializeField] private MFBaseUI mostFollowedCollectItemPrefab;
	[SerializeField] private PlacedCharacter placedCharacter;
	[SerializeField] private gtScrollRect scroller;
	[SerializeField] private Sprite rivalSticker;
	[SerializeField] private Sprite friendSticker;
	[SerializeField] private Color rivalColour;
	[SerializeField] private Color friendColour;
	
	private FameManager fameManager;
	private NPCManager npcManager;
	private Player player;
	
	/// <summary>
	/// -1 means nothing has been chosen yet, which lets ConfigureItem select the player's own row
	/// the first time it appears.
	/// </summary>
	private int lastSelectedIndex = -1;
	private GameObject lastSelectedCircle;
	private List<MFItemData> mfItemList = new List<MFItemData>();
	private Dictionary<string, GameObject> itemPrefabs = new Dictionary<string, GameObject>();
	
	private const float CollectItemNoButtonHeight = 83.05956f;
	private const float CollectItemWithButtonHeight = 145.0595f;

    public const string OpenTypeNormal = "normal";
    public const string OpenTypeRank = "rank";
    public const string OpenTypeClub = "club";
    /// <summary>
    /// Set by HandleUIOpenEvent to one of the OpenType constants, and read by OnOpenAnimFinished to
    /// pick the scroll target.
    /// </summary>
    private string openType = string.Empty;
	
	// Override this instead of Awake, so we don't break the parent class' Awake
	protected override void Start()
	{
		// Managers are looked up once here and used by every later callback.
		fameManager = GameManager.Instance.GetGtComponent<FameManager>();
		npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
		player = GameManager.Instance.GetGtComponent<Player>();

        openType = OpenTypeNormal;

        // Registers both prefabs under the same keys that GetItemIdentifier returns, so the
        // scroller can pool rows by type.
        itemPrefabs[ContactItemIdentifier] = mostFollowedItemPrefab.gameObject;
		itemPrefabs[CollectItemIdentifier] = mostFollowedCollectItemPrefab.gameObject;
		scroller.SetItemPools(itemPrefabs);

        BottomHUD.BottomHubButtonPressed closeCallback = OnBackButton;
        // The OK button in the bottom HUD closes this screen through OnBackButton, which also
        // hides that button.
        BottomHUD.UpdateOkButton(true, "OK", 0, 0, 0, null, closeCallback, false);
		
		placedCharacter.CacheCharacters = false;
		
		base.Start();
	}
	
	public Vector2 GetItemSize(int index)
	{
		// Width and default height come from the contact prefab's RectTransform. Non-contact rows
		// override only the height, taking the taller constant when the collect button shows.
		Vector2 size = itemPrefabs[ContactItemIdentifier].GetComponent<RectTransform>().rect.size;
		MFItemData item = mfItemList[index];
		
		if (item.mfItemType != MFItemType.Contact)
		{
			if (item.showCollectButton)
			{
				size.y = CollectItemWithButtonHeight;
			}
			else
			{
				size.y = CollectItemNoButtonHeight;
			}
		}
		
		return size;
	}
	
	public int GetCount()
	{
		return mfItemList.Count;
	}
	
	public string GetItemIdentifier(int index)
	{
		MFItemData item = mfItemList[index];
		string identifier = null;
		
		if (item.mfItemType == MFItemType.Contact)
		{
			identifier = ContactItemIdentifier;
		}
		else
		{
			identifier = CollectItemIdentifier;
		}
		
		return identifier;
	}
	
	public void ConfigureItem(GameObject item, int index, bool isScrollSlowingDown)
	{
		MFItemData mfItem = mfItemList[index];
		List<Club> clubs = fameManager.Clubs;
		
		switch (mfItem.mfItemType)
		{
		case MFItemType.Contact:
			
			MFContactUI contact = item.GetComponent<MFContactUI>();
			// The default icon is the club sprite for the contact's fame bracket. A real friend's
			// sticker, or otherwise a rival's, replaces it and tints the backing.
			Sprite clubSprite = fameManager.GetClubSprite(clubs[mfItem.clubIndex]);
			NPC contactNpc = npcManager.GetNPCByUniqueId(mfItem.npcId);
			Color backingColour = Color.white;

            if (contactNpc != null && contactNpc.isRealFriend)
			{
				backingColour = friendColour;
				if (friendSticker != null)
				{
					// With 2x assets, the sticker goes through CustIconCache keyed by sprite name,
					// and Shutdown clears that cache.
					if (gtScreen.Use2xAssets())
					{
						clubSprite = GameManager.Instance.GetGtComponent<CustIconCache>().GetIconFromCache(friendSticker.name, friendSticker);
					}
					else
					{
						clubSprite = friendSticker;
					}
				}
			}
			else if (mfItem.npcId.Contains("rival"))
			{
				// Rivals are recognized only by "rival" appearing in the npcId, and are checked
				// only when the contact is not a real friend.
				backingColour = rivalColour;
				if (rivalSticker != null)
				{
					if (gtScreen.Use2xAssets())
					{
						clubSprite = GameManager.Instance.GetGtComponent<CustIconCache>().GetIconFromCache(rivalSticker.name, rivalSticker);
					}
					else
					{
						clubSprite = rivalSticker;
					}
				}
			}

			// The player's own row shows the name from their friend record rather than the
			// leaderboard copy.
			string name = (player.PlayerId == mfItem.npcId) 
                ? player.FriendRecord.Name 
                : mfItem.npcName;

            // Names over 15 characters are cut to 15 and suffixed, so a 20-character name becomes
            // its first 15 characters plus "...", 18 in all.
            if (name.Length > 15)
            {
                name = name.Remove(15) + "...";
            }

            // rank is 0-based, so the row displays rank + 1.
            contact.Base.Init(this, clubSprite, name, index, mfItem.rank + 1);
			contact.Init(fameManager.GetFollowers(mfItem.npcFame), mfItem.npcId);
			contact.contactBacking.GetComponent<pellaNo.UI.gtImage>().Colour = backingColour;
			contact.SetPositionChange(mfItem.positionChange);

            // Rows are recycled, so selection is reapplied on every configure. The remembered
            // index wins; before any choice, the player's row is selected and becomes the
            // remembered index.
            if ((lastSelectedIndex == -1 && mfItem.npcId == player.PlayerId) || lastSelectedIndex == index)
			{	
				lastSelectedCircle = contact.SetSelected(true);
				lastSelectedIndex = index;
			}
			else if (lastSelectedIndex != index)
			{
				contact.SetSelected(false);
			}
			break;
		case MFItemType.Club:
			MFClubUI club = item.GetComponent<MFClubUI>();
			Sprite clubItemSprite = fameManager.GetClubSprite(clubs[mfItem.clubIndex]);
			club.Base.Init(this, clubItemSprite, "Pass to Collect", index, 0);
			// A row object can carry several threshold components, so the club component disables
			// its siblings' objects before showing its own rewards.
			club.DisableOtherComponentObjects();
			club.Init(mfItem.clubIndex, mfItem.showCollectButton, mfItem.energyReward, mfItem.cashReward, mfItem.gemsReward);
			break;
		case MFItemType.Rank:
			MFRankUI rank = item.GetComponent<MFRankUI>();
			rank.Base.Init(this, null, "Pass to Collect", index, mfItem.rank + 1);
			// Applies the same sibling reset as the club branch, then shows the rank rewards.
			rank.DisableOtherComponentObjects();
			rank.Init(mfItem.rank, mfItem.showCollectButton, mfItem.energyReward, mfItem.cashReward, mfItem.gemsReward);
			break;
		}
	}
	
	public void ClubCollected(int clubIndex)
	{
		RefreshScreen();
	}
	
	/// <summary>
	/// The leaderboard records the collection first, so the rebuild that follows drops that
	/// threshold through RankCollectedStatus.
	/// </summary>
	public void RankCollected(int rank)
	{
		fameManager.FameLeaderboard.RankCollected(rank);
		RefreshScreen();
	}
	
	/// <summary>
	/// Reselecting the current row does nothing. Otherwise the old highlight is hidden, and the
	/// tapped NPC is placed, or the player when the id is the player's own.
	/// </summary>
	public void MFItemSelected(int listIndex, string friendId, GameObject selectCircle)
	{
		if (lastSelectedIndex == listIndex)
		{
			return;
		}

		if (lastSelectedCircle != null)
		{
			lastSelectedCircle.SetActive(false);
		}

		lastSelectedIndex = listIndex;
		lastSelectedCircle = selectCircle;
		
		if (friendId != player.PlayerId)
		{
			placedCharacter.PlaceNPCCharacter(npcManager.GetNPCByUniqueId(friendId));
		}
		else
		{
			placedCharacter.PlacePlayerCharacter(true);
		}
	}
	
	public override string ScreenName 
	{ 
		get
		{
			return "MostFollowed";
		}
	}

    protected override void HandleUIOpenEvent(System.Object data)
    {
        // Expects a string. A value that is neither OpenTypeRank nor OpenTypeClub makes
        // OnOpenAnimFinished use the normal scroll rule.
        openType = (string)data;
    }

	protected override void OnOpenAnimFinished(TweenerAnimationCurve tweener)
	{
        placedCharacter.PlacePlayerCharacter(true);
        RefreshScreen();

		// The offset is the sum of row heights above the target plus half the target's height;
		// with equal heights h and the player at index 2, the normal rule gives 2.5h. For rank or
		// club, the player's row is passed in full and the target is the first row of the matching
		// type after it. If no target is found, the offset is the total height of the list.
		float scrollPos = 0;
		bool foundPlayer = false;

        for (int i = 0; i < mfItemList.Count; ++i)
		{
            if (mfItemList[i].npcId == player.PlayerId)
			{
                if (openType != MostFollowedScreen.OpenTypeRank && openType != MostFollowedScreen.OpenTypeClub)
                {
                    scrollPos += GetItemSize(i).y * 0.5f;
				    break;
                }
                else
                {
                    foundPlayer = true;
                }
			}

            if (openType == MostFollowedScreen.OpenTypeRank)
			{
                if (mfItemList[i].mfItemType == MostFollowedScreen.MFItemType.Rank && foundPlayer)
				{
					scrollPos += GetItemSize(i).y * 0.5f;
					break;
				}
			}

            if (openType == MostFollowedScreen.OpenTypeClub)
			{
                if (mfItemList[i].mfItemType == MostFollowedScreen.MFItemType.Club && foundPlayer)
				{
					scrollPos += GetItemSize(i).y * 0.5f;
					break;
				}
			}

			scrollPos += GetItemSize(i).y;
		}

        // Only y changes; x keeps the content's current value.
        scroller.content.localPosition = new Vector3(
		        scroller.content.localPosition.x,
		        scrollPos
        );
	}
	
	protected override void HandleUICloseEvent(string openingScreen = "")
	{
        // Only opening the "IAP" screen closes this one instantly.
        bool instantClose = !string.IsNullOrEmpty(openingScreen) && openingScreen == "IAP";
		Shutdown(instantClose);
	}
	
	public override void AndroidClose()
	{
		// Android back takes the same path as the HUD OK button.
		OnBackButton(false, null, null);
	}
	
	protected override void Shutdown()
	{
		// Clears CustIconCache, where ConfigureItem stores 2x sticker icons.
		CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
		if (iconCache != null)
		{
			iconCache.ClearCache();
		}
	
		base.Shutdown();
	}
	
	public override void OnBackButton(bool awardRewards = false, ScreenCallback postShutdown = null, ScreenCallback onCancelShutdown = null, string openingScreen = "")
	{
        // Hides the HUD OK button before closing. The passed arguments are not forwarded, and
        // fixed defaults go to the base class.
        BottomHUD.UpdateOkButton(false, "OK", 0, 0, 0, null, null, false);
		base.OnBackButton(false, null, null, string.Empty);
	}
	
	private void RefreshScreen()
	{
        // Rebuilds the list from scratch: one Contact row per leaderboard entry, whose 0-based
        // index is its rank, then one Rank row per threshold not yet collected.
        mfItemList.Clear();
		
		FameLeaderboard leaderboardData = fameManager.FameLeaderboard;
		List<FameLeaderboard.LeaderboardItemData> leaderboard = leaderboardData.Leaderboard;
		List<int> collectedStatus = leaderboardData.RankCollectedStatus;
		List<RankThreshold> thresholds = fameManager.RankThresholds;
		int playerLeaderboardIndex = -1;
		List<MFItemData> tempList = new List<MFItemData>(leaderboard.Count + collectedStatus.Count);
		List<Club> clubs = fameManager.Clubs;
		
		for (int i = 0; i < leaderboard.Count; ++i)
		{
			FameLeaderboard.LeaderboardItemData item = leaderboard[i];
			
			if (item.npcId == player.PlayerId)
			{
				playerLeaderboardIndex = i;
			}

            MFItemData mfItem = new MFItemData();
			mfItem.rank = i;
			mfItem.npcId = item.npcId;
			mfItem.npcName = item.npcName;
			mfItem.npcFame = item.npcFame;
			// The position in fameManager.Clubs of the club for this fame, which ConfigureItem
			// uses to pick the club sprite.
			mfItem.clubIndex = clubs.IndexOf(fameManager.GetClub(item.npcFame));
			mfItem.mfItemType = MFItemType.Contact;
			mfItem.positionChange = item.positionChange;
			tempList.Add(mfItem);
		}
		
		for (int i = 0; i < thresholds.Count; ++i)
		{
			// Thresholds whose rankToPass appears in RankCollectedStatus are already collected and
			// get no row.
			if (collectedStatus.Contains(thresholds[i].rankToPass))
			{
				continue;
			}
			
			RankThreshold threshold = thresholds[i];
            
            MFItemData mfItem = new MFItemData();
			mfItem.npcName = null;
			mfItem.rank = threshold.rankToPass;
			// The button shows once the player's 0-based leaderboard index is at or above the
			// threshold rank; when the player is absent (-1) no threshold shows a button.
			mfItem.showCollectButton = playerLeaderboardIndex >= 0 && playerLeaderboardIndex <= threshold.rankToPass;
			mfItem.energyReward = threshold.energyReward;
			mfItem.cashReward = threshold.cashReward;
			mfItem.gemsReward = threshold.gemsReward;
			mfItem.mfItemType = MFItemType.Rank;
			tempList.Add(mfItem);		
		}
		
        // Rows sort by rank, then by clubIndex descending. Rank rows keep clubIndex 0 and OrderBy
        // is stable, so a threshold with rankToPass 4 follows the contact at index 4 whenever that
        // contact's clubIndex is 0 or more, since contacts were added first.
        mfItemList.AddRange(
                tempList.OrderBy(item => item.rank)
                .ThenByDescending(item => item.clubIndex)
        );

		// Lets the scroller rebuild its rows from the new list.
		scroller.RefreshContainer();
	}
}
