/*
 * A 28-byte header laid over ExtendedMessage. It holds cursor flags at byte 12, status at 14,
 * column count at 16, rows returned at 20 and result count at 24. Each field is one byte, so the
 * getters return 0 to 255.
 */
using System;
using System.IO;

namespace Caldevan.Data.SqlClient.Connector
{
	internal class PacketHeader : ExtendedMessage
	{
		public const int HeaderSize2 = 28;

		private const int CursorFlagsIndex = 12;

		private const int StatusFlagsIndex = 14;

		private const int ColumnCountIndex = 16;

		private const int RowsReturnedIndex = 20;

		private const int ResultCountIndex = 24;

		public PacketHeader(byte[] data)
		{
			Data = data;
		}

		public PacketHeader()
		{
			// Sized to cover the highest field, at index 24.
			Data = new byte[PacketHeader.HeaderSize2];
		}

		public void SetCursorFlags(int flags, int mask)
		{
			// Convert.ToByte throws OverflowException for flags outside 0 to 255, and the other
			// setters do the same.
			Data[PacketHeader.CursorFlagsIndex] = System.Convert.ToByte(flags);
		}

		public int GetCursorFlags()
		{
			return System.Convert.ToInt32(Data[PacketHeader.CursorFlagsIndex]);
		}

		public int GetStatus()
		{
			return System.Convert.ToInt32(Data[PacketHeader.StatusFlagsIndex]);
		}

		public void SetColumnCount(int value)
		{
			Data[PacketHeader.ColumnCountIndex] = System.Convert.ToByte(value);
		}

		public int GetColumnCount()
		{
			return System.Convert.ToInt32(Data[PacketHeader.ColumnCountIndex]);
		}

		public void SetRowsReturned(int value)
		{
			// A count of 300 cannot be stored; it throws rather than wrapping.
			Data[PacketHeader.RowsReturnedIndex] = System.Convert.ToByte(value);
		}

		public int GetRowsReturned()
		{
			return System.Convert.ToInt32(Data[PacketHeader.RowsReturnedIndex]);
		}

		public void SetResultCount(int value)
		{
			Data[PacketHeader.ResultCountIndex] = System.Convert.ToByte(value);
		}

		public int GetResultCount()
		{
			return System.Convert.ToInt32(Data[PacketHeader.ResultCountIndex]);
		}

		public void ReadFrom3(System.IO.Stream stream)
		{
		}
	}
}
