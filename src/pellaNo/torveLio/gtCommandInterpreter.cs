/*
 * A lazily created singleton that stores debug commands by lowercase name, groups them by category
 * and runs them from text input. AddCommand registers each command in both the command table and
 * its category; AddCommandAlias adds extra names. RunCommand splits input into a name and
 * arguments, with double quotes grouping words, finds the command by name or alias and returns the
 * callback's string. Commands from the server are forwarded to the developer console object found
 * in a loaded scene, which passes them back here.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using UnityEngine;

namespace pellaNo.torveLio
{
public class gtCommandInterpreter
{
	public gtCommandInterpreter()
	{
		commands = new OrderedDictionary();
		categories = new OrderedDictionary();
	}

	private static gtCommandInterpreter instance = null;

	public static gtCommandInterpreter Instance
	{
		get
		{
			// lazy load
			if( instance == null )
			{
				instance = new gtCommandInterpreter();
			}
			
			return instance;
		}
	}

	public delegate string DebugCommandCallback(string commandName, string[] args);

	/// <summary>
	/// Maps command name to DebugCommand, in the order added.
	/// </summary>
	private OrderedDictionary commands;
	/// <summary>
	/// Maps category name to an OrderedDictionary of command name to DebugCommand.
	/// </summary>
	private OrderedDictionary categories;

	public static void ProcessServerCommand(Dictionary<string,System.Object> msgData)
	{
		// FindObjectsOfTypeAll also returns objects that are not in a scene, such as prefab
		// assets; the scene check keeps only a console placed in a loaded scene.
		gtDeveloperConsoleObject gtObject = Resources.FindObjectsOfTypeAll<gtDeveloperConsoleObject>().FirstOrDefault(o => o.gameObject.scene.IsValid());
		if(gtObject == null)
		{
			gtLogger.LogError("server", "Dev console not found, could not process command from server.");
			return;
		}

		IEnumerable msgCommands = msgData["commands"] as IEnumerable;
		// Each command goes through the console's OnSubmit, so it is echoed and its result printed
		// as if it had been typed.
		foreach(string command in msgCommands)
		{
			gtObject.OnSubmit(command);
		}
	}

	public void AddCommand(string commandName, string category, string description, DebugCommandCallback callback)
	{
		DebugCommand command = new DebugCommand();
		// Names and categories are stored lowercase, matching the lowercasing of typed input in
		// RunCommand.
		command.Name = commandName.ToLower();
		command.Category = category.ToLower();
		command.Description = description;
		command.Callback = callback;
		command.Aliases = new List<string>();

		if( !commands.Contains(command.Name) )
		{
			commands.Add(command.Name, command);
		}
		else
		{
			gtLogger.LogWarning("debug", "Tried to add command {0} to command list more than once, DONT DO THAT!", command.Name);
		}
		// Runs even for a duplicate name, but AddCommandToCategory skips names already present, so
		// the first registration stays.
		AddCommandToCategory(command.Category, command);
	}

	public void AddCommandAlias(string commandName, string commandAlias)
	{
		// The name is looked up as given, so it must already be lowercase to match; aliases are
		// stored as given and compared against lowercased input, so only lowercase aliases can be
		// typed.
		if( !commands.Contains(commandName) )
		{
			gtLogger.LogError("debug", "Trying to add a command alias to non-existent command '{0}'", commandName);
			return;
		}

		DebugCommand c = (DebugCommand)commands[commandName];
		if( c.Aliases.Contains(commandAlias) )
		{
			gtLogger.LogWarning("debug", "Trying to add a command alias '{0}' => '{1}' that already exists", commandName, commandAlias);
			return;
		}

		c.Aliases.Add(commandAlias);
	}

	public string ListCommands(string category)
	{
		if( Instance == null || !gtApplication.IsDebugBuild() )
		{
			return "no commands";
		}

		// verify that the category is valid
		if(!string.IsNullOrEmpty(category) && !categories.Contains(category))
		{
			return "no commands with the specified category";
		}

		string output = string.Empty;
		// With no category the outer loop walks categories, whose values are dictionaries, taking
		// the nested branch; with a category it walks that category's commands, taking the else
		// branch.
		OrderedDictionary commandDictionary = string.IsNullOrEmpty(category) ? categories : (OrderedDictionary)categories[category];
		foreach(DictionaryEntry entry in commandDictionary)
		{
			if(entry.Value.GetType() == typeof(OrderedDictionary))
			{
				OrderedDictionary subDictionary = (OrderedDictionary)entry.Value;
				output += string.Format("\t{0}\n", entry.Key);
				foreach(DictionaryEntry subEntry in subDictionary)
				{
					DebugCommand command = (DebugCommand)subEntry.Value;
					output += string.Format("\t\t<color=#00ff00ff>{0}</color> - {1}\n", command.Name, command.Description);
					foreach(string alias in command.Aliases)
					{
						output += string.Format("\t\t<color=#ffe800ff><b> {0}</b></color>\n", alias);
					}
				}
			}
			else
			{
				DebugCommand command = (DebugCommand)entry.Value;
				output += string.Format("\t<color=#00ff00ff>{0}</color> - {1}\n", command.Name, command.Description);
				foreach(string alias in command.Aliases)
				{
					output += string.Format("\t<color=#ffe800ff><b> {0}</b></color>\n", alias);
				}
			}
		}

		return output;
	}

	public string ListCategories()
	{
		string output = string.Empty;
		foreach(DictionaryEntry entry in categories)
		{
			output += string.Format("\t<color=#00ff00ff>{0}</color>\n", entry.Key);
		}

		return output;
	}

	public string ProcessCommand(string input)
	{
		return RunCommand(input);
	}

	private string RunCommand(string input)
	{
		if(string.IsNullOrEmpty(input))
		{
			return "Command not found";
		}

		// Splitting on quotes puts quoted text at odd indices, kept whole, and the rest at even
		// indices, split on spaces; give "big sword" 3 becomes give, big sword and 3.
		List<string> debugArgs = input.Split('"')
									.Select((element,index) => index % 2 == 0 ? element.Split(new[] {' '}, System.StringSplitOptions.RemoveEmptyEntries) : new string[] {element})
									.SelectMany(element => element).ToList();

		// Zero when the input holds only spaces, which falls through to the final message.
		if(debugArgs.Count > 0)
		{
			string commandName = debugArgs[0].ToLower();
			debugArgs.RemoveAt(0);
			string[] args = debugArgs.ToArray();

			// run the command
			DebugCommand command = GetCommandFromName(commandName);
			if( command == null )
			{
				return "Command not found";
			}
			
			if( command.Callback != null )
			{
				// The callback gets the lowercased name as typed, which may be an alias rather
				// than the registered name.
				return command.Callback(commandName, args);
			}
		}
	
		return "Callback missing";
	}

	/// <summary>
	/// Exact name first, then a scan of aliases in registration order where the first match wins.
	/// </summary>
	private DebugCommand GetCommandFromName(string name)
	{
		// first try to get the command directly
		if( commands.Contains(name) )
		{
			return (DebugCommand)commands[name];
		}

		// if we can't find the command by name, try to find it by alias
		foreach(DictionaryEntry entry in commands)
		{
			DebugCommand c = (DebugCommand)entry.Value;
			if( c.Aliases.Contains(name) )
			{
				return c;
			}
		}

		return null;
	}

	private void AddCommandToCategory(string category, DebugCommand command)
	{
		if(!categories.Contains(category))
		{
			// Creates a category's inner dictionary the first time any command names it.
			categories[category] = new OrderedDictionary();
		}

		OrderedDictionary commandDictionary = (OrderedDictionary)categories[category];
		if(!commandDictionary.Contains(command.Name))
		{
			commandDictionary.Add(command.Name, command);
		}
	}

	private class DebugCommand
	{
		public string Name;
		public List<string> Aliases;
		public string Category;
		public string Description;
		public DebugCommandCallback Callback;
	}
}
}
