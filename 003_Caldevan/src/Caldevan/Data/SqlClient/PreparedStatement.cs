/*
 * Records one statement of a PsqlCommand: its name, enabled flag, parsed SqlStatement, index, mode
 * and parameter clones, plus run and skip counters starting at 0 and error and warning collections
 * starting as null.
 */
using System;
using System.Data.Common;
using DataAccess.Common;
using Sql.Parser;

namespace Caldevan.Data.SqlClient
{
    internal sealed class PreparedStatement
    {
        internal readonly PsqlParameter[] Parameters;
        internal readonly PsqlCommand Command;
        internal readonly string Name;
        internal readonly bool IsEnabled;
        internal readonly SqlStatement Parser;
        internal readonly int Index;
        internal readonly CommonParameterMode Mode;

        internal PsqlParameterCollection ParameterSet;
        internal PsqlErrorCollection Errors = null;
        internal PsqlErrorCollection Warnings = null;
        internal int RunCount = 0;
        internal int SkipCount = 0;

        internal PreparedStatement(PsqlCommand command, string name, bool enabled, SqlStatement parser, int index, CommonParameterMode mode)
        {
            // command must not be null, because its Parameters are read first. The array is sized
            // to the count at construction time. Each entry is what ICloneable.Clone returns, cast
            // with as, so an entry is null if Clone returns anything that is not a PsqlParameter.
            PsqlParameter[] parameters = new PsqlParameter[command.Parameters.Count];
            for (int i = 0; i < parameters.Length; i++)
            {
                PsqlParameter parameter = command.Parameters[i];
                parameters[i] = ((ICloneable)parameter).Clone() as PsqlParameter;
            }

            Command = command;
            Parameters = parameters;
            Name = name;
            IsEnabled = enabled;
            Parser = parser;
            Index = index;
            Mode = mode;
        }
    }
}
