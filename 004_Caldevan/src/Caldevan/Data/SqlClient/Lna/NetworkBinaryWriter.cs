using System;
using System.IO;
using System.Text;
using System.Net;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary> This class wraps a stream and writes numbers in network
	/// byte order.
	/// 
	/// Note: the LNA protocol uses shorts to convey unsigned ranges.
	/// </summary>
	internal class NetworkBinaryWriter : System.IO.BinaryWriter
	{
		internal NetworkBinaryWriter()
		{
		}

		internal NetworkBinaryWriter(System.IO.Stream output) : base(output)
		{
		}

		internal NetworkBinaryWriter(System.IO.Stream output, System.Text.Encoding enc) : base(output, enc)
		{
		}

		public override void Write(System.Int16 n)
		{
			base.Write(System.Net.IPAddress.HostToNetworkOrder(n));
		}

		public override void Write(System.Int32 n)
		{
			base.Write(System.Net.IPAddress.HostToNetworkOrder(n));
		}

		public override void Write(System.Int64 n)
		{
			base.Write(System.Net.IPAddress.HostToNetworkOrder(n));
		}
		
		public override void Write(System.Single n)
		{
			base.Write(System.Net.IPAddress.HostToNetworkOrder(System.BitConverter.ToInt32(System.BitConverter.GetBytes(n), 0)));
		}
		
		public override void Write(System.Double n)
		{
			base.Write(System.Net.IPAddress.HostToNetworkOrder(BitConverter.ToInt64(BitConverter.GetBytes(n), 0)));
		}
	}
}
