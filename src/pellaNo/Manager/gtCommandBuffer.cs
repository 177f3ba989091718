using System;
using System.Collections.Generic;

namespace pellaNo.Manager
{
	/// <summary>
	/// One command of a command list: its name and the block of commands it opens (run right after it).
	/// JSON forms: "name ..." (a string: its first word is the name), or {"name": "...", "commands": [...]}.
	/// </summary>
	public class gtCommand
	{
		private readonly string name;
		private readonly List<gtCommand> children = new List<gtCommand>();

		public gtCommand(string name)
		{
			this.name = name ?? string.Empty;
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>The block this command opens; empty for most commands.</summary>
		public List<gtCommand> Children
		{
			get { return children; }
		}

		/// <summary>
		/// Reads a command from its JSON form; null when it has no name.
		/// </summary>
		public static gtCommand FromJson(object entry)
		{
			string line = entry as string;
			if (line != null)
			{
				string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				return parts.Length > 0 ? new gtCommand(parts[0]) : null;
			}

			Dictionary<string, object> dict = entry as Dictionary<string, object>;
			if (dict == null)
			{
				return null;
			}
			object nameValue;
			if (!dict.TryGetValue("name", out nameValue) || nameValue == null || string.IsNullOrEmpty(Convert.ToString(nameValue)))
			{
				return null;
			}
			gtCommand result = new gtCommand(Convert.ToString(nameValue));
			object commands;
			if (dict.TryGetValue("commands", out commands) && commands is List<object>)
			{
				foreach (object child in (List<object>)commands)
				{
					gtCommand childCommand = FromJson(child);
					if (childCommand != null)
					{
						result.children.Add(childCommand);
					}
				}
			}
			return result;
		}
	}

	/// <summary>
	/// A command list being run: the active command, moving on, and blocks. Moving on from a command that opens a
	/// block jumps into it; the "end" command (or running out of the block) leaves the jump and goes on after the
	/// block; "return" leaves every jump, ending the list.
	/// </summary>
	public class gtCommandBuffer
	{
		public const string CommandNameEnd = "end";
		public const string CommandNameReturn = "return";

		private class Frame
		{
			public List<gtCommand> commands;
			public int index;

			public Frame(List<gtCommand> commands)
			{
				this.commands = commands;
			}
		}

		private readonly List<Frame> frames = new List<Frame>();

		public void Clear()
		{
			frames.Clear();
		}

		/// <summary>
		/// Reads the commands of a command list (the parsed JSON array).
		/// </summary>
		public gtErrorCode Init(List<object> commandData)
		{
			Clear();
			if (commandData == null)
			{
				return gtErrorCode.BadData;
			}
			List<gtCommand> commands = new List<gtCommand>();
			for (int i = 0; i < commandData.Count; i++)
			{
				gtCommand command = gtCommand.FromJson(commandData[i]);
				if (command == null)
				{
					gtLogger.LogError("managers", "Command {0} of the command list has no name.", i);
					return gtErrorCode.BadData;
				}
				commands.Add(command);
			}
			frames.Add(new Frame(commands));
			return gtErrorCode.Success;
		}

		/// <summary>
		/// The command to run now; null when the list has ended.
		/// </summary>
		public gtCommand GetActiveCommand()
		{
			while (frames.Count > 0)
			{
				Frame top = frames[frames.Count - 1];
				if (top.index < top.commands.Count)
				{
					return top.commands[top.index];
				}
				// Running out of a block leaves its jump.
				frames.RemoveAt(frames.Count - 1);
			}
			return null;
		}

		/// <summary>
		/// Moves past the active command, into its block when it opens one.
		/// </summary>
		public void MoveToNextCommand()
		{
			gtCommand active = GetActiveCommand();
			if (active == null)
			{
				return;
			}
			frames[frames.Count - 1].index++;
			if (active.Children.Count > 0)
			{
				frames.Add(new Frame(active.Children));
			}
		}

		/// <summary>
		/// Leaves the innermost jump, going on after its block; in the list itself this ends the list.
		/// </summary>
		public void LeaveJump()
		{
			if (frames.Count > 0)
			{
				frames.RemoveAt(frames.Count - 1);
			}
		}
	}
}
