using System.Runtime.InteropServices;

using UnityEngine;

namespace pellaNo.IO
{
    /// <summary>
	/// A class used to compress gtIO.gtFile data.
	/// 
	/// To compress: gtCompression.Compress(dataToCompress, gtCompression.CompressionType.NativeCode);
	/// To uncompress: gtCompression.Uncompress(compressedDataBytes, compressedDataSize, uncompressedDataSize, gtCompression.CompressionType.NativeCode);
	/// </summary>	
	public static class gtCompression
	{
		#region DLL Imports

		/// <summary>
		/// First setup: Copy the following into each platform's native code project:
		/// <code>
		/// //Link the methods
		/// extern "C" bool DecompressData(void* compData, const void* data, unsigned int compressedSize, unsigned int originalSize);
		/// 
		/// //Implementation of the method:
        /// extern "C" bool DecompressData(void* compData, const void* data, unsigned int compressedSize, unsigned int originalSize) 
        /// {
        /// 	unsigned long int uncompressedSize = originalSize;
        /// 	return (uncompress((Bytef*)(compData), &uncompressedSize, (const Bytef*)data, (unsigned long int)compressedSize) == Z_OK);
        /// }
		/// </code>
		/// </summary>
		[DllImport("UnityUtilities")]
		static extern bool DecompressData(byte[] compressedData, byte[] uncompressedData, uint compressedSize, uint uncompressedSize);

		#endregion		

		#region Compression Methods
		
		/// <summary>
		/// Compress data. DOES NOT RECORD FILESIZE.
		/// </summary>
		public static byte[] Compress(byte[] data, CompressionType compressType = CompressionType.ZLib)
		{
			// Unsupported types log an error and return null.
			byte[] compressedData = null;
			
			switch (compressType)
			{
			case CompressionType.ZLib:
				compressedData = Ionic.Zlib.ZlibStream.CompressBuffer(data);
				break;
			case CompressionType.GLib:
				compressedData = Ionic.Zlib.GZipStream.CompressBuffer(data);
				break;
			case CompressionType.NativeCode:
			// NativeCode has no compressor, so it falls through to the error.
			default:
				gtLogger.LogError("Compress doesn't support compression type: " + compressType);
				break;
			}

			return compressedData;
		}

        /// <summary>
        /// Compress data. DOES NOT RECORD FILESIZE.
        /// </summary>
        public static byte[] Compress(gtBuffer buffer, CompressionType compressType = CompressionType.ZLib)
        {
            // Only the first Size bytes of the buffer are copied, so anything past Size is not
            // compressed.
            byte[] data = new byte[buffer.Size];
            gtBuffer.MemoryCopy(buffer.Data, 0, data, 0, buffer.Size);

            byte[] compressedData = null;
            
            switch (compressType)
            {
                case CompressionType.ZLib:
                    compressedData = Ionic.Zlib.ZlibStream.CompressBuffer(data);
                    break;
                case CompressionType.GLib:
                    compressedData = Ionic.Zlib.GZipStream.CompressBuffer(data);
                    break;
                case CompressionType.NativeCode:
                default:
                    gtLogger.LogError("Compress doesn't support compression type: " + compressType);
                    break;
            }

            return compressedData;
        }
		
		/// <summary>
		/// Uncompress data.
		/// </summary>
		public static byte[] Uncompress(byte[] data, int compressedSize, int uncompressedSize, CompressionType compressType = CompressionType.ZLib)
		{
			byte[] uncompressedData = null;
			
			switch (compressType)
			{
			case CompressionType.ZLib:
				// The stream formats ignore both size arguments and take the output length from
				// the data itself.
				uncompressedData = Ionic.Zlib.ZlibStream.UncompressBuffer(data);
				break;
			case CompressionType.GLib:
				uncompressedData = Ionic.Zlib.GZipStream.UncompressBuffer(data);
				break;
			case CompressionType.NativeCode:
				// The native path needs the exact uncompressed size, because the output array is
				// allocated at that length up front.
				uncompressedData = new byte[uncompressedSize];

				// Native code (uncompress not available on UWP)
				if (!DecompressData(data, uncompressedData, (uint)compressedSize, (uint)uncompressedSize))
				{
					gtLogger.LogError("Error decompressing file! Native code returned false!");
					uncompressedData = null;
				}

                break;
			default:
				gtLogger.LogError("Compress doesn't support compression type: " + compressType);
				break;
			}
			
			return uncompressedData;
		}
		
		/// <summary>
		/// Uncompress data using the gtBuffer passed in.
		/// </summary>
		public static byte[] Uncompress(gtBuffer buffer, int compressedSize, int uncompressedSize, CompressionType compressType = CompressionType.NativeCode)
		{
			// This reads compressedSize bytes from the buffer's current position.
			return Uncompress(buffer.ReadBytes(compressedSize), compressedSize, uncompressedSize, compressType);
		}
		
		/// <summary>
		/// Uncompress data from a gtFile using the CompressionType specified.
		/// 
		/// This method ASSUMES that the file passed in has the filesize of the uncompressed data
		/// saved in the first 4 bytes.
		/// </summary>
		public static byte[] Uncompress(gtBuffer buffer, int compressedSize, CompressionType compressType = CompressionType.ZLib)
		{	
			// Rewinding is required because the 4-byte size header sits at the very start.
			buffer.BeginRead(); // Reset position to 0
			
			int uncompressedSize = buffer.ReadInt32();	// Read in the uncompressed size
			// Make sure the compressedSize is 4 less than the actual file size because we aren't
			// compressing the first 4 bytes of the file (which just hold the uncompressed size).
			int actualCompressedSize = compressedSize - 4;

            // For example, a 1004-byte file holds a 4-byte header and 1000 compressed bytes, read
            // right after the header.
            return Uncompress(buffer, actualCompressedSize, uncompressedSize, compressType);
		}
		
		#endregion
	}	
}
