/*
 * Finds a column's index by name in a fixed array of CsvColumn. The first lookup builds a hash
 * table from each column name to its index; when several columns share a name, the last index
 * wins. A miss is retried with a case-insensitive comparison under the current culture, then with
 * one that also ignores kana type and character width. Any hit is added to the table, so the same
 * spelling is found directly next time. No match, or no column array, gives -1.
 */
using System.Collections;
using System.Globalization;

namespace Caldevan.Data.Common
{
    internal sealed class CsvColumnCollection
    {
        private CompareInfo m_compareInfo;
        internal readonly CsvColumn[] ColumnArray;
        private Hashtable m_nameHash;

        internal CsvColumnCollection(CsvColumn[] columnArray)
        {
            ColumnArray = columnArray;
        }

        internal int Count
        {
            get { return ColumnArray.Length; }
        }

        internal int IndexOf(string columnName)
        {
            if (ColumnArray == null)
            {
                return -1;
            }

            // search for exact case-sensitive match 
            // or populate hash table
            if (m_nameHash == null)
            {
                int recordCount = ColumnArray.Length;
                m_nameHash = new Hashtable(recordCount);
                for (int i = 0; i < recordCount; ++i)
                {
                    m_nameHash[ColumnArray[i].Name] = i;
                }
            }
            object obj = m_nameHash[columnName];
            if (obj != null) { return (int)obj; }

            // search for exact case-insensitive match
            int result = SearchCaseInsensitive(columnName, CompareOptions.IgnoreCase);

            // search for case-insensitive match, different kana
            // or different character width
            if (result == -1)
            {
                result = SearchCaseInsensitive(columnName, CompareOptions.IgnoreCase | 
                                                           CompareOptions.IgnoreKanaType | 
                                                           CompareOptions.IgnoreWidth);
            }

            return result;
        }

        /// <summary>
        /// Returns the first column, in array order, whose name compares equal under the given
        /// options, and caches that index under the searched spelling.
        /// </summary>
        private int SearchCaseInsensitive(string name, CompareOptions options)
        {
            int recordCount = ColumnArray.Length;
            if (m_compareInfo == null) { m_compareInfo = CultureInfo.CurrentCulture.CompareInfo; }
            for (int i = 0; i < recordCount; ++i)
            {
                if (m_compareInfo.Compare(ColumnArray[i].Name, name, options) == 0)
                {
                    m_nameHash[name] = i;
                    return i;
                }
            }

            return -1;
        }
    }
}
