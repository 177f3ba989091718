/*
 * Selects whether a stream compresses or decompresses the data passing through it.
 */
namespace Ionic.Zlib
{
	public enum CompressionMode
	{
		Compress = 0,
		Decompress = 1
	}
}
