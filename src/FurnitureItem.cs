using UnityEngine;
using System.Collections.Generic;
using pellaNo.Rendering;
using pellaNo.GameSystems;
using FyberPlugin;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A placed furniture object that opens its def choices when clicked in the scene.
/// </summary>
public class FurnitureItem : FurnitureClickable
{
	private FurnitureDef furnitureDef;
    private bool clickable;
	
	public FurnitureDef FurnitureDef
	{
		get { return furnitureDef; }
		set { furnitureDef = value; }
	}

	private void Start()
	{
		//Setup Collider for canvas click listener
		gtFlashScene fs = GetComponent<gtFlashScene>();

		//If flashscene has canvas on it, raycast using canvas raycaster
		if (fs.UICanvas && !fs.UICanvas.GetComponent<GraphicRaycaster>())
		{
			fs.UICanvas.gameObject.AddComponent<GraphicRaycaster>();
		}
		else
		{
			//Try to add gtRaycaster2D to main cam
			if (Camera.main && !Camera.main.gameObject.GetComponent<gtRaycaster2D>())
			{
				Camera.main.gameObject.AddComponent<gtRaycaster2D>();
			}

			//Setup BoxCollider with click listener
			BoxCollider2D boxCollider = fs.gameObject.AddComponent<BoxCollider2D>();
			boxCollider.size = fs.GetComponent<RectTransform>().sizeDelta;
			boxCollider.isTrigger = true;
		}

		//Make clickable
		EventTrigger trigger = fs.gameObject.AddComponent<EventTrigger>();
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerClick;
		entry.callback = new EventTrigger.TriggerEvent();
		entry.callback.AddListener(OnClick);
		trigger.triggers = new List<EventTrigger.Entry>();
		trigger.triggers.Add(entry);

		//Only enable clicking once the item was made clickable
        trigger.enabled = clickable;
	}

    /// <summary>
    /// May run before or after Start; the flag covers the case where the trigger does not exist
    /// yet.
    /// </summary>
    public void SetClickable()
    {
        gtFlashScene fs = GetComponent<gtFlashScene>();
        EventTrigger trigger = fs.gameObject.GetComponent<EventTrigger>();
        if (trigger != null)
        {
            trigger.enabled = true;
        }
        clickable = true;
    }

	#region UI Control
	public void OnClick( BaseEventData baseEvent )
	{
		//If we have multiple defs show them by default
		if (FurnitureDefs.Count > 1)
		{
			base.OnClick();
		}
	}
	#endregion
}
