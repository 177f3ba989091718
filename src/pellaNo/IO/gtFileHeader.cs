/*
 * Serializes a file header in one of two layouts, chosen by its four-character tag, through either
 * gtBuffer or BinaryReader/BinaryWriter. The UnityFileHeaderTag layout is tag, dataCode, version,
 * fileSize, fileFlag, timestamp. The FileHeaderTag layout adds a 4-byte slot after version and a
 * 16-byte slot after fileFlag, written as zeros and skipped on read. Read reports NotBlFile for
 * any other tag.
 */
using System.IO;
using pellaNo.Manager;

namespace pellaNo.IO
{
	public class gtFileHeader
	{
		public string headerTag = string.Empty;
		public int dataCode;
		public int version;
		public int fileSize;
		public int fileFlag;
		public int timestamp;

		public void Write(gtBuffer buffer)
		{
			buffer.AppendValue(this.headerTag, -1);
			buffer.AppendValue(this.dataCode);
			buffer.AppendValue(this.version);
			// The extra zero here and the 16-length empty string below fill the slots that Read
			// skips for FileHeaderTag; dropping either would shift every later field.
			if (headerTag == gtFileManager.FileHeaderTag) buffer.AppendValue(0);
			buffer.AppendValue(this.fileSize);
			buffer.AppendValue(this.fileFlag);
			if (headerTag == gtFileManager.FileHeaderTag) buffer.AppendValue(string.Empty, 16);
			buffer.AppendValue(this.timestamp);
		}

		public void Write(BinaryWriter writer)
		{
			// Only the first four tag characters are written, so the tag needs at least four; the
			// layout written follows the tag, with zeros in the skipped fields of the longer one.
			writer.Write(headerTag[0]);
			writer.Write(headerTag[1]);
			writer.Write(headerTag[2]);
			writer.Write(headerTag[3]);
			writer.Write(this.dataCode);
			writer.Write(this.version);
			if (headerTag == gtFileManager.FileHeaderTag) writer.Write(0);
			writer.Write(this.fileSize);
			writer.Write(this.fileFlag);
			if (headerTag == gtFileManager.FileHeaderTag) writer.Write(new byte[16]);
			writer.Write(this.timestamp);
		}

		public gtErrorCode Read(gtBuffer buffer)
		{
			headerTag = buffer.ReadString(4);
			if (headerTag == gtFileManager.UnityFileHeaderTag)
			{
				this.dataCode = buffer.ReadInt32();
				this.version = buffer.ReadInt32();

				this.fileSize = buffer.ReadInt32();
				this.fileFlag = buffer.ReadInt32();
				this.timestamp = buffer.ReadInt32();
			}
			else if (headerTag == gtFileManager.FileHeaderTag)
			{
				this.dataCode = buffer.ReadInt32();
				this.version = buffer.ReadInt32();
				buffer.Increment(4);

				this.fileSize = buffer.ReadInt32();
				this.fileFlag = buffer.ReadInt32();
				buffer.Increment(16);

				this.timestamp = buffer.ReadInt32();
			}
			else
			{
				// On an unknown tag, headerTag keeps the four characters read and the numeric
				// fields keep their earlier values.
				return gtErrorCode.NotBlFile;
			}

			return gtErrorCode.Success;
		}

		public gtErrorCode Read(BinaryReader reader)
		{
			headerTag = new string(reader.ReadChars(4));

			if (headerTag == gtFileManager.UnityFileHeaderTag)
			{
				this.dataCode = reader.ReadInt32();
				this.version = reader.ReadInt32();

				this.fileSize = reader.ReadInt32();
				this.fileFlag = reader.ReadInt32();
				this.timestamp = reader.ReadInt32();
			}
			else if (headerTag == gtFileManager.FileHeaderTag)
			{
				this.dataCode = reader.ReadInt32();
				this.version = reader.ReadInt32();
				// Reads and discards the 4-byte slot so fileSize is taken from the right offset.
				reader.ReadInt32();

				this.fileSize = reader.ReadInt32();
				this.fileFlag = reader.ReadInt32();
				reader.ReadBytes(16);

				this.timestamp = reader.ReadInt32();
			}
			else
			{
				return gtErrorCode.NotBlFile;
			}

			return gtErrorCode.Success;
		}
	}
}
