/*
 * Holds an ordered list of ColumnInfo entries and moves it across the wire. ReadFrom fills the
 * list from a response, WriteBindingTo sends each column's binding, and WriteFixedColumns writes
 * one row through each column's WriteValueTo. The list stays null until ReadFrom or the sized
 * constructor runs.
 */
namespace Caldevan.Data.SqlClient.Lna
{
	using System.Collections;
	using IO = System.IO;
	
	/// <summary> 
	/// Class which houses a collection of ColumnInfo objects
	/// with each ColumnInfo representing a column in a QRS/EF table.
	/// </summary>
	internal class ColumnInfoSet
	{
		/// <summary>Returns the size of the column collection </summary>
		virtual public int Count
		{
			get
			{
				// The parameterless constructor leaves the list null, so Count reports 0 instead
				// of throwing.
				if (m_items == null)
				{
					return 0;
				}
				return m_items.Count;
			}
			
		}
		
		private System.Collections.IList m_items;

		
		public ColumnInfoSet()
		{
		}
		
		public ColumnInfoSet(int size)
			: base()
		{
			m_items = new System.Collections.ArrayList(size);
		}
		
		public ColumnInfo GetItem(int n)
		{
			return (ColumnInfo) m_items[n];
		}
		
		public void  ReadFrom(LnaResponse res)
		{
			int num;
			ColumnInfo info;
			
			num = res.ReadInt32();
			// A negative count from the server is treated as no columns.
			if (num < 0)
			{
				num = 0;
			}
			m_items = new System.Collections.ArrayList(num);
			// After the column records, the response carries one more Int16, which is read and
			// discarded so the stream stays aligned.
			for (int i = 0; i < num; i++)
			{
				info = new ColumnInfo();
				info.ReadFrom(res);
				m_items.Insert(m_items.Count, info);
			}
			// same as packColWise
			res.ReadInt16();
		}
		
		public void  WriteBindingTo(LnaRequest req)
		{
			int num = Count;
			
			// The count is sent twice, first as Int16 and then as Int32.
			req.Write((System.Int16) num);
			// same as packColWise;
			req.Write(num);
			System.Collections.IEnumerator enumerator = m_items.GetEnumerator();
			while (enumerator.MoveNext() == true)
			{
				((ColumnInfo) enumerator.Current).WriteBindingTo(req);
			}
		}
		
		public void  AddColumn(short sqlType, int precision, short scale, short nullable, int displaySize, int length, int attr, System.String columnLabel, System.String columnName, System.String tableName, System.String ownerName, System.String qualifierName)
		{
			ColumnInfo newInfo = new ColumnInfo(sqlType, precision, scale, nullable, displaySize, length, attr, columnLabel, columnName, tableName, ownerName, qualifierName);
			m_items.Insert(m_items.Count, newInfo);
		}
		
		public void  AddColumn(ColumnInfo colInfo)
		{
			m_items.Insert(m_items.Count, colInfo);
		}
		
		public void  WriteFixedColumns(LnaRequest req, object[] row, short status, bool[] colStats)
		{
			int num = Count;
			
			// An empty set writes only 0 and -1, with no status.
			if (num == 0)
			{
				req.Write(0);
				req.Write(-1);
				return;
			}
			ColumnInfo colInfo = null;
			// packLen
			int lenPos = (int) req.Position;
			req.Write(0);
			
			// packCol
			req.Write(0);
			
			int colStart = (int) req.Position;
			req.Write(status);
			for (int i = 0; i < num; i++)
			{
				if (colStats != null && !colStats[i])
				{
					// For columns flagged false, SQL_IGNORE is written instead of a value, and
					// row[i] is not read.
					req.Write(LnaConstants.SQL_IGNORE);
				}
				else
				{
					colInfo = GetItem(i);
					colInfo.WriteValueTo(req, row[i]);
				}
			}
			int curPos = (int) req.Position;
			int len = curPos - colStart;
			req.Seek(lenPos);
			req.Write(len);
			req.Write(len);
			req.SeekToEnd();
		}
	}
}
