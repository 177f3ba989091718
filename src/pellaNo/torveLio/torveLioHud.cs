using UnityEngine.EventSystems;
using pellaNo.UI;

namespace pellaNo.torveLio
{
	// just a root canvas that will cancel click events (so they don't go past the hud)
	public class torveLioHud : gtUIObject, IPointerDownHandler
	{
		/// <summary>
		/// Clearing eligibleForClick stops the click from completing on this object, keeping HUD
		/// clicks from reaching the game behind it.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
		{
			eventData.eligibleForClick = false;
		}
	}
}
