/*
 * Shows the joined group's title and opens title editing. Init stores the raw title and displays
 * it upper-cased. CommitGroupTitle copies the displayed text into the stored title, and
 * RevertGroupTitle writes the stored title back. OnEditTitle compares the current time with
 * "last_group_edit_time" plus the group settings cooldown. Past that point it opens an edit popup
 * filled with the group's name, slogan and public flag; before it, a cooldown message.
 */
using pellaNo;
using pellaNo.UI;
using UnityEngine;

public class GroupTitleUI : MonoBehaviour {

	[SerializeField]
	private gtUIText titleText;

	private string groupTitle;

	public void Init(string text) {
		groupTitle = text;
		titleText.SetText(text.ToUpper());
	}

	public void CommitGroupTitle() {
		groupTitle = titleText.text;
	}

	public void RevertGroupTitle() {
		// Restores the stored text as given, so after Init it can differ in case from what Init
		// displayed.
		titleText.SetText(groupTitle);
	}

	public void OnEditTitle() {
		GroupManager gm = GameManager.Instance.GetGtComponent<GroupManager>();
		VariableTable vT = GameManager.Instance.GetGtComponent<VariableTable>();
		PopupManager pM = GameManager.Instance.GetGtComponent<PopupManager>();
		ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();

		int lastEditTime = vT.GetValue("last_group_edit_time");

		// The check is strict: last edit at 1000 with a cooldown of 3600 allows editing only once
		// the clock passes 4600.
		if ((long)gtTime.SecondsSince1970() > lastEditTime + gm.GroupSettingsCooldown) {
			string title = listManager.GetRandomItem(gtHelpers.Hash("group_popup_text:edit_group_title"));
			gtSocialGroup joinedGroup = gm.JoinedGroup;
			
			// The public flag passed to the popup is the inverse of isPrivate.
			pM.PopupGroup(title, GroupPopup.PopupType.Edit, string.Empty, joinedGroup.Name, joinedGroup.Slogan, string.Empty, null, string.Empty, !joinedGroup.isPrivate, null);
		}
		else {
			string title = listManager.GetRandomItem(gtHelpers.Hash("group_popup_text:edit_on_cooldown_title"));
			string message = listManager.GetRandomItem(gtHelpers.Hash("group_popup_text:edit_on_cooldown"));
			pM.PopupSimple(title, message, "ok", null, "popup_generic", true, false);
		}
	}
}
