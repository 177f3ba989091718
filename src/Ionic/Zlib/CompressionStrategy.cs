/*
 * Compression strategy choices, with Default as the zero value.
 */
namespace Ionic.Zlib
{
	public enum CompressionStrategy
	{
		Default = 0,
		Filtered = 1,
		HuffmanOnly = 2
	}
}
