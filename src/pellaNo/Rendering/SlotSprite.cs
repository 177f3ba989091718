/*
 * Names a slot sprite and says whether it may be tinted, which it may by default.
 */
namespace pellaNo.Rendering
{
	public class SlotSprite
	{
		public string Name = string.Empty;

		public bool Colourable = true;
	}
}
