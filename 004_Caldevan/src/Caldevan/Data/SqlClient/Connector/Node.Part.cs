using System.Collections;

namespace Caldevan.Data.SqlClient.Connector
{
	internal partial class Node
	{
		/// <summary>
		/// Adds a connection descriptor for each TCP/IP address of this node to results. With the
		/// third option on, the walk starts at key modulo the item count; with the first option
		/// off it stops at the first address that adds one; with the second option on nothing is
		/// added.
		/// </summary>
		internal void Resolve(int key, ArrayList results)
		{
			if (secondOption)
			{
				return;
			}
			int start = 0;
			int visited = 0;
			if (thirdOption)
			{
				start = key % items.Count;
			}
			int index = start;
			do
			{
				ServerAddress address = (ServerAddress)items[index];
				int before = results.Count;
				if (address.Protocol == SocketProtocol.TCPIP)
				{
					results.Add(new ConnectionDescriptor(address, connectData));
				}
				if (!firstOption && before != results.Count)
				{
					break;
				}
				index = (index + 1 == items.Count) ? 0 : index + 1;
				visited++;
			} while (visited < items.Count);
		}
	}
}
