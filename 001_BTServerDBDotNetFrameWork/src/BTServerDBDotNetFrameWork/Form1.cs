/*
 * Runs a small TCP front end for a database and a form to drive it. Text arriving through
 * AsynchronousSocketListener reaches Socket_OnReceive, which reads a JSON command, runs its SQL
 * through ExecuteQuery or ExecuteNonQuery and returns a JSON reply. Each database helper opens its
 * own connection, runs one statement and closes it, so no connection is shared between requests.
 * The printReader family turns an open data reader into text, JSON-like text or a list of string
 * dictionaries. The Start/Stop button and the form's close event use the isListen flag to decide
 * whether the listener must be started or stopped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Net.Sockets;
using System.IO;
using Caldevan.Data.SqlClient;
using System.Data.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using BTServerDB.lib;
using BTServerDBDotNetFrameWork2.Properties;

namespace BTServerDBDotNetFrameWork
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Kept as a string so it can go straight into log text; it is parsed to an int only at
        /// StartListening, where a non-numeric value would make Int32.Parse throw.
        /// </summary>
        private const string _DEF_LISTEN_PORT = "11433";

        public const string _SW_NAME = "BTServerLib - v.";
        public const string _SW_VERSION = "1.0.0";

        protected lib.LogWriter logger = lib.LogWriter.getInstance();

        private AsynchronousSocketListener socket;
        /// <summary>
        /// True after Start has been clicked and before Stop; only btnStartStopServer_Click changes
        /// it, and Form1_FormClosed reads it.
        /// </summary>
        private bool isListen = false;

        public Form1()
        {
            InitializeComponent();

            // Both handlers are attached here in the constructor, so they are in place before the
            // first StartListening call.
            socket = new AsynchronousSocketListener(this);
            socket.OnReceive += new AsynchronousSocketListener.Receive(Socket_OnReceive);
            socket.OnStateChanged += new AsynchronousSocketListener.StateChanged(Socket_OnStateChanged);
        }

        /// <summary>
        /// Each state picks a colour; Listen, Accepted and Stop also write a log line, while Busy
        /// writes none.
        /// </summary>
        private void Socket_OnStateChanged(AsynchronousSocketListener.ConnectionState state)
        {
            Color col = Color.Red;

            switch (state)
            {
                case AsynchronousSocketListener.ConnectionState.Listen:
                    col = Color.Green;
                    logger.Info("TCP server start listen on port " + _DEF_LISTEN_PORT);
                    break;
                case AsynchronousSocketListener.ConnectionState.Accepted:
                    col = Color.Orange;
                    logger.Info("Connection established.");
                    break;
                case AsynchronousSocketListener.ConnectionState.Busy:
                    col = Color.Blue;
                    break;
                case AsynchronousSocketListener.ConnectionState.Stop:
                    col = Color.Red;
                    logger.Warn("TCP server stopped.");
                    break;
            }
        }

        private string Socket_OnReceive(string content)
        {
            logger.Debug("Received : " + content.Length + " chars");

            // This default is the reply whenever deserialization throws, the command is unknown or
            // any later step throws.
            string response = "{\"status\":\"ERROR\", \"error\":\"INVALID COMMAND\"}";

            try
            {
                JsonBtCommand command = JsonConvert.DeserializeObject<JsonBtCommand>(content);
                // If conn_str is missing, ToString throws; the catch below logs it and the default
                // error reply goes back.
                string connection_string = command.conn_str.ToString();

                switch (command.cmd)
                {
                    case "QUERY":
                        // Null means the connection could not open or the reader threw; an empty
                        // list means the query ran and matched no rows, which still counts as
                        // SUCCESS.
                        var query_result = ExecuteQuery(connection_string, command.sql);
                        var query_ack = new JsonResponseQuery { cmd = "QUERY_ACK", status = (query_result != null ? "SUCCESS" : "ERROR"), error = (query_result != null ? "" : "QUERY FAILED"), data = query_result };
                        response = JsonConvert.SerializeObject(query_ack, Formatting.Indented);
                        break;
                    case "EXECUTE":
                        int affected_rows = ExecuteNonQuery(connection_string, command.sql);
                        // Status follows the count alone: an UPDATE touching 3 rows gives SUCCESS,
                        // while 0 rows, a caught execution error (count stays 0) or -1 from a
                        // failed open all give ERROR with an empty error text.
                        var execute_ack = new JsonResponseExecute { cmd = "EXECUTE_ACK", status = (affected_rows > 0 ? "SUCCESS" : "ERROR"), affected_rows = affected_rows, error = "" };
                        response = JsonConvert.SerializeObject(execute_ack, Formatting.Indented);
                        break;
                    default:
                        logger.Warn("Invalid command " + command.cmd);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged; the caller gets the default reply without the
                // exception text.
                logger.Log(ex.ToString());
            }

            // Every reply, including the default error, ends with three newline characters.
            return response + "\n\n\n";
        }

        /// <summary>
        /// Runs a fixed query and logs its JSON-like output, then a fixed UPDATE whose row count is
        /// ignored.
        /// </summary>
        private void btnTestDb_Click(object sender, EventArgs e)
        {
            string connection_string = "Host=localhost;Port=1583;Database=DEMODATA;";
            string sql = "SELECT * FROM Billing";

            StringWriter writer = new StringWriter();

            ExecuteQuery(connection_string, sql, writer);

            logger.Debug(writer.ToString());

            sql = "UPDATE Billing SET Comments='test5' WHERE Student_ID=100062607";
            ExecuteNonQuery(connection_string, sql);
        }

        /// <summary>
        /// Returns the buffered text and empties the same writer by zeroing its StringBuilder
        /// length, so the writer can be reused.
        /// </summary>
        private string flush(StringWriter writer)
        {
            string content = writer.ToString();

            logger.Debug(content);
            writer.GetStringBuilder().Length = 0;

            return content;
        }

        /// <summary>
        /// Parses the string as key/value pairs, so Password and PWD are matched in any letter case
        /// and their values become asterisks. A malformed string throws ArgumentException, which
        /// turns into "&lt;invalid&gt;" so that logging never fails. The rebuilt string may be
        /// formatted differently from the input.
        /// </summary>
        private static string MaskConnectionString(string conn_str)
        {
            try
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder.ConnectionString = conn_str;

                foreach (string key in new[] { "Password", "PWD" })
                {
                    if (builder.ContainsKey(key))
                        builder[key] = "*****";
                }

                return builder.ConnectionString;
            }
            catch (ArgumentException)
            {
                return "<invalid>";
            }
        }

        /// <summary>
        /// Writes a plain-text table: a comma-separated header, a dashed divider, then one line per
        /// row.
        /// </summary>
        public void printReader(IDataReader reader, StringWriter writer)
        {
            bool have_more_rows;

            int i;

            int len = 0;
            bool first = true;

            for (i = 0; i < reader.FieldCount; i++)
            {
                if (!first)
                {
                    writer.Write(", ");
                }

                first = false;

                writer.Write(reader.GetName(i));
                len += reader.GetName(i).Length;
            }

            writer.WriteLine("");

            // The divider adds two characters per column: columns ID and Name give 6 + 2*2 = 10
            // dashes.
            for (i = 0; i < len + (reader.FieldCount * 2); i++)
            {
                writer.Write("-");
            }

            writer.WriteLine("");

            // With no rows, only the header and divider are written.
            do
            {
                have_more_rows = reader.Read();

                if (have_more_rows)
                {
                    first = true;

                    for (i = 0; i < reader.FieldCount; i++)
                    {
                        if (!first)
                        {
                            writer.Write(", ");
                        }

                        first = false;

                        if (reader.IsDBNull(i))
                        {
                            writer.Write("<null>");
                        }
                        else
                        {
                            string str;
                            object value = reader.GetValue(i);
                            // DateTime values use a fixed pattern down to milliseconds; other
                            // values use ToString, so number formats follow the current culture.
                            if (value is DateTime)
                                str = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff");
                            else
                                str = value.ToString();
                            writer.Write(str);
                        }
                    }

                    writer.WriteLine("");
                }

            } while (have_more_rows);
        }

        public void printReaderJson(IDataReader reader, StringWriter writer)
        {
            bool have_more_rows;
            bool first;

            int i;
            bool first_row = true;

            do
            {
                have_more_rows = reader.Read();

                if (have_more_rows)
                {
                    // A comma goes before every row except the first, so two rows come out as
                    // {...} newline ,{...} newline, with no surrounding brackets.
                    if (!first_row)
                    {
                        writer.Write(",");
                    }

                    writer.Write("{");

                    first_row = false;
                    first = true;

                    for (i = 0; i < reader.FieldCount; i++)
                    {
                        if (!first)
                        {
                            writer.Write(", ");
                        }

                        first = false;

                        if (reader.IsDBNull(i))
                        {
                            // Null columns get the bare text <null> without quotes.
                            writer.Write("\"{0}\":<null>", reader.GetName(i));
                        }
                        else
                        {
                            string str;
                            object value = reader.GetValue(i);
                            if (value is DateTime)
                                str = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff");
                            else
                                str = value.ToString();
                            // Names and values are inserted without escaping, and every non-null
                            // value is written as a quoted string.
                            writer.Write("\"{0}\":\"{1}\"", reader.GetName(i), str);
                        }
                    }

                    writer.WriteLine("}");
                }

            } while (have_more_rows);
        }

        /// <summary>
        /// Builds one dictionary per row, keyed by column name, with every value converted to a
        /// string.
        /// </summary>
        public List<Dictionary<string, string>> printReaderJsonObject(IDataReader reader)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>(); 

            bool have_more_rows;

            do
            {
                have_more_rows = reader.Read();

                if (have_more_rows)
                {
                    int i;
                    Dictionary<string, string> row = new Dictionary<string, string>();

                    for (i = 0; i < reader.FieldCount; i++)
                    {
                        if (reader.IsDBNull(i))
                        {
                            // A null column is stored as the text "<null>", the same as a text
                            // column whose value is "<null>".
                            row[reader.GetName(i)] = "<null>";
                        }
                        else
                        {
                            string str;
                            object value = reader.GetValue(i);
                            if (value is DateTime)
                                str = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff");
                            else
                                str = value.ToString();

                            // If two columns share a name, the later column's value replaces the
                            // earlier one in the row.
                            row[reader.GetName(i)] = str;
                        }
                    }

                    results.Add(row);
                }

            } while (have_more_rows);

            return results;
        }

        /// <summary>
        /// Writes the result into the caller's writer and returns nothing; open and read failures
        /// are only logged.
        /// </summary>
        private void ExecuteQuery(string conn_str, string sql, StringWriter writer)
        {
            logger.Debug("Connection string => " + MaskConnectionString(conn_str));
            logger.Debug("SQL => " + sql);

            PsqlConnection connection = new PsqlConnection(conn_str);

            try
            {
                connection.Open();
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                logger.Error(e.StackTrace);
                // On an open failure it returns before any command is built, leaving the writer
                // untouched.
                return;
            }

            PsqlCommand command = new PsqlCommand(sql, connection);

            try
            {
                PsqlDataReader reader = command.ExecuteReader();

                printReaderJson(reader, writer);

                // The reader is closed only when reading succeeds; the connection is closed below
                // after either outcome.
                reader.Close();
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                logger.Error(e.StackTrace);
            }

            connection.Close();
        }

        /// <summary>
        /// Returns null when the connection cannot open or the read throws, and otherwise a list
        /// that may be empty.
        /// </summary>
        private List<Dictionary<string, string>> ExecuteQuery(string conn_str, string sql)
        {
            List<Dictionary<string, string>> results = null;

            logger.Debug("Connection string => " + MaskConnectionString(conn_str));
            logger.Debug("SQL => " + sql);

            PsqlConnection connection = new PsqlConnection(conn_str);

            try
            {
                connection.Open();
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                logger.Error(e.StackTrace);
                return null;
            }

            PsqlCommand command = new PsqlCommand(sql, connection);

            try
            {
                PsqlDataReader reader = command.ExecuteReader();
                results = printReaderJsonObject(reader);
                reader.Close();
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                logger.Error(e.StackTrace);
            }

            connection.Close();

            return results;
        }

        /// <summary>
        /// Returns -1 when the connection cannot open, 0 after a caught execution error, and
        /// otherwise the provider's affected-row count. Only the message is logged on failure, not
        /// the stack trace.
        /// </summary>
        private int ExecuteNonQuery(string conn_str, string sql)
        {
            int num = 0;
            logger.Debug("Connection string => " + MaskConnectionString(conn_str));
            logger.Debug("SQL => " + sql);

            PsqlConnection connection = new PsqlConnection(conn_str);

            try
            {
                connection.Open();
            }
            catch (Exception e)
            {
                logger.Error(e.Message);

                return -1;
            }

            PsqlCommand command = new PsqlCommand(sql, connection);

            try
            {
                num = command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
            }

            connection.Close();

            return num;
        }

        /// <summary>
        /// Being async void, the handler continues after StartListening's task completes, and only
        /// then flips isListen and the button text.
        /// </summary>
        private async void btnStartStopServer_Click(object sender, EventArgs e)
        {
            if (isListen)
            {
                socket.StopListening();
            }
            else
            {
                await socket.StartListening(Int32.Parse(_DEF_LISTEN_PORT));
            }

            isListen = !isListen;

            btnStartStopServer.Text = isListen ? "Stop" : "Start";
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The listener is stopped only when the last toggle left it running.
            if (isListen)
                socket.StopListening();
        }
    }
}
