namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// Column names of the public collections built by the classes in SchemaInfo.cs (Indexes,
	/// ForeignKeys, PrimaryKeys). The same constant names a column of the result table and, where
	/// FillRow reads it by name, the column of the catalog result, so the values are the upper-case
	/// catalog names. Each member is the twin of the other stack's CommonMetaDataColumnNames member
	/// used at the same place in Psql*Collection.cs (named in the comment where it differs).
	/// </summary>
	internal sealed class SchemaColumns
	{
		internal static readonly string TableCatalog           = "TABLE_CATALOG";
		internal static readonly string TableName              = "TABLE_NAME";
		internal static readonly string ColumnName             = "COLUMN_NAME";
		internal static readonly string OrdinalPosition        = "ORDINAL_POSITION";
		internal static readonly string IndexQualifier         = "INDEX_CATALOG";     // IndexCatalog
		internal static readonly string IndexName              = "INDEX_NAME";
		internal static readonly string Unique                 = "UNIQUE";
		internal static readonly string IndexType              = "TYPE";              // Type
		internal static readonly string SortOrder              = "COLLATION";         // Collation
		internal static readonly string Cardinality            = "CARDINALITY";
		internal static readonly string Pages                  = "PAGES";
		internal static readonly string Filter                 = "FILTER_CONDITION";  // FilterCondition
		internal static readonly string PrimaryKeyTableCatalog = "PKTABLE_CATALOG";   // PkTableCatalog
		internal static readonly string PrimaryKeyTableName    = "PKTABLE_NAME";      // PkTableName
		internal static readonly string PrimaryKeyColumnName   = "PKCOLUMN_NAME";     // PkColumnName
		internal static readonly string ForeignKeyTableCatalog = "FKTABLE_CATALOG";   // FkTableCatalog
		internal static readonly string ForeignKeyTableName    = "FKTABLE_NAME";      // FkTableName
		internal static readonly string ForeignKeyColumnName   = "FKCOLUMN_NAME";     // FkColumnName
		internal static readonly string KeySequence            = "KEY_SEQ";           // Ordinal
		internal static readonly string UpdateRule             = "UPDATE_RULE";
		internal static readonly string DeleteRule             = "DELETE_RULE";
		internal static readonly string KeyName                = "FK_NAME";           // FkName
		internal static readonly string PrimaryKeyName         = "PK_NAME";           // PkName
		internal static readonly string Deferrability          = "DEFERRABILITY";
		// Columns, Procedures, ProcedureParameters and Views (SchemaInfo.Part.cs, SqlSchemalClasses.Part.cs)
		internal static readonly string ColumnHasDefault       = "COLUMN_HASDEFAULT";
		internal static readonly string ColumnDefault          = "COLUMN_DEFAULT";
		internal static readonly string IsNullable             = "IS_NULLABLE";
		internal static readonly string CharacterMaximumLength = "CHARACTER_MAXIMUM_LENGTH";
		internal static readonly string CharacterOctetLength   = "CHARACTER_OCTET_LENGTH";
		internal static readonly string NumericPrecision       = "NUMERIC_PRECISION";
		internal static readonly string NumericPrecisionRadix  = "NUMERIC_PRECISION_RADIX";
		internal static readonly string NumericScale           = "NUMERIC_SCALE";
		internal static readonly string DataType               = "DATA_TYPE";
		internal static readonly string ProviderGenericType    = "PROVIDER_GENERIC_TYPE";
		internal static readonly string ProviderDefinedType    = "PROVIDER_DEFINED_TYPE";
		internal static readonly string NativeDataType         = "NATIVE_DATA_TYPE";
		internal static readonly string ProcedureCatalog       = "PROCEDURE_CATALOG";
		internal static readonly string ProcedureName          = "PROCEDURE_NAME";
		internal static readonly string ProcedureType          = "PROCEDURE_TYPE";
		internal static readonly string ProcedureDefinition    = "PROCEDURE_DEFINITION";
		internal static readonly string ViewDefinition         = "VIEW_DEFINITION";
	}

	/// <summary>
	/// Column names used by the classes in SqlSchemalClasses.cs (Tables, TablePriviledges and the
	/// catalog columns they read). Twins of the other stack's CommonMetaDataColumnNames members.
	/// </summary>
	internal sealed class SchemaColumnNames
	{
		internal static readonly string TableCatalog   = "TABLE_CATALOG";
		internal static readonly string TableName      = "TABLE_NAME";
		internal static readonly string TableType      = "TABLE_TYPE";
		internal static readonly string Remarks        = "DESCRIPTION";       // Description
		internal static readonly string Grantee        = "GRANTEE";
		internal static readonly string Privilege      = "PRIVILEGE_TYPE";    // PrivilegeType
		internal static readonly string IndexName      = "INDEX_NAME";
		internal static readonly string ColumnName     = "COLUMN_NAME";
		internal static readonly string ColumnOrdinal  = "ORDINAL_POSITION";  // OrdinalPosition
		internal static readonly string ForeignKeyName = "FK_NAME";           // FkName
		internal static readonly string PrimaryKeyName = "PK_NAME";           // PkName
	}

	/// <summary>
	/// Column names of the VS.* collections. Twin of the other stack's CommonVSMetaDataColumnNames:
	/// each value is the member's own name, as the FillRow methods that look columns up by literal
	/// ("Catalog", "Table", "ForeignKey", "ReferencedTableName" ...) require.
	/// </summary>
	internal sealed class CollectionColumnNames
	{
		internal static readonly string Catalog                = "Catalog";
		internal static readonly string Table                  = "Table";
		internal static readonly string Name                   = "Name";
		internal static readonly string Type                   = "Type";
		internal static readonly string Ordinal                = "Ordinal";
		internal static readonly string Index                  = "Index";
		internal static readonly string IsUnique               = "IsUnique";
		internal static readonly string IsNullable             = "IsNullable";
		internal static readonly string DataType               = "DataType";
		internal static readonly string ColumnSize             = "ColumnSize";
		internal static readonly string DecimalDigits          = "DecimalDigits";
		internal static readonly string NumericRadix           = "NumericRadix";
		internal static readonly string OctetLength            = "OctetLength";
		internal static readonly string MaxLength              = "MaxLength";
		internal static readonly string NumericPrecision       = "NumericPrecision";
		internal static readonly string DefaultValue           = "DefaultValue";
		internal static readonly string ForeignKey             = "ForeignKey";
		internal static readonly string PrimaryKeyName         = "PrimaryKeyName";
		internal static readonly string ReferencedTableCatalog = "ReferencedTableCatalog";
		internal static readonly string ReferencedTableName    = "ReferencedTableName";
		internal static readonly string ReferencedTableColumn  = "ReferencedTableColumn";
	}
}
