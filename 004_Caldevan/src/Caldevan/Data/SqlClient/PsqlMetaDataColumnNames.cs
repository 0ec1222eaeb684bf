/*
 * Holds the upper-case column names used in schema metadata result sets as static readonly
 * strings, grouped by kind: general column attributes, tables, procedures, user-defined functions,
 * triggers, primary and foreign keys, and indexes. Callers use these fields instead of repeating
 * the literals.
 */
namespace Caldevan.Data.SqlClient {
    /// <summary>
    /// This is a wrapper for DatabaseMetaDataColumnNames
    /// Any add/change to the names or order of the column names here
    /// should be accompanied by a change in the Meta Data Collections
    /// xml schema
    /// </summary>
    internal class PsqlMetaDataColumnNames {

		#region Public Static Members
        internal static readonly string Length = "LENGTH";
        internal static readonly string Remarks = "REMARKS";
        internal static readonly string Nullable = "NULLABLE";

        internal static readonly string TableOwner = "TABLE_OWNER";
        internal static readonly string TableQualifier = "TABLE_QUALIFIER";
        /// <summary>
        /// These two values drop the TABLE_ prefix that the field names suggest: TableRights holds
        /// RIGHTS and TableUserName holds USER_NAME.
        /// </summary>
        internal static readonly string TableRights = "RIGHTS";
        internal static readonly string TableUserName = "USER_NAME";

        internal static readonly string ProcedureQualifier = "PROCEDURE_QUALIFIER";
        internal static readonly string ProcedureOwner = "PROCEDURE_OWNER";

        internal static readonly string UDFQualifier = "UDF_QUALIFIER";
        internal static readonly string UDFOwner = "UDF_OWNER";
        internal static readonly string UDFName = "UDF_NAME";
        internal static readonly string UDFType = "UDF_TYPE";
        internal static readonly string NumInputParams = "NUM_INPUT_PARAMS";
        internal static readonly string NumOutputParams = "NUM_OUTPUT_PARAMS";
        internal static readonly string NumResultSets = "NUM_RESULT_SETS";

        internal static readonly string ProcedureParameterName = "PROCEDURE_PARAMETER_NAME";
        internal static readonly string ProcedureColumnName = "PROCEDURE_COLUMN_NAME";
        internal static readonly string ProcedureColumnDefinition = "PROCEDURE_COLUMN_DEF";
        internal static readonly string ProcedureColumnType = "PROCEDURE_COLUMN_TYPE";
        internal static readonly string ProcedureType = "PROCEDURE_TYPE";

        /// <summary>
        /// DateTimeSub's value, SQL_DATETIME_SUB, keeps an SQL_ prefix that its field name drops.
        /// </summary>
        internal static readonly string DateTimeSub = "SQL_DATETIME_SUB";
        internal static readonly string SQLDataType = "SQL_DATA_TYPE";
        internal static readonly string TypeName = "TYPE_NAME";
        internal static readonly string ColumnDef = "COLUMN_DEF";
        
        internal static readonly string TriggerQualifier = "TRIGGER_QUALIFIER";
        internal static readonly string TriggerName = "TRIGGER_NAME";
        internal static readonly string TriggerOwner = "TRIGGER_OWNER";
        
        internal static readonly string PKTableQualifier = "PKTABLE_QUALIFIER";
        internal static readonly string PKTableOwner = "PKTABLE_OWNER";
        /// <summary>
        /// PKTableOwner and PkTableOwner differ only in letter case but hold different values,
        /// PKTABLE_OWNER and PK_TABLE_OWNER. Choosing the wrong field gives a different column
        /// name.
        /// </summary>
        internal static readonly string PkTableOwner = "PK_TABLE_OWNER";
        internal static readonly string PKTableName = "PKTABLE_NAME";
        internal static readonly string PKColumnName = "PKCOLUMN_NAME";
        
        internal static readonly string FKTableQualifier = "FKTABLE_QUALIFIER";
        internal static readonly string FKTableOwner = "FKTABLE_OWNER";
        /// <summary>
        /// The same split applies here: FKTableOwner holds FKTABLE_OWNER and FkTableOwner holds
        /// FK_TABLE_OWNER.
        /// </summary>
        internal static readonly string FkTableOwner = "FK_TABLE_OWNER";
        internal static readonly string FKTableName = "FKTABLE_NAME";
        internal static readonly string FKColumnName = "FKCOLUMN_NAME";
        
        internal static readonly string KeySeq = "KEY_SEQ";
        /// <summary>
        /// The field name is shortened, but the value is the full DUPLICATES_ALLOWED.
        /// </summary>
        internal static readonly string DupAllowed = "DUPLICATES_ALLOWED";
        internal static readonly string IndexQualifier = "INDEX_QUALIFIER";
        internal static readonly string NonUnique = "NON_UNIQUE";
        internal static readonly string SeqInIndex = "SEQ_IN_INDEX";
        internal static readonly string IndexType = "INDEX_TYPE";
        internal static readonly string ColumnType = "COLUMN_TYPE";
        internal static readonly string Precision = "PRECISION";
        internal static readonly string Radix = "RADIX";
        internal static readonly string CharOctetLength = "CHAR_OCTET_LENGTH";
        internal static readonly string Scale = "SCALE";

        /// <summary>
        /// These _CAT names sit alongside PKTABLE_QUALIFIER and FKTABLE_QUALIFIER above. Both
        /// spellings are kept as separate fields.
        /// </summary>
        internal static readonly string PKTableCatalog = "PKTABLE_CAT";
        internal static readonly string FKTableCatalog = "FKTABLE_CAT";
		#endregion
	}
}
