/*
 * Adds helpers to FileStream that move a 32-bit integer as four raw bytes in BitConverter's
 * platform byte order, so WriteInt32 output reads back through ReadBytesToInt32 on matching
 * hardware.
 */
using System;
using System.Text;
using System.IO;

namespace pellaNo.IO
{
  public class gtFileStream : FileStream
  {
    //------------------------------------------
    // Constructors
    public gtFileStream(string filePath, FileMode fileMode) : base(filePath, fileMode)
    {
    }

    //------------------------------------------
    // Public Methods
    public void WriteInt32(int integer)
    {
      byte[] bytes = BitConverter.GetBytes(integer);
      Write(bytes, 0, 4);
    }

    public int ReadBytesToInt32()
    {
      byte[] bytes = new byte[4];
      Read(bytes, 0, 4);
      return BitConverter.ToInt32(bytes, 0);
    }
  }
}
