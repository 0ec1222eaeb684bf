/*
 * Describes one result column. Read fills every field from a packet in a fixed wire order, and the
 * read-only properties expose the fields afterwards. Strings are ASCII and length-prefixed, and
 * numbers are 16-bit except Length, which is 32-bit. Before Read runs, strings are null and
 * numbers are zero.
 */
using System;

namespace Caldevan.Data.SqlClient.Connector
{
	internal class FieldDescriptor
	{
		private string name;

		private short dataType;

		private int length;

		private string tableName;

		private string schemaName;

		private string catalogName;

		private short precision;

		private short scale;

		private short nullable;

		private short updatable;

		private short searchable;

		private short caseSensitive;

		private string label;

		private short displaySize;

		private short flags;

		internal virtual string Name
		{
			get
			{
				return name;
			}
		}

		internal virtual short DataType
		{
			get
			{
				return dataType;
			}
		}

		internal virtual int Length
		{
			get
			{
				return length;
			}
		}

		internal virtual string TableName
		{
			get
			{
				return tableName;
			}
		}

		internal virtual string SchemaName
		{
			get
			{
				return schemaName;
			}
		}

		internal virtual string CatalogName
		{
			get
			{
				return catalogName;
			}
		}

		internal virtual short Precision
		{
			get
			{
				return precision;
			}
		}

		internal virtual short Scale
		{
			get
			{
				return scale;
			}
		}

		internal virtual short Nullable
		{
			get
			{
				return nullable;
			}
		}

		internal virtual short Updatable
		{
			get
			{
				return updatable;
			}
		}

		internal virtual short Searchable
		{
			get
			{
				return searchable;
			}
		}

		internal virtual short CaseSensitive
		{
			get
			{
				return caseSensitive;
			}
		}

		internal virtual string Label
		{
			get
			{
				return label;
			}
		}

		internal virtual short DisplaySize
		{
			get
			{
				return displaySize;
			}
		}

		internal virtual short Flags
		{
			get
			{
				return flags;
			}
		}

		/// <summary>
		/// The order of these reads is the wire layout: name, data type, length, table, schema,
		/// catalog, precision, scale, nullable, updatable, searchable, case sensitivity, label,
		/// display size, flags. Reading one field out of place misaligns every later field and
		/// every descriptor that follows in the same packet.
		/// </summary>
		internal void Read(PacketReader reader)
		{
			name = reader.ReadLengthPrefixedString(ProtocolConstants.AsciiEncoding);
			dataType = reader.ReadInt16();
			length = reader.ReadInt32();
			tableName = reader.ReadLengthPrefixedString(ProtocolConstants.AsciiEncoding);
			schemaName = reader.ReadLengthPrefixedString(ProtocolConstants.AsciiEncoding);
			catalogName = reader.ReadLengthPrefixedString(ProtocolConstants.AsciiEncoding);
			precision = reader.ReadInt16();
			scale = reader.ReadInt16();
			nullable = reader.ReadInt16();
			updatable = reader.ReadInt16();
			searchable = reader.ReadInt16();
			caseSensitive = reader.ReadInt16();
			label = reader.ReadLengthPrefixedString(ProtocolConstants.AsciiEncoding);
			displaySize = reader.ReadInt16();
			flags = reader.ReadInt16();
		}
	}
}
