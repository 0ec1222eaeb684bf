/*
 * Reads one long column value from a cursor in pieces through Cursor.ReadChunk. It reuses one
 * scratch buffer between calls and decodes text with the cursor's encoding.
 */
using Core.Common;
using System;
using System.IO;

namespace Caldevan.Data.SqlClient.Connector
{
	internal class LongDataReader
	{
		internal Cursor Cursor;

		private short column;

		private short length;

		private const int BufferSize = 4096;

		private byte[] buffer;

		public LongDataReader(Cursor cursor, short column, short length)
		{
			Cursor = cursor;
			this.column = column;
			this.length = length;
		}

		public short GetLength()
		{
			return length;
		}

		internal System.Text.Encoding Encoding
		{
			get
			{
				return ((ChainedResource)Cursor).Encoding;
			}
			set
			{
				((ChainedResource)Cursor).Encoding = value;
			}
		}

		public string ReadString(int size)
		{
			// The buffer grows only when it is too small, and Reset drops it so the next read
			// allocates a new one.
			if (this.buffer == null || this.buffer.Length < size)
			{
				this.buffer = new byte[size];
			}
			int read = 0;
			bool empty = true;
			// The column index is passed plus one. A result of -1 stands for a null value and
			// yields null.
			read = Cursor.ReadChunk((short)(column + 1), length, size, this.buffer);
			MemoryStream stream = new MemoryStream(size);
			if (read != -1)
			{
				stream.Write(this.buffer, 0, read);
				empty = false;
			}
			else
			{
				return null;
			}
			byte[] bytes = stream.ToArray();
			// Text whose first byte is zero is rejected with an invalid cast.
			if (read > 0 && !empty && bytes[0].Equals((byte)(0)))
			{
				throw CommonHelper.NewInvalidCastException();
			}
			return ((ChainedResource)Cursor).Encoding.GetString(bytes);
		}

		public byte[] ReadBytes()
		{
			if (this.buffer == null || this.buffer.Length < LongDataReader.BufferSize)
			{
				this.buffer = new byte[LongDataReader.BufferSize];
			}
			int read = 0;
			MemoryStream stream = new MemoryStream(LongDataReader.BufferSize);
			// Reads 4096-byte pieces until one comes back shorter, so 10000 bytes take reads of
			// 4096, 4096 and 1808. A -1 at any point returns null and drops what was gathered.
			do
			{
				read = Cursor.ReadChunk((short)(column + 1), length, LongDataReader.BufferSize, this.buffer);
				if (read != -1)
				{
					stream.Write(this.buffer, 0, read);
				}
				else
				{
					return null;
				}
			}
			while (read == LongDataReader.BufferSize);
			return stream.ToArray();
		}

		public void Reset()
		{
			this.buffer = null;
		}
	}
}
