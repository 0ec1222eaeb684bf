/*
 * Wraps a server cursor identified by an integer id read from the server. The id is stamped into
 * request headers, turned into a cursor name and used to build errors. A zero id means nothing is
 * pending, so Flush sends its request only while an id is set. Parameter values that are Stream or
 * StreamReader are sent in ChunkSize pieces, and other values go out whole.
 */
using System;
using System.IO;

namespace Caldevan.Data.SqlClient.Connector
{
	internal partial class Cursor : ChainedResource
	{
		/// <summary>
		/// One mebibyte. It is static and writable, so a change affects chunking for every cursor.
		/// </summary>
		protected internal static int ChunkSize = 1048576;

		private int cursorId;

		private string cursorName;

		private CursorState state;

		private PacketWriter response;

		private PacketWriter request;

		private PacketReader reader;

		private bool done;

		internal virtual Session OwnerSession
		{
			get
			{
				return (Session)parent;
			}
		}

		internal virtual CursorState State
		{
			get
			{
				return state;
			}
		}

		internal virtual string Name
		{
			get
			{
				return cursorName;
			}
		}

		/// <summary>
		/// Stores the id big-endian in bytes 30 to 33, so header must be at least 34 bytes long; id
		/// 0x01020304 gives bytes 1, 2, 3 and 4. The request writer is then built over the stamped
		/// header.
		/// </summary>
		internal void WriteCursorHeader(byte[] header, int length)
		{
			int id = cursorId;
			header[30] = (byte)(id >> 24);
			header[31] = (byte)((id >> 16) & 255);
			header[32] = (byte)((id >> 8) & 255);
			header[33] = (byte)(id & 255);
			request = new PacketWriter(this, header, length);
		}

		internal PacketWriter GetResponse()
		{
			return response;
		}

		internal bool IsDone()
		{
			return done;
		}

		internal virtual bool IsSessionClosed()
		{
			return ((Session)parent).NeedsAuthentication();
		}

		internal override void Flush()
		{
			if (!IsFlushed())
			{
				base.Flush();
				this.SendRequest((short)1);
			}
		}

		internal override bool IsFlushed()
		{
			return cursorId == 0;
		}

		public virtual void ReadCursorId(PacketReader input)
		{
			cursorId = input.ReadInt32();
		}

		internal virtual void GenerateName()
		{
			// The id is written in hex without padding, so id 255 gives JDBC_CURff.
			string name = "JDBC_CUR" + System.Convert.ToString(cursorId, 16);
			cursorName = name;
		}

		private void WriteParameter(short type, object value)
		{
			try
			{
				if (value is StreamReader)
				{
					StreamReader textReader = (StreamReader)value;
					char[] chars = new char[ChunkSize];
					int offset = 0;
					byte[] bytes = new byte[base.encoding.GetMaxByteCount(ChunkSize)];
					int count = 0;
					// Each pass encodes up to ChunkSize characters and a short block ends the
					// loop. A text whose length is an exact multiple of ChunkSize ends with an
					// empty chunk.
					do
					{
						count = textReader.ReadBlock(chars, offset, chars.Length);
						int byteCount = base.encoding.GetBytes(chars, 0, count, bytes, 0);
						this.WriteChunk(type, bytes, byteCount);
					}
					while (count == ChunkSize);
				}
				else if (value is Stream)
				{
					Stream stream = (Stream)value;
					byte[] buffer = new byte[ChunkSize];
					int count;
					do
					{
						count = 0;
						int read;
						// Keeps reading until the chunk is full or the stream ends, so short reads
						// from the stream do not end the value early.
						while (count < ChunkSize && (read = stream.Read(buffer, count, ChunkSize - count)) > 0)
						{
							count += read;
						}
						this.WriteChunk(type, buffer, count);
					}
					while (count == ChunkSize);
				}
				else
				{
					this.WriteValue(type, value);
				}
			}
			catch (IOException ex)
			{
				// Any IOException is rethrown as a PsqlException built from the exception text.
				throw PsqlException.CreateFromMessage(ex.ToString());
			}
		}

		internal override ProtocolException GetError()
		{
			return base.CreateError(0, cursorId);
		}
	}
}
