/*
 * Internal deflate modes: stored without compression, fast, or slow.
 */
namespace Ionic.Zlib
{
	internal enum DeflateFlavor
	{
		Store = 0,
		Fast = 1,
		Slow = 2
	}
}
