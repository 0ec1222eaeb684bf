/*
 * Links handlers into a tree over one shared statement. A root takes the statement directly; each
 * child copies its parent's stream and current encoding and adds itself to the parent's Children
 * list. Flush detaches a handler from its parent and then flushes its children, newest first. The
 * finalizer calls Flush and drops any exception it throws.
 */
using System.Collections;
using System.Resources;
using System.Text;
using System.IO;

namespace Caldevan.Data.SqlClient.Protocol
{
	internal abstract partial class ChainedHandler
	{
		protected internal ILnaStatement Stream;

		protected internal ChainedHandler Parent;

		protected internal ArrayList Children;

		protected internal bool IsFinished;

		protected internal Encoding Encoding;

		internal virtual Encoding CurrentEncoding
		{
			get
			{
				return this.Encoding;
			}
			set
			{
				this.Encoding = value;
			}
		}

		internal ChainedHandler(ILnaStatement statement)
		{
			this.Stream = statement;
		}

		internal ChainedHandler(ChainedHandler parent)
		{
			this.Stream = parent.Stream;
			this.Parent = parent;
			this.Parent.AddChild(this);
			// The encoding is copied once here, so a later change to the parent's CurrentEncoding
			// does not reach a child that already exists.
			this.Encoding = this.Parent.CurrentEncoding;
		}

		~ChainedHandler()
		{
			try
			{
				this.Flush();
			}
			catch
			{
			}
		}

		internal virtual void Flush()
		{
			if (this.Parent != null)
			{
				this.Parent.RemoveChild(this);
				this.Parent = null;
			}
			if (this.Children != null)
			{
				lock (this.Children)
				{
					// This loop ends only because each child's Flush removes that child from this
					// list through RemoveChild. That call locks the same list on the same thread,
					// which Monitor locks allow re-entrantly.
					while (this.Children.Count != 0)
					{
						ChainedHandler child = (ChainedHandler)this.Children[this.Children.Count - 1];
						if (child != null)
						{
							child.Flush();
						}
					}
				}
				this.Children = null;
			}
		}

		private void AddChild(ChainedHandler child)
		{
			if (this.Children == null) this.Children = new ArrayList();
			lock (this.Children)
			{
				this.Children.Add(child);
			}
		}

		private void RemoveChild(ChainedHandler child)
		{
			if (this.Children != null)
			{
				lock (this.Children)
				{
					this.Children.Remove(child);
				}
			}
		}

		internal void MarkFinished()
		{
			this.IsFinished = true;
		}

		internal abstract bool IsComplete();

		internal virtual ProtocolException GetNextError()
		{
			return this.b(0, 0);
		}
	}
}
