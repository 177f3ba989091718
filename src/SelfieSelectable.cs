/*
 * Tracks selection through the selected border's active state. Setting IsSelected shows or hides
 * the border and the delete button together, and raises OnSelectedStateChanged only when the value
 * actually changes. Disabling the object deselects it.
 */
using UnityEngine;

public class SelfieSelectable : MonoBehaviour
{
	public delegate void SelectableDelegate(bool isSelected);
	public event SelectableDelegate OnSelectedStateChanged;

	public bool IsSelected
	{
		set
		{
            var oldValue = selectedBorder.activeSelf;
            selectedBorder.SetActive(value);
            deleteButton.SetActive(value);
		    if (OnSelectedStateChanged != null && oldValue != value)
		    {
                OnSelectedStateChanged(value);
		    }
		}
	}

    [SerializeField]
	protected GameObject selectedBorder;
	[SerializeField]
	protected GameObject deleteButton;

    #region Unity Lifecycle
    private void OnDisable()
    {
        IsSelected = false;
    }

    #endregion
}
