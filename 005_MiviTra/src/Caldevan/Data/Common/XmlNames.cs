/*
 * Holds the element and attribute names used to build the bulk control file: a table element with
 * a codepage, one row element, and column elements carrying type, size, codepage and nullable
 * attributes.
 */
using System.Resources;

namespace Caldevan.Data.Common
{
    /// <summary>
    /// Constants, etc., associated with XML read and write.
    /// </summary>
    class XmlNames
    {
        /// <summary>
        /// Version written into the XML declaration of the control file.
        /// </summary>
        internal const string XmlVersion = "1.0";
        internal const string TableElement = "table";
        internal const string CodepageAttribute = "codepage";
        internal const string ExternalFileCodepageAttribute = "externalfilecodepage";
        internal const string SourceCodepageAttribute = "sourcecodepage";
        internal const string RowElement = "row";
        internal const string ColumnElement = "column";
        internal const string DatatypeAttribute = "datatype";
        internal const string LengthAttribute = "length";
        internal const string PrecisionAttribute = "precision";
        internal const string ScaleAttribute = "scale";
        internal const string NullableAttribute = "nullable";
        internal const string OrdinalAttribute = "ordinal";
    }
}
