/*
 * Holds one server data type description decoded from a response. Its fields are set only by
 * ReadFrom and are exposed through read-only virtual properties. Until ReadFrom runs, strings are
 * null and numbers are zero.
 */
namespace Caldevan.Data.SqlClient.Lna
{
    internal class TypeInfo
    {
        private string m_typeName;
        private short m_dataType;
        private int m_precision;
        private string m_literalPrefix;
        private string m_literalSuffix;
        private string m_createParams;
        private short m_nullable;
        private short m_caseSensitive;
        private short m_searchable;
        private short m_unsigned;
        private short m_money;
        private short m_autoIncrement;
        private string m_localTypeName;
        private short m_minScale;
        private short m_maxScale;

        internal virtual string TypeName
        {
            get { return m_typeName; }
        }

        /// <summary>
        /// Used by TypeInfoSet as the hash key and as the match value in its linear search.
        /// </summary>
        internal virtual short DataType
        {
            get { return m_dataType; }
        }

        internal virtual int Precision
        {
            get { return m_precision; }
        }

        internal virtual string LiteralPrefix
        {
            get { return m_literalPrefix; }
        }

        internal virtual string LiteralSuffix
        {
            get { return m_literalSuffix; }
        }

        internal virtual string CreateParams
        {
            get { return m_createParams; }
        }

        internal virtual short Nullable
        {
            get { return m_nullable; }
        }

        internal virtual short CaseSensitive
        {
            get { return m_caseSensitive; }
        }

        internal virtual short Searchable
        {
            get { return m_searchable; }
        }

        /// <summary>
        /// TypeInfoSet.FindType treats 0 here as a signed type and any other value as unsigned.
        /// </summary>
        internal virtual short Unsigned
        {
            get { return m_unsigned; }
        }

        internal virtual short Money
        {
            get { return m_money; }
        }

        internal virtual short AutoIncrement
        {
            get { return m_autoIncrement; }
        }

        internal virtual string LocalTypeName
        {
            get { return m_localTypeName; }
        }

        internal virtual short MinScale
        {
            get { return m_minScale; }
        }

        internal virtual short MaxScale
        {
            get { return m_maxScale; }
        }

        internal void ReadFrom(LnaResponse res)
        {
            // Fields are read in a fixed order: a string, a short, an int, three strings, six
            // shorts, a string and two shorts. This order must match the response layout exactly.
            // TypeInfoSet calls this back to back for each record, so one misread field shifts
            // every later field and every later record. All strings use LNA_STR_ENCODING.
            m_typeName = res.ReadString(LnaConstants.LNA_STR_ENCODING);
            m_dataType = res.ReadInt16();
            m_precision = res.ReadInt32();
            m_literalPrefix = res.ReadString(LnaConstants.LNA_STR_ENCODING);
            m_literalSuffix = res.ReadString(LnaConstants.LNA_STR_ENCODING);
            m_createParams = res.ReadString(LnaConstants.LNA_STR_ENCODING);
            m_nullable = res.ReadInt16();
            m_caseSensitive = res.ReadInt16();
            m_searchable = res.ReadInt16();
            m_unsigned = res.ReadInt16();
            m_money = res.ReadInt16();
            m_autoIncrement = res.ReadInt16();
            m_localTypeName = res.ReadString(LnaConstants.LNA_STR_ENCODING);
            m_minScale = res.ReadInt16();
            m_maxScale = res.ReadInt16();
        }
    }
}
