/*
 * Shows a group's title and slogan on a contact row, and shows the title edit control only when
 * the viewing player leads the group. OnEnable hides both title objects each time the row is
 * enabled, so they stay hidden until Init runs again. Awake caches the sibling parts so that
 * DisableOtherComponentObjects can hide their objects.
 */
using pellaNo.UI;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GroupXpUI))]
[RequireComponent(typeof(GroupInviteUI))]
[RequireComponent(typeof(GroupJoinUI))]
[RequireComponent(typeof(GroupAssignUI))]
[RequireComponent(typeof(ContactUI))]
[RequireComponent(typeof(BaseContactUIItem))]
[RequireComponent(typeof(GroupMemberUI))]
public class GroupLeaderUI : MonoBehaviour
{
    [SerializeField] private GameObject groupTitleObject;
    [SerializeField] private GameObject groupTitleEdit;
    [SerializeField] private GroupTitleUI groupTitle;
    [SerializeField] private gtUIText groupSlogan;


    /// <summary>
    /// No GroupMemberUI reference is kept here, so DisableOtherComponentObjects hides only the
    /// invite, join, assign and contact objects.
    /// </summary>
    private BaseContactUIItem baseComponent;
    private GroupInviteUI inviteComponent;
    private GroupJoinUI joinComponent;
    private GroupAssignUI assignComponent;
    private ContactUI contactComponent;
    public BaseContactUIItem Base
    {
        get { return baseComponent; }
    }

    /// <summary>
    /// This reads the title's layout preferred height, not its current rect, so it returns the same
    /// value whether the title is shown or hidden.
    /// </summary>
    public float GroupTitleHeight
    {
        get { return groupTitleObject.GetComponent<LayoutElement>().preferredHeight; }
    }

    private void Awake()
    {
        baseComponent = GetComponent<BaseContactUIItem>();
        inviteComponent = GetComponent<GroupInviteUI>();
        joinComponent = GetComponent<GroupJoinUI>();
        assignComponent = GetComponent<GroupAssignUI>();
        contactComponent = GetComponent<ContactUI>();
    }

    private void OnEnable()
    {
        groupTitleEdit.SetActive(false);
        groupTitleObject.SetActive(false);
    }
    /// <summary>
    /// slogan must not be null, because ToUpper on null throws a NullReferenceException. groupName
    /// is passed to GroupTitleUI unchanged.
    /// </summary>
    public void Init(string groupName, string slogan, bool playerIsLeader)
    {
        groupTitleObject.SetActive(true);
        groupTitleEdit.SetActive(playerIsLeader);
        groupTitle.Init(groupName);
        groupSlogan.text = slogan.ToUpper();
    }

    public void DisableOtherComponentObjects()
    {
        inviteComponent.DisableComponentObjects();
        joinComponent.DisableComponentObjects();
        assignComponent.DisableComponentObjects();
        contactComponent.DisableComponentObjects();
    }
    /// <summary>
    /// The title object is hidden. The edit control sits on its own object and is hidden with it.
    /// </summary>
    public void DisableComponentObjects()
    {
        groupTitleEdit.SetActive(false);
        groupTitleObject.SetActive(false);
    }

}
