using MiviTra.Common;
using System;
using System.Collections;
using System.Globalization;

namespace Caldevan.Data.SqlClient
{
	internal class PsqlColumnCollection
	{
		#region Constants
		internal const string footprint = "$Revision:   1.3.1.0  $";
		#endregion

		#region Constructor
		internal PsqlColumnCollection(int columnCount)
		{
			m_columnArray = new PsqlColumn[columnCount];
		}
		#endregion

		#region Properties
		internal PsqlColumn[] Array
		{
			get { return m_columnArray; }
		}

		internal int Count
		{
			get 
			{ 
				if (m_columnArray == null)
					return 0;
				else
					return m_columnArray.Length;
			}
		}

		internal PsqlColumnCollection(PsqlSession session, PsqlColumnInfo[] columnsInfo)
		{
			m_columnArray = new PsqlColumn[columnsInfo.Length];
			for (int i = 0; i < columnsInfo.Length; i++)
			{
				PsqlColumnInfo ci = columnsInfo[i];
				m_columnArray[i] = new PsqlColumn(session, ci.NativeType, ci.ColumnName, ci.MaxLength, ci.Precision, ci.Scale, ci.Nullable, ci.CharSetId, ci.CharSetForm, ci.Signed);
			}
		}

		internal PsqlColumnInfo[] ColumnsInfo
		{
			get
			{
				PsqlColumnInfo[] colsInfo = new PsqlColumnInfo[m_columnArray.Length];

				for (int i = 0; i < this.Array.Length; i++)
				{
					PsqlColumn c = this.Array[i];
					colsInfo[i] = c.ColumnInfo;
				}
				return colsInfo;
			}
		}

		internal PsqlColumn this[int index]
		{
			get
			{
				return m_columnArray[index];
			}
			set
			{
				m_columnArray[index] = value;
			}
		}

		internal PsqlColumn this[string index]
		{
			get
			{
				return this[IndexOf(index)];
			}
			set
			{
				this[IndexOf(index)] = value;
			}
		}

		#endregion

		#region Internal
		/// <summary>
		/// Each column adds its define length plus two bytes, presumably for a per-column length or
		/// indicator.
		/// </summary>
		internal int getRowSize()
		{
			int RowSize = 0;
			foreach( PsqlColumn column in this.Array )
			{
				RowSize += column.DefineMaxLength + 2;
			}
			return RowSize;
		}

		internal void allocateArrayFetchBuffers( int fetchArrayRows, int maxCharsNeededForEncoding )
		{
			// Buffers are rebuilt only when the row count changes. A zero maxChars keeps the
			// previous encoding buffer.
			if(fetchArrayRows != m_fetchArrayRows)
			{
				// NOTE: We only want to allocate this encoding buffer once because its very expensive to allocate large buffers.
				if(maxCharsNeededForEncoding != 0)
					m_encodingBuffer = new char[maxCharsNeededForEncoding];
				foreach( PsqlColumn column in this.Array )
				{
					column.allocateFetchArrayBuffer(fetchArrayRows, m_encodingBuffer);
				}
				m_fetchArrayRows = fetchArrayRows;
			}
		}

		internal void setCurrentRow( int currentRow ) 
		{
			foreach( PsqlColumn column in this.Array )
			{
 				column.CurrentRow = currentRow;
			}
		}

		/// <summary>
		/// Determines whether the current query has any long columns in the select.
		/// </summary>
		/// <returns></returns>
		internal bool isLongDataInResult()
		{
			foreach( PsqlColumn column in this.Array )
			{
				// This counts LongVarChar and LongVarBinary as long.
				if (column.ProviderType == PsqlDbType.LongVarChar || column.ProviderType == PsqlDbType.LongVarBinary) 
					return true;
			}
			return false;
		}

		internal bool IncludesKeyInfo
		{
			get { return m_includesKeyInfo; }
			set { m_includesKeyInfo = value; }
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Tries an exact hash match first, then a case-insensitive search, then one that also
		/// ignores kana type and width. Returns -1 when nothing matches, and the string indexer
		/// then throws on that -1. With duplicate names, the later column wins in the hash.
		/// </summary>
		internal int IndexOf(string columnName) 
		{
			// IMPORTANT: The core of this method was copied from PGOLEDB (shared source.)
			
			if (m_columnArray == null)
				return -1;

			int index, count;

			// The lookup is built on first use, so columns replaced through the indexer afterwards
			// are not reflected in it.
			if (m_nameHash == null)
			{
				// lazily build hash lookup
				count = m_columnArray.Length;
				m_names = new string[count];
				m_nameHash = new Hashtable(count);
				for (index=0; index<count; ++index) 
				{
					m_names[index] = m_columnArray[index].ColumnName;
					m_nameHash[m_names[index]] = index;
				}
			}
			if (m_nameHash.ContainsKey(columnName))
				return (int)m_nameHash[columnName];
			
			// else, we failed hash lookup, so fall-back to Linear search...
			int result = linearIndexOf(columnName, CompareOptions.IgnoreCase );
			if (-1 == result) 
				result = linearIndexOf(columnName, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth); // "fuzzy search
			return result;
		}

		private int linearIndexOf(string name, CompareOptions options)
		{
			CompareInfo Ci = CultureInfo.CurrentCulture.CompareInfo; // we could cache, but CurrCulture rarely changes...
			int count = this.m_names.Length;
			for (int i = 0; i < count; ++i) 
			{
				if (Ci.Compare(this.m_names[i], name, options) == 0) 
				{
					// Each fallback hit is added as an alias, so the hash grows with every
					// distinct spelling that is looked up.
					this.m_nameHash[name] = i; // slow over time if we perform exhaustive rareCase-only hits
					return i;
				}
			}
			return -1;
		}
		#endregion

		#region Instance variables
		// Fetch specific fields
		private bool m_includesKeyInfo;
		private int m_fetchArrayRows;
		private char[] m_encodingBuffer;

		// ADO.NET Specific fields
		private PsqlColumn[] m_columnArray;
		private Hashtable m_nameHash;
		private string[] m_names;
		#endregion
	}
}
