/*
 * A clickable marker that, when clicked, lifts its canvas above other markers, shows its border
 * and announces itself through one static event shared by every instance. SetActive(false) hides
 * the border and drops the canvas back to sorting order 30000, one below the 30001 a clicked
 * marker takes, so the clicked marker draws on top.
 */
using UnityEngine;
using UnityEngine.UI;

using pellaNo.UI;

public class gtMarkerDebugDisplay : MonoBehaviour
{
	//--------------------------------------------------------------------------
	// Public
	//--------------------------------------------------------------------------

	#region Public
	public delegate void MarkerSelectedCallback(gtMarkerDebugDisplay markerDisplay);

	/// <summary>
	/// Starts with an empty delegate, so raising the event with no subscribers does not throw.
	/// </summary>
	public static event MarkerSelectedCallback OnMarkerSelected = delegate{};

	public void SetActive(bool active)
	{
		if(border != null)
		{
			border.SetActive(active);
		}

		if(!active && canvas != null)
		{
			canvas.sortingOrder = 30000;
		}
	}

	public void OnClick()
	{
		if(canvas != null)
		{
			canvas.sortingOrder = 30001;
		}

		// Called before the event is raised, so listeners see this marker already shown; a
		// listener can deactivate other markers through SetActive(false).
		SetActive(true);
		OnMarkerSelected( this );
	}

	public string Text
	{
		get { return textComponent.text; }
		set { textComponent.text = value; }
	}
	#endregion

	//--------------------------------------------------------------------------
	// Private
	//--------------------------------------------------------------------------

	#region Private
	[SerializeField]
	private gtUIText	textComponent;
	[SerializeField]
	private GameObject	border;
	[SerializeField]
	private Canvas		canvas;
	#endregion
}
