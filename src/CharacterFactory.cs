/*
 * Places an NPC or the player's avatar on a scene marker and attaches a speech-bubble chat window
 * beside it. When the factory initializes, InitializeFactory may first pick a random NPC for
 * social locations. CheckForProject then reassigns the marker from the project's scene map, and
 * CreateChatNode finds chat data and starts the bubble coroutine. The character is placed only if
 * it is always visible, a costar, or has an active chat node; otherwise it is hidden. SetNPC and
 * FactoryCleanup keep each NPC's IsInAScene flag in step with this factory, and the random pick
 * uses that flag to skip NPCs already shown elsewhere.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using pellaNo;
using pellaNo.Rendering;

using UnityEngine;
using pellaNo.UI;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.GameSystems;

public class CharacterFactory : gtCharacterFactory
{
    /// <summary>
    /// Child name that InstantiateChatNode looks for, together with the FactoryChat tag and a
    /// gtCanvas component, when removing an earlier bubble under this factory.
    /// </summary>
    public string ChatId = "chat_window";

    //Ref to the pefab of speech bubble object that gets spawned in beside the character to display their chat data
    private ChatWindow ChatNodePrefab;
    /// <summary>
    /// Mirrored bubble prefab, swapped in by InstantiateChatNode when the marker's FlipX disagrees
    /// with FlipInX.
    /// </summary>
    private ChatWindow FlippedChatNodePrefab;

    /// <summary>
    /// Current bubble for this factory; null means none yet, and CheckForProject and
    /// InitializeFactory only create a new one while it is null.
    /// </summary>
    protected ChatWindow chatNodeObj;
    protected int previousIdleNumber;
    protected bool changedNpcChat;
    /// <summary>
    /// Cached from the placed display object in PlaceCharacter; stays null until a character is
    /// placed, so PlayCharacterAnimation does nothing before that.
    /// </summary>
    private gtCharacterAnimator characterAnimator;
    /// <summary>
    /// When true, InitializeFactory places the character even with no active chat. SetPlayer,
    /// ShowNPC and the party guest or host path set it; SafeRestartFactory and FactoryCleanup clear
    /// it.
    /// </summary>
    public bool AlwaysVisible;
    /// <summary>
    /// Set by InitializeFactory for npc markers in social locations; CreateChatNode then builds a
    /// relationship-based bubble instead of a quest bubble.
    /// </summary>
    public bool isRandomContact;
    /// <summary>
    /// Set by CheckForProject when the location has a project NPC map. It keeps the player off
    /// _character_marker and limits CreateChatNode to NPCs listed in that map.
    /// </summary>
    public bool isProject;
    /// <summary>
    /// Set when CheckForProject puts the project's costar here; makes InitializeFactory place the
    /// character without needing a chat.
    /// </summary>
    public bool isCostar;

    #region Base Methods
    /// <summary>
    /// Loads both bubble prefabs once. If the normal one fails to load, InstantiateChatNode logs an
    /// error and creates no bubble; if the flipped one fails, bubbles are simply never mirrored.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        loggingTag = "CharacterFactory";
        //Load the default chat window prefab
        ChatNodePrefab = gtFileManager.LoadResource<ChatWindow>(new AssetPath("Prefabs/UI/", "chat_bubble_canvas-dev"));
        FlippedChatNodePrefab = gtFileManager.LoadResource<ChatWindow>(new AssetPath("Prefabs/UI/", "chat_bubble_canvas_flipped-dev"));
    }

    /// <summary>
    /// Overrides the base per-frame update with no work.
    /// </summary>
    public override void Update()
    {
    }

    /// <summary>
    /// Releases this factory's hold on its NPC or on the player avatar when the object goes away.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        FactoryCleanup();
    }

    /// <summary>
    /// After the base class creates the display object, registers this factory with its NPC (not
    /// for the player) and caches the animator. A missing NPC is only logged, and the character
    /// stays placed.
    /// </summary>
    public override void PlaceCharacter(bool destroyExisting = false)
    {
        base.PlaceCharacter(destroyExisting);

        if (GetDisplayObjectInstance() != null)
        {

            // The player id is compared case-insensitively here and elsewhere in this class.
            if (NPCUniqueId.ToLower() != "player")
            {
                NPC tempNpcTie = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(NPCUniqueId);
                if (tempNpcTie != null)
                {
                    tempNpcTie.RegisterFactory(this);
                }
                else
                {
                    gtLogger.LogError(loggingTag, "Failed to load NPC {0}, is it missing from the NPC csv?", NPCUniqueId);
                }
            }

            characterAnimator = GetDisplayObjectInstance().GetComponent<gtCharacterAnimator>();
        }
        else
        {
            gtLogger.LogWarning(loggingTag, "A Character Factory Failed to place an NPC");
        }
    }

    /// <summary>
    /// SetNPC releases the previous NPC's IsInAScene flag and loads the new prefab; PlaceCharacter
    /// then rebuilds the display object.
    /// </summary>
    public void UpdateFactoryWithNPC(NPC npc)
    {
        SetNPC(npc);
        PlaceCharacter();
    }

    /// <summary>
    /// The player avatar is always shown mirrored. FlipInX is set after placing, so the
    /// already-created flash scene's flipX is set directly as well.
    /// </summary>
    public void UpdateFactoryWithPlayer()
    {
        SetPlayer();
        PlaceCharacter();
        GameManager.Instance.GetGtComponent<Player>().SetAvatar(this);
        FlipInX = true;
        if (displayPrefabInstance != null)
        {
            displayPrefabInstance.GetComponent<gtFlashScene>().flipX = true;
        }
    }

    public virtual void PlayCharacterAnimation(string animName)
    {
        if (characterAnimator != null)
        {
            characterAnimator.PlayAnimation(animName);
        }
    }

    /// <summary>
    /// Reapplies the player's equipped customizations and colours to the placed avatar. Does
    /// nothing on NPC factories or before anything is placed.
    /// </summary>
    public void UpdateAvatarCustomizations()
    {
        if (NPCUniqueId.ToLower() == "player")
        {
            Player player = GameManager.Instance.GetGtComponent<Player>();
            if (displayPrefabInstance != null)
            {
                CustomizationHandler.SetCustomizations(displayPrefabInstance.GetComponent<gtFlashScene>(), player.CustomizationHandler.EquippedCustomizations, player.CustomizationHandler.EquippedColours);
            }
        }
    }

    /// <summary>
    /// Order matters: visibility and the bubble are cleared first, then the NPC claim is released,
    /// and only then does InitializeFactory run again. Nulling chatNodeObj lets initialization
    /// create a fresh bubble.
    /// </summary>
    public override void SafeRestartFactory()
    {
        AlwaysVisible = false;
        if (chatNodeObj != null) GameObject.Destroy(chatNodeObj.gameObject);
        chatNodeObj = null;
        FactoryCleanup();
        InitializeFactory();
    }

    /// <summary>
    /// Requires a placed display object; AlwaysVisible keeps it shown on later reinitializations.
    /// </summary>
    public void ShowNPC()
    {
        GetDisplayObjectInstance().SetActive(true);
        AlwaysVisible = true;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Chooses who stands on this marker and whether they are shown; the chosen NPC may be replaced
    /// by CheckForProject and CreateChatNode.
    /// </summary>
    protected override void InitializeFactory()
    {
        // Random NPCs go only on markers whose name contains "npc", a case-sensitive test, in
        // locations flagged social.
        if (MarkerName.Contains("npc") && gtLocation.CurrentLocation.Data.isSocial)
        {
            if (Application.isPlaying)
            {
                NPC tempNPC = null;
                NPCManager npcMGR = GameManager.Instance.GetGtComponent<NPCManager>();

                // Retries until an NPC not already in a scene is found, at most 100 times; if none
                // is found the marker is left without one.
                for (int tries = 0; tempNPC == null && tries < 100; tries++)
                {
                    // The location's maxFame is passed to the rule-based pick; an NPC already in a
                    // scene is discarded and the loop tries again.
                    tempNPC = npcMGR.GetRandomNPCUsingRules(MarkerName, gtLocation.CurrentLocation.Data.maxFame);

                    if (tempNPC != null)
                    {
                        if (tempNPC.IsInAScene)
                        {
                            tempNPC = null;
                        }
                    }
                }

                if (tempNPC != null)
                {
                    SetNPC(tempNPC);
                }
                else
                {
                    gtLogger.LogError(loggingTag, "Failed to place a Random NPC on {0}!", MarkerName);
                }
            }
            
            // Set even when no NPC was found or the game is not playing.
            isRandomContact = true;
        }

        if (Application.isPlaying)
        {
            // Runs before CreateChatNode so that isProject is already known when choosing chat
            // data.
            CheckForProject();

            //Instantiate my speach prefab and set the text up.
            if (chatNodeObj == null)
            {
                CreateChatNode();
            }

            // Outside project scenes, the marker named _character_marker always gets the player.
            if (MarkerName.ToLower() == "_character_marker" && !isProject)
            {
                SetPlayer();
            }


            // Display rule: an NPC is placed if it has a prefab and either AlwaysVisible is set,
            // its bubble has an active chat node, or it is the costar. For example, a quest NPC
            // whose bubble has no active node is hidden and its bubble destroyed.
            bool timeToShow = DisplayPrefab != null;

            bool showingChat = chatNodeObj != null && chatNodeObj.GetActiveChatNode() != null;

            bool letsGoShow = (showingChat || isCostar);

            if (!string.IsNullOrEmpty(NPCUniqueId) && timeToShow && (AlwaysVisible || letsGoShow))
            {
                // The bubble coroutine has already run up to its first wait, so chatNodeObj is set
                // before this check.
                PlaceCharacter();

                if (NPCUniqueId.ToLower() == "player")
                {
                    GameManager.Instance.GetGtComponent<Player>().SetAvatar(this);
                    FlipInX = true;
                    if (displayPrefabInstance != null)
                    {
                        displayPrefabInstance.GetComponent<gtFlashScene>().flipX = true;
                    }
                }
            }
            else
            {
                // Hidden markers lose their bubble, and any existing display object is deactivated
                // rather than destroyed.
                if (chatNodeObj != null)
                {
                    Destroy(chatNodeObj.gameObject);
                }

                if (GetDisplayObjectInstance() != null)
                {
                    GetDisplayObjectInstance().SetActive(false);
                }

            }
        }
    }

    /// <summary>
    /// Does not place the character; callers must call PlaceCharacter. The old NPC's IsInAScene
    /// flag is cleared before the new NPC claims it, so the random pick can reuse the old NPC.
    /// </summary>
    protected virtual void SetNPC(NPC npc)
    {
        if (npc != null)
        {
            if (!string.IsNullOrEmpty(NPCUniqueId))
            {
                NPC tempOldNPC = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(NPCUniqueId);

                if (tempOldNPC != null)
                {
                    tempOldNPC.IsInAScene = false;
                }
            }
            NPCUniqueId = npc.UniqueId;
            // The prefab path is Characters/ plus the NPC's PrefabName.
            DisplayPrefab = gtFileManager.LoadResource<GameObject>(new AssetPath("Characters/", npc.PrefabName));
            npc.IsInAScene = true;

        }
        else
        {
            gtLogger.LogError(loggingTag, "Tried to set the NPC on a factory using a null NPC!");
        }
    }

    /// <summary>
    /// Marks this factory as the player's and picks the prefab by the player's Sex; any value other
    /// than boy gets the girl prefab.
    /// </summary>
    protected void SetPlayer()
    {
        AlwaysVisible = true;
        NPCUniqueId = "player";
        if (GameManager.Instance.GetGtComponent<Player>().Sex == Player.SexType.boy)
        {
            DisplayPrefab = gtFileManager.LoadResource<GameObject>(new AssetPath("Characters/", "boy"));
        }
        else
        {
            DisplayPrefab = gtFileManager.LoadResource<GameObject>(new AssetPath("Characters/", "girl"));
        }
    }

    /// <summary>
    /// Releases whatever this factory held: the player's Avatar reference or the NPC's IsInAScene
    /// flag. The GameManager null check lets it run during teardown. NPCUniqueId itself is left
    /// unchanged.
    /// </summary>
    protected void FactoryCleanup()
    {
            if (GameManager.Instance != null && !string.IsNullOrEmpty(NPCUniqueId))
            {
                if (NPCUniqueId.ToLower() == "player")
                {
                    GameManager.Instance.GetGtComponent<Player>().Avatar = null;
                }
                else
                {
                    NPCManager manager = GameManager.Instance.GetGtComponent<NPCManager>();
                    if (manager != null)
                    {
                        NPC tempNpc = manager.GetNPCByUniqueId(NPCUniqueId);
                        if (tempNpc != null)
                        {
                            tempNpc.IsInAScene = false;
                        }
                    }

                }
            }
        isProject = false;
        isCostar = false;
        AlwaysVisible = false;
    }
    #endregion

    /// <summary>
    /// Fills the debug label with the NPC's formatted data, or shows the bad id when the NPC cannot
    /// be found.
    /// </summary>
    protected override void OnNPCInfoDebug(bool visible)
    {
        base.OnNPCInfoDebug(visible);
        if (!string.IsNullOrEmpty(NPCUniqueId) && NPCUniqueId.ToLower() != "player")
        {
            if (npcDebugDisplay != null)
            {
                NPC tempNpc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(NPCUniqueId);
                if (tempNpc != null)
                    npcDebugDisplay.Text = tempNpc.NPCToStringFormat();
                else
                    npcDebugDisplay.Text = "Invalid NPC id! \n" + NPCUniqueId;
            }
        }
    }

    /// <summary>
    /// Sets up a factory placed in a project scene. Depending on the project state, the anchor may get the player,
    /// a costar, a party guest or host, a date NPC, an audition NPC, or be hidden.
    /// </summary>
    private void CheckForProject()
    {
        // Missing managers leave isProject false, so the factory behaves as a normal scene.
        ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
        if (projectManager == null)
        {
            gtLogger.LogError("CharacterFactory", "CharacterFactory.CheckForProject projectManager is null for some reason.");
            isProject = false;
            return;
        }
        NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
        if (npcManager == null)
        {
            gtLogger.LogError("CharacterFactory", "CharacterFactory.CheckForProject npcManager is null for some reason.");
            isProject = false;
            return;
        }
        //Get a list of all the auditions for this scene. If it's null, it's not a project scene. Handle appropriately.
        Dictionary<string, string> npcsForScene = projectManager.GetNpcsForScene(gtLocation.CurrentLocation.Data);
        // A non-null map means this location is a project scene; it maps marker names to NPC ids
        // or the keywords player, date, host and guest.
        if (npcsForScene != null)
        {
            isProject = true;
            //We only care about auditions for the project, so store that off since it's convenient, but only if they're active.
            ProjectManager.ProjectDefinition currentAudition = null;
            gtProjectManager.ProjectInstance currentInstance = null;

            if (gtLocation.CurrentLocation != null)
            {
                gtLocationData data = gtLocation.CurrentLocation.Data;

                if (data != null)
                {
                    currentAudition = projectManager.GetAuditionProject(data);
                    currentInstance = projectManager.GetProjectInstance(data);
                }
            }
            else
            {
                gtLogger.LogError("CharacterFactory", "CharacterFactory.CheckForProject Location.CurrentLocation is null for some reason.");
            }

            NPC tempCostar = null;

            // The costar is used only on the anchor named by a project scene's
            // WorkingHelper.NpcAnchorNode, compared with this game object's name.
            if (currentInstance != null && !string.IsNullOrEmpty(currentInstance.CostarNpcId))
            {
                for(int i = 0; i < currentInstance.ProjectDefinition.ProjectScenes.Count; i++)
                {
                    if(currentInstance.ProjectDefinition.ProjectScenes[i].WorkingHelper != null && currentInstance.ProjectDefinition.ProjectScenes[i].WorkingHelper.NpcAnchorNode == gameObject.name)
                    {
                        tempCostar = npcManager.GetNPCByUniqueId(currentInstance.CostarNpcId);
                    }
                }
            }

            bool focusBeforeChanged = false;

            // && binds tighter than ||, so this is true when there is no instance, or when the
            // costar is not already on this factory and the project is not a date. For example, if
            // CostarNpcId and NPCUniqueId are both the same id, it is false and nothing is
            // reassigned.
            if (currentInstance == null || currentInstance != null && (string.IsNullOrEmpty(currentInstance.CostarNpcId) || currentInstance.CostarNpcId != NPCUniqueId) && !currentInstance.IsDate)
            {
                focusBeforeChanged = true;
            }

            // The player may be set here and then replaced by the costar or the map entry below.
            if (npcsForScene.ContainsKey(MarkerName) && npcsForScene[MarkerName].ToLower() == "player")
            //Try to put the player in the scene.
            {
                SetPlayer();
            }

            // The costar takes precedence over whatever the map names for this marker.
            if (tempCostar != null && focusBeforeChanged)
            {
                SetNPC(tempCostar);
                isCostar = true;
            }
            //If the particular anchor is a well known NPC id, put that NPC in this anchor.
            else if (currentAudition != null || currentInstance != null)
            {
                // Handles map entries other than date that differ from the current NPC.
                if (npcsForScene.ContainsKey(MarkerName) && NPCUniqueId != npcsForScene[MarkerName] && npcsForScene[MarkerName] != "date" && focusBeforeChanged)
                {
                    NPC tempProjectNpc = npcManager.GetNPCByUniqueId(npcsForScene[MarkerName]);
                    // Ids that are not known NPCs are read as party slots: a guest number or the
                    // host.
                    if (tempProjectNpc == null && npcsForScene[MarkerName].Contains("guest"))
                    {
                        try
                        {
                            // The number parsed from the id is one-based, and GetNpcFromGuestList
                            // receives it minus one. Any parse or lookup exception is logged and
                            // leaves the marker without a guest.
                            int guestIndex = Convert.ToInt32(npcsForScene[MarkerName].Substring(5)); //Guest_1 start at index 5

                            tempProjectNpc = GameManager.Instance.GetGtComponent<PartyManager>().GetNpcFromGuestList(guestIndex-1);
                            AlwaysVisible = true;
                        }
                        catch(Exception ex)
                        {
                            gtLogger.LogError(loggingTag, string.Format("CharacterFactory.CheckForProject - {0}", ex.Message));
                        }
                    }
                    else if (tempProjectNpc == null && npcsForScene[MarkerName] == "host")
                    {
                        tempProjectNpc = GameManager.Instance.GetGtComponent<PartyManager>().GetHostNpc();
                        AlwaysVisible = true;
                    }
                    if (tempProjectNpc != null)
                    {
                        SetNPC(tempProjectNpc);
                        // An audition with a chat name gets a new bubble, typed FameProject when
                        // randomly assigned and Project otherwise. An active project instance
                        // instead shows the NPC unless the always_show_project_npc kill switch is
                        // on.
                        if (currentAudition != null && currentAudition.AuditionScene != null && !string.IsNullOrEmpty(currentAudition.AuditionScene.AuditionChatName)
                            && chatNodeObj == null)
                        {
                            StartCoroutine(InstantiateChatNode(tempProjectNpc.UniqueId, (currentAudition.IsRandomlyAssigned ? ChatWindow.ChatType.FameProject : ChatWindow.ChatType.Project), currentAudition));
                        }
                        else if (currentInstance != null && !KillSwitchManager.IsKilled("always_show_project_npc") )
                        {
                            AlwaysVisible = true;
                        }
                    }
                }
                else if (npcsForScene.ContainsKey(MarkerName) && npcsForScene[MarkerName] == "date" && NPCUniqueId != npcsForScene[MarkerName])
                {
                    string dateNpcId = string.Empty;
                    if (currentAudition != null)
                    {
                        dateNpcId = currentAudition.DateNpc;
                    }
                    else if (currentInstance != null)
                    {
                        dateNpcId = currentInstance.DateNpcId;
                    }

                    if (!string.IsNullOrEmpty(dateNpcId) && dateNpcId != NPCUniqueId)
                    {
                        NPC tempDateNpc = npcManager.GetNPCByUniqueId(dateNpcId);
                        if (tempDateNpc != null)
                        {
                            SetNPC(tempDateNpc);

                        }
                        else
                        {
                            gtLogger.LogError(loggingTag, "Tried to go on a date with a non-existant person! ({0}) This is bad", dateNpcId);
                        }

                    }
                    else if (string.IsNullOrEmpty(dateNpcId))
                    {
                        gtLogger.LogError(loggingTag, "You tried to go on a date with no one! How did that happen?");
                    }

                    // A new bubble is created only if none exists; otherwise the existing bubble
                    // is retyped. Its id is NPCUniqueId, which is still the previous NPC if the
                    // date NPC lookup failed.
                    if (chatNodeObj == null)
                    {
                        if (currentAudition != null)
                        {
                            StartCoroutine(InstantiateChatNode(NPCUniqueId, ChatWindow.ChatType.ProjectDate, currentAudition));
                        }
                        else
                        {
                            StartCoroutine(InstantiateChatNode(NPCUniqueId, ChatWindow.ChatType.ProjectDateActive));
                        }
                    }
                    else if (currentAudition != null)
                    {
                        chatNodeObj.AuditionProjDef = currentAudition;
                        chatNodeObj.ChatWindowType = ChatWindow.ChatType.ProjectDate;
                    }
                    else
                    {
                        chatNodeObj.ChatWindowType = ChatWindow.ChatType.ProjectDateActive;
                    }
                }
                else if (!npcsForScene.ContainsKey(MarkerName) || NPCUniqueId != npcsForScene[MarkerName])
                { // For this anchor we don't have a project NPC for it, so it should not display.
                    if (GetDisplayObjectInstance() != null)
                    {
                        GetDisplayObjectInstance().gameObject.SetActive(false);
                    }
                    if (chatNodeObj != null)
                    {
                        chatNodeObj.gameObject.SetActive(false);
                    }
                }
                else if (npcsForScene.ContainsKey(MarkerName) && NPCUniqueId == npcsForScene[MarkerName])
                { // This is the anchor where we need to put the audtion NPCs
                    if (currentAudition != null && currentAudition.AuditionScene != null && !string.IsNullOrEmpty(currentAudition.AuditionScene.AuditionChatName))
                    {
                        if (chatNodeObj == null)
                        {
                            NPC npc = npcManager.GetNPCByUniqueId(npcsForScene[MarkerName]);
                            if (npc != null)
                            {
                                SetNPC(npc);
                                StartCoroutine(InstantiateChatNode(npc.UniqueId, (currentAudition.IsRandomlyAssigned ? ChatWindow.ChatType.FameProject : ChatWindow.ChatType.Project), currentAudition));
                            }
                        }
                        else
                        {
                            chatNodeObj.ChatWindowType = (currentAudition.IsRandomlyAssigned ? ChatWindow.ChatType.FameProject : ChatWindow.ChatType.Project);
                            chatNodeObj.AuditionProjDef = currentAudition;
                        }

                    }
                }
            }
        }
        else
        {
            isProject = false;
        }
    }

    /// <summary>
    /// Returns false when no NPC or chat could be found.
    /// </summary>
    private bool CreateChatNode()
    {
        if (!isRandomContact)
        {
            VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
            // When the variable npc_home is set, the _chat0_marker gets that NPC with a
            // dating_encounter bubble.
            string briannaUniqueId = varTable.GetString("npc_home");
            string npcId = string.Empty;
            if (!string.IsNullOrEmpty(briannaUniqueId) && MarkerName == "_chat0_marker")
            {
                npcId = briannaUniqueId;
                StartCoroutine(InstantiateChatNode(briannaUniqueId, ChatWindow.ChatType.RandomNpcChat, null, "dating_encounter"));
            }
            else
            {
                gtLocationData locData = gtLocation.CurrentLocation.Data;

                if (locData == null)
                {
                    return false;
                }

                // Looks up quest chat by location id and this object's name without an entity
                // filter, taking whatever entity the chat data names.
                ChatNodeData node = gtChatDataManager.Instance.GetChatNodeForEntity(locData.UniqueId, string.Empty, gameObject.name);

                if (node == null)
                {
                    return false;
                }

                npcId = node.entityName;

                // If the generic rival chat was found but a different NPC, not one of the rival
                // variants, is already here, the lookup is repeated filtered to that NPC.
                if (!string.IsNullOrEmpty(NPCUniqueId) && npcId != NPCUniqueId && npcId == "rival" && NPCUniqueId != "rival_female" && NPCUniqueId != "rival_male")
                {
                    node = gtChatDataManager.Instance.GetChatNodeForEntity(locData.UniqueId, NPCUniqueId, gameObject.name);
                    if (node == null)
                    {
                        return false;
                    }
                    npcId = node.entityName;
                }

                // The bubble coroutine starts before the NPC is checked below, so a bubble can
                // exist even when this method returns false.
                StartCoroutine(InstantiateChatNode(npcId, ChatWindow.ChatType.Quest));
            }

            if (string.IsNullOrEmpty(npcId))
            {
                return false;
            }

            // In project scenes, only NPCs listed in the scene map are set here; isProject is true
            // only when CheckForProject found that map non-null.
            if (isProject)
            {
                Dictionary<string, string> projNpcData = GameManager.Instance.GetGtComponent<ProjectManager>().GetNpcsForScene(gtLocation.CurrentLocation.Data);
                if (projNpcData.ContainsValue(npcId))
                {
                    NPC tempNpc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(npcId);
                    SetNPC(tempNpc);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                NPC tempNpc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(npcId);
                SetNPC(tempNpc);
            }
        }
        else if (isRandomContact && !isProject)
        {
            NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(NPCUniqueId);
            if (npc == null || !npc.isKnowable)
            {
                return false;
            }
            StartCoroutine(InstantiateChatNode(npc.UniqueId, ChatWindow.ChatType.RandomNpcChat, null, GetChatDataBasedOnNpc(npc)));
        }

        return true;
    }

    /// <summary>
    /// Everything up to the wait loop runs at once when StartCoroutine is called, so chatNodeObj is
    /// set before the caller continues. The loading wait and the flip check happen on later frames.
    /// </summary>
    private IEnumerator InstantiateChatNode(string idToUse, ChatWindow.ChatType windowType = default(ChatWindow.ChatType), ProjectManager.ProjectDefinition projectDef = null, string type = "")
    {

        if (ChatNodePrefab != null)
        {
            if (this.transform != null)
            {
                for (int i = 0; i < this.transform.childCount; i++)
                {
                    if (this.transform.GetChild(i) != null)
                    {
                        GameObject compareObj = this.transform.GetChild(i).gameObject;

                        // Only a child that has a gtCanvas, the FactoryChat tag and the name
                        // ChatId counts as an earlier bubble and is destroyed.
                        if (compareObj != null && compareObj.GetComponent<gtCanvas>() != null
                            && !string.IsNullOrEmpty(compareObj.tag) && compareObj.tag == "FactoryChat" && !string.IsNullOrEmpty(compareObj.name) && compareObj.name == ChatId)
                        {
                            Destroy(compareObj);
                        }
                    }
                }
            }



            // The bubble is tagged, named after the entity, and parented to this factory so that
            // it moves with the character.
            chatNodeObj = (ChatWindow)Instantiate(ChatNodePrefab);
            chatNodeObj.ChatLocation = gtLocation.CurrentLocation.Data.UniqueId;
            chatNodeObj.ChatAnchor = gameObject.name;
            chatNodeObj.ChatEntity = idToUse;
            chatNodeObj.gameObject.name = idToUse + "_chat";
            chatNodeObj.gameObject.tag = "FactoryChat";
            chatNodeObj.SpeakerFactory = this;
            chatNodeObj.gameObject.transform.SetParent(gameObject.transform);
            chatNodeObj.ChatWindowType = windowType;
            chatNodeObj.AuditionProjDef = projectDef;
            chatNodeObj.Type = type;
        }
        else
        {
            gtLogger.LogError("gamne", "Error! You failed to load the ChatNodePrefab");
        }
        //sometimes objects in the flash scene animate on load after a frame. just defer loading the bubble till those are complete.
        SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
        if (sceneManager != null)
        {
            // Polls once per frame until the scene manager reports that the flash scenes have
            // finished loading; with no scene manager it does not wait.
            while (!sceneManager.IsFlashScenesFinishedLoading)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        // gameObject can be destroyed while we're waiting for the coroutine to end, if so break
        if (gameObject == null)
        {
            gtLogger.LogError(loggingTag, "The gameObject was null in the continued execution of InstantiateChatNode.");
            yield break;
        }

        // attempt to flip the model and the text bubble together if the chatwindow is not the correct orientation
        gtMarker flipMarker = gameObject.GetComponent<gtMarker>();
        // The flip is needed when FlipInX and the marker's FlipX differ. For example, FlipInX true
        // with FlipX false swaps in the flipped bubble, while both true keeps the current one.
        if (FlippedChatNodePrefab != null && chatNodeObj != null && flipMarker != null && ((FlipInX && !flipMarker.FlipX) || (!FlipInX && flipMarker.FlipX)))
        {
            // Copies every setting from the current bubble before destroying it, so the swap is
            // seamless for ChatWindow.
            ChatWindow newChatWindow = (ChatWindow)Instantiate(FlippedChatNodePrefab);
            newChatWindow.ChatLocation = chatNodeObj.ChatLocation;
            newChatWindow.ChatAnchor = chatNodeObj.ChatAnchor;
            newChatWindow.ChatEntity = chatNodeObj.ChatEntity;
            newChatWindow.gameObject.name = chatNodeObj.gameObject.name;
            newChatWindow.gameObject.tag = chatNodeObj.gameObject.tag;
            newChatWindow.SpeakerFactory = chatNodeObj.SpeakerFactory;
            newChatWindow.gameObject.transform.SetParent(gameObject.transform);
            newChatWindow.ChatWindowType = chatNodeObj.ChatWindowType;
            newChatWindow.AuditionProjDef = chatNodeObj.AuditionProjDef;
            newChatWindow.Type = chatNodeObj.Type;
            Destroy(chatNodeObj.gameObject);
            chatNodeObj = newChatWindow;
        }

    }

    /// <summary>
    /// Tests run in priority order: professional, romantic and dating, friend, group, then intro as
    /// the fallback. Null is returned only for a null NPC.
    /// </summary>
    private string GetChatDataBasedOnNpc(NPC npc)
    {
        if (npc != null)
        {
            string rtn = null;
            if (npc.isProfessionalContact())
            {
                rtn = "professional_encounter";
            }
            else if (npc.isRomanticContact() && npc.RelationshipStatus == gtCommon.RelationshipStatus.Dating)
            {
                rtn = "dating_encounter";
            }
            else if (npc.isFriendContact())
            {
                rtn = "friend_encounter";
            }
            else if (npc.IsInNpcGroup)
            {
                rtn = "groups";
            }
            else
            {
                rtn = "intro";
            }

            if (!string.IsNullOrEmpty(rtn))
            {
                return rtn;
            }
        }
        return null;
    }
}
