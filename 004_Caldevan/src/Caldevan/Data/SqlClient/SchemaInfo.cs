using System;

using Core.Common;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// This class provides an object that gets expected schema column names
	/// </summary>
	class MetaDataColumnNames
	{
		/// <summary>
		/// Describes the length of a non-numeric column.
		/// 
		/// If the data column is a time, timestamp or date column, then this represents 
		/// the maximum number of ... <see cref="Scale"/>
		/// 
		/// If the data column is a character or binary column, then this is the length or size of the column
		/// </summary>
		internal static readonly string ColumnLength = "LENGTH";

		/// <summary>
		/// Optional database vendor comment
		/// </summary>
		internal static readonly string Remarks = "REMARKS";

		/// <summary>
		/// Whether null values are allowed (1, or TRUE), or not allowed (0, or FALSE)
		/// </summary>
		internal static readonly string Nullable = "NULLABLE";

		/// <summary>
		/// The owner of the SQL table
		/// </summary>
		internal static readonly string TableOwner = "TABLE_OWNER";

		internal static readonly string TableQualifier = "TABLE_QUALIFIER";

		/// <summary>
		/// The access rights granted. The possible values are DELETE, INSERT, REFERENCES, SELECT, and UPDATE.
		/// </summary>
		internal static readonly string Rights = "RIGHTS";

		/// <summary>
		///  Database User Name
		/// </summary>
		internal static readonly string UserName = "USER_NAME";

		internal static readonly string ProcedureQualifier = "PROCEDURE_QUALIFIER";
		internal static readonly string ProcedureOwner = "PROCEDURE_OWNER";

		internal static readonly string UdfQualifier = "UDF_QUALIFIER";
		internal static readonly string UdfOwner = "UDF_OWNER";
		internal static readonly string UdfName = "UDF_NAME";
		internal static readonly string UdfType = "UDF_TYPE";

		internal static readonly string NumInputParams = "NUM_INPUT_PARAMS";
		internal static readonly string NumOutputParams = "NUM_OUTPUT_PARAMS";
		internal static readonly string NumResultSets = "NUM_RESULT_SETS";

		internal static readonly string ProcedureParameterName = "PROCEDURE_PARAMETER_NAME";
		internal static readonly string ProcedureColumnName = "PROCEDURE_COLUMN_NAME";
		internal static readonly string ProcedureColumnDef = "PROCEDURE_COLUMN_DEF";
		internal static readonly string ProcedureColumnType = "PROCEDURE_COLUMN_TYPE";
		internal static readonly string ProcedureType = "PROCEDURE_TYPE";

		/// <summary>
		/// records the subcode for the datetime and interval datetime data types.
		/// </summary>
		internal static readonly string SqlDatetimeSub = "SQL_DATETIME_SUB";

		/// <summary>
		/// SQL data type, as it appears in the SQL type codes in Appendix D, “ODBC SQL
		///	Type Codes.” When SQL_DATETIME or SQL_INTERVAL is returned, the specific
		/// data type is in the SQL_DATETIME_SUB column.
		/// </summary>
		internal static readonly string SqlDataType = "SQL_DATA_TYPE";

		/// <summary>
		/// Zen data type name
		/// </summary>
		internal static readonly string TypeName = "TYPE_NAME";

		/// <summary>
		/// Default value for the column, which should be interpreted as a string
		/// when the value is enclosed in single quotes are NULL
		/// </summary>
		internal static readonly string ColumnDef = "COLUMN_DEF";

		internal static readonly string TriggerQualifier = "TRIGGER_QUALIFIER";
		internal static readonly string TriggerName = "TRIGGER_NAME";
		internal static readonly string TriggerOwner = "TRIGGER_OWNER";

		///////////////////////////////////////////////////////////
		// ForeignKeys
		///////////////////////////////////////////////////////////
		internal static readonly string PrimaryKeyTableQualifier = "PKTABLE_QUALIFIER";
		internal static readonly string PrimaryKeyTableOwner = "PKTABLE_OWNER";
		internal static readonly string PrimaryKeyTableOwnerAlt = "PK_TABLE_OWNER";
		internal static readonly string PrimaryKeyTableName = "PKTABLE_NAME";
		internal static readonly string PrimaryKeyColumnName = "PKCOLUMN_NAME";

		internal static readonly string ForeignKeyTableQualifier = "FKTABLE_QUALIFIER";
		internal static readonly string ForeignKeyTableOwner = "FKTABLE_OWNER";
		internal static readonly string ForeignKeyTableOwnerAlt = "FK_TABLE_OWNER";
		internal static readonly string ForeignKeyTableName = "FKTABLE_NAME";
		internal static readonly string ForeignKeyColumnName = "FKCOLUMN_NAME";

		internal static readonly string KeySeq = "KEY_SEQ";

		///////////////////////////////////////////////////////////
		// Indexes
		///////////////////////////////////////////////////////////
		internal static readonly string DuplicatesAllowed = "DUPLICATES_ALLOWED";

		internal static readonly string IndexQualifier = "INDEX_QUALIFIER";

		internal static readonly string NonUnique = "NON_UNIQUE";
		internal static readonly string SeqInIndex = "SEQ_IN_INDEX";
		internal static readonly string IndexType = "INDEX_TYPE";

		internal static readonly string ColumnType = "COLUMN_TYPE";

		internal static readonly string Precision = "PRECISION";
		internal static readonly string Radix = "RADIX";
		internal static readonly string CharOctetLength = "CHAR_OCTET_LENGTH";
		internal static readonly string Scale = "SCALE";

		internal static readonly string PrimaryKeyTableCat = "PKTABLE_CAT";
		internal static readonly string ForeignKeyTableCat = "FKTABLE_CAT";
	}


    /// <summary>
	/// This is the base class used for pulling schema information from the Zen server.
	/// </summary>
	abstract partial class MetaDataCommandBase : SchemaTableBase
	{
		/// <summary>
		/// A SQL list fragment meant to be placed inside an IN (...) clause. The repeated entries
		/// do not change the result of such a filter.
		/// </summary>
		protected const string ExcludedOwners = "'SYS', 'SYSTEM', 'SYSTEM', 'SYSTEM', 'SYSMAN', 'SYSTEM','CTXSYS', 'SYSTEM','MDSYS', 'SYSTEM','OLAPSYS', 'SYSTEM', 'ORDSYS', 'SYSTEM','OUTLN', 'SYSTEM', 'WKSYS', 'SYSTEM','WMSYS', 'SYSTEM','XDB', 'SYSTEM','ORDPLUGINS', 'SYSTEM', 'DBSNMP', 'SYSTEM', 'EXFSYS', 'SYSTEM', 'TSMSYS', 'SYSTEM', 'USER'";
		internal const string BaseRevision = "$Revision$";
		static Regex re = null; 

		protected ServerConnection InternalConnection
		{
			get
			{
				return CommandObject as ServerConnection;
			}
		}


		internal MetaDataCommandBase()
		{
			// Metadata commands start with isSystemCallSafe set to false.
			isSystemCallSafe = false;
		}

		protected static Regex SizeRegex
		{
			get
			{
				// Lazy initialisation without a lock; a race can only build two equal Regex
				// objects, and one of them is kept.
				if (MetaDataCommandBase.re == null)
				{
					// Matches a parenthesised size such as "(10)" in a type name.
					MetaDataCommandBase.re = new Regex(@"\([0-9]+\)", RegexOptions.IgnoreCase);
				}

				return MetaDataCommandBase.re;
			}
		}

		internal static string NormalizeTimestampType(string dbTypeName)
		{
			// Only names that start with TIMESTAMP (case-insensitive) and are longer than it are
			// reduced. For example "TIMESTAMP(7)" goes on to GetBaseTypeOfTimeStamp, while plain
			// "TIMESTAMP" is returned unchanged.
			if ((String.Compare(dbTypeName, 0, "TIMESTAMP", 0, "TIMESTAMP".Length,
				true, CultureInfo.InvariantCulture) == 0) &&
				(dbTypeName.Length > "TIMESTAMP".Length))
			{
				return GetBaseTypeOfTimeStamp(dbTypeName);
			}

			return dbTypeName;
		}
		
		///////////////////////////////////////////////////////////////
		// This is matched-up to the enum PsqlDbType
		///////////////////////////////////////////////////////////////

		/// <summary>
		/// Map a Zen Database type from the system types table to a PsqlDbType value
		/// </summary>
		/// <param name="dbTypeName">The type to parse</param>
		internal static PsqlDbType ToPsqlDbType(string dbTypeName)
		{
			// check to see if this is a VARCHAR data type.
			if (String.Compare(dbTypeName, 
						"VARCHAR", true, CultureInfo.InvariantCulture) == 0)
			{
				return PsqlDbType.VarChar;
			}

			// check to see if this is a GUID data type, explcitly named that by other clients
			if (String.Compare(dbTypeName,
				"UNIQUEIDENTIFIER", true, CultureInfo.InvariantCulture) == 0)
			{
				// UNIQUEIDENTIFIER is not an enum member name, so it is mapped here before
				// Enum.Parse runs.
				return PsqlDbType.Guid;
			}

			try
			{
				// The parse is case-insensitive. Enum.Parse also accepts numeric strings, so a
				// name like "5" maps to whichever member has that value.
				return (PsqlDbType)Enum.Parse(typeof(PsqlDbType), dbTypeName, true);
			}
			catch (ArgumentException)
			{
				// because of variations on what folks call 
				// variable length character columns, if we can't find the name in the enum,
				// then assume it's varchar.
				return PsqlDbType.VarChar;
			}
		}

		/// <summary>
		/// Gives the CLR type used for a schema or result column of each provider type. Guid maps
		/// to String, and unknown types map to Object.
		/// </summary>
		internal static Type ToClrType(PsqlDbType psqldbType)
		{
			switch (psqldbType)
			{
				case PsqlDbType.Bit:
					return typeof(System.Boolean);

				case PsqlDbType.Binary:
				case PsqlDbType.LongVarBinary:
					return typeof(System.Byte[]);

				case PsqlDbType.Char:
				case PsqlDbType.LongVarChar:
				case PsqlDbType.VarChar:
				case PsqlDbType.NChar:
				case PsqlDbType.NVarChar:
				case PsqlDbType.NLongVarChar:
					return typeof(System.String);

				case PsqlDbType.Date:
				case PsqlDbType.DateTime:
				case PsqlDbType.Time:
				case PsqlDbType.Timestamp:
				case PsqlDbType.Timestamp2:
				case PsqlDbType.AutoTimestamp:
					return typeof(System.DateTime);

				case PsqlDbType.Currency:
				case PsqlDbType.Decimal:
				case PsqlDbType.Money:
				case PsqlDbType.Numeric:
				case PsqlDbType.NumericSA:
				case PsqlDbType.NumericSTS:
					return typeof(System.Decimal);

				case PsqlDbType.BFloat8:
				case PsqlDbType.Double:
				case PsqlDbType.Float:
					return typeof(System.Double);

				case PsqlDbType.BFloat4:
				case PsqlDbType.Real:
					return typeof(System.Single);

				case PsqlDbType.SmallIdentity:
				case PsqlDbType.SmallInt:
					return typeof(System.Int16);

				case PsqlDbType.Identity:
				case PsqlDbType.Integer:
					return typeof(System.Int32);

				case PsqlDbType.TinyInt:
					// TinyInt and UTinyInt both map to Byte.
					return typeof(System.Byte);

				case PsqlDbType.BigInt:
				case PsqlDbType.BigIdentity:
					return typeof(System.Int64);

				case PsqlDbType.Guid:
					return typeof(System.String);

				case PsqlDbType.UBigInt:
					return typeof(System.UInt64);

				case PsqlDbType.UInteger:
					return typeof(System.UInt32);

				case PsqlDbType.USmallInt:
					return typeof(System.UInt16);

				case PsqlDbType.UTinyInt:
					return typeof(System.Byte);

				default:
					return typeof(System.Object);
			}
		}

		protected string LookupBaseName(int paramNum, string defaultVal)
		{
			// defaultVal is ignored, and a missing parameter gives null instead of the default.
			string retValRDL = GetTextParam(paramNum);
			if (retValRDL != null)
			{
				return retValRDL;
			}

			return null;
		}

		protected string BuildAndClause(int paramNum, string columnName, PsqlCommand command)
		{
			string clause = "";
			string value = LookupBaseName(paramNum, columnName);
			// LookupBaseName gives null for a missing parameter, so only a supplied value that
			// differs from the column name adds the clause.
			if (value != null && value != columnName)
			{
				// The value is bound to the command as the parameter of the marker.
				clause = string.Format("AND {0} = ?", columnName);
				command.Parameters.Add(columnName, PsqlDbType.VarChar).Value = value;
			}

			return clause;
		}

		protected void SplitOwnerAndName(int paramNum, string defaultOwner, string defaultName, out string owner, out string name)
		{
			owner = defaultOwner;
			name = defaultName;
			string value = GetTextParam(paramNum);
			if (value != null)
			{
				// "dbo.Orders" splits into owner "dbo" and name "Orders". Any other number of
				// parts, for example "a.b.c" or "Orders", keeps the default owner and uses the
				// whole value as the name.
				string[] parts = value.Split(new char[] { '.' });
				if (parts.Length == 2)
				{
					owner = parts[0];
					name = parts[1];
					return;
				}

				name = value;
			}
		}
	}

   
	#region Original Providing Stored Procedure Implementation
	
	/// <summary>
	/// This class provides RPC_TablesSP1 calls to the server to retrieve tables.
	/// </summary>
	sealed partial class TablesMetaDataCommand : MetaDataCommandBase
	{
		private const string procName = "internalLNAsp#RPC_TablesSP1#{0}#{1}#{2}#{3}";

	}

	/// <summary>
	/// This class provides the RPC_ColumnsSP1 call to the server to retrieve
	/// column information
	/// </summary>
	sealed partial class ColumnsMetaDataCommand : MetaDataCommandBase
	{
		private const string procName = "RPC_ColumnsSP1";
	}

	/// <summary>
	/// This class provides the RPC_ForeignKeysSP1 call to the server to retrieve
	/// foreign key information
	/// </summary>
	sealed partial class ForeignKeysMetaDataCommand : MetaDataCommandBase
	{
		private const string procName = "RPC_ForeignKeysSP1";
        
		protected override void DefineColumns()
		{
			resultTable.Columns.Add(SchemaColumns.PrimaryKeyTableCatalog, typeof(string));
			// The owner column uses the alternate name PK_TABLE_OWNER, while FillRow reads the
			// server's PKTABLE_OWNER.
			resultTable.Columns.Add(MetaDataColumnNames.PrimaryKeyTableOwnerAlt, typeof(string));
			resultTable.Columns.Add(SchemaColumns.PrimaryKeyTableName, typeof(string));
			resultTable.Columns.Add(SchemaColumns.PrimaryKeyColumnName, typeof(string));

			resultTable.Columns.Add(SchemaColumns.ForeignKeyTableCatalog, typeof(string));
			resultTable.Columns.Add(MetaDataColumnNames.ForeignKeyTableOwnerAlt, typeof(string));
			resultTable.Columns.Add(SchemaColumns.ForeignKeyTableName, typeof(string));
			resultTable.Columns.Add(SchemaColumns.ForeignKeyColumnName, typeof(string));

			resultTable.Columns.Add(SchemaColumns.KeySequence, typeof(Int32));

			resultTable.Columns.Add(SchemaColumns.UpdateRule, typeof(string));
			resultTable.Columns.Add(SchemaColumns.DeleteRule, typeof(string));
			resultTable.Columns.Add(SchemaColumns.KeyName, typeof(string));

			resultTable.Columns.Add(SchemaColumns.PrimaryKeyName, typeof(string));
			resultTable.Columns.Add(SchemaColumns.Deferrability, typeof(string));
		}

		/// <summary>
		/// Each output column is found by name on both sides, so the column order of the server
		/// result and of resultTable can differ freely.
		/// </summary>
		protected override void FillRow(object[] dataRow, object[] temp, SchemaTableOptions options)
		{
			// projections for the columns and row ordering of the RPC_ForeignKeysSP1 call
			temp[resultTable.Columns.IndexOf(SchemaColumns.PrimaryKeyTableCatalog)] = dataRow[resultRow.GetOrdinal(MetaDataColumnNames.PrimaryKeyTableQualifier)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.PrimaryKeyTableName)] = dataRow[resultRow.GetOrdinal(MetaDataColumnNames.PrimaryKeyTableName)];

			temp[resultTable.Columns.IndexOf(MetaDataColumnNames.PrimaryKeyTableOwnerAlt)] = dataRow[resultRow.GetOrdinal(MetaDataColumnNames.PrimaryKeyTableOwner)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.PrimaryKeyColumnName)] = dataRow[resultRow.GetOrdinal(MetaDataColumnNames.PrimaryKeyColumnName)];

			temp[resultTable.Columns.IndexOf(SchemaColumns.ForeignKeyTableCatalog)] = dataRow[resultRow.GetOrdinal(MetaDataColumnNames.ForeignKeyTableQualifier)];
			temp[resultTable.Columns.IndexOf(MetaDataColumnNames.ForeignKeyTableOwnerAlt)] = dataRow[resultRow.GetOrdinal(MetaDataColumnNames.ForeignKeyTableOwner)];

			temp[resultTable.Columns.IndexOf(SchemaColumns.ForeignKeyTableName)] = dataRow[resultRow.GetOrdinal(MetaDataColumnNames.ForeignKeyTableName)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.ForeignKeyColumnName)] = dataRow[resultRow.GetOrdinal(MetaDataColumnNames.ForeignKeyColumnName)];

			temp[resultTable.Columns.IndexOf(SchemaColumns.KeySequence)] = dataRow[resultRow.GetOrdinal(MetaDataColumnNames.KeySeq)];


			temp[resultTable.Columns.IndexOf(SchemaColumns.UpdateRule)] = dataRow[resultRow.GetOrdinal(SchemaColumns.UpdateRule)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.DeleteRule)] = dataRow[resultRow.GetOrdinal(SchemaColumns.DeleteRule)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.KeyName)] = dataRow[resultRow.GetOrdinal(SchemaColumns.KeyName)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.PrimaryKeyName)] = dataRow[resultRow.GetOrdinal(SchemaColumns.PrimaryKeyName)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.Deferrability)] = dataRow[resultRow.GetOrdinal(SchemaColumns.Deferrability)];
		}
	}

	/// <summary>
	/// This class provides the RPC_StatisticsSP1 call to the server to retrieve
	/// information on indexes and bitmaps.
	/// </summary>
	sealed partial class StatisticsMetaDataCommand : MetaDataCommandBase
	{
		private const string procName = "RPC_StatisticsSP1";

		protected override void DefineColumns()
		{
			resultTable.Columns.Add(MetaDataColumnNames.TableQualifier, typeof(string));
			resultTable.Columns.Add(MetaDataColumnNames.TableOwner, typeof(string));
			resultTable.Columns.Add(SchemaColumns.TableName, typeof(string));
			resultTable.Columns.Add(SchemaColumns.IndexQualifier, typeof(string));
			resultTable.Columns.Add(SchemaColumns.IndexName, typeof(string));
			resultTable.Columns.Add(SchemaColumns.Unique, typeof(bool));

			resultTable.Columns.Add(SchemaColumns.IndexType, typeof(string));

			resultTable.Columns.Add(SchemaColumns.OrdinalPosition, typeof(int));

			resultTable.Columns.Add(SchemaColumns.ColumnName, typeof(string));
			resultTable.Columns.Add(SchemaColumns.SortOrder, typeof(string));
			resultTable.Columns.Add(SchemaColumns.Cardinality, typeof(long));
			resultTable.Columns.Add(SchemaColumns.Pages, typeof(int));
			resultTable.Columns.Add(SchemaColumns.Filter, typeof(string));
		}

		/// <summary>
		/// Index and bitmap statistics caused the Zen engine to report weirdness
		/// in some cases.  This function removes the "no index" rows from the
		/// results.
		/// </summary>
		/// <param name="dataRow"></param>
		protected override bool IsUserIndex(object[] dataRow, SchemaTableOptions options)
		{
			// Rows with no index name are dropped.
			if (dataRow[resultRow.GetOrdinal(SchemaColumns.IndexName)] == null)
			{
				return false;
			}

			string indexNum = dataRow[resultRow.GetOrdinal(SchemaColumns.IndexType)].ToString();

			// Index type 0 is reported by the server for rows that are not indexes, so those rows
			// are dropped.
			if (indexNum == ((short)0).ToString())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// massages the contents of the results returned for an 'indexes' call
		/// so that it conforms to the caldevan client schema column expectations
		/// </summary>
		/// <param name="temp"></param>
		protected override void FillRow(object[] dataRow, object[] temp, SchemaTableOptions options)
		{
			// projections for the columns and row ordering of the RPC_StatisticsSP1 call
			temp[resultTable.Columns.IndexOf(MetaDataColumnNames.TableQualifier)] = dataRow[resultRow.GetOrdinal(MetaDataColumnNames.TableQualifier)];
			temp[resultTable.Columns.IndexOf(MetaDataColumnNames.TableOwner)] = dataRow[resultRow.GetOrdinal(MetaDataColumnNames.TableOwner)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.TableName)] = dataRow[resultRow.GetOrdinal(SchemaColumns.TableName)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.IndexQualifier)] = dataRow[resultRow.GetOrdinal(MetaDataColumnNames.IndexQualifier)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.IndexName)] = dataRow[resultRow.GetOrdinal(SchemaColumns.IndexName)];

			// NON_UNIQUE of 0 means unique. A null or any other value is written as FALSE.
			if (dataRow[resultRow.GetOrdinal(MetaDataColumnNames.NonUnique)] != null &&
				dataRow[resultRow.GetOrdinal(MetaDataColumnNames.NonUnique)].ToString() == ((short)0).ToString())
			{
				temp[resultTable.Columns.IndexOf(SchemaColumns.Unique)] = "TRUE";
			}
			else
			{
				temp[resultTable.Columns.IndexOf(SchemaColumns.Unique)] = "FALSE";
			}

			// Type codes other than 1–3 leave the IndexType cell unset.
			switch (dataRow[resultRow.GetOrdinal(SchemaColumns.IndexType)].ToString())
			{
				case "1":
					temp[resultTable.Columns.IndexOf(SchemaColumns.IndexType)] = "Clustered";
					break;
				case "2":
					temp[resultTable.Columns.IndexOf(SchemaColumns.IndexType)] = "Hash";
					break;
				case "3":
					temp[resultTable.Columns.IndexOf(SchemaColumns.IndexType)] = "Other";
					break;
			}

			temp[resultTable.Columns.IndexOf(SchemaColumns.OrdinalPosition)] = dataRow[resultRow.GetOrdinal(MetaDataColumnNames.SeqInIndex)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.ColumnName)] = dataRow[resultRow.GetOrdinal(SchemaColumns.ColumnName)];
			
			// Only "A" is treated as ascending. A null or any other value becomes DESC.
			if (dataRow[resultRow.GetOrdinal(SchemaColumns.SortOrder)] != null &&
				dataRow[resultRow.GetOrdinal(SchemaColumns.SortOrder)].ToString() == "A")
			{
				temp[resultTable.Columns.IndexOf(SchemaColumns.SortOrder)] = "ASC";
			}
			else
			{
				temp[resultTable.Columns.IndexOf(SchemaColumns.SortOrder)] = "DESC";
			}

			temp[resultTable.Columns.IndexOf(SchemaColumns.Cardinality)] = dataRow[resultRow.GetOrdinal(SchemaColumns.Cardinality)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.Pages)] = dataRow[resultRow.GetOrdinal(SchemaColumns.Pages)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.Filter)] = dataRow[resultRow.GetOrdinal(SchemaColumns.Filter)];
		}
	}


    /// <summary>
    /// This class provides the RPC_PrimaryKeysSP1 call to the server to retrieve
    /// information on primary keys.
    /// </summary>
    sealed partial class PrimaryKeysMetaDataCommand : MetaDataCommandBase
    {
        private const string procName = "RPC_PrimaryKeysSP1";

        protected override void DefineColumns()
        {
            resultTable.Columns.Add(SchemaColumns.TableCatalog, typeof(string));
            resultTable.Columns.Add(MetaDataColumnNames.TableOwner, typeof(string));
            resultTable.Columns.Add(SchemaColumns.TableName, typeof(string));
            resultTable.Columns.Add(SchemaColumns.ColumnName, typeof(string));
            resultTable.Columns.Add(SchemaColumns.KeySequence, typeof(Int32));
            resultTable.Columns.Add(SchemaColumns.KeyName, typeof(string));
        }

        protected override void FillRow(object[] dataRow, object[] temp, SchemaTableOptions options)
        {
            // The ordinal lookup's result is discarded.
            resultRow.GetOrdinal(MetaDataColumnNames.TableOwner);

            int tempCursor = 0;
            // Copies by position, so the server columns must arrive in the same order as
            // DefineColumns and must not outnumber temp.
            for(int i=0;i<dataRow.Length;i++)
            {
                temp[tempCursor] = dataRow[i];
                tempCursor++;
            }
        }
    }

    /// <summary>
    /// This class provides the RPC_ProcedureColumnsSP1 call to the server to retrieve
    /// information on procedure columns.
    /// </summary>
    sealed partial class ProcedureColumnsMetaDataCommand : MetaDataCommandBase
    {
        private const string procName = "RPC_ProcedureColumnsSP1";
    }

    /// <summary>
    /// This class provides the psp_stored_procedures and the psp_udfs call to the 
    /// server to retrieve a list of the stored procedure or user defined functions in
    /// a particular database.
    /// </summary>
    sealed partial class ProcedureNames : MetaDataCommandBase
    {
        private const string procName = "psp_stored_procedures";
        private const string udfProcName = "psp_udfs";
    }

    #endregion
}
