/*
 * Switches a contact row between an invite button and a sent marker, and sends an invite for the
 * row's friend through the group tab on the sibling BaseContactUIItem. Awake caches the sibling
 * parts. DisableOtherComponentObjects hides every other part's objects, DisableComponentObjects
 * hides both of this part's objects, and Init then shows exactly one of them.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GroupXpUI))]
[RequireComponent(typeof(ContactUI))]
[RequireComponent(typeof(GroupLeaderUI))]
[RequireComponent(typeof(GroupJoinUI))]
[RequireComponent(typeof(GroupMemberUI))]
[RequireComponent(typeof(GroupAssignUI))]
[RequireComponent(typeof(BaseContactUIItem))]
public class GroupInviteUI : MonoBehaviour
{
    [SerializeField] private Button inviteButton;
    [SerializeField] private GameObject sentButton;

    //component references
    private BaseContactUIItem baseComponent;
    private GroupLeaderUI leaderComponent;
    private GroupMemberUI memberComponent;
    private GroupJoinUI joinComponent;
    private GroupAssignUI assignComponent;
    private ContactUI contactComponent;
    public BaseContactUIItem Base
    {
        get { return baseComponent; }
    }

    /// <summary>
    /// Both objects are set in each branch, so Init can be called again whenever the row's pending
    /// state changes, with no separate reset.
    /// </summary>
    public void Init(bool isPending)
    {
        if (isPending)
        {
            sentButton.SetActive(true);
            inviteButton.gameObject.SetActive(false);
        }
        else
        {
            sentButton.SetActive(false);
            inviteButton.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// This only shows the base component's remove button, and nothing in this class hides it
    /// again.
    /// </summary>
    public void EnableRemove()
    {
        baseComponent.RemoveButton.SetActive(true);
    }

    private void Awake()
    {
        baseComponent = GetComponent<BaseContactUIItem>();
        leaderComponent = GetComponent<GroupLeaderUI>();
        memberComponent = GetComponent<GroupMemberUI>();
        joinComponent = GetComponent<GroupJoinUI>();
        assignComponent = GetComponent<GroupAssignUI>();
        contactComponent = GetComponent<ContactUI>();

    }

    public void DisableOtherComponentObjects()
    {
        leaderComponent.DisableComponentObjects();
        memberComponent.DisableComponentObjects();
        joinComponent.DisableComponentObjects();
        assignComponent.DisableComponentObjects();
        contactComponent.DisableComponentObjects();
    }
    public void DisableComponentObjects()
    {
        inviteButton.gameObject.SetActive(false);
        sentButton.SetActive(false);
    }


    /// <summary>
    /// The id and name are read from the base component when the click happens, not when Init runs.
    /// </summary>
    public void OnInviteButton()
    {
        baseComponent.GroupTab.InviteFriend(baseComponent.FriendID, baseComponent.ContactName);
    }

}
