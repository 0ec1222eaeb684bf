/*
 * BinaryReader that reads numbers big-endian. The base reads each integer little-endian, and
 * NetworkToHostOrder swaps its bytes on little-endian hosts.
 */
using System;
using System.IO;
using System.Net;

namespace Caldevan.Data.SqlClient.Connector
{
	internal class NetworkBinaryReader : BinaryReader
	{
		internal NetworkBinaryReader(Stream stream) : base(stream)
		{
		}

		internal NetworkBinaryReader(Stream stream, System.Text.Encoding encoding) : base(stream, encoding)
		{
		}

		public override short ReadInt16()
		{
			return IPAddress.NetworkToHostOrder(base.ReadInt16());
		}

		public override int ReadInt32()
		{
			return IPAddress.NetworkToHostOrder(base.ReadInt32());
		}

		public override long ReadInt64()
		{
			return IPAddress.NetworkToHostOrder(base.ReadInt64());
		}

		public override float ReadSingle()
		{
			// The bits of the swapped integer are reused as the float, so bytes 3F 80 00 00 read
			// as 1.0.
			return System.BitConverter.ToSingle(System.BitConverter.GetBytes(ReadInt32()), 0);
		}

		public override double ReadDouble()
		{
			return System.BitConverter.ToDouble(System.BitConverter.GetBytes(ReadInt64()), 0);
		}
	}
}
