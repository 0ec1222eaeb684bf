/*
 * Maps a table name to its ColumnInfo array using case-sensitive invariant-culture matching.
 * GetColumns returns null for an unknown name.
 */
using System.Collections.Specialized;

namespace Caldevan.Data.SqlClient {
	class ColumnInfoCollection : NameObjectCollectionBase {
		internal ColumnInfoCollection():base(System.StringComparer.InvariantCulture) {   
		}

		internal void AddColumns(string tableName, ColumnInfo[] tableInfo) {
      BaseAdd(tableName, tableInfo);
		}

		internal ColumnInfo[] GetColumns(string tableName)
		{
			return (ColumnInfo[])BaseGet(tableName);
		}
	}
}
