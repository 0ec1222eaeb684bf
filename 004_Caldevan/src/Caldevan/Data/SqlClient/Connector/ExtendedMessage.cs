/*
 * Adds a body length at byte 4 and a command type at byte 8 to ResponseMessage's layout, each held
 * in a single byte.
 */
using System;

namespace Caldevan.Data.SqlClient.Connector
{
	internal class ExtendedMessage : ResponseMessage
	{
		public const int TypeOffset = 8;

		private const int BodyLengthIndex = 4;

		private const int CommandTypeIndex = 8;

		public ExtendedMessage()
		{
		}

		public ExtendedMessage(byte[] data)
		{
			Data = data;
		}

		public void SetBodyLength(int value)
		{
			// Convert.ToByte throws OverflowException below 0 or above 255, so a body length over
			// 255 cannot be stored.
			Data[4] = System.Convert.ToByte(value);
		}

		public void SetCommandType(int value)
		{
			Data[8] = System.Convert.ToByte(value);
		}

		public int GetBodyLength()
		{
			return Data[4];
		}

		public int GetCommandType()
		{
			return Data[8];
		}
	}
}
