/*
 * Gives CsvColumn's own properties a second set of names. Each alias reads and writes the wrapped
 * property directly and holds no state of its own, so both names always see the same value.
 */
namespace Caldevan.Data.Common
{
    using System;
    using System.Text;
    using MiviTra.Common;

    /// <summary>
    /// The column description under the names CsvDataWriter uses.
    /// </summary>
    internal sealed partial class CsvColumn
    {
        internal bool IsNullable
        {
            get { return AllowDBNull; }
            set { AllowDBNull = value; }
        }

        internal Type ClrType
        {
            get { return DataType; }
            set { DataType = value; }
        }

        internal string ColumnName
        {
            get { return Name; }
            set { Name = value; }
        }

        internal CommonCsvDbType DbType
        {
            get { return ProviderType; }
            set { ProviderType = value; }
        }

        internal int ColumnLength
        {
            get { return Size; }
            set { Size = value; }
        }

        /// <summary>
        /// The wrapped code page properties hold Encoding values, as these accessors show, not
        /// numeric code pages.
        /// </summary>
        internal Encoding SourceEncoding
        {
            get { return SourceColumnCodePage; }
            set { SourceColumnCodePage = value; }
        }

        internal Encoding FileEncoding
        {
            get { return ExternalFileCodePage; }
            set { ExternalFileCodePage = value; }
        }
    }
}
