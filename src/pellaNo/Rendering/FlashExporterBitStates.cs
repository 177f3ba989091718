/*
 * Bit flag constants, each a distinct power of two, so several states can be combined with bitwise
 * OR.
 */
namespace pellaNo.Rendering
{
	public static class FlashExporterBitStates
	{
		public const int None = 0;

		public const int CustomizationSprites = 2;

		public const int HasUnscaledSprites = 4;

		public const int SoftScale = 8;

		public const int kIsAutoCustomizations = 16;
	}
}
