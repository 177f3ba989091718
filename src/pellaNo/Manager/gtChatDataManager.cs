/*
 * Keeps a registry of chat trees and the conversations now in progress, and picks which chat node
 * an entity should show. A lookup first looks for a matching conversation in progress. It then
 * filters registered trees by call flag and either type or location, entity and anchor, plus
 * variable requirements, and keeps only those whose root has the top priority. It then either
 * resumes the conversation in progress or starts a random deep copy of a candidate as a new one.
 * Selecting an option checks and spends its costs through OnCanSpend and OnSpend, applies its
 * outcome, moves or ends the conversation, then raises OnSave. Init must run before any lookup so
 * the active list exists.
 */
using pellaNo.Manager;
using pellaNo.Objects;
using MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace pellaNo.Manager
{
    public class gtChatDataManager : gtSingleton<gtChatDataManager>
    {
        /// <summary>
        /// CheckChatNode treats a hashed location, entity or anchor filter equal to this value as
        /// matching any name; it is not used elsewhere here.
        /// </summary>
        private static readonly int HashedZero = 5381;
        /// <summary>
        /// Asked once per cost before anything is spent; see CallCanSpendCostItem for how several
        /// subscribers combine.
        /// </summary>
        public delegate bool CanSpendCostItemCallback(ChatCostItem costItem);
        public delegate bool SpendCostItemCallback(ChatCostItem costItem);
        /// <summary>
        /// The outcome callbacks each receive one entry at a time from the selected option's
        /// onSelectOutcome, as HandleOutcome walks its lists.
        /// </summary>
        public delegate void OutcomeVarAdjustCallback(QuestVarChangeData varAdjust);
        public delegate void OutcomeRewardCallback(QuestRewardData reward);
        public delegate void OutcomeEventCallback(QuestEventData eventData);
        /// <summary>
        /// Raised once at the end of every ChatOptionSelected call that returns true.
        /// </summary>
        public delegate void SaveCallback();

        public enum UIEvent
        {
            ChatProgressed,
            Show,
            Hide,
            Remove,
            Count,
        };

        /// <summary>
        /// Starts with an always-true subscriber, so with nothing else attached every cost counts
        /// as affordable; added subscribers can only veto, since the results are ANDed.
        /// </summary>
        public event CanSpendCostItemCallback OnCanSpend = new CanSpendCostItemCallback(
            delegate (ChatCostItem a)
            {
                return true;
            }
        );

        /// <summary>
        /// The default subscriber returns true, but CallSpendCostItem discards the returned values.
        /// </summary>
        public event SpendCostItemCallback OnSpend = new SpendCostItemCallback(
            delegate (ChatCostItem a)
            {
                return true;
            }
        );


        /// <summary>
        /// Like the other outcome events, it starts with an empty subscriber so it can be raised
        /// before any game system subscribes.
        /// </summary>
        public event OutcomeVarAdjustCallback OnVariableAdjust = new OutcomeVarAdjustCallback(
            delegate (QuestVarChangeData a)
            {
            }
        );

        public event OutcomeRewardCallback OnReward = new OutcomeRewardCallback(
            delegate (QuestRewardData a)
            {
            }
        );

        public event OutcomeEventCallback OnEvent = new OutcomeEventCallback(
            delegate (QuestEventData a)
            {
            }
        );

        public event SaveCallback OnSave = new SaveCallback(
            delegate ()
            {
            }
        );

        /// <summary>
        /// Registry of loaded trees, each with at least one node because AddChatTreeToList enforces
        /// it, so nodes[0] is read as the root without a check. New conversations are started from
        /// copies of these trees, so per-conversation changes do not reach them.
        /// </summary>
        public List<ChatTreeData> m_chatTrees = new List<ChatTreeData>();
        /// <summary>
        /// Conversations in progress, stored with hashed names and lastIndex, the targetNodeIndex
        /// last reached or -1 for the root; null until Init runs.
        /// </summary>
        public List<ActiveChatTree> m_activeChatTrees;

        public void ClearChatTreeList()
        {
            m_chatTrees.Clear();
        }

        /// <summary>
        /// Drops every non-call conversation and keeps call conversations; the index steps back
        /// after RemoveAt because the next entry shifts into slot i.
        /// </summary>
        public void ClearActiveChats()
        {
            for (int i = 0; i < m_activeChatTrees.Count; i++)
            {
                if (!m_activeChatTrees[i].baseChatNode.isCall)
                {
                    m_activeChatTrees.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Rejecting empty trees lets later code read nodes[0] freely; duplicate names are not
        /// detected, and GetChatTree returns the first one added.
        /// </summary>
        public void AddChatTreeToList(ChatTreeData tree)
        {
            if (tree.nodes.Count == 0)
            {
                throw new gtException("Trying to add a ChatTree that has no ChatNodes");
            }

            m_chatTrees.Add(tree);
        }

        /// <summary>
        /// Replaces the active list with a new empty one, so any conversations in progress are
        /// discarded while the registry is kept.
        /// </summary>
        public void Init()
        {
            m_activeChatTrees = new List<ActiveChatTree>();
            return;
        }

        /// <summary>
        /// With a non-empty type, registered trees are filtered by type and requirements instead of
        /// by location, entity and anchor.
        /// </summary>
        public ChatNodeData GetChatNodeForEntity(string type)
        {
            return GetChatNodeForEntity(string.Empty, string.Empty, string.Empty, type, 0, false);
        }

        /// <summary>
        /// An empty type makes candidate trees match on location, entity and anchor.
        /// </summary>
        public ChatNodeData GetChatNodeForEntity(string locationName, string entityName, string anchorName)
        {
            return GetChatNodeForEntity(locationName, entityName, anchorName, string.Empty, 0, false);
        }

        public ChatNodeData GetChatNodeForEntity(string locationName, string entityName, string anchorName, string type)
        {
            return GetChatNodeForEntity(locationName, entityName, anchorName, type, 0, false);
        }

        /// <summary>
        /// A uniqueId of 0 would match active conversations with any id.
        /// </summary>
        public ChatNodeData GetChatNodeForEntity(string locationName, string entityName, string anchorName, int uniqueId)
        {
            return GetChatNodeForEntity(locationName, entityName, anchorName, string.Empty, uniqueId, false);
        }

        /// <summary>
        /// Searches call chats only, matched by uniqueId with all names empty.
        /// </summary>
        public ChatNodeData GetChatNodeForEntity(int uniqueId)
        {
            return GetChatNodeForEntity(string.Empty, string.Empty, string.Empty, string.Empty, uniqueId, true);
        }

        /// <summary>
        /// Returns false and leaves nextChatNode on the option's own node when any cost cannot be
        /// paid. Otherwise it spends the costs, applies the outcome and sets nextChatNode to the
        /// node to show next. That is null when the option leads nowhere and the conversation is
        /// removed.
        /// </summary>
        public bool ChatOptionSelected(ChatOptionData selectedOption, out ChatNodeData nextChatNode)
        {
            if (selectedOption == null)
            {
                throw new gtException("The passed in selectedOption is null");
            }

            // All costs are checked before any is spent, so failing on the second cost leaves the
            // first unpaid.
            for (int i = 0; i < selectedOption.costs.Count; i++)
            {
                ChatCostItem selectedOptionCost = selectedOption.costs[i];
                if (CallCanSpendCostItem(selectedOptionCost) == false)
                {
                    nextChatNode = selectedOption.ownerNode;
                    return false;
                }
            }

            for (int i = 0; i < selectedOption.costs.Count; i++)
            {
                CallSpendCostItem(selectedOption.costs[i]);
            }

            // True only when a GOTO event moved the conversation's lastIndex, so the next node
            // comes from that index rather than from targetNode.
            bool chatOver = HandleOutcome(selectedOption);
            if (chatOver)
            {
                // Example: a GOTO set lastIndex to 3, so FindChatForIndex searches from the root
                // for the option whose targetNodeIndex is 3.
                ActiveChatTree activeChatTree = FindActiveChatTree(gtHelpers.Hash(selectedOption.ownerNode.chatTreeName));
                nextChatNode = FindChatForIndex(activeChatTree.baseChatNode, activeChatTree.lastIndex);
            }
            else
            {
                if (selectedOption.targetNode != null)
                {
                    // Records the chosen option's targetNodeIndex so a later lookup resumes at
                    // this node.
                    UpdateActiveChatTree(selectedOption.targetNode.chatTreeName, selectedOption);
                    nextChatNode = selectedOption.targetNode;
                }
                else
                {
                    // A dead-end option ends the conversation; the next lookup for this entity
                    // chooses among registered trees again.
                    RemoveActiveChatTree(selectedOption.ownerNode);
                    nextChatNode = null;
                }
            }

            // Runs on both success paths, including the one that removed the conversation.
            CallSaveCallbacks();
            return true;
        }

        /// <summary>
        /// Linear search by plain name; the first match wins, and null is returned when none
        /// matches.
        /// </summary>
        public ChatTreeData GetChatTree(string name)
        {
            for (int i = 0; i < m_chatTrees.Count; i++)
            {
                if (name == m_chatTrees[i].name)
                {
                    return m_chatTrees[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Empties both lists but keeps the list objects; the null checks let it run before Init
        /// has created the active list.
        /// </summary>
        public void Cleanup()
        {
            if (null != m_chatTrees)
            {
                m_chatTrees.Clear();
            }

            if (null != m_activeChatTrees)
            {
                m_activeChatTrees.Clear();
            }
        }

        /// <summary>
        /// Matches by reference against registry trees only, so an equal but distinct copy does not
        /// count; true only when the node is its tree's first node.
        /// </summary>
        public bool IsNodeRootNode(ChatNodeData data)
        {
            for (int i = 0; i < m_chatTrees.Count; ++i)
            {
                for (int j = 0; j < m_chatTrees[i].nodes.Count; ++j)
                {
                    if (object.ReferenceEquals(m_chatTrees[i].nodes[j], data))
                    {
                        return j == 0;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Calls every subscriber in order and ANDs the results; because &amp;&amp; short-circuits,
        /// once one returns false the later subscribers are not called.
        /// </summary>
        private bool CallCanSpendCostItem(ChatCostItem costItem)
        {
        	if (OnCanSpend == null)
        	{
        		gtLogger.LogWarning("managers", "Chat Data Manager has no CanSpendCostItem callbacks added to it.");
        	}

            bool outcome = true;
            foreach(CanSpendCostItemCallback cb in OnCanSpend.GetInvocationList())
            {
                outcome = outcome && cb(costItem);
            }
            return outcome;
        }

        /// <summary>
        /// Every OnSpend subscriber runs, and their boolean results are discarded.
        /// </summary>
        private void CallSpendCostItem(ChatCostItem costItem)
        {
        	if (OnSpend == null)
        	{
        		gtLogger.LogWarning("managers", "Chat Data Manager has no SpendCostItem callbacks added to it.");
        	}

            OnSpend(costItem);
        }

        private void CallOutcomeVarAdjusts(QuestVarChangeData varAdjust)
        {
        	if (OnVariableAdjust == null)
        	{
        		gtLogger.LogWarning("managers", "Chat Data Manager has no OutcomeVarAdjusts callbacks added to it.");
        	}

            OnVariableAdjust(varAdjust);
        }

        private void CallOutcomeRewards(QuestRewardData reward)
        {
        	if (OnReward == null)
        	{
        		gtLogger.LogWarning("managers", "Chat Data Manager has no OutcomeRewards callbacks added to it.");
        	}

            OnReward(reward);
        }

        private void CallOutcomeEvents(QuestEventData eventData)
        {
        	if (OnEvent == null)
        	{
        		gtLogger.LogWarning("managers", "Chat Data Manager has no OutcomeEvents callbacks added to it.");
        	}

            OnEvent(eventData);
        }

        private void CallSaveCallbacks()
        {
			if (OnSave == null)
        	{
        		gtLogger.LogWarning("managers", "Chat Data Manager has no Save callbacks added to it.");
        	}

            OnSave();
        }

        /// <summary>
        /// Returns the node reached in the first matching active conversation. A uniqueId of 0
        /// accepts any id, and hashed names must equal the stored ones exactly, with no HashedZero
        /// wildcard here. The call flag must agree, and the root must still pass CheckChatNode.
        /// </summary>
        private ChatNodeData GetActiveChatNode(int locationName, int entityName, int anchorName, int uniqueId, bool callChats)
        {
            ActiveChatTree activeTree;
            for (int i = 0; i < m_activeChatTrees.Count; i++)
            {
                activeTree = m_activeChatTrees[i];

                if (uniqueId != 0 && activeTree.uniqueId != uniqueId)
                {
                    continue;
                }

                if (entityName != activeTree.entityName)
                {
                    continue;
                }

                if (locationName != activeTree.locationName)
                {
                    continue;
                }

                if (anchorName != activeTree.anchorName)
                {
                    continue;
                }

                if (callChats != activeTree.baseChatNode.isCall)
                {
                    continue;
                }

                // Requirements are checked again on every lookup, so a conversation whose
                // variables no longer fit is skipped but stays in the list.
                if (!CheckChatNode(activeTree.baseChatNode, locationName, entityName, anchorName))
                {
                    continue;
                }

                return FindChatForIndex(activeTree.baseChatNode, activeTree.lastIndex);
            }

            return null;
        }

        /// <summary>
        /// Depth-first search in which -1 means the root. Each option with a target returns that
        /// target if its targetNodeIndex equals index, else the search goes below it. Example: root
        /// options lead to indices 1 and 2, and index 4 hangs under 1; a search for 4 checks 1,
        /// recurses into node 1 and returns its match before reaching 2.
        /// </summary>
        private ChatNodeData FindChatForIndex(ChatNodeData baseNode, int index)
        {
            if (-1 == index)
            {
                return baseNode;
            }

            ChatNodeData nextNode;
            for (int i = 0; i < baseNode.options.Count; i++)
            {
                if (null == baseNode.options[i].targetNode)
                {
                    continue;
                }

                if (baseNode.options[i].targetNodeIndex == index)
                {
                    return baseNode.options[i].targetNode;
                }

                nextNode = FindChatForIndex(baseNode.options[i].targetNode, index);
                if (nextNode != null)
                {
                    return nextNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Active conversations are told apart only by the hash of their tree name, so the first
        /// match is returned, or null when none matches.
        /// </summary>
        private ActiveChatTree FindActiveChatTree(int treeName)
        {
            ActiveChatTree activeTree;
            for (int i = 0; i < m_activeChatTrees.Count; i++)
            {
                activeTree = m_activeChatTrees[i];
                if (activeTree.chatTreeName == treeName)
                {
                    return activeTree;
                }
            }

            return null;
        }

        /// <summary>
        /// A null option resets lastIndex to -1, so FindChatForIndex will return the root.
        /// </summary>
        private void UpdateActiveChatTree(string treeName, ChatOptionData chatNodeOption)
        {
            ActiveChatTree activeTree = FindActiveChatTree(gtHelpers.Hash(treeName));

            if (chatNodeOption == null)
            {
                activeTree.lastIndex = -1;
            }
            else
            {
                activeTree.lastIndex = chatNodeOption.targetNodeIndex;
            }
        }

        /// <summary>
        /// Removes the first active conversation with the node's tree name hash; a null node or no
        /// match leaves the list unchanged, and break stops the loop right after Remove shifts the
        /// list.
        /// </summary>
        private void RemoveActiveChatTree(ChatNodeData chatNode)
        {
            if (null != chatNode)
            {
                ActiveChatTree activeTree;
                for (int i = 0; i < m_activeChatTrees.Count; i++)
                {
                    activeTree = m_activeChatTrees[i];
                    if (activeTree.chatTreeName == gtHelpers.Hash(chatNode.chatTreeName))
                    {
                        m_activeChatTrees.Remove(activeTree);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no registered tree matches, even if an active node was found.
        /// Otherwise the active node is kept unless some candidate's root priority is above its
        /// tree's root. Example: active root priority 5 and best candidate 5 keeps the active node;
        /// a best candidate of 6 starts a new conversation.
        /// </summary>
        private ChatNodeData GetChatNodeForEntity(string locationName, string entityName, string anchorName, string type, int uniqueId, bool callChats)
        {
            ChatNodeData activeNode = GetActiveChatNode(gtHelpers.Hash(locationName), gtHelpers.Hash(entityName), gtHelpers.Hash(anchorName), uniqueId, callChats);

            List<ChatTreeData> validTrees;
            // A non-empty type switches candidate matching to type plus requirements, while the
            // name arguments still drive the active lookup.
            if (string.IsNullOrEmpty(type))
            {
                validTrees = GetAllChatTrees(gtHelpers.Hash(locationName), gtHelpers.Hash(entityName), gtHelpers.Hash(anchorName), callChats);
            }
            else
            {
                validTrees = GetAllChatTrees(type, callChats);
            }

            if (validTrees.Count == 0)
            {
                return null;
            }

            // Drops every candidate below the top root priority, leaving ties for the random pick;
            // the index steps back after RemoveAt.
            int highestPrio = GetHighestPriority(validTrees);
            for (int i = 0; i < validTrees.Count; i++)
            {
                ChatNodeData rootNode = validTrees[i].nodes[0];
                if (rootNode.priority < highestPrio)
                {
                    validTrees.RemoveAt(i);
                    i--;
                }
            }

            if (validTrees.Count == 0 || activeNode != null && highestPrio <= FindActiveChatTree(gtHelpers.Hash(activeNode.chatTreeName)).baseChatNode.priority)
            {
                return activeNode;
            }

            // Unity's integer Random.Range excludes the upper bound, so the index runs from 0 to
            // Count-1.
            int chatTreeId = UnityEngine.Random.Range(0, validTrees.Count);
            // Working on a copy keeps the registry tree unchanged when its root's type is set
            // below.
            ChatTreeData chatTree = CopyChatTree(validTrees[chatTreeId]);
            if (chatTree.nodes.Count > 0)
            {
                ChatNodeData chatNode = chatTree.nodes[0];

                ActiveChatTree activeChatTree = new ActiveChatTree();
                activeChatTree.baseChatNode = chatNode;
                activeChatTree.chatTreeName = gtHelpers.Hash(chatTree.name);
                activeChatTree.firstNodeIndex = 0;
                activeChatTree.uniqueId = uniqueId;
                // Overwrites the copied root's type with the requested one, which is empty for
                // location-based lookups.
                activeChatTree.baseChatNode.type = type;

                // Names set on the root node take priority, and empty ones fall back to the
                // caller's arguments, so later GetActiveChatNode lookups can match the stored
                // hashes.
                if (String.IsNullOrEmpty(chatNode.anchorName))
                {
                    activeChatTree.anchorName = gtHelpers.Hash(anchorName);
                }
                else
                {
                    activeChatTree.anchorName = gtHelpers.Hash(chatNode.anchorName);
                }

                if (String.IsNullOrEmpty(chatNode.locationName))
                {
                    activeChatTree.locationName = gtHelpers.Hash(locationName);
                }
                else
                {
                    activeChatTree.locationName = gtHelpers.Hash(chatNode.locationName);
                }

                if (String.IsNullOrEmpty(chatNode.entityName))
                {
                    activeChatTree.entityName = gtHelpers.Hash(entityName);
                }
                else
                {
                    activeChatTree.entityName = gtHelpers.Hash(chatNode.entityName);
                }

                // -1 makes FindChatForIndex return the root, so the conversation starts at its
                // first node.
                activeChatTree.lastIndex = -1;
                m_activeChatTrees.Add(activeChatTree);
            }
            // The copy has as many nodes as the registry tree, which cannot be empty, so index 0
            // exists.
            return chatTree.nodes[0];
        }

        /// <summary>
        /// Keeps trees whose root's call flag equals callChats and whose root passes
        /// CheckChatNode's name filters and requirements.
        /// </summary>
        private List<ChatTreeData> GetAllChatTrees(int locationName, int entityName, int anchorName, bool callChats)
        {
            List<ChatTreeData> outValidTrees = new List<ChatTreeData>();
            for (int i = 0; i < m_chatTrees.Count; i++)
            {
                ChatTreeData chatTree = m_chatTrees[i];
                ChatNodeData rootNode = chatTree.nodes[0];

                // Equivalent to callChats != rootNode.isCall.
                if (callChats && !rootNode.isCall || (!callChats && rootNode.isCall))
                {
                    continue;
                }

                if (!CheckChatNode(rootNode, locationName, entityName, anchorName))
                {
                    continue;
                }

                outValidTrees.Add(chatTree);
            }

            return outValidTrees;
        }

        /// <summary>
        /// Matches the root's type exactly and checks requirements, with no location, entity or
        /// anchor filtering.
        /// </summary>
        private List<ChatTreeData> GetAllChatTrees(string type, bool callChats)
        {
            List<ChatTreeData> outValidTrees = new List<ChatTreeData>();
            for (int i = 0; i < m_chatTrees.Count; i++)
            {
                ChatTreeData chatTree = m_chatTrees[i];
                ChatNodeData rootNode = chatTree.nodes[0];

                if (callChats && !rootNode.isCall || !callChats && rootNode.isCall)
                {
                    continue;
                }

                if (rootNode.type != type)
                {
                    continue;
                }

                if (!CheckVarReqs(rootNode))
                {
                    continue;
                }

                outValidTrees.Add(chatTree);
            }

            return outValidTrees;
        }

        /// <summary>
        /// Applies the outcome in a fixed order: variable changes, a save if any variable changed,
        /// rewards, then events. It returns true if any GOTO event ran.
        /// </summary>
        private bool HandleOutcome(ChatOptionData selectedOption)
        {
            for (int i = 0; i < selectedOption.onSelectOutcome.outcomeVarChanges.Count; i++)
            {
                CallOutcomeVarAdjusts(selectedOption.onSelectOutcome.outcomeVarChanges[i]);
            }

            if (selectedOption.onSelectOutcome.outcomeVarChanges.Count > 0)
            {
                gtGameManager.Instance.GetGtComponent<gtSaveGameManager>().TriggerSave(true);
            }

            for (int i = 0; i < selectedOption.onSelectOutcome.outcomeRewards.Count; i++)
            {
                CallOutcomeRewards(selectedOption.onSelectOutcome.outcomeRewards[i]);
            }

            bool outcomeHandled = false;
            for (int i = 0; i < selectedOption.onSelectOutcome.outcomeEvents.Count; i++)
            {
                QuestEventData eventData = selectedOption.onSelectOutcome.outcomeEvents[i];
                if (eventData.eventType == "GOTO")
                {
                    // The first parameter is parsed as the target node's referenceId;
                    // Convert.ToInt32 throws on text that is not a number.
                    HandleGotoEvent(selectedOption.ownerNode, Convert.ToInt32(eventData.eventParams[0]));
                    outcomeHandled = true;
                }
                else if (eventData.eventType == "TODO")
                {
                    // Starts the quest named by the first parameter.
                    gtGameManager.Instance.GetGtComponent<gtQuestManager>().Data.StartQuest(eventData.eventParams[0],string.Empty);
                }
                else if (eventData.eventType == "EMO")
                {
                }
                else
                {
                    // Any other event type is forwarded to OnEvent; EMO events are consumed above
                    // and not forwarded.
                    CallOutcomeEvents(eventData);
                }
            }

            return outcomeHandled;
        }

        /// <summary>
        /// Searches breadth-first from the conversation's root for a node with the given
        /// referenceId. A match on the root sets lastIndex to -1, and a match below it sets
        /// lastIndex to the leading option's targetNodeIndex. With no match it logs a warning and
        /// leaves lastIndex as it was.
        /// </summary>
        private void HandleGotoEvent(ChatNodeData fromNode, int referenceId)
        {
            ActiveChatTree activeTree = FindActiveChatTree(gtHelpers.Hash(fromNode.chatTreeName));

            if (activeTree.baseChatNode.referenceId == referenceId)
            {
                UpdateActiveChatTree(fromNode.chatTreeName, null);
                return;
            }

            // A copied list serves as a FIFO queue, so the root's own options list is not altered.
            List<ChatOptionData> options = new List<ChatOptionData>(activeTree.baseChatNode.options);
            while (options.Count > 0)
            {
                ChatOptionData option = options[0];
                options.RemoveAt(0);

                if (option.targetNode == null)
                {
                    continue;
                }

                if (referenceId == option.targetNode.referenceId)
                {
                    UpdateActiveChatTree(option.targetNode.chatTreeName, option);
                    return;
                }

                options.AddRange(option.targetNode.options);
            }

            gtLogger.LogWarning("managers", "Could not find GOTO chat node");
        }

        /// <summary>
        /// Each requirement reads one variable and checks it against ranges stored as inclusive min
        /// and max pairs; the value must fall in every pair. Example: ranges {0,5,3,10} let 4 pass
        /// both, while 2 fails the second pair. A node with no requirements passes.
        /// </summary>
        private bool CheckVarReqs(ChatNodeData chatNode)
        {
            List<ChatRequirementItem> requirements = chatNode.requirements;
            for (int i = 0; i < requirements.Count; i++)
            {
                ChatRequirementItem req = requirements[i];
                int val = gtGameManager.Instance.GetGtComponent<gtVariableTable>().GetValue(req.requirementName);
                for (int j = 0; j < req.ranges.Count; j += 2)
                {
                    if (val < req.ranges[j] || val > req.ranges[j + 1])
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A filter equal to HashedZero skips that name check; otherwise the hash of the node's
        /// name must equal it. Requirements are checked last.
        /// </summary>
        private bool CheckChatNode(ChatNodeData chatNode, int locationName, int entityName, int anchorName)
        {
            if (locationName != HashedZero && gtHelpers.Hash(chatNode.locationName) != locationName)
            {
                return false;
            }

            if (entityName != HashedZero && gtHelpers.Hash(chatNode.entityName) != entityName)
            {
                return false;
            }

            if (anchorName != HashedZero && gtHelpers.Hash(chatNode.anchorName) != anchorName)
            {
                return false;
            }

            if (!CheckVarReqs(chatNode))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares root priorities and returns int.MinValue for an empty list.
        /// </summary>
        private int GetHighestPriority(List<ChatTreeData> chatTrees)
        {
            int outHighPrio = int.MinValue;

            ChatTreeData chatTree;
            ChatNodeData chatNode;
            for (int i = 0; i < chatTrees.Count; i++)
            {
                chatTree = chatTrees[i];
                chatNode = chatTree.nodes[0];
                if (chatNode.priority > outHighPrio)
                {
                    outHighPrio = chatNode.priority;
                }
            }

            return outHighPrio;
        }

        /// <summary>
        /// Deep copy, so a conversation in progress can be changed without touching the registry
        /// tree.
        /// </summary>
        private ChatTreeData CopyChatTree(ChatTreeData chatTree)
        {
            ChatTreeData newTree = new ChatTreeData();

            newTree.name = chatTree.name;

            for (int i = 0; i < chatTree.nodes.Count; i++)
            {
                newTree.nodes.Add(CopyChatNode(chatTree.nodes[i]));
            }
            return newTree;
        }

        /// <summary>
        /// Copies a node and, recursively, every node reachable through its options, with each
        /// copied option's ownerNode pointing at the new node. A target reached by two options is
        /// copied twice. referenceId and targetNodeIndex are kept, so GOTO and index lookups still
        /// work on the copy.
        /// </summary>
        private ChatNodeData  CopyChatNode(ChatNodeData chatNode)
        {
            ChatNodeData newChatNode = new ChatNodeData();

            newChatNode.chatTreeName = chatNode.chatTreeName;
            newChatNode.anchorName = chatNode.anchorName;
            newChatNode.locationName = chatNode.locationName;
            newChatNode.entityName = chatNode.entityName;
            newChatNode.referenceId = chatNode.referenceId;
            newChatNode.isCall = chatNode.isCall;
            newChatNode.autoOpen = chatNode.autoOpen;
            newChatNode.priority = chatNode.priority;
            newChatNode.type = chatNode.type;
            newChatNode.style = chatNode.style;
            newChatNode.specialSticker = chatNode.specialSticker;
            newChatNode.startSoundId = chatNode.startSoundId;
            newChatNode.text = new List<string>(chatNode.text);

            ChatOptionData option;
            for (int j = 0; j < chatNode.options.Count; j++)
            {
                option = new ChatOptionData();
                option.text = chatNode.options[j].text;
                option.targetNodeIndex = chatNode.options[j].targetNodeIndex;
                option.ownerNode = newChatNode;
                if (chatNode.options[j].targetNode != null)
                {
                    option.targetNode = CopyChatNode(chatNode.options[j].targetNode);
                }

                //copy costs
                option.costs = CopyChatCostList(chatNode.options[j].costs);
                option.rewards = CopyChatCostList(chatNode.options[j].rewards);
                QuestOutcome outcome = chatNode.options[j].onSelectOutcome;
                for (int k = 0; k < outcome.outcomeEvents.Count; k++)
                {
                    QuestEventData questEvent = new QuestEventData();
                    questEvent.eventType = outcome.outcomeEvents[k].eventType;
                    questEvent.eventParams = new List<string>(outcome.outcomeEvents[k].eventParams);
                    option.onSelectOutcome.outcomeEvents.Add(questEvent);
                }

                for (int k = 0; k < outcome.outcomeRewards.Count; k++)
                {
                    QuestRewardData reward = new QuestRewardData();
                    reward.rewardAmount = outcome.outcomeRewards[k].rewardAmount;
                    reward.rewardId = outcome.outcomeRewards[k].rewardId;
                    option.onSelectOutcome.outcomeRewards.Add(reward);
                }

                for (int k = 0; k < outcome.outcomeVarChanges.Count; k++)
                {
                    QuestVarChangeData varCh = new QuestVarChangeData();
                    varCh.variableName = outcome.outcomeVarChanges[k].variableName;
                    varCh.variableValue = outcome.outcomeVarChanges[k].variableValue;
                    varCh.changeType = outcome.outcomeVarChanges[k].changeType;
                    option.onSelectOutcome.outcomeVarChanges.Add(varCh);
                }

                newChatNode.options.Add(option);
            }

            //copy requirements
            ChatRequirementItem requirement;
            for (int j = 0; j < chatNode.requirements.Count; j++)
            {
                requirement = new ChatRequirementItem();
                requirement.requirementName = chatNode.requirements[j].requirementName;
                requirement.ranges = new List<int>(chatNode.requirements[j].ranges);

                newChatNode.requirements.Add(requirement);
            }

            return newChatNode;
        }

        /// <summary>
        /// Builds new cost items holding the same name and value, so the copy shares no cost
        /// objects with the source.
        /// </summary>
        private List<ChatCostItem> CopyChatCostList(List<ChatCostItem> chatCostList)
        {
            List<ChatCostItem> newChatCostList = new List<ChatCostItem>();

            //copy list
            ChatCostItem copyItem;
            for (int i = 0; i < chatCostList.Count; i++)
            {
                copyItem = new ChatCostItem();
                copyItem.costName = chatCostList[i].costName;
                copyItem.costValue = chatCostList[i].costValue;
                newChatCostList.Add(copyItem);
            }

            return newChatCostList;
        }
    }
}
