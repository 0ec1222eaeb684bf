using System;
using System.Data;

using MiviTra.Parser;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Repository object for prepared command properties
    /// </summary>
    internal class PsqlPreparedInfo
    {
        private string m_commandText;
        private CommandType m_commandType;
        private CommandBehavior m_commandBehavior;
        private string m_nativeSQL;
        private bool m_rowidAddedToSelectList;
        private BaseSQL m_parser;

        /// <summary>
        /// Original Command Text
        /// </summary>
        internal string CommandText
        {
            get { return m_commandText; }
            set { m_commandText = value; }
        }

        /// <summary>
        /// Command Type
        /// </summary>
        internal CommandType CommandType
        {
            get { return m_commandType; }
            set { m_commandType = value; }
        }

        /// <summary>
        /// Command Behavior
        /// </summary>
        internal CommandBehavior CommandBehavior
        {
            get { return m_commandBehavior; }
            set { m_commandBehavior = value; }
        }

        /// <summary>
        /// Native SQL Command
        /// </summary>
        internal string NativeSQL
        {
            get { return m_nativeSQL; }
            set { m_nativeSQL = value; }
        }

        /// <summary>
        /// True when a row identifier was added to the selected columns during preparation.
        /// </summary>
        internal bool RowidAddedToSelectList
        {
            get { return m_rowidAddedToSelectList; }
            set { m_rowidAddedToSelectList = value; }
        }

        /// <summary>
        /// Parser Object
        /// </summary>
        internal BaseSQL Parser
        {
            get { return m_parser; }
            set { m_parser = value; }
        }

        /// <summary>
        /// Compares new statement to old
        /// </summary>
        /// <param name="commandText">Command Text</param>
        /// <param name="commandType">Command Type</param>
        /// <returns>True if this is the same command</returns>
        internal bool IsSameCommand(string commandText, CommandType commandType)
        {
            // The static string.Equals compares ordinally and is case-sensitive, so texts
            // differing only in case or spacing count as different, while two null texts count as
            // equal. Only text and type are compared, so a command differing only in
            // CommandBehavior is still reported as the same.
            if ((!string.Equals(commandText, m_commandText)) || commandType != m_commandType)
                return false;
            else
                return true;
        }
    }
}
