/*
 * Shows either an assign or an unban button on a contact row and forwards a click on either one to
 * the group tab held by the sibling BaseContactUIItem, passing the row's friend id and contact
 * name. Awake caches the sibling parts. DisableOtherComponentObjects hides their objects and
 * DisableComponentObjects hides this part's two buttons, so a caller can clear the row before Init
 * turns one button on.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GroupJoinUI))]
[RequireComponent(typeof(ContactUI))]
[RequireComponent(typeof(GroupMemberUI))]
[RequireComponent(typeof(BaseContactUIItem))]
[RequireComponent(typeof(GroupLeaderUI))]
[RequireComponent(typeof(GroupInviteUI))]
[RequireComponent(typeof(GroupXpUI))]
public class GroupAssignUI : MonoBehaviour
{
    [SerializeField] private Button assignButton;
    [SerializeField] private Button unbanButton;

    //component references
    private BaseContactUIItem baseComponent;
    private GroupLeaderUI leaderComponent;
    private GroupMemberUI memberComponent;
    private GroupJoinUI joinComponent;
    private GroupInviteUI inviteComponent;
    private ContactUI contactComponent;
    public BaseContactUIItem Base{
        get { return baseComponent; }
    }

    /// <summary>
    /// Init only turns objects on, so the button that is not chosen keeps its earlier state.
    /// Calling DisableComponentObjects first is what leaves exactly one button visible. The assign
    /// case also shows the base component's XP bar group.
    /// </summary>
    public void Init(bool useAssignButton)
    {
        if (useAssignButton)
        {
            assignButton.gameObject.SetActive(true);
            Base.XpBarGroup.SetActive(true);
        }
        else
        {
            unbanButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Init and the click handlers read these cached references, so Awake has to run before them.
    /// The RequireComponent attributes make each lookup find its sibling.
    /// </summary>
    private void Awake()
    {
        baseComponent = GetComponent<BaseContactUIItem>();
        leaderComponent = GetComponent<GroupLeaderUI>();
        memberComponent = GetComponent<GroupMemberUI>();
        joinComponent = GetComponent<GroupJoinUI>();
        inviteComponent = GetComponent<GroupInviteUI>();
        contactComponent = GetComponent<ContactUI>();

    }

    public void DisableOtherComponentObjects()
    {
        leaderComponent.DisableComponentObjects();
        memberComponent.DisableComponentObjects();
        joinComponent.DisableComponentObjects();
        inviteComponent.DisableComponentObjects();
        contactComponent.DisableComponentObjects();
    }

    public void DisableComponentObjects()
    {
        assignButton.gameObject.SetActive(false);
        unbanButton.gameObject.SetActive(false);
    }

    public void OnAssignButton()
    {
        baseComponent.GroupTab.AssignFriend(baseComponent.FriendID, baseComponent.ContactName);
    }
    public void OnUnbanButton()
    {
        baseComponent.GroupTab.UnBanPlayer(baseComponent.FriendID, baseComponent.ContactName);
    }

 }
