/*
 * Integer flag constants for 2D batching, with 1 marking unscaled sprites.
 */
namespace pellaNo.Rendering
{
	public static class Batch2DFlags
	{
		public const int None = 0;

		public const int UnscaledSprites = 1;
	}
}
