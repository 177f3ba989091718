/*
 * A debug panel that shows a texture atlas's main material texture in a RawImage, picked either by
 * a name passed to SetActive or by text typed into the input field. SetActive flips visibility,
 * which SetVisibility applies to every child and to the object itself. Both paths look the atlas
 * up through the atlas manager, size the image to the texture and recentre it. Pressing the close
 * button calls an overridable hook that is empty here.
 */
using UnityEngine;
using UnityEngine.UI;

using pellaNo.Manager;
using pellaNo.Rendering;
using pellaNo.UI;

namespace pellaNo.torveLio
{
public class gtAtlasViewer : MonoBehaviour
{
	//--------------------------------------------------------------------------
	// Public
	//--------------------------------------------------------------------------

	#region Public
	public bool IsActive
	{
		get { return isActive; }
	}
	#endregion


	//--------------------------------------------------------------------------
	// monobehaviour
	//--------------------------------------------------------------------------

	#region Monobehaviour

	public virtual void Awake()
	{
		if (InputField != null)
		{
			InputField.onEndEdit.AddListener(OnSubmit);
		}

		if (CloseButton != null)
		{
			CloseButton.OnPress += OnClose;
		}

		// Applies the starting state, so the panel begins hidden.
		SetVisibility();

	}
	#endregion
	//--------------------------------------------------------------------------
	// Public
	//--------------------------------------------------------------------------

	#region Public
	public	RawImage	ViewedTexture;
	public	InputField	InputField;
	public	gtButton	CloseButton;
	#endregion	

	//--------------------------------------------------------------------------
	// Public
	//--------------------------------------------------------------------------

	#region Public

	public void SetActive(string atlasName = null)
	{
		// Each call toggles, so the same call both opens and closes the panel; the atlas lookup
		// below runs either way when a name is given.
		isActive = !isActive;
		SetVisibility();
		if (!string.IsNullOrEmpty(atlasName))
		{
			// Uses the lowercase lookup, while typed input in OnSubmit goes through the exact-name
			// lookup.
			gtTextureAtlas atlas = gtAtlasManager.GetAtlasByNameLowerCase(atlasName);
			if (atlas == null)
			{
				ViewedTexture.texture = null;
			}
			else
			{
				ViewedTexture.texture = atlas.AtlasMaterial.mainTexture;
				ViewedTexture.SetNativeSize();
				// Multiplies rather than sets the scale, so each load compounds: after two loads
				// the image is at 1.44 of native size.
				ViewedTexture.transform.localScale *= 1.2f;
			}
			ViewedTexture.rectTransform.localPosition = new Vector3(0, 0, 0);

			// Only cleared when a name was given; a toggle with no name leaves the field as it
			// was.
			InputField.text = string.Empty;
		}
	}
	#endregion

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
	}


	protected virtual void OnSubmit(string inputText)
	{
		gtTextureAtlas atlas = gtAtlasManager.GetAtlasByName(inputText);
		if (atlas == null)
		{
			ViewedTexture.texture = null;
		}
		else
		{
			ViewedTexture.texture = atlas.AtlasMaterial.mainTexture;
			ViewedTexture.SetNativeSize();
			ViewedTexture.transform.localScale *= 1.2f;
		}
		ViewedTexture.rectTransform.localPosition = new Vector3(0, 0, 0);

	}

	protected virtual void OnClose()
	{
	}

	protected bool isActive = false;

	#endregion
}
}
