/*
 * Message with a status code at byte 0 and a row count at byte 2. ReadResult uses the status code
 * as a pass count to pull handshake modes and a payload out of Data.
 */
using System;
using System.IO;

namespace Caldevan.Data.SqlClient.Connector
{
	internal class ResponseMessage : Message
	{
		public const int KindSession = 1;

		public const int KindError = 2;

		public const int HeaderSize = 12;

		public const int OffsetSize = 4;

		private const int StatusIndex = 0;

		private const int RowCountIndex = 2;

		public ResponseMessage()
		{
		}

		public ResponseMessage(byte[] data)
		{
			Data = data;
		}

		public void SetRowCount(int value)
		{
			Data[2] = System.Convert.ToByte(value);
		}

		public void SetStatusCode(int value)
		{
			Data[0] = System.Convert.ToByte(value);
		}

		public int GetRowCount()
		{
			return Data[2];
		}

		public int GetStatusCode()
		{
			return Data[0];
		}

		public void ReadFrom2(System.IO.Stream stream)
		{
		}

		public Message ReadResult(Handshake handshake)
		{
			try
			{
				int count = this.GetStatusCode();
				for (int i = 0; i < count; i++)
				{
					// Every pass checks byte 8. On the first pass, kind 2 copies the current and
					// expected modes from bytes 20 and 24 into handshake.
					int kind = System.Convert.ToInt32(Data[8]);
					if (i == 0 && kind == 2)
					{
						int currentIndex = 20;
						int expectedIndex = 24;
						handshake.currentMode = System.Convert.ToInt32(Data[currentIndex]);
						handshake.expectedMode = System.Convert.ToInt32(Data[expectedIndex]);
					}
					else if (i == 1)
					{
						// The second pass returns everything from byte 36 on, so 50 bytes of Data
						// give a 14-byte message. Shorter data throws and, like any error here,
						// returns null.
						byte[] body = new byte[Data.Length - 36];
						int position = 0;
						for (int j = 36; j < Data.Length; j++)
						{
							body[position++] = Data[j];
						}
						return new Message(body);
					}
				}
			}
			catch
			{
			}
			return null;
		}
	}
}
