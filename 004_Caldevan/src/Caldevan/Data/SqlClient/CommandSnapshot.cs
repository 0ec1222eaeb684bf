using System;
using System.Data.Common;

using Core.Common;
using MiviTra.Parser;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Holds a copy of a command's parameters together with its text
    /// and parse result, and the outcome counters of its execution.
    /// </summary>
    sealed class CommandSnapshot
    {
        /// <summary>
        /// Local copy of Parameters 
        /// </summary>
        internal readonly PsqlParameter[] ParameterSnapshot;

        /// <summary>
        /// Reference of the PsqlCommand object
        /// </summary>
        internal readonly PsqlCommand Command;

        /// <summary>
        /// Reference of the SQL Query
        /// </summary>
        internal readonly string CommandText;

        internal readonly bool IsPrepared;

        /// <summary>
        /// Output from the Parser
        /// </summary>
        internal readonly MiviTra.Parser.SqlStatement Parser;

        internal readonly int Flags;

        internal readonly Core.Common.CommonParameterMode ParameterMode;

        internal PsqlErrorCollection Errors;

        internal PsqlErrorCollection Warnings;

        internal int RowsAffected;

        internal int ErrorCount;

        internal PsqlParameterCollection Parameters = null;

        internal CommandSnapshot(PsqlCommand command, string query, bool isPrepared, MiviTra.Parser.SqlStatement parserOutput, int offsetInParams, Core.Common.CommonParameterMode paramMode)
        {

            // The array is sized from the command's parameter count at this moment; parameters
            // added later are not in the snapshot.
            PsqlParameter[] paramArray = new PsqlParameter[command.Parameters.Count];
            for (int i = 0; i < paramArray.Length; i++)
            {
                PsqlParameter p = command.Parameters[i];
                // Keep a copy of each parameter
                paramArray[i] = ((System.ICloneable)p).Clone() as PsqlParameter;
            }
            this.Command = command;
            this.ParameterSnapshot = paramArray;
            this.CommandText = query;
            this.IsPrepared = isPrepared;
            this.Parser = parserOutput;
            // The value passed as offsetInParams is stored in Flags.
            this.Flags = offsetInParams;
            this.ParameterMode = paramMode;
        }
    }


}
