/*
 * Builds the catalog commands and result-table layouts for the schema collections of tables,
 * columns, foreign keys, statistics, primary keys, procedure parameters and procedure names. Each
 * collection's InitializeCommand prepares one or more PsqlCommand objects, several of them through
 * CreateCatalogCall, and fills their arguments from the caller's restrictions through
 * LookupBaseName where the collection takes any. DefineColumns lays out resultTable, and FillRow
 * copies one catalog row (dataRow, whose columns are found by name through resultRow) into one
 * result row (temp, whose slots are found by result column name). Some columns exist only while a
 * schema option is on, so DefineColumns and FillRow test the same option. The statistics and
 * procedure-name collections also run queries of their own on the connection, while preparing
 * commands or while filling rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Core.Common;

namespace Caldevan.Data.SqlClient
{
	// The rest of the classes in SchemaInfo.cs: the catalog command each collection sends and,
	// where SchemaInfo.cs has none, its columns and row mapping. The bodies are those of the other
	// stack's twins (PsqlCatalogsCollection, PsqlColumnsCollection, PsqlForeignKeysCollection,
	// PsqlIndexesCollection, PsqlPrimaryKeysCollection, PsqlProcedureParametersCollection,
	// PsqlProceduresCollection), with that stack's names put to this one's.

	abstract partial class MetaDataCommandBase
	{
		/// <summary>
		/// "TIMESTAMP(7)" gives "TIMESTAMP": the parenthesised size is removed.
		/// </summary>
		internal static string GetBaseTypeOfTimeStamp(string dbTypeName)
		{
			// Regex.Replace returns the input unchanged when SizeRegex finds no match, so a name
			// without a size comes back as it was.
			return SizeRegex.Replace(dbTypeName, string.Empty);
		}

		/// <summary>
		/// The answer comes from the pool key of the owning command. DefineColumns and FillRow both
		/// ask it, and they must get the same answer. If a column was not added,
		/// DataColumnCollection.IndexOf returns -1, and writing temp[-1] throws.
		/// </summary>
		protected bool HasSchemaOption(CommonSchemaOptions option)
		{
			return CommandObject.PoolKey.HasSchemaOption(option);
		}

		/// <summary>
		/// Sets Commands to a single catalog-procedure call (IsLNASP) of the given name.
		/// </summary>
		protected PsqlCommand CreateCatalogCall(string name)
		{
			// CommandType is not set here, unlike in AddStatisticsCall, so the command keeps
			// whatever type CreateSingleQuery gave it.
			PsqlCommand command = (PsqlCommand)CreateSingleQuery().Command;
			command.IsLNASP = true;
			command.CommandText = name;
			return command;
		}

		/// <summary>
		/// Sets the native, provider, framework and generic type columns of a row from the
		/// catalog's type name; returns the framework type.
		/// </summary>
		protected Type FillTypeColumns(object[] temp, string nativeType)
		{
			// Every caller's DefineColumns adds all four type columns (native, provider,
			// framework, generic), otherwise IndexOf would return -1 here.
			temp[resultTable.Columns.IndexOf(SchemaColumns.NativeDataType)] = nativeType;
			// The provider type drives the other three columns: the framework type and the generic
			// DbType are both derived from it, not from the native name.
			PsqlDbType providerType = ToPsqlDbType(nativeType);
			temp[resultTable.Columns.IndexOf(SchemaColumns.ProviderDefinedType)] = providerType;
			Type frameworkType = ToClrType(providerType);
			temp[resultTable.Columns.IndexOf(SchemaColumns.DataType)] = frameworkType;
			temp[resultTable.Columns.IndexOf(SchemaColumns.ProviderGenericType)] = PsqlMetaType.GetMetaTypeForType(providerType).DbType;
			return frameworkType;
		}
	}

	sealed partial class TablesMetaDataCommand
	{
		protected override void DefineColumns()
		{
			resultTable.Columns.Add(SchemaColumnNames.TableCatalog, typeof(string));
			resultTable.Columns.Add(SchemaColumnNames.TableName, typeof(string));
			resultTable.Columns.Add(SchemaColumnNames.TableType, typeof(string));
			// The Remarks constant names the "DESCRIPTION" column. It exists only while view
			// definitions are shown.
			if (HasSchemaOption(CommonSchemaOptions.ShowViewDefinitions))
			{
				resultTable.Columns.Add(SchemaColumnNames.Remarks, typeof(string));
			}
		}

		protected override void InitializeCommand()
		{
			// The catalog list takes no restriction: qualifier "%" and the other arguments null.
			PsqlCommand command = CreateCatalogCall(procName);
			// Only this catalog call sets ANSI parameter mode; the other calls keep the default
			// mode.
			command.ParameterMode = CommonParameterMode.ANSI;
			command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = "%";
			command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("tableName", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("tableType", PsqlDbType.VarChar).Value = null;
		}
	}

	sealed partial class ColumnsMetaDataCommand
	{
		protected override void DefineColumns()
		{
			resultTable.Columns.Add(SchemaColumns.TableCatalog, typeof(string));
			resultTable.Columns.Add(PsqlMetaDataColumnNames.TableOwner, typeof(string));
			resultTable.Columns.Add(SchemaColumns.TableName, typeof(string));
			resultTable.Columns.Add(SchemaColumns.ColumnName, typeof(string));
			resultTable.Columns.Add(SchemaColumns.OrdinalPosition, typeof(Int32));
			resultTable.Columns.Add(SchemaColumns.ColumnHasDefault, typeof(bool));
			// Inserting ColumnDefault here shifts the position of every later column. FillRow
			// finds slots by name, so it is unaffected, but any code that reads this table by
			// position would be.
			if (HasSchemaOption(CommonSchemaOptions.ShowColumnDefaults))
			{
				resultTable.Columns.Add(SchemaColumns.ColumnDefault, typeof(string));
			}
			resultTable.Columns.Add(SchemaColumns.IsNullable, typeof(bool));
			resultTable.Columns.Add(SchemaColumns.CharacterMaximumLength, typeof(Int32));
			resultTable.Columns.Add(SchemaColumns.CharacterOctetLength, typeof(Int32));
			resultTable.Columns.Add(SchemaColumns.NumericPrecision, typeof(Int32));
			resultTable.Columns.Add(SchemaColumns.NumericPrecisionRadix, typeof(Int16));
			resultTable.Columns.Add(SchemaColumns.NumericScale, typeof(Int16));
			resultTable.Columns.Add(SchemaColumns.DataType, typeof(object));
			resultTable.Columns.Add(SchemaColumns.ProviderGenericType, typeof(Int32));
			resultTable.Columns.Add(SchemaColumns.ProviderDefinedType, typeof(Int32));
			resultTable.Columns.Add(SchemaColumns.NativeDataType, typeof(string));
		}

		protected override void InitializeCommand()
		{
			// Restrictions: 0 catalog, 1 table, 2 column; the owner is always null.
			PsqlCommand command = CreateCatalogCall(procName);
			// The catalog argument reads restriction 0 under the TableQualifier name, while the
			// table and column arguments use the SchemaColumns names.
			command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = LookupBaseName(0, PsqlMetaDataColumnNames.TableQualifier);
			command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("tableName", PsqlDbType.VarChar).Value = LookupBaseName(1, SchemaColumns.TableName);
			command.Parameters.Add("columnName", PsqlDbType.VarChar).Value = LookupBaseName(2, SchemaColumns.ColumnName);
		}

		protected override void FillRow(object[] dataRow, object[] temp, SchemaTableOptions options)
		{
			// Each value is read by the catalog column's name (resultRow.GetOrdinal), so the order
			// of catalog columns does not matter.
			temp[resultTable.Columns.IndexOf(SchemaColumns.TableCatalog)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.TableQualifier)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.TableName)] = dataRow[resultRow.GetOrdinal(SchemaColumns.TableName)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.ColumnName)] = dataRow[resultRow.GetOrdinal(SchemaColumns.ColumnName)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.OrdinalPosition)] = dataRow[resultRow.GetOrdinal(SchemaColumns.OrdinalPosition)];
			if (HasSchemaOption(CommonSchemaOptions.ShowColumnDefaults))
			{
				temp[resultTable.Columns.IndexOf(SchemaColumns.ColumnDefault)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.ColumnDef)];
			}

			// A default counts when the value is not null (DBNull from the reader) and not the text "NULL".
			if (!Convert.IsDBNull(dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.ColumnDef)]) && dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.ColumnDef)].ToString() != "NULL")
			{
				// The flag is written as the text "TRUE" or "FALSE", although DefineColumns types
				// the column as bool.
				temp[resultTable.Columns.IndexOf(SchemaColumns.ColumnHasDefault)] = "TRUE";
			}
			else
			{
				temp[resultTable.Columns.IndexOf(SchemaColumns.ColumnHasDefault)] = "FALSE";
			}

			// The catalog's nullability value is copied as is into a column typed bool.
			temp[resultTable.Columns.IndexOf(SchemaColumns.IsNullable)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.Nullable)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.NumericPrecision)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.Precision)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.NumericPrecisionRadix)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.Radix)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.NumericScale)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.Scale)];

			// The framework type returned here decides below whether the two length columns are
			// filled.
			Type frameworkType = FillTypeColumns(temp, dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.TypeName)].ToString());

			// Lengths are given for string and byte array types only.
			if (frameworkType == typeof(string) || frameworkType == typeof(Byte[]))
			{
				// For any other type, the two length slots are left as temp already held them.
				temp[resultTable.Columns.IndexOf(SchemaColumns.CharacterMaximumLength)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.Length)];
				temp[resultTable.Columns.IndexOf(SchemaColumns.CharacterOctetLength)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.CharOctetLength)];
			}
		}
	}

	sealed partial class ForeignKeysMetaDataCommand
	{
		protected override void InitializeCommand()
		{
			// Restrictions: 0 primary catalog, 1 primary table, 2 foreign catalog, 3 foreign table.
			PsqlCommand command = CreateCatalogCall(procName);
			// Six arguments are sent: each side (primary, then foreign) has a catalog, an owner
			// that is always null, and a table name.
			command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = LookupBaseName(0, SchemaColumns.PrimaryKeyTableCatalog);
			command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("primaryTableName", PsqlDbType.VarChar).Value = LookupBaseName(1, SchemaColumns.PrimaryKeyTableName);
			command.Parameters.Add("foreignTableQualifier", PsqlDbType.VarChar).Value = LookupBaseName(2, SchemaColumns.ForeignKeyTableCatalog);
			command.Parameters.Add("foreignTableOwnerName", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("foreignTableName", PsqlDbType.VarChar).Value = LookupBaseName(3, SchemaColumns.ForeignKeyTableName);
		}
	}

	sealed partial class StatisticsMetaDataCommand
	{
		protected override void InitializeCommand()
		{
			// Restrictions: 0 catalog, 1 table. With no table, the user tables are listed first
			// (RPC_TablesSP1, type 1) and one statistics call is made for each.
			string tableQualifier = LookupBaseName(0, SchemaColumns.TableCatalog);
			string tableName = LookupBaseName(1, SchemaColumns.TableName);
			// The table listing runs right away, inside InitializeCommand, so preparing this
			// collection already costs one round trip. Each statistics call is only prepared here.
			if (tableName == null)
			{
				PsqlCommand tables = CreateCatalogCall("RPC_TablesSP1");
				tables.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = tableQualifier;
				tables.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = null;
				tables.Parameters.Add("tableName", PsqlDbType.VarChar).Value = null;
				// The table type argument "1" restricts the listing to user tables.
				tables.Parameters.Add("tableType", PsqlDbType.VarChar).Value = "1";

				List<SchemaTableOptions> list = new List<SchemaTableOptions>();
				DbDataReader tableReader = tables.ExecuteReader();
				while (tableReader.Read())
				{
					SchemaTableOptions query = new SchemaTableOptions();
					query.Command = connection.CreateCommand();
					// The table name is the listing's third column (ordinal 2). Every statistics
					// call gets the same catalog restriction.
					AddStatisticsCall((PsqlCommand)query.Command, tableQualifier, tableReader.GetString(2));
					list.Add(query);
				}
				tableReader.Close();
				// Assigning Commands replaces whatever it held, so only the per-table statistics
				// calls run. If the listing returns no rows, Commands becomes an empty array.
				Commands = list.ToArray();
			}
			else
			{
				// A named table needs no listing: a single statistics call is set up on the
				// command from CreateSingleQuery.
				AddStatisticsCall((PsqlCommand)CreateSingleQuery().Command, tableQualifier, tableName);
			}
		}

		private void AddStatisticsCall(PsqlCommand command, string tableQualifier, string tableName)
		{
			// This catalog call is marked IsLNASP but sent as CommandType.Text. The fixed unique
			// and accuracy arguments are the same for every table.
			command.IsLNASP = true;
			command.CommandText = procName;
			command.CommandType = CommandType.Text;
			command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = tableQualifier;
			command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("index", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("tableName", PsqlDbType.VarChar).Value = tableName;
			command.Parameters.Add("unique", PsqlDbType.Integer).Value = 1;
			command.Parameters.Add("accuracy", PsqlDbType.Integer).Value = 0;
		}
	}

	sealed partial class PrimaryKeysMetaDataCommand
	{
		protected override void InitializeCommand()
		{
			// Restrictions: 0 catalog, 1 table.
			PsqlCommand command = CreateCatalogCall(procName);
			// Three arguments are sent. The owner is always null, and the restrictions supply the
			// catalog and table name.
			command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = LookupBaseName(0, PsqlMetaDataColumnNames.TableQualifier);
			command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = null;
			command.Parameters.Add("primaryTableName", PsqlDbType.VarChar).Value = LookupBaseName(1, SchemaColumns.TableName);
		}
	}

	sealed partial class ProcedureColumnsMetaDataCommand
	{
		protected override void DefineColumns()
		{
			resultTable.Columns.Add(SchemaColumns.ProcedureCatalog, typeof(string));
			resultTable.Columns.Add(SchemaColumns.ProcedureName, typeof(string));
			resultTable.Columns.Add(PsqlMetaDataColumnNames.ProcedureColumnName, typeof(string));
			// FillRow tests the same two options before writing these optional columns, so the
			// slots stay in step with the columns.
			if (HasSchemaOption(CommonSchemaOptions.FixParameterDirections))
				resultTable.Columns.Add(PsqlMetaDataColumnNames.ProcedureColumnType, typeof(string));
			resultTable.Columns.Add(SchemaColumns.NumericPrecision, typeof(int));
			resultTable.Columns.Add(SchemaColumns.CharacterMaximumLength, typeof(int));
			resultTable.Columns.Add(SchemaColumns.NumericScale, typeof(int));
			resultTable.Columns.Add(SchemaColumns.NumericPrecisionRadix, typeof(int));
			resultTable.Columns.Add(SchemaColumns.IsNullable, typeof(bool));
			if (HasSchemaOption(CommonSchemaOptions.ShowParameterDefaults))
				resultTable.Columns.Add(PsqlMetaDataColumnNames.ProcedureColumnDefinition, typeof(string));
			resultTable.Columns.Add(PsqlMetaDataColumnNames.DateTimeSub, typeof(object));
			resultTable.Columns.Add(SchemaColumns.CharacterOctetLength, typeof(int));
			resultTable.Columns.Add(SchemaColumns.OrdinalPosition, typeof(int));
			resultTable.Columns.Add(PsqlMetaDataColumnNames.Nullable, typeof(string));
			resultTable.Columns.Add(SchemaColumns.DataType, typeof(object));
			resultTable.Columns.Add(SchemaColumns.NativeDataType, typeof(string));
			resultTable.Columns.Add(SchemaColumns.ProviderGenericType, typeof(int));
			resultTable.Columns.Add(SchemaColumns.ProviderDefinedType, typeof(int));
		}

		/// <summary>
		/// The call and its arguments are built entirely by CreateProcedureColumnsCall.
		/// </summary>
		protected override void InitializeCommand()
		{
			CreateProcedureColumnsCall(procName);
		}

		protected override void FillRow(object[] dataRow, object[] temp, SchemaTableOptions options)
		{
			temp[resultTable.Columns.IndexOf(SchemaColumns.ProcedureCatalog)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.ProcedureQualifier)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.ProcedureName)] = dataRow[resultRow.GetOrdinal(SchemaColumns.ProcedureName)];
			temp[resultTable.Columns.IndexOf(PsqlMetaDataColumnNames.ProcedureColumnName)] = dataRow[resultRow.GetOrdinal(SchemaColumns.ColumnName)];
			if (HasSchemaOption(CommonSchemaOptions.FixParameterDirections))
				temp[resultTable.Columns.IndexOf(PsqlMetaDataColumnNames.ProcedureColumnType)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.ColumnType)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.NumericPrecision)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.Precision)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.CharacterMaximumLength)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.Length)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.NumericScale)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.Scale)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.NumericPrecisionRadix)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.Radix)];
			// The two nullability columns cross over: the result column IsNullable (typed bool)
			// takes the catalog's Nullable value, and the result column Nullable (typed string)
			// takes the catalog's IS_NULLABLE value.
			temp[resultTable.Columns.IndexOf(SchemaColumns.IsNullable)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.Nullable)];
			if (HasSchemaOption(CommonSchemaOptions.ShowParameterDefaults))
				temp[resultTable.Columns.IndexOf(PsqlMetaDataColumnNames.ProcedureColumnDefinition)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.ColumnDef)];
			temp[resultTable.Columns.IndexOf(PsqlMetaDataColumnNames.DateTimeSub)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.DateTimeSub)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.CharacterOctetLength)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.CharOctetLength)];
			temp[resultTable.Columns.IndexOf(SchemaColumns.OrdinalPosition)] = dataRow[resultRow.GetOrdinal(SchemaColumns.OrdinalPosition)];
			temp[resultTable.Columns.IndexOf(PsqlMetaDataColumnNames.Nullable)] = dataRow[resultRow.GetOrdinal(SchemaColumns.IsNullable)];

			// The framework type is not needed here, so the return value is dropped.
			FillTypeColumns(temp, dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.TypeName)].ToString());
		}
	}

	sealed partial class ProcedureNames
	{
		protected override void DefineColumns()
		{
			resultTable.Columns.Add(SchemaColumns.ProcedureCatalog, typeof(string));
			resultTable.Columns.Add(PsqlMetaDataColumnNames.ProcedureOwner, typeof(string));
			resultTable.Columns.Add(SchemaColumns.ProcedureName, typeof(string));
			resultTable.Columns.Add(SchemaColumns.ProcedureType, typeof(string));
			// The definition must remain the last column added, because FillRow writes it to
			// temp[temp.Length - 1] rather than looking up its name.
			if (HasSchemaOption(CommonSchemaOptions.ShowProcedureDefinitions))
				resultTable.Columns.Add(SchemaColumns.ProcedureDefinition, typeof(string));
		}

		protected override void InitializeCommand()
		{
			// Restrictions: 0 catalog, 1 name, 2 type ("PROCEDURE" or "FUNCTION"). With no type
			// both calls run, procedures first.
			string procQualifier = LookupBaseName(0, SchemaColumns.ProcedureCatalog);
			string name = LookupBaseName(1, SchemaColumns.ProcedureName);
			string procType = LookupBaseName(2, SchemaColumns.ProcedureType);
			// The type test ignores case, so "function" selects only the function call. A type
			// other than the two names leaves Commands as it was before this method.
			if (procType == null)
			{
				// Procedures come first, so their rows come before function rows.
				Commands = new SchemaTableOptions[] { NewCall(procName, procQualifier, name, true), NewCall(udfProcName, procQualifier, name, false) };
			}
			else if (procType.ToUpper() == "PROCEDURE")
			{
				Commands = new SchemaTableOptions[] { NewCall(procName, procQualifier, name, true) };
			}
			else if (procType.ToUpper() == "FUNCTION")
			{
				Commands = new SchemaTableOptions[] { NewCall(udfProcName, procQualifier, name, false) };
			}
		}

		private SchemaTableOptions NewCall(string text, string procQualifier, string name, bool withType)
		{
			SchemaTableOptions query = new SchemaTableOptions();
			query.Command = connection.CreateCommand();
			PsqlCommand command = (PsqlCommand)query.Command;
			// Unlike the catalog calls, these run as ordinary stored procedures with IsLNASP off.
			command.IsLNASP = false;
			command.CommandText = text;
			command.CommandType = CommandType.StoredProcedure;
			command.Parameters.Add("procQualifier", PsqlDbType.VarChar).Value = procQualifier;
			command.Parameters.Add("procName", PsqlDbType.VarChar).Value = name;
			// Only the procedure call takes the third argument, always null. The function call
			// takes just the qualifier and the name.
			if (withType)
				command.Parameters.Add("procType", PsqlDbType.VarChar).Value = null;
			return query;
		}

		protected override void FillRow(object[] dataRow, object[] temp, SchemaTableOptions options)
		{
			// Ordinal 3 is "1" on rows of psp_udfs.
			if (dataRow[3].ToString() == "1")
			{
				temp[resultTable.Columns.IndexOf(SchemaColumns.ProcedureCatalog)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.UDFQualifier)].ToString().Trim();
				temp[resultTable.Columns.IndexOf(PsqlMetaDataColumnNames.ProcedureOwner)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.UDFOwner)];
				temp[resultTable.Columns.IndexOf(SchemaColumns.ProcedureName)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.UDFName)];
				// ProcedureType is filled only for a function-type value of "1". Other rows leave
				// the slot unset.
				if (dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.UDFType)].ToString() == "1")
					temp[resultTable.Columns.IndexOf(SchemaColumns.ProcedureType)] = "FUNCTION";
			}
			else
			{
				// Rows that do not carry "1" at ordinal 3 are read with the procedure catalog's
				// column names. The catalog name is trimmed in both branches.
				temp[resultTable.Columns.IndexOf(SchemaColumns.ProcedureCatalog)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.ProcedureQualifier)].ToString().Trim();
				temp[resultTable.Columns.IndexOf(PsqlMetaDataColumnNames.ProcedureOwner)] = dataRow[resultRow.GetOrdinal(PsqlMetaDataColumnNames.ProcedureOwner)];
				temp[resultTable.Columns.IndexOf(SchemaColumns.ProcedureName)] = dataRow[resultRow.GetOrdinal(SchemaColumns.ProcedureName)];
				// Only a trimmed type of "STORED PROCEDURE" is reported as "PROCEDURE". Any other
				// type leaves the slot unset.
				if (dataRow[resultRow.GetOrdinal(SchemaColumns.ProcedureType)].ToString().Trim() == "STORED PROCEDURE")
					temp[resultTable.Columns.IndexOf(SchemaColumns.ProcedureType)] = "PROCEDURE";
			}

			// With definitions on, psp_help_sp is called for each row; its second column is the text.
			if (HasSchemaOption(CommonSchemaOptions.ShowProcedureDefinitions))
			{
				// One extra query runs for every result row, on the same connection. Its arguments
				// come from ordinals 0 and 2 of the catalog row, not from columns looked up by
				// name.
				PsqlCommand command = (PsqlCommand)connection.CreateCommand();
				command.CommandType = CommandType.StoredProcedure;
				command.CommandText = "psp_help_sp";
				command.Parameters.Add("procQualifier", PsqlDbType.VarChar).Value = dataRow[0];
				command.Parameters.Add("procName", PsqlDbType.VarChar).Value = dataRow[2];
				DbDataReader reader = command.ExecuteReader();
				// Only the first returned row is used. If no row is returned, the definition slot
				// stays unset.
				if (reader.Read())
					temp[temp.Length - 1] = reader.GetValue(1);
				reader.Close();
			}
		}
	}
}
