using UnityEngine;

/// <summary>
/// An item placed in the selfie (sticker, chat bubble, krew VIP) that takes taps on its own
/// buttons. The selfie engine asks each placed item in turn, top first, whether it takes the tap.
/// </summary>
public interface ISelfieClickListener
{
	/// <summary>
	/// True when the screen position, as seen by the selfie camera, falls on one of this item's
	/// parts that react to a tap.
	/// </summary>
	bool CanHandlePointerEvent(Vector3 screenPosition, Camera eventCam);

	/// <summary>
	/// Acts on a tap at the screen position, as seen by the selfie camera.
	/// </summary>
	void HandleClick(Vector3 screenPosition, Camera eventCam);
}
