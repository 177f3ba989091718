using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// The Android back key: screens and popups put their objects on a stack when they open and take
/// them off when they close. A back key press calls the AndroidClose of the top object that is
/// active; it stays on the stack until it closes (a promo screen that shows its next promo stays).
/// </summary>
public class BackKeyManager : MonoBehaviour
{
	private static BackKeyManager instance;

	private readonly List<GameObject> stack = new List<GameObject>();

	/// <summary>
	/// Set while a level-up popup serves as a customization buy confirmation, where back means
	/// cancel.
	/// </summary>
	public bool CustomizationPopup { get; set; }

	/// <summary>
	/// The one manager, made on first use on an object of its own that survives scene changes.
	/// </summary>
	public static BackKeyManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<BackKeyManager>();
				if (instance == null)
				{
					GameObject obj = new GameObject("BackKeyManager");
					DontDestroyOnLoad(obj);
					instance = obj.AddComponent<BackKeyManager>();
				}
			}
			return instance;
		}
	}

	/// <summary>
	/// Puts the object on top; an object already on the stack moves to the top.
	/// </summary>
	public void AddToStack(GameObject obj)
	{
		if (obj == null)
		{
			return;
		}
		stack.Remove(obj);
		stack.Add(obj);
	}

	public void removeFromStack(GameObject obj)
	{
		if (obj == null)
		{
			RemoveDestroyed();
			return;
		}
		stack.Remove(obj);
	}

	/// <summary>
	/// Handles a back key press: the top active object leaves the stack and is asked to close.
	/// Returns false when nothing was there to close.
	/// </summary>
	public bool OnBackKey()
	{
		RemoveDestroyed();
		for (int i = stack.Count - 1; i >= 0; --i)
		{
			GameObject top = stack[i];
			if (!top.activeInHierarchy)
			{
				continue;
			}
			top.SendMessage("AndroidClose", null, SendMessageOptions.DontRequireReceiver);
			return true;
		}
		return false;
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnBackKey();
		}
	}

	private void RemoveDestroyed()
	{
		stack.RemoveAll(obj => obj == null);
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
