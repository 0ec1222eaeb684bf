/*
 * Reads the table types a server reports. Each entry is a name string in
 * LnaConstants.LNA_STR_ENCODING followed by an int32 flag, and TableTypeSet reads a counted list
 * of these entries.
 */
using System;
using System.Data.Common;

namespace Caldevan.Data.SqlClient.Lna
{
    internal class TableType
    {
        internal virtual String TableTypeName {
            get {
                return m_tableTypeName;
            }
        }
        internal virtual int TableTypeFlag {

            get {
                return m_tableTypeFlag;
            }
        }
        private String m_tableTypeName;
        private int m_tableTypeFlag;

        internal void ReadFrom (LnaResponse res)
        {
            m_tableTypeName = res.ReadString (LnaConstants.LNA_STR_ENCODING);
            m_tableTypeFlag = res.ReadInt32 ();
        }
    }

    internal class TableTypeSet
    {
        internal virtual int Count {
            get {
                if (m_items == null)
                    return 0;
                return m_items.Length;
            }
        }
        private TableType [] m_items;
        internal TableType GetItem (int n)
        {
            return m_items [n];
        }

        /// <summary>
        /// Layout is an int32 count (negative treated as zero), the entries, then an int16 that is
        /// read and discarded. Reading replaces any earlier items, and Count is 0 until the first
        /// read.
        /// </summary>
        internal void ReadFrom (LnaResponse res)
        {
            int count = res.ReadInt32 ();
            if (count < 0)
                count = 0;
            m_items = new TableType [count];
            for (int i = 0; i < count; i++) {
                m_items [i] = new TableType ();
                m_items [i].ReadFrom (res);
            }
            res.ReadInt16 ();       //skip cdatatype array token @ server
        }
    }
}
