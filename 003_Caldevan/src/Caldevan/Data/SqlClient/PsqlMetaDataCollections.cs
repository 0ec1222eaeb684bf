using System;
using System.Data;
using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// Strings used for collections
	/// </summary>
	public static class PsqlMetaDataCollectionNames
    {
        internal const string Revision = "$Revision$";

		/// <summary>
		/// Series of strings used to name and request metadata collections
		/// </summary>
		public static readonly string Catalogs				= "Catalogs";
        /// <summary>
        /// Series of strings used to name and request metadata collections
        /// </summary>
        public static readonly string Columns				= "Columns";
        /// <summary>
        /// Series of strings used to name and request metadata collections
        /// </summary>
        public static readonly string ForeignKeys			= "ForeignKeys";
        /// <summary>
        /// Series of strings used to name and request metadata collections
        /// </summary>
        public static readonly string Indexes				= "Indexes";
        /// <summary>
        /// Series of strings used to name and request metadata collections
        /// </summary>
        public static readonly string PrimaryKeys			= "PrimaryKeys";
        /// <summary>
        /// Series of strings used to name and request metadata collections
        /// </summary>
        public static readonly string ProcedureParameters	= "ProcedureParameters";
        /// <summary>
        /// Series of strings used to name and request metadata collections
        /// </summary>
        public static readonly string Procedures			= "Procedures";
        /// <summary>
        /// Series of strings used to name and request metadata collections
        /// </summary>
        public static readonly string TablePriviledges		= "TablePriviledges";
        /// <summary>
        /// Series of strings used to name and request metadata collections
        /// </summary>
        public static readonly string Tables				= "Tables";
        /// <summary>
        /// Series of strings used to name and request metadata collections
        /// </summary>
        public static readonly string Views					= "Views";

        /// <summary>
        /// These internal names are only reachable through BuildCollection. There, VS.Indexes maps
        /// to StatisticsMetaData, VS.IndexColumns to IndexesMetaData and VS.UniqueKeys to
        /// PrimaryKeysMetaData.
        /// </summary>
        internal static readonly string VsColumns = "VS.Columns";
        internal static readonly string VsForeignKeyColumns = "VS.ForeignKeyColumns";
        internal static readonly string VsForeignKeys = "VS.ForeignKeys";
        internal static readonly string VsIndexColumns = "VS.IndexColumns";
        internal static readonly string VsIndexes = "VS.Indexes";
        internal static readonly string VsPackageParameters = "VS.PackageParameters";
        internal static readonly string VsPackageProcedures = "VS.PackageProcedures";
        internal static readonly string VsPackageScalarFunctions = "VS.PackageScalarFunctions";
        internal static readonly string VsParameters = "VS.Parameters";
        internal static readonly string VsProcedures = "VS.Procedures";
        internal static readonly string VsScalarFunctions = "VS.ScalarFunctions";
        internal static readonly string VsTables = "VS.Tables";
        internal static readonly string VsTriggers = "VS.Triggers";
        internal static readonly string VsUniqueKeys = "VS.UniqueKeys";
        internal static readonly string VsViews = "VS.Views";
    }

	/// <summary>
	/// Factory class used to generate data for the metadata collections supported by PsqlConnection class
	/// </summary>
	internal class PsqlMetaDataSchema : MetaDataSchemaLoader
    {
        internal const string Revision = "$Revision$";

        /// <summary>
        /// Constructor
        /// </summary>
        internal PsqlMetaDataSchema()
            : base("Caldevan.Data.SqlClient.CaldevanMetaData.xml")
        {
        }

        /// <summary>
        /// This functions uses an appropriate collection class to generate the 
        /// contents of a metadata collection
        /// </summary>
        /// <param name="connection">An active connection to the database</param>
        /// <param name="collectionName">The name of the collection following the schema outlined in the XML file</param>
        /// <param name="restrictions">The restrictions to apply to the collection data</param>
        /// <returns>The populated metadata collection</returns>
        protected override DataTable BuildCollection(string collectionName,
                                                string[] restrictions,
                                                System.Data.Common.DbConnection connection,
                                                PooledConnection ac)
        {
            // The collection is chosen by exact, case-sensitive string comparison. A null or
            // unlisted name, including the VS.Package* names, reaches the final else and throws.
            MetaDataCollection c;
            DataTable dt = null;
            if (collectionName == PsqlMetaDataCollectionNames.Columns)
                c = new Columns();
            else if (collectionName == PsqlMetaDataCollectionNames.Catalogs)
                c = new Catalogs();
            else if (collectionName == PsqlMetaDataCollectionNames.ForeignKeys)
                c = new ForeignKeys();
            else if (collectionName == PsqlMetaDataCollectionNames.Indexes)
                c = new Indexes();
            else if (collectionName == PsqlMetaDataCollectionNames.PrimaryKeys)
                c = new PrimaryKeys();
            else if (collectionName == PsqlMetaDataCollectionNames.ProcedureParameters)
                c = new ProcedureParameters();
            else if (collectionName == PsqlMetaDataCollectionNames.Procedures)
                c = new Procedures();
            else if (collectionName == PsqlMetaDataCollectionNames.TablePriviledges)
                c = new TablePriviledges();
            else if (collectionName == PsqlMetaDataCollectionNames.Tables)
                c = new Tables();
            else if (collectionName == PsqlMetaDataCollectionNames.Views)
                c = new ViewsQuery();
            else if (collectionName == PsqlMetaDataCollectionNames.VsColumns)
                c = new ColumnsMetaData();
            else if (collectionName == PsqlMetaDataCollectionNames.VsForeignKeyColumns)
                c = new ForeignKeyColumnsMetaData();
            else if (collectionName == PsqlMetaDataCollectionNames.VsForeignKeys)
                c = new ForeignKeysMetaData();
            else if (collectionName == PsqlMetaDataCollectionNames.VsIndexes)
                c = new StatisticsMetaData();
            else if (collectionName == PsqlMetaDataCollectionNames.VsIndexColumns)
                c = new IndexesMetaData();
            else if (collectionName == PsqlMetaDataCollectionNames.VsParameters)
                c = new ProcedureParametersMetaData();
            else if (collectionName == PsqlMetaDataCollectionNames.VsProcedures)
                c = new ProceduresMetaData();
            else if (collectionName == PsqlMetaDataCollectionNames.VsTables)
                c = new TablesMetaData();
            else if (collectionName == PsqlMetaDataCollectionNames.VsTriggers)
                c = new TriggersMetaData();
            else if (collectionName == PsqlMetaDataCollectionNames.VsUniqueKeys)
                c = new PrimaryKeysMetaData();
            else if (collectionName == PsqlMetaDataCollectionNames.VsViews)
                c = new ViewsMetaData();
            else
                throw ErrorFactory.invalidArgument(collectionName);

            // Dispose runs in finally, so the collection is released even if initialize or getData
            // throws. In that case no table is returned and the exception propagates.
            try 
            {
                // initialize must run before getData, because getData reads the connection and
                // restrictions set here.
                c.initialize(collectionName, restrictions, connection, ac);
                dt = c.getData();
            } 
            finally 
            {
                c.Dispose();
            }
		
            return dt;
        }
    }

    /// <summary>
    /// Serves the public "Views" collection. No overrides are defined here, so its rows and columns
    /// come entirely from MetaDataCollection.
    /// </summary>
    internal sealed class ViewsQuery : MetaDataCollection
    {
        private const string system_views_restriction = "RPC_TablesSP1";
		
        public ViewsQuery() { }
    }

    /// <summary>
    /// Metadata collection for columns
    /// </summary>
    internal sealed class ColumnsMetaData : MetaDataCollection
    {
        private const string system_views_restriction = "RPC_ColumnsSP1";

        /// <summary>
        /// This subroutine define the collumns that make up the metadata collection
        /// </summary>
        protected override void setupColumns()
        {
            dt.Columns.Add(CollectionName.Catalog, typeof(string));
            dt.Columns.Add(CollectionName.Owner, typeof(string));
            dt.Columns.Add(CollectionName.Table, typeof(string));
            dt.Columns.Add(CollectionName.OrdinalPosition, typeof(System.Int32));
            dt.Columns.Add(CollectionName.HasDefault, typeof(System.Boolean));
            dt.Columns.Add(CollectionName.Default, typeof(string));
            dt.Columns.Add(CollectionName.IsNullable, typeof(System.Int32));
            dt.Columns.Add(CollectionName.DataType, typeof(System.Int32));
            dt.Columns.Add(CollectionName.Precision, typeof(System.Int32));
            dt.Columns.Add(CollectionName.TypeName, typeof(string));
            dt.Columns.Add(CollectionName.Length, typeof(System.Int32));
            dt.Columns.Add(CollectionName.Scale, typeof(System.Int32));
            dt.Columns.Add(CollectionName.Remarks, typeof(string));
        }

        public ColumnsMetaData() { }
    }

    /// <summary>
    /// Metadata collection for statistics
    /// </summary>
    internal sealed class StatisticsMetaData : MetaDataCollection
    {
        private const string system_views_restriction = "RPC_StatisticsSP1";

        /// <summary>
        /// This subroutine define the collumns that make up the metadata collection
        /// </summary>
        protected override void setupColumns()
        {
            dt.Columns.Add(CollectionName.Catalog, typeof(string));
            dt.Columns.Add(CollectionName.Owner, typeof(string));
            dt.Columns.Add(CollectionName.Table, typeof(string));
            dt.Columns.Add("IsUnique", typeof(System.Boolean));
        }

        /// <summary>
        /// Version specific method used to test if a particular row should be added
        /// </summary>
        /// <param name="row">The current metadata row</param>
        /// <param name="criteria">The collection filter</param>
        /// <returns>True if row should be added</returns>
        protected override bool canAddRow(Object[] row, CommandHolder criteria)
        {
            // Rows whose table name is null or only whitespace are skipped. The null test comes
            // first so ToString is never called on null.
            if (row[rs.GetOrdinal(ColumnNames.indexPidxTabName)] == null || row[rs.GetOrdinal(ColumnNames.indexPidxTabName)].ToString().Trim() == "")
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Version specific method used to process each row 
        /// </summary>
        /// <param name="row">The current metadata row</param>
        /// <param name="criteria">The collection filter</param>
        protected override void processRow(Object[] row, Object[] newRow, CommandHolder criteria)
        {
            newRow[dt.Columns.IndexOf(CollectionName.Catalog)] = row[rs.GetOrdinal(FieldName.indexMasterdbName)].ToString().Trim();
            newRow[dt.Columns.IndexOf(CollectionName.Owner)] = row[rs.GetOrdinal(ColumnNames.indexTableName)].ToString().Trim();
            newRow[dt.Columns.IndexOf(CollectionName.Table)] = row[rs.GetOrdinal(ColumnNames.indexPidxTabName)].ToString().Trim();
            // The null test precedes ToString. Only the exact text "0" marks the index as unique;
            // null or any other value gives "FALSE".
            if (row[rs.GetOrdinal(FieldName.numdupsV9)] != null && row[rs.GetOrdinal(FieldName.numdupsV9)].ToString() == "0")
            {
                newRow[dt.Columns.IndexOf(CollectionName.IsUnique)] = "TRUE";
            }
            else
            {
                newRow[dt.Columns.IndexOf(CollectionName.IsUnique)] = "FALSE";
            }
        }

        public StatisticsMetaData() { }
    }

    /// <summary>
    /// Metadata collection for indexes
    /// </summary>
    internal sealed class IndexesMetaData : MetaDataCollection
    {
        private const string system_views_restriction = "psp_indexes";
        /// <summary>
        /// This subroutine define the collumns that make up the metadata collection
        /// </summary>
        protected override void setupColumns()
        {
            dt.Columns.Add(CollectionName.Catalog, typeof(string));
            dt.Columns.Add(CollectionName.Owner, typeof(string));
            dt.Columns.Add(CollectionName.IndexName, typeof(string));
            dt.Columns.Add(CollectionName.Table, typeof(string));
            dt.Columns.Add(CollectionName.OrdinalPosition, typeof(System.Int32));
            dt.Columns.Add("IsDescending", typeof(System.Boolean));
        }
        protected override void processRow(Object[] row, Object[] newRow, CommandHolder criteria)
        {
            // Only the exact value "D" marks a descending column. Any other value, including
            // lowercase "d", gives "FALSE".
            if (row[rs.GetOrdinal(FieldName.indexPidxOrder)].ToString() == "D")
            {
                newRow[dt.Columns.IndexOf("IsDescending")] = "TRUE";
            }
            else
            {
                newRow[dt.Columns.IndexOf("IsDescending")] = "FALSE";
            }
            newRow[dt.Columns.IndexOf(CollectionName.Catalog)] = row[rs.GetOrdinal(FieldName.indexMasterdbName)].ToString().Trim();
            newRow[dt.Columns.IndexOf(CollectionName.Owner)] = row[rs.GetOrdinal(ColumnNames.indexTableName)].ToString().Trim();
            newRow[dt.Columns.IndexOf(CollectionName.IndexName)] = row[rs.GetOrdinal(ColumnNames.indexPidxTabName)].ToString().Trim();
            newRow[dt.Columns.IndexOf(CollectionName.Table)] = row[rs.GetOrdinal(ColumnNames.indexPidxColName)].ToString().Trim();
            newRow[dt.Columns.IndexOf(CollectionName.OrdinalPosition)] = row[rs.GetOrdinal(ColumnNames.indexPidxColSeq)];
        }
        protected override bool canAddRow(Object[] row, CommandHolder criteria)
        {
            // Restriction slot 2, defaulting to empty, is compared case-insensitively with the
            // trimmed name. With no restriction, every row passes.
            String restriction = getSystemViewRestriction(2, String.Empty);
            if (!String.IsNullOrEmpty(restriction) && !(System.StringComparer.InvariantCultureIgnoreCase.Equals(row[rs.GetOrdinal(ColumnNames.indexPidxTabName)].ToString().Trim(), restriction)))
            {
                return false;
            }
            return true;
        }

        public IndexesMetaData() { }
    }

    /// <summary>
    /// Metadata collection for primary keys
    /// </summary>
    internal sealed class PrimaryKeysMetaData : MetaDataCollection
    {
        private const string system_views_restriction = "psp_indexes";
        /// <summary>
        /// This subroutine define the collumns that make up the metadata collection
        /// </summary>
        protected override void setupColumns()
        {
            dt.Columns.Add(CollectionName.Catalog, typeof(string));
            dt.Columns.Add(CollectionName.Owner, typeof(string));
            dt.Columns.Add(CollectionName.Table, typeof(string));
            dt.Columns.Add("IsPrimary", typeof(System.Boolean));
        }

        protected override bool canAddRow(Object[] row, CommandHolder criteria)
        {
            // Rows whose key field is exactly "YES" are excluded. Any other value, including
            // "yes", is kept.
            if (row[rs.GetOrdinal(FieldName.key)].ToString() == "YES")
            {
                return false;
            }
            return true;
        }   

        protected override void processRow(Object[] row, Object[] newRow, CommandHolder criteria)
        {
            // The comparison includes trailing spaces, so the value is not trimmed first. A padded
            // value of a different width will not match and gives "FALSE".
            if (row[rs.GetOrdinal(FieldName.indexPidxOrder)].ToString() == "PRIMARY KEY INDEX   ")
            {
                newRow[dt.Columns.IndexOf("IsPrimary")] = "TRUE";
                newRow[dt.Columns.IndexOf(CollectionName.Catalog)] = row[rs.GetOrdinal(FieldName.indexMasterdbName)].ToString().Trim();
                newRow[dt.Columns.IndexOf(CollectionName.Owner)] = row[rs.GetOrdinal(ColumnNames.indexTableName)].ToString().Trim();
                newRow[dt.Columns.IndexOf(CollectionName.Table)] = row[rs.GetOrdinal(ColumnNames.indexPidxTabName)].ToString().Trim();
            }
            else
            {
                // Both branches fill the same three name columns. Only IsPrimary differs between
                // them.
                newRow[dt.Columns.IndexOf("IsPrimary")] = "FALSE";
                newRow[dt.Columns.IndexOf(CollectionName.Catalog)] = row[rs.GetOrdinal(FieldName.indexMasterdbName)].ToString().Trim();
                newRow[dt.Columns.IndexOf(CollectionName.Owner)] = row[rs.GetOrdinal(ColumnNames.indexTableName)].ToString().Trim();
                newRow[dt.Columns.IndexOf(CollectionName.Table)] = row[rs.GetOrdinal(ColumnNames.indexPidxTabName)].ToString().Trim();
            }
        }

        public PrimaryKeysMetaData() { }
    }

    /// <summary>
    /// Metadata collection for foreign keys
    /// </summary>
    internal sealed class ForeignKeysMetaData : MetaDataCollection
    {
        private const string system_views_restriction = "RPC_ForeignKeysSP1";

        /// <summary>
        /// This subroutine define the collumns that make up the metadata collection
        /// </summary>
        protected override void setupColumns()
        {
            dt.Columns.Add(CollectionName.Catalog, typeof(string));
            dt.Columns.Add(CollectionName.Owner, typeof(string));
            dt.Columns.Add(CollectionName.Table, typeof(string));
            dt.Columns.Add(CollectionName.ReferencedTableCatalog, typeof(string));
            dt.Columns.Add(CollectionName.ReferencedTableName, typeof(string));
            dt.Columns.Add(CollectionName.PrimaryKeyName, typeof(string));
        }

        protected override void processRow(Object[] row, Object[] newRow, CommandHolder criteria)
        {
            newRow[dt.Columns.IndexOf("Catalog")] = row[rs.GetOrdinal(FieldName.catalogName)].ToString().Trim();
            newRow[dt.Columns.IndexOf("Table")] = row[rs.GetOrdinal(FieldName.tabName)].ToString().Trim();
            newRow[dt.Columns.IndexOf("Name")] = row[rs.GetOrdinal(ColumnNames.ixName)].ToString().Trim();
            newRow[dt.Columns.IndexOf("ReferencedTableCatalog")] = row[rs.GetOrdinal(FieldName.indexReferencedDictName)].ToString().Trim();
            newRow[dt.Columns.IndexOf("ReferencedTableName")] = row[rs.GetOrdinal(FieldName.indexReferencedtableName)].ToString().Trim();
            newRow[dt.Columns.IndexOf("PrimaryKeyName")] = row[rs.GetOrdinal(ColumnNames.indexReferenceIDxName)].ToString().Trim();
        }

        public ForeignKeysMetaData() { }
    }

    /// <summary>
    /// Metadata collection for key column usage
    /// </summary>
    internal sealed class ForeignKeyColumnsMetaData : MetaDataCollection
    {
        private const string system_views_restriction = "RPC_ForeignKeysSP1";

        /// <summary>
        /// This subroutine define the collumns that make up the metadata collection
        /// </summary>
        protected override void setupColumns()
        {
            dt.Columns.Add(CollectionName.Catalog, typeof(string));
            dt.Columns.Add(CollectionName.Owner, typeof(string));
            dt.Columns.Add(CollectionName.ForeignKey, typeof(string));
            dt.Columns.Add(CollectionName.Table, typeof(string));
            dt.Columns.Add(CollectionName.OrdinalPosition, typeof(System.Int32));
            dt.Columns.Add(CollectionName.ReferencedTableColumn, typeof(string));
        }

        protected override void processRow(Object[] row, Object[] newRow, CommandHolder criteria)
        {
            newRow[dt.Columns.IndexOf("Catalog")] = row[rs.GetOrdinal(FieldName.catalogName)].ToString().Trim();
            newRow[dt.Columns.IndexOf("Table")] = row[rs.GetOrdinal(FieldName.tabName)].ToString().Trim();
            newRow[dt.Columns.IndexOf("ForeignKey")] = row[rs.GetOrdinal(ColumnNames.ixName)].ToString().Trim();
            newRow[dt.Columns.IndexOf("Name")] = row[rs.GetOrdinal(FieldName.colName)].ToString().Trim();
            newRow[dt.Columns.IndexOf("Ordinal")] = row[rs.GetOrdinal(FieldName.keyOrdinal)].ToString().Trim();
            newRow[dt.Columns.IndexOf("ReferencedTableColumn")] = row[rs.GetOrdinal(FieldName.indexIDxcolName)].ToString().Trim();
        }

        protected override bool canAddRow(Object[] row, CommandHolder criteria)
        {
            String restriction = getSystemViewRestriction(2, String.Empty);
            // As in the index collection, an empty restriction lets every row through. The
            // name filter applies only when a value is given.
            if (!String.IsNullOrEmpty(restriction))
            {   
                if (!(System.StringComparer.InvariantCultureIgnoreCase.Equals(row[rs.GetOrdinal(ColumnNames.ixName)].ToString().Trim(), restriction)))
                {
                    return false;
                }
            }
            return true;
        }   

        public ForeignKeyColumnsMetaData() { }
    }

    /// <summary>
    /// Metadata collection of Views
    /// </summary>
    internal sealed class ViewsMetaData : MetaDataCollection
    {
        private const string system_view_restriction = "RPC_TablesSP1";
        /// <summary>
        /// This subroutine define the collumns that make up the metadata collection
        /// </summary>
        protected override void setupColumns()
        {
            dt.Columns.Add(CollectionName.Catalog, typeof(string));
            dt.Columns.Add(CollectionName.Table, typeof(string));
            dt.Columns.Add(CollectionName.TableType, typeof(string));
        }

        /// <summary>
        /// Version safe data collection routine used to generate collections
        /// </summary>
        /// <param name="row">The current metadata collection row</param>
        /// <param name="criteria">The collection filter</param>
        protected override void processRow(Object[] row, Object[] newRow, CommandHolder criteria)
        {
            int iMasterDbName = rs.GetOrdinal(FieldName.indexMasterdbName);
            int iDictName = rs.GetOrdinal(FieldName.dictName);
            int iOwner = rs.GetOrdinal(ColumnNames.tabOwner);
            int iTabReference = rs.GetOrdinal(FieldName.tabReference);
            int j = 0;
            // Copies source columns in order, skipping the dictName and tabReference columns, so
            // the output index j trails i by the number of columns skipped so far. For example,
            // with five source columns and positions 1 and 3 skipped, source 0, 2 and 4 land in
            // newRow 0, 1 and 2. newRow must hold at least row.Length minus the skipped count.
            for (int i = 0; i < row.Length; i++)
            {
                if (i == iDictName || i == iTabReference )
                {
                    continue;
                }
                else
                {
                    // Any copied value exactly equal to "VIEW" becomes "USER". The match is
                    // case-sensitive and the column does not matter. Nulls are copied unchanged.
                    if ((row[i] != null) && (row[i].ToString() == "VIEW"))
                    {
                        newRow[j] = "USER";
                    }
                    else
                    {
                        newRow[j] = row[i];
                    }
                    j++;
                }
            }
        }

        public ViewsMetaData() { }
    }

    /// <summary>
    /// Metadata collection of stored procedures
    /// </summary>
    internal sealed class ProceduresMetaData : MetaDataCollection
    {
        private const string system_view_restriction = "psp_stored_procedures";

        /// <summary>
        /// This subroutine define the collumns that make up the metadata collection
        /// </summary>
        protected override void setupColumns()
        {
            dt.Columns.Add(CollectionName.Catalog, typeof(string));
            dt.Columns.Add(CollectionName.Table, typeof(string));
            dt.Columns.Add(CollectionName.TableType, typeof(string));
        }

        /// <summary>
        /// Version safe data collection routine used to generate collections
        /// </summary>
        /// <param name="row">The current metadata collection row</param>
        /// <param name="criteria">The collection filter</param>
        protected override void processRow(Object[] row, Object[] newRow, CommandHolder criteria)
        {
            int iProcedure = rs.GetOrdinal(FieldName.procedure);
            int iCreateProc = rs.GetOrdinal(FieldName.createProc);
            int iIntVersionNumber = rs.GetOrdinal(FieldName.intVersionNumber);
            int iSimName = rs.GetOrdinal(FieldName.simName);
            int iSimSource = rs.GetOrdinal(FieldName.simSource);
            int iTabReference = rs.GetOrdinal(FieldName.tabReference);
            int iDollarOut = rs.GetOrdinal(FieldName.dollarOut);

            int j = 0;
            // Same positional copy as the views collection, with six columns skipped. newRow[j]
            // follows source order, so adding or removing a skipped field shifts every later
            // output column.
            for (int i = 0; i < row.Length; i++)
            {
                if (i == iCreateProc || i == iIntVersionNumber || 
                    i == iSimName || i == iSimSource || i == iTabReference || i == iDollarOut)
                {
                    continue;
                }
                else
                {
                    // Only the exact text "STORED PROCEDURE" is mapped to "USER". Any other value
                    // passes through as it is.
                    if ((row[i] != null) && (row[i].ToString() == "STORED PROCEDURE"))
                    {
                        newRow[j] = "USER";
                    }
                    else
                    {
                        newRow[j] = row[i];
                    }
                    j++;
                }
            }
        }

        public ProceduresMetaData() { }
    }

    /// <summary>
    /// Base metadata collection of procedure parameters
    /// </summary>
    internal class ParameterQueryBase : MetaDataCollection
    {
        /// <summary>
        /// Null until a derived class assigns it.
        /// </summary>
        protected string AdapterName = null;

        /// <summary>
        /// Class constructor
        /// </summary>
        public ParameterQueryBase() { }
    }

    /// <summary>
    /// Metadata collection of procedure parameters
    /// </summary>
    internal sealed class ProcedureParametersMetaData : ParameterQueryBase
    {
        private const string system_view_restriction = "RPC_ProcedureColumnsSP1";

        /// <summary>
        /// Class constructor
        /// </summary>
        public ProcedureParametersMetaData() : base() { }
    }

    /// <summary>
    /// Metadata collection of tables
    /// </summary>
    internal sealed class TablesMetaData : MetaDataCollection
    {
        private const string system_view_restriction = "RPC_TablesSP1";

        /// <summary>
        /// This procedure define the collumns that make up the metadata collection
        /// </summary>
        protected override void setupColumns()
        {
            dt.Columns.Add(CollectionName.Catalog, typeof(string));
            dt.Columns.Add(CollectionName.Table, typeof(string));
            dt.Columns.Add(CollectionName.TableType, typeof(string));
        }

        /// <summary>
        /// Version safe data collection routine used to generate collections
        /// </summary>
        /// <param name="row">The current metadata collection row</param>
        /// <param name="criteria">The collection filter</param>
        protected override void processRow(Object[] row, Object[] newRow, CommandHolder criteria)
        {
            int iMasterDbName = rs.GetOrdinal(FieldName.indexMasterdbName);
            int iDictName = rs.GetOrdinal(FieldName.dictName);
            int iTabReference = rs.GetOrdinal(FieldName.tabReference);
            int j = 0;
            // Positional copy that skips dictName and tabReference. Output slots follow source
            // column order, not the order set up in setupColumns.
            for (int i = 0; i < row.Length; i++)
            {
                if (i == iDictName || i == iTabReference)
                {
                    continue;
                }
                else
                {
                    // Table types are normalised: "TABLE" becomes "USER" and "SYSTEM TABLE"
                    // becomes "SYSTEM". Both are exact, case-sensitive matches. Other values and
                    // nulls are copied unchanged.
                    if ((row[i] != null) && (row[i].ToString() == "TABLE"))
                    {
                        newRow[j] = "USER";
                    }
                    else if ((row[i] != null) && (row[i].ToString() == "SYSTEM TABLE"))
                    {
                        newRow[j] = "SYSTEM";
                    }
                    else
                    {
                        newRow[j] = row[i];
                    }
                    j++;
                }
            }
        }

        public TablesMetaData() { }
    }

    /// <summary>
    /// Metadata collection of triggers
    /// </summary>
    internal class TriggersMetaData : MetaDataCollection
    {
        private const string system_view_restriction = "psp_triggers";

        /// <summary>
        /// This subroutine define the collumns that make up the metadata collection
        /// </summary>
        protected override void setupColumns()
        {
            dt.Columns.Add(CollectionName.Catalog, typeof(string));
            dt.Columns.Add(CollectionName.Owner, typeof(string));
            dt.Columns.Add(CollectionName.Table, typeof(string));
        }

        protected override void processRow(Object[] row, Object[] newRow, CommandHolder criteria)
        {
            int iCatalog = rs.GetOrdinal(FieldName.tabCatName);
            int iSchema = rs.GetOrdinal(FieldName.tabSchemaName);
            int iTabName = rs.GetOrdinal(ColumnNames.indexTableName);
            int j = 0;
            // Keeps only the catalog, schema and table-name columns, in their source order. Every
            // other source column is dropped, so newRow needs only three slots.
            for (int i = 0; i < row.Length; i++)
            {
                if (i == iCatalog || i == iSchema || i == iTabName)
                {
                    newRow[j] = row[i];
                    j++;
                }
            }
        }

        public TriggersMetaData() { }
    }
}
