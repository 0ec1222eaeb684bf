/*
 * Keeps an ordered list of ChannelState objects, starting with the one passed to the constructor,
 * and spreads a hash lookup over them. Distribute starts at an index picked from the hash and
 * visits each state at most once around the list. Each state appends to the shared results list.
 * When the group is not multithreaded, the walk stops after the first state that added something.
 * If nothing was added at all, the error built from the name is thrown.
 */
using System.Collections;

namespace Caldevan.Data.SqlClient.Protocol
{
	internal class ChannelGroup
	{
		internal const string RevisionTag = "$Revision$";

		private bool multithreaded = true;

		private bool balanced = true;

		private bool disposed = false;

		private System.Collections.ArrayList states = new System.Collections.ArrayList();

		internal ChannelGroup(ChannelState state)
		{
			this.states.Add(state);
		}

		internal bool IsMultithreaded
		{
			get
			{
				return this.multithreaded;
			}
		}

		internal bool IsBalanced
		{
			get
			{
				return this.balanced;
			}
		}

		internal ArrayList Connections
		{
			get
			{
				return this.states;
			}
		}

		internal bool IsDisposed
		{
			get
			{
				return this.disposed;
			}
		}

		internal void Distribute(int hash, System.Collections.ArrayList results, string name)
		{
			// A disposed group returns at once: results stays as passed and no error is thrown.
			if (!this.disposed)
			{
				int start = 0;
				int visited = 0;
				if (this.balanced)
				{
					// The start is picked by hash, so a hash can throw if states is empty (modulo
					// by zero). A negative hash is wrapped into the valid index range.
					start = ((hash % this.states.Count) + this.states.Count) % this.states.Count;
				}
				// With 3 states and hash 7, the start is 1 and the visit order is 1, 2, 0. With
				// hash -4, the start is (-1 + 3) % 3 = 2, then 0, 1.
				int index = start;
				do
				{
					ChannelState state = (ChannelState)this.states[index];
					int count = results.Count;
					state.Collect(hash, results);
					// Comparing the count before and after Collect is how the loop detects that
					// this state contributed rows.
					if (!this.multithreaded && results.Count != count)
					{
						break;
					}
					if (index + 1 == this.states.Count)
					{
						index = 0;
					}
					else
					{
						index++;
					}
					visited++;
				}
				while (visited < this.states.Count);
				if (results.Count == 0)
				{
					throw Caldevan.Data.SqlClient.ErrorFactory.b(name);
				}
			}
		}
	}
}
