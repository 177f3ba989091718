/*
 * A developer console panel that echoes typed input, runs it through the command interpreter and
 * prints the result. Output text is built newest-first and capped in length, while a separate list
 * keeps up to 200 tagged log lines in debug builds that DumpLogCommand can reprint. SetActive
 * toggles visibility of the panel and all its children and focuses the input when shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using pellaNo.UI;


namespace pellaNo.torveLio
{
public class gtDeveloperConsoleObject : MonoBehaviour
{
	//--------------------------------------------------------------------------
	// Public
	//--------------------------------------------------------------------------

	#region Public
	public enum MessageType
	{
		None,
		Warning,
		Error
	}

	public bool IsActive
	{
		get { return isActive; }
	}

	//--------------------------------------------------------------------------
	// Monobehaviour 
	//--------------------------------------------------------------------------

	public virtual void Awake()
	{
		// Created before anything logs; AddLog relies on it being non-null.
		logs = new List<string>(MaxStoredLogs);

		if (inputField != null)
		{
			inputField.onEndEdit.AddListener(OnSubmit);
		}

		// Clear runs before SetVisibility so the help text is in place, and the panel then starts
		// hidden.
		Clear();
		SetVisibility();
	}

	public virtual void Start()
	{
	}

	public virtual void Update()
	{
	}

	public void LogError(string msg)
	{
		AddText("<color=#ff0000ff><b>ERROR:</b></color> " + msg);
		AddLog(msg, MessageType.Error);
	}

	public void LogWarning(string msg)
	{
		AddText("<color=#ffff00ff><b>WARNING:</b></color> " + msg);
		AddLog(msg, MessageType.Warning);
	}

	public void Log(string msg)
	{
		AddText(msg);
		AddLog(msg);
	}

	public void AddLog(string text, MessageType msgType = MessageType.None)
	{
		if (gtApplication.IsDebugBuild())
		{
			switch (msgType)
			{
				case MessageType.Error:
					text = "<color=#ff0000ff><b>ERROR:</b></color> " + text;
					break;
				case MessageType.Warning:
					text = "<color=#ffff00ff><b>WARNING:</b></color> " + text;
					break;
			}

			// Logs are kept newest-first: when 200 are stored the oldest, at the end, is removed
			// before the new one goes in front.
			if (logs.Count < 1)
			{
				logs.Add(text);
			}
			else
			{
				if (logs.Count == MaxStoredLogs)
				{
					logs.RemoveAt(MaxStoredLogs - 1);
				}

				logs.Insert(0, text);
			}
		}
	}
	#endregion Public

	//--------------------------------------------------------------------------
	// Public command methods
	//--------------------------------------------------------------------------

	#region Commands

	public void SetActive()
	{
		isActive = !isActive;
		SetVisibility();
	}

	public void ClearCommands()
	{
		Clear();
	}

	public void DumpLogCommand()
	{
		Clear(false);
		// Walks oldest to newest; since AddText prepends, the newest log ends up at the top.
		for(int i = logs.Count - 1; i >= 0; i--)
		{
			AddText(logs[i]);
		}
	}

	public void LogToConsole(string log)
	{
		AddText(log);
	}

	public virtual void OnSubmit(string inputText)
	{
		AddText("<b><<</b> " + inputText);
		string result = gtCommandInterpreter.Instance.ProcessCommand(inputText);
		inputField.text = string.Empty;
		AddText("<b>>></b> "+ result);
		// Resets the scroll to the top, where AddText places the newest lines.
		outputText.AnchoredPosition = new Vector2(outputText.AnchoredPosition.x, 0);
	}
	#endregion Commands

	//--------------------------------------------------------------------------
	// Private
	//--------------------------------------------------------------------------

	#region Private

	protected virtual void SetVisibility()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(isActive);
		}
		gameObject.SetActive(isActive);

		if (inputField != null && isActive)
		{
			inputField.Select();
		}
	}

	protected virtual void AddText(string str)
	{
		if (outputText == null)
		{
			return;
		}

		// New text goes above the existing output.
		str = str + '\n' + outputText.text;

		// Cuts to 16000 characters, then drops everything from the last newline so no partial line
		// remains.
		if (str.Length > MaxCharacters)
		{
			str = str.Remove(MaxCharacters);
			str = str.Remove(str.LastIndexOf('\n'));
		}

		outputText.SetText(str);
		Vector2 sizeDelta = outputText.rectTransform.sizeDelta;
		// Grows the text rect to the text's preferred height so the scroll area fits all of it.
		sizeDelta.y = outputText.preferredHeight;
		outputText.rectTransform.sizeDelta = sizeDelta;

	}

	protected virtual void Clear(bool showHelpText = true)
	{
		// Resets the height to zero before adding help text, so AddText sizes it from empty.
		if (outputText != null && outputText.text != null)
		{
			outputText.SetText(string.Empty);
			Vector2 sizeDelta = outputText.rectTransform.sizeDelta;
			sizeDelta.y = 0;
			outputText.rectTransform.sizeDelta = sizeDelta;

			if (showHelpText)
			{
				AddText("<color=#00ff00ff><b>---------\nType 'help' for the list of commands\n---------\n</b></color>");
			}
		}
	}

	bool isActive = false;
	List<string> logs;
	const int MaxStoredLogs = 200;
	const int MaxCharacters =	16000;

	#endregion

	#region Names_to_hook_up_via_Inspector
	public	InputField		inputField;
	public	gtUIText		outputText;
	#endregion
}
}
