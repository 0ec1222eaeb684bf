/*
 * Ordered list of messages. Add appends at the end, and GetItem and GetResponse cast the stored
 * entry on the way out.
 */
using System;
using System.Collections;

namespace Caldevan.Data.SqlClient.Connector
{
	internal class MessageList
	{
		public int ItemCount;

		private ArrayList items;

		public MessageList()
		{
			this.ItemCount = 1;
			items = new ArrayList(this.ItemCount);
		}

		public MessageList(Message message)
		{
			if (items == null)
			{
				this.ItemCount = 0;
				items = new ArrayList(this.ItemCount);
			}
			this.Add(message);
		}

		public void Add(Message message)
		{
			this.ItemCount++;
			items.Insert(items.Count, message);
		}

		public void ReadFrom(System.IO.Stream stream)
		{
		}

		public int GetCount()
		{
			// Counts the stored items. ItemCount is kept separately and starts at 1 or 0,
			// depending on the constructor.
			return items.Count;
		}

		public Message GetItem(int index)
		{
			return (Message)items[index];
		}

		public ResponseMessage GetResponse(int index)
		{
			// Throws InvalidCastException if the stored item is not a ResponseMessage.
			return (ResponseMessage)items[index];
		}
	}
}
