/*
 * Maps a requested metadata collection name to the matching Psql collection class, fills that
 * collection from the connection and returns its schema table, and throws for names it does not
 * know. The constructor passes the base CommonMetaDataFactory the name of an XML resource, and the
 * base calls the two overrides here. Each collection object lives for one call only: it is
 * created, initialized with the restrictions, connection and session, read once, and disposed even
 * if initialization or reading throws. FixUpDataSourceInformation replaces values in the first row
 * of the data source information table with the session's server version and host.
 */
using System.Data;
using System.Data.Common;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// A factory to create PsqlMetaDataCollections to populate a DbMetaDataCollectionNames
	/// </summary>
	internal class PsqlMetaDataFactory : MiviTra.Common.CommonMetaDataFactory
	{
		internal const string footprint = "$Revision:   1.3.1.0  $";

		/// <summary>
		/// The metadata factory constructor
		/// </summary>
		internal PsqlMetaDataFactory()
            : base("Caldevan.Data.SqlClient.CaldevanMetaData.xml")
		{}

        /// <summary>
        /// Return a metadata collection created from the input collectionName
        /// </summary>
        protected override DataTable PrepareCollection(string collectionName, string[] restrictions, DbConnection connection, MiviTra.Common.CommonSession session)
        {
            // Every branch of the chain below either assigns this or throws, so it is set before
            // the try block uses it.
            PsqlMetaDataCollection collection;

            // Names are compared with string ==, which is an ordinal, case-sensitive match, so a
            // differently cased name falls through to the throw. Branches are tested in order and
            // the first match wins.
            if (collectionName == PsqlMetaDataCollectionNames.Columns)
            {
                collection = new PsqlColumnsCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.Catalogs)
            {
                collection = new PsqlCatalogsCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.ForeignKeys)
            {
                collection = new PsqlForeignKeysCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.Indexes)
            {
                collection = new PsqlIndexesCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.PrimaryKeys)
            {
                collection = new PsqlPrimaryKeysCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.ProcedureParameters)
            {
                collection = new PsqlProcedureParametersCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.Procedures)
            {
                collection = new PsqlProceduresCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.TablePriviledges)
            {
                collection = new PsqlTablePriviledgesCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.Tables)
            {
                collection = new PsqlTablesCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.Views)
            {
                collection = new PsqlViewsCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.VS_Columns)
            {
                collection = new PsqlVSColumnsCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.VS_ForeignKeyColumns)
            {
                collection = new PsqlVSForeignKeyColumnsCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.VS_ForeignKeys)
            {
                collection = new PsqlVSForeignKeysCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.VS_IndexColumns)
            {
                collection = new PsqlVSIndexColumnsCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.VS_Indexes)
            {
                collection = new PsqlVSIndexesCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.VS_Parameters)
            {
                collection = new PsqlVSParametersCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.VS_Procedures)
            {
                collection = new PsqlVSProceduresCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.VS_Tables)
            {
                collection = new PsqlVSTablesCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.VS_Triggers)
            {
                collection = new PsqlVSTriggersCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.VS_UniqueKeys)
            {
                collection = new PsqlVSUniqueKeysCollection();
            }
            else if (collectionName == PsqlMetaDataCollectionNames.VS_Views)
            {
                collection = new PsqlVSViewsCollection();
            }
            else
            {
                // Any unmatched name, including null, ends here before a collection is created, so
                // nothing needs disposing.
                throw MiviTra.Common.CEM.UndefinedCollection(collectionName);
            }

            DataTable dt = null;
            try
            {
                // Prepare the data table, then get it for consumptions
                collection.Initialize(collectionName, restrictions, connection, session);
                // Initialize must run first, because it receives the restrictions, connection and
                // session that GetSchemaTable's table depends on.
                dt = collection.GetSchemaTable();
            }
            finally
            {
                // Runs on both success and failure. The table returned below is used after its
                // collection has been disposed.
                collection.Dispose();
            }
            return dt;
        }

        /// <summary>
        /// Called with the data source information table. It requires at least one row, columns for
        /// product version, normalized version and Host, and a session that is a PsqlSession.
        /// </summary>
        protected override void FixUpDataSourceInformation(DataTable dataSourceInfoTable, MiviTra.Common.CommonSession commonSession)
        {
            // The as cast gives null for any other session type, so the caller must pass a
            // PsqlSession.
            PsqlSession session = commonSession as PsqlSession;

            DataRow dr = dataSourceInfoTable.Rows[0];
            dr[dataSourceInfoTable.Columns[DbMetaDataColumnNames.DataSourceProductVersion]] = session.ServerVersion;
            dr[dataSourceInfoTable.Columns[DbMetaDataColumnNames.DataSourceProductVersionNormalized]] = session.ServerVersionNormalized;
            dr[dataSourceInfoTable.Columns["Host"]] = session.Host;
            // AcceptChanges marks the row Unchanged, so the overwritten values become the row's
            // original values rather than pending edits.
            dr.AcceptChanges();
        }
    }
}
