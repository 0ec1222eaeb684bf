/*
 * Checks CsvDataWriter: the quoted CSV lines and XML column description it writes from a reader,
 * its refusal to write over an existing CSV file, and its handling of an unknown character set
 * name. Each test gets its own temp folder, made in the constructor and removed with its contents
 * in Dispose. SchemaReader wraps a DataTableReader so the writer sees the size, precision, scale
 * and nullability a provider's reader reports, and reads text columns through GetChars.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using Caldevan.Data.Common;
using Xunit;

namespace BackEnd.Tests
{
    public class CsvDataWriterTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh folder name.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "csvwriter-" + Guid.NewGuid().ToString("N"));

        public CsvDataWriterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WritesReaderRowsToCsvFileWithXmlDescription()
        {
            DataTable table = new DataTable("Billing");
            table.Columns.Add("Student_ID", typeof(string));
            table.Columns.Add("Comments", typeof(string));
            table.Rows.Add("S1", "paid");
            table.Rows.Add("S2", "said \"later\", then paid");
            // A NULL Comments value: the line then has nothing between the comma and the line end.
            table.Rows.Add("S3", DBNull.Value);

            string bulkFile = Path.Combine(folder, "billing");
            // The wrapper's schema gives every column size 40, which reappears as the XML length
            // attribute.
            using (IDataReader reader = new SchemaReader(table.CreateDataReader()))
            {
                new CsvDataWriter().WriteToFile(bulkFile, reader);
            }

            // No extension given: ".csv" is added; the default character set is UTF-16LE.
            string csv = File.ReadAllText(bulkFile + ".csv", Encoding.Unicode);
            // Every value is quoted, inner quotes are doubled, NULL is an empty field and each
            // line ends in CRLF.
            Assert.Equal("\"S1\",\"paid\"\r\n\"S2\",\"said \"\"later\"\", then paid\"\r\n\"S3\",\r\n", csv);

            XmlDocument xml = new XmlDocument();
            xml.Load(bulkFile + ".xml");
            XmlElement root = xml.DocumentElement;
            Assert.Equal("table", root.Name);
            Assert.Equal("UTF-16LE", root.GetAttribute("codepage"));
            XmlNodeList columns = root.SelectNodes("row/column");
            Assert.Equal(2, columns.Count);
            Assert.Equal("Student_ID", columns[0].InnerText);
            Assert.Equal("Comments", columns[1].InnerText);
            foreach (XmlElement column in columns)
            {
                Assert.Equal("VARCHAR", column.GetAttribute("datatype"));
                Assert.Equal("40", column.GetAttribute("length"));
                Assert.Equal("UTF-16LE", column.GetAttribute("externalfilecodepage"));
                // "true" here follows from the AllowDBNull value the wrapper reports for every
                // column.
                Assert.Equal("true", column.GetAttribute("nullable"));
            }
        }

        [Fact]
        public void NeverOverwritesAnExistingCsvFile()
        {
            // The extension is given this time, so this exact path is the CSV file the writer
            // would create.
            string bulkFile = Path.Combine(folder, "existing.csv");
            File.WriteAllText(bulkFile, "kept");
            DataTable table = new DataTable();
            table.Columns.Add("A", typeof(string));

            InvalidOperationException e = Assert.Throws<InvalidOperationException>(
                () => new CsvDataWriter().WriteToFile(bulkFile, new SchemaReader(table.CreateDataReader())));

            Assert.Contains("existing.csv", e.Message);
            // The refused write left the earlier contents untouched.
            Assert.Equal("kept", File.ReadAllText(bulkFile));
        }

        [Fact]
        public void RejectsUnknownCharacterSetAndKeepsThePreviousOne()
        {
            CsvDataWriter writer = new CsvDataWriter();

            // The setter rejects the name: the message names the property and the inner exception
            // names the value.
            ArgumentOutOfRangeException e = Assert.Throws<ArgumentOutOfRangeException>(() => writer.CsvCharacterSetName = "NO-SUCH-CHARSET");

            Assert.Contains("CsvCharacterSetName", e.Message);
            Assert.Contains("NO-SUCH-CHARSET", e.InnerException.Message);
            // The failed assignment left the default in place.
            Assert.Equal("UTF-16LE", writer.CsvCharacterSetName);
        }

        /// <summary>
        /// A DataTable's reader whose schema carries the size, precision, scale and provider type
        /// columns that a provider's reader fills (a DataTableReader leaves them null).
        /// </summary>
        private sealed class SchemaReader : IDataReader
        {
            /// <summary>
            /// Every member forwards to this reader except GetSchemaTable and GetChars.
            /// </summary>
            private readonly DataTableReader inner;

            internal SchemaReader(DataTableReader inner)
            {
                this.inner = inner;
            }

            public DataTable GetSchemaTable()
            {
                // One schema row per column: size 40, precision and scale 0, ProviderType 0 and
                // AllowDBNull true, with only the name and .NET type taken from the inner reader.
                DataTable schema = new DataTable();
                schema.Columns.Add("ColumnName", typeof(string));
                schema.Columns.Add("ColumnSize", typeof(int));
                schema.Columns.Add("NumericPrecision", typeof(short));
                schema.Columns.Add("NumericScale", typeof(short));
                schema.Columns.Add("DataType", typeof(Type));
                schema.Columns.Add("ProviderType", typeof(int));
                schema.Columns.Add("AllowDBNull", typeof(bool));
                for (int i = 0; i < inner.FieldCount; i++)
                {
                    schema.Rows.Add(inner.GetName(i), 40, (short)0, (short)0, inner.GetFieldType(i), 0, true);
                }
                return schema;
            }

            public object this[int i] { get { return inner[i]; } }
            public object this[string name] { get { return inner[name]; } }
            public int Depth { get { return inner.Depth; } }
            public bool IsClosed { get { return inner.IsClosed; } }
            public int RecordsAffected { get { return inner.RecordsAffected; } }
            public int FieldCount { get { return inner.FieldCount; } }
            public void Close() { inner.Close(); }
            public void Dispose() { inner.Dispose(); }
            public bool NextResult() { return inner.NextResult(); }
            public bool Read() { return inner.Read(); }
            public bool GetBoolean(int i) { return inner.GetBoolean(i); }
            public byte GetByte(int i) { return inner.GetByte(i); }
            public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) { return inner.GetBytes(i, fieldOffset, buffer, bufferoffset, length); }
            public char GetChar(int i) { return inner.GetChar(i); }
            public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
            {
                // Text columns read as characters, as a provider's reader does (a DataTableReader
                // reads only char[] columns so).
                string value = inner.GetString(i);
                // A null buffer returns the whole length, as IDataReader.GetChars does.
                if (buffer == null)
                    return value.Length;
                // Copies at most what remains after the offset: "paid" at offset 1 with length 10
                // gives min(10, 3) = 3 characters, "aid".
                int count = Math.Min(length, value.Length - (int)fieldoffset);
                value.CopyTo((int)fieldoffset, buffer, bufferoffset, count);
                return count;
            }
            public IDataReader GetData(int i) { return inner.GetData(i); }
            public string GetDataTypeName(int i) { return inner.GetDataTypeName(i); }
            public DateTime GetDateTime(int i) { return inner.GetDateTime(i); }
            public decimal GetDecimal(int i) { return inner.GetDecimal(i); }
            public double GetDouble(int i) { return inner.GetDouble(i); }
            public Type GetFieldType(int i) { return inner.GetFieldType(i); }
            public float GetFloat(int i) { return inner.GetFloat(i); }
            public Guid GetGuid(int i) { return inner.GetGuid(i); }
            public short GetInt16(int i) { return inner.GetInt16(i); }
            public int GetInt32(int i) { return inner.GetInt32(i); }
            public long GetInt64(int i) { return inner.GetInt64(i); }
            public string GetName(int i) { return inner.GetName(i); }
            public int GetOrdinal(string name) { return inner.GetOrdinal(name); }
            public string GetString(int i) { return inner.GetString(i); }
            public object GetValue(int i) { return inner.GetValue(i); }
            public int GetValues(object[] values) { return inner.GetValues(values); }
            public bool IsDBNull(int i) { return inner.IsDBNull(i); }
        }
    }
}
