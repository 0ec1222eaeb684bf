/*
 * Reads a counted list of TypeInfo records from a response and indexes it both by position and by
 * DataType code. ReadFrom must run before any lookup. Before that, Count is 0, FindType(short)
 * returns null and the signed search finds nothing.
 */
using System.Collections;

namespace Caldevan.Data.SqlClient.Lna
{
    internal class TypeInfoSet
    {
        private TypeInfo[] m_items;
        private Hashtable m_typeMap;

        internal virtual int Count
        {
            get
            {
                if (m_items == null)
                {
                    return 0;
                }
                return m_items.Length;
            }
        }

        internal TypeInfo GetItem(int n)
        {
            return m_items[n];
        }

        internal void ReadFrom(LnaResponse res)
        {
            int count = res.ReadInt32();
            // A negative count is treated as an empty list rather than failing on the array
            // allocation.
            if (count < 0)
            {
                count = 0;
            }
            m_items = new TypeInfo[count];
            m_typeMap = new Hashtable();
            for (int i = 0; i < count; i++)
            {
                TypeInfo info = new TypeInfo();
                info.ReadFrom(res);
                m_items[i] = info;
                // The key is a boxed short, so lookups must also pass a short; a boxed int with
                // the same value would not match. For a duplicate DataType, the later record
                // replaces the map entry, while the array keeps both.
                m_typeMap[info.DataType] = info;
            }
            // A 16-bit trailer after the records is consumed and discarded so the response stays
            // aligned for the next reader.
            res.ReadInt16();
        }

        internal TypeInfo FindType(short dataType)
        {
            if (m_typeMap == null)
            {
                return null;
            }
            return (TypeInfo)m_typeMap[dataType];
        }

        internal TypeInfo FindType(short dataType, bool signed)
        {
            TypeInfo info = null;
            for (int i = 0; i < Count; i++)
            {
                info = GetItem(i);
                if (info.DataType == dataType)
                {
                    // Returns the first match in list order. Code 3 matches whatever its sign
                    // flag. Otherwise, Unsigned == 0 must equal the requested signedness. For
                    // example, with two code-4 entries having Unsigned 0 and 1, signed=false skips
                    // the first and returns the second.
                    if (dataType == 3 || (info.Unsigned == 0) == signed)
                    {
                        return info;
                    }
                }
            }
            return null;
        }
    }
}
