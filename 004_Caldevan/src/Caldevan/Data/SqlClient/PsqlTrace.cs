using System;


using Core.Common;


namespace Caldevan.Data.SqlClient
{
    /// <summary>Provides support for debug tracing in this provider.</summary>
    /// <remarks>
    /// <para>
    /// Use this class in your code to control tracing of the
    /// TalraRa Connect for ADO.NET provider for Caldevan.SQL.
    /// Tracing is turned off if the value of <c>EnableTrace</c> is zero.
    /// Tracing is turned on if the value is greater than zero.
    /// Disable tracing when appropriate to avoid
    /// generating unnecessarily large files.
    /// </para>
    /// </remarks>
    /// <example>
    /// <code lang="VB">
    /// <![CDATA[
    /// Imports System
    /// Imports Caldevan.Data.SqlClient
    /// ' Set the trace options.
    /// PsqlTrace.EnableTrace = 1
    /// ' Execute actions.
    /// ' ...
    /// ' Reset the trace options.
    /// PsqlTrace.EnableTrace = 0
    /// ]]>
    /// </code>
    /// </example>
    /// <example>
    /// <code lang="CS">
    /// using System;
    /// using Caldevan.Data.SqlClient;
    /// // Set the trace options.
    /// PsqlTrace.EnableTrace = 1;
    /// 
    /// // Execute actions.
    /// // ...
    /// 
    /// // Reset the trace options.
    /// PsqlTrace.EnableTrace = 0;
    /// </code>
    /// </example>
    public class PsqlTrace
    {
        /// <summary>The current revision of the class.</summary>
        internal const string SourceRevision = "$Revision$";

        /// <summary>The build id of the source files.</summary>
        private const string BuildId = "0001";

        /// <summary>Gets or sets the trace level; zero turns tracing off.</summary>
        public static int EnableTrace
        {
            // Reads the shared level kept by TraceLog, so the value is process wide, not per
            // connection.
            get { return TraceLog.TraceLevel; }
            set
            {
                // Both the stored level and the logger setting are updated; all trace checks
                // elsewhere test TraceLevel greater than zero, so a negative value also turns
                // tracing off.
                TraceLog.TraceLevel = value;
                TraceLog.SetTraceLevel(value);
            }
        }

        /// <summary>Writes an exception the provider is about to throw to the trace log.</summary>
        internal static void Exception(System.Exception exception)
        {
            TraceLog.LogError(exception);
        }

        /// <summary>Writes the message of an exception the provider is about to throw.</summary>
        internal static void Exception(string message)
        {
            TraceLog.WriteMessage("Exception: {0}", message);
        }

        /// <summary> Dumps the footprints for the trace file.</summary>
        /// <remarks>
        /// <para>Each source file in the product has a footprint that will be written
        /// to the console when this method is called. The footprint is the
        /// revision number of a particular file.</para>
        /// </remarks>
        public static void DumpFootprints()
        {
            // Writes to standard output, not to the trace file, and does so whatever the trace
            // level is.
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
            Console.WriteLine("CaldevanTableNameParser.cs $Revision$");
            // This line and the next print the revision constants of the classes themselves; the
            // other lines print fixed text.
            Console.WriteLine("CaldevanTrace.cs " + SourceRevision);
            Console.WriteLine("CaldevanTransaction.cs " + PsqlTransaction.SourceRevision);
            Console.WriteLine("CaldevanUtility.cs $Revision$");
            TraceLog.NoOp();
            Console.WriteLine();
        }
    }
}
