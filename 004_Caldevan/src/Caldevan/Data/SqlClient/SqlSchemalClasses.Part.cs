/*
 * Builds the catalog command that each schema metadata collection sends and, for views, column
 * details and procedure columns, the result columns and the mapping of each returned row into
 * them. Each InitializeCommand reads restrictions by position through LookupBaseName and puts them
 * into the parameters of a single command. That command comes either from CreateProcedureCall, a
 * stored-procedure call by name, or from CreateCatalogCall. DefineColumns and FillRow must agree
 * on column names, since FillRow finds every target slot with Columns.IndexOf, which gives -1 for
 * a name that was never added. PostProcessTable then writes the live server version into the
 * DataSourceInformation table.
 */
using System;
using System.Data;
using System.Data.Common;
using Core.Common;

namespace Caldevan.Data.SqlClient
{
	// The rest of the classes in SqlSchemalClasses.cs: the catalog command each collection sends
	// and, where SqlSchemalClasses.cs has none, its columns and row mapping. The bodies are those
	// of the other stack's twins (PsqlTablePriviledgesCollection, PsqlTablesCollection,
	// PsqlViewsCollection, PsqlVS*Collection, PsqlMetaDataFactory), with that stack's names put to
	// this one's.

	internal sealed partial class TablePrivilegesMetaData
	{
		/// <summary>
		/// Goes through CreateProcedureCall, so the command is a stored-procedure call on
		/// SpNameValue. Each of the three restrictions fills one parameter, taken by its position.
		/// </summary>
		protected override void InitializeCommand()
		{
			// Restrictions: 0 catalog, 1 table, 2 grantee.
			PsqlCommand command = CreateProcedureCall(SpNameValue);
			command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = LookupBaseName(0, SchemaColumnNames.TableCatalog);
			command.Parameters.Add("tableName", PsqlDbType.VarChar).Value = LookupBaseName(1, SchemaColumnNames.TableName);
			command.Parameters.Add("username", PsqlDbType.VarChar).Value = LookupBaseName(2, SchemaColumnNames.Grantee);
		}
	}

	internal sealed partial class TablesMetaData
	{
		protected override void InitializeCommand()
		{
			// Restrictions: 0 catalog, 1 table, 2 type; the type name is sent as its code.
			string type = LookupBaseName(2, SchemaColumnNames.TableType);
			// Only these three names are turned into codes: a restriction "VIEW" is sent as "4".
			// Any other value, including null (which a string switch sends to no case), is sent
			// unchanged.
			switch (type)
			{
				case "TABLE":
					type = "1";
					break;
				case "VIEW":
					type = "4";
					break;
				case "SYSTEM TABLE":
					type = "2";
					break;
			}
			// Unlike the privileges call above, this uses CreateCatalogCall. The owner parameter
			// is always null because no restriction supplies it.
			PsqlCommand command = CreateCatalogCall(SpNameValue);
			command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = LookupBaseName(0, SchemaColumnNames.TableCatalog);
			command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("tableName", PsqlDbType.VarChar).Value = LookupBaseName(1, SchemaColumnNames.TableName);
			command.Parameters.Add("tableType", PsqlDbType.VarChar).Value = type;
		}
	}

	internal sealed partial class ViewsMetaData
	{
		protected override void DefineColumns()
		{
			// Qualifier, owner and name are the source reader's own column names, so FillRow can
			// use the same names on both sides.
			schemaTableLegacy.Columns.Add(MetaDataColumnNames.TableQualifier, typeof(System.String));
			schemaTableLegacy.Columns.Add(MetaDataColumnNames.TableOwner, typeof(System.String));
			schemaTableLegacy.Columns.Add(SchemaColumnNames.TableName, typeof(System.String));
			// The definition column is added last and only with ShowViewDefinitions. FillRow
			// relies on this when it writes the text into the row's final slot.
			if (HasSchemaOption(CommonSchemaOptions.ShowViewDefinitions))
				schemaTableLegacy.Columns.Add(SchemaColumns.ViewDefinition, typeof(System.String));
		}

		protected override void InitializeCommand()
		{
			// Restrictions: 0 catalog, 1 view name; the type is always 4 (views).
			PsqlCommand command = CreateCatalogCall(SpNameValue);
			command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = LookupBaseName(0, SchemaColumnNames.TableCatalog);
			command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("tableName", PsqlDbType.VarChar).Value = LookupBaseName(1, SchemaColumnNames.TableName);
			command.Parameters.Add("tableType", PsqlDbType.VarChar).Value = "4";
		}

		/// <summary>
		/// Copies qualifier, owner and name by looking up the source ordinal and the target slot by
		/// the same column name. Then, only with ShowViewDefinitions, it fetches the view text.
		/// </summary>
		protected override void FillRow(Object[] oRowDet, Object[] schemaTableDet, Restrictions myRestrictions)
		{
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(MetaDataColumnNames.TableQualifier)] = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.TableQualifier)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(MetaDataColumnNames.TableOwner)]     = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.TableOwner)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(SchemaColumnNames.TableName)]        = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.TableName)];

			// With definitions on, psp_help_view is called for each view; its second column is the text.
			if (HasSchemaOption(CommonSchemaOptions.ShowViewDefinitions))
			{
				PsqlCommand viewCmd = (PsqlCommand)connection.CreateCommand();
				viewCmd.CommandType = CommandType.StoredProcedure;
				viewCmd.CommandText = "psp_help_view";
				// Catalog and view name are read from positions 0 and 2 of the source row, not by
				// name as in the copies above.
				viewCmd.Parameters.Add("catalog", PsqlDbType.VarChar).Value = oRowDet[0];
				viewCmd.Parameters.Add("table", PsqlDbType.VarChar).Value = oRowDet[2];
				// This is one extra round trip per view row. When psp_help_view returns no row,
				// the definition slot keeps whatever value it already had.
				DbDataReader viewReader = viewCmd.ExecuteReader();
				if (viewReader.Read())
					schemaTableDet[schemaTableDet.Length - 1] = viewReader.GetValue(1);
				viewReader.Close();
			}
		}
	}

	internal sealed partial class ColumnDetailsMetaData
	{
		protected override void InitializeCommand()
		{
			// Restrictions: 0 catalog, 1 table, 2 column.
			PsqlCommand command = CreateCatalogCall(SpNameValue);
			// Restriction 0 is looked up under the TableQualifier name here, where the tables and
			// views calls use TableCatalog. Owner is always null and restriction 2 narrows the
			// result to one column.
			command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = LookupBaseName(0, MetaDataColumnNames.TableQualifier);
			command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("tableName", PsqlDbType.VarChar).Value = LookupBaseName(1, SchemaColumnNames.TableName);
			command.Parameters.Add("columnName", PsqlDbType.VarChar).Value = LookupBaseName(2, SchemaColumnNames.ColumnName);
		}

		protected override void FillRow(Object[] oRowDet, Object[] schemaTableDet, Restrictions myRestrictions)
		{
			// Text columns go through ToString and Trim: a padded name such as "Orders  " becomes
			// "Orders", and DBNull becomes an empty string. Numeric columns are copied as the
			// reader returns them.
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Catalog)]          = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.TableQualifier)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Table)]            = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.TableName)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Name)]             = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.ColumnName)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Ordinal)]          = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.ColumnOrdinal)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.IsNullable)]       = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.Nullable)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.DataType)]         = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.TypeName)];
			// The source Precision value fills both ColumnSize and, further down,
			// NumericPrecision.
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.ColumnSize)]       = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.Precision)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.DecimalDigits)]    = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.Scale)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.NumericRadix)]     = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.Radix)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.OctetLength)]      = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.CharOctetLength)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.MaxLength)]        = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.ColumnLength)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.NumericPrecision)] = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.Precision)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.DefaultValue)]     = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.ColumnDef)];
		}
	}

	internal sealed partial class StatisticsMetaData
	{
		protected override void InitializeCommand()
		{
			// Restrictions: 0 catalog, 1 table.
			PsqlCommand command = CreateCatalogCall(SpNameValue);
			// The command type is switched to Text after CreateCatalogCall has built the command;
			// no other catalog call here does this.
			command.CommandType = CommandType.Text;
			command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = LookupBaseName(0, SchemaColumnNames.TableCatalog);
			command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = null;
			// Only catalog and table come from restrictions. Index is always null, and unique and
			// accuracy are fixed at 1 and 0 for every request.
			command.Parameters.Add("index", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("tableName", PsqlDbType.VarChar).Value = LookupBaseName(1, SchemaColumnNames.TableName);
			command.Parameters.Add("unique", PsqlDbType.Integer).Value = 1;
			command.Parameters.Add("accuracy", PsqlDbType.Integer).Value = 0;
		}
	}

	internal sealed partial class IndexColumnsMetaData
	{
		/// <summary>
		/// Only restrictions 0 and 1 reach the server; the index name is never sent as a parameter.
		/// </summary>
		protected override void InitializeCommand()
		{
			// Restrictions: 0 catalog, 1 table; 2 (index name) is applied in HasName.
			CreateIndexCall(SpNameValue);
		}
	}

	internal sealed partial class PrimaryIndexMetaData
	{
		/// <summary>
		/// Builds its command the same way as IndexColumnsMetaData, from the same two restrictions.
		/// </summary>
		protected override void InitializeCommand()
		{
			// Restrictions: 0 catalog, 1 table.
			CreateIndexCall(SpNameValue);
		}
	}

	abstract partial class MetaDataCommandBase
	{
		/// <summary>
		/// Sets Commands to a single call of the stored procedure (psp_*) of the given name.
		/// </summary>
		protected PsqlCommand CreateProcedureCall(string name)
		{
			// CreateSingleQuery supplies the one command in Commands. IsLNASP is cleared and the
			// type set to StoredProcedure, so CommandText is just the procedure name. Callers then
			// add their parameters to the returned command in the order they are to be sent.
			PsqlCommand command = (PsqlCommand)CreateSingleQuery().Command;
			command.IsLNASP = false;
			command.CommandText = name;
			command.CommandType = CommandType.StoredProcedure;
			return command;
		}

		/// <summary>
		/// Sets Commands to one call of the SQL procedure psp_indexes for restrictions 0 and 1.
		/// </summary>
		protected void CreateIndexCall(string name)
		{
			PsqlCommand command = CreateProcedureCall(name);
			// Table catalog and table name are the only parameters; no caller adds more.
			command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = LookupBaseName(0, SchemaColumnNames.TableCatalog);
			command.Parameters.Add("tableName", PsqlDbType.VarChar).Value = LookupBaseName(1, SchemaColumnNames.TableName);
		}

		/// <summary>
		/// Sets Commands to one RPC_ForeignKeysSP1 call: restriction 0 is the primary catalog and
		/// restriction 1 the foreign table name; 2 (key name) is applied in HasName.
		/// </summary>
		protected void CreateForeignKeyCall(string name)
		{
			PsqlCommand command = CreateCatalogCall(name);
			// Of the six parameters, only the primary catalog and the foreign table name come from
			// restrictions. The primary table name, the foreign qualifier and both owners are
			// always null.
			command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = LookupBaseName(0, SchemaColumns.PrimaryKeyTableCatalog);
			command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("primaryTableName", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("foreignTableQualifier", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("foreignTableOwnerName", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("foreignTableName", PsqlDbType.VarChar).Value = LookupBaseName(1, SchemaColumns.PrimaryKeyTableName);
		}

		/// <summary>
		/// Sets Commands to one RPC_TablesSP1 call of the given type code for restrictions 0 and 1.
		/// </summary>
		protected void CreateTablesCall(string name, string tableType)
		{
			PsqlCommand command = CreateCatalogCall(name);
			// The same four-parameter layout as TablesMetaData, except that the type code is
			// passed in by the caller instead of being derived from restriction 2.
			command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = LookupBaseName(0, SchemaColumnNames.TableCatalog);
			command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("tableName", PsqlDbType.VarChar).Value = LookupBaseName(1, SchemaColumnNames.TableName);
			command.Parameters.Add("tableType", PsqlDbType.VarChar).Value = tableType;
		}

		/// <summary>
		/// Sets Commands to one RPC_ProcedureColumnsSP1 call: restriction 0 is the catalog and
		/// restriction 1 the procedure; owner and column are null.
		/// </summary>
		protected void CreateProcedureColumnsCall(string name)
		{
			PsqlCommand command = CreateCatalogCall(name);
			// Only catalog and procedure name come from restrictions, so every parameter of the
			// matching procedures is returned.
			command.Parameters.Add("procQualifier", PsqlDbType.VarChar).Value = LookupBaseName(0, SchemaColumns.ProcedureCatalog);
			command.Parameters.Add("procOwner", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("procName", PsqlDbType.VarChar).Value = LookupBaseName(1, SchemaColumns.ProcedureName);
			command.Parameters.Add("colName", PsqlDbType.VarChar).Value = null;
		}
	}

	internal sealed partial class ForeignKeyTablesMetaData
	{
		protected override void InitializeCommand()
		{
			// Both foreign-key collections send the call named by SpNameValueLoc, not SpNameValue.
			CreateForeignKeyCall(SpNameValueLoc);
		}
	}

	internal sealed partial class ForeignKeyColumnsMetaData
	{
		protected override void InitializeCommand()
		{
			CreateForeignKeyCall(SpNameValueLoc);
		}
	}

	internal sealed partial class ViewTypesMetaData
	{
		protected override void InitializeCommand()
		{
			// Views are listed through the tables call with the fixed type code "4". No
			// restriction picks the type.
			CreateTablesCall(SpNameValue, "4");
		}
	}

	internal sealed partial class TableTypesMetaData
	{
		protected override void InitializeCommand()
		{
			// Type 3: tables and system tables.
			CreateTablesCall(SpNameValue, "3");
		}
	}

	internal sealed partial class StoredProcedureTypesMetaData
	{
		protected override void InitializeCommand()
		{
			// Restrictions: 0 catalog, 2 procedure name.
			PsqlCommand command = CreateProcedureCall(SpNameValue);
			// Restriction 1 is skipped: the procedure name comes from position 2, and procType is
			// always null.
			command.Parameters.Add("procQualifier", PsqlDbType.VarChar).Value = LookupBaseName(0, MetaDataColumnNames.ProcedureQualifier);
			command.Parameters.Add("procName", PsqlDbType.VarChar).Value = LookupBaseName(2, SchemaColumns.ProcedureName);
			command.Parameters.Add("procType", PsqlDbType.VarChar).Value = null;
		}
	}

	internal partial class TriggersMetaData
	{
		protected override void InitializeCommand()
		{
			// Restrictions: 0 catalog, 1 trigger name.
			PsqlCommand command = CreateProcedureCall(SpNameValue);
			// Both restrictions are looked up under trigger column names, not table ones.
			command.Parameters.Add("TriggerQualifier", PsqlDbType.VarChar).Value = LookupBaseName(0, MetaDataColumnNames.TriggerQualifier);
			command.Parameters.Add("TriggerName", PsqlDbType.VarChar).Value = LookupBaseName(1, MetaDataColumnNames.TriggerName);
		}
	}

	internal sealed partial class ProcedureColumnsMetaData
	{
		protected override void DefineColumns()
		{
			// Columns are added in display order, and FillRow fills each by name. "Procedure" and
			// the later literal names must match the strings FillRow uses.
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Catalog, typeof(string));
			schemaTableLegacy.Columns.Add("Procedure", typeof(string));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Name, typeof(string));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Ordinal, typeof(int));
			// Direction exists only with FixParameterDirections. FillRow checks the same option
			// before writing it, because IndexOf would otherwise return -1.
			if (HasSchemaOption(CommonSchemaOptions.FixParameterDirections))
				schemaTableLegacy.Columns.Add("Direction", typeof(string));
			schemaTableLegacy.Columns.Add("NativeDataType", typeof(string));
			schemaTableLegacy.Columns.Add("Length", typeof(int));
			schemaTableLegacy.Columns.Add("Precision", typeof(int));
			schemaTableLegacy.Columns.Add("Scale", typeof(int));
			schemaTableLegacy.Columns.Add("UserDataType", typeof(string));
			schemaTableLegacy.Columns.Add("ProviderDataType", typeof(int));
			schemaTableLegacy.Columns.Add("ProviderDbType", typeof(int));
			schemaTableLegacy.Columns.Add("FrameworkDataType", typeof(string));
		}

		protected override void InitializeCommand()
		{
			CreateProcedureColumnsCall(SpNameValue);
		}

		protected override void FillRow(Object[] oRowDet, Object[] schemaTableDet, Restrictions myRestrictions)
		{
			// Catalog comes from the ProcedureQualifier column and ordinal from ColumnOrdinal,
			// each found by name in the source reader.
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Catalog)] = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.ProcedureQualifier)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("Procedure")]                   = oRowDet[spDatReader.GetOrdinal(SchemaColumns.ProcedureName)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Name)]    = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.ColumnName)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Ordinal)] = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.ColumnOrdinal)];
			if (HasSchemaOption(CommonSchemaOptions.FixParameterDirections))
				schemaTableDet[schemaTableLegacy.Columns.IndexOf("Direction")]               = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.ColumnType)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("Length")]                      = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.ColumnLength)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("Precision")]                   = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.Precision)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("Scale")]                       = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.Scale)];

			// The server's type name fills both NativeDataType and UserDataType. ToPsqlDbType maps
			// it to a provider type, from which the CLR type name and the DbType of its
			// PsqlMetaType are derived, so all three rest on that one mapping.
			string dataTypeString = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.TypeName)].ToString();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("NativeDataType")] = dataTypeString;
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("UserDataType")]   = dataTypeString;
			PsqlDbType psqlType = ToPsqlDbType(dataTypeString);
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("ProviderDataType")]  = psqlType;
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("FrameworkDataType")] = ToClrType(psqlType).ToString();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("ProviderDbType")]    = PsqlMetaType.GetMetaTypeForType(psqlType).DbType;
		}
	}

	internal partial class PsqlMetaDataProvider
	{
		/// <summary>
		/// DataSourceInformation reports the connected server's version in both version columns.
		/// </summary>
		protected override void PostProcessTable(DataTable table, PooledConnection connection)
		{
			// Without a server version the table is left exactly as it was built.
			string version = connection.ServerVersion;
			if (version == null)
			{
				return;
			}
			// Only row 0 is edited, and AcceptChanges then marks that row unchanged, so the edit
			// does not show as a pending modification.
			DataRow row = table.Rows[0];
			row[table.Columns[DbMetaDataColumnNames.DataSourceProductVersion]] = version;
			row[table.Columns[DbMetaDataColumnNames.DataSourceProductVersionNormalized]] = version;
			row.AcceptChanges();
		}
	}
}
