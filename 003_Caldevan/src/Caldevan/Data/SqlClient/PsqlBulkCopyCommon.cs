/*
 * ColumnInfo describes one column's name, type code, precision, scale, length, nullability,
 * identity flag and server length. Each constructor fills a different subset and leaves the rest
 * at their defaults. ColumnGroupCollection stores ColumnInfo arrays under string keys.
 */
using System;
using System.Collections.Specialized;

using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
	/// <exclude/>
	internal class ColumnInfo
	{
        private bool isIdentity;
        /// <summary>
        /// Constructors that take no type keep this code 12.
        /// </summary>
        private short type = 12;
        private byte precision = 0;
        private short scale = 0;
        private int length = 0;
        private string name = string.Empty;
        private bool allowDbNull = true;
        private int serverLength = 0;

        internal ColumnInfo()
        {
        }

		/// <summary>
		/// The value passed as unicode is stored as the type code. PsqlBulkCopy passes result
		/// column 4 here, with 100 as the client length.
		/// </summary>
		internal ColumnInfo(string serverName, short unicode, int clientLength, int serverLength)
		{
            this.serverLength = serverLength;
            type = unicode;
            length = clientLength;
            name = serverName;
        }

        internal ColumnInfo(string serverName, short type, int clientLength)
        {
            this.type = type;
            length = clientLength;
            name = serverName;
        }

        internal ColumnInfo(string serverName, ServerConnection connection, int clientLength)
        {
            // The type is always 12 here, whatever connection is passed.
            type = 12;
            length = clientLength;
            name = serverName;
        }

        /// <summary>
        /// The serverLength argument goes into length, and the serverLength field stays 0.
        /// </summary>
        internal ColumnInfo(string serverName, short type, int serverLength, byte precision, short scale, bool allowDBNull, bool isIdentity)
        {
            this.type = type;
            this.precision = precision;
            this.scale = scale;
            length = serverLength;
            name = serverName;
            allowDbNull = allowDBNull;
            this.isIdentity = isIdentity;
        }

        internal short DataType
        {
            get { return type; }
            set { type = value; }
        }

        internal byte Precision
        {
            get { return precision; }
            set { precision = value; }
        }

        internal int Length
        {
            get { return length; }
            set { length = value; }
        }

        internal string Name
        {
            get { return name; }
            set { name = value; }
        }

        internal bool AllowDbNull
        {
            get { return allowDbNull; }
            set { allowDbNull = value; }
        }
    }

	/// <exclude/>
	internal class ColumnGroupCollection : NameObjectCollectionBase
	{
        /// <summary>
        /// InvariantCulture comparison is case-sensitive, so "Col" and "col" are separate keys.
        /// </summary>
        internal ColumnGroupCollection() : base(StringComparer.InvariantCulture)
        {
        }

        internal void AddColumns(string name, ColumnInfo[] columns)
        {
            // BaseAdd also adds under a key that already exists. GetColumns then returns the first
            // array stored for it, or null when the key is absent.
            BaseAdd(name, columns);
        }

        internal ColumnInfo[] GetColumns(string name)
        {
            return (ColumnInfo[])BaseGet(name);
        }
	}
}
