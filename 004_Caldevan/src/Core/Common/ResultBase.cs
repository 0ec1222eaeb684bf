/*
 * Serves one metadata collection by name as a DataTable. GetSchema looks up the collection's row,
 * checks and completes the restrictions, then picks a fill path from the row's
 * PopulationMechanism: a filtered copy of an embedded table (CopyEmbeddedTable), a SQL command
 * built from PopulationString (ExecuteCommand), or BuildCollection. Connection timeouts and
 * provider settings come from the pooled connection's PoolKey.
 */
namespace Core.Common
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;

    /// <summary>
    /// The rest of ResultBase (its first half is 003's DataAccess/Common/MetaDataSchemaLoader.cs,
    /// compiled in): GetSchema and the steps it takes, as in the other stack's
    /// CommonMetaDataFactory.GetSchema.
    /// </summary>
    internal partial class ResultBase
    {
        /// <summary>
        /// Finds the collection, checks the restrictions, puts in the default schema restriction,
        /// then fills the table by the collection's PopulationMechanism: "DataTable" copies the
        /// embedded table, "SQLCommand" runs its PopulationString, anything else goes to
        /// BuildCollection.
        /// </summary>
        internal virtual DataTable GetSchema(string collectionName, string[] restrictions, DbConnection connection, PooledConnection context)
        {
            DataTable result = null;
            try
            {
                DataRow collectionRow = FindCollectionRow(collectionName, context);
                string actualName = collectionRow[collectionNameColumn, DataRowVersion.Current] as string;

                if (restrictions != null)
                {
                    foreach (string restriction in restrictions)
                    {
                        // Only non-null entries are checked for length; any entry longer than
                        // MaxBufferSize rejects the whole request.
                        if (restriction != null && restriction.Length > MaxBufferSize) { throw CommonHelper.NewNotSupportedException(); }
                    }
                }

                // The limit applies to the array length, not to the non-null entries: with
                // NumberOfRestrictions 2, a call with { null, null, null } still throws.
                int restrictionCount = (int)collectionRow[collectionsTable.Columns["NumberOfRestrictions"], DataRowVersion.Current];
                if (restrictions != null && restrictions.Length > restrictionCount)
                {
                    throw CommonHelper.TooManyRestrictions(actualName);
                }

                string defaultSchema = context.PoolKey.DefaultSchemaRestriction;
                // A null or empty default schema leaves the restrictions as the caller passed
                // them.
                if (defaultSchema != null && defaultSchema.Length > 0)
                {
                    restrictions = ApplyDefaultRestriction(actualName, restrictions, context, defaultSchema);
                }

                // Validation runs after the default is applied, so it sees the final restriction
                // array.
                ValidateRequiredRestrictions(actualName, restrictions);

                string mechanism = collectionRow[populationMechanismColumn, DataRowVersion.Current] as string;
                if (mechanism == "DataTable")
                {
                    string[] hidden = null;
                    if (actualName == DbMetaDataCollectionNames.MetaDataCollections)
                    {
                        // The MetaDataCollections table has these two columns removed before it is
                        // returned.
                        hidden = new string[] { "PopulationMechanism", "PopulationString" };
                    }
                    // An embedded table takes no restrictions, so any non-empty array throws here,
                    // even one whose entries are all null.
                    if (restrictions != null && restrictions.Length > 0)
                    {
                        throw CommonHelper.TooManyRestrictions(actualName);
                    }
                    result = CopyEmbeddedTable(actualName, hidden, context);
                    if (actualName == DbMetaDataCollectionNames.DataSourceInformation)
                    {
                        // Only DataSourceInformation is adjusted after copying; the other embedded
                        // tables are returned exactly as filtered.
                        PostProcessTable(result, context);
                    }
                }
                else if (mechanism == "SQLCommand")
                {
                    result = ExecuteCommand(collectionRow, restrictions, connection, context);
                }
                else
                {
                    result = BuildCollection(actualName, restrictions, connection, context);
                }
            }
            catch (DbException exception)
            {
                // Only DbException is translated; any other exception leaves GetSchema unchanged.
                // Error messages use the caller's collectionName, not the looked-up actualName.
                string sqlState = CommonHelper.GetSqlState(exception);
                if (sqlState == "08SO1")
                {
                    // This state is rethrown as it is, keeping the original exception.
                    throw;
                }
                else if (sqlState == "HYT00")
                {
                    // HYT00 is reported as a collection timeout; every other state becomes a query
                    // failure.
                    throw CommonHelper.CollectionTimedOut(collectionName, exception);
                }
                throw CommonHelper.QueryFailed(collectionName, exception);
            }
            return result;
        }

        /// <summary>
        /// Compares the server's version with the row's MinimumVersion/MaximumVersion value (0 when
        /// the column or value is absent). The server version is used as given.
        /// </summary>
        private int CompareVersion(DataRow row, string versionColumnName, PooledConnection connection)
        {
            DataColumn versionColumn = row.Table.Columns[versionColumnName];
            if (versionColumn != null)
            {
                object versionValue = row[versionColumn];
                if (versionValue != null && versionValue != DBNull.Value)
                {
                    // The order is set by an invariant-culture string comparison of the two texts:
                    // a negative result means the server version sorts before the row's value.
                    return StringComparer.InvariantCulture.Compare(connection.ServerVersion, (string)versionValue);
                }
            }
            return 0;
        }

        /// <summary>
        /// A copy of the embedded table without the hidden and version columns, holding the rows
        /// that the server's version supports.
        /// </summary>
        private DataTable CopyEmbeddedTable(string collectionName, string[] hiddenColumns, PooledConnection connection)
        {
            DataTable source = metaData.Tables[collectionName];
            DataTable copy = new DataTable(collectionName);
            copy.Locale = CultureInfo.InvariantCulture;
            // The returned source columns line up by index with the columns added to copy, and the
            // loop below depends on that pairing.
            DataColumn[] sourceColumns = CopyColumns(source, hiddenColumns, copy.Columns);
            foreach (DataRow sourceRow in source.Rows)
            {
                if (IsVersionSupported(source, sourceRow, connection))
                {
                    DataRow row = copy.NewRow();
                    for (int index = 0; index < copy.Columns.Count; index++)
                    {
                        row[copy.Columns[index]] = GetColumnValue(sourceColumns[index], sourceRow, source, connection);
                    }
                    copy.Rows.Add(row);
                    // Each added row is accepted at once, so the caller gets rows in the Unchanged
                    // state.
                    row.AcceptChanges();
                }
            }
            return copy;
        }

        /// <summary>
        /// Runs the collection's PopulationString with {0}..{n-1} set to the restrictions, quoted,
        /// or to their defaults; the table takes the reader's columns.
        /// </summary>
        private DataTable ExecuteCommand(DataRow collectionRow, string[] restrictions, DbConnection connection, PooledConnection context)
        {
            string populationString = collectionRow[collectionsTable.Columns["PopulationString"], DataRowVersion.Current] as string;
            int restrictionCount = (int)collectionRow[collectionsTable.Columns["NumberOfRestrictions"], DataRowVersion.Current];
            string collectionName = collectionRow[collectionNameColumn, DataRowVersion.Current] as string;
            // The array always has NumberOfRestrictions slots, whatever the number of restrictions
            // given.
            string[] values = new string[restrictionCount];
            for (int index = 0; index < values.Length; index++)
            {
                if (restrictions != null && restrictions.Length > index && restrictions[index] != null)
                {
                    // A restriction is quoted and its quotes are doubled: O'Brien becomes
                    // 'O''Brien'.
                    values[index] = "'" + restrictions[index].Replace("'", "''") + "'";
                }
                else
                {
                    // Missing or null slots take the collection's default for that restriction,
                    // numbered from 1. With three restrictions and { "dbo" }, the values are
                    // 'dbo', default 2 and default 3.
                    values[index] = GetRestrictionDefault(collectionName, index + 1, context);
                }
            }

            DbCommand command = connection.CreateCommand();
            command.CommandText = String.Format(null, populationString, values);
            // The timeout comes from the pool's connection options, not from the command's
            // default.
            command.CommandTimeout = context.PoolKey.SchemaCollectionTimeout;

            DataTable result = null;
            IDataReader reader = null;
            try
            {
                reader = command.ExecuteReader();
                result = new DataTable(collectionName);
                result.Locale = CultureInfo.InvariantCulture;
                // The columns are built from the reader's schema table, from each entry's
                // ColumnName and DataType, in reader order.
                foreach (DataRow schemaRow in reader.GetSchemaTable().Rows)
                {
                    result.Columns.Add(schemaRow["ColumnName"] as string, (Type)schemaRow["DataType"]);
                }
                object[] fields = new object[result.Columns.Count];
                while (reader.Read())
                {
                    // The same buffer is reused for every row, because Rows.Add copies the values
                    // into a new row.
                    reader.GetValues(fields);
                    result.Rows.Add(fields);
                }
            }
            finally
            {
                if (reader != null)
                {
                    // Disposing in finally closes the reader even when building the table throws.
                    reader.Dispose();
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Collection names the loader treats apart (no default schema restriction).
    /// </summary>
    internal static class CommonMetaDataCollectionNames
    {
        /// <summary>
        /// These names are kept as static readonly fields, not constants, so they are read at run
        /// time.
        /// </summary>
        internal static readonly string Catalogs = "Catalogs";
        internal static readonly string Schemata = "Schemata";
    }
}
