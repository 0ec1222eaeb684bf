/*
 * Describes one result column and reads its values. It keeps the column's metadata (SQL type code,
 * scale, precision, nullability, blob and long flags, names) together with per-row lengths and an
 * optional blob buffer. Typed getters first check the stored sqlType code, then fetch the raw
 * object from the owning command's native statement through ReadValue and cast or convert it.
 * Allocate has to run before Length is used, because it creates the lengths array that rowIndex
 * indexes. GetBytes holds the session's lock while it copies a slice of a binary value.
 */
using System;
using System.Data.Common;

using Core.Common;

namespace Caldevan.Data.SqlClient {
    sealed partial class FieldValueReader {
        internal const System.String RevisionTag = "$Revision$";
        /// <summary>
        /// Lock object for GetBytes. It must be non-null, since lock on null throws
        /// ArgumentNullException.
        /// </summary>
        private ServerConnection session;
        /// <summary>
        /// Every value read goes through this command's nativeStatement.
        /// </summary>
        private PsqlCommand command;
        private System.Int32[] lengths;
        private System.Object currentValue;
        /// <summary>
        /// Selects the current row for Length and BufferOffset.
        /// </summary>
        private System.Int32 rowIndex;
        private System.Boolean isBlob;
        private PsqlDbType dbType;
        private System.Int16 columnSize;
        private System.Boolean isNullable;
        private System.Char[] encodeBuffer;
        private System.Int16 sqlType;
        private System.Byte scale;
        private System.Int16 precision;
        /// <summary>
        /// Bytes per row element. It sizes the blob buffer in Allocate and scales BufferOffset.
        /// </summary>
        private System.Int32 elementSize;
        private System.Type fieldType;
        private System.Int32 ordinal;
        private System.Byte flags;
        private System.Int16 dataTypeCode;
        private System.Boolean isKey;
        private System.Boolean isUnique;

        private System.String name;
        private System.String baseSchemaName;
        private System.String baseColumnName;
        private System.Boolean isAliased;
        private System.String columnName;
        private System.String baseTableName;
        private System.Boolean isLong;
        private System.Boolean isFetched;

        private ErrorSeverity nameSeverity;
        private ErrorSeverity						typeSeverity; 
        private ErrorSeverity						columnSeverity;
        private ErrorSeverity			truncationSeverity;

        // Properties
        internal System.String Name {
            get {
                return this.name;
            }

            set {
                this.name = value;
            }
        }

        /// <summary>
        /// Offset of the current row in a buffer of fixed-size elements. For example, rowIndex 3
        /// with elementSize 8 gives 24.
        /// </summary>
        internal System.Int32 BufferOffset {
            get {
                return (this.rowIndex * this.elementSize);
            }
        }
        /// <summary>
        /// Reads and writes the slot for the current row. Before Allocate, lengths is null and this
        /// throws NullReferenceException. A rowIndex at or past the allocated row count throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal System.Int32 Length {
            get {
                return lengths[rowIndex];
            }
            set {
                lengths[rowIndex] = value;
            }
        }

        internal System.Boolean IsBlob {
            get {
                return isBlob;
            }
        }
        internal System.Int16 SqlType {
            get {
                return sqlType;
            }
        }
        internal System.Byte Scale {
            get {
                return scale;
            }
        }
        internal System.Int16 Precision {
            get {
                return precision;
            }
        }
        internal PsqlDbType DbType {
            get {
                return dbType;
            }
        }
        internal System.Boolean IsNullable {
            get {
                return isNullable;
            }
        }
        internal System.Char[] EncodeBuffer {
            get {
                return encodeBuffer;
            }
            set {
                encodeBuffer = value;
            }
        }
        internal System.Boolean IsLong {
            get { return isLong; }
        }
        internal System.Boolean IsFetched {
            get {
                return isFetched;
            }
            set {
                isFetched = value;
            }
        }
        internal ErrorSeverity TruncationSeverity {
            get { return this.truncationSeverity; }
            set { this.truncationSeverity = value; }
        }

        /// <summary>
        /// All typed getters except GetString funnel through here. The index is passed straight to
        /// the native statement, not this reader's own ordinal.
        /// </summary>
        internal System.Object ReadValue(System.Int32 columnIndex) {
            return command.nativeStatement.GetColumnValue(columnIndex);
        }

        /// <summary>
        /// Tests the currentValue field, not anything fetched by ReadValue.
        /// </summary>
        internal System.Boolean IsDBNull() {
             return (this.currentValue == System.DBNull.Value);
        }

        /// <summary>
        /// Only non-long types are served here, and the column ordinal is passed as the column index
        /// to ReadValue. For LongVarBinary and LongVarChar the method returns 0.
        /// </summary>
        internal System.Int64 GetBytes(System.Int64 fieldOffset, System.Byte[] buffer, System.Int32 bufferOffset, System.Int32 length){
            // Stays 0 for LongVarBinary and LongVarChar, which skip the copy entirely.
            System.Int64 result = 0;
			

            // The lock on the connection's session serializes this read with other work on the
            // same session.
            lock (this.session) {
                // only data is chunked off to the provider when the data
                // column is a blob (not for (N)CHARs or (N)VARCHARs) since
                // these has to be pasted together for string casts and conversion
                // anyways
                if (dbType != PsqlDbType.LongVarBinary
                    && dbType != PsqlDbType.LongVarChar) {
                    System.Byte[] byteValue = null;
                    // Always reads this reader's own ordinal. The cast needs a byte array: other
                    // stored types, DBNull included, throw InvalidCastException.
                    byteValue = (System.Byte[])this.ReadValue(this.ordinal);

                    // A null buffer asks only for the total size, so the full length comes back
                    // whatever fieldOffset is.
                    if (buffer == null) 
                        return byteValue.Length;

                    // An offset equal to the length is allowed and copies zero bytes.
                    if (fieldOffset > byteValue.Length)
                        throw new System.ArgumentException("Field offset is greater than length");

                    // Clamps the count to what remains after the offset. With 10 bytes, offset 6
                    // and length 8, only 4 bytes are copied and 4 is returned.
                    if (length > byteValue.Length - (System.Int32)fieldOffset)
                        length = byteValue.Length - (System.Int32)fieldOffset;

                    System.Array.Copy(
                        byteValue,		// source
                        (System.Int32)fieldOffset,// source index
                        buffer,			// target
                        bufferOffset,	// target index
                        length			// total
                        );

                    return length;
                }
            }
            return result;
        }
        internal System.Int32 GetDbTypeCode() {
            return (System.Int32) dbType;	
        }
        /// <summary>
        /// Accepts type codes 3 and 2 only, throwing before any read otherwise. The unboxing cast
        /// does no conversion, so the stored value must already be a decimal.
        /// </summary>
        internal System.Decimal GetDecimal(System.Int32 columnIndex) {
            // 잘못된 Type으로 호출하였다. 해당 하는 Type에 대한 getter을 호출해라.
            if(this.sqlType != 3 && this.sqlType != 2) {
                throw CommonHelper.NewInvalidCastException();
            }
            return (System.Decimal)this.ReadValue(columnIndex);
        }
        internal System.Double GetDouble(System.Int32 columnIndex) {
            // 잘못된 Type으로 호출하였다. 해당 하는 Type에 대한 getter을 호출해라.
            if(this.sqlType != 3 && sqlType != 8) {
                throw CommonHelper.NewInvalidCastException();
            }
            return System.Convert.ToDouble(this.ReadValue(columnIndex));
        }
        /// <summary>
        /// Same scheme as GetDouble, with codes 3 and 7 and Convert.ToSingle.
        /// </summary>
        internal System.Single GetFloat(System.Int32 columnIndex) {
            // 잘못된 Type으로 호출하였다. 해당 하는 Type에 대한 getter을 호출해라.
            if(this.sqlType != 3 && sqlType != 7) {
                throw CommonHelper.NewInvalidCastException();
            }
            return System.Convert.ToSingle(this.ReadValue(columnIndex));
        }
        /// <summary>
        /// Accepts codes -5, 3 and -18. A boxed Int64 is returned as is. A UInt64 is reinterpreted
        /// unchecked, so 18446744073709551615 comes back as -1. Any other stored type, DBNull
        /// included, yields 0. ReadValue runs once for the type test and again for the cast.
        /// </summary>
        internal System.Int64 GetInt64(System.Int32 columnIndex) {
            // 잘못된 Type으로 호출하였다. 해당 하는 Type에 대한 getter을 호출해라.
            if(this.sqlType != -5 && this.sqlType != 3 && this.sqlType != -18) {
                throw CommonHelper.NewInvalidCastException();
            }
            System.Int64 result = 0;
            object raw = this.ReadValue(columnIndex);

            if(raw is System.Int64) {
                result = (System.Int64)this.ReadValue(columnIndex);
            } else if(raw is System.UInt64) {
                result = (System.Int64)(System.UInt64)this.ReadValue(columnIndex);
            }
            return	result;
        }
        /// <summary>
        /// Accepts codes 3 and 4, with the same scheme as GetInt64. An Int32 is returned directly,
        /// a UInt32 wraps (4294967295 becomes -1), and any other type gives 0.
        /// </summary>
        internal System.Int32 GetInt32(System.Int32 columnIndex) {
            // 잘못된 Type으로 호출하였다. 해당 하는 Type에 대한 getter을 호출해라.
            if(this.sqlType != 3 && this.sqlType != 4) {
                throw CommonHelper.NewInvalidCastException();
            }
            System.Int32 result = 0;
            object raw = this.ReadValue(columnIndex);

            if(raw is System.Int32) {
                result = (System.Int32)this.ReadValue(columnIndex);
            } else if(raw is System.UInt32) {
                result = (System.Int32)(System.UInt32)this.ReadValue(columnIndex);
            }
            return	result;
        }
        /// <summary>
        /// Only code 5 is accepted, and the unboxing cast needs a stored Int16 exactly. An Int32
        /// holding 7 still throws.
        /// </summary>
        internal System.Int16 GetInt16(System.Int32 columnIndex) {
            // 잘못된 Type으로 호출하였다. 해당 하는 Type에 대한 getter을 호출해라.
            if(this.sqlType != 5) {
                throw CommonHelper.NewInvalidCastException();
            }
            return (System.Int16)this.ReadValue(columnIndex);
        }
        /// <summary>
        /// Has no type check. It calls the native statement directly, the same call ReadValue
        /// makes. A null value returns null, while DBNull or any non-string throws
        /// InvalidCastException.
        /// </summary>
        internal System.String GetString(System.Int32 columnIndex) {
            System.Object obj = this.command.nativeStatement.GetColumnValue(columnIndex);
            return (System.String)obj;
        }


        // private
        private System.String FormatValue(System.Int32 columnIndex) {
            System.String result;
            // Strings pass through unchanged. A byte array becomes "0x" followed by BytesToHex
            // over the whole array. DBNull throws CommonHelper.NewInvalidCastException(), and
            // every other value uses its ToString.
            System.Object raw = this.ReadValue(columnIndex);
            System.Console.Out.WriteLine(raw.GetType().ToString());
            if(raw is System.String) {
                result = (System.String) raw;
            } else if(raw is System.Byte[]) {
                System.Byte[] bytes = (System.Byte[])raw;
                result = "0x" + CommonHelpers.BytesToHex(bytes, bytes.Length);
            } else {
                if(raw is System.DBNull) {
                    throw CommonHelper.NewInvalidCastException();
                }
                System.Console.Out.WriteLine("else");
                result = raw.ToString();
            }
            return result;
        }
        /// <summary>
        /// Has no type-code check, and the unboxing cast needs a stored bool.
        /// </summary>
        internal System.Boolean GetBoolean(System.Int32 columnIndex) {
            return (System.Boolean)this.ReadValue(columnIndex);
        }
        /// <summary>
        /// A stored byte is returned directly. Anything else goes through Convert.ToByte, which
        /// throws OverflowException outside 0 to 255, for example for 300.
        /// </summary>
        internal System.Byte GetByte(System.Int32 columnIndex) {
            object raw = this.ReadValue(columnIndex);
            if(raw is System.Byte) {
                return (System.Byte)raw;
            }
            return System.Convert.ToByte(raw); // to Byte
        }
        /// <summary>
        /// Needs a stored char: a one-character string still fails the cast.
        /// </summary>
        internal System.Char GetChar(System.Int32 columnIndex) {
            return (System.Char)this.ReadValue(columnIndex);
        }
        /// <summary>
        /// Prepares storage for length rows. A blob column gets a byte buffer of elementSize *
        /// length in currentValue (elementSize 16 and 4 rows give 64 bytes). Every column gets a
        /// fresh lengths array, discarding earlier lengths, and the encode buffer is stored as
        /// given.
        /// </summary>
        internal void Allocate(System.Int32 length, System.Char[] encodeBuffer) {

            if(this.isBlob) {
                // BLOB, MEMO
                this.currentValue = new System.Byte[this.elementSize * length];
            }
            this.lengths = new System.Int32[length];
            this.encodeBuffer = encodeBuffer;
        }
        /// <summary>
        /// The match is case-sensitive and culture-sensitive, so only an uppercase EXPR prefix
        /// qualifies. On a match, both names are emptied and the column and truncation severities
        /// become Error. columnName must be non-null.
        /// </summary>
        internal void FixExpressionColumn() {
            // expression 이다. (expressions result such as functions)
            // 함수는 종류에 따라 바뀌는 경우가 있는데 결과적으로 expr1 처럼 기대한 명이 아닌 이름이 되는 경우가 있다.
            // 실제로 query 수준에서는 column이 아니지만 함수이기에 metadata 를 desc expr1; 처럼 요청해도 column expr1에 대한 metadata는 없다.
            if(this.columnName.StartsWith("EXPR")) {
                this.columnSeverity = ErrorSeverity.Error;
                this.truncationSeverity = ErrorSeverity.Error;
                this.baseColumnName = "";
                this.columnName = "";
            }
        }

        internal System.Byte Flags {
            get {
                return this.flags;
            }
        }
        internal System.Int16 DataTypeCode {
            get {
                return this.dataTypeCode;
            }
        }

        internal System.Type FieldType {
            get {
                return this.fieldType;
            }
        }
    }
}
