/*
 * Sprite touch event codes running from 500 to 505.
 */
namespace pellaNo
{
	public enum SpriteEventType
	{
		TouchDown = 500,
		TouchUp,
		TouchMove,
		TouchMoveOff,
		TouchOver,
		TouchOff
	}
}
