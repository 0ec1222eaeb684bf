/*
 * Reads rows one at a time from three kinds of source through one interface: a live IDataReader, a
 * DataTable walked with a row-state filter, and a fixed array of DataRows. RecordAccessor declares
 * the typed getters, the column metadata queries and MoveNext. DataReaderRecord passes each call
 * on to the reader and takes column metadata from the reader's schema table. The two
 * DataTableRecord subclasses only move rowIndex and currentRow, and the shared base reads values
 * by casting cells of currentRow, so those getters need a prior MoveNext that returned true.
 * ParserRecord is separate from these: it walks a parse tree held by its base class to reach name
 * parts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Sql.Parser;

namespace DataAccess.Common {
  abstract partial class RecordAccessor {
    internal const string RevisionKeyword = "$Revision$";
    internal const short ZeroShort = 0;
    /// <summary>
    /// Equals short.MinValue; GetPrecisionOrMin returns it when no precision is known, so callers
    /// can tell an unknown precision from a real precision of 0.
    /// </summary>
    internal const short MinShortValue = -32768;
    internal const int NoColumn = -1;
    internal const int NoOrdinal = -1;
    /// <summary>
    /// Counts the rows accepted by MoveNext in the table-backed records; it grows only after a row
    /// is accepted, so skipped rows are not counted.
    /// </summary>
    protected int position = 0;
    /// <summary>
    /// Tags which kind of source backs this accessor; subclass constructors set it and ValueType
    /// exposes it.
    /// </summary>
    protected DataReaderType source;

    internal DataReaderType ValueType {
      get {
        return source;
      }
    }

    protected bool HasFlag {
      get { return false; }
    }

    internal abstract Type GetFieldType(int i);
    internal abstract bool AllowsNull(int i);
    internal abstract short GetPrecision(int i);
    internal abstract short GetPrecisionOrMin(int i);
    internal abstract int GetColumnSize(int i);
    internal abstract int GetProviderType(int i);

    internal virtual bool IsClosed {
      get { return false; }
    }

    internal abstract int GetOrdinal(string i);

    internal abstract bool MoveNext();
    internal abstract object GetValue(int i);
    internal abstract string GetString(int i);

    internal abstract bool IsNull(int i);
    internal abstract short GetInt16(int i);
    internal abstract int GetInt32(int i);
    internal abstract long GetInt64(int i);
    internal abstract bool GetBoolean(int i);
    internal abstract byte GetByte(int i);
    internal abstract decimal GetDecimal(int i);
    internal abstract double GetDouble(int i);
    internal abstract float GetFloat(int i);
    internal abstract System.DateTime GetDateTime(int i);
    internal abstract char GetChar(int i);
    internal abstract long GetBytes(int i, long start, byte[] b, int offset, int length);
    internal abstract long GetChars(int i, long start, char[] c, int offset, int length);
  }

  sealed class DataReaderRecord : RecordAccessor {
    private System.Data.IDataReader m_reader;
    /// <summary>
    /// Fetched on the first metadata query and reused by every later one; if the reader returns no
    /// schema table, the field stays null and the next query asks again.
    /// </summary>
    private System.Data.DataTable m_schema_table;

    internal DataReaderRecord(System.Data.IDataReader reader, DataReaderType type) {
      source = type;
      m_reader = reader;
    }

    internal DataReaderRecord(System.Data.IDataReader reader) : this(reader, DataReaderType.Default) {}

    internal override int FieldCount {
      get { return m_reader.FieldCount; }
    }

    internal override System.Type GetFieldType(int i) {
      return m_reader.GetFieldType(i);
    }
  
    /// <summary>
    /// Row i of the schema table describes result column i; returns null when there is no schema
    /// table, no schema column named c, or the cell is DBNull, so the typed helpers below fall back
    /// to their defaults.
    /// </summary>
    private object do_getSchemaTableValue(int i, string c) {
      if (m_schema_table == null) {
        m_schema_table = m_reader.GetSchemaTable();
        if (m_schema_table == null)
          return null;
      }

      System.Data.DataRow r = m_schema_table.Rows[i];
      DataColumn k = m_schema_table.Columns[c];
      if (k == null)
        return null;

      object retval = r[k];
      if (retval == null || retval == System.DBNull.Value)
        return null;
      else
        return retval;
    }

    private bool getSchemaTableBool(int i, string c, bool def_val) {
      object v = do_getSchemaTableValue(i, c);
      if (v == null)
        return def_val;
      else {
        // The unboxing cast needs the cell to hold exactly a bool; the int and short helpers have
        // the same rule for their types.
        bool retval = (bool)v;
        return retval;
      }
    }

    private int getSchemaTableInt(int i, string c, int def_val) {
      object v = do_getSchemaTableValue(i, c);
      if (v == null)
        return def_val;
      else {
        int retval = (int)v;
        return retval;
      }
    }

    private short getSchemaTableShort(int i, string c, short def_val) {
      object v = do_getSchemaTableValue(i, c);
      if (v == null)
        return def_val;
      else {
        short retval = (short)v;
        return retval;
      }
    }

    internal override bool AllowsNull(int i) {
      return getSchemaTableBool(i, System.Data.Common.SchemaTableColumn.AllowDBNull, true);
    }

    internal override int GetColumnSize(int i) {
      // Gives -1 (NoOrdinal) when the provider reports no column size.
      return getSchemaTableInt(i, System.Data.Common.SchemaTableColumn.ColumnSize, NoOrdinal);
    }

    internal override short GetPrecision(int i) {
      return getSchemaTableShort(i, System.Data.Common.SchemaTableColumn.NumericPrecision, 0);
    }

    internal override short GetPrecisionOrMin(int i) {
      // Same lookup as GetPrecision with a different default: a column whose precision is DBNull
      // gives -32768 here but 0 from GetPrecision.
      return getSchemaTableShort(i, System.Data.Common.SchemaTableColumn.NumericPrecision, MinShortValue);
    }

    internal override int GetProviderType(int i) {
      return getSchemaTableInt(i, System.Data.Common.SchemaTableColumn.ProviderType, NoColumn);
    }

    internal override bool IsClosed {
      get { return m_reader.IsClosed; }
    }

    internal override void Close() {
      base.Close();
    }

    internal override bool MoveNext() {
      return m_reader.Read();
    }

    internal override int GetOrdinal(string field_name) {
      int r;
      try {
        // The reader reports an unknown name with IndexOutOfRangeException; it is turned into the
        // field-not-found error, with the name and the caught exception handed to the error
        // factory.
        r = m_reader.GetOrdinal(field_name);
      }
      catch (System.IndexOutOfRangeException e) {
        throw ErrorFactory.DS2009_FieldNotFound(field_name, e);
      }
      return r;
    }

    internal override object GetValue(int i) {
      return m_reader.GetValue(i);
    }

    internal override bool IsNull(int i) {
      return m_reader.IsDBNull(i);
    }

    internal override decimal GetDecimal(int i) {
      return m_reader.GetDecimal(i);
    }

    internal override bool GetBoolean(int i) {
      return m_reader.GetBoolean(i);
    }

    internal override byte GetByte(int i) {
      return m_reader.GetByte(i);
    }

    internal override short GetInt16(int i) {
      return m_reader.GetInt16(i);
    }

    internal override int GetInt32(int i) {
      return m_reader.GetInt32(i);
    }

    internal override long GetInt64(int i) {
      return m_reader.GetInt64(i);
    }

    internal override string GetString(int i) {
      return m_reader.GetString(i);
    }

    internal override System.DateTime GetDateTime(int i) {
      return m_reader.GetDateTime(i);
    }

    internal override double GetDouble(int i) {
      return m_reader.GetDouble(i);
    }

    internal override float GetFloat(int i) {
      return m_reader.GetFloat(i);
    }

    internal override char GetChar(int i) {
      return m_reader.GetChar(i);
    }

    internal override long GetBytes(int i, long start, byte[] b, int offset, int length) {
      return m_reader.GetBytes(i, start, b, offset, length);
    }

    internal override long GetChars(int i, long start, char[] c, int offset, int length) {
      return m_reader.GetChars(i, start, c, offset, length);
    }
  }

  abstract class DataTableRecord : RecordAccessor {
    protected readonly System.Data.DataTable table;
    /// <summary>
    /// -1 means no row has been read yet; Close sets it back to -1 and clears currentRow.
    /// </summary>
    protected int    rowIndex = -1;
    protected System.Data.DataRow currentRow = null;

    internal DataTableRecord(System.Data.DataTable data_table) {
      table = data_table;
    }

    internal override int FieldCount {
      get { return table.Columns.Count; }
    }

    internal override System.Type GetFieldType(int i) {
      return table.Columns[i].DataType;
    }

    internal override bool AllowsNull(int i) {
      return table.Columns[i].AllowDBNull;
    }

    internal override int GetColumnSize(int i) {
      return table.Columns[i].MaxLength;
    }

    /// <summary>
    /// DataTable columns carry no precision, so this returns 0 for every column and
    /// GetPrecisionOrMin returns MinShortValue for every column.
    /// </summary>
    internal override short GetPrecision(int i) {
      return 0;
    }

    internal override short GetPrecisionOrMin(int i) {
      return MinShortValue;
    }

    internal override int GetProviderType(int i) {
      return NoColumn;
    }

    internal override int GetOrdinal(string field_name) {
      // IndexOf gives -1 for an unknown name, which becomes the field-not-found error instead of
      // being returned as an ordinal.
      int retval = table.Columns.IndexOf(field_name);
      if (retval == -1)
        throw ErrorFactory.DS2009_FieldNotFound(field_name);
      else
        return retval;
    }

    internal override object GetValue(int i) {
      return currentRow[i];
    }

    internal override bool IsNull(int i) {
      return currentRow.IsNull(i);
    }

    internal override decimal GetDecimal(int i) {
      // Each typed getter unboxes the cell, so the cell must hold exactly the requested type; a
      // DBNull cell or an int cell read through GetInt64 throws InvalidCastException, and IsNull
      // should be checked first.
      return (decimal)currentRow[i];
    }

    internal override bool GetBoolean(int i) {
      return (bool)currentRow[i];
    }

    internal override byte GetByte(int i) {
      return (byte)currentRow[i];
    }

    internal override short GetInt16(int i) {
      return (short)currentRow[i];
    }

    internal override int GetInt32(int i) {
      return (int)currentRow[i];
    }

    internal override long GetInt64(int i) {
      return (long)currentRow[i];
    }

    internal override string GetString(int i) {
      return (string)currentRow[i];
    }

    internal override System.DateTime GetDateTime(int i) {
      return (System.DateTime)currentRow[i];
    }

    internal override double GetDouble(int i) {
      return (double)currentRow[i];
    }

    internal override float GetFloat(int i) {
      return (float)currentRow[i];
    }

    internal override char GetChar(int i) {
      return (char)currentRow[i];
    }

    internal override long GetBytes(int i, long start, byte[] b, int offset, int length) {
      // With a null buffer this returns the cell's total byte count; otherwise it copies up to
      // length bytes from start, clipped to what remains. Example: a 10-byte cell with start 6 and
      // length 8 copies 4 bytes and returns 4, while start 11 throws.
      byte[] col_data = (byte[])currentRow[i];

      if (b == null)
        return col_data.Length;
      else {
        if (start > col_data.Length)
          throw ErrorFactory.DS2014_GetBytesInvalidParam();

        if (length > col_data.Length - (int)start)
          length = col_data.Length - (int)start;
        Array.Copy(col_data, (int)start, b, offset, length);
        return length;
      }
    }

    internal override long GetChars(int i, long start, char[] c, int offset, int length) {
      // Same rules as GetBytes over a string cell: a null buffer gives the string length, and a
      // start past the end throws the same invalid-parameter error.
      string col_data = (string)currentRow[i];

      if (c == null)
        length = col_data.Length;
      else {
        if (start > col_data.Length)
          throw ErrorFactory.DS2014_GetBytesInvalidParam();

        if (length > col_data.Length - (int)start)
          length = col_data.Length - (int)start;
        col_data.CopyTo((int)start,c, offset, length);
      }
      return length;
    }


    internal override void Close() {
      rowIndex = -1;
      currentRow = null;
      base.Close();
    }
  }

  sealed class DataTableCursor : DataTableRecord {
    private System.Data.DataRowState m_row_state;
    private bool m_closed;

    internal DataTableCursor(System.Data.DataTable data_table, System.Data.DataRowState state) : base(data_table) {
      // Deleted is removed from the filter, and CheckRow rejects deleted rows anyway, so this
      // cursor never returns a deleted row.
      m_row_state = state & ~System.Data.DataRowState.Deleted;

      // When the table is cleared, OnClear marks the cursor closed, and later MoveNext calls
      // return false instead of indexing rows that are gone.
      table.TableCleared += new System.Data.DataTableClearEventHandler(OnClear);
      source = DataReaderType.DataTableWithDeleted;
    }

    internal override bool MoveNext() {
      if (IsClosed)
        return false;
      if (m_closed)
        throw ErrorFactory.DS2001_InvalidAttemptToReadWhenReaderIsClosed();

      if (rowIndex==-1)
        rowIndex=0;
      else
        ++rowIndex;

      if (rowIndex >= table.Rows.Count) {
        currentRow = null;
        return false;
      }

      currentRow = table.Rows[rowIndex];
      // CheckRow returns true for a row that must be skipped. Example: with row states Added,
      // Deleted, Modified and filter Added|Modified, the first call returns row 0, the second
      // skips row 1 and returns row 2, and the third returns false.
      while (CheckRow(currentRow)) {
        ++rowIndex;
        if (rowIndex >= table.Rows.Count) {
          currentRow = null;
          return false;
        }
        currentRow = table.Rows[rowIndex];
      }

      ++position;
      return true;
    }
    
    internal override bool IsClosed {
      get { return m_closed; }
    }

    /// <summary>
    /// A row is rejected if it is deleted, or if a filter is set and the row's state shares no bit
    /// with it; a zero filter accepts every row that is not deleted.
    /// </summary>
    private bool CheckRow(System.Data.DataRow r) {
      return ((r.RowState & System.Data.DataRowState.Deleted) != 0 ||
        (m_row_state != 0 && (r.RowState & m_row_state) == 0));
    }

    private void OnClear(object sender, System.Data.DataTableClearEventArgs e) {
      m_closed = true;
    }

    internal override void Close() {
      m_closed = true;
      base.Close();
    }
  }
  
  sealed class DataRowArrayRecord : DataTableRecord {
    private readonly System.Data.DataRow[] m_rows_cache;

    /// <summary>
    /// An empty array has no row to take a table from, so a new empty DataTable is used: FieldCount
    /// is 0 and the first MoveNext returns false.
    /// </summary>
    internal DataRowArrayRecord(System.Data.DataRow[] rows) : base(rows.Length!=0 ?  rows[0].Table : new System.Data.DataTable()) {
      m_rows_cache = rows;
      source = DataReaderType.DataRow;
    }

    internal override bool MoveNext() {
      if (IsClosed)
        return false;

      // rowIndex starts at -1, so the first call reads element 0; rows from the array are returned
      // as given, with no row-state filter.
      ++rowIndex;
      if (rowIndex >= m_rows_cache.Length) {
        currentRow = null;
        return false;
      }

      currentRow = m_rows_cache[rowIndex];
      ++position;
      return true;
    }

    internal override void Close() {
      base.Close();
    }
  }

  class ParserRecord : ParserRecordBase {
    internal const string RevisionKeyword = "$Revision$";
    /// <summary>
    /// Stays null until Advance runs on a record of the qualified kind, which stores the second
    /// child of the tree here.
    /// </summary>
    private ParseNode m_string_int = null;

    internal ParserRecord(ParseNode node) : base(node) {}
    internal string Int {
      get { return m_name_tree.GetString(m_string_int, false); }
    }
    internal StringBuilder IntBuilder {
      get {
        // Starts at the tree's first child and steps two siblings for the short kind or four for
        // any other kind. If reading that node's string throws, null is returned instead of a
        // builder.
        ParseNode sbuilder_start = SchemaParseTree.GetFirstChild();
        if (m_kind == VersionBase.KindShort) {
          sbuilder_start = sbuilder_start.GetNextSibling();
          sbuilder_start = sbuilder_start.GetNextSibling();
        } else {
          sbuilder_start = sbuilder_start.GetNextSibling();
          sbuilder_start = sbuilder_start.GetNextSibling();
          sbuilder_start = sbuilder_start.GetNextSibling();
          sbuilder_start = sbuilder_start.GetNextSibling();
        }
        try {
          return new StringBuilder(m_name_tree.GetString(sbuilder_start, false));
        }
        catch (System.Exception) {
          return null;
        }
      }
    }

    internal override void Advance() {
      // For the qualified kind, the second child goes into m_string_int and is skipped. Three more
      // sibling steps and a descent follow, so m_point ends on the first child of the sixth child
      // for that kind, and of the fourth child for any other kind.
      m_point = SchemaParseTree.GetFirstChild();
      if (m_kind == VersionBase.KindQualified) {
        m_string_int = m_point = m_point.GetNextSibling();
        m_point = m_point.GetNextSibling();
      }
      m_point = m_point.GetNextSibling();
      m_point = m_point.GetNextSibling();
      m_point = m_point.GetNextSibling();
      m_point = m_point.GetFirstChild();
    }
  }
}
