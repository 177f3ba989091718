/*
 * Gives a group member's contact row a leave button and can reveal the remove button owned by the
 * sibling BaseContactUIItem. Awake caches every sibling part so that DisableOtherComponentObjects
 * can hide their objects, while DisableComponentObjects hides the leave button.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GroupXpUI))]
[RequireComponent(typeof(BaseContactUIItem))]
[RequireComponent(typeof(GroupLeaderUI))]
[RequireComponent(typeof(GroupInviteUI))]
[RequireComponent(typeof(GroupJoinUI))]
[RequireComponent(typeof(GroupAssignUI))]
[RequireComponent(typeof(ContactUI))]
public class GroupMemberUI : MonoBehaviour
{

    [SerializeField] private Button leaveButton;

    //component references
    private BaseContactUIItem baseComponent;
    private GroupLeaderUI leaderComponent;
    private GroupInviteUI inviteComponent;
    private GroupJoinUI joinComponent;
    private GroupAssignUI assignComponent;
    private ContactUI contactComponent;
    public BaseContactUIItem Base
    {
        get { return baseComponent; }
    }

    private void Awake()
    {
        baseComponent = GetComponent<BaseContactUIItem>();
        leaderComponent = GetComponent<GroupLeaderUI>();
        inviteComponent = GetComponent<GroupInviteUI>();
        joinComponent = GetComponent<GroupJoinUI>();
        assignComponent = GetComponent<GroupAssignUI>();
        contactComponent = GetComponent<ContactUI>();
    }

    /// <summary>
    /// The leave button is shown again every time the object is enabled. A DisableComponentObjects
    /// call therefore lasts only until the row is next disabled and enabled.
    /// </summary>
    private void OnEnable()
    {
        leaveButton.gameObject.SetActive(true);
    }
    /// <summary>
    /// This only activates the base component's remove button, and nothing in this class hides it
    /// again.
    /// </summary>
    public void EnableRemove()
    {
        baseComponent.RemoveButton.SetActive(true);
    }
    public void DisableOtherComponentObjects()
    {
        leaderComponent.DisableComponentObjects();
        inviteComponent.DisableComponentObjects();
        joinComponent.DisableComponentObjects();
        assignComponent.DisableComponentObjects();
        contactComponent.DisableComponentObjects();
    }
    public void DisableComponentObjects()
    {
        leaveButton.gameObject.SetActive(false);
    }

}
