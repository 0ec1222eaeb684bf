/*
 * Describes one destination column: its name, SQL type code, length, logical ordinal, decimals,
 * precision, nullability and a recurring flag. Each constructor sets a different subset. A field a
 * constructor leaves out keeps its initializer: type code 12, an empty name, allowDBNull true, and
 * zero for the numbers. PsqlBulkCopy.LoadSchema builds one of these per row of a server column
 * listing, using the four-argument constructor.
 */
using System;

namespace Caldevan.Data.SqlClient {
    class ColumnInfo {
        private Byte decimals;					// dec
        private Int16 precision;				// dec precision
        private Int32 length;						// length
        private Int32 logicalOrdinal;
        private System.Boolean isRecurring;
        /// <summary>
        /// Only the parameterless constructor relies on this initializer. The connection-taking
        /// constructor assigns the same 12 itself, and the others overwrite it.
        /// </summary>
        private Int16 dataType = 12;
        private System.String columnName = String.Empty;	// column name
        private System.Boolean allowDBNull = true; //allow null

        internal ColumnInfo() {
        }
        /// <summary>
        /// The only constructor that sets logicalOrdinal. LoadSchema calls it with a fixed length
        /// of 100.
        /// </summary>
        internal ColumnInfo(System.String columnName, System.Int16 dataType, 
            System.Int32 length, System.Int32 logicalOrdinal) {
			
            this.logicalOrdinal = logicalOrdinal;
            this.dataType = dataType;
            this.length = length;
            this.columnName = columnName;
        }

        /// <summary>
        /// logicalOrdinal stays 0 here, as it does for every constructor except the four-argument
        /// one.
        /// </summary>
        internal ColumnInfo(System.String columnName, System.Int16 dataType,
            System.Int32 length) {

            this.dataType = dataType;
            this.length = length;
            this.columnName = columnName;
        }

        /// <summary>
        /// The connection argument is never read, and the type code is fixed at 12 whatever the
        /// caller has in mind.
        /// </summary>
        internal ColumnInfo(string columnName, ServerConnection connection, int length) {
            this.dataType = 12;
            this.length = length;
            this.columnName = columnName;
        }

        /// <summary>
        /// The only path that sets decimals, precision, allowDBNull and isRecurring. Precision
        /// cannot be changed afterwards, because its property has no setter.
        /// </summary>
        internal ColumnInfo(System.String columnName, System.Int16 dataType,
             System.Int32 length, System.Byte decimals, System.Int16 precision, 
             bool allowDBNull, bool isRecurring) {

            this.dataType = dataType;
            this.decimals = decimals;
            this.precision = precision;
            this.length = length;
            this.columnName = columnName;
            this.allowDBNull = allowDBNull;
            this.isRecurring = isRecurring;
        }

        // accessor
        internal short DataType {
            get {
                return this.dataType;
            }
            set {
                this.dataType = value;
            }
        }
        internal byte Decimals {
            get { 
                return this.decimals; }
            set {
                this.decimals = value;
            }
        }	// decimals
        internal short Precision {
            get {
                return this.precision;
            }
        }	// dec precision
        internal int Length {
            get {
                return this.length;
            }
            set {
                this.length = value;
            }
        }	// length
        internal string ColumnName {
            get {
                return this.columnName;
            }
            set {
                this.columnName = value;
            }
        }	// column name
        internal bool AllowDBNull {
            get {
                return this.allowDBNull;
            }
            set {
                this.allowDBNull = value;
            }
        }	// Nullable
    }
}
