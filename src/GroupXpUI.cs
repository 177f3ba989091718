/*
 * Shows a contact row's group XP as an "xp/cap" label and a fill bar, and hides the bar and icon
 * on rows that are not the player. Init first writes the values the caller gives. RefreshButtons
 * then looks the row's friend up in the GroupManager, using the self-member lookup when the id
 * matches the player's, and overwrites the label and fill from that member's XP and level cutoff.
 * The same refresh runs on each OnEnable, which relies on Awake having already cached the manager
 * and player id.
 */
using pellaNo.UI;
using UnityEngine;

[RequireComponent(typeof(GroupLeaderUI))]
[RequireComponent(typeof(GroupInviteUI))]
[RequireComponent(typeof(GroupJoinUI))]
[RequireComponent(typeof(GroupMemberUI))]
[RequireComponent(typeof(GroupAssignUI))]
[RequireComponent(typeof(ContactUI))]
[RequireComponent(typeof(BaseContactUIItem))]
public class GroupXpUI : MonoBehaviour
{
    [SerializeField] private GameObject xpIcon;
    [SerializeField] private gtImage progressBar;
    [SerializeField] private gtUIText xpText;

    //component references
    private BaseContactUIItem baseComponent;
    private GroupLeaderUI leaderComponent;
    private GroupInviteUI inviteComponent;
    private GroupJoinUI joinComponent;
    private GroupMemberUI memberComponent;
    private GroupAssignUI assignComponent;
    private ContactUI contactComponent;
    private GroupManager groupMan;
    /// <summary>
    /// Stays empty until Awake reads the player's id from GameManager.
    /// </summary>
    private string playerId = string.Empty;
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
        memberComponent = GetComponent<GroupMemberUI>();
        assignComponent = GetComponent<GroupAssignUI>();
        contactComponent = GetComponent<ContactUI>();
        groupMan = GameManager.Instance.GetGtComponent<GroupManager>();
        playerId = GameManager.Instance.GetGtComponent<Player>().PlayerId;
    }

    private void OnEnable()
    {
        RefreshButtons();
    }

    /// <summary>
    /// For example, xp 250 with xpCap 1000 gives the label "250/1000" and a fill of 0.25. The
    /// division is done in float, so an xpCap of 0 gives infinity, or NaN when xp is also 0,
    /// instead of throwing.
    /// </summary>
    public void Init(int level, int xp, int xpCap, bool isPlayer)
    {
        xpText.text = string.Format("{0}/{1}", xp.ToString(), xpCap.ToString());
        progressBar.fillAmount = (float)xp / (float)xpCap;

        if (!isPlayer)
        {
            if (progressBar.transform.parent != null)
            {
                progressBar.transform.parent.gameObject.SetActive(false);
            }
            if (xpIcon != null)
            {
                xpIcon.SetActive(false);
            }
        }
        else
        {
            if(progressBar.transform.parent != null)
            {
                progressBar.transform.parent.gameObject.SetActive(true);
            }
            if (xpIcon != null)
            {
                xpIcon.SetActive(true);
            }
        }

        // The XP bar group is shown in both branches, so only the bar's parent and the icon differ
        // between player and non-player rows.
        Base.XpBarGroup.SetActive(true);
        RefreshButtons();
    }

    public void DisableOtherComponentObjects()
    {
        leaderComponent.DisableComponentObjects();
        inviteComponent.DisableComponentObjects();
        joinComponent.DisableComponentObjects();
        memberComponent.DisableComponentObjects();
        assignComponent.DisableComponentObjects();
        contactComponent.DisableComponentObjects();
    }
    private void RefreshButtons()

    {
        if (baseComponent.FriendID == playerId)
        {
            UpdateXpBar(groupMan.GetSelfMember());
        }
        else
        {
            UpdateXpBar(groupMan.GetGroupMember(baseComponent.FriendID));
        }
    }

    private void UpdateXpBar(SocialGroupMember member)
    {
        // When no member is found, the values left by Init or by the last refresh stay on screen.
        if (member == null) return;

        gtGroupManager.GroupLevel level = groupMan.GetGroupLevel(member.groupXp);
        gtGroupManager.GroupLevel nextLevel = groupMan.GetGroupLevel(member.groupXp);
        // For example, groupXp 300 with a level cutoff of 500 gives a fill of 0.6 and the label
        // "300/500".
        progressBar.fillAmount = (float)member.groupXp / (float)level.XpCutoff;
        xpText.text = string.Format("{0}/{1}", member.groupXp.ToString(), level.XpCutoff.ToString());
    }
}
