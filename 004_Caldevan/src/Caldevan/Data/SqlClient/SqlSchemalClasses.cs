/*
 * Builds schema DataTables for named metadata collections from rows read through spDatReader.
 * PsqlMetaDataProvider.BuildCollection picks one builder per collection name, calls Init and then
 * RunSchema, and disposes the builder afterwards. The builder classes here extend
 * MetaDataCommandBase. DefineColumns adds the output columns to schemaTableLegacy, HasName can
 * reject a reader row, and FillRow maps one reader row into an output array. Both sides are looked
 * up by name: spDatReader.GetOrdinal finds source values in oRowDet, and
 * schemaTableLegacy.Columns.IndexOf finds target slots in schemaTableDet, so FillRow depends on
 * the columns DefineColumns has already added.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using Core.Common;

namespace Caldevan.Data.SqlClient
{
	internal sealed partial class TablePrivilegesMetaData : MetaDataCommandBase
	{
		/// <summary>
		/// The value is held as a constant. Several classes below share a value and differ only in
		/// how they reshape the same rows.
		/// </summary>
		private const string SpNameValue = "psp_table_rights";

		protected override void DefineColumns()
		{
			// FillRow writes each slot by column name, so the order here sets only the output
			// column order, not where values are written.
			schemaTableLegacy.Columns.Add(SchemaColumnNames.TableCatalog,  typeof(System.String));
			schemaTableLegacy.Columns.Add(MetaDataColumnNames.TableOwner,  typeof(System.String));
			schemaTableLegacy.Columns.Add(SchemaColumnNames.TableName,     typeof(System.String));
			schemaTableLegacy.Columns.Add(SchemaColumnNames.Grantee,       typeof(System.String));
			schemaTableLegacy.Columns.Add(SchemaColumnNames.Privilege,     typeof(System.String));
		}

		/// <summary>
		/// Renames source columns into output slots: TableQualifier becomes TableCatalog and
		/// UserName becomes Grantee. Text values are trimmed, and owner and privilege are copied as
		/// raw objects.
		/// </summary>
		protected override void FillRow(Object[] oRowDet, Object[] schemaTableDet, Restrictions myRestrictions)
		{
			// ToString on a DBNull value gives an empty string, so a null qualifier becomes ""
			// rather than staying null.
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(SchemaColumnNames.TableCatalog)]  = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.TableQualifier)].ToString().Trim();
			// The owner keeps the reader's own object, including DBNull, because it is neither
			// converted to text nor trimmed.
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(MetaDataColumnNames.TableOwner)]  = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.TableOwner)];
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(SchemaColumnNames.Grantee)]       = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.UserName)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(SchemaColumnNames.TableName)]     = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.TableName)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(SchemaColumnNames.Privilege)]     = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.Rights)];
		}
	}

	internal sealed partial class TablesMetaData : MetaDataCommandBase
	{
		/// <summary>
		/// This source name is shared with ViewsMetaData, ViewTypesMetaData and TableTypesMetaData.
		/// </summary>
		private const string SpNameValue = "RPC_TablesSP1";

		protected override void DefineColumns()
		{
			// Create the dataColumns for schemaTableLegacy object.
			schemaTableLegacy.Columns.Add(SchemaColumnNames.TableCatalog , typeof(System.String));
			schemaTableLegacy.Columns.Add(MetaDataColumnNames.TableOwner , typeof(System.String));
			schemaTableLegacy.Columns.Add(SchemaColumnNames.TableName    , typeof(System.String));
			schemaTableLegacy.Columns.Add(SchemaColumnNames.TableType    , typeof(System.String));
			schemaTableLegacy.Columns.Add(SchemaColumnNames.Remarks      , typeof(System.String));
		}

		/// <summary>
		/// Copies the row by position with no renaming or filtering. Output slot N receives reader
		/// column N, so this relies on the reader's columns lining up one for one with the five
		/// columns defined above.
		/// </summary>
		protected override void FillRow(Object[] oRowDet, Object[] schemaTableDet, Restrictions myRestrictions)
		{
			spDatReader.GetOrdinal(MetaDataColumnNames.TableOwner);
			int _subOrdinal = 0;
			// schemaTableDet must hold at least oRowDet.Length slots. _subOrdinal always equals
			// loop here, so every reader value lands at its own index.
			for (int loop = 0; loop < oRowDet.Length; loop++)
			{
				schemaTableDet[_subOrdinal] = oRowDet[loop];
				_subOrdinal = _subOrdinal + 1;
			}
		}
	}

	internal sealed partial class ViewsMetaData : MetaDataCommandBase
	{
		/// <summary>
		/// This shares its source name with TablesMetaData, so it reads the same rows as the Tables
		/// collection.
		/// </summary>
		private const string SpNameValue = "RPC_TablesSP1";
	}

	internal sealed partial class ColumnDetailsMetaData : MetaDataCommandBase
	{
		private const string SpNameValue = "RPC_ColumnsSP1";

		/// <summary>
		/// Declares thirteen output columns. Sizes, digits, radix, length and precision are Int32,
		/// while OctetLength is typed as String.
		/// </summary>
		protected override void DefineColumns()
		{
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Catalog          , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Table            , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Name             , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Ordinal          , typeof(System.Int32));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.IsNullable       , typeof(System.Boolean));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.DataType         , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.ColumnSize       , typeof(System.Int32));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.DecimalDigits    , typeof(System.Int32));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.NumericRadix     , typeof(System.Int32));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.OctetLength      , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.MaxLength        , typeof(System.Int32));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.NumericPrecision , typeof(System.Int32));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.DefaultValue     , typeof(System.String));
		}
	}

	internal sealed partial class StatisticsMetaData : MetaDataCommandBase
	{
		/// <summary>
		/// This builder also serves the VS.Indexes collection in BuildCollection.
		/// </summary>
		private const string SpNameValue = "RPC_StatisticsSP1";

		protected override void DefineColumns()
		{
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Catalog , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Table   , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Name    , typeof(System.String));
			// IsUnique is added here by a literal, but FillRow finds it through
			// CollectionColumnNames.IsUnique. Both must name the same column, or IndexOf returns
			// -1 and the write into schemaTableDet fails.
			schemaTableLegacy.Columns.Add("IsUnique"                    , typeof(System.Boolean));
		}

		/// <summary>
		/// Returns false to reject a row that has no usable index name.
		/// </summary>
		protected override bool HasName(Object[] oRowDet, Restrictions myRestrictions)
		{
			// The name is trimmed before the comparison. A name of "   " becomes "" and the row is
			// rejected, and a DBNull name also turns into "" through ToString.
			if (
				oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.IndexName)] == null |
				oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.IndexName)].ToString().Trim()=="")
			{
				return false;
			}
			else 
			{
				return true;
			}
		}

		/// <summary>
		/// Fills catalog, table and index name as trimmed text, then works out the uniqueness flag
		/// from NonUnique.
		/// </summary>
		protected override void FillRow(Object[] oRowDet, Object[] schemaTableDet, Restrictions myRestrictions)
		{
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Catalog)] = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.TableQualifier)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Table)]   = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.TableName)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Name)]    = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.IndexName)].ToString().Trim();
			// Need to work out which rows are unique

			if (
				(oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.NonUnique)] != null) &&
				(oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.NonUnique)].ToString() == "0")
				)
			{
				// Only an exact "0" counts as unique. "1", a DBNull (whose text is "") or an
				// untrimmed " 0" all take the else branch and give "FALSE".
				schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.IsUnique)]     = "TRUE";
			}
			else
			{
				schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.IsUnique)]     = "FALSE";
			}
		}
	}

	internal sealed partial class IndexColumnsMetaData : MetaDataCommandBase
	{
		/// <summary>
		/// This shares its source name with PrimaryIndexMetaData, which reads the same rows but
		/// keeps only the index-level fields.
		/// </summary>
		private const string SpNameValue = "psp_indexes";

		protected override void DefineColumns()
		{
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Catalog , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Table   , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Index   , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Name    , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Ordinal , typeof(System.Int32));
			// IsDescending is added by a literal, and FillRow uses the same literal, so the two
			// must stay identical.
			schemaTableLegacy.Columns.Add("IsDescending"                , typeof(System.Boolean));
		}

		/// <summary>
		/// Writes one output row per index column. It sets the direction flag first, then the
		/// trimmed names, then the column position.
		/// </summary>
		protected override void FillRow(Object[] oRowDet, Object[] schemaTableDet, Restrictions myRestrictions)
		{
			// The comparison is exact and untrimmed. Only "D" gives "TRUE", and "d", "D " or
			// DBNull give "FALSE".
			if (oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.IndexType)].ToString() == "D")
				schemaTableDet[schemaTableLegacy.Columns.IndexOf("IsDescending")] = "TRUE";
			else
				schemaTableDet[schemaTableLegacy.Columns.IndexOf("IsDescending")] = "FALSE";

			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Catalog)] = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.TableQualifier)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Table)]   = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.TableName)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Index)]   = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.IndexName)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Name)]    = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.ColumnName)].ToString().Trim();
			// The ordinal is copied as the reader's raw object rather than as text, unlike the
			// trimmed KeySeq text that ForeignKeyColumnsMetaData writes into its Ordinal column.
			schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Ordinal)] = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.ColumnOrdinal)];
		}

		protected override bool HasName(Object[] oRowDet, Restrictions myRestrictions)
		{
			// The restriction at position 2 is the index name; when it is null or empty,
			// every row passes.
			string str = LookupBaseName(2, string.Empty);
			// The row value is trimmed and compared case-insensitively under the invariant
			// culture. A restriction "IDX_A" therefore matches a row value "idx_a  ", while
			// "IDX_B" rejects that row.
			if (!string.IsNullOrEmpty(str) && !System.StringComparer.InvariantCultureIgnoreCase.Equals(oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.IndexName)].ToString().Trim(), str))
			{
				return false;
			}
			return true;
		}
	}

	internal sealed partial class PrimaryIndexMetaData : MetaDataCommandBase
	{
		/// <summary>
		/// This uses the same source name as IndexColumnsMetaData, and HasName and FillRow reduce
		/// its rows to index-level flags.
		/// </summary>
		private const string SpNameValue = "psp_indexes";

		protected override void DefineColumns()
		{
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Catalog , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Table   , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Name    , typeof(System.String));
			// IsPrimary is added by a literal, and FillRow writes through the same literal.
			schemaTableLegacy.Columns.Add("IsPrimary"                   , typeof(System.Boolean));
		}

		protected override bool HasName(Object[] oRowDet, Restrictions myRestrictions)
		{
			// A row passes unless DuplicatesAllowed reads exactly "YES". "NO", "yes" and DBNull
			// (text "") all pass.
			return (oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.DuplicatesAllowed)].ToString() != "YES");
		}

		protected override void FillRow(Object[] oRowDet, Object[] schemaTableDet, Restrictions myRestrictions)
		{
			// The IndexType text is compared untrimmed against a value padded with three trailing
			// spaces. An unpadded "PRIMARY KEY INDEX" therefore falls to the else branch.
			if (
				(oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.IndexType)].ToString() == "PRIMARY KEY INDEX   "))
			{
				schemaTableDet[schemaTableLegacy.Columns.IndexOf("IsPrimary")] = "TRUE";
				schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Catalog)] = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.TableQualifier)].ToString().Trim();
				schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Table)]   = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.TableName)].ToString().Trim();
				schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Name)]    = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.IndexName)].ToString().Trim();
			}
			else
			{
				// Both branches write the same three trimmed names. Only the IsPrimary flag
				// differs between them.
				schemaTableDet[schemaTableLegacy.Columns.IndexOf("IsPrimary")] = "FALSE";
				schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Catalog)] = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.TableQualifier)].ToString().Trim();
				schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Table)]   = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.TableName)].ToString().Trim();
				schemaTableDet[schemaTableLegacy.Columns.IndexOf(CollectionColumnNames.Name)]    = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.IndexName)].ToString().Trim();
			}
		}
	}

	internal sealed partial class ForeignKeyTablesMetaData : MetaDataCommandBase  
	{
		/// <summary>
		/// Both foreign key classes declare this constant as SpNameValueLoc with the same value.
		/// They read the same rows but shape them at different levels of detail.
		/// </summary>
		private const string SpNameValueLoc = "RPC_ForeignKeysSP1";

		protected override void DefineColumns()
		{
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Catalog                , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Table                  , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Name                   , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.ReferencedTableCatalog , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.ReferencedTableName    , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.PrimaryKeyName         , typeof(System.String));
		}

		/// <summary>
		/// Maps foreign-key and primary-key fields into one row per foreign key: the referencing
		/// table's qualifier and name, the key name, and the referenced table's qualifier, name and
		/// key name, all trimmed.
		/// </summary>
		protected override void FillRow(Object[] oRowDet, Object[] schemaTableDet, Restrictions myRestrictions)
		{
			// Slots are looked up by literal names rather than through CollectionColumnNames. Each
			// literal must equal the name DefineColumns added, because IndexOf returns -1 for an
			// unknown name and the array write then throws.
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("Catalog")]                = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.ForeignKeyTableQualifier)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("Table")]                  = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.ForeignKeyTableName)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("Name")]                   = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.ForeignKeyName)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("ReferencedTableCatalog")] = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.PrimaryKeyTableQualifier)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("ReferencedTableName")]    = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.PrimaryKeyTableName)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("PrimaryKeyName")]         = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.PrimaryKeyName)].ToString().Trim();
		}
	}

	internal sealed partial class ForeignKeyColumnsMetaData : MetaDataCommandBase 
	{
		/// <summary>
		/// This reads the same rows as ForeignKeyTablesMetaData but writes one output row per key
		/// column.
		/// </summary>
		private const string SpNameValueLoc = "RPC_ForeignKeysSP1";

		protected override void DefineColumns()
		{
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Catalog               , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Table                 , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.ForeignKey            , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Name                  , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Ordinal               , typeof(System.Int32));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.ReferencedTableColumn , typeof(System.String));
		}

		/// <summary>
		/// Builds a per-column row and, like ForeignKeyTablesMetaData, locates its slots by literal
		/// column names.
		/// </summary>
		protected override void FillRow(Object[] oRowDet, Object[] schemaTableDet, Restrictions myRestrictions)
		{
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("Catalog")]               = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.ForeignKeyTableQualifier)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("Table")]                 = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.ForeignKeyTableName)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("ForeignKey")]            = oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.ForeignKeyName)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("Name")]                  = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.ForeignKeyColumnName)].ToString().Trim();
			// Ordinal receives the trimmed text of KeySeq, so a sequence of 2 is written as "2"
			// into a column declared Int32.
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("Ordinal")]               = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.KeySeq)].ToString().Trim();
			schemaTableDet[schemaTableLegacy.Columns.IndexOf("ReferencedTableColumn")] = oRowDet[spDatReader.GetOrdinal(MetaDataColumnNames.PrimaryKeyColumnName)].ToString().Trim();
		}

		/// <summary>
		/// Keeps only rows whose foreign key name matches the value returned by LookupBaseName(2),
		/// or keeps every row when that value is null or empty.
		/// </summary>
		protected override bool HasName(Object[] oRowDet, Restrictions myRestrictions)
		{
			string str = LookupBaseName(2, string.Empty);
			// The matching rule is the same as in IndexColumnsMetaData.HasName: the row value is
			// trimmed and compared case-insensitively under the invariant culture.
			if (!string.IsNullOrEmpty(str) && !System.StringComparer.InvariantCultureIgnoreCase.Equals(oRowDet[spDatReader.GetOrdinal(SchemaColumnNames.ForeignKeyName)].ToString().Trim(), str))
			{
				return false;
			}
			return true;
		}
	}

	internal sealed partial class ViewTypesMetaData : MetaDataCommandBase 
	{
		/// <summary>
		/// This reads the same rows as TablesMetaData, but FillRow keeps only the columns that fit
		/// Catalog, Name and Type.
		/// </summary>
		private const string SpNameValue = "RPC_TablesSP1";

		protected override void DefineColumns()
		{
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Catalog , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Name    , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Type    , typeof(System.String));
		}

		/// <summary>
		/// Drops the TableOwner and Remarks columns, copies the rest in reader order, and relabels
		/// view rows as user objects.
		/// </summary>
		protected override void FillRow(Object[] oRowDet, Object[] schemaTableDet, Restrictions myRestrictions)
		{
			spDatReader.GetOrdinal(MetaDataColumnNames.TableQualifier);
			int _ordinal = spDatReader.GetOrdinal(MetaDataColumnNames.TableOwner);
			spDatReader.GetOrdinal(SchemaColumnNames.TableType);
			int _remarks = spDatReader.GetOrdinal(MetaDataColumnNames.Remarks);
			int subordinal = 0;
			// As an example, with five reader columns where owner is at 1 and remarks at 4, reader
			// positions 0, 2 and 3 land in slots 0, 1 and 2.
			for (int loop = 0; loop < oRowDet.Length; loop++)
			{
				if (loop != _ordinal && loop != _remarks)
				{
					// Only an exact, uppercase "VIEW" in a kept column is rewritten to "USER". Any
					// other value, including "view", is copied unchanged.
					if (oRowDet[loop] != null && oRowDet[loop].ToString() == "VIEW")
						schemaTableDet[subordinal] = "USER";
					else
						schemaTableDet[subordinal] = oRowDet[loop];
					subordinal = subordinal + 1;
				}
			}
		}
	}

	internal sealed partial class StoredProcedureTypesMetaData : MetaDataCommandBase
	{
		private const string SpNameValue = "psp_stored_procedures";

		protected override void DefineColumns()
		{
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Catalog , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Name    , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Type    , typeof(System.String));
		}

		/// <summary>
		/// Keeps the reader columns that are not excluded below, in reader order, and relabels
		/// stored procedure rows as user objects.
		/// </summary>
		protected override void FillRow(Object[] oRowDet, Object[] schemaTableDet, Restrictions myRestrictions)
		{
			spDatReader.GetOrdinal(MetaDataColumnNames.ProcedureQualifier);
			int _owner         = spDatReader.GetOrdinal(MetaDataColumnNames.ProcedureOwner);
			int _inputParams   = spDatReader.GetOrdinal(MetaDataColumnNames.NumInputParams);
			int _outputParams  = spDatReader.GetOrdinal(MetaDataColumnNames.NumOutputParams);
			int _resultSets    = spDatReader.GetOrdinal(MetaDataColumnNames.NumResultSets);
			int _remarks       = spDatReader.GetOrdinal(MetaDataColumnNames.Remarks);
			int _procedureType = spDatReader.GetOrdinal(MetaDataColumnNames.ProcedureType);

			int subordinal = 0;
			for (int loop = 0; loop < oRowDet.Length; loop++)
			{
				// Five reader columns are excluded here; whatever remains must match Catalog, Name
				// and Type in both count and order.
				if (loop != _owner &&
					loop != _inputParams &&
					loop != _outputParams &&
					loop != _resultSets &&
					loop != _remarks)
				{
					// The match is exact, so only "STORED PROCEDURE" in a kept column becomes
					// "USER". Other text and nulls are copied as they are.
					if (oRowDet[loop] != null && oRowDet[loop].ToString() == "STORED PROCEDURE")
						schemaTableDet[subordinal] = "USER";
					else
						schemaTableDet[subordinal] = oRowDet[loop];
					subordinal = subordinal + 1;
				}
			}
		}
	}

	/// <summary>
	/// This base is not sealed so that procedure-parameter builders can share the ProcedureName
	/// field. ProcedureColumnsMetaData derives from it.
	/// </summary>
	internal class ProcedureColumnsBase : MetaDataCommandBase
	{
		protected string ProcedureName;
	}	

	internal sealed partial class ProcedureColumnsMetaData : ProcedureColumnsBase 
	{
		/// <summary>
		/// This builder serves the VS.Parameters collection in BuildCollection.
		/// </summary>
		private const string SpNameValue = "RPC_ProcedureColumnsSP1";
	}	

	internal sealed partial class TableTypesMetaData : MetaDataCommandBase 
	{
		private const string SpNameValue = "RPC_TablesSP1";

		protected override void DefineColumns()
		{
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Catalog , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Name    , typeof(System.String));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Type    , typeof(System.String));
		}

		/// <summary>
		/// Drops TableOwner and Remarks, copies the remaining columns in reader order, and
		/// normalises the table-type text.
		/// </summary>
		protected override void FillRow(Object[] oRowDet, Object[] schemaTableDet, Restrictions myRestrictions)
		{
			spDatReader.GetOrdinal(MetaDataColumnNames.TableQualifier);
			int _ordinal = spDatReader.GetOrdinal(MetaDataColumnNames.TableOwner);
			int _remarks = spDatReader.GetOrdinal(MetaDataColumnNames.Remarks);
			int subordinal = 0;
			for (int loop = 0; loop < oRowDet.Length; loop++)
			{
				if (loop != _ordinal && loop != _remarks)
				{
					// "TABLE" becomes "USER" and "SYSTEM TABLE" becomes "SYSTEM". Any other value,
					// such as "VIEW", is copied unchanged because the comparisons are exact.
					if (oRowDet[loop] != null && oRowDet[loop].ToString() == "TABLE")
						schemaTableDet[subordinal] = "USER";
					else if (oRowDet[loop] != null && oRowDet[loop].ToString() == "SYSTEM TABLE")
						schemaTableDet[subordinal] = "SYSTEM";
					else
						schemaTableDet[subordinal] = oRowDet[loop];
					subordinal = subordinal + 1;
				}
			}
		}
	}

	internal partial class TriggersMetaData : MetaDataCommandBase
	{
		/// <summary>
		/// This class is partial but not sealed, unlike most builders in this set.
		/// </summary>
		private const string SpNameValue = "psp_triggers";

		protected override void DefineColumns()
		{
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Catalog, typeof(string));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Table, typeof(string));
			schemaTableLegacy.Columns.Add(CollectionColumnNames.Name, typeof(string));
		}

		/// <summary>
		/// Keeps only the trigger qualifier, trigger name and table name columns, and drops every
		/// other reader column.
		/// </summary>
		protected override void FillRow(Object[] oRowDet, Object[] schemaTableDet, Restrictions myRestrictions)
		{
			int _ordinalTriggerCatalog = spDatReader.GetOrdinal(MetaDataColumnNames.TriggerQualifier);
			int _ordinalTriggerName    = spDatReader.GetOrdinal(MetaDataColumnNames.TriggerName);
			int _ordinalTableName      = spDatReader.GetOrdinal(SchemaColumnNames.TableName);
			int subordinal = 0;
			// The three kept values are written in reader order, not in the order of the
			// GetOrdinal calls above.
			for (int loop = 0; loop < oRowDet.Length; loop++)
			{
				// Catalog, Table and Name line up correctly only if the reader returns the
				// qualifier first, then the table name, then the trigger name.
				if (loop == _ordinalTriggerCatalog || loop == _ordinalTriggerName || loop == _ordinalTableName)
				{
					schemaTableDet[subordinal] = oRowDet[loop];
					subordinal = subordinal + 1;
				}
			}
		}
	}

	/// <summary>
	/// BuildCollection compares these names with string ==, which is ordinal and case-sensitive.
	/// "tables" therefore matches nothing and reaches the UndefinedCollection throw.
	/// </summary>
	public static class PsqlMetaDataCollectionNames
	{
		internal const string RevisionTag = "$Revision$";

		/// <summary>
		/// These names are public, so callers outside the assembly can use them when they request a
		/// collection.
		/// </summary>
		public static readonly string Catalogs			= "Catalogs";
		public static readonly string Columns			= "Columns";
		public static readonly string ForeignKeys		= "ForeignKeys";
		public static readonly string Indexes			= "Indexes";
		public static readonly string PrimaryKeys		= "PrimaryKeys";
		public static readonly string ProcedureParameters = "ProcedureParameters";
		public static readonly string Procedures		= "Procedures";
		public static readonly string TablePriviledges	= "TablePriviledges";
		public static readonly string Tables			= "Tables";
		public static readonly string Views				= "Views";

		/// <summary>
		/// The VS-prefixed names are internal, so they can be used only within this assembly. Each
		/// one that has a branch in BuildCollection maps to one of the builders above.
		/// </summary>
		internal static readonly string VsColumnsName		    = "VS.Columns";
		internal static readonly string VsForeignKeyColumns     = "VS.ForeignKeyColumns";
		internal static readonly string VsForeignKeys	        = "VS.ForeignKeys";
		internal static readonly string VsIndexColumns          = "VS.IndexColumns";
		internal static readonly string VsIndexes		        = "VS.Indexes";
		internal static readonly string VsPackageParameters     = "VS.PackageParameters";
		internal static readonly string VsPackageProcedures     = "VS.PackageProcedures";
		internal static readonly string VsPackageScalarFunctions = "VS.PackageScalarFunctions";
		internal static readonly string VsParameters	        = "VS.Parameters";
		internal static readonly string VsProcedures			= "VS.Procedures";
		internal static readonly string VsScalarFunctions	    = "VS.ScalarFunctions";
		internal static readonly string VsTables				= "VS.Tables";
		internal static readonly string VsTriggers			    = "VS.Triggers";
		internal static readonly string VsUniqueKeys		    = "VS.UniqueKeys";
		internal static readonly string VsViews				    = "VS.Views";
	}

	internal partial class PsqlMetaDataProvider : ResultBase 
	{
		internal const string RevisionTag = "$Revision$";

		internal PsqlMetaDataProvider() : 
			base("Caldevan.Data.SqlClient.CaldevanMetaData.xml")
		{
		}

		/// <summary>
		/// Chooses a builder for the collection name, runs it against the given connection and
		/// returns the table it builds. Any exception from Init or RunSchema propagates to the
		/// caller after the builder has been disposed.
		/// </summary>
		protected override DataTable BuildCollection(string collectionName, String[] restrictions, DbConnection pSqlConn, PooledConnection _myConnection)
		{
			// Buldan parse the datareader and make a table.
			MetaDataCommandBase builder;
			DataTable schemaTable					= null;

			// Some public and VS names map to different builders over related data. For example,
			// Indexes uses StatisticsMetaDataCommand and VS.Indexes uses StatisticsMetaData, while
			// Catalogs maps to TablesMetaDataCommand rather than TablesMetaData.
			if (collectionName == PsqlMetaDataCollectionNames.Columns)
				builder = new ColumnsMetaDataCommand();
			else if (collectionName == PsqlMetaDataCollectionNames.Catalogs)
				builder = new TablesMetaDataCommand();
			else if (collectionName == PsqlMetaDataCollectionNames.ForeignKeys)
				builder = new ForeignKeysMetaDataCommand();
			else if (collectionName == PsqlMetaDataCollectionNames.Indexes)
				builder = new StatisticsMetaDataCommand();
			else if (collectionName == PsqlMetaDataCollectionNames.PrimaryKeys)
				builder = new PrimaryKeysMetaDataCommand();
			else if (collectionName == PsqlMetaDataCollectionNames.ProcedureParameters)
				builder = new ProcedureColumnsMetaDataCommand();
			else if (collectionName == PsqlMetaDataCollectionNames.Procedures)
				builder = new ProcedureNames();
			else if (collectionName == PsqlMetaDataCollectionNames.TablePriviledges)
				builder = new TablePrivilegesMetaData();
			else if (collectionName == PsqlMetaDataCollectionNames.Tables)
				builder = new TablesMetaData();
			else if (collectionName == PsqlMetaDataCollectionNames.Views)
				builder = new ViewsMetaData();

			else if (collectionName == PsqlMetaDataCollectionNames.VsColumnsName)
				builder = new ColumnDetailsMetaData();
			else if (collectionName == PsqlMetaDataCollectionNames.VsForeignKeyColumns)
				builder = new ForeignKeyColumnsMetaData();
			else if (collectionName == PsqlMetaDataCollectionNames.VsForeignKeys)
				builder = new ForeignKeyTablesMetaData();
			else if (collectionName == PsqlMetaDataCollectionNames.VsIndexColumns)
				builder = new IndexColumnsMetaData();
			else if (collectionName == PsqlMetaDataCollectionNames.VsIndexes)
				builder = new StatisticsMetaData();
			else if (collectionName == PsqlMetaDataCollectionNames.VsParameters)
				builder = new ProcedureColumnsMetaData();
			else if (collectionName == PsqlMetaDataCollectionNames.VsProcedures)
				builder = new StoredProcedureTypesMetaData();
			else if (collectionName == PsqlMetaDataCollectionNames.VsTables)
				builder = new TableTypesMetaData();
			else if (collectionName == PsqlMetaDataCollectionNames.VsTriggers)
				builder = new TriggersMetaData();
			else if (collectionName == PsqlMetaDataCollectionNames.VsUniqueKeys)
				builder = new PrimaryIndexMetaData();
			else if (collectionName == PsqlMetaDataCollectionNames.VsViews)
				builder = new ViewTypesMetaData();
			else
				throw CommonHelper.UndefinedCollection(collectionName);

			// An unknown name throws before this point, so builder is always assigned by the time
			// the try block and Dispose run.
			try
			{
				// Init must run before RunSchema because it hands over the collection name, the
				// restrictions and both connection objects the builder works with.
				builder.Init(collectionName, restrictions, pSqlConn, _myConnection);
				schemaTable = builder.RunSchema();
			}
			finally
			{
				// Dispose runs whether or not RunSchema succeeds, so the builder's resources are
				// released on both paths.
				builder.Dispose();
			}			
			// This line is reached only when RunSchema returned normally, so the table returned is
			// the one it built.
			return schemaTable;
		}
	}
}
