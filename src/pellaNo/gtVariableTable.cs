/*
 * Holds named integer counters locally and named strings through gtStringManager, keyed by a hash
 * of the name. Every change calls the overridable DataUpdated hook. FillInString replaces %Name%
 * tags with strings from the string manager, %@List% with a random item from ListManager and
 * %@List#n% with item n, working through tags one at a time by recursion.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;

namespace pellaNo
{
	public class gtVariableTable : gtComponent
	{
		/// <summary>
		/// Both dictionaries are created in OnAwake, so the accessors need OnAwake to have run
		/// first.
		/// </summary>
		protected Dictionary<string, int> numberValues;
		protected Dictionary<string, string> stringValues;
		protected gtStringManager stringManager;
		
		public gtVariableTable()
		{
		}
		
		// gtComponent
		protected override void OnAwake()
		{
			numberValues = new Dictionary<string, int>();
			stringValues = new Dictionary<string, string>();
			
			// Outside play mode stringManager stays null, and every string setter and getter then
			// does nothing or returns null.
			if (Application.isPlaying)
				stringManager = gtStringManager.Instance;
		}
		
		// ---------------------
		// -- Public Methods --
		// ---------------------
		
		// -- Variable Access --
		public virtual int GetValue(string key)
		{
			// A missing key reads as 0, not an error.
			if (!numberValues.ContainsKey(key))
				return 0;

			return numberValues[key];
		}
		public virtual void SetValue(string key, int value)
		{
			if (numberValues.ContainsKey(key))
				numberValues[key] = value;
			else
				numberValues.Add(key, value);
			
			DataUpdated();
		}
		/// <summary>
		/// A missing key starts from the same implicit 0 that GetValue reports, so the first
		/// increment stores 1 and the first decrement stores -1.
		/// </summary>
		public virtual void IncrementValue(string key)
		{
			if (numberValues.ContainsKey(key))
				numberValues[key]++;
			else
				numberValues.Add(key, 1);
			
			DataUpdated();
		}
		public virtual void DecrementValue(string key)
		{
			if (numberValues.ContainsKey(key))
				numberValues[key]--;
			else
				numberValues.Add(key, -1);
			
			DataUpdated();
		}
		public virtual void RemoveValue(string key)
		{
			numberValues.Remove(key);
			
			DataUpdated();
		}
		
		/// <summary>
		/// Reads go to the string manager, not to stringValues, so strings added to the manager
		/// elsewhere under the same hash are also returned.
		/// </summary>
		public virtual string GetString(string key)
		{
			if (stringManager != null && stringManager.ContainsKey(gtHelpers.Hash(key)))
				return stringManager[gtHelpers.Hash(key)];
			
			return null;
		}
		
		public virtual void SetString(string key, string value)
		{
			// stringValues keeps the plain key alongside the hashed entry in the manager; both are
			// skipped when there is no manager.
			if (stringManager != null)
			{
				if (stringValues.ContainsKey(key))
					stringValues[key] = value;
				else
					stringValues.Add(key, value);
				
				stringManager.AddString(gtHelpers.Hash(key), value);
				
				DataUpdated();
			}
		}
		
		public virtual void RemoveString(string key)
		{
			if (stringManager != null)
			{			
				stringValues.Remove(key);
				stringManager.RemoveString(gtHelpers.Hash(key));
				
				DataUpdated();
			}
		}
		
		public virtual string FillInString(string src)
		{
			return DoStringFillIn(src);
		}

		/// <summary>
		/// Empty hook called after every counter or string change, for subclasses to react to data
		/// changes.
		/// </summary>
		protected virtual void DataUpdated()
		{
		}


		private string GetString_WithNullReturn(int key)
		{
			if (stringManager == null || !stringManager.ContainsKey(key))
				return null;
			
			return stringManager[key];
		}
		
		private string DoStringFillIn(string src)
		{
			// Early out
			if (string.IsNullOrEmpty(src))
				return string.Empty;
			
			ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
			
			

			// Format: %Greeting%		Tries to retrieve value from the string manager
			// Format: %@ItemList%	Retrieves a random string from the list
			// Format: %@ItemList#2%	Retrieves the string at the given index of the list
			
			string returnString = src;
			// Example: "Hi %Name%!" gives tag 3 and tagEnd 8; valueName is the 4 characters "Name"
			// and the 6 characters "%Name%" are replaced by the looked-up string.
			int tag = returnString.IndexOf('%');
			if (tag != -1)
			{
				StringBuilder stringBuild = new StringBuilder(returnString);
				// A doubled opening '%' is collapsed to one, and the closing search starts after
				// the one that remains.
				if (tag + 1 < stringBuild.Length && stringBuild[tag + 1] == '%')
					stringBuild.Remove(tag, 1);
				
				int tagEnd = stringBuild.ToString().IndexOf('%', tag + 1);
				if (tag != -1 && tagEnd != -1)
				{
					if (tagEnd + 1 < stringBuild.Length && stringBuild[tagEnd + 1] == '%')
						stringBuild.Remove(tagEnd, 1);
					
					string valueName = null;
					string returnValue = null;
					if (stringBuild[tag + 1] == '@')
					{
						// Example: "%@Items#2%" gives tag 0, '#' at 7 and tagEnd 9, so the list
						// name is "Items" and the index text is "2".
						int colon = stringBuild.ToString().IndexOf('#', tag + 1);
						if (colon != -1 && colon < tagEnd)
						{
							valueName = stringBuild.ToString(tag + 2, colon - tag - 2);
							string stringIndex = stringBuild.ToString(colon + 1, tagEnd - colon - 1);
							// int.Parse throws when the text between '#' and the closing '%' is
							// not an integer.
							int index = int.Parse(stringIndex);
							
							if (listManager != null)
								returnValue = listManager.GetItemAtIndex(gtHelpers.Hash(valueName), index);
						}
						else
						{
							valueName = stringBuild.ToString(tag + 2, tagEnd - tag - 2);
							
							if (listManager != null)
								returnValue = listManager.GetRandomItem(gtHelpers.Hash(valueName));
						}
					}
					else
					{
						valueName = stringBuild.ToString(tag + 1, tagEnd - tag - 1);
						returnValue = GetString_WithNullReturn(gtHelpers.Hash(valueName));
					}

					if (valueName == null && returnValue == null)
						return src;
					
					if (returnValue == null)
						returnValue = string.Format(">>{0}:NULL<<", valueName);			// I know this might look weird if you end up keeping it missing, but hopefully it will nudge you to fill it in.

					// Only the first tag is replaced per pass; the recursive call handles the
					// rest, including any '%' tags inside the inserted value.
					stringBuild.Remove(tag, tagEnd - tag + 1);
					stringBuild.Insert(tag, returnValue);
					returnString = stringBuild.ToString();
					returnString = DoStringFillIn(returnString);	// Allow for nested strings.
				}
			}
			
			return returnString;
		}
	}
}
