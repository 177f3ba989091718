using System;
using System.Text;

namespace pellaNo
{
	/// <summary>
	/// A class of utilities for manipulating byte streams and converting them to Unity
	/// types.
	/// </summary>
	public class gtBuffer
	{

		/// <summary>
		/// Represents that state of the buffer as it relates to being read from or
		/// written to.
		/// </summary>
		enum BufferState
		{
			/// <summary>
			/// The buffer is in a readable state.
			/// </summary>
			Read,

			/// <summary>
			/// The buffer is in a writable state.
			/// </summary>
			Write,

			/// <summary>
			/// The buffer is not usable either for reading or writing.
			/// </summary>
			Closed
		}

		
		/// <summary>
		/// Set by failed appends and reads; while it is not Success every read returns its default
		/// value without moving the cursor, until EndRead or Clear resets it.
		/// </summary>
		public gtErrorCode lastError;
		

		
		
		//size of basic types
		const int	floatSize			= 4;
		const int	intSize				= 4;
		const int	int32Size			= 4;
		const int	uInt32Size			= 4;
		const int	boolSize			= 1;		
	
		/// <summary>
		/// A buffer built from a byte array wraps that array as is, with Size set to its length and
		/// capacity 0.
		/// </summary>
		private byte[]	bufferData;
		private int		bufferSize;
		private int		bufferCapacity;
		/// <summary>
		/// Read cursor only; appends go to bufferSize instead, so reading and appending move
		/// independently.
		/// </summary>
		private int		currentIndex;
		private BufferState bufferState;
		private string	fileName;

		
		/// <summary>
		/// Nothing shown sets this, so it stays false and EnsureCapacity can always grow.
		/// </summary>
		private bool	isLockedSize;
		/// <summary>
		/// A flag for callers only; no read or write method checks it.
		/// </summary>
		private bool	isBusy;

		public bool IsBusy
		{
			get { return isBusy; }
			set { isBusy = value; }
		}
		
		public byte[] Data
		{
			get { return bufferData; }
		}
	
		public int Size
		{
			get { return bufferSize; }
		}
	
		public int Index
		{
			get { return currentIndex; }
		}

		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}
		

		/// <summary>
		/// Starts Closed, so BeginRead must be called before any read. Capacity is 0 even though
		/// bytes holds data, so the first append reallocates and copies the wrapped bytes over.
		/// </summary>
		public gtBuffer(byte[] bytes)
		{
			bufferData = bytes;
			bufferCapacity = 0;
			bufferSize = bytes.Length;

			currentIndex = 0;
			bufferState = BufferState.Closed;
		}


		/// <summary>
		/// A performance oriented memory copy operation.
		/// </summary>
		/// <param name="src">The source array to copy from.</param>
		/// <param name="srcOffset">An offset of bytes relative to the source array.</param>
		/// <param name="dst">The destination array to copy to.</param>
		/// <param name="dstOffset">An offsetof bytes relative to the destinatin array.</param>
		/// <param name="size">The amount of bytes to copy.</param>
		public static void MemoryCopy(Array src, int srcOffset, Array dst, int dstOffset, int size)
		{
			System.Buffer.BlockCopy(src, srcOffset, dst, dstOffset, size);
		}
		


		/// <summary>
		/// Grows to exactly newSize with no spare room, so each append that outgrows the buffer
		/// copies it again: appending 4 bytes ten times from empty reallocates ten times.
		/// </summary>
		public gtErrorCode EnsureCapacity(int newSize)
		{
				if (bufferCapacity >= newSize)
				{
						return gtErrorCode.Success;
				}

				if (isLockedSize)
				{
						return gtLogger.LogError("pellaNo", gtErrorCode.OutOfSpace, string.Empty);
				}

				int targetSize = newSize;
				byte[] data = new byte[targetSize];
				if (bufferData != null)
				{
						// Only the first bufferSize bytes are carried over, not
						// bufferData.Length.
						MemoryCopy(bufferData, 0, data, 0, bufferSize);
				}

				bufferData = data;
				bufferCapacity = targetSize;
				return gtErrorCode.Success;
		}

		/// <summary>
		/// Clears all the memory resources associated with the buffer without actually
		/// deallocating any space. (This works similar to a Poor Person's Garbage Collection)
		/// </summary>
		public void Clear()
		{
				if (bufferData != null)
				{
						// Zeroes the bytes but keeps the array and capacity, so later appends
						// reuse the space without allocating.
						Array.Clear(bufferData, 0, bufferCapacity);
				}
				bufferSize = 0;
				currentIndex = 0;
				bufferState = BufferState.Closed;
				lastError = gtErrorCode.Success;
			 }

		public void Unlock()
		{
			isBusy = false;
		}

		public void Lock()
		{
			isBusy = true;
		}

		#region AppendData

		/// <summary>
		/// Appends data to the current write head position and moves the write position
		/// to the end of the appended data.
		/// </summary>
		/// <param name="data">A reference to the data to be appended.</param>
		public void AppendData(byte[] data)
		{
			if (data == null)
			{
				return;
			}
			AppendData(data, 0, data.Length);
		}

		/// <summary>
		/// Starts at startIndex of data and appends size bytes to the current write position.
		/// Sets <see cref="lastError"/> if the buffer could not grow.
		/// </summary>
		/// <param name="data">Data to be appended from.</param>
		/// <param name="startIndex">The index in the data to start.</param>
		/// <param name="size">The amount of data to copy from the startIndex.</param>
		public void AppendData(byte[] data, int startIndex, int size)
		{
			if (data == null || size <= 0)
			{
				return;
			}

			// Appends write at bufferSize, the end of the data, not at the read cursor.
			gtErrorCode error = EnsureCapacity(bufferSize + size);
			if (error != gtErrorCode.Success)
			{
				lastError = error;
				return;
			}
			MemoryCopy(data, startIndex, bufferData, bufferSize, size);
			bufferSize += size;
		}

		public void AppendValue(int value)
		{
			// BitConverter uses the platform byte order, so 5 becomes 05 00 00 00 on little-endian
			// devices.
			byte[] data = BitConverter.GetBytes(value);
			AppendData(data);
		}


		/// <summary>
		/// With requiredSize the string is padded with '\0' to that length, e.g. "ab" with 4 gives
		/// 61 62 00 00. Longer strings are not cut, and a null string with -1 appends nothing.
		/// </summary>
		public void AppendValue(string value, int requiredSize = -1)
		{
			if (value == null)
			{
				if (requiredSize != -1)
				{
					AppendValue(new string((char)0, requiredSize), -1);
				}
				return;
			}
			if (requiredSize != -1 && value.Length < requiredSize)
			{
				//pad it with nulls till we get to the string size...
				var start = value.Length;
				for (int i = start;  i < requiredSize;  ++i)
				{
					value += (char)0;
				}
			}
			Encoding ascii = Encoding.ASCII;
			Encoding unicode = Encoding.Unicode;
			// Characters outside ASCII turn into '?' during the conversion, one byte per
			// character.
			byte[] unicodeBytes = unicode.GetBytes(value);
			byte[]	asciiBytes = Encoding.Convert(unicode, ascii, unicodeBytes);

			AppendData(asciiBytes);
		}

		public void AppendValue(char[] value)
		{
			Encoding ascii = Encoding.ASCII;
			Encoding unicode = Encoding.Unicode;
			byte[] unicodeBytes = unicode.GetBytes(value);
			byte[]	asciiBytes = Encoding.Convert(unicode, ascii, unicodeBytes);

			AppendData(asciiBytes);
		}

		
		
		#endregion AppendData
		
		public void BeginRead(int startIndex)
		{
			// A second BeginRead while already reading is ignored and keeps the cursor where it
			// is; call EndRead first to restart.
			if (bufferState == BufferState.Read)
			{
				return;
			}

			currentIndex = startIndex;
			bufferState = BufferState.Read;
		}
		
		public void BeginRead()
		{
			BeginRead(0);
		}
		
		/// <summary>
		/// Clears the last error flag on the buffer, and sets the bufferState back
		/// to <see cref="BufferState.Closed"/>.
		/// </summary>
		/// <returns>The error code that was set before clearing.</returns>
		public gtErrorCode EndRead()
		{
			gtErrorCode errorCode = lastError;
			lastError = gtErrorCode.Success;
			currentIndex = 0;
			bufferState = BufferState.Closed;
			Unlock();
			return errorCode;
		}


		/// <summary>
		/// Skips bytes only when that many remain; otherwise lastError is set and the cursor stays.
		/// </summary>
		public void Increment(int amount)
		{
			if (CanRead(amount))
			{
				MoveReadCursor(amount);
			}
		}


		#region Read
		
		/// <summary>
		/// Reads the next size characters from the buffer at the current position.
		/// </summary>
		/// <param name="size">The amount of bytes to read from the buffer.</param>
		/// <returns>A string of characters.</returns>
		public virtual string ReadString(int size)
		{
			if (!CanRead(size))
			{
				return null;
			}
			

			byte[]	asciiBytes = new byte[size];
			
			MemoryCopy(bufferData, currentIndex, asciiBytes, 0, size);
			
			// Each ASCII byte becomes two UTF-16 bytes, so size 3 needs 6 bytes for 3 chars.
			int			byteCount = size * 2;
			byte[]	unicodeBytes = new byte[byteCount];
			char[]	chars = new char[size];
			
			unicodeBytes = Encoding.Convert(Encoding.ASCII, Encoding.Unicode, asciiBytes);

			MemoryCopy(unicodeBytes, 0, chars, 0, byteCount);
			
			MoveReadCursor(size);
			
			return new string(chars);
		}

		public virtual char[] ReadCharArray(int size)
		{
			if (!CanRead(size))
			{
				return null;
			}

			byte[]	asciiBytes = new byte[size];
			
			MemoryCopy(bufferData, currentIndex, asciiBytes, 0, size);
			
			int			byteCount = size * 2;
			byte[]	unicodeBytes = new byte[byteCount];
			char[]	chars = new char[size];
			
			unicodeBytes = Encoding.Convert(Encoding.ASCII, Encoding.Unicode, asciiBytes);

			MemoryCopy(unicodeBytes, 0, chars, 0, byteCount);
			
			MoveReadCursor(size);
			
			return chars;
		}
		
		public virtual int ReadInt32()
		{
			if (!CanRead(int32Size))
			{
				return 0;
			}
			
			int	value = BitConverter.ToInt32(bufferData, currentIndex);
			MoveReadCursor(int32Size);
		
			return value;
		}
		
		public virtual uint ReadUInt32()
		{
			if (!CanRead(uInt32Size))
			{
				return 0;
			}
			
			uint	value = BitConverter.ToUInt32(bufferData, currentIndex);
			MoveReadCursor(uInt32Size);
		
			return value;
		}

		public virtual float ReadFloat()
		{
			if (!CanRead(floatSize))
			{
				return 0f;
			}
			
			float	value = BitConverter.ToSingle(bufferData, currentIndex);
			MoveReadCursor(floatSize);
			
			return value;
		}
		
		/// <summary>
		/// Reads a 4-byte int, unlike ReadBool which reads a single byte; any nonzero value counts
		/// as true.
		/// </summary>
		public virtual bool ReadBlBool()
		{
			if (!CanRead(intSize))
			{
				return false;
			}
			
			bool	flag = false;
			int		value = BitConverter.ToInt32(bufferData, currentIndex);
			MoveReadCursor(intSize);
			
			if (value != 0)
			{
				flag = true;
			}
			
			return flag;
		}
		
		public virtual bool ReadBool()
		{
			if (!CanRead(boolSize))
			{
				return false;
			}
			
			bool	value = BitConverter.ToBoolean(bufferData, currentIndex);
			MoveReadCursor(boolSize);
			
			return value;
		}
		
		public virtual byte[] ReadBytes(int size)
		{
			if (!CanRead(size))
			{
				return null;
			}
			
			byte[]	retAry = new byte[size];
			
			MemoryCopy(bufferData, currentIndex, retAry, 0, size);
			MoveReadCursor(size);
			
			return retAry;
		}
		
		public virtual UnityEngine.Vector2 ReadVector2()
		{
			if (!CanRead(floatSize * 2))
			{
				return UnityEngine.Vector2.zero;
			}
			
			UnityEngine.Vector2	v;
			v = new UnityEngine.Vector2();
			
			v.x = BitConverter.ToSingle(bufferData, currentIndex);
			MoveReadCursor(floatSize);
			
			v.y = BitConverter.ToSingle(bufferData, currentIndex);
			MoveReadCursor(floatSize);
			
			return v;
		}
		
		/// <summary>
		/// Reads 4 bytes and hands them to gtHelpers for conversion; returns white, not black, when
		/// the read fails.
		/// </summary>
		public virtual UnityEngine.Color ReadColour()
		{
			if (!CanRead(uInt32Size))
			{
				return UnityEngine.Color.white;
			}
			
			UInt32	value = BitConverter.ToUInt32(bufferData, currentIndex);
			MoveReadCursor(uInt32Size);
			
			return gtHelpers.blColourToUnityColour(value);
		}
		
		public virtual pellaNo.Utilities.Matrix2x3 ReadMatrix2x3()
		{
			if (!CanRead(floatSize * 6))
			{
				return pellaNo.Utilities.Matrix2x3.identity;
			}
			
			pellaNo.Utilities.Matrix2x3	m;
			m = new pellaNo.Utilities.Matrix2x3();
			
			// The six floats are read in the order Cx.x, Cx.y, Cy.x, Cy.y, Cw.x, Cw.y; the writer
			// must use the same layout.
			m.Cx.x = BitConverter.ToSingle(bufferData, currentIndex);
			MoveReadCursor(floatSize);
		
			m.Cx.y = BitConverter.ToSingle(bufferData, currentIndex);
			MoveReadCursor(floatSize);
				
			m.Cy.x = BitConverter.ToSingle(bufferData, currentIndex);
			MoveReadCursor(floatSize);
		
			m.Cy.y = BitConverter.ToSingle(bufferData, currentIndex);
			MoveReadCursor(floatSize);
		
			m.Cw.x = BitConverter.ToSingle(bufferData, currentIndex);
			MoveReadCursor(floatSize);
		
			m.Cw.y = BitConverter.ToSingle(bufferData, currentIndex);
			MoveReadCursor(floatSize);
			
			return m;
		}
		#endregion Read
		
		#region Helpers
		/// <summary>
		/// Increments the buffer position by the given amount.
		/// </summary>
		/// <param name="size">The amount by which to increment the buffer position.</param>
		private void MoveReadCursor(int size)
		{
			currentIndex += size;
		}
		
		/// <summary>
		/// Uses the data given to determine if the buffer is readable at the current position
		/// with the given amount of data. Also sets the error code to the result of the operation.
		/// </summary>
		/// <param name="size">The size of the data expected to be read from the buffer.</param>
		/// <returns><c>true</c> if all checks clear, <c>false</c> otherwise.</returns>
		private bool CanRead(int size)
		{
			if (lastError != gtErrorCode.Success)
			{
				return false;
			}
			if (bufferState != BufferState.Read)
			{
				gtLogger.LogError("pellaNo", "BeginRead() was never called.");
				lastError = gtLogger.LogError("pellaNo", gtErrorCode.BadOperation, string.Empty);
				return false;
			}
			if (size < 0)
			{
				lastError = gtLogger.LogError("pellaNo", gtErrorCode.IndexOutOfBounds, string.Empty);
				return false;
			}
			// Bounds against bufferSize (data written), not capacity: index 8 with size 4 needs
			// bufferSize of at least 12.
			if (currentIndex + size > bufferSize)
			{
				lastError = gtLogger.LogError("pellaNo", gtErrorCode.EndOfFile, string.Empty);
				return false;
			}
			return true;
		}
		#endregion Helpers
	}

}
