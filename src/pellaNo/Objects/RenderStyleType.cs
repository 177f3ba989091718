/*
 * Render styles, where Count equals six, the number of members before it.
 */
namespace pellaNo.Objects
{
	public enum RenderStyleType
	{
		None,
		BlFont,
		Bl2D,
		BlSprite,
		ThreePatch,
		NinePatch,
		Count
	}
}
