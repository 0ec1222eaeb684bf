/*
 * Holds a command's text, type, behavior and parsed statement so a later request can be checked
 * against it. MatchesCommand compares only the text, using ordinal case-sensitive String.Equals,
 * and the command type. Behavior and the parsed statement play no part in a match.
 */
using System;
using System.Data;

namespace Caldevan.Data.SqlClient
{
    internal class CommandSignature
    {
        private string commandText;
        private CommandType commandType;
        private CommandBehavior commandBehavior;
        private Sql.Parser.SqlStatement statement;

        internal string CommandText
        {
            get
            {
                return commandText;
            }
            set
            {
                commandText = value;
            }
        }
        internal CommandType CommandType
        {
            get
            {
                return commandType;
            }
            set
            {
                commandType = value;
            }
        }
        internal CommandBehavior CommandBehavior
        {
            get
            {
                return commandBehavior;
            }
            set
            {
                commandBehavior = value;
            }
        }
        internal Sql.Parser.SqlStatement Parser
        {
            get
            {
                return statement;
            }
            set
            {
                statement = value;
            }
        }
        private string statementText;

        /// <summary>
        /// Two null texts count as equal here, but a null text and an empty text do not.
        /// </summary>
        internal bool MatchesCommand(string cmdText, CommandType cmdType)
        {
            return
                ((String.Equals(cmdText, commandText)) &&
                ( cmdType == commandType )
                );
        }
    }

}
