/*
 * Groups fixed string constants in one class: a version string of "1.0" and twelve lower-case
 * names from "table" to "ordinal", with no other members.
 */
namespace Caldevan.Data.Common 
{
    internal class CsvDataConfigFileNames
    {
        /// <summary>
        /// Version is the only constant here that is not a lower-case name.
        /// </summary>
        internal const string Version               = "1.0";
        internal const string Table                 = "table";
        internal const string CodePage              = "codepage";
        internal const string ExternalFileCodePage  = "externalfilecodepage";
        internal const string SourceCodePage        = "sourcecodepage";
        internal const string Row                   = "row";
        internal const string Column                = "column";
        internal const string DataType              = "datatype";
        internal const string Length                = "length";
        internal const string Precision             = "precision";
        internal const string Scale                 = "scale";
        internal const string Nullable              = "nullable";
        internal const string Ordinal               = "ordinal";
    }
}
