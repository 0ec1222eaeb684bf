/*
 * Asks each registered node in turn to add results for a key. When rotation is on it starts at key
 * modulo the node count, and it throws if no node added anything.
 */
using System.Collections;




namespace Caldevan.Data.SqlClient.Connector
{
	internal class Dispatcher
	{
		internal const string RevisionTag = "$Revision$";

		private bool tryAll = true;


		internal bool TryAll {
			get {
				return tryAll;
			}
		}


		private bool rotate = true;


		internal bool Rotate {
			get {
				return rotate;
			}
		}


		private ArrayList nodes = new ArrayList();


		internal ArrayList Nodes {
			get {
				return nodes;
			}
		}


		private bool disabled = false;


		internal bool Disabled {
			get {
				return disabled;
			}
		}


		internal Dispatcher(Node node)
		{
			nodes.Add(node);
		}


		internal void Dispatch(int key,
		                      ArrayList results,
							  string name)
		{
			if (disabled)
				return;
			int start = 0,
				visited = 0;
			if (rotate)
				start = key % nodes.Count;
			int index = start;
			do {
				Node node = ((Node)(nodes[index]));
				int before = results.Count;
				node.Resolve(key, results);
				// With tryAll true this never breaks, so every node is queried; for key 7 and 3
				// nodes the order is 1, 2, 0.
				if (!tryAll && before != results.Count)
					break;

				if ((index + 1) == nodes.Count) {
					index = 0;
				}

				else {
					++index;
				}
				visited++;
			} while (visited < nodes.Count);
			if (results.Count == 0) {
				throw ErrorFactory.InvalidMixedSecureCredentialAndAuthentication(name);
			}
		}
	}
}
