/*
 * Shows one of four join controls on a group row, chosen by how the player can enter that group.
 * Each control's click goes either to the group tab on the sibling BaseContactUIItem or to the
 * GroupManager obtained from GameManager. Init stores the group id that the ask and join handlers
 * use later, so Init has to run before those buttons are clicked. Awake caches the sibling parts,
 * and DisableOtherComponentObjects hides their objects so only this part's controls remain.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GroupXpUI))]
[RequireComponent(typeof(BaseContactUIItem))]
[RequireComponent(typeof(GroupLeaderUI))]
[RequireComponent(typeof(ContactUI))]
[RequireComponent(typeof(GroupMemberUI))]
[RequireComponent(typeof(GroupInviteUI))]
[RequireComponent(typeof(GroupAssignUI))]
public class GroupJoinUI : MonoBehaviour
{
    [SerializeField] private Button joinButton;
    [SerializeField] private Button askToJoinButton;
    [SerializeField] private Button stopRequestButton;
    [SerializeField] private GameObject sentButton;

    //component references
    private BaseContactUIItem baseComponent;
    private GroupLeaderUI leaderComponent;
    private GroupMemberUI memberComponent;
    private GroupInviteUI inviteComponent;
    private GroupAssignUI assignComponent;
    private ContactUI contactComponent;
    public BaseContactUIItem Base
    {
        get { return baseComponent; }
    }

    /// <summary>
    /// Stays null until Init sets it, and the ask-to-join and join handlers pass it on unchanged.
    /// </summary>
    private string groupId;
    /// <summary>
    /// sizeDelta.y equals the button's height only when its anchors do not stretch vertically. With
    /// vertically stretched anchors it is the difference from the parent's height instead.
    /// </summary>
    public float ButtonHeight{
        get { return joinButton.GetComponent<RectTransform>().sizeDelta.y; }
    }

    public enum JoinType { Public, Private, Invited, Requested };

    /// <summary>
    /// Each case sets all four controls, so Init fully resets the row's join state. A JoinType
    /// value outside the four cases leaves the controls as they were, but the crown is enabled
    /// either way. For example, Private shows only the ask-to-join button, and Requested shows only
    /// the sent marker.
    /// </summary>
    public void Init(string groupId, JoinType joinType)
    {
        this.groupId = groupId;
        Base.EnableCrown();
        switch (joinType)
        {
            case JoinType.Private:
                askToJoinButton.gameObject.SetActive(true);
                joinButton.gameObject.SetActive(false);
                stopRequestButton.gameObject.SetActive(false);
                sentButton.SetActive(false);
                break;
            case JoinType.Public:
                askToJoinButton.gameObject.SetActive(false);
                joinButton.gameObject.SetActive(true);
                stopRequestButton.gameObject.SetActive(false);
                sentButton.SetActive(false);
                break;
            case JoinType.Invited:
                askToJoinButton.gameObject.SetActive(false);
                joinButton.gameObject.SetActive(false);
                stopRequestButton.gameObject.SetActive(true);
                sentButton.SetActive(false);
                break;
            case JoinType.Requested:
                askToJoinButton.gameObject.SetActive(false);
                joinButton.gameObject.SetActive(false);
                stopRequestButton.gameObject.SetActive(false);
                sentButton.SetActive(true);
                break;
        }
    }

    private void Awake()
    {
        baseComponent = GetComponent<BaseContactUIItem>();
        leaderComponent = GetComponent<GroupLeaderUI>();
        memberComponent = GetComponent<GroupMemberUI>();
        inviteComponent = GetComponent<GroupInviteUI>();
        assignComponent = GetComponent<GroupAssignUI>();
        contactComponent = GetComponent<ContactUI>();
    }

    public void DisableOtherComponentObjects()
    {
        leaderComponent.DisableComponentObjects();
        memberComponent.DisableComponentObjects();
        inviteComponent.DisableComponentObjects();
        assignComponent.DisableComponentObjects();
        contactComponent.DisableComponentObjects();
    }
    public void DisableComponentObjects()
    {
        joinButton.gameObject.SetActive(false);
        askToJoinButton.gameObject.SetActive(false);
        stopRequestButton.gameObject.SetActive(false);
        sentButton.SetActive(false);
    }    


    public void OnAskJoinButton()
    {
        baseComponent.GroupTab.AskToJoin(groupId, baseComponent.ContactName, baseComponent.SocialName);
    }

    public void OnJoinButton()
    {
        //Open confirmation, maybe new org, etc...
       GameManager.Instance.GetGtComponent<GroupManager>().JoinOrConfirmLeaveGroup(groupId, null);
    }

    /// <summary>
    /// The request is cancelled by the row's friend id, not by the stored group id.
    /// </summary>
    public void OnStopRequestButton()
    {
        baseComponent.GroupTab.CancelGroupInvite(Base.FriendID);
    }
}
