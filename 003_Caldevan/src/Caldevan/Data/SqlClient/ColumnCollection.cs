/*
 * Holds a fixed-size array of ResultRow entries for a bulk copy and reads or replaces them by
 * position or by column name. A name is turned into a position through GetOrdinal and then goes
 * through the positional indexer. FindOrdinal does a culture-aware linear search over m_fieldNames
 * and records each hit in m_fieldNameMap. MoveNextConsumed is a flag that other code reads and
 * sets.
 */
using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;

using DataAccess.Common;

namespace Caldevan.Data.SqlClient 
{
	internal partial class ColumnCollection
	{
        internal const string RevisionTag = "$Revision$";

		private char[] m_phrase;

        private ResultRow[] m_bulkCopyColms;
        private Hashtable m_fieldNameMap;
        private string[] m_fieldNames;
        private bool m_bMoveNextConsumed = false;
        private int m_currentIndex = 0;

        /// <summary>
        /// The array length is fixed here by count, and every slot starts out null until it is
        /// assigned through the indexer.
        /// </summary>
        internal ColumnCollection(int count)
        {
            m_bulkCopyColms = new ResultRow[count];
        }

        internal ResultRow[] Columns
        {
            get { return m_bulkCopyColms; }
        }

        internal int Count
        {
            // A null array counts as zero columns, so Count never throws.
            get { if (m_bulkCopyColms == null) return 0; else return m_bulkCopyColms.Length; }
        }

        [IndexerName("Column")]
        internal ResultRow this[int index]
        {
            get { return m_bulkCopyColms[index]; }
            set { m_bulkCopyColms[index] = value; }
        }

        [IndexerName("Column")]
        internal ResultRow this[string name]
        {
            // An unknown name is passed on as whatever GetOrdinal returns, so an invalid position
            // fails in the array access below.
            get { return this[GetOrdinal(name)]; }
            set { this[GetOrdinal(name)] = value; }
        }

        internal bool MoveNextConsumed
        {
            get { return m_bMoveNextConsumed; }
            set { m_bMoveNextConsumed = value; }
        }

        /// <summary>
        /// Compares under the current culture with the caller's options, and the first match wins.
        /// A hit is stored under the name exactly as given, overwriting any earlier entry. Returns
        /// -1 when nothing matches. m_fieldNames and m_fieldNameMap must both be set before this
        /// runs.
        /// </summary>
        private int FindOrdinal(string name, CompareOptions options)
        {
            int count = m_fieldNames.Length;
            CompareInfo compareInfo = CultureInfo.CurrentCulture.CompareInfo;
            for (int i = 0; i < count; i++)
            {
                if (compareInfo.Compare(m_fieldNames[i], name, options) == 0)
                {
                    m_fieldNameMap[name] = i;
                    return i;
                }
            }
            return -1;
        }
	}
}
