/*
 * Plain data classes for chat trees: a tree holds nodes, and each node holds its text lines,
 * options and requirements. Each option points to the node it leads to both by index and by
 * reference, and carries its costs, rewards and select outcome. ActiveChatTree carries a node plus
 * ints in place of its strings. The classes hold no logic, so filling and linking them is left to
 * the code that reads the data.
 */
using UnityEngine;
using System.Collections.Generic;

namespace pellaNo.Manager
{
	public class ChatCostItem
	{
		public string costName = string.Empty;
		public int costValue;
	}
	
	public class ChatRequirementItem
	{
		public string requirementName = string.Empty;
		/// <summary>
		/// Unlike the lists elsewhere in these classes, ranges starts null, so readers must check
		/// it before use.
		/// </summary>
		public List<int> ranges;
	}
	
	public class ChatOptionData
	{
		public string text = string.Empty;
	
		/// <summary>
		/// targetNodeIndex and the targetNode and ownerNode references are separate fields; the
		/// references start null and none of these classes set them.
		/// </summary>
		public int targetNodeIndex;
		public ChatNodeData targetNode = null;
		public ChatNodeData ownerNode = null;
		
		public List<ChatCostItem> costs = new List<ChatCostItem>();
		public List<ChatCostItem> rewards = new List<ChatCostItem>();
		
		public uint time = 0;
		
		public QuestOutcome onSelectOutcome = new QuestOutcome();
		
		public string UserData = string.Empty;
		
		public string style = string.Empty;
	}

	public class ChatNodeData {

		public string chatTreeName = string.Empty;
		public int referenceId;
		
		public List<string> text = new List<string>();
		public List<ChatOptionData> options = new List<ChatOptionData>();
		public List<ChatRequirementItem> requirements = new List<ChatRequirementItem>();
		
		public bool isCall = false;
		public bool autoOpen = false;
		public int priority = 0;
		
		public string type;
		public string style;
		public string startSoundId;
		
		public string anchorName = string.Empty;
		public string locationName = string.Empty;
		public string entityName = string.Empty;

		public string specialSticker = string.Empty;
	}

	public class ChatTreeData
	{
		public string name = string.Empty;
		public List<ChatNodeData> nodes = new List<ChatNodeData>();
	}
	
	/// <summary>
	/// Class for returning the active chat trees from the chat manager.
	/// Contains the ChatNodeData for navigation as well as encoded priority, string indexes to save memory.
	/// </summary>
	public class ActiveChatTree
	{
		public ChatNodeData baseChatNode;
		public int chatTreeName;
		public int firstNodeIndex; 
		public int uniqueId;
		public int anchorName;
		public int locationName;
		public int entityName;
		public int genreId;
		public int lastIndex;
	}
}
