/*
 * Holds the shared row view for one contact on the contacts screen, plus CellsSet, a holder for a
 * serialized GameObject array. Init checks the prefab references, writes the names and descriptor,
 * loads the headshot and decides whether the remove button shows. Selection and clicks are passed
 * to the owning ContactsScreen. Removal goes to the GroupTab on the group tab; otherwise it shows
 * a busy or confirm popup. The confirm callback clears the selection, removes the NPC from friends
 * and contacts, and refreshes the screen. The layout getters expose spacing and heights to code
 * that sizes the row.
 */
using UnityEngine;
using UnityEngine.UI;
using pellaNo.UI;

/// <summary>
/// Items returns the array assigned in the inspector, as the same array object.
/// </summary>
public class CellsSet : MonoBehaviour
{
	[SerializeField]
	private GameObject[] items = null;

	public GameObject[] Items
	{
		get
		{
			return items;
		}
	}
}

public class BaseContactUIItem : HeadshotProvider
{
	[SerializeField]
	private gtUIText socialName = null;
	
	[SerializeField]
	private gtUIText contactName = null;
	
	[SerializeField]
	private gtUIText descriptor = null;
	
	[SerializeField]
	private RawImage profilePic = null;
	
	[SerializeField]
	private GameObject crown = null;
	
	[SerializeField]
	private GameObject socialCrown = null;
	
	[SerializeField]
	private gtUIText inKrewName = null;
	
	[SerializeField]
	private GameObject krewParent = null;
	
	[SerializeField]
	private GameObject selectedCircle = null;
	
	[SerializeField]
	private GameObject removeButton = null;
	
	[SerializeField]
	private GameObject xpBarGroup = null;
	
	[SerializeField]
	private VerticalLayoutGroup infoGroup = null;
	
	/// <summary>
	/// Character limit for ShortenName. With 12, a 15-character name shows its first 12 characters
	/// followed by "...".
	/// </summary>
	[SerializeField]
	private int maxNameLength = 12;
	
	private GroupTab groupTab = null;
	
	private ContactsScreen contactsScreen = null;
	
	/// <summary>
	/// Unique NPC id, set only by Init. It is used for the headshot, NPC lookups, selection and
	/// removal.
	/// </summary>
	private string friendID = null;
	
	/// <summary>
	/// Whether the selection circle is shown. OnClicked ignores clicks while this is true, and
	/// OnDeleteContactClicked clears the screen's selection only when it is true.
	/// </summary>
	private bool isSelected = false;
	
	public GroupTab GroupTab 
	{
		get
		{
			return groupTab;
		}
	}
	
	public string ContactName
	{
		get
		{
			// Falls back to the social label when no separate contact name is set. Without a
			// social name, Init puts the shortened contact name in the social label and clears the
			// contact label, so that text is returned.
			return (string.IsNullOrEmpty(contactName.text) ? socialName.text : contactName.text);
		}
	}
	
	public string SocialName
	{
		get
		{
			return socialName.text;
		}
		set
		{
			socialName.text = value;
		}
	}
	
	public string FriendID
	{
		get
		{
			return friendID;
		}
	}
	
	public string Descriptor
	{
		get
		{
			return descriptor.text;
		}
	}
	
	public string KrewText
	{
		get
		{
			return inKrewName.text;
		}
	}
	
	public float KrewTextHeight
	{
		get 
		{
			// This is the LayoutElement's preferred height on krewParent, not the measured text
			// height.
			return krewParent.GetComponent<LayoutElement>().preferredHeight;
		}
	}
	
	public GameObject RemoveButton
	{
		get
		{
			return removeButton;
		}
	}
	
	public GameObject XpBarGroup
	{
		get
		{
			return xpBarGroup;
		}
	}
	
	public float InfoGroupSpacing
	{
		get 
		{
			return infoGroup.spacing;
		}
	}
	
	public float MainGroupSpacing
	{
		get 
		{
			// Spacing of the VerticalLayoutGroup on this row's own GameObject, as opposed to the
			// inner info group.
			return GetComponent<VerticalLayoutGroup>().spacing;
		}
	}
	
	public void Init(string friendID, string contactName = "", string socialName = "", string descriptor = "", ContactsScreen contactsScreen = null, GroupTab groupTab = null)
	{
		// Builds one message naming each null found and logs it once. Init then carries on
		// regardless.
		string prefabErrors = string.Empty;
        if (socialName == null) 
		{
			prefabErrors += "socialName was null";
		}
        if (contactName == null) 
		{
			prefabErrors += "contactName was null";
		}
        if (descriptor == null)
		{
			prefabErrors += "descriptor was null";
		}
        if (profilePic == null) 
		{
			prefabErrors += "profilePic was null";
		}
        if (crown == null) 
		{
			prefabErrors += "crown was null";
		}
		if (socialCrown == null) 
		{
			prefabErrors += "socialCrown was null";
		}
        if (inKrewName == null) 
		{
			prefabErrors += "inKrewName was null";
		}
        if (krewParent == null)
		{
			prefabErrors += "krewParent was null";
		}
        if (selectedCircle == null) 
		{
			prefabErrors += "selectedCircle was null";
		}
        if (removeButton == null)
		{
			prefabErrors += "removeButton was null";
		}
        if (xpBarGroup == null)
		{
			prefabErrors += "xpBarGroup was null";
		}
        if (infoGroup == null)
		{
			prefabErrors += "infoGroup was null";
		}
        if (!string.IsNullOrEmpty(prefabErrors))
        {
            gtLogger.LogError("BaseContactUIItem", "Some prefab parts were broken: {0}", prefabErrors);
        }
		
		// With no social name, the shortened contact name goes in the social label and the contact
		// label is emptied; otherwise both show and only the social name is shortened. Example:
		// contactName "Jordan" and socialName "" give a social label of "Jordan" and an empty
		// contact label.
		if(string.IsNullOrEmpty(socialName))
		{
			this.socialName.text = ShortenName(contactName);
			this.contactName.text = string.Empty;
		}
		else
		{
			this.socialName.text = ShortenName(socialName);
			this.contactName.text = contactName;
		}
		
		this.friendID = friendID;
		
		this.descriptor.text = descriptor;
		this.contactsScreen = contactsScreen;
		this.groupTab = groupTab;
		
		// The descriptor label shows only when a non-empty descriptor was passed.
		this.descriptor.gameObject.SetActive(!string.IsNullOrEmpty(descriptor));

		// Keyed on the label text set above rather than on the argument, so the krew row hides
		// whenever the contact label was emptied.
		krewParent.SetActive(!string.IsNullOrEmpty(this.contactName.text));

		SetHeadshot(friendID, false);
		
		int progress = GameManager.Instance.GetGtComponent<VariableTable>().GetValue("5_go_date_done");
		var npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
		
		NPC npc = npcManager.GetNPCByUniqueId(friendID);
		// Hidden until the tutorial is done and the "5_go_date_done" value is non-zero, on the
		// group tab, and for NPCs marked not removable. An id with no NPC does not hide it by
		// itself. Once the first two checks pass, contactsScreen must be non-null.
		if(!GameManager.Instance.IsTutorialDone || progress == 0 || contactsScreen.CurrentTab == ContactsScreen.ScreenTab.Group || (npc != null && !npc.isRemovableFromContacts))
		{
			removeButton.SetActive(false);
		}
		else
		{
			removeButton.SetActive(true);
		}
	}
	
	public void EnableCrown()
	{
		// When both name labels are active, the crown beside the social name is used; otherwise
		// the single crown is used. OnEnable turns both off again.
		if (socialName.gameObject.activeSelf && contactName.gameObject.activeSelf)
		{
			socialCrown.SetActive(true);
		}
		else
		{
			crown.SetActive(true);
		}
	}
	
	/// <summary>
	/// Only selecting notifies the screen. Passing false just hides the circle, which lets
	/// OnDeleteContactClicked deselect without reselecting.
	/// </summary>
	public void SetSelected(bool selected)
	{
		isSelected = selected;
		selectedCircle.SetActive(isSelected);
		
		if (selected)
		{
			contactsScreen.CharacterSelected(friendID);
		}
	}
	
	public void OnRemoveButtonClicked()
	{
		//If the tab is on the group tab perform special functionality.
		if (contactsScreen.CurrentTab == ContactsScreen.ScreenTab.Group)
		{
			this.GroupTab.RemoveGroupMember(FriendID, ContactName);
			return;
		}
		
		// Outside the group tab, the popup is chosen in this order: an NPC in a scene, then one
		// already a costar or date in a project, otherwise a delete confirmation.
		NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(FriendID);
		if (npc == null) 
		{
			gtLogger.LogError("BaseContactUIItem", "The contact was null when the remove button was clicked.");
			return;
		}
		
		ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
		PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
		ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
		if (npc.IsInAScene) 
		{
			string alertTitle = listManager.GetRandomItem(gtHelpers.Hash("popup_text:contact_busy_scene_title"));
			string message = listManager.GetRandomItem(gtHelpers.Hash("popup_text:contact_busy_scene"));
			
			popupManager.PopupSimple(alertTitle, message, "OK", null, "popup_generic");
		} 
		else if (projectManager.NPCAlreadyCostar(FriendID) || projectManager.NPCAlreadyDate(FriendID))
		{
			string alertTitle = listManager.GetRandomItem(gtHelpers.Hash("popup_text:contact_busy_proj_title"));
			string message = listManager.GetRandomItem(gtHelpers.Hash("popup_text:contact_busy_proj"));
			
			popupManager.PopupSimple(alertTitle, message, "OK", null, "popup_generic");
		} 
		else 
		{
			string alertTitle = listManager.GetRandomItem(gtHelpers.Hash("popup_text:delete_contact_title"));
			string message = listManager.GetRandomItem(gtHelpers.Hash("popup_text:delete_contact"));
			VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
			// Stores the name under "contact" so FillInString can substitute it into the confirm
			// message.
			varTable.SetString("contact", ContactName);
			message = varTable.FillInString(message);
			
			// Only the delete choice has a callback. Cancel just closes.
			popupManager.PopupAlert(alertTitle, message, "delete", "cancel", OnDeleteContactClicked, null, "popup_generic");
		}
	}
	
	public void OnClicked()
	{
		// Clicks on an already selected row are ignored. This path does not set isSelected itself.
		if (!isSelected)
		{
			contactsScreen.CharacterSelected(friendID);
		}
	}

	public void OnGiftButtonClicked()
	{
		contactsScreen.SendGift(FriendID);
	}
	
	/// <summary>
	/// Clears both crowns and hides the XP bar each time the row becomes active, so they show only
	/// if turned on again afterwards.
	/// </summary>
	private void OnEnable()
	{
		crown.SetActive(false);
		socialCrown.SetActive(false);
		xpBarGroup.SetActive(false);
	}
	
	private void OnDeleteContactClicked(Popup popup)
	{
		NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
		
		// Clears the screen's selection, placed character and buttons before removal, so the
		// screen does not keep pointing at the removed contact.
		if (isSelected)
		{
			contactsScreen.SelectedId = null;
			contactsScreen.PlacedCharacter.RemovePlacedCharacter();
			contactsScreen.HideButtons();
			SetSelected(false);
		}
		
		bool success = npcManager.RemoveNPCFriend(FriendID);
		// Both removals always run, because the call sits on the left of ||. The screen refreshes
		// if either one removed something.
		success = npcManager.RemoveNPCContact(FriendID) || success;

		if(!success)
		{
			return;
		}
		
		contactsScreen.RefreshScreen();
	}
	
	private string ShortenName(string nameToShorten)
	{
		// Only names longer than the limit are cut. A name exactly at the limit is left as is.
		if (nameToShorten.Length > maxNameLength)
		{
			nameToShorten = nameToShorten.Substring(0, maxNameLength);
			nameToShorten += "...";
		}
		return nameToShorten;
	}
}
