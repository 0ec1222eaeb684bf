/*
 * Holds one FieldValueReader per result column, addressable by position or by name. Name access
 * resolves a position first through GetOrdinal. The two-argument GetOrdinal scans _names with
 * current-culture comparison and records each hit in _nameOrdinalMap.
 */
using System.Collections;
using System.Globalization;


namespace Caldevan.Data.SqlClient
{
    partial class FieldCollection
    {
        internal const string RevisionTag
            = "$Revision$";

        private bool _createInfo;

        private int    _bufferCursor;	// CurrentRecordIndex
        private char[] _encodeBuffer;
        private FieldValueReader[]	   columns;
        private System.Collections.Hashtable _nameOrdinalMap;
        private string[] _names;

        // Constructor
        internal FieldCollection(int columnCount) {
            // Every slot starts as null, and callers must fill each one through the int indexer
            // before reading it.
            this.columns = new FieldValueReader[columnCount];
        }

        // Properties
        internal FieldValueReader[] arrColumn {
            get { return columns; }
        }
        /// <summary>
        /// Returns 0 when columns is null. Otherwise it is the columnCount given to the
        /// constructor.
        /// </summary>
        internal int Count {
            get {
                if(columns == null) {
                    return 0;
                }
                return columns.Length;
            }
        }
        internal FieldValueReader this[int columnIndex] {
            get { return columns[columnIndex];  }
            set { columns[columnIndex] = value; }
        }
        /// <summary>
        /// Resolves the ordinal with the single-argument GetOrdinal, then goes through the int
        /// indexer, which applies the array's bounds check.
        /// </summary>
        internal FieldValueReader this[string columnName] {
            get {
                return this[GetOrdinal(columnName)];
            }
            set {
                this[GetOrdinal(columnName)] = value;
            }
        }

        internal bool CreateInfo {
            get { return _createInfo; }
            set { _createInfo = value; }
        }

        // Methods

        private int GetOrdinal (string name, CompareOptions options) {
            // Linear scan in which the first name comparing equal under the given options wins.
            // Its index is stored in _nameOrdinalMap under the caller's spelling of the name. A
            // result of -1 means no match, and nothing is stored. Both _names and _nameOrdinalMap
            // must already exist, or this throws NullReferenceException.
            int				columnCount		= _names.Length;
            CompareInfo		compare	        = CultureInfo.CurrentCulture.CompareInfo;
            for(int index=0; index < columnCount; ++index) {

                if(compare.Compare(_names[index], name, options) == 0) {
                    _nameOrdinalMap[name] = index;
                    return index;
                }
            }
            return -1;
        }
    }
}
