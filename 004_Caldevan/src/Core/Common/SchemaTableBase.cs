using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Core.Common
{
	/// <summary>
	/// Builds one catalog collection as a DataTable: Init keeps the request, RunSchema sets up the
	/// catalog commands (InitializeCommand), runs each one, makes the columns (DefineColumns) and
	/// copies every accepted reader row (IsUserIndex/HasName) into the table (FillRow). Same steps
	/// as the other stack's collection base (Initialize, GetSchemaTable, Dispose) and as
	/// TableBuilder (Initialize, Build, Dispose).
	/// </summary>
	internal abstract class SchemaTableBase : IDisposable
	{
		internal const string Revision = "$Revision$";

		protected string collectionName;
		protected string[] restrictionValues;
		/// <summary>
		/// The public connection the catalog commands are created on.
		/// </summary>
		protected DbConnection connection;
		/// <summary>
		/// The pooled connection behind it (its options decide the schema options).
		/// </summary>
		protected PooledConnection CommandObject;
		/// <summary>
		/// Whether the catalog calls take a catalog argument.
		/// </summary>
		protected bool isSystemCallSafe = true;
		/// <summary>
		/// The catalog requests, run in order; their rows go into the same table.
		/// </summary>
		protected SchemaTableOptions[] Commands;
		/// <summary>
		/// The data table being built.
		/// </summary>
		protected DataTable schemaTableLegacy;
		/// <summary>
		/// The reader on the catalog request that is being read.
		/// </summary>
		protected DbDataReader spDatReader;

		protected DataTable resultTable
		{
			get { return schemaTableLegacy; }
		}

		protected DbDataReader resultRow
		{
			get { return spDatReader; }
		}

		internal virtual void Init(string name, string[] restrictions, DbConnection outerConnection, PooledConnection pooledConnection)
		{
			collectionName = name;
			restrictionValues = restrictions;
			connection = outerConnection;
			CommandObject = pooledConnection;
		}

		/// <summary>
		/// Sets Commands. The base sets none, which gives a table with no rows.
		/// </summary>
		protected virtual void InitializeCommand()
		{
		}

		/// <summary>
		/// Replaces Commands with one request on a new command of the connection.
		/// </summary>
		protected SchemaTableOptions CreateSingleQuery()
		{
			SchemaTableOptions query = new SchemaTableOptions();
			query.Command = connection.CreateCommand();
			Commands = new SchemaTableOptions[] { query };
			return query;
		}

		/// <summary>
		/// The restriction at index, or null when none was given there.
		/// </summary>
		protected string GetTextParam(int index)
		{
			if (restrictionValues == null || index >= restrictionValues.Length)
			{
				return null;
			}
			return restrictionValues[index];
		}

		internal DataTable RunSchema()
		{
			InitializeCommand();
			schemaTableLegacy = new DataTable(collectionName);
			schemaTableLegacy.Locale = CultureInfo.InvariantCulture;
			bool columnsDefined = false;
			if (Commands != null)
			{
				foreach (SchemaTableOptions query in Commands)
				{
					spDatReader = query.Command.ExecuteReader();
					if (!columnsDefined)
					{
						DefineColumns();
						columnsDefined = true;
					}
					object[] dataRow = new object[spDatReader.FieldCount];
					while (spDatReader.Read())
					{
						spDatReader.GetValues(dataRow);
						if (!IsUserIndex(dataRow, query))
						{
							continue;
						}
						object[] temp = new object[schemaTableLegacy.Columns.Count];
						FillRow(dataRow, temp, query);
						schemaTableLegacy.Rows.Add(temp);
					}
					spDatReader.Close();
					spDatReader = null;
				}
			}
			if (!columnsDefined)
			{
				DefineColumns();
			}
			schemaTableLegacy.AcceptChanges();
			return schemaTableLegacy;
		}

		/// <summary>
		/// The base takes the reader's columns as they come.
		/// </summary>
		protected virtual void DefineColumns()
		{
			if (spDatReader == null)
			{
				return;
			}
			for (int i = 0; i < spDatReader.FieldCount; i++)
			{
				schemaTableLegacy.Columns.Add(spDatReader.GetName(i), spDatReader.GetFieldType(i));
			}
		}

		protected virtual bool IsUserIndex(object[] dataRow, SchemaTableOptions options)
		{
			return HasName(dataRow, options);
		}

		/// <summary>
		/// The base keeps every row.
		/// </summary>
		protected virtual bool HasName(object[] dataRow, Restrictions restrictions)
		{
			return true;
		}

		protected virtual void FillRow(object[] dataRow, object[] temp, SchemaTableOptions options)
		{
			FillRow(dataRow, temp, (Restrictions)options);
		}

		/// <summary>
		/// The base copies by position.
		/// </summary>
		protected virtual void FillRow(object[] dataRow, object[] temp, Restrictions restrictions)
		{
			Array.Copy(dataRow, temp, Math.Min(dataRow.Length, temp.Length));
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (spDatReader != null)
				{
					spDatReader.Close();
					spDatReader = null;
				}
				Commands = null;
				connection = null;
				schemaTableLegacy = null;
			}
		}
	}

	/// <summary>
	/// One catalog request of a collection: the command that is run.
	/// </summary>
	internal class Restrictions
	{
		internal DbCommand Command;
	}

	/// <summary>
	/// The request as the SchemaInfo.cs classes take it in FillRow and IsUserIndex.
	/// </summary>
	internal sealed class SchemaTableOptions : Restrictions
	{
	}
}
