using System;

namespace Caldevan.Data.SqlClient.Lna
{
    /// <summary>
    /// Describes a column or parameter and picks the client type and buffer size used to bind it.
    /// </summary>
    internal class ParamDesc
    {
        protected internal short m_sqlDataType;
        protected internal int m_precision; // DB2: m_byteLength; Oracle: m_length;
        protected internal short m_scale;
        protected internal short m_nullable;

        protected internal short m_cDataType;
        protected internal int m_maxSize;

        internal virtual short sqlDataType
        {
            get { return m_sqlDataType; }
            set
            {
                m_sqlDataType = value;
                // Any subclass would want to override the sqlDataType
                // property and setter so that when one changes, the
                // cDatatype and maxSize properties are changed as well.

                // The subclass should only have to override the above two items.

                // NOTE: SqlDataType is assumed to be legal - these things shouldn't
                //       be settable from an external API - as long as our providers
                //       are built carefully, m_sqlDataType should only change via 
                //       a ReadFrom call or some other internal method.
            }
        }

        internal virtual short cDataType
        {
            get
            {
                return m_cDataType;
            }
            set
            {
                m_cDataType = value;
            }
        }

        internal virtual int Precision
        {
            get { return m_precision; }
        }

        internal virtual short Scale
        {
            get { return m_scale; }
            set
            {
                m_scale = value;
            }
        }

        internal virtual short Nullable
        {
            get { return m_nullable; }
        }

        // The two methods below are meant for ParamDesc - those that
        // need to be overridden for Desc which are not needed for
        // Desc but need an alternative. They provide the most
        // accurate, representative data.
        internal virtual short BindType
        {
            get { return m_cDataType; }
        }

        internal virtual int BindSize
        {
            get { return m_maxSize; }
        }

        public virtual void ReadFrom(LnaResponse res)
        {
            m_sqlDataType = res.ReadInt16();
            m_precision = res.ReadInt32();
            m_scale = res.ReadInt16();
            m_nullable = res.ReadInt16();
            // Binding depends on all four values just read, so it must be chosen after them.
            selectBinding();
        }

        /// <summary>
        /// Throws for any SQL type not listed.
        /// </summary>
        protected internal virtual void selectBinding()
        {
            // Base what we select out of these three values
            switch (m_sqlDataType)
            {
                case (short)PsqlType.CHAR:
                case (short)PsqlType.VARCHAR:
                    m_cDataType = (short)PsqlCType.CHAR;
                    // Precision 10 gives an 11-byte buffer; a non-positive precision falls back to
                    // 255.
                    m_maxSize = (m_precision > 0 ? m_precision + 1 : 255); // Varying length string: length+buffer.
                    if (m_precision == 65500) // unlimited (more than 32K chars)
                    {
                        // A size of 0 means no fixed buffer for the value.
                        m_maxSize = 0;
                    }
                    break;
                case (short)PsqlType.DECIMAL:
                case (short)PsqlType.NUMERIC:
                    // Whole numbers of up to 9 digits always fit an Int32; others go as text with
                    // room for sign, point and terminator, e.g. precision 12 gives 15.
                    if (m_scale == 0 && m_precision <= 9)
                    {
                        m_cDataType = (short)PsqlCType.INT;
                        m_maxSize = sizeof(Int32);
                    }
                    else
                    {
                        m_cDataType = (short)PsqlCType.CHAR;
                        m_maxSize = (m_precision > 0 ? m_precision + 3 : 255);
                    }
                    break;
                case (short)PsqlType.INTEGER:
                    m_cDataType = (short)PsqlCType.INT;
                    m_maxSize = sizeof(Int32);
                    break;
                case (short)PsqlType.VARCHAR_FIXED:
                    m_cDataType = (short)PsqlCType.CHAR;
                    // Two bytes beyond the precision, e.g. precision 10 gives 12.
                    m_maxSize = (m_precision > 0 ? m_precision + 2 : 255); // Varying length string: length+buffer.
                    break;
                case (short)SqlDataType.TINYINT:
                case (short)SqlDataType.SMALLINT:
                    m_cDataType = (short)PsqlCType.SHORT;
                    m_maxSize = sizeof(Int16);
                    break;
                case (short)SqlDataType.FLOAT:
                case (short)PsqlType.DOUBLE:
                    m_cDataType = (short)PsqlCType.DOUBLE;
                    m_maxSize = sizeof(Double);
                    break;
                case (short)PsqlType.REAL:
                    m_cDataType = (short)PsqlCType.FLOAT;
                    m_maxSize = sizeof(Single);
                    break;
                case (short)PsqlType.DATE:
                    m_cDataType = (short)PsqlCType.DATE;
                    m_maxSize = 6; // length of <year, month, day> set
                    break;
                case (short)PsqlType.TIME:
                    m_cDataType = (short)PsqlCType.TIME;
                    m_maxSize = 6; // length of <hour, minute, second> set
                    break;
                case (short)PsqlType.TIMESTAMP:
                    m_cDataType = (short)PsqlCType.TIMESTAMP;
                    m_maxSize = 6;
                    break;
                case (short)PsqlType.GUID:
                    m_cDataType = (short)PsqlCType.GUID;
                    m_maxSize = 16;
                    break;
                case (short)PsqlType.DATETIME:
                    m_cDataType = (short)PsqlCType.DATETIME;
                    m_maxSize = 16;
                    break;
                case (short)PsqlType.TIMESTAMP2:
                    m_cDataType = (short)PsqlCType.TIMESTAMP2;
                    m_maxSize = 16;
                    break;
                case (short)PsqlType.LONGVARCHAR:
                    m_cDataType = (short)PsqlCType.CHAR;
                    m_maxSize = 0;
                    break;
                case (short)PsqlType.BINARY:
                case (short)PsqlType.VARBINARY:
                    m_cDataType = (short)PsqlCType.BINARY;
                    m_maxSize = (m_precision > 0 ? m_precision : 255);
                    break;
                case (short)PsqlType.LONGVARBINARY:
                    m_cDataType = (short)PsqlCType.BINARY;
                    m_maxSize = 0;
                    break;
                case (short)SqlDataType.BIT:
                    m_cDataType = (short)PsqlCType.SHORT;
                    m_maxSize = 2;
                    break;
                default:
                    throw PsqlException.create(PsqlExceptionReason.ERR_SQL_INVALID_DATA_TYPE);
            }
        }
    }
}
