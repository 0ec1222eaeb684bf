/*
 * Fixes a 14-byte header size and a 16384-byte floor for buffers in Initialize, which the
 * constructor calls. Both allocators round small requests up to that floor.
 */
namespace Caldevan.Data.SqlClient.Connector
{
	internal class BufferSizes
	{
		internal int MaxBufferSize;

		internal int HeaderSize;

		internal Core.Common.ConnectionStatistics Message;

		internal BufferSizes()
		{
			this.Initialize();
		}

		private void Initialize()
		{
			MaxBufferSize = 16384;
			this.HeaderSize = 14;
		}

		internal byte[] AllocateHeader()
		{
			return new byte[this.HeaderSize];
		}

		internal byte[] AllocateBuffer(int size)
		{
			// A request for 100 bytes gets 16384 bytes, while a request for 20000 gets exactly
			// 20000.
			if (size < MaxBufferSize)
			{
				return new byte[MaxBufferSize];
			}
			return new byte[size];
		}

		internal byte[] AllocateLargeBuffer(int size)
		{
			if (size < MaxBufferSize)
			{
				return new byte[MaxBufferSize];
			}
			return new byte[size];
		}
	}
}
