/*
 * Mirrors a statement's server-side options. Each setter first sends its option code and value
 * through LnaStatement.SetStmtOpt and then caches the value, while getters return the cache.
 * ReadFrom fills every cache from a reply. The copying constructor moves cached values onto
 * another statement without sending them, and RowNumber asks the statement again on each read.
 */
using System.Data.Common;

namespace Caldevan.Data.SqlClient.Lna
{
    internal class StatementOptions {
        public virtual int BindType {
            get {return m_bindType;}
        }

        /// <summary>
        /// The setters use these option codes: 0 QueryTimeout, 1 MaxRows, 2 NoScan, 3 MaxLength, 6
        /// CursorType, 7 Concurrency, 8 KeySetSize, 9 RowSetSize, 10 SimulateCursor, 11
        /// RetrieveData and 12 UseBookmarks. Code 14 is only read, by RowNumber.
        /// </summary>
        public virtual int Concurrency {
            set {
                // The option is sent before caching, so if SetStmtOpt throws, the cached value
                // keeps its old setting.
                m_lnaStmt.SetStmtOpt (7, value);
                m_concurrency = value;
            }
            get {return m_concurrency;}
        }

        public virtual int CursorType {
            set {
                m_lnaStmt.SetStmtOpt (6, value);
                m_cursorType = value;
            }
            get {return m_cursorType;}
        }
        public virtual int KeySetSize {
            set {
                m_lnaStmt.SetStmtOpt (8, value);
                m_keySetSize = value;
            }
            get {return m_keySetSize;}
        }

        public virtual int MaxLength {
            set {
                m_lnaStmt.SetStmtOpt (3, value);
                m_maxLength = value;
            }
            get {return m_maxLength;}
        }

        public virtual int MaxRows {
            set {
                m_lnaStmt.SetStmtOpt (1, value);
                m_maxRows = value;
            }
            get {return m_maxRows;}
        }

        public virtual int NoScan {
            set {
                m_lnaStmt.SetStmtOpt (2, value);
                m_noScan = value;
            }
            get {return m_noScan;}
        }

        public virtual int QueryTimeout {
            set {
                m_lnaStmt.SetStmtOpt (0, value);
                m_queryTimeout = value;
            }
            get {return m_queryTimeout;}
        }

        public virtual int RetrieveData {
            set {
                m_lnaStmt.SetStmtOpt (11, value);
                m_retrieveData = value;
            }
            get {return m_retrieveData;}
        }

        public virtual int RowSetSize {
            set {
                m_lnaStmt.SetStmtOpt (9, value);
                m_rowSetSize = value;
            }
            get {return m_rowSetSize;}
        }

        public virtual int SimulateCursor {
            set {
                m_lnaStmt.SetStmtOpt (10, value);
                m_simulateCursor = value;
            }
            get {return m_simulateCursor;}
        }

        public virtual int UseBookmarks {
            set {
                m_lnaStmt.SetStmtOpt (12, value);
                m_useBookmarks = value;
            }
            get {return m_useBookmarks;}
        }

        /// <summary>
        /// Not cached: each read calls GetStmtOpt(14) on the statement.
        /// </summary>
        public virtual int RowNumber {
            get {
                return m_lnaStmt.GetStmtOpt (14);
            }
        }

        public virtual int ValidOptions {
            get {return m_validOptions;}
        }

        private LnaStatement m_lnaStmt;
        private int m_bindType;
        private int m_concurrency;
        private int m_cursorType;
        private int m_keySetSize;
        private int m_maxLength;
        private int m_maxRows;
        private int m_noScan;
        private int m_queryTimeout;
        private int m_retrieveData;
        private int m_rowSetSize;
        private int m_simulateCursor;
        private int m_useBookmarks;
        private int m_validOptions;

        /// <summary>
        /// Leaves m_lnaStmt null, so any setter or RowNumber on such an instance has no statement
        /// to call. ReadFrom and the cached getters still work.
        /// </summary>
        public StatementOptions ()
        {
        }

        /// <summary>
        /// Copies all thirteen cached values from opts but sends none of them, so nothing reaches
        /// the new statement until a setter is called.
        /// </summary>
        public StatementOptions (LnaStatement lnaStmt, StatementOptions opts)
        {
            m_lnaStmt = lnaStmt;
            m_bindType = opts.m_bindType;
            m_concurrency = opts.m_concurrency;
            m_cursorType = opts.m_cursorType;
            m_keySetSize = opts.m_keySetSize;
            m_maxLength = opts.m_maxLength;
            m_maxRows = opts.m_maxRows;
            m_noScan = opts.m_noScan;
            m_queryTimeout = opts.m_queryTimeout;
            m_retrieveData = opts.m_retrieveData;
            m_rowSetSize = opts.m_rowSetSize;
            m_simulateCursor = opts.m_simulateCursor;
            m_useBookmarks = opts.m_useBookmarks;
            m_validOptions = opts.m_validOptions;
        }

        /// <summary>
        /// Reads thirteen int32 values in this fixed order and stores all of them, including
        /// BindType and ValidOptions, which have no setter.
        /// </summary>
        public void ReadFrom (LnaResponse res)
        {
            // Even if you don't store or use the values you read here,
            // you still have to read them to advance the reply.
            m_bindType = res.ReadInt32 ();
            m_concurrency = res.ReadInt32 ();
            m_cursorType = res.ReadInt32 ();
            m_keySetSize = res.ReadInt32 ();
            m_maxLength = res.ReadInt32 ();
            m_maxRows = res.ReadInt32 ();
            m_noScan = res.ReadInt32 ();
            m_queryTimeout = res.ReadInt32 ();
            m_retrieveData = res.ReadInt32 ();
            m_rowSetSize = res.ReadInt32 ();
            m_simulateCursor = res.ReadInt32 ();
            m_useBookmarks = res.ReadInt32 ();
            m_validOptions = res.ReadInt32 ();
        }
    }
}
