/*
 * Mirrors NetworkBinaryReader by converting numbers to big-endian before BinaryWriter writes them,
 * so the int 1 goes out as 00 00 00 01.
 */
using System;
using System.IO;
using System.Net;

namespace Caldevan.Data.SqlClient.Connector
{
	internal class NetworkBinaryWriter : BinaryWriter
	{
		/// <summary>
		/// With no stream given, BinaryWriter writes to Stream.Null.
		/// </summary>
		internal NetworkBinaryWriter()
		{
		}

		internal NetworkBinaryWriter(Stream stream) : base(stream)
		{
		}

		internal NetworkBinaryWriter(Stream stream, System.Text.Encoding encoding) : base(stream, encoding)
		{
		}

		public override void Write(short value)
		{
			base.Write(IPAddress.HostToNetworkOrder(value));
		}

		public override void Write(int value)
		{
			base.Write(IPAddress.HostToNetworkOrder(value));
		}

		public override void Write(long value)
		{
			base.Write(IPAddress.HostToNetworkOrder(value));
		}

		public override void Write(float value)
		{
			// Floats and doubles are written by swapping their raw bit patterns, matching
			// ReadSingle and ReadDouble in the reader.
			base.Write(IPAddress.HostToNetworkOrder(System.BitConverter.ToInt32(System.BitConverter.GetBytes(value), 0)));
		}

		public override void Write(double value)
		{
			base.Write(IPAddress.HostToNetworkOrder(System.BitConverter.ToInt64(System.BitConverter.GetBytes(value), 0)));
		}
	}
}
