/*
 * ExtendedMessage subtype with the same byte layout whose constructors reach ExtendedMessage's,
 * plus a 1024 block-size constant.
 */
using System.IO;

namespace Caldevan.Data.SqlClient.Connector
{
	internal class LargeMessage : ExtendedMessage
	{
		public const int MaxBlockSize = 1024;

		public LargeMessage(byte[] data) : base(data)
		{
		}

		public LargeMessage()
		{
		}

		public void ReadFrom4(System.IO.Stream stream)
		{
			this.GetBodyLength();
		}
	}
}
