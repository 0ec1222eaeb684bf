using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Globalization;

namespace MiviTra.Common {
    /// <summary>
    /// Common source used to build the MetaDataFactory class.
    /// </summary>
    internal class CommonMetaDataFactory {
        /// <summary>
        /// Contains the id and date of the last update to the common source.
        /// </summary>
        internal const string footprint = "$Revision:   1.13.1.0  $";

        /// <summary>
        /// The predefined metadata.
        /// </summary>
        private DataSet m_metaDataCollectionsDataSet;

        /// <summary>
        /// The MetaDataCollections table.
        /// </summary>
        private DataTable m_metaDataTable;

        /// <summary>
        /// The MetaDataCollections.CollectionName column.
        /// </summary>
        private DataColumn m_metaDataCollectionNameColumn;

        /// <summary>
        /// The MetaDataCollections.PopulationMechanism column.
        /// </summary>
        private DataColumn m_populationMechanismColumn;

        /// <summary>
        /// The Restrictions table.
        /// </summary>
        protected DataTable m_restrictionsTable;

        /// <summary>
        /// The Restrictions.CollectionName column.
        /// </summary>
        private DataColumn m_restrictionsCollectionNameColumn;

        /// <summary>
        /// The Restrictions.IsRequired column.
        /// </summary>
        private DataColumn m_restrictionsIsRequiredColumn;

        /// <summary>
        /// The Restrictions.RestrictionName column.
        /// </summary>
        private DataColumn m_restrictionsRestrictionNameColumn;

        /// <summary>
        /// The maximum length of a restriction string.
        /// </summary>
        protected int m_maxRestrictionLength = 4096;

        /***************************************************************\
         * 
         * Class Methods
         * 
        \***************************************************************/

        /// <summary>
        /// Construct a MetaDataFactory.
        /// </summary>
        /// <param name="metaDataXmlResourceName">The name of an xml resource 
        /// containing provider information.</param>
        internal CommonMetaDataFactory(string metaDataXmlResourceName) {
            // Every collection served by the DataTable mechanism is a table in this one DataSet,
            // loaded from the embedded XML resource and looked up by the collection's real name.
            m_metaDataCollectionsDataSet = new DataSet(); 

            // Collation results may be sensitive to the untilty culture so 
            // make our our default invariant.
            m_metaDataCollectionsDataSet.Locale = CultureInfo.InvariantCulture;

            // Open the predefined metadata resource. 
            Stream resourceHandle = 
                Assembly.GetExecutingAssembly().GetManifestResourceStream(
                metaDataXmlResourceName);

            // Read the predefined metadata.
            m_metaDataCollectionsDataSet.ReadXml(resourceHandle);

            // cache the table, columns
            m_metaDataTable = 
                m_metaDataCollectionsDataSet.Tables[DbMetaDataCollectionNames.MetaDataCollections];
            m_metaDataCollectionNameColumn = 
                m_metaDataTable.Columns
                [DbMetaDataColumnNames.CollectionName];
            m_populationMechanismColumn = 
                m_metaDataTable.Columns["PopulationMechanism"];

            // cache the restrictions table and columns
            m_restrictionsTable = 
                m_metaDataCollectionsDataSet.Tables[
                DbMetaDataCollectionNames.Restrictions];
            m_restrictionsCollectionNameColumn =
                m_restrictionsTable.Columns[DbMetaDataColumnNames.CollectionName];
            // The resource must define MetaDataCollections and Restrictions tables with these
            // columns. IsRequired may be absent, leaving this field null, and
            // EnsureRequiredRestrictionsSpecified allows for that.
            m_restrictionsIsRequiredColumn = 
                m_restrictionsTable.Columns["IsRequired"];
            m_restrictionsRestrictionNameColumn = 
                m_restrictionsTable.Columns["RestrictionName"];
        }

        /// <summary>
        /// Public method for querying the schema and returning the requested
        /// schema data table.
        /// </summary>
        /// <param name="collectionName">The name of the schema collection to 
        /// query.</param>
        /// <param name="restrictions">The restrictions to apply.</param>
        /// <param name="connection">The connection over which to communicate 
        /// with the server.</param>
        /// <param name="session">The session to use.</param>
        /// <returns>A DataTable representing an instance of the requested 
        /// collection.</returns>
        internal virtual DataTable GetSchema(string collectionName,
            string[] restrictions, DbConnection connection, CommonSession session) {
            // The steps run in a fixed order: resolve the row, check lengths and count, add a
            // default schema, check required restrictions, then populate. The default schema is
            // added after the count check, so it cannot cause TooManyRestrictions. The required
            // check comes after it, so an injected schema can satisfy a required restriction.
            DataTable resultTable = null;
            try {
                DataRow requestedCollectionRow = null;
                string actualCollectionName = null;

                // Find the row that describes the requested collection. The 
                // requested name may be an alias or a case insensitive version 
                // of the real name.
                requestedCollectionRow = GetMetaDataRow(collectionName ,
                    session);

                // save the real collection name
                actualCollectionName = requestedCollectionRow[
                    m_metaDataCollectionNameColumn, DataRowVersion.Current] as string;

                // Verify that each provided restriction is not longer than 
                // supported. Cannot do this check below because some collections
                // take an unbounded number of restrictions sometimes
                if (restrictions != null && restrictions.Length > 0) {
                    // Null entries mean "not restricted" and are skipped. Any other entry longer
                    // than m_maxRestrictionLength is rejected; the limit is 4096 unless a derived
                    // class changes it.
                    for (int ii = 0; ii < restrictions.Length; ii++) {
                        if (restrictions[ii] != null && restrictions[ii].Length > 
                            m_maxRestrictionLength) {
                            throw CEM.NotSupported();
                        }
                    }
                }

                // Verify the provided restriction list is not too big.
                DataColumn numberOfRestrictionsColumn = 
                    m_metaDataTable.Columns["NumberOfRestrictions"];
                int restrictionCount = (int)requestedCollectionRow[
                    numberOfRestrictionsColumn, DataRowVersion.Current];
                // A null array, or one shorter than NumberOfRestrictions, is accepted, and
                // ExecuteCommand fills in defaults for the missing entries. For a collection with
                // 3 restrictions, {"a"} passes and a 4-entry array throws.
                if (restrictions != null && restrictions.Length > restrictionCount) {
                    throw CEM.TooManyRestrictions(actualCollectionName);
                }

                // Provide defaults as approriate.
                if (session.Options.DefaultSchemaRestriction != null && 
                    session.Options.DefaultSchemaRestriction.Length > 0) {
                    // An explicit DefaultSchemaRestriction takes precedence over UseCurrentSchema.
                    // Either way the schema only fills an empty slot and never replaces one the
                    // caller supplied.
                    restrictions = AdjustRestrictionsToUseSpecificSchema(actualCollectionName, 
                        restrictions, session, session.Options.DefaultSchemaRestriction);
                } else if (session.Options.UseCurrentSchema) {
                    restrictions = AdjustRestrictionsToUseSpecificSchema(actualCollectionName, 
                        restrictions, session, session.GetDefaultSchema());
                }

                EnsureRequiredRestrictionsSpecified(actualCollectionName, restrictions);

                // Build results for collection based on the collection's 
                // population mechanism.
                string populationMechanism = requestedCollectionRow[
                    m_populationMechanismColumn, DataRowVersion.Current] as string;
                // Mechanism names are matched exactly. Any value other than DataTable or
                // SQLCommand goes to PrepareCollection, which throws unless a derived class
                // overrides it.
                if (populationMechanism == "DataTable") {
                    string[] hiddenColumnNames;
                    if (actualCollectionName == 
                        DbMetaDataCollectionNames.MetaDataCollections) {
                        // hide the query columns from the user because they are
                        // not part of the DbMetaDataCollection contract.
                        hiddenColumnNames = new String[] { 
                            "PopulationMechanism", 
                            "PopulationString" };
                    }
                    else {
                        hiddenColumnNames = null;
                    }
                    // Embedded tables cannot be filtered, so a non-empty array is rejected even
                    // when every entry is null.
                    if (restrictions != null && restrictions.Length > 0) {
                        throw CEM.TooManyRestrictions(actualCollectionName);
                    }
                    resultTable = CloneAndFilterEmbeddedTable(actualCollectionName, 
                        hiddenColumnNames, session);
                    if (actualCollectionName == 
                        DbMetaDataCollectionNames.DataSourceInformation) {
                        // The product version columns must reflect the connected server rather
                        // than the resource, so they are overwritten on the clone after copying.
                        FixUpDataSourceInformation(resultTable, session);
                    }
                }
                else if (populationMechanism == "SQLCommand") {
                    resultTable = ExecuteCommand(requestedCollectionRow, 
                        restrictions, connection, session);
                }
                else {
                    resultTable = PrepareCollection(actualCollectionName, restrictions,
                        connection, session);
                }
            }
            catch (DbException exception) {
                // SQL state 08SO1 propagates unchanged and HYT00 becomes a collection timeout.
                // Every other DbException is wrapped using the name the caller passed, not the
                // resolved name. Exceptions that are not DbException pass through unwrapped.
                string sqlState = CEM.GetSQLState(exception);
                if (sqlState == "08SO1") {
                    throw;
                }
                else if (sqlState == "HYT00") {
                    throw CEM.CollectionTimedOut(collectionName, exception);
                }
                throw CEM.QueryFailed(collectionName, exception);
            }
            
            return resultTable;
        }

        /// <summary>
        /// Locates the metadata row that describes the specified collection 
        /// name.
        /// </summary>
        /// <param name="collectionName">The requested collection name.</param>
        /// <param name="session">The session to use.</param>
        /// <returns>A DataRow representing the metadata.</returns>
        internal DataRow GetMetaDataRow(string collectionName, CommonSession session) {
            // Names match case-insensitively in the current culture. The resource may hold several
            // rows with one name for different version ranges, and the first row the server
            // supports wins. schemaFound separates "defined, but not for this server" from
            // "unknown".
            bool schemaFound = false;

            // Loop over the metadata table, ignoring collections that are not
            // supported by the current server version.
            foreach (DataRow schemaRow in m_metaDataTable.Rows) {

                string currentCollectionName = schemaRow[m_metaDataCollectionNameColumn, DataRowVersion.Current] as string;
                if (StringComparer.CurrentCultureIgnoreCase.
                    Equals(currentCollectionName, collectionName)) {
                    schemaFound = true;
                    if (IsRowSupportedByCurrentVersion(m_metaDataTable, schemaRow, session)) {
                        return schemaRow;
                    }
                }
            }

            if (schemaFound) {
                CEM.UnsupportedVersion(collectionName);
            }
            throw CEM.UndefinedCollection(collectionName);
        }

        /// <summary>
        /// Ensures the specified collection has all required restrictions
        /// specified in the restriction array.
        /// </summary>
        /// <param name="collectionName">The name of the collection to 
        /// check.</param>
        /// <param name="restrictions">The restrictions to verify.</param>
        internal void EnsureRequiredRestrictionsSpecified(string collectionName,
            string[] restrictions) {

            // currentIndex counts only this collection's rows. A collection's Restrictions rows
            // must therefore appear in restriction order, because that order maps them to
            // positions in the caller's array.
            int currentIndex = 0;
            foreach (DataRow schemaRow in m_restrictionsTable.Rows) {
                string currentCollectionName = schemaRow[
                    m_restrictionsCollectionNameColumn, DataRowVersion.Current] 
                        as string;
                if (StringComparer.InvariantCulture.Equals(currentCollectionName, 
                    collectionName)) {

                    // look for the required column
                    bool required = false;
                    if (m_restrictionsIsRequiredColumn != null) {
                        object raw = schemaRow[m_restrictionsIsRequiredColumn, 
                            DataRowVersion.Current];
                        // A missing IsRequired column or a DBNull value means the restriction is
                        // optional.
                        if (raw != DBNull.Value) {
                            required = (bool)raw;
                        }
                    }

                    // A required restriction is met only by a non-null entry at its own position.
                    // A short array or a null entry throws, naming that restriction.
                    if (required) {
                        // do not throw if at least one supplied non null 
                        // restriction exists.
                        if (restrictions == null || currentIndex >= 
                            restrictions.Length || 
                            restrictions[currentIndex] == null) {

                            // throw if the restriction is not defined yet
                            string restrictionName = schemaRow[
                                m_restrictionsRestrictionNameColumn, 
                                DataRowVersion.Current] as string;
                            
                            throw CEM.RequiredRestrictionNotSpecified(restrictionName);
                        }
                    }
                    currentIndex++;
                }
            }
        }

        /// <summary>
        /// Find the zero based index of the schema restriction
        /// </summary>
        /// <param name="collectionName">Requested collection</param>
        protected virtual int GetSchemaRestictionIndex(string collectionName) {
            // Returns the array position of the schema restriction, or -1 for collections that
            // take no schema. The default of 0 assumes schema is the first restriction; derived
            // classes override this for collections where it sits elsewhere.
            if (collectionName == DbMetaDataCollectionNames.DataSourceInformation ||
                collectionName == DbMetaDataCollectionNames.DataTypes ||
                collectionName == DbMetaDataCollectionNames.MetaDataCollections ||
                collectionName == DbMetaDataCollectionNames.ReservedWords ||
                collectionName == DbMetaDataCollectionNames.Restrictions || 
                collectionName == CommonMetaDataCollectionNames.Catalogs) {
                    return -1; // these don't have schemas specified
            }
            // default
            return 0;
        }
        
        /// <summary>
        /// Prepares the requested collection.
        /// </summary>
        /// <param name="collectionName">The requested collection name.</param>
        /// <param name="restrictions">The provided restrictions.</param>
        /// <param name="connection">The connection on which to execute.</param>
        /// <param name="session">The session to use.</param>
        /// <returns>A data table representing the requested collection.</returns>
        protected virtual DataTable PrepareCollection(string collectionName,
            string[] restrictions, DbConnection connection, CommonSession session) {
            // Fallback for population mechanisms other than DataTable and SQLCommand. The base
            // always throws, so derived factories must override it for any such collection.
            throw CEM.NotSupported();
        }

        /// <summary>
        /// Clones the supplied metadata table.
        /// </summary>
        /// <param name="collectionName">The name of the collection to 
        /// clone.</param>
        /// <returns>A clone of the embedded predefined metadata table.</returns>
        protected DataTable CloneAndFilterEmbeddedTable(string collectionName,
            string[] hiddenColumnNames, CommonSession session) {

            // Expects the resolved collection name from GetMetaDataRow, since the embedded table
            // carries that name.
            DataTable sourceTable = 
                m_metaDataCollectionsDataSet.Tables[collectionName];

            // Only column names and types are carried over. Constraints, defaults and expressions
            // from the source table are not.
            DataTable cloneTable = new DataTable(collectionName);

            // Collation results may be sensitive to the untilty culture so 
            // make our our default invariant.
            cloneTable.Locale = CultureInfo.InvariantCulture;

            DataColumnCollection cloneColumns = cloneTable.Columns;

            // Generally ADO.net exposes hidden coloumns to the user so we
            // must filter them out.
            bool removeVSCollections = false;
            // With ShowVSCollections off, rows whose CollectionName starts with "VS." are dropped,
            // but only from the MetaDataCollections and Restrictions listings.
            if (! session.Options.ShowVSCollections) {
                if (collectionName == DbMetaDataCollectionNames.MetaDataCollections ||
                    collectionName == DbMetaDataCollectionNames.Restrictions) {
                    removeVSCollections = true;
                }
            }

            // sourceColumns[i] feeds clone column i. Both are built in the same pass, so they stay
            // aligned.
            DataColumn[] sourceColumns = CloneColumnsAndRemoveHidden(sourceTable,
                hiddenColumnNames, cloneColumns);

            foreach (DataRow sourceRow in sourceTable.Rows) {
                // Rows outside the server's version range are skipped, so a listing matches what
                // GetMetaDataRow will accept.
                if (IsRowSupportedByCurrentVersion(sourceTable, sourceRow, session)) {
                    if (removeVSCollections) {
                        string name = 
                            (string)sourceRow[DbMetaDataColumnNames.CollectionName];
                        if (name.StartsWith("VS.")) {
                            continue;
                        }
                    }
                    DataRow cloneRow = cloneTable.NewRow();
                    for (int ii = 0; ii < cloneColumns.Count; ii++) {
                        cloneRow[cloneColumns[ii]] = 
                            GetSchemaColumnValue(sourceColumns[ii], sourceRow,
                            sourceTable, session);
                    }
                    cloneTable.Rows.Add(cloneRow);
                    // Each row is left Unchanged, so the caller receives a table with no pending
                    // edits.
                    cloneRow.AcceptChanges();
                }
            }
            return cloneTable;
        }

        /// <summary>
        /// Get the schema column value.
        /// </summary>
        protected virtual object GetSchemaColumnValue(DataColumn schemaColumn, 
                                  DataRow schemaRow, DataTable schemaTable,
                                  CommonSession session) {

            // Hook that lets derived classes rewrite a value per row; the base returns the stored
            // value.
            return schemaRow[schemaColumn, DataRowVersion.Current];
        }

        /// <summary>
        /// Cleans up the meta data factory.
        /// </summary>
        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Cleans up the meta data factory.
        /// </summary>
        /// <param name="disposing">If false, handles already cleaned up 
        /// association properly.</param>
        protected virtual void Dispose(bool disposing) {
            // Only managed objects are held, so nothing is done when disposing is false.
            if (disposing) {
                m_metaDataTable.Dispose();
                m_metaDataCollectionNameColumn.Dispose();
                m_populationMechanismColumn.Dispose();
                m_metaDataCollectionsDataSet.Dispose();
            }
        }

        /// <summary>
        /// Builds and executes a provderspecific population command.
        /// </summary>
        /// <param name="requestedCollectionRow">The computed requested 
        /// collection row.</param>
        /// <param name="restrictions">The restrictions to use in population.</param>
        /// <param name="connection">The connection to use in population.</param>
        /// <param name="session">The session to use in population.</param>
        /// <returns>A SchemaTable representing the specifiec schema 
        /// collection.</returns>
        private DataTable ExecuteCommand(DataRow requestedCollectionRow, 
            string[] restrictions, DbConnection connection, CommonSession session) {

            // PopulationString is a composite format string whose {0}..{n-1} receive the
            // restriction values. Restriction numbers in the resource are 1-based and array
            // positions are 0-based. Example: with NumberOfRestrictions 2 and caller input {null,
            // "o'b"}, {0} gets the default for restriction 1 and {1} gets 'o''b'.
            DataColumn populationStringColumn = 
                m_metaDataTable.Columns["PopulationString"];
            DataColumn numberOfRestrictionsColumn = 
                m_metaDataTable.Columns["NumberOfRestrictions"];
            IDbCommand command = connection.CreateCommand();            
            
            // Get the base population string.
            string populationString = requestedCollectionRow[populationStringColumn,
                DataRowVersion.Current] as string;

            // Get the number of possible restrictions.
            int numberOfRestrictions = (int)requestedCollectionRow[
                numberOfRestrictionsColumn, DataRowVersion.Current];

            // Get the restriction values to pass.
            string[] restrictionValues = new string[numberOfRestrictions];
            string collectionName = 
                requestedCollectionRow[m_metaDataCollectionNameColumn, 
                DataRowVersion.Current] as string;
            for (int ii = 0; ii < restrictionValues.Length; ii++) {
                if (restrictions != null && restrictions.Length > ii && 
                    restrictions[ii] != null) {
                    // Escape single quotes by doubling them.
                    restrictionValues[ii] = "'" + 
                        restrictions[ii].Replace("'", "''") + "'";
                }
                else {
                    // The default text goes into the command verbatim, without the quoting applied
                    // to caller values.
                    restrictionValues[ii] = 
                        GetRestrictionDefault(collectionName, ii + 1, session);
                }
            }

            // Format the command with schema values.
            command.CommandText = String.Format(null, populationString, 
                restrictionValues);

            // Set the collection timeout.
            command.CommandTimeout = session.Options.SchemaCollectionTimeout;

            // Read the query results into a DataTable.
            DataTable result = null;
            IDataReader reader = null;
            try {
                // The result's columns and types come from the reader's schema, not from the
                // resource, so the result takes the query's shape.
                reader = command.ExecuteReader();

                // create the DataTable
                result = new DataTable(collectionName);
                result.Locale = CultureInfo.InvariantCulture;

                // create the Columns.(Name;DataType)
                DataTable schemaTable = reader.GetSchemaTable();
                foreach (DataRow schemaRow in schemaTable.Rows) {
                    result.Columns.Add(schemaRow["ColumnName"] as string, 
                        (Type)schemaRow["DataType"]);
                }

                // create the Records
                object[] fields = new object[result.Columns.Count];
                while (reader.Read()) {
                    reader.GetValues(fields);
                    // Rows.Add copies the values out of fields, so one buffer can be reused for
                    // every row.
                    result.Rows.Add(fields);
                }
            }
            finally {
                // The reader is disposed even when executing or reading throws.
                if (reader != null) {
                    reader.Dispose();
                    reader = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Clone the source table columns, return an array of the columns that are not hidden.
        /// </summary>
        private DataColumn[] CloneColumnsAndRemoveHidden(DataTable sourceTable,
            string[] hiddenColumnNames, DataColumnCollection destinationColumns) {
            
            // The first pass counts exposed columns so the array can be sized exactly before the
            // second pass fills it.
            int columnCount = 0; // count of exposed columns to calloc the array with
            foreach (DataColumn sourceColumn in sourceTable.Columns) {
                if (!IsHiddenColumn(sourceColumn, hiddenColumnNames)) {
                    ++columnCount;
                }
            }
            
            // create columns in destination along side the source column that maps to that destination
            DataColumn[] sourceColumns = new DataColumn[columnCount];
            int index = 0;
            foreach (DataColumn sourceColumn in sourceTable.Columns) {
                if (!IsHiddenColumn(sourceColumn, hiddenColumnNames)) {
                    DataColumn destinationColumn = new DataColumn(sourceColumn.ColumnName,
                        sourceColumn.DataType);
                    destinationColumns.Add(destinationColumn);
                    sourceColumns[index] = sourceColumn;
                    index++;
                }
            }
            return sourceColumns;
        }

        /// <summary>
        /// Fixup the DS_VER and DS_VER_NORM, any hidden columns are removed elsewhere.
        /// </summary>
        protected virtual void FixUpDataSourceInformation(DataTable dataSourceInfoTable, CommonSession session) {
            // expected 1 row
            DataRow row = dataSourceInfoTable.Rows[0];
            // Assumes the embedded DataSourceInformation table has a row; Rows[0] throws if it is
            // empty.
            row[dataSourceInfoTable.Columns[
                DbMetaDataColumnNames.DataSourceProductVersion]] = 
                session.ServerVersion;
            row[dataSourceInfoTable.Columns[
                DbMetaDataColumnNames.DataSourceProductVersionNormalized]] = 
                session.ServerVersionNormalized;
            row.AcceptChanges();
        }

        /// <summary>
        /// Get the restriction default from the meta data collection restrictions table.
        /// </summary>
        /// <param name="neededCollectionName">The collection we are restricting.</param>
        /// <param name="neededRestrictionNumber">The restriction number to write.</param>
        private string GetRestrictionDefault(string neededCollectionName, 
            int neededRestrictionNumber, CommonSession session) {

            // Matches the collection name exactly and the 1-based restriction number among rows
            // the server supports; the first match wins. If no row matches,
            // MissingRestrictionDefault is thrown.
            string restrictionDefault = null;
            DataTable restrictionsTable =
                m_metaDataCollectionsDataSet.Tables[
                DbMetaDataCollectionNames.Restrictions];
            DataColumn restrictionCollectionNameColumn = 
                restrictionsTable.Columns[
                // same name for MetaDataCollections and Restrictions
                DbMetaDataColumnNames.CollectionName]; 
            DataColumn restrictionDefaultColumn = 
                restrictionsTable.Columns[
                "RestrictionDefault"]; 
            DataColumn restrictionNumberColumn = 
                restrictionsTable.Columns[
                "RestrictionNumber"];
            foreach (DataRow existingRestriction in 
                restrictionsTable.Rows) {
                if ((string)existingRestriction[restrictionCollectionNameColumn] == 
                    neededCollectionName &&
                    (int)existingRestriction[restrictionNumberColumn] == 
                    neededRestrictionNumber &&
                    IsRowSupportedByCurrentVersion(restrictionsTable, 
                    existingRestriction, session)) {

                    restrictionDefault = (string)existingRestriction[
                        restrictionDefaultColumn];
                    break;
                }
            }

            if (restrictionDefault == null) {
                throw CEM.MissingRestrictionDefault();
            }
            return restrictionDefault;
        }

        /// <summary>
        /// Check to see if the column is hidden, used to filter columns
        /// when copying table data (ignoring output column order).
        /// </summary>
        private bool IsHiddenColumn(DataColumn sourceColumn,
            string[] hiddenColumnNames) {
            
            string columnName = sourceColumn.ColumnName;
            // The version bounds are internal gates, so they are always hidden and callers need
            // not list them.
            if (columnName == "MinimumVersion" ||
                columnName == "MaximumVersion") {
                return true;
            }
            if (hiddenColumnNames != null) {
                foreach(string hiddenColumnName in hiddenColumnNames) {
                    if (hiddenColumnName == columnName) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A row is supported when MinimumVersion &lt;= server normalized version &lt;=
        /// MaximumVersion, with both bounds inclusive. A missing column or null value means that
        /// side is unbounded. Comparison is by string in the invariant culture, so versions must be
        /// fixed width: "09.00" sorts before "10.00", but "9.0" sorts after "10.0".
        /// </summary>
        protected virtual bool IsRowSupportedByCurrentVersion(DataTable schemaTable,
            DataRow requestedCollectionRow, CommonSession session) {
            if (CompareVersionColumn(requestedCollectionRow, 
                "MinimumVersion", session) < 0) {
                return false;
            }
            if (CompareVersionColumn(requestedCollectionRow,
                "MaximumVersion", session) > 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks a version column. If the column is not provided or empty, 
        /// returns 0. If the column is provided, returns the culture invariant
        /// comparison of the server's normalized version and the supplied
        /// string.
        /// </summary>
        private int CompareVersionColumn(DataRow requestedCollectionRow,
            string versionColumnName, CommonSession session) {

            DataColumn versionColumn = 
                requestedCollectionRow.Table.Columns[versionColumnName];
            if (versionColumn != null) {
                object versionValue = requestedCollectionRow[versionColumn];
                if ((versionValue != null) && (versionValue != DBNull.Value)) {
                    return StringComparer.InvariantCulture.Compare(
                        session.ServerVersionNormalized, (string)versionValue);
                }
            }
            return 0;
        }

        /// <summary>
        /// Alter the provided restrictions to use a specific schema. Used by 
        /// the common layer but could be called by derived classes.
        /// </summary>
        /// <returns>the modified restrictions</returns>
        private string[] AdjustRestrictionsToUseSpecificSchema(string collectionName, 
            string[] restrictions, CommonSession session, string schema) {

            // Metadata request for metadata ignores scheme restrictions.
            if (collectionName == CommonMetaDataCollectionNames.Schemata) {
                // Schemata itself is never narrowed to a default schema.
                return restrictions;
            }

            // Search for supported schema restriction
            int schemaIndex = GetSchemaRestictionIndex(collectionName);
            if (schemaIndex == -1) {
                return restrictions; // collection does not support adjustments
            }

            // Create new restriction array if null is provided
            if (restrictions == null) {
                // A null array is treated as empty so the copy below needs no special case.
                restrictions = new string[0];
            }

            // Is a default defined=?
            if (schemaIndex < restrictions.Length && 
                restrictions[schemaIndex] != null) {
                // An explicit schema from the caller always wins.
                return restrictions; // A restriction is already defined for this
            }

            // Calc new restriction array length
            int length = Math.Max(schemaIndex + 1, restrictions.Length);

            // Copy from original array and stuff in the default value
            string[] replace = new string[length];
            // The array grows to at least schemaIndex + 1; other entries are copied and any gaps
            // stay null. Example: index 0 with {null, "T"} gives {schema, "T"}, and index 1 with a
            // null array gives {null, schema}.
            for (int ii = 0; ii < replace.Length; ii++) {
                if (ii == schemaIndex) {
                    replace[ii] = schema;
                }
                else if (ii < restrictions.Length) {
                    replace[ii] = restrictions[ii];
                }
            }
            return replace;
        }
    }
}
