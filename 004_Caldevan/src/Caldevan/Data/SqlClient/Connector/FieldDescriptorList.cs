/*
 * Gives indexed and by-id access to column descriptors, and an empty list reports Count 0.
 */
using System.Collections;

namespace Caldevan.Data.SqlClient.Connector
{
	internal partial class FieldDescriptorList
	{
		private FieldDescriptor[] entries;

		private Hashtable byId;

		internal virtual int Count
		{
			get
			{
				if (entries == null)
				{
					return 0;
				}
				return entries.Length;
			}
		}

		internal FieldDescriptor GetEntry(int index)
		{
			return entries[index];
		}

		internal FieldDescriptor FindEntry(short id)
		{
			if (this.byId == null)
			{
				return null;
			}
			// Hashtable compares boxed keys, so a short id only matches entries stored under short
			// keys. A missing id yields null.
			return (FieldDescriptor)this.byId[id];
		}
	}
}
