using System;
using System.Collections.Generic;

using UnityEngine;

using pellaNo.Manager;
using pellaNo.Objects;

namespace pellaNo.UI
{
	/// <summary>
	/// Base of the windows that play a chat tree (the speech bubble over a character, and the phone
	/// call chat). It holds the node being shown, splits its text into pages and turns its options
	/// into Option entries whose callbacks go through the chat data manager.
	/// </summary>
	public class gtBaseChatWindow : MonoBehaviour
	{
		/// <summary>
		/// One choice the player can pick: the shown text, the ChatOptionData it stands for (handed
		/// to the callback as the event's UserData) and the emotion sticker to show beside it.
		/// </summary>
		public class Option
		{
			public string Text = string.Empty;
			public object CallbackData;
			public gtEventHandler.CallbackFunction Callback;
			public string emotion = string.Empty;
		}

		/// <summary>
		/// The pages of one chat node and its options, which show on the last page.
		/// </summary>
		public class Window
		{
			private List<string> pages = new List<string>();
			private int pageIndex = 0;
			private List<Option> options = new List<Option>();

			public List<Option> Options { get { return options; } }

			public Window()
			{
			}

			public Window(List<string> pages, List<Option> options)
			{
				if (pages != null)
				{
					this.pages.AddRange(pages);
				}
				if (options != null)
				{
					this.options.AddRange(options);
				}
			}

			public string GetCurrentPage()
			{
				if (pageIndex < 0 || pageIndex >= pages.Count)
				{
					return string.Empty;
				}
				return pages[pageIndex];
			}

			/// <summary>
			/// A node without text has a single empty page, so it is on its last page at once.
			/// </summary>
			public bool OnLastPage()
			{
				return pageIndex >= pages.Count - 1;
			}

			/// <summary>
			/// Moves to the next page and returns its text; stays on the last page.
			/// </summary>
			public string NextPage()
			{
				if (!OnLastPage())
				{
					pageIndex++;
				}
				return GetCurrentPage();
			}
		}

		/// <summary>
		/// The canvas this window opens and closes.
		/// </summary>
		protected gtCanvas canvas;

		private ChatNodeData activeChatNode;
		private Window currentWindow = new Window();

		/// <summary>
		/// Raised once when the window closes; the handlers are dropped after they ran.
		/// </summary>
		public event Action OnWindowClosed;

		public gtCanvas ChatWindowCanvas
		{
			get
			{
				if (canvas == null)
				{
					canvas = GetComponent<gtCanvas>();
				}
				return canvas;
			}
		}

		public ChatNodeData ActiveChatNode
		{
			get { return activeChatNode; }
			set { activeChatNode = value; }
		}

		public Window CurrentWindow { get { return currentWindow; } }

		/// <summary>
		/// Shows chatNode: its text entries become the pages (a list name is replaced with a random
		/// item of that list, and % tags are filled from the variable table), its options the
		/// choices.
		/// </summary>
		public virtual void RefreshUI(ChatNodeData chatNode)
		{
			activeChatNode = chatNode;
			if (chatNode == null)
			{
				currentWindow = new Window();
				return;
			}

			List<string> pages = new List<string>();
			for (int i = 0; i < chatNode.text.Count; i++)
			{
				pages.Add(ResolveText(chatNode.text[i]));
			}

			List<Option> options = new List<Option>();
			for (int i = 0; i < chatNode.options.Count; i++)
			{
				ChatOptionData optionData = chatNode.options[i];
				if (optionData == null)
				{
					continue;
				}
				if (optionData.ownerNode == null)
				{
					optionData.ownerNode = chatNode;
				}

				Option option = new Option();
				option.Text = ResolveText(optionData.text);
				option.CallbackData = optionData;
				option.Callback = GetOptionCallBack(chatNode, i);
				option.emotion = GetOptionEmotion(optionData);
				options.Add(option);
			}

			currentWindow = new Window(pages, options);
		}

		/// <summary>
		/// The callback an option runs when picked; windows redirect special options here.
		/// </summary>
		protected virtual gtEventHandler.CallbackFunction GetOptionCallBack(ChatNodeData workingNode, int optionIndex)
		{
			return ChatOptionSelected;
		}

		/// <summary>
		/// Pays the option's costs through the chat data manager and moves to the next node; the
		/// end of the tree calls LastChatOptionSelected, a cost that can't be paid
		/// CannotAffordOption.
		/// </summary>
		public virtual void ChatOptionSelected(gtEvent e)
		{
			ChatOptionData optionData = e != null ? e.UserData as ChatOptionData : null;
			if (optionData == null)
			{
				gtLogger.LogError("chat", "A chat option was selected without its option data.");
				return;
			}

			ChatNodeData nextNode = null;
			bool okToContinue = gtSingleton<gtChatDataManager>.Instance.ChatOptionSelected(optionData, out nextNode);
			if (!okToContinue)
			{
				CannotAffordOption(optionData);
				return;
			}

			if (nextNode == null)
			{
				LastChatOptionSelected();
			}
			else
			{
				RefreshUI(nextNode);
			}
		}

		/// <summary>
		/// Called when the picked option ended the chat tree.
		/// </summary>
		public virtual void LastChatOptionSelected()
		{
		}

		/// <summary>
		/// Called when the player can't pay a cost of the picked option.
		/// </summary>
		public virtual void CannotAffordOption(ChatOptionData optionData)
		{
			gtLogger.Log("chat", "Cannot afford chat option {0}", optionData != null ? optionData.text : string.Empty);
		}

		protected void RaiseWindowClosed()
		{
			Action handlers = OnWindowClosed;
			OnWindowClosed = null;
			if (handlers != null)
			{
				handlers();
			}
		}

		protected virtual void OnDestroy()
		{
			OnWindowClosed = null;
		}

		/// <summary>
		/// A text entry may name a list ("list:category"); that list's random item is shown, else
		/// the text itself. Then % tags are filled in.
		/// </summary>
		protected static string ResolveText(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}

			string result = text;
			gtGameManager gameManager = gtGameManager.Instance;
			if (gameManager != null)
			{
				gtListManager listManager = gameManager.GetGtComponent<gtListManager>();
				if (listManager != null)
				{
					string listItem = listManager.GetRandomItem(gtHelpers.Hash(text));
					if (!string.IsNullOrEmpty(listItem))
					{
						result = listItem;
					}
				}

				gtVariableTable varTable = gameManager.GetGtComponent<gtVariableTable>();
				if (varTable != null)
				{
					result = varTable.FillInString(result);
				}
			}

			return result;
		}

		/// <summary>
		/// The emotion of an option is the parameter of its "EMO" outcome event (the chat data
		/// manager leaves those events to the window).
		/// </summary>
		private static string GetOptionEmotion(ChatOptionData optionData)
		{
			if (optionData.onSelectOutcome == null || optionData.onSelectOutcome.outcomeEvents == null)
			{
				return string.Empty;
			}

			for (int i = 0; i < optionData.onSelectOutcome.outcomeEvents.Count; i++)
			{
				QuestEventData eventData = optionData.onSelectOutcome.outcomeEvents[i];
				if (eventData != null && eventData.eventType == "EMO" && eventData.eventParams != null && eventData.eventParams.Count > 0)
				{
					return eventData.eventParams[0];
				}
			}
			return string.Empty;
		}
	}
}
