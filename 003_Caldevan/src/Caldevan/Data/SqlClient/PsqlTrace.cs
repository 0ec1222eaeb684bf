/*
 * Public switch for the provider's diagnostic tracing, plus a console dump of the build ID and
 * file revision info. EnableTrace reads and writes DiagnosticTrace.TraceLevel, which the
 * transaction code compares against 0 before tracing.
 */
using System;
using Caldevan.Data.Common;
using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Enable Caldevan.Data.SqlClient trace logging.
    /// </summary>
    public class PsqlTrace
    {
        internal const string Revision = "$Revision$";

        /// <summary>
        /// Get or set the trace flags.
        /// </summary>
        public static int EnableTrace
        {
            get
            {
                return DiagnosticTrace.TraceLevel;
            }

            set
            {
                // The value is stored in TraceLevel and also passed to SetTraceLevel. Commit and
                // Rollback trace only when it is greater than 0.
                DiagnosticTrace.TraceLevel = value;
                DiagnosticTrace.SetTraceLevel(value);
            }
        }

        private const string BuildId = "0001";

        /// <summary>
        /// Dump list of source files and version numbers.
        /// </summary>
        public static void DumpFootprints()
        {
            // Writes only to Console: a header line, the build ID, a blank line, then one line per
            // source file name with its revision.
            Console.WriteLine("TalraRa Connect.NET Caldevan Provider");
            Console.WriteLine("Build ID = " + BuildId);
            Console.WriteLine();
            Console.WriteLine("CaldevanColumn.cs $Revision$");
            Console.WriteLine("CaldevanColumnCollection.cs $Revision$");
            Console.WriteLine("CaldevanCommand.cs $Revision$");
            Console.WriteLine("CaldevanCommandBuilder.cs $Revision$");
            Console.WriteLine("CaldevanConnection.cs $Revision$");
            Console.WriteLine("CaldevanDataAdapter.cs $Revision$");
            Console.WriteLine("CaldevanDataReader.cs $Revision$");
            Console.WriteLine("CaldevanError.cs $Revision$");
            Console.WriteLine("CaldevanErrorCollection.cs $Revision$");
            Console.WriteLine("CaldevanException.cs $Revision$");
            Console.WriteLine("CaldevanInfoMessageEventArgs.cs $Revision$");

            Console.WriteLine("CaldevanParameter.cs $Revision$");
            Console.WriteLine("PsqlParameterCollection.cs $Revision$");
            Console.WriteLine("CaldevanSession.cs $Revision$");
            // These four lines take the revision from each class's own Revision constant; the
            // other file lines are fixed text. The printed file names need not match the class
            // names.
            Console.WriteLine("CaldevanTableNameParser.cs " + TableNameParser.Revision);

            Console.WriteLine("CaldevanTrace.cs " + PsqlTrace.Revision);
            Console.WriteLine("CaldevanTransaction.cs " + PsqlTransaction.Revision);
            Console.WriteLine("CaldevanUtility.cs " + MessageLookup.Revision);
            // Called after the file list and before the closing blank line.
            DiagnosticTrace.Reserved();
            Console.WriteLine();
        }
    }
}
