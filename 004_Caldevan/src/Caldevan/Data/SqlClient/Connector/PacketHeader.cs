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
			Data = new byte[28];
		}

		public void SetCursorFlags(int flags, int mask)
		{
			Data[12] = System.Convert.ToByte(flags);
		}

		public int GetCursorFlags()
		{
			return System.Convert.ToInt32(Data[12]);
		}

		public int GetStatus()
		{
			return System.Convert.ToInt32(Data[14]);
		}

		public void SetColumnCount(int value)
		{
			Data[16] = System.Convert.ToByte(value);
		}

		public int GetColumnCount()
		{
			return System.Convert.ToInt32(Data[16]);
		}

		public void SetRowsReturned(int value)
		{
			Data[20] = System.Convert.ToByte(value);
		}

		public int GetRowsReturned()
		{
			return System.Convert.ToInt32(Data[20]);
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
