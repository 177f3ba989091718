/*
 * Internal identifiers for three stream framings: zlib, raw deflate and gzip.
 */
namespace Ionic.Zlib
{
	internal enum ZlibStreamFlavor
	{
		ZLIB = 1950,
		DEFLATE = 1951,
		GZIP = 1952
	}
}
