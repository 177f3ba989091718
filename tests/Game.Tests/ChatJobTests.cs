using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    static class ChatSetup
    {
        /// <summary>The character the location's scene holds at that chat anchor, once it has started.</summary>
        public static CharacterFactory Placed(GameSession game, string markerName)
        {
            game.Run(5);
            return gtLocation.CurrentLocation.transform.Find(markerName).GetComponent<CharacterFactory>();
        }

        public static ChatWindow Bubble(CharacterFactory factory)
        {
            return factory.GetComponentsInChildren<ChatWindow>().FirstOrDefault();
        }

        /// <summary>Taps a button of the chat, which its script hooks to its handler itself (the bubble's, an option's), as the player does.</summary>
        static void Tap(Component button)
        {
            GameSession.Tap(button.gameObject);
        }

        /// <summary>Taps the speech bubble (its button, which ChatWindow.Awake hooks to OnBubbleClick).</summary>
        public static void TapBubble(ChatWindow window)
        {
            Tap((Component)typeof(ChatWindow).GetField("bubbleButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window));
        }

        public static List<ChatUIOption> Options(ChatWindow window)
        {
            return window.GetComponentsInChildren<ChatUIOption>().ToList();
        }

        public static string BubbleText(ChatWindow window)
        {
            return ((pellaNo.UI.gtUIText)typeof(ChatWindow).GetField("bubbleText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window)).text;
        }

        /// <summary>Taps an option button, as the player does once its open animation has run.</summary>
        public static void Pick(GameSession game, ChatUIOption option)
        {
            game.Run(2);
            Assert.True(option.OptionButton.gameObject.activeSelf);
            Tap(option.OptionButton);
            game.Run(2);
        }
    }

    /// <summary>NPC chat: a character's speech bubble plays the chat tree written for its place, its options apply their outcomes.</summary>
    public class ChatNpc
    {
        const string Anchor = "_chat1_marker";
        const string Tree = "chat_agent_hello";

        [Fact]
        public void OpeningTheChatShowsItsFirstPageAndAnOptionSetsItsVariableAndClosesIt()
        {
            using (var game = PlaySetup.InLocation())
            {
                int exceptions = game.Exceptions;
                ChatTreeData tree = gtChatDataManager.Instance.GetChatTree(Tree);
                ChatNodeData root = tree.nodes[0];
                QuestVarChangeData change = root.options[0].onSelectOutcome.outcomeVarChanges[0];

                CharacterFactory factory = ChatSetup.Placed(game, Anchor);
                Assert.Equal(root.entityName, factory.NPCUniqueId);
                ChatWindow window = ChatSetup.Bubble(factory);
                Assert.NotNull(window);
                Assert.Equal(root.text[0], ChatSetup.BubbleText(window));

                ChatSetup.TapBubble(window);
                Assert.Same(window, game.Get<QuestManager>().ActiveChat);
                List<ChatUIOption> options = ChatSetup.Options(window);
                Assert.Equal(root.options.Select(o => o.text), options.Select(o => o.OptionText.text));

                ChatSetup.Pick(game, options[0]);
                Assert.Equal(change.variableValue, game.Get<VariableTable>().GetValue(change.variableName));
                Assert.Null(game.Get<QuestManager>().ActiveChat);
                Assert.Empty(ChatSetup.Options(window));
                // Its requirement is no longer met: the character has nothing more to say.
                Assert.Null(window.GetActiveChatNode());
                Assert.Equal(exceptions, game.Exceptions);
            }
        }

        [Fact]
        public void AnOptionWithANextChatMovesOnAndAnAnchorWithoutAChatShowsNoBubble()
        {
            using (var game = PlaySetup.InLocation())
            {
                ChatNodeData root = gtChatDataManager.Instance.GetChatTree(Tree).nodes[0];
                ChatNodeData next = root.options[1].targetNode;
                QuestVarChangeData change = next.options[0].onSelectOutcome.outcomeVarChanges[0];
                // Enough energy for the last option's cost.
                game.Get<Player>().Data.Energy = next.options[0].costs[0].costValue;

                // The home date audition's marker, while no audition runs there: no bubble, and the character is not placed.
                CharacterFactory empty = ChatSetup.Placed(game, "_chat2_marker");
                Assert.Null(ChatSetup.Bubble(empty));
                Assert.True(string.IsNullOrEmpty(empty.NPCUniqueId));

                ChatWindow window = ChatSetup.Bubble(ChatSetup.Placed(game, Anchor));
                ChatSetup.TapBubble(window);
                ChatSetup.Pick(game, ChatSetup.Options(window)[1]);
                Assert.Same(window, game.Get<QuestManager>().ActiveChat);
                Assert.Equal(next.text[0], ChatSetup.BubbleText(window));
                Assert.Equal(next.options[0].text, Assert.Single(ChatSetup.Options(window)).OptionText.text);
                Assert.Equal(0, game.Get<VariableTable>().GetValue(change.variableName));

                ChatSetup.Pick(game, ChatSetup.Options(window)[0]);
                Assert.Null(game.Get<QuestManager>().ActiveChat);
                Assert.Equal(change.variableValue, game.Get<VariableTable>().GetValue(change.variableName));
            }
        }

        [Fact]
        public void AnOptionCostingMoreEnergyThanThePlayerHasIsRefusedWithTheNotEnoughPopup()
        {
            using (var game = PlaySetup.InLocation())
            {
                ChatOptionData costly = gtChatDataManager.Instance.GetChatTree(Tree).nodes[0].options[1].targetNode.options[0];
                ChatCostItem cost = Assert.Single(costly.costs);
                var data = game.Get<Player>().Data;
                data.Energy = cost.costValue - 1;

                ChatWindow window = ChatSetup.Bubble(ChatSetup.Placed(game, Anchor));
                ChatSetup.TapBubble(window);
                ChatSetup.Pick(game, ChatSetup.Options(window)[1]);
                ChatUIOption option = Assert.Single(ChatSetup.Options(window));
                Assert.Equal(cost.costValue.ToString(), option.energyBacking.costText.text);
                ChatSetup.Pick(game, option);

                // The energy offer (the data's "get more" offer for energy), which closes the chat as every popup does.
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<CVAPopup>());
                Assert.Null(game.Get<QuestManager>().ActiveChat);
                Assert.Equal(0, game.Get<VariableTable>().GetValue("chat_agent_hello_done"));
                Assert.Equal(cost.costValue - 1, data.Energy);
            }
        }
    }

    /// <summary>Dates refused: with a stranger, a broken-up contact, or where no date is written (played dates: DateCostarJobs).</summary>
    public class ChatDates
    {
        const string Date = "project_plain_date";

        static NPC RomanticContact(GameSession game)
        {
            NPC npc = PeopleSetup.Stranger(game);
            game.Get<NPCManager>().AddNPCtoContacts(npc);
            npc.SetRelationshipType("non_professional");
            return npc;
        }

        [Fact]
        public void NoDateWithAStrangerABrokenUpContactOrWhereNoDateIsWritten()
        {
            using (var game = PlaySetup.InLocation())
            {
                var projects = game.Get<ProjectManager>();
                string scene = projects.GetProjectDefinition(Date).ProjectScenes[0].SceneName;
                NPC stranger = PeopleSetup.Stranger(game);
                projects.StartDate(scene, stranger);
                Assert.Empty(projects.ProjectInstances);

                NPC npc = RomanticContact(game);
                GameManager.Instance.HandledGameEvent("breakup", new List<object> { npc.UniqueId });
                projects.StartDate(scene, npc);
                Assert.Empty(projects.ProjectInstances);

                npc.RelationshipStatus = gtCommon.RelationshipStatus.None;
                projects.StartDate("home", npc);
                Assert.Empty(projects.ProjectInstances);
                Assert.False(projects.NPCAlreadyDate(npc.UniqueId));
            }
        }
    }

    /// <summary>The krew chat's last seen message, which the chat keeps in its save.</summary>
    public class ChatKrewRoom
    {
        [Fact]
        public void AfterARestartTheKrewRoomsReplayedMessageIsStillTheLastOneSeen()
        {
            using (var game = GroupSetup.InLocation())
            {
                GroupSetup.CreateKrew(game, "Seen Krew");
                GroupSetup.Restart(game);
                var chat = game.Get<ChatManager>();
                // A message typed on the Chat screen (the chat HUD's button) and sent with the keyboard's done key.
                GroupChat.Send(game, GroupChat.Open(game), "hello krew");
                Assert.True(GroupRun.Until(game, () => chat.Messages.Count == 1));
                Assert.Equal(0, chat.LastSeenMsgIndex);

                // At the next start the room replays it as history: the index stays at it.
                GroupSetup.Restart(game);
                chat = game.Get<ChatManager>();
                Assert.True(GroupRun.Until(game, () => chat.Messages.Count == 1));
                Assert.Equal(0, chat.LastSeenMsgIndex);
                Assert.Equal(0, game.Exceptions);
            }
        }
    }
}
