/*
 * Compression back-end choices: zlib, another library, or native code.
 */
namespace pellaNo.IO
{
	public enum CompressionType
	{
		ZLib,
		GLib,
		NativeCode
	}
}
