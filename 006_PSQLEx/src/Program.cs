/*
 * Runs one SQL query for a tile and writes its result twice: as JavaScript variable assignments in
 * the result file and as a CSV file beside it. Main reads eight arguments, starts TimerToCancel on
 * a second thread, substitutes environment placeholders into the query text, executes it and
 * passes every cell through ProcessSqlData to get a JSON-ready value and a CSV cell. The shared
 * ManualResetEvent is set once all rows are read; until then the watcher thread ends the whole
 * process if it acquires the named mutex. Errors go through LogThis, which overwrites the result
 * file with an error variable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using Caldevan.Data.SqlClient;


namespace PSQLEx
{
    class Program
    {
        /// <summary>
        /// Set by Main after the last row is read; TimerToCancel waits on it as handle index 1, so
        /// a signal here lets the watcher return instead of exiting the process.
        /// </summary>
        private static readonly ManualResetEvent ManualResetEvent = new ManualResetEvent(false);
        /// <summary>
        /// Built from the tile id and an environment value; acquiring this mutex is what the
        /// watcher treats as the stop signal.
        /// </summary>
        private static String _mutexName;
        private static String _resultPath;
        /// <summary>
        /// True when args[6] is "0": values are grouped per column under "var col" instead of per
        /// row under "var data".
        /// </summary>
        private static Boolean _needsChartOutput;
        private static Boolean _needsFormatting;
        private static Thread _thread;
        private static PsqlConnection _psqlConnection;
        private static PsqlDataReader _psqlReader;
        public static PsqlCommand PsqlCommand { get; set; }

        static void Main(string[] args)
        {
            try
            {
                LogFile.Append("-------------------------------------------------------------------");
                if (args.Count() != 8)
                {
                    LogThis("Not enough parameters were used to launch PSQLEx.", null);
                }

                // Argument order: 0 tile id, 1 title, 2 result .js path, 3 query file path, 4
                // database name, 5 host, 6 output mode, 7 formatting flag.
                String tileTitle = args[1];
                String sqlCommandPath = args[3];
                String connectionString = "DatabaseName=" + args[4] + ";Host=" + args[5];
                _resultPath = args[2];
                _needsChartOutput = args[6] == "0";
                _needsFormatting = args[7] == "1";
                // Backslashes and spaces in the environment value become underscores, so tile 42
                // with value "A B\C" gives "ClMutexTile_42_A_B_C"; a non-numeric id throws in
                // Convert.ToInt64 and is handled by the catch below.
                _mutexName = string.Format("ClMutexTile_{0}_{1}", Convert.ToInt64(args[0]), Environment.GetEnvironmentVariable("ClProdName").Replace('\\', '_').Replace(' ', '_'));

                LogFile.Append("TileId:     " + args[0]);
                LogFile.Append("TileTItle:  " + args[1]);
                LogFile.Append("ResultPath: " + args[2]);
                LogFile.Append("SQLcommand: " + args[3]);
                LogFile.Append("DBName:     " + args[4]);
                LogFile.Append("Host:       " + args[5]);
                LogFile.Append("IsTable:    " + args[6]);
                LogFile.Append("NeedFormat: " + args[7]);

                LogFile.Append("Starting connection thread.");
                // The watcher starts before the query runs so a stop request can end the process
                // while ExecuteReader or the row loop is still busy.
                _thread = new Thread(TimerToCancel);
                _thread.Start();

                LogFile.Append("Read SQL command file.");
                String commandLines = File.ReadAllText(sqlCommandPath, Encoding.Default);


                // Each %ClYearDir% or %ClCurYear% token is replaced with the environment variable
                // of the same name; a token whose variable is missing or empty ends the run with
                // an empty result file and no CSV.
                foreach (String placeholder in new[] { "ClYearDir", "ClCurYear" })
                {
                if (commandLines.Contains("%" + placeholder + "%"))
                    {
                        if (String.IsNullOrEmpty(Environment.GetEnvironmentVariable(placeholder)))
                        {
                            // We may be in a focus pour exercice courant mode.  Just write null results to the text file.
                            WriteEmptyResultFile();
                            return;
                        }

                        commandLines = commandLines.Replace("%" + placeholder + "%", Environment.GetEnvironmentVariable(placeholder));
                    }
                }

                LogFile.Append("Connect to Database.");
                _psqlConnection = new PsqlConnection(connectionString);
                _psqlConnection.Open();

                LogFile.Append("Executing statement.");
                PsqlCommand = new PsqlCommand(commandLines, _psqlConnection)
                {
                    CommandTimeout = 300 // seconds
                };
                _psqlReader = PsqlCommand.ExecuteReader();

                // An empty result set writes only the empty .js variables; the finally block still
                // closes the reader and aborts the watcher.
                if (!_psqlReader.HasRows)
                {
                    // Nothing to see: write null results to the text file.
                    WriteEmptyResultFile();
                    return;
                }


                LogFile.Append("Building output files.");
                var stringBuilder = new StringBuilder();
                List<object> tempJson;

                //Write the header with the title
                stringBuilder.Append(EscapeToCsv(tileTitle) + Environment.NewLine + Environment.NewLine);

                //Columns count is indeterminated yet, we put it as the SQLreader FieldCount
                if (_needsChartOutput)
                {
                    // Chart mode is column-major: one inner list per column, so 2 columns by 3
                    // rows yields two lists of three values.
                    tempJson = new List<object>(_psqlReader.FieldCount);
                    for (int l = 0; l < _psqlReader.FieldCount; l++)
                    {
                        ((List<object>)tempJson).Add(new List<object>());
                    }
                }
                else
                {
                    // Table mode fills this row by row instead: 3 rows by 2 columns yields three
                    // lists of two values.
                    tempJson = new List<object>();
                }

                List<object> header = new List<object>(_psqlReader.FieldCount);
                var tempCsv = new List<string>(_psqlReader.FieldCount);
                for (var l = 0; l < _psqlReader.FieldCount; l++)
                {
                    //Obtains the header data
                    object tempHtml;
                    string csv;

                    // Column names are passed as VARCHAR so they come back HTML-escaped for hdrrow
                    // and quoted for the CSV header.
                    ProcessSqlData(_psqlReader.GetName(l), "VARCHAR", out tempHtml, out csv);
                    header.Add(tempHtml);
                    tempCsv.Add(csv);
                }

                // CSV cells are joined with the current culture's list separator, e.g. ";" under a
                // French culture and "," under en-US; the switch to en-US comes only after all CSV
                // text is built, so CSV numbers and dates keep the original culture.
                stringBuilder.Append(string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, tempCsv) + Environment.NewLine);

                while (_psqlReader.Read())
                {
                    tempCsv = new List<string>();
                    var data = new List<object>();

                    for (var l = 0; l < _psqlReader.FieldCount; l++)
                    {
                        object tempHtml;
                        String csv;

                        // Each cell yields two forms: tempHtml goes into the JSON structure and
                        // csv into the CSV line.
                        ProcessSqlData(_psqlReader[l], _psqlReader.GetDataTypeName(l), out tempHtml, out csv);

                        if (_needsChartOutput)
                        {
                            ((List<object>)tempJson[l]).Add(tempHtml);
                        }
                        else
                        {
                            data.Add(tempHtml);
                        }
                        tempCsv.Add(csv);
                    }

                    if (!_needsChartOutput)
                    {
                        tempJson.Add(data);
                    }

                    stringBuilder.Append(string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, tempCsv) + Environment.NewLine);
                }
                var lines = new List<string>();

                var serializer = new JavaScriptSerializer();

                //Make sure html serialization ouputs the "." as decimal point and not the system specific one.
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
                // The prefix follows the mode: "var data = " for row lists, "var col = " for
                // column lists.
                lines.Add((!_needsChartOutput ? "var data = " : "var col = ") + serializer.Serialize(tempJson) + ";");

                if (_needsFormatting)
                {
                    // Format descriptors come from the reader's field types, one per column, in
                    // column order.
                    lines.Add("var format = " + serializer.Serialize(GetFormatLineList(_psqlReader)) + ";");
                    lines.Add("var hdrrow = " + serializer.Serialize(header) + ";");
                }

                //We have finished the database reading.            
                ManualResetEvent.Set();

                LogFile.Append("Writing .js file.");
                File.WriteAllLines(_resultPath, lines, Encoding.UTF8);

                LogFile.Append("Writing .csv file.");
                File.WriteAllText(Path.ChangeExtension(_resultPath, "csv"), stringBuilder.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // Any failure replaces the result file content with an error variable through
                // LogThis.
                LogThis(ex.Message, ex.StackTrace);
            }
            finally
            {
                try
                {
                    // The null-conditional closes cover failures that happen before the connection
                    // or reader was created.
                    _psqlReader?.Close();
                    _psqlConnection?.Close();
                }
                catch (Exception ex2)
                {
                    LogThis(ex2.Message, ex2.StackTrace);
                }

                // The watcher is still blocked whenever the event was never set, as on the early
                // returns and on exceptions; aborting it lets the process end.
                if (_thread != null && _thread.IsAlive)
                {
                    _thread.Abort();
                }
            }

            LogFile.Append("Done.");
        }

        /// <summary>
        /// Wait until the datatable data is read or until the user has sent the stop signal
        /// If user has request a query stop, the process will stop
        /// </summary>
        static void TimerToCancel()
        {
            Mutex mutexToWaitFor = null;
            try
            {
                // If the mutex cannot be opened, the error is written through LogThis and the
                // whole process ends with exit code 0.
                mutexToWaitFor = Mutex.OpenExisting(_mutexName);
            }
            catch (Exception ex)
            {
                LogThis(ex.Message, ex.StackTrace);
                Environment.Exit(0);
            }

            //Mutex is free && Read SQL data has ended
            if (WaitHandle.WaitAny(new WaitHandle[] { mutexToWaitFor, ManualResetEvent }) != 1)
            {
                // WaitAny returns 1 only for the event; index 0 means this thread acquired the
                // mutex, and when both are signaled WaitAny reports the lower index, so the
                // process exits mid-run with code 0.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Map datatype into a variable capable to hold it,
        /// Parses directly to javascript variable nulls also
        /// </summary>
        /// <param name="data">data to map into object</param>
        /// <param name="dataTypeName">variable datatype name</param>
        /// <param name="dataHtml">returned object data</param>
        static void ProcessSqlData(object data, String dataTypeName, out object dataHtml, out String dataCsv)
        {
            // Both outputs default to the empty string, which is what NULL cells and an empty type
            // name return, so a NULL becomes "" in the JSON and an empty CSV cell.
            dataHtml = String.Empty;
            dataCsv = String.Empty;

            if (data == DBNull.Value)
            {
                return;
            }
            if (String.IsNullOrEmpty(dataTypeName))
            {
                return;
            }

            switch (dataTypeName)
            {
                case "VARCHAR":
                case "CHAR":
                    // Text is HTML-escaped for the JSON side and quoted for the CSV side.
                    dataHtml = EscapeToHtml(data.ToString());
                    dataCsv = EscapeToCsv(data);
                    return;

                case "DATE":
                case "TIME":
                    // Dates and times are formatted with the current culture's short patterns
                    // before escaping, so the JSON holds a string rather than a DateTime.
                    var x = (dataTypeName == "TIME" ?
                        ((DateTime)data).ToShortTimeString() :
                        ((DateTime)data).ToShortDateString());
                    dataHtml = EscapeToHtml(x);
                    dataCsv = EscapeToCsv(x);
                    return;

                case "BCLOB":
                    // BCLOB values go to JSON unchanged and leave the CSV cell empty.
                    dataHtml = data;
                    return;

                default:
                    // Other types, numbers among them, stay as objects so the serializer writes
                    // them with en-US formatting; the CSV gets their quoted ToString in the
                    // culture current at that point.
                    dataHtml = data;
                    dataCsv = EscapeToCsv(data);
                    return;
            }
        }

        /// <summary>
        /// For each column of the query it returns the format description
        /// </summary>
        /// <param name="reader">readeer with data to format</param>
        static List<FormatLine> GetFormatLineList(IDataRecord reader)
        {
            var formatResult = new List<FormatLine>();

            for (var i = 0; i < reader.FieldCount; i++)
            {
                // Matches on the full .NET type name of each column.
                switch (reader.GetFieldType(i).ToString())
                {
                    case "System.Byte":
                    case "System.SByte":
                    case "System.Int16":
                    case "System.Int32":
                    case "System.Int64":
                    case "System.UInt16":
                    case "System.UInt32":
                    case "System.UInt64":
                    case "System.Single":
                        // Integer types and Single: right-aligned, no image, 0 decimals, no
                        // separator.
                        formatResult.Add(new FormatLine("right", false, 0, false));
                        break;

                    case "System.Double":
                        // Double: right-aligned, 2 decimals, separator on.
                        formatResult.Add(new FormatLine("right", false, 2, true));
                        break;

                    case "System.Boolean":
                        // Boolean: centered with image set; decimals and separator stay null, as
                        // in the default case.
                        formatResult.Add(new FormatLine("center", true, null, null));
                        break;

                    default:
                        // Every other type, System.Decimal and System.String included, is
                        // left-aligned.
                        formatResult.Add(new FormatLine("left", false, null, null));
                        break;
                }
            }
            return formatResult;
        }

        /// <summary>
        /// Write a file with no results
        /// </summary>
        static void WriteEmptyResultFile()
        {
            var emptySource = new List<String>();
            // Chart mode writes only "var col = null;" even when formatting is requested; table
            // mode writes an empty data array plus empty format and hdrrow arrays when formatting
            // is on. No CSV file is written here.
            if (_needsChartOutput)
            {
                emptySource.Add("var col = null;");
            }
            else
            {
                emptySource.Add("var data = [ ];");
                if (_needsFormatting)
                {
                    emptySource.Add("var format = [ ];");
                    emptySource.Add("var hdrrow = [ ];");
                }
            }
            File.WriteAllLines(_resultPath, emptySource, Encoding.UTF8);
        }

        /// <summary>
        /// Escape input html text
        /// </summary>
        static String EscapeToHtml(String input)
        {
            // SecurityElement.Escape replaces <, >, &, " and ' with XML entities.
            return SecurityElement.Escape(input);
        }

        /// <summary>
        /// Escape input CSV text
        /// </summary>
        static String EscapeToCsv(object input)
        {
            // Wraps the text in double quotes and doubles embedded ones: a"b becomes "a""b".
            return "\"" + input.ToString().Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Log the message into de .psqlEx.js file
        /// the file will display the log in red color
        /// </summary>
        /// <param name="message"> Message to log </param>
        static void LogThis(String message, String stackTrace)
        {
            try
            {
                // Store error in the result file
                File.WriteAllText(_resultPath, "var error = '<pre>" + SecurityElement.Escape(message).Replace("\n", "<br />\\").Replace("\r", "") + "</pre>';", Encoding.UTF8);

                // Store error in psqlex error log
                var errorFile = new StreamWriter(Environment.GetEnvironmentVariable("ClDataDir") + "\\" + Environment.GetEnvironmentVariable("ClDossierDir") + "\\PsqlErr.log", true);
                // Each entry is the local timestamp, a tab and the message, followed by the stack
                // trace when one was given.
                errorFile.WriteLine(DateTime.Now + "\t" + message);
                if (stackTrace != null)
                {
                    errorFile.WriteLine(stackTrace);
                }
                errorFile.Close();
            }
            catch (Exception)
            {
                // Unable to log to custom log file
                // Unable to write result file
            }
        }
    }
}
