/*
 * Reads one long column value from a statement in 4096-byte chunks and gathers them into a string
 * or a byte array. Each GetString or GetBytes call pulls chunks through LnaStatement.GetLongData
 * into one reusable buffer until a read comes back short. Close drops that buffer, and the next
 * read allocates it again.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using MiviTra.Common;
using MiviTra.Common.Security;

namespace Caldevan.Data.SqlClient.Lna
{
    internal class LongDataReader
    {
        private const int CHUNK_SIZE = 4096;
        private LnaStatement m_stmt;
        /// <summary>
        /// Zero-based: the column number sent to GetLongData is m_col + 1.
        /// </summary>
        private short m_col;
        private short m_datatype;
        private byte[] m_buf;

        public LongDataReader (LnaStatement stmt, short col, short datatype)
        {
            m_stmt = stmt;
            m_col = col;
            m_datatype = datatype;
        }

        public short GetLongType ()
        {
            return m_datatype;
        }

        public String GetString ()
        {
            if (m_buf == null)
                m_buf = new byte[CHUNK_SIZE];
            int lenInBytes = 0;

            bool firstReadEmpty = true;
            MemoryStream stream = new MemoryStream (CHUNK_SIZE);
            do {
                // A return of -1 ends the read with null and discards any chunks already gathered.
                lenInBytes = m_stmt.GetLongData ((short) (m_col+1), m_datatype, CHUNK_SIZE, m_buf);
                if (lenInBytes != -1) {                    
                    stream.Write (m_buf, 0, lenInBytes);
                    firstReadEmpty = false;
                } else {
                    return null;// NULL column?
                }
            } while (lenInBytes == (CHUNK_SIZE - 1));
            byte [] result = stream.ToArray ();
            // If the last read returned data and the first byte is zero, the exception from
            // CEM.InvalidCast is thrown. Otherwise the bytes are decoded with the statement's
            // encoding.
            if (lenInBytes > 0 && firstReadEmpty == false && result [0].Equals ((byte) 0)) {
                throw CEM.InvalidCast ();
            }// else it may be a BLOB when you call GetString method create this exception.
            return m_stmt.Encoding.GetString (result);
        }

        public byte[] GetBytes ()
        {
            if (m_buf == null)
                m_buf = new byte[CHUNK_SIZE];
            int lenInBytes = 0;

            MemoryStream stream = new MemoryStream (CHUNK_SIZE);
            do {
                lenInBytes = m_stmt.GetLongData ((short) (m_col+1), m_datatype, CHUNK_SIZE, m_buf);
                if (lenInBytes != -1) {                    
                    stream.Write (m_buf, 0, lenInBytes);
                } else {
                    return null;// NULL column?
                }
            } while (lenInBytes == CHUNK_SIZE);
            return stream.ToArray ();
        }

        public void Close ()
        {
            m_buf = null;
        }
    }
}
