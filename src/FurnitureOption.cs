/*
 * Sets up one furniture option button and, once set up, passes its furniture definition to the
 * stored callback when clicked; Cancel buttons carry a null definition.
 */
using pellaNo.Objects;
using pellaNo.UI;
using UnityEngine;

public class FurnitureOption : gtBehaviour
{
	#region Events

	public delegate void ClickedCallback(FurnitureDef furnitureDef);

	#endregion

	#region Private Serialized Variables

	[SerializeField]
	private gtUIText optionText;
	
	[SerializeField]
	private GameObject cashContainer;
	
	[SerializeField]
	private gtUIText cashText;
	
	[SerializeField]
	private GameObject starsContainer;
	
	[SerializeField]
	private gtUIText starsText;

	[SerializeField]
	private GameObject energyContainer;

	#endregion

	#region Private Variables

	private FurnitureDef furnitureDef;
	private ClickedCallback clickedCallback;

	private bool initialized;

	#endregion

	/// <summary>
	/// All three cost containers start hidden. Only Buy on an unpurchased item shows cash or stars,
	/// each only when that cost is above zero. Normal and Buy read furnitureDef, so only Cancel may
	/// pass null.
	/// </summary>
	public void Setup( FurnitureDef furnitureDef, ClickedCallback clickedCallback, FurnitureButtonType buttonType )
	{
		this.furnitureDef = furnitureDef;
		this.clickedCallback = clickedCallback;

		energyContainer.gameObject.SetActive(false);
		cashContainer.gameObject.SetActive(false);
		starsContainer.gameObject.SetActive(false);

		switch (buttonType)
		{
			case FurnitureButtonType.Normal:
				optionText.SetText(furnitureDef.Name);
				break;
			case FurnitureButtonType.Cancel:
				optionText.SetText("Cancel");
				break;
			case FurnitureButtonType.Buy:
				var furnitureManager = GameManager.Instance.GetGtComponent<FurnitureManager>();
				bool isPurchased = furnitureManager.IsFurniturePurchased( furnitureDef.Id );
				optionText.SetText(isPurchased ? "place" : "buy");
				cashContainer.gameObject.SetActive(!isPurchased && furnitureDef.SoftCost > 0);
				starsContainer.gameObject.SetActive(!isPurchased && furnitureDef.HardCost > 0);
				cashText.SetText(furnitureDef.SoftCost.ToString());
				starsText.SetText(furnitureDef.HardCost.ToString());
				break;
			default:
				break;
		}

		initialized = true;
	}

	public void OnClick()
	{
		// Clicks that arrive before Setup are dropped, so clickedCallback is not invoked before
		// Setup has run.
		if (!initialized)
		{
			return;
		}

		clickedCallback.Invoke(furnitureDef);
	}

	#region Enumerations

	/// <summary>
	/// Normal lists a definition, Cancel backs out, and Buy shows "buy" or "place" with costs.
	/// </summary>
	public enum FurnitureButtonType
	{
		Normal,
		Cancel,
		Buy
	}

	#endregion
}
