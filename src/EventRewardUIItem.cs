/*
 * Sets the serialized image's sprite to a reward item's icon.
 */
using pellaNo.UI;
using UnityEngine;

public class EventRewardUIItem : MonoBehaviour 
{
	[SerializeField] private gtImage image;

	public void SetImage(Sprite itemSprite)
	{
		image.sprite = itemSprite;
	}
}
