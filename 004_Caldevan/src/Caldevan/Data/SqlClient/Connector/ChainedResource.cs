/*
 * Forms a tree of resources sharing one connection. A child built from another resource registers
 * with it and copies its encoding, and flushing a node detaches it from its parent and flushes its
 * children, newest first.
 */
using System;

using System.Collections;

using System.Text;

namespace Caldevan.Data.SqlClient.Connector
{
	internal abstract partial class ChainedResource
	{
		protected internal ArrayList children;
		protected internal bool isDone;
		protected internal Encoding encoding;
		protected internal ChainedResource parent;
		protected internal ILnaConnection connection;

		internal abstract bool IsFlushed();

		internal virtual Encoding TextEncoding {
			get {
				return encoding;
			}
			set {
				encoding = value;
			}
		}


		internal ChainedResource(ILnaConnection owner)
		{
			connection = owner;
		}


		internal ChainedResource(ChainedResource origin)
		{
			connection = origin.connection;
			parent = origin;
			parent.AddChild(this);
			encoding = parent.TextEncoding;
		}


		/// <summary>
		/// Exceptions are swallowed because an exception escaping a finalizer ends the process.
		/// </summary>
		~ChainedResource()
		{
			try {
				Flush();
			} catch (System.Exception) {
			}}


		internal virtual void Flush()
		{
			if (parent != null) {
				parent.RemoveChild(this);
				parent = null;
			}
			if (children != null) {
				lock (children) {
					// Each child's Flush calls RemoveChild on this node, which shrinks the list
					// and ends the loop; the same thread re-enters the lock, so it does not block.
					while (children.Count != 0) {
						ChainedResource child = (ChainedResource)children[children.Count - 1];
						if (child != null)
							child.Flush();
					}
				}
				children = null;
			}
		}


		private void AddChild(ChainedResource child)
		{
			if (children == null)
				children = new ArrayList();
			lock (children) {
				children.Add(child);
			}
		}


		private void RemoveChild(ChainedResource child)
		{
			if (children != null) {
				lock (children) {
					children.Remove(child);
				}
			}
		}


		internal void MarkCompleted()
		{
			isDone = true;
		}


		internal virtual ProtocolException GetError()
		{
			return CreateError(0, 0);
		}
	}
}
