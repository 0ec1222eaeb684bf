/*
 * Loads an XML resource embedded in the assembly into a DataSet of metadata collections and their
 * restrictions, then answers lookups against it: which collection row fits a connection's version,
 * whether required restrictions were supplied, and what default fills an empty restriction slot.
 * The constructor caches both tables and their key columns in fields that the other methods read.
 * Version checks go through the virtual IsVersionSupported, and restriction positions and column
 * values go through other virtual hooks, so derived classes can adjust each.
 */
namespace Core.Common
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.IO;
    using System.Reflection;

    internal partial class ResultBase
    {
        internal const string SourceRevision = "$Revision$";
        private DataSet metaData;
        private DataTable collectionsTable;
        private DataColumn collectionNameColumn;
        private DataColumn populationMechanismColumn;
        protected DataTable RestrictionsTable;
        private DataColumn restrictionCollectionColumn;
        private DataColumn isRequiredColumn;
        private DataColumn restrictionNameColumn;
        /// <summary>
        /// Protected and writable, so derived classes can change the 4096 default.
        /// </summary>
        protected int MaxBufferSize = 0x1000;

        /// <summary>
        /// resourceName must name a manifest resource of this assembly whose XML yields
        /// MetaDataCollections and Restrictions tables; a column name that isn't found leaves its
        /// field null, and only isRequiredColumn is checked for null later.
        /// </summary>
        internal ResultBase(string resourceName)
        {
            metaData = new DataSet();
            metaData.Locale = CultureInfo.InvariantCulture;
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            metaData.ReadXml(stream);
            collectionsTable = metaData.Tables[DbMetaDataCollectionNames.MetaDataCollections];
            collectionNameColumn = collectionsTable.Columns[DbMetaDataColumnNames.CollectionName];
            populationMechanismColumn = collectionsTable.Columns["PopulationMechanism"];
            RestrictionsTable = metaData.Tables[DbMetaDataCollectionNames.Restrictions];
            restrictionCollectionColumn = RestrictionsTable.Columns[DbMetaDataColumnNames.CollectionName];
            isRequiredColumn = RestrictionsTable.Columns["IsRequired"];
            restrictionNameColumn = RestrictionsTable.Columns["RestrictionName"];
        }

        /// <summary>
        /// Matches names case-insensitively in the current culture and returns the first matching
        /// row whose version range fits the connection. If a name matched but no row fits,
        /// CommonHelper.UnsupportedVersion is called before the undefined-collection exception is
        /// thrown; with no match at all, only that exception is thrown.
        /// </summary>
        internal DataRow FindCollectionRow(string collectionName, PooledConnection connection)
        {
            bool found = false;
            foreach (DataRow row in collectionsTable.Rows)
            {
                string name = row[collectionNameColumn, DataRowVersion.Current] as string;
                if (StringComparer.CurrentCultureIgnoreCase.Equals(name, collectionName))
                {
                    found = true;
                    if (IsVersionSupported(collectionsTable, row, connection)) { return row; }
                }
            }
            if (found) { CommonHelper.UnsupportedVersion(collectionName); }
            throw CommonHelper.UndefinedCollection(collectionName);
        }

        /// <summary>
        /// Pairs a collection's restriction rows, in table order, with restrictions by index, and
        /// position advances for every such row, required or not. Names match case-sensitively
        /// here, unlike in FindCollectionRow. Example: rows A (optional) and B (required) with
        /// {"x"} give B position 1, past the end, so the exception names B; {"x", null} fails the
        /// same way.
        /// </summary>
        internal void ValidateRequiredRestrictions(string collectionName, string[] restrictions)
        {
            int position = 0;
            foreach (DataRow row in RestrictionsTable.Rows)
            {
                string name = row[restrictionCollectionColumn, DataRowVersion.Current] as string;
                if (StringComparer.InvariantCulture.Equals(name, collectionName))
                {
                    bool required = false;
                    if (isRequiredColumn != null)
                    {
                        Object value = row[isRequiredColumn, DataRowVersion.Current];
                        if (value != DBNull.Value) { required = (bool)value; }
                    }
                    if (required)
                    {
                        if (restrictions == null || !(position < restrictions.Length) || restrictions[position] == null)
                        {
                            string restrictionName = row[restrictionNameColumn, DataRowVersion.Current] as string;
                            throw CommonHelper.RequiredRestrictionNotSpecified(restrictionName);
                        }
                    }
                    position++;
                }
            }
        }

        /// <summary>
        /// Returns -1 for the six listed collections, which ApplyDefaultRestriction then leaves
        /// untouched, and 0 for any other name, meaning the default goes in the first slot;
        /// comparison is ordinal and case-sensitive.
        /// </summary>
        protected virtual int GetRestrictionPosition(string collectionName)
        {
            if (   collectionName == DbMetaDataCollectionNames.DataSourceInformation
                || collectionName == DbMetaDataCollectionNames.DataTypes
                || collectionName == DbMetaDataCollectionNames.MetaDataCollections
                || collectionName == DbMetaDataCollectionNames.ReservedWords
                || collectionName == DbMetaDataCollectionNames.Restrictions
                || collectionName == CommonMetaDataCollectionNames.Catalogs)
            { return -1; }
            return 0;
        }

        protected virtual DataTable BuildCollection(string collectionName, string[] restrictions, DbConnection connection, PooledConnection context) { throw CommonHelper.NewNotSupportedException(); }

        protected virtual Object GetColumnValue(System.Data.DataColumn column, System.Data.DataRow row, System.Data.DataTable table, PooledConnection connection) { return row[column, DataRowVersion.Current]; }

        public void Dispose()
        {
            Release(true);
        }

        /// <summary>
        /// Disposes the DataSet, the collections table and two of its columns; RestrictionsTable
        /// and the other cached columns are not disposed individually.
        /// </summary>
        protected virtual void Release(bool disposing)
        {
            if (disposing)
            {
                collectionsTable.Dispose();
                collectionNameColumn.Dispose();
                populationMechanismColumn.Dispose();
                metaData.Dispose();
            }
        }

        /// <summary>
        /// Works in two passes: the first counts the kept columns to size the array, and the second
        /// adds a same-name, same-type column to target for each. The array holds the source
        /// columns, so entry i matches the i-th column added to target.
        /// </summary>
        private DataColumn[] CopyColumns(DataTable source, string[] excluded, DataColumnCollection target)
        {
            int count = 0;
            foreach (DataColumn column in source.Columns) { if (!IsExcludedColumn(column, excluded)) { count++; } }

            DataColumn[] copied = new DataColumn[count];
            int index = 0;
            foreach (DataColumn column in source.Columns)
            {
                if (!IsExcludedColumn(column, excluded))
                {
                    DataColumn newColumn = new DataColumn(column.ColumnName, column.DataType);
                    target.Add(newColumn);
                    copied[index] = column;
                    index++;
                }
            }
            return copied;
        }

        protected virtual void PostProcessTable(DataTable table, PooledConnection connection) { }

        /// <summary>
        /// Returns RestrictionDefault from the first row whose CollectionName (ordinal,
        /// case-sensitive) and RestrictionNumber both match and whose version the connection
        /// supports; when no row fits, it throws the missing-default exception.
        /// </summary>
        private string GetRestrictionDefault(string collectionName, int restrictionNumber, PooledConnection connection)
        {
            string result = null;
            DataTable restrictions = metaData.Tables[DbMetaDataCollectionNames.Restrictions];
            DataColumn nameColumn = restrictions.Columns["CollectionName"];
            DataColumn defaultColumn = restrictions.Columns["RestrictionDefault"];
            DataColumn numberColumn = restrictions.Columns["RestrictionNumber"];
            foreach (DataRow row in restrictions.Rows)
            {
                if ((string)row[nameColumn] == collectionName && (int)row[numberColumn] == restrictionNumber && IsVersionSupported(restrictions, row, connection)) { result = (string)row[defaultColumn]; break; }
            }
            if (result == null) { throw CommonHelper.MissingRestrictionDefault(); }
            return result;
        }

        /// <summary>
        /// The version-range columns are always excluded; any other names match exactly and
        /// case-sensitively, and a null list excludes nothing more.
        /// </summary>
        private bool IsExcludedColumn(DataColumn column, string[] excluded)
        {
            string name = column.ColumnName;
            if (name == "MinimumVersion" || name == "MaximumVersion") { return true; }
            if (excluded != null)
            {
                foreach (string excludedName in excluded) { if (excludedName == name) { return true; } }
            }
            return false;
        }

        /// <summary>
        /// A row is rejected when CompareVersion is negative for the minimum or positive for the maximum.
        /// </summary>
        protected virtual bool IsVersionSupported(DataTable table, DataRow row, PooledConnection connection)
        {
            if (CompareVersion(row, "MinimumVersion", connection) < 0) { return false; }
            if (CompareVersion(row, "MaximumVersion", connection) > 0) { return false; }
            return true;
        }

        /// <summary>
        /// Puts defaultValue in the slot from GetRestrictionPosition unless the collection is
        /// Schemata, the position is -1 or the caller already filled that slot; it writes into a
        /// new array, never the caller's. Example: position 0 with {null, "dbo"} gives {default,
        /// "dbo"}, a null array gives {default}, and {"x"} comes back as is.
        /// </summary>
        private string[] ApplyDefaultRestriction(string collectionName, string[] restrictions, PooledConnection connection, string defaultValue)
        {
            if (collectionName == CommonMetaDataCollectionNames.Schemata) { return restrictions; }
            int position = GetRestrictionPosition(collectionName);
            if (position == -1) { return restrictions; }
            if (restrictions == null) { restrictions = new string[0]; }
            if (position < restrictions.Length)
            {
                if (restrictions[position] != null) { return restrictions; }
            }
            // The array grows only when the slot lies past its end: position 2 with a one-element
            // array gives length 3, with index 1 left null.
            int length = Math.Max(position + 1, restrictions.Length);
            string[] result = new string[length];
            for (int index = 0; index < result.Length; index++)
            {
                if (index == position) { result[index] = defaultValue; }
                else { if (index < restrictions.Length) { result[index] = restrictions[index]; } }
            }
            return result;
        }
    }
}
