/*
 * Shows an NPC option whose icon is a headshot loaded asynchronously through HeadshotStudio, not
 * taken from the icon cache. SetUp looks up the NPC from the option's Id, then calls the base
 * SetUp, which calls the overridden SetIcon to request the headshot. The texture callback releases
 * the texture currently shown and puts the new one in its place. Disabling the cell cancels any
 * pending load and releases the shown texture, and enabling it again reloads the headshot.
 */
using pellaNo.UI;
using UnityEngine;

public class KrewVipOptionCell : SelfieCustOptionCell
{
    [SerializeField]
    private gtUIText nameText;

    private HeadshotStudio headshotLoader;
    private NPCManager npcMan;
    private string loadingHeadshotId;
    private NPC npc;

    private void OnEnable()
    {
        // A cell shown again with the same option gets no SetUp, so the headshot freed in
        // OnDisable is loaded again here.
        if (headshotLoader != null && npc != null && iconImage.texture == null)
        {
            SetIcon(CustOption);
        }
    }

    private void OnDisable()
    {
        if (headshotLoader != null)
        {
            headshotLoader.CancelLoadHeadshot(loadingHeadshotId, SetIcon);
            ReleaseHeadshot();
            iconImage.texture = null;
        }
    }

    private void OnDestroy()
    {
        if (headshotLoader != null)
        {
            ReleaseHeadshot();
        }
    }

    public override void SetUp(ISelfieCustData custOption, CellDelegate onCellSelected, CellDelegate onBuySelected)
    {
        if (npcMan == null)
        {
            npcMan = GameManager.Instance.GetGtComponent<NPCManager>();
        }

        if (headshotLoader == null)
        {
            headshotLoader = GameManager.Instance.GetGtComponent<HeadshotStudio>();
        }

        // npc has to be set before base.SetUp, because base.SetUp calls SetIcon, which reads
        // npc.UniqueId.
        npc = npcMan.GetNPCByUniqueId(custOption.Id);

        base.SetUp(custOption, onCellSelected, onBuySelected);

        nameText.text = npcMan.GetNPCName(custOption.Id);
    }
    protected override void SetIcon(ISelfieCustData data)
    {
        iconImage.gameObject.SetActive(false);

        // The earlier pending request is cancelled only when the NPC id changed; the same id is
        // requested again without cancelling.
        if (loadingHeadshotId != npc.UniqueId)
        {
            headshotLoader.CancelLoadHeadshot(loadingHeadshotId, SetIcon);
        }

        loadingHeadshotId = npc.UniqueId;
        headshotLoader.LoadHeadshot(loadingHeadshotId, SetIcon, true);
    }

    private void SetIcon(Texture2D headshotTexture)
    {
        // The texture shown now is handed back to the loader before the new one replaces it.
        ReleaseHeadshot();

        iconImage.texture = headshotTexture;
        // A null result from the loader leaves the icon hidden.
        iconImage.gameObject.SetActive(headshotTexture != null);
    }

    private void ReleaseHeadshot()
    {
        headshotLoader.ReleaseHeadshot(iconImage.texture as Texture2D);
    }
}
