/*
 * Reads back a bulk CSV file and its XML control file as an IDataReader with a single result set.
 * The constructor does all the setup: it finds both files, turns each column element of the
 * control file into a CsvColumn, opens the CSV text with the encoding the control file names, and
 * hands the stream and the columns to a CsvParser. Read moves the parser to the next row. Every
 * typed getter first asks the parser to read up to the requested column and then takes the value
 * from the shared CsvColumn, so getters are meant for use after a Read that returned true.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Xml;

using MiviTra.Utility;

namespace Caldevan.Data.Common
{
    /// <summary>
    /// Reads a bulk CSV file and its XML control file, as CsvDataWriter writes them, one row at a
    /// time, so that DbBulkCopy.WriteToServer can load the file through a provider. The columns
    /// come from the control file; the rows are parsed by CsvParser into CsvColumns.
    /// </summary>
    public class CsvDataReader : IDataReader
    {
        private const int ReadBufferSize = 32768;

        private readonly CsvColumnCollection columns;
        /// <summary>
        /// Not readonly because Close sets it to null, and IsClosed treats null as closed.
        /// </summary>
        private StreamReader csvReader;
        private readonly CsvParser parser;

        /// <summary>
        /// Opens the bulk CSV file; as in CsvDataWriter.WriteToFile, a name without an extension
        /// gets ".csv", and the control file is the same name with the extension "xml".
        /// </summary>
        public CsvDataReader(string bulkCsvFile)
        {
            FileInfo csvFile = new FileInfo(bulkCsvFile);
            // A name with no extension, such as data, becomes data.csv; a name such as data.txt is
            // used as given.
            if (csvFile.Extension.Length == 0)
                csvFile = new FileInfo(String.Concat(bulkCsvFile, ".csv"));
            if (!csvFile.Exists)
                throw DCEM.BulkCsvFileDoesNotExist(csvFile.Name);
            string xmlControlFile = Path.Combine(csvFile.DirectoryName, Path.ChangeExtension(csvFile.Name, "xml"));
            if (!File.Exists(xmlControlFile))
                throw DCEM.BulkCsvConfigFileDoesNotExist(Path.GetFileName(xmlControlFile));

            XmlDocument xml = new XmlDocument();
            xml.Load(xmlControlFile);
            XmlElement table = xml.DocumentElement;
            // Column elements are taken from under the row element of the document element, and
            // their document order sets each column's Ordinal.
            XmlNodeList columnElements = table.SelectNodes(XmlNames.RowElement + "/" + XmlNames.ColumnElement);
            CsvColumn[] columnArray = new CsvColumn[columnElements.Count];
            for (int i = 0; i < columnArray.Length; i++)
            {
                XmlElement element = (XmlElement)columnElements[i];
                CsvColumn column = new CsvColumn(csvFile.DirectoryName);
                column.Name = element.InnerText;
                column.Ordinal = i;
                // The provider type is set first because the CLR type on the next line is derived
                // from it.
                column.ProviderType = CsvColumn.ConvertDataTypeToProviderType(element.GetAttribute(XmlNames.DatatypeAttribute));
                column.DataType = CsvColumn.ConvertProviderTypeToSystemType(column.ProviderType);
                // Length, precision and scale are 0 when the attribute is absent; a value that is
                // present but not numeric makes int.Parse throw, and the constructor fails.
                column.Size = IntAttribute(element, XmlNames.LengthAttribute);
                column.Precision = IntAttribute(element, XmlNames.PrecisionAttribute);
                column.Scale = IntAttribute(element, XmlNames.ScaleAttribute);
                // Only the exact text false makes a column non-nullable. A missing attribute gives
                // an empty string and so a nullable column, and False also counts as nullable.
                column.AllowDBNull = element.GetAttribute(XmlNames.NullableAttribute) != "false";
                // The code page attributes are optional; without them the column keeps whatever
                // encoding CsvColumn starts with.
                if (element.HasAttribute(XmlNames.SourceCodepageAttribute))
                    column.SourceColumnCodePage = Utils.GetEncoding(element.GetAttribute(XmlNames.SourceCodepageAttribute));
                if (element.HasAttribute(XmlNames.ExternalFileCodepageAttribute))
                    column.ExternalFileCodePage = Utils.GetEncoding(element.GetAttribute(XmlNames.ExternalFileCodepageAttribute));
                columnArray[i] = column;
            }
            columns = new CsvColumnCollection(columnArray);

            // The stream is opened only after the control file has been read, so a bad control
            // file throws before any handle on the CSV file exists.
            csvReader = new StreamReader(csvFile.FullName, Utils.GetEncoding(table.GetAttribute(XmlNames.CodepageAttribute)));
            // The parser receives the same column collection that the getters read, so the values
            // it parses show up in those CsvColumn objects.
            parser = new CsvParser(csvReader, columns, ReadBufferSize, false, 1);
        }

        private static int IntAttribute(XmlElement element, string name)
        {
            return element.HasAttribute(name) ? int.Parse(element.GetAttribute(name)) : 0;
        }

        /// <summary> The column, parsed up to its value in the current row. </summary>
        private CsvColumn Column(int i)
        {
            CsvColumn column = columns.ColumnArray[i];
            // This must come before any getter on the column, because the parser fills that shared
            // object only when it reaches column i in the current row.
            parser.ReadColumn(i);
            return column;
        }

        public bool Read()
        {
            return parser.Read();
        }

        public int FieldCount { get { return columns.Count; } }
        public string GetName(int i) { return columns.ColumnArray[i].Name; }
        public Type GetFieldType(int i) { return columns.ColumnArray[i].DataType; }
        public string GetDataTypeName(int i) { return columns.ColumnArray[i].ProviderType.ToString(); }

        public int GetOrdinal(string name)
        {
            int ordinal = columns.IndexOf(name);
            // An unknown name throws IndexOutOfRangeException with the name as its message instead
            // of returning -1.
            if (ordinal == -1)
                throw new IndexOutOfRangeException(name);
            return ordinal;
        }

        public object GetValue(int i) { return Column(i).GetData(); }
        public bool IsDBNull(int i) { return Column(i).IsNull; }
        public object this[int i] { get { return GetValue(i); } }
        public object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        public int GetValues(object[] values)
        {
            // Fills no more slots than both sizes allow: a 10-slot array with 4 columns gets 4
            // values and 4 is returned, while a 2-slot array gets only the first 2.
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public string GetString(int i) { return Column(i).GetString(); }
        public bool GetBoolean(int i) { return Column(i).GetBoolean(); }
        public byte GetByte(int i) { return Column(i).GetByte(); }
        public char GetChar(int i) { return Column(i).GetChar(); }
        public short GetInt16(int i) { return Column(i).GetInt16(); }
        public int GetInt32(int i) { return Column(i).GetInt32(); }
        public long GetInt64(int i) { return Column(i).GetInt64(); }
        public float GetFloat(int i) { return Column(i).GetFloat(); }
        public double GetDouble(int i) { return Column(i).GetDouble(); }
        public decimal GetDecimal(int i) { return Column(i).GetDecimal(); }
        public DateTime GetDateTime(int i) { return Column(i).GetDateTime(); }
        public Guid GetGuid(int i) { return Column(i).GetGuid(); }
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) { return Column(i).GetBytes(fieldOffset, buffer, bufferoffset, length); }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { return Column(i).GetChars(fieldoffset, buffer, bufferoffset, length); }
        public IDataReader GetData(int i) { throw new NotSupportedException(); }

        /// <summary> One row per column, with the control file's description of it. </summary>
        public DataTable GetSchemaTable()
        {
            DataTable schema = new DataTable("SchemaTable");
            schema.Columns.Add(SchemaTableColumn.ColumnName, typeof(string));
            schema.Columns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
            schema.Columns.Add(SchemaTableColumn.ColumnSize, typeof(int));
            // Precision and scale are narrowed to short and the provider type to int when the rows
            // are added, to match these column types.
            schema.Columns.Add(SchemaTableColumn.NumericPrecision, typeof(short));
            schema.Columns.Add(SchemaTableColumn.NumericScale, typeof(short));
            schema.Columns.Add(SchemaTableColumn.DataType, typeof(Type));
            schema.Columns.Add(SchemaTableColumn.ProviderType, typeof(int));
            schema.Columns.Add(SchemaTableColumn.AllowDBNull, typeof(bool));
            foreach (CsvColumn column in columns.ColumnArray)
                schema.Rows.Add(column.Name, column.Ordinal, column.Size, (short)column.Precision, (short)column.Scale, column.DataType, (int)column.ProviderType, column.AllowDBNull);
            return schema;
        }

        public int Depth { get { return 0; } }
        /// <summary>
        /// True only after Close has set the stream to null.
        /// </summary>
        public bool IsClosed { get { return csvReader == null; } }
        public int RecordsAffected { get { return -1; } }
        public bool NextResult() { return false; }

        public void Close()
        {
            // The null test makes a second Close, or Dispose after Close, do nothing.
            if (csvReader != null)
            {
                csvReader.Close();
                csvReader = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
