/*
 * Binary large-object handle built on PsqlLOB that either wraps a locator copied from a server
 * result or creates a new LOB and fills it from a parameter value. Reads and writes are split into
 * pieces of at most MAX_LOB_CHUNK bytes and sent through the base readLOB and writeLOB. A read
 * ends on an empty, null or short piece.
 */
using System;
using System.Data.Common;

namespace Caldevan.Data.SqlClient
{
	internal class PsqlBLOB : PsqlLOB
	{
		internal const String	footprint = "$Revision:   1.1  $";
		private	  bool			m_isBfile;

		internal PsqlBLOB(PsqlConnectionImpl connection, byte[] locators, int locatorOffset, int locatorLength, bool isBfile) : base(connection, locators, locatorOffset, locatorLength, -2)
		{
			m_isBfile = isBfile;
		}

		/// <summary>
		/// A negative paramRow means Value is one byte array. Otherwise Value must be a byte[][],
		/// and paramRow picks its row.
		/// </summary>
		internal PsqlBLOB(PsqlConnectionImpl connection, PsqlParameter parameter, int paramRow) : base(connection, -2)
		{
			createLOB(0,0); // charSetId, charSetForm ignored for BLOBs

			byte[] value;

			if (paramRow < 0)
				value = (byte[])parameter.Value;
			else
			{
				byte[][] valueArray = (byte[][])parameter.Value;
				value = valueArray[paramRow];
			}
			writeBytes(value);
		}

		/// <summary>
		/// Builds the result by copying into a new array after each piece. A 70000-byte value is
		/// read as 32512, 32512 and 4976 bytes. The result is null if the first read yields
		/// nothing.
		/// </summary>
		internal byte[]	getBytes()
		{
			byte[]	chunk = null;
			int		offset = 0;
			bool	doneReading = false;
			byte[]	blob = null;

			try
			{
				do
				{
					chunk = readLOB(offset, MAX_LOB_CHUNK);
					if (chunk != null && chunk.Length > 0)
					{
						if (chunk.Length < MAX_LOB_CHUNK)
							doneReading = true;
						offset += chunk.Length;
						if (blob == null)
							blob = chunk;
						else
						{
							Byte[] bigger = new Byte[offset];
							Array.Copy(blob, 0, bigger, 0, blob.Length);
							Array.Copy(chunk, 0, bigger, blob.Length, chunk.Length);
							blob = bigger;
						}
					}
					else
						doneReading = true;
				} while (!doneReading);
			}
			catch
			{
				throw;
			}

			return blob;
		}

		/// <summary>
		/// Fills buffer from bufferOffset and returns the count actually copied. The count can fall
		/// short of length if the LOB ends first, so buffer must hold bufferOffset plus length.
		/// </summary>
		internal Int64 getBytes(Int64 fieldOffset, byte[] buffer, int bufferOffset, int length)
		{
			byte[]	chunk;
			int		chunkToRead = 0, bytesToRead = 0, bytesRead = 0;
			bool	doneReading = false;

			do
			{
				bytesToRead = length - bytesRead;
				if (bytesToRead > MAX_LOB_CHUNK)
					chunkToRead = MAX_LOB_CHUNK;
				else
					chunkToRead = bytesToRead;

				chunk = readLOB((int)(fieldOffset + bytesRead), chunkToRead);
					
				if (chunk != null && chunk.Length > 0)
				{
					if (chunk.Length < MAX_LOB_CHUNK)
						doneReading = true;
					Array.Copy(chunk, 0, buffer, bufferOffset + bytesRead, chunk.Length);
					bytesRead += chunk.Length;
				}
				else
					doneReading = true;

			} while (!doneReading && (bytesRead < length));

			return bytesRead;
		}

		internal string	getString()
		{
			byte[]	chunk;
			int		offset = 0;
			bool	doneReading = false;

			return "";
		}

		/// <summary>
		/// Follows the byte overload, but widens each byte to one char with no decoding, so bytes
		/// read equals chars written.
		/// </summary>
		internal Int64 getChars(Int64 fieldOffset, char[] buffer, int bufferOffset, int length)
		{
			byte[]	chunk;
			int		chunkToRead = 0, bytesToRead = 0, bytesRead = 0;
			bool	doneReading = false;

			do
			{
				bytesToRead = length - bytesRead;
				if (bytesToRead > MAX_LOB_CHUNK)
					chunkToRead = MAX_LOB_CHUNK;
				else
					chunkToRead = bytesToRead;

				chunk = readLOB((int)(fieldOffset + bytesRead), chunkToRead);
					
				if (chunk != null && chunk.Length > 0)
				{
					if (chunk.Length < MAX_LOB_CHUNK)
						doneReading = true;
					for (int i = 0; i < chunk.Length; i++)
						buffer[bufferOffset + bytesRead + i] = (char)chunk[i];
					bytesRead += chunk.Length;
				}
				else
					doneReading = true;

			} while (!doneReading && (bytesRead < length));

			return bytesRead;
		}

		/// <summary>
		/// Writes the whole array from offset zero. For 40000 bytes this is 32512 at offset 0, then
		/// 7488 at offset 32512.
		/// </summary>
		internal void writeBytes(byte[] blobValue)
		{
			int totalToWrite = blobValue.Length;
			int lobOffset = 0;
			int chunkLength = MAX_LOB_CHUNK;

			do
			{
				if (lobOffset + MAX_LOB_CHUNK > totalToWrite)
					chunkLength = totalToWrite - lobOffset;

				writeLOB(lobOffset, chunkLength, blobValue, lobOffset, chunkLength, 0);
				lobOffset += chunkLength;
			} while (lobOffset < totalToWrite);
		}

		/// <summary>
		/// Copies the slice out unless the caller passed a whole array starting at index zero.
		/// </summary>
		internal void writeBytes(Int64 blobOffset, byte[] blobChunk, int chunkOffset, int chunkLength)
		{
			byte[]		dummy;

			if ((blobChunk.Length == chunkLength) && (chunkOffset == 0))
				dummy = blobChunk;
			else
			{
				dummy = new byte[chunkLength];
				Array.Copy(blobChunk, chunkOffset, dummy, 0, chunkLength);
			}

			writeLOB((int)blobOffset, dummy.Length, dummy, 0, dummy.Length, 0);
		}

		#region LOB.Functions

		/// <summary>
		/// Both Bfile calls share openOrCloseBfile, and the flag picks the direction.
		/// </summary>
		internal void	openBfile()
		{
			openOrCloseBfile(true);
		}
		
		internal void	closeBfile()
		{
			openOrCloseBfile(false);
		}
		#endregion
	}
}
