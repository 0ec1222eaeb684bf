using System;
using System.Text;
using System.Net;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary> This class wraps a stream and reads numbers in network
	/// byte order.
	/// 
	/// Note: the LNA protocol uses shorts to convey unsigned ranges.
	/// </summary>
	internal class NetworkBinaryReader : System.IO.BinaryReader
	{
        /// <summary>
        /// Initializes a new instance of the NetworkBinaryReader class based on the specified 
        /// stream and using UTF-8 encoding. 
        /// 
        /// </summary>
        /// <param name="input">
        /// The input stream. 
        ///Exceptions:
        ///  System.ArgumentException: The stream does not support reading, is null, or is
        ///already closed.
        /// </param>
		internal NetworkBinaryReader(System.IO.Stream input)
			: base(input)
		{
		}

		
        /// <summary>
        /// Initializes a new instance of the NetworkBinaryReader class based on the specified
        /// stream and character encoding.
        /// 
        /// </summary>
        /// <param name="input">
        /// The input stream. 
        ///Exceptions:
        ///  System.ArgumentException: The stream does not support reading, is null, or is
        ///already closed.
        ///  
        /// 
        /// </param>
        /// <param name="enc">
        /// The character encoding to use. 
        ///Exceptions:
        ///  System.ArgumentNullException: The encoding is null.
        ///
        /// </param>
		internal NetworkBinaryReader(System.IO.Stream input, System.Text.Encoding enc)
			: base(input, enc)
		{
		}

		/// <summary>
		/// Reads a 16-bit Network-ordered short integer from the underlying stream.
		/// </summary>
		/// <returns>16 bit signed short integer</returns>
		public override System.Int16 ReadInt16()
		{
			return System.Net.IPAddress.NetworkToHostOrder(base.ReadInt16());
		}

        /// <summary>
        /// Reads a 32-bit Network-ordered integer from the underlying stream.
        /// </summary>
        /// <returns></returns>
		public override System.Int32 ReadInt32()
		{
			return System.Net.IPAddress.NetworkToHostOrder(base.ReadInt32());
		}

        /// <summary>
        /// Reads a 64-bit Network-ordered integer from the underlying stream.
        /// </summary>
        /// <returns></returns>
		public override System.Int64 ReadInt64()
		{
			return System.Net.IPAddress.NetworkToHostOrder(base.ReadInt64());
		}

        /// <summary>
        /// reads a 4-byte Network-ordered single.
        /// </summary>
        /// <returns></returns>
		public override System.Single ReadSingle()
		{
			return BitConverter.ToSingle(BitConverter.GetBytes(ReadInt32()), 0);
		}

        /// <summary>
        /// reads an 8-byte Network-ordered double.
        /// </summary>
        /// <returns></returns>
		public override System.Double ReadDouble()
		{
			return BitConverter.ToDouble(BitConverter.GetBytes(ReadInt64()), 0);
		}
	}
}
