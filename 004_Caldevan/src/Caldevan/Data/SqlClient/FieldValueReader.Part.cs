using System;

namespace Caldevan.Data.SqlClient {
    /// <summary>
    /// Rest of FieldValueReader: the column built from the server's description of a result
    /// column, and the native type name the reader reports.
    /// </summary>
    sealed partial class FieldValueReader {
        private System.String typeName;

        /// <summary>
        /// Maps the server's type code to the native type name, the provider type and the exposed
        /// .NET type (the same table the result columns of the other stack use). A code that is
        /// not listed keeps a null type name and exposes object.
        /// </summary>
        internal FieldValueReader(ServerConnection session, PsqlCommand command, ColumnInfo column, System.Int32 ordinal) {
            this.session = session;
            this.command = command;
            this.ordinal = ordinal;
            this.name = column.ColumnName;
            this.columnName = column.ColumnName;
            this.baseColumnName = column.ColumnName;
            this.sqlType = column.DataType;
            this.dataTypeCode = column.DataType;
            this.columnSize = (System.Int16)Math.Min(column.Length, System.Int16.MaxValue);
            this.isNullable = column.AllowDBNull;
            this.scale = column.Decimals;
            this.precision = column.Precision;
            this.fieldType = typeof(object);

            switch (column.DataType) {
                case 12:
                    SetType("VARCHAR", PsqlDbType.VarChar, typeof(string));
                    break;
                case 1:
                    SetType("CHAR", PsqlDbType.Char, typeof(string));
                    break;
                case -8:
                    SetType("NCHAR", PsqlDbType.NChar, typeof(string));
                    break;
                case -9:
                    SetType("NVARCHAR", PsqlDbType.NVarChar, typeof(string));
                    break;
                case -10:
                    SetType("NLONGVARCHAR", PsqlDbType.NLongVarChar, typeof(string));
                    this.isLong = true;
                    break;
                case 6:
                case 7:
                    SetType("FLOAT", PsqlDbType.Real, typeof(System.Single));
                    break;
                case 8:
                    SetType("DOUBLE", PsqlDbType.Double, typeof(System.Double));
                    break;
                case 3:
                    if (column.Decimals != 0)
                        SetType("DECIMAL", PsqlDbType.Decimal, typeof(System.Decimal));
                    else
                        SetType("BIGINT", PsqlDbType.BigInt, typeof(System.Int64));
                    break;
                case 2:
                    if (column.Decimals != 0)
                        SetType("NUMBER", PsqlDbType.Numeric, typeof(System.Decimal));
                    else
                        SetType("BIGINT", PsqlDbType.BigInt, typeof(System.Int64));
                    break;
                case -5:
                    SetType("BIGINT", PsqlDbType.BigInt, typeof(System.Int64));
                    break;
                case 9:
                case 91:
                    SetType("DATE", PsqlDbType.Date, typeof(System.DateTime));
                    break;
                case 10:
                case 14:
                case 92:
                    // TIME is exposed as TimeSpan only when the command asks for it.
                    SetType("TIME", PsqlDbType.Time, (command != null && command.TimeSpanType) ? typeof(System.TimeSpan) : typeof(System.DateTime));
                    break;
                case -11:
                    SetType("UNIQUEIDENTIFIER", PsqlDbType.Guid, typeof(System.Guid));
                    break;
                case 11:
                case 13:
                case 93:
                    SetType("TIMESTAMP", PsqlDbType.Timestamp, typeof(System.DateTime));
                    break;
                case -7:
                    SetType("BIT", PsqlDbType.Bit, typeof(System.Boolean));
                    break;
                case -6:
                    SetType("TINYINT", PsqlDbType.TinyInt, typeof(System.SByte));
                    break;
                case 5:
                    SetType("SHORT", PsqlDbType.SmallInt, typeof(System.Int16));
                    break;
                case 4:
                    SetType("INTEGER", PsqlDbType.Integer, typeof(System.Int32));
                    break;
                case -4:
                    SetType("BCLOB", PsqlDbType.LongVarBinary, typeof(System.Byte[]));
                    this.isLong = true;
                    this.isBlob = true;
                    break;
                case -2:
                case -3:
                    SetType("BCLOB", PsqlDbType.Binary, typeof(System.Byte[]));
                    this.isBlob = true;
                    break;
                case -1:
                    SetType("LONGVARCHAR", PsqlDbType.LongVarChar, typeof(string));
                    this.isLong = true;
                    break;
            }
            FixExpressionColumn();
            // An expression column loses its column name, but the reader still reports the name
            // the server gave it.
        }

        private void SetType(System.String nativeName, PsqlDbType providerType, System.Type exposedType) {
            this.typeName = nativeName;
            this.dbType = providerType;
            this.fieldType = exposedType;
        }

        internal System.String TypeName {
            get { return this.typeName; }
        }

        internal System.Int32 Ordinal {
            get { return this.ordinal; }
        }

        internal System.Int16 ColumnSize {
            get { return this.columnSize; }
        }

        internal System.String BaseColumnName {
            get { return this.baseColumnName; }
        }

        internal System.String BaseTableName {
            get { return this.baseTableName; }
            set { this.baseTableName = value; }
        }
    }
}
