/*
 * Touch event codes running from 400 to 409, including pinch, click and four swipe directions.
 */
namespace pellaNo
{
	public enum TouchEventType
	{
		Down = 400,
		Up,
		Off,
		Move,
		Pinch,
		Click,
		SwipeLeft,
		SwipeRight,
		SwipeUp,
		SwipeDown
	}
}
