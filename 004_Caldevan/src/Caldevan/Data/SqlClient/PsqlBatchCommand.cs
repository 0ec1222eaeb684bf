/*
 * Gathers commands into a batch, then runs them one after another on the connection's session and
 * sums their row counts. AddCommand parses each distinct command text once, caches that parse by
 * text, and reuses it for repeats. Every entry keeps its own cloned parameters. Execute copies
 * each entry's clones into a per-entry collection, writes a trace if enabled, and calls
 * ExecuteNonQuery for each entry in order. The caller adds commands, calls Execute, then reads
 * results by the index AddCommand returned; Clear empties the batch for refilling and Dispose
 * drops its references.
 */
using System;
using System.Text;
using System.Collections;
using System.Data.Common;
using System.Data;

using System.Collections.Generic;
using MiviTra.Common;
using MiviTra.Parser;

namespace Caldevan.Data.SqlClient
{
    #region PsqlBatchCommand

    /// <summary>
    /// Manages a batch command.
    /// </summary>
    internal sealed class PsqlBatchCommand : IDisposable
    {
        internal const String footprint = "$Revision:   1.1.1.0  $";

        private PsqlConnection m_connection;
        private PsqlParameterCollection m_parameters;
        private int m_commandTimeout;
        /// <summary>
        /// One entry per AddCommand call, in call order, so an entry's position equals the index
        /// AddCommand returned for it.
        /// </summary>
        internal List<CommandInfo> m_commandInfoList;
        /// <summary>
        /// Maps command text to the first CommandInfo built for that text, so a repeated text skips
        /// parsing.
        /// </summary>
        private Hashtable m_nativeCommands;
        private int m_recordsAffected;
        /// <summary>
        /// When true, ExecuteBatch gathers every entry's errors and warnings and throws them as one
        /// exception.
        /// </summary>
        internal Boolean ErrorsOccurred;

        /// <summary>
        /// With a null command the connection stays null and the timeout stays zero.
        /// </summary>
        internal PsqlBatchCommand(PsqlCommand command)
        {
            m_commandInfoList = new List<CommandInfo>();
            m_parameters = new PsqlParameterCollection();
            m_nativeCommands = new Hashtable();

            if (command != null)
            {
                m_connection = command.Connection;
                m_commandTimeout = command.CommandTimeout;
            }
        }

        internal PsqlConnection Connection
        {
            get { return m_connection; }
        }

        internal int BatchCount
        {
            get { return m_commandInfoList.Count; }
        }

        /// <summary>
        /// Returns the new entry's index. Example: adding texts A, B, A gives 0, 1, 2, and the
        /// third call reuses the parse stored for the first.
        /// </summary>
        internal int AddCommand(PsqlCommand command)
        {
            int retIndex;

            if (!m_nativeCommands.Contains(command.CommandText))
            {
                Boolean batchMode, setReprepareIfRowsetCannotbeDescribedLocally = false;
                BaseSQL parser;
                string nativeSql;
                Boolean isProcedure;
                CommonParameterMode effectiveParameterMode;
                int nativeParameterCount;
                // Parses in batch mode with a batch count of zero.
                PsqlCommand.ParseCommandText(true,  // Batch mode
                                             command.Session,
                                             command.Parameters,
                    /* batchCount */         0,
                                             command.CommandType,
                                             command.CommandText,
                                             out parser,
                                             out nativeParameterCount,
                                             out effectiveParameterMode,
                                             out batchMode,
                                             out isProcedure,
                                             out nativeSql);

                PsqlCommand.ProcessUserParameters(false, command.Parameters, isProcedure, parser, nativeParameterCount, effectiveParameterMode);
                // When the parse gives no native SQL, the text comes from the parser's formatted
                // output.
                if (nativeSql == null)
                {
                    nativeSql = parser.getFormatted();
                }
                // The count is read before Add, so it equals the new entry's position.
                retIndex = m_commandInfoList.Count;
                CommandInfo newCmdInfo = new CommandInfo(command, nativeSql, isProcedure, parser, nativeParameterCount, effectiveParameterMode);
                m_commandInfoList.Add(newCmdInfo);
                m_nativeCommands.Add(command.CommandText, newCmdInfo);
            }
            else
            {
                CommandInfo commandInfo = (CommandInfo)m_nativeCommands[command.CommandText];

                // Processes the new parameters against the cached parser, marker count and mode,
                // passing true where a first parse passes false.
                PsqlCommand.ProcessUserParameters(true, command.Parameters, commandInfo.IsProcedure, commandInfo.Parser, commandInfo.NumParamMarkers, commandInfo.EffectiveParameterMode);

                retIndex = m_commandInfoList.Count;
                // A fresh CommandInfo is still built so this command's parameters are cloned now,
                // separate from the earlier entry's.
                m_commandInfoList.Add(new CommandInfo(command, commandInfo.NativeSql, commandInfo.IsProcedure, commandInfo.Parser, commandInfo.NumParamMarkers, commandInfo.EffectiveParameterMode));
            }

            return retIndex;
        }

        /// <summary>
        /// BuildParameterCollection must run first, because ExecuteBatch reads each entry's
        /// parameter collection.
        /// </summary>
        internal int Execute()
        {
            BuildParameterCollection();

            // The trace joins every entry's native SQL with newlines.
            if (CommonTrace.EnableTrace > 0)
            {
                StringBuilder cmdStr = new StringBuilder();
                for (int i = 0; i < m_commandInfoList.Count; i++)
                {
                    cmdStr.Append(m_commandInfoList[i].NativeSql);
                    cmdStr.Append("\n");
                }
                CommonTrace.WriteBatchCommand(cmdStr.ToString(), m_parameters);
           }

            m_recordsAffected = ExecuteBatch();
            return m_recordsAffected;
        }

        /// <summary>
        /// Returns false, with -1 and no error, when the list is null after Dispose or the index is
        /// past the end. Stored errors come back wrapped in a new PsqlException.
        /// </summary>
        internal Boolean GetRecordsAffected(int commandIdentifier, out int recordsAffected, out Exception error)
        {
            Boolean retVal = false;
            error = null;
            recordsAffected = -1;

            if (m_commandInfoList != null && commandIdentifier < m_commandInfoList.Count)
            {
                recordsAffected = m_commandInfoList[commandIdentifier].NumRowsAffected;
                retVal = true;

                CommandInfo cmdInfo = m_commandInfoList[commandIdentifier];
                if (cmdInfo.Errors != null)
                {
                    error = new PsqlException(cmdInfo.Errors);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the clone taken at AddCommand, not the caller's original parameter object.
        /// </summary>
        internal DbParameter GetParameter(int commandIndex, int parameterIndex)
        {
            CommandInfo cmdInfo = m_commandInfoList[commandIndex];
            return cmdInfo.Parameters[parameterIndex];
        }

        /// <summary>
        /// Disposes each entry's command and closes and nulls its session's cache and statement,
        /// then empties both lists so the batch can be refilled.
        /// </summary>
        internal void Clear()
        {
            if (m_parameters != null)
            {
                m_parameters.Clear();
            }
           
            for (int i = 0; i <  m_commandInfoList.Count; i++ )
            {
                if (m_commandInfoList[i].m_parameters != null)
                {
                    m_commandInfoList[i].m_parameters.Clear();
                }
                if (m_commandInfoList[i].Command != null)
                {
                    m_commandInfoList[i].Command.Dispose();
                }

                if (m_commandInfoList[i].Command.Session.m_cache != null)
                {
                    m_commandInfoList[i].Command.Session.m_cache.Close();
                    m_commandInfoList[i].Command.Session.m_cache = null;
                }

                if (m_commandInfoList[i].Command.Session.m_stmt != null)
                {
                    m_commandInfoList[i].Command.Session.m_stmt.Close();
                    m_commandInfoList[i].Command.Session.m_stmt = null;
                }
            }
            if (m_commandInfoList != null) {
                m_commandInfoList.Clear();
            }
            if (m_nativeCommands != null)
            {
                m_nativeCommands.Clear();
            }
            m_recordsAffected = 0;
        }

        /// <summary>
        /// Only drops references; commands are disposed by Clear, not here.
        /// </summary>
        public void Dispose()
        {
            m_connection = null;
            m_parameters = null;
            m_commandInfoList = null;
            m_nativeCommands = null;
        }

        /// <summary>
        /// Copies each entry's cloned parameters into its own collection, which is created the
        /// first time it is needed.
        /// </summary>
        private void BuildParameterCollection()
        {
            int startPos = 0;
            for (int i = 0; i < m_commandInfoList.Count; i++)
            {
                CommandInfo commandInfo = m_commandInfoList[i];
                int numParams = commandInfo.Parameters.Length;
                if (m_commandInfoList[i].m_parameters == null)
                {
                    m_commandInfoList[i].m_parameters = new PsqlParameterCollection();
                }
                for (int j = 0; j < numParams; j++)
                {
                    PsqlParameter param = commandInfo.Parameters[j];
                    m_commandInfoList[i].m_parameters.Add(param);
                }
                
                // Zero makes each command read its markers from the start of its own collection.
                m_commandInfoList[i].ParamStart = 0;
                startPos += numParams;
            }
        }

        /// <summary>
        /// Gets a cursor on the connection's session once, then executes every entry in order
        /// through its own command. An exception from one command stops the remaining commands.
        /// </summary>
        private int ExecuteBatch()
        {
            PsqlSession session = m_connection.Session;
            session.GetCursor();
            for (int i = 0; i < this.m_commandInfoList.Count; i++)
            {
                CommandInfo cmdInfo = m_commandInfoList[i];

                // Binds this entry's parameters before it runs.
                cmdInfo.Command.BatchSetParms(m_commandInfoList[i].m_parameters, cmdInfo.ParamStart, cmdInfo.NumParamMarkers);
                m_commandInfoList[i].NumRowsAffected = cmdInfo.Command.ExecuteNonQuery();
            }

            // Errors are added before warnings; the exception is thrown only when the combined
            // list is not empty.
            if (this.ErrorsOccurred)
            {
                PsqlErrorCollection errors = new PsqlErrorCollection();
                for (int j = 0; j < m_commandInfoList.Count; j++)
                {
                    CommandInfo cmdInfo = m_commandInfoList[j];
                    if (cmdInfo.Errors != null)
                    {
                        for (int k = 0; k < cmdInfo.Errors.Count; k++)
                        {
                            errors.Add(cmdInfo.Errors[k]);
                        }
                    }
                }
                for (int m = 0; m < m_commandInfoList.Count; m++)
                {
                    CommandInfo cmdInfo = m_commandInfoList[m];
                    if (cmdInfo.Warnings != null)
                    {
                        for (int k = 0; k < cmdInfo.Warnings.Count; k++)
                        {
                            errors.Add(cmdInfo.Warnings[k]);
                        }
                    }
                }

                if (errors.Count > 0)
                {
                    throw new PsqlException(errors);
                }
            }

            // Counts of -1 are left out of the sum. Example: counts 3, -1 and 2 return 5.
            int retVal = 0;
            for (int n = 0; n < m_commandInfoList.Count; n++)
            {
                int numRows = m_commandInfoList[n].NumRowsAffected;
                if (numRows != -1)
                {
                    retVal += numRows;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Holds one batch entry: its command, its shared parse results, its cloned parameters and
        /// the results of running it.
        /// </summary>
        internal sealed class CommandInfo
        {
            internal readonly PsqlParameter[] Parameters;
            internal readonly PsqlCommand Command;
            internal readonly String NativeSql;
            internal readonly Boolean IsProcedure;
            internal readonly BaseSQL Parser;
            internal readonly int NumParamMarkers;
            internal readonly CommonParameterMode EffectiveParameterMode;
            /// <summary>
            /// Null means the entry has no errors; Warnings follows the same rule.
            /// </summary>
            internal PsqlErrorCollection Errors;
            internal PsqlErrorCollection Warnings;
            /// <summary>
            /// Set from ExecuteNonQuery; a value of -1 is left out of the batch total.
            /// </summary>
            internal int NumRowsAffected;
            internal int ParamStart;
            internal PsqlParameterCollection m_parameters;

            internal CommandInfo(PsqlCommand command, String nativeSql, Boolean isProcedure, BaseSQL parser, int numParamMarkers, CommonParameterMode effectiveParameterMode)
            {
                // Clone the parameters.
                //
                PsqlParameter[] parms = new PsqlParameter[command.Parameters.Count];
                // Each parameter is cloned through ICloneable, so later changes to the command's
                // parameters do not affect this entry.
                for (int i = 0; i < parms.Length; i++)
                {
                    PsqlParameter parm = command.Parameters[i];
                    parms[i] = (parm as ICloneable).Clone() as PsqlParameter;
                }

                this.Command = command;
                this.Parameters = parms;
                this.NativeSql = nativeSql;
                this.IsProcedure = isProcedure;
                this.Parser = parser;
                this.NumParamMarkers = numParamMarkers;
                this.EffectiveParameterMode = effectiveParameterMode;
            }
        }
    }

    #endregion PsqlBatchCommand
}
