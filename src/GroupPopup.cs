/*
 * One popup serves five group tasks chosen by PopupType: creating, editing or searching groups,
 * and acting on a member or a join request. Init must run first: it caches the managers, hides
 * every control, shows the subset for the chosen type and wires keyboard handlers. Button handlers
 * then validate input with TextIsValid, confirm through alerts, call GroupManager and close.
 * Server replies arrive in the On… handlers, which log success or pass the error to GroupManager.
 * Failed validation or creation reopens a fresh popup through ReopenGroupPopup, with the entered
 * text carried over.
 */
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Social;
using pellaNo.UI;
using pellaNo.Objects;

/// <summary>
/// A swiss-army knife popup for group management.
/// </summary>
public class GroupPopup : Popup
{
   /// <summary>
   /// Selects which controls Init shows and which branch the submit, kick and decline buttons take.
   /// </summary>
   public enum PopupType
    {
        Create = 0,
        Edit = 1,
        Search = 2,
        Kick = 3,
        JoinRequest = 4,
    }

   /// <summary>
   /// Variable-table key filled with the member's name before the ban text is expanded.
   /// </summary>
   private const string playerKey = "%playername%";

   #region Serialized Variables
   [SerializeField]
   private gtUIText titleText;

   [SerializeField]
   private gtUIText changeText;

   [SerializeField]
   private gtUIText bodyText;

   [SerializeField]
   private GameObject nameTextGroup;

   [SerializeField]
   private GameObject instructionalNameText;

   [SerializeField]
   private KeyboardText nameKeyboardText;

   [SerializeField]
   private GameObject sloganTextGroup;

   [SerializeField]
   private GameObject instructionalSloganText;

   [SerializeField]
   private KeyboardText sloganKeyboardText;

   [SerializeField]
   private gtToggle publicButton;

   [SerializeField]
   private gtToggle privateButton;

   [SerializeField]
   private GameObject assignButton;

   [SerializeField]
   private GameObject bannedButton;

   [SerializeField]
   private GameObject topButtons;

   [SerializeField]
   private GameObject okButton;

   [SerializeField]
   private GameObject cancelButton;

   [SerializeField]
   private GameObject bigCancelButton;

   [SerializeField]
   private pellaNo.UI.gtButton acceptButton;

   [SerializeField]
   private GameObject gemsCostOnObj;

   [SerializeField]
   private GameObject cashCostOnObj;

   [SerializeField]
   private gtUIText gemsCostOnText;

   [SerializeField]
   private gtUIText cashCostOnText;

   [SerializeField]
   private GameObject gemsCostOffObj;

   [SerializeField]
   private GameObject cashCostOffObj;

   [SerializeField]
   private gtUIText gemsCostOffText;

   [SerializeField]
   private gtUIText cashCostOffText;
   #endregion Serialized Variables

   /// <summary>
   /// Managers cached by Init; every handler depends on them being set.
   /// </summary>
   private PopupManager popupMan;
   private ListManager listMan;
   private GroupManager groupMan;
   private VariableTable varTable;
   private AnalyticsManager analyticsMan;
   private Player player;
   /// <summary>
   /// The member that the Kick and JoinRequest actions target; when it is empty, the kick and ban
   /// buttons only close the popup.
   /// </summary>
   private string playerId = string.Empty;

   /// <summary>
   /// Fixed by Init and reused by ReopenGroupPopup, so a reopened popup keeps the same layout.
   /// </summary>
   private PopupType popupType;
   /// <summary>
   /// Passed to SearchGroups for the results, called with null after a group is created, and
   /// carried into reopened popups.
   /// </summary>
   private System.Action<List<gtSocialGroupData>> responseCallback;
   /// <summary>
   /// Run by OnDeclineButton for every type, after any join-request decline.
   /// </summary>
   private System.Action onDeclineCallback;

   #region Lifecycle Methods
   /// <summary>
   /// Must run before any button handler, since it fills the manager fields they use. Every
   /// parameter ends up in a visible control or field, so a popup rebuilt from them shows the same
   /// state.
   /// </summary>
   public void Init(string titleString, PopupType type, string bodyString, string nameInputString, string sloganInputString, string changeString, string playerId, bool isPublic)
   {
      popupMan = GameManager.Instance.GetGtComponent<PopupManager>();
      listMan = GameManager.Instance.GetGtComponent<ListManager>();
      groupMan = GameManager.Instance.GetGtComponent<GroupManager>();
      varTable = GameManager.Instance.GetGtComponent<VariableTable>();
      analyticsMan = GameManager.Instance.GetGtComponent<AnalyticsManager>();
      player = GameManager.Instance.GetGtComponent<Player>();
      this.popupType = type;
      this.playerId = playerId;

      // Set all buttons and text to invisible.
      changeText.gameObject.SetActive(false);
      bodyText.gameObject.SetActive(false);
      nameTextGroup.SetActive(false);
      sloganTextGroup.SetActive(false);
      publicButton.gameObject.SetActive(false);
      privateButton.gameObject.SetActive(false);
      assignButton.SetActive(false);
      bannedButton.SetActive(false);
      topButtons.SetActive(false);
      okButton.SetActive(false);
      cancelButton.SetActive(false);
      bigCancelButton.SetActive(false);
      gemsCostOnObj.SetActive(false);
      cashCostOnObj.SetActive(false);
      gemsCostOffObj.SetActive(false);
      cashCostOffObj.SetActive(false);
      // Button labels are reset here because Kick overrides them below; the defaults hold for
      // JoinRequest.
      acceptButton.SetButtonText("accept");
      bigCancelButton.GetComponent<pellaNo.UI.gtButton>().SetButtonText("decline");

      // The name hint starts hidden for every type. The slogan hint keeps its prefab state unless
      // a slogan is prefilled. The selection handlers update both hints later.
      instructionalNameText.SetActive(false);
      if (!string.IsNullOrEmpty(sloganInputString))
      {
         instructionalSloganText.SetActive(false);
      }

      switch(popupType)
      {
         case PopupType.Create:
            nameTextGroup.SetActive(true);
            sloganTextGroup.SetActive(true);
            publicButton.gameObject.SetActive(true);
            privateButton.gameObject.SetActive(true);
            changeText.gameObject.SetActive(true);
            okButton.SetActive(true);
            cancelButton.SetActive(true);

            // Gems take precedence, so the cash cost shows only when the gem cost is zero or less.
            // Submission still checks and spends both costs.
            if (groupMan.GroupCreateGemsCost > 0)
            {
               gemsCostOnObj.SetActive(true);
               gemsCostOffObj.SetActive(true);
               gemsCostOnText.text = groupMan.GroupCreateGemsCost.ToString();
               gemsCostOffText.text = groupMan.GroupCreateGemsCost.ToString();
            }
            else if (groupMan.GroupCreateCashCost > 0)
            {
               cashCostOnObj.SetActive(true);
               cashCostOffObj.SetActive(true);
               cashCostOnText.text = groupMan.GroupCreateCashCost.ToString();
               cashCostOffText.text = groupMan.GroupCreateCashCost.ToString();
            }
            break;
         case PopupType.Edit:
            nameTextGroup.SetActive(true);
            sloganTextGroup.SetActive(true);
            publicButton.gameObject.SetActive(true);
            privateButton.gameObject.SetActive(true);
            assignButton.SetActive(true);
            bannedButton.SetActive(true);
            okButton.SetActive(true);
            cancelButton.SetActive(true);
            break;
         case PopupType.Search:
            bodyText.gameObject.SetActive(true);
            nameTextGroup.SetActive(true);
            okButton.SetActive(true);
            cancelButton.SetActive(true);
            break;
         case PopupType.Kick:
            bodyText.gameObject.SetActive(true);
            topButtons.SetActive(true);
            bigCancelButton.SetActive(true);
            acceptButton.SetButtonText("remove");
            bigCancelButton.GetComponent<pellaNo.UI.gtButton>().SetButtonText("cancel");
            break;
         case PopupType.JoinRequest:
            bodyText.gameObject.SetActive(true);
            topButtons.SetActive(true);
            bigCancelButton.SetActive(true);
            break;
      }

      // Set some variables
      varTable.SetString("group_popup_min_char", groupMan.MinPopupTextLength.ToString());
      // Both limits are published so that error text expanded by FillInString can quote them.
      varTable.SetString("group_popup_max_char", groupMan.MaxPopupTextLength.ToString());

      // Set callbacks for the keyboards
      nameKeyboardText.OnKeyboardSelected += HandleOnNameKeyboardSelected;
      // Handlers are added on each Init and removed on submit, decline and the two page buttons.
      nameKeyboardText.OnKeyboardSubmitted += HandleOnKeyboardSubmitted;
      nameKeyboardText.Text = nameInputString;
      nameKeyboardText.CharacterLimit = groupMan.MaxPopupTextLength;
      sloganKeyboardText.OnKeyboardSelected += HandleOnSloganKeyboardSelected;
      sloganKeyboardText.OnKeyboardSubmitted += HandleOnKeyboardSubmitted;
      sloganKeyboardText.Text = sloganInputString;
      sloganKeyboardText.CharacterLimit = groupMan.MaxPopupTextLength;

      // Set properties
      titleText.SetText(titleString);
      bodyText.SetText(bodyString);
      changeText.SetText(changeString);
      // The two toggles mirror each other; OnSubmitButton reads only privateButton.
      publicButton.isOn = isPublic;
      privateButton.isOn = !isPublic;
   }

   public void SetResponseCallback(System.Action<List<gtSocialGroupData>> callback)
   {
      this.responseCallback = callback;
   }

   public void SetOnDeclineCallback(System.Action callback)
   {
      this.onDeclineCallback = callback;
   }
   #endregion Lifecycle Methods

   #region Button Events
   /// <summary>
   /// Only Create, Edit and Search act here; other types just refresh chat windows and close. The
   /// popup closes even when validation fails, which is why every validation error reopens it.
   /// </summary>
   public void OnSubmitButton()
   {
      if (IsOpened())
      {
         RemoveKeyboardHandlers();
         CloseKeyboards();

         switch (popupType)
         {
            case PopupType.Create:
               // The name must be non-blank and meet the minimum length. The slogan may be blank,
               // but it still goes through the character, profanity and length check with a
               // minimum of zero.
               if (TextIsValid(nameKeyboardText.Text, groupMan.MinPopupTextLength) && TextIsValid(sloganKeyboardText.Text, 0, true))
               {
                  // Title and text default to the public wording and are swapped for the private
                  // wording when the private toggle is on.
                  string groupName = listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:create_group_public_title"));
                  string creationText = listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:create_group_public"));

                  if (privateButton.isOn)
                  {
                     groupName = listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:create_group_private_title"));
                     creationText = listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:create_group_private"));
                  }

                  // Set before FillInString so the confirmation text can include the entered name.
                  varTable.SetString("entered_group_name", nameKeyboardText.Text);
                  creationText = varTable.FillInString(creationText);

                  // Gems are checked before cash, so a player short of both sees only the gems
                  // prompt; closing that prompt opens the Contacts screen.
                  if (!GameManager.Instance.CheckCost("gems", groupMan.GroupCreateGemsCost))
                  {
                     // Not enough resources, so push IAPScreen if they wish to purchase more resources
                     IAPScreen.IAPClosedDelegate iapCallback = () => { GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Contacts", null, string.Empty); };
                     popupMan.PopupNotEnoughCurrency("gems", groupMan.GroupCreateGemsCost, onAccepted: null, onClosed: iapCallback);
                  }
                  else if (!GameManager.Instance.CheckCost("cash", groupMan.GroupCreateCashCost))
                  {
                     // Not enough resources, so push IAPScreen if they wish to purchase more resources
                     IAPScreen.IAPClosedDelegate iapCallback = () => { GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Contacts", null, string.Empty); };
                     popupMan.PopupNotEnoughCurrency("cash", groupMan.GroupCreateCashCost, onAccepted: null, onClosed: iapCallback);
                  }
                  else
                  {
                     popupMan.PopupAlert(groupName, creationText, "ok", "cancel",
                     (Alert a) =>
                     {
                        // An empty slogan is sent as a single space.
                        if (sloganKeyboardText.Text.Length == 0)
                        {
                           sloganKeyboardText.Text = " ";
                        }
                        // No currency is spent here; OnCreateGroup spends both costs only when the
                        // server returns a group.
                        groupMan.StartGroup(nameKeyboardText.Text, sloganKeyboardText.Text, privateButton.isOn, OnCreateGroup);
                     }, onCloseCallback: null, modal: true);
                  }
               }
               break;
            case PopupType.Edit:
               // Uses the same name and slogan rules as Create.
               if (TextIsValid(nameKeyboardText.Text, groupMan.MinPopupTextLength) && TextIsValid(sloganKeyboardText.Text, 0, true))
               {
                  string editTitle = listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:edit_group_confirm_title"));
                  string editText = listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:edit_group_confirm"));

                  // Name, slogan and privacy are all published so the confirmation can show the
                  // new values.
                  varTable.SetString("group_name", nameKeyboardText.Text);
                  varTable.SetString("group_slogan", sloganKeyboardText.Text);
                  varTable.SetString("group_publicity", privateButton.isOn ? "Private" : "Public");
                  editText = varTable.FillInString(editText);

                  // Confirming sends one request per changed field, each with its own reply
                  // handler; unchanged fields send nothing.
                  popupMan.PopupAlert(editTitle, editText, "ok", "cancel",
                  (Alert a) =>
                  {
                     if (nameKeyboardText.Text != groupMan.JoinedGroup.Name)
                     {
                        groupMan.RenameGroup(nameKeyboardText.Text, OnRenameGroup);
                     }

                     if (sloganKeyboardText.Text != groupMan.JoinedGroup.Slogan)
                     {
                        if (sloganKeyboardText.Text.Length == 0)
                        {
                           sloganKeyboardText.Text = " ";
                        }
                        groupMan.SetGroupSlogan(sloganKeyboardText.Text, OnSetSlogan);
                     }

                     if (privateButton.isOn != groupMan.JoinedGroup.isPrivate)
                     {
                        groupMan.SetGroupPrivacy(privateButton.isOn, OnSetPrivacy);
                     }

                     // Recorded as soon as the requests are sent, not when they succeed, and even
                     // when nothing changed.
                     varTable.SetValue("last_group_edit_time", (int) pellaNo.gtTime.SecondsSince1970(false));
                  }, onCloseCallback: null, modal: true);
               }
               break;
            case PopupType.Search:
               // Search validates only the name; the slogan field is hidden for this type.
               if (TextIsValid(nameKeyboardText.Text, groupMan.MinPopupTextLength))
               {
                  // Results go straight to the caller's responseCallback; this popup doesn't
                  // handle them.
                  groupMan.SearchGroups(nameKeyboardText.Text, responseCallback);
               }
               break;
         }

         GameManager.Instance.GetGtComponent<QuestManager>().RefreshAllChatWindows();

         OnCloseButton();
      }
   }

   /// <summary>
   /// For a join request, this accepts the player by sending a group invite and drops their pending
   /// entry. For any other type it kicks the member. The popup closes even when playerId is empty.
   /// </summary>
   public void OnKickButton()
   {
      if (!string.IsNullOrEmpty(playerId))
      {
         if (popupType == PopupType.JoinRequest)
         {
            groupMan.SendGroupInvite(playerId, OnSendInvite);
            groupMan.GroupInvites.Remove(playerId);
         }
         else
         {
             // The reply handler starts the re-invite cooldown on success.
             groupMan.KickGroupMember(playerId, OnKickPlayer);
         }
      }
      OnCloseButton();
   }

   /// <summary>
   /// Asks for confirmation before banning. Accepting bans the player and drops the pending invite.
   /// The alert's second callback reopens a JoinRequest popup for the same player, with the current
   /// title and body and no response callback.
   /// </summary>
   public void OnBanButton()
   {
      if (!string.IsNullOrEmpty(playerId))
      {
         string banTitle = listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:ban_member_title"));
         string banText = listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:ban_member"));

         Friend friend = GameManager.Instance.GetGtComponent<SocialManager>().GetFriend(playerId);
         // Fallback wording, used when the player isn't in the friend list.
         string playerName = "your friend";
         if(friend != null)
         {
            playerName = friend.Name;
         }

         varTable.SetString(playerKey, playerName);
         banText = varTable.FillInString(banText);

         popupMan.PopupAlert(banTitle, banText, "ok", "cancel",
         (Alert a) =>
         {
            groupMan.BanPlayerFromGroup(playerId, OnBanPlayer);
            groupMan.GroupInvites.Remove(playerId);
         }, (Alert a) =>
         {
            popupMan.PopupGroup(titleText.text, PopupType.JoinRequest, bodyText.text, string.Empty, string.Empty, string.Empty, null, playerId, true);
         }, modal: true);
      }
      // Closes at once, before the alert is answered; the alert's callbacks still use this
      // object's fields.
      OnCloseButton();
   }

   // Action defaults to declining join requests.
   public void OnDeclineButton()
   {
      // Only a join request is cancelled on the server, against the joined group's id; other types
      // go straight to the decline callback.
      if (popupType == PopupType.JoinRequest)
      {
         groupMan.CancelGroupInvite(playerId, OnDeclineJoinRequest, true, groupMan.JoinedGroup.Id);
         groupMan.GroupInvites.Remove(playerId);
      }

      if (onDeclineCallback != null)
      {
         onDeclineCallback();
      }

      RemoveKeyboardHandlers();
      CloseKeyboards();
      OnCloseButton();
   }

   /// <summary>
   /// Hands off to a GroupManager page and closes with the usual keyboard cleanup.
   /// </summary>
   public void OnShowBannedButton()
   {
      groupMan.OpenUnbanPlayerPage();
      RemoveKeyboardHandlers();
      CloseKeyboards();
      OnCloseButton();
   }

   /// <summary>
   /// Same hand-off pattern as the banned list, for choosing a new leader.
   /// </summary>
   public void OnAssignLeaderButton()
   {
      groupMan.OpenAssignLeaderPage();
      RemoveKeyboardHandlers();
      CloseKeyboards();
      OnCloseButton();
   }
   #endregion Button Events

   #region Server handling
   /// <summary>
   /// A null group means failure, and the error goes to GroupManager with ReopenGroupPopup so the
   /// form can return with the typed values. On success it logs analytics by privacy, advances the
   /// join_group goal and spends both create costs. It then calls responseCallback with null and
   /// updates the group bar.
   /// </summary>
   private void OnCreateGroup(gtSocialGroup updatedGroup, gtGroupManager.GroupServerError serverError)
   {
      if (updatedGroup != null)
      {
         Dictionary<string, object> analyticsData = new Dictionary<string, object>();
         analyticsMan.AddPlayerData(analyticsData);

         if (updatedGroup.isPrivate)
         {
            analyticsMan.LogEvent("GROUP_START_PRIVATE", "SOCIAL", "GROUP_START", null, player.Data.CurrentLevel, 0, analyticsData);
         }
         else
         {
            analyticsMan.LogEvent("GROUP_START_PUBLIC", "SOCIAL", "GROUP_START", null, player.Data.CurrentLevel, 0, analyticsData);
         }

         GameManager.Instance.GetGtComponent<QuestManager>().Data.GoalProgressCheck(gtHelpers.Hash("join_group"));
         // Spending happens here rather than at submit, so a creation the server rejects spends
         // nothing.
         GameManager.Instance.SpendCost("gems", groupMan.GroupCreateGemsCost);
         GameManager.Instance.SpendCost("cash", groupMan.GroupCreateCashCost);

         if (responseCallback != null)
         {
            responseCallback(null);
         }

         groupMan.UpdateKredBar();

         gtLogger.LogSuccess("Successfully created group.");
      }
      else
      {
         groupMan.HandleServerError(serverError, ReopenGroupPopup);
      }
   }

   /// <summary>
   /// Success is judged by the error code, not the group. A kicked player gets an invite cooldown:
   /// with the cooldown at 3600 and the time at 1,000,000 seconds, the next invite time becomes
   /// 1,003,600.
   /// </summary>
   private void OnKickPlayer(gtSocialGroup updatedGroup, gtGroupManager.GroupServerError serverError)
   {
      if (serverError.ErrorCode == gtGroupManager.ErrorCode.NONE)
      {
         groupMan.NextInviteTimes[playerId] = pellaNo.gtTime.SecondsSince1970(false) + (uint)groupMan.InvitationCooldownTime;

         gtLogger.LogSuccess("groups", "Player ID: " + playerId + " has been kicked.");
      }
      else
      {
         groupMan.HandleServerError(serverError);
      }
   }

   /// <summary>
   /// The remaining reply handlers share one shape: NONE logs success, and anything else goes to
   /// HandleServerError without a reopen callback.
   /// </summary>
   private void OnBanPlayer(gtSocialGroup updatedGroup, gtGroupManager.GroupServerError serverError)
   {
      if (serverError.ErrorCode == gtGroupManager.ErrorCode.NONE)
      {
         gtLogger.LogSuccess("groups", "Player ID: " + playerId + " has been banned.");
      }
      else
      {
         groupMan.HandleServerError(serverError);
      }
   }

   private void OnSendInvite(gtSocialGroup updatedGroup, gtGroupManager.GroupServerError serverError)
   {
      if (serverError.ErrorCode == gtGroupManager.ErrorCode.NONE)
      {
         Dictionary<string, object> analyticsData = new Dictionary<string, object>();
         analyticsMan.AddPlayerData(analyticsData);
         analyticsMan.LogEvent("GROUP_INVITE", "SOCIAL", "GROUP_INVITE", null, player.Data.CurrentLevel, 0, analyticsData);

         gtLogger.LogSuccess("groups", "An invite has been sent to player ID: " + playerId);
      }
      else
      {
         groupMan.HandleServerError(serverError);
      }
   }

   private void OnDeclineJoinRequest(gtSocialGroup updatedGroup, gtGroupManager.GroupServerError serverError)
   {
      if (serverError.ErrorCode == gtGroupManager.ErrorCode.NONE)
      {
         gtLogger.LogSuccess("groups", "Request from player ID: " + playerId + " has been declined.");
      }
      else
      {
         groupMan.HandleServerError(serverError);
      }
   }

   /// <summary>
   /// The success log reads the new name from the returned group.
   /// </summary>
   private void OnRenameGroup(gtSocialGroup updatedGroup, gtGroupManager.GroupServerError serverError)
   {
      if (serverError.ErrorCode == gtGroupManager.ErrorCode.NONE)
      {
         gtLogger.LogSuccess("groups", "Group was successfully renamed to " + updatedGroup.Name);
      }
      else
      {
         groupMan.HandleServerError(serverError);
      }
   }

   private void OnSetSlogan(gtSocialGroup updatedGroup, gtGroupManager.GroupServerError serverError)
   {
      if (serverError.ErrorCode == gtGroupManager.ErrorCode.NONE)
      {
         gtLogger.LogSuccess("groups", "Group's slogan was successfully changed to " + updatedGroup.Slogan);
      }
      else
      {
         groupMan.HandleServerError(serverError);
      }
   }

   private void OnSetPrivacy(gtSocialGroup updatedGroup, gtGroupManager.GroupServerError serverError)
   {
      if (serverError.ErrorCode == gtGroupManager.ErrorCode.NONE)
      {
         gtLogger.LogSuccess("groups", "Group privacy is now " + (updatedGroup.isPrivate ? "PRIVATE" : "PUBLIC"));
      }
      else
      {
         groupMan.HandleServerError(serverError);
      }
   }
   #endregion Server handling

   #region Input events
   /// <summary>
   /// Shows the name hint when the field loses selection while empty, and hides it when the field
   /// is selected. Losing selection with text in the field leaves the hint as it is.
   /// </summary>
   private void HandleOnNameKeyboardSelected(bool isSelected)
   {
      if (!isSelected && string.IsNullOrEmpty(nameKeyboardText.Text))
      {
         instructionalNameText.SetActive(true);
      }
      else if (isSelected)
      {
         instructionalNameText.SetActive(false);
      }
   }

   /// <summary>
   /// Applies the same rule to the slogan hint.
   /// </summary>
   private void HandleOnSloganKeyboardSelected(bool isSelected)
   {
      if (!isSelected && string.IsNullOrEmpty(sloganKeyboardText.Text))
      {
         instructionalSloganText.SetActive(true);
      }
      else if (isSelected)
      {
         instructionalSloganText.SetActive(false);
      }
   }

   /// <summary>
   /// Submitting either field closes both keyboards; the text itself is read later from the fields.
   /// </summary>
   private void HandleOnKeyboardSubmitted(string text)
   {
      CloseKeyboards();
   }

   private void RemoveKeyboardHandlers()
   {
      nameKeyboardText.OnKeyboardSelected -= HandleOnNameKeyboardSelected;
      nameKeyboardText.OnKeyboardSubmitted -= HandleOnKeyboardSubmitted;
      sloganKeyboardText.OnKeyboardSelected -= HandleOnSloganKeyboardSelected;
      sloganKeyboardText.OnKeyboardSubmitted -= HandleOnKeyboardSubmitted;
   }

   /// <summary>
   /// Closes only the keyboards that are open.
   /// </summary>
   private void CloseKeyboards()
   {
      if (nameKeyboardText.IsKeyboardActive())
      {
         nameKeyboardText.CloseKeyboard();
      }

      if (sloganKeyboardText.IsKeyboardActive())
      {
         sloganKeyboardText.CloseKeyboard();
      }
   }
   #endregion Input

   #region Input validation
   /// <summary>
   /// Rebuilds the popup through PopupManager from the current controls, keeping the type, texts,
   /// callback, player id and privacy. It is passed as the close callback of the error popups and
   /// of server error handling.
   /// </summary>
   private void ReopenGroupPopup(SimplePopup popup)
   {
      popupMan.PopupGroup(titleText.text, popupType, bodyText.text, nameKeyboardText.Text, sloganKeyboardText.Text, changeText.text, responseCallback, playerId, publicButton.isOn);
   }

   /// <summary>
   /// Returns false after showing an error popup, and true otherwise. Blank or whitespace-only text
   /// fails at once unless ignoreEmpty is set; in that case it falls through to the string manager
   /// check. For example, a name of three spaces fails as empty, while a blank slogan is checked
   /// with a minimum of zero. Any change made through ref stays in this local parameter.
   /// </summary>
   private bool TextIsValid(string text, int minTextLength, bool ignoreEmpty = false)
   {
      if ((string.IsNullOrEmpty(text) || text.Trim().Length == 0))
      {
         if (!ignoreEmpty)
         {
            // Required field, empty.
            string errorTitle = listMan.GetRandomItem(gtHelpers.Hash("group_popup_error_text:error_empty_title"));
            string errorBody = listMan.GetRandomItem(gtHelpers.Hash("group_popup_error_text:error_empty"));

            popupMan.PopupSimple(errorTitle, errorBody, "ok", ReopenGroupPopup);

            return false;
         }
      }

      // Length limits come from the caller's minimum and GroupManager's maximum; any other error
      // code counts as valid.
      pellaNo.Manager.StringCheckError stringError = gtScriptableObject<pellaNo.Manager.gtStringManager>.Instance.CheckStringValidity(ref text, true, true, minTextLength, groupMan.MaxPopupTextLength, groupMan.ValidSpecialChars);
      if( stringError.errorCode == pellaNo.Manager.StringCheckErrorCode.INVALID_CHARACTERS)
      {
         string errorTitle = listMan.GetRandomItem(gtHelpers.Hash("group_popup_error_text:error_invalid_title"));
         string errorBody = listMan.GetRandomItem(gtHelpers.Hash("group_popup_error_text:error_invalid"));

         popupMan.PopupSimple(errorTitle, errorBody, "ok", ReopenGroupPopup);

         return false;
      }
      else if( stringError.errorCode == pellaNo.Manager.StringCheckErrorCode.PROFANITY)
      {
         string errorTitle = listMan.GetRandomItem(gtHelpers.Hash("group_popup_error_text:error_profanity_title"));
         string errorBody = listMan.GetRandomItem(gtHelpers.Hash("group_popup_error_text:error_profanity"));

         popupMan.PopupSimple(errorTitle, errorBody, "ok", ReopenGroupPopup);

         return false;
      }
      else if (stringError.errorCode == pellaNo.Manager.StringCheckErrorCode.TOO_LONG ||
               stringError.errorCode == pellaNo.Manager.StringCheckErrorCode.TOO_SHORT)
      {
         string errorTitle = listMan.GetRandomItem(gtHelpers.Hash("group_popup_error_text:error_length_title"));
         string errorBody = listMan.GetRandomItem(gtHelpers.Hash("group_popup_error_text:error_length"));
         // Filling in lets the length message quote the minimum and maximum published in Init.
         errorBody = varTable.FillInString(errorBody);

         popupMan.PopupSimple(errorTitle, errorBody, "ok", ReopenGroupPopup);

         return false;
      }

      return true;
   }
   #endregion Input validation
}
