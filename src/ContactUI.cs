/*
 * Adds fame and relationship details to a contact row and links the row's group components. The
 * RequireComponent attributes keep the base row and group parts on the same GameObject, and Awake
 * caches them. Init shows the follower count and club sticker for the NPC's fame. It shows the
 * romantic and business icons by contact type, using a broken-up sticker when the relationship
 * status is -1, and fills the relationship bar. Icons come from CustIconCache when 2x assets are
 * in use. The two Disable methods hide parts of the row, and OnEnable shows followers and the bar
 * again.
 */
using pellaNo.UI;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GroupXpUI))]
[RequireComponent(typeof(GroupJoinUI))]
[RequireComponent(typeof(BaseContactUIItem))]
[RequireComponent(typeof(GroupLeaderUI))]
[RequireComponent(typeof(GroupMemberUI))]
[RequireComponent(typeof(GroupAssignUI))]
[RequireComponent(typeof(GroupInviteUI))]
public class ContactUI : MonoBehaviour
{
    [SerializeField] private gtImage clubSticker;
    [SerializeField] private gtImage romanticIcon;
    [SerializeField] private gtImage businessIcon;
    [SerializeField] private gtUIText followers;
    [SerializeField] private gtUIText progressText;
    [SerializeField] private GameObject progressBar;
    [SerializeField] private gtImage progressBarFill;
    [SerializeField] private Sprite brokenUpSticker;
    [SerializeField] private Sprite normalRomanceSticker;

    [SerializeField] private GameObject followersParent;

    //professional ui elements
    [SerializeField] private Sprite profBrokenUpSticker;
    [SerializeField] private Sprite normalProfessionalSticker;

    //component references
    private BaseContactUIItem baseComponent;
    private GroupLeaderUI leaderComponent;
    private GroupJoinUI joinComponent;
    private GroupInviteUI inviteComponent;
    private GroupAssignUI assignComponent;
    public BaseContactUIItem Base
    {
        get { return baseComponent; }
    }

    public float RelBarHeight
    {
         get
        {
            // Height taken from the bar's RectTransform sizeDelta.
            return progressBar.GetComponent<RectTransform>().sizeDelta.y;
        }
    }
    private void Awake()
    {
        baseComponent = GetComponent<BaseContactUIItem>();
        leaderComponent = GetComponent<GroupLeaderUI>();
        joinComponent = GetComponent<GroupJoinUI>();
        inviteComponent = GetComponent<GroupInviteUI>();
        // GroupMemberUI and GroupXpUI are required but not cached, so DisableOtherComponentObjects
        // does not reach them.
        assignComponent = GetComponent<GroupAssignUI>();
    }

    /// <summary>
    /// Reverses DisableComponentObjects each time the row is enabled.
    /// </summary>
    private void OnEnable()
    {
        followersParent.SetActive(true);
        progressBar.SetActive(true);
    }
    public void Init(NPC npc)
    {
        var numFollowers = GameManager.Instance.GetGtComponent<FameManager>().GetFollowers(npc.Fame);

        followers.text = gtHelpers.FormatNumber((long)numFollowers);

        clubSticker.sprite = GameManager.Instance.GetGtComponent<FameManager>().GetContactClubSprite(npc.Fame);

        bool isRomantic = npc.isRomanticContact();

        bool isProfessional = npc.isProfessionalContact();

        romanticIcon.gameObject.SetActive(isRomantic);
        // Status -1 means broken up, and the broken-up sprite is used only when one is assigned.
        // Every other case restores the normal sprite, so a reused row does not keep a broken
        // sticker.
        if (isRomantic && npc.RelationshipStatus == -1 && brokenUpSticker != null)
        {
            if (gtScreen.Use2xAssets())
            {
                // Under 2x assets, the sprite is looked up in CustIconCache by the serialized
                // sprite's name, with that sprite passed along.
                romanticIcon.sprite = GameManager.Instance.GetGtComponent<CustIconCache>().GetIconFromCache(brokenUpSticker.name, brokenUpSticker);
            }
            else
            {
                romanticIcon.sprite = brokenUpSticker;
            }
        }
        else
        {
            ResetRomanticIcon();
        }

        businessIcon.gameObject.SetActive(isProfessional);
        if (isProfessional && npc.RelationshipStatus == -1 && profBrokenUpSticker != null)
        {
            if (gtScreen.Use2xAssets())
            {
                businessIcon.sprite = GameManager.Instance.GetGtComponent<CustIconCache>().GetIconFromCache(profBrokenUpSticker.name, profBrokenUpSticker);
            }
            else
            {
                businessIcon.sprite = profBrokenUpSticker;
            }
        }
        else
        {
            ResetProfIcon();
        }

        // The bar, text and fill show only for romantic or professional contacts.
        progressBar.gameObject.SetActive(isRomantic || isProfessional);
        progressText.gameObject.SetActive(isRomantic || isProfessional);
        progressBarFill.gameObject.SetActive(isRomantic || isProfessional);
        if (isRomantic || isProfessional)
        {
            progressText.text = npc.RelationshipPoints + "/" + npc.RelationshipPointsTillLevel;
            // The float casts make the ratio fractional. For example, 30 of 120 points gives the
            // text "30/120" and a fill of 0.25. A zero RelationshipPointsTillLevel does not throw
            // here; the result is infinity, or NaN for 0/0.
            progressBarFill.fillAmount = (float)npc.RelationshipPoints / (float)npc.RelationshipPointsTillLevel;
        }
    }
    public void ResetRomanticIcon()
    {
        // Leaves the current sprite unchanged when no normal sticker is assigned.
        if (normalRomanceSticker != null)
        {
            if (gtScreen.Use2xAssets())
            {
                romanticIcon.sprite = GameManager.Instance.GetGtComponent<CustIconCache>().GetIconFromCache(normalRomanceSticker.name, normalRomanceSticker);
            }
            else
            {
                romanticIcon.sprite = normalRomanceSticker;
            }
        } 
    }
    public void ResetProfIcon()
    {
        if (normalProfessionalSticker != null)
        {
            if (gtScreen.Use2xAssets())
            {
                businessIcon.sprite = GameManager.Instance.GetGtComponent<CustIconCache>().GetIconFromCache(normalProfessionalSticker.name, normalProfessionalSticker);
            }
            else
            {
                businessIcon.sprite = normalProfessionalSticker;
            }
        }
    }

    /// <summary>
    /// Hides the objects of the leader, join, invite and assign components. This component's own
    /// followers and bar are handled by DisableComponentObjects.
    /// </summary>
    public void DisableOtherComponentObjects()
    {
        leaderComponent.DisableComponentObjects();
        joinComponent.DisableComponentObjects();
        inviteComponent.DisableComponentObjects();
        assignComponent.DisableComponentObjects();
    }
    public void DisableComponentObjects()
    {
        followersParent.SetActive(false);
        progressBar.SetActive(false);
    }

}
