/*
 * Drives Form1 as a user would. Each test instance starts the form on its own STA thread with a
 * message loop, waits until it is shown, and reads controls or clicks buttons through Invoke. Send
 * starts the form's TCP server on port 11433, writes one request ending in three newlines and
 * reads the whole answer. LogSinceStart reads the form's log from the length recorded at
 * construction, so each test checks only lines written since it began. FactWhenPortFreeAttribute
 * skips the one test that needs a second server on fixed port 1583 when that port is taken.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BTServerDBDotNetFrameWork;
using Caldevan.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The window program (001) as a user runs it: Form1 in its own message loop, its buttons clicked,
    /// commands sent to its port 11433 like a client. One collection, so no two tests share the port at once.
    /// </summary>
    [Collection("server")]
    public class WindowTests : IDisposable
    {
        /// <summary>
        /// Fixed in the form, which is why every test here shares one collection rather than
        /// running in parallel.
        /// </summary>
        private const int ListenPort = 11433;
        private static readonly string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BTServerDB.log");

        private readonly StandInServer _server;
        private readonly Thread _ui;
        /// <summary>
        /// A byte offset into the log, 0 when the file does not exist yet.
        /// </summary>
        private readonly long _logMark;
        /// <summary>
        /// Assigned on the UI thread. The constructor waits for Shown, so the field is set before
        /// any test uses it.
        /// </summary>
        private Form1 _form;

        public WindowTests(StandInServer server)
        {
            _server = server;
            _logMark = File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;
            var shown = new ManualResetEventSlim();
            // Windows Forms needs an STA thread. IsBackground keeps a stuck message loop from
            // holding the test process open.
            _ui = new Thread(() =>
            {
                _form = new Form1();
                _form.Shown += (s, e) => shown.Set();
                Application.Run(_form);
            });
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.IsBackground = true;
            _ui.Start();
            Assert.True(shown.Wait(30000), "the window did not open");
        }

        public void Dispose()
        {
            // Close must run on the UI thread. Closing ends Application.Run, and the Join is
            // bounded at 10 s.
            _form.BeginInvoke((Action)_form.Close);
            _ui.Join(10000);
        }

        [Fact]
        public void WindowOpensWithItsTwoButtons()
        {
            Assert.Equal("BTServerLib", On(() => _form.Text));
            Assert.Equal("Test DB", On(() => _form.Controls["btnTestDb"].Text));
            Assert.Equal("Start", On(() => _form.Controls["btnStartStopServer"].Text));
            Assert.True(On(() => _form.Visible && _form.Controls["btnTestDb"].Visible && _form.Controls["btnStartStopServer"].Visible));
        }

        [FactWhenPortFree(1583)]
        public void TestDbLogsTheBillingRowsThenUpdatesThem()
        {
            // Test DB connects only to localhost:1583, so the test starts its own server there and
            // disposes it at the end.
            using (var demo = new StandInServer(1583))
            {
                // Click waits through Invoke for the handler to return, and the log is read right
                // after.
                Click("btnTestDb");

                string log = LogSinceStart();
                Assert.Contains("SQL => SELECT * FROM Billing", log);
                // Logged rows quote each value and show NULL as <null>.
                Assert.Contains("\"Student_ID\":\"100062607\", \"Transaction_Number\":\"2\"", log);
                Assert.Contains("\"Comments\":\"Lab fee\"", log);
                Assert.Contains("\"Comments\":<null>", log);
                using (var connection = new PsqlConnection(demo.ConnectionString("DEMODATA")))
                {
                    connection.Open();
                    var command = new PsqlCommand("SELECT COUNT(*) FROM Billing WHERE Student_ID = ? AND Comments = ?", connection);
                    command.Parameters.AddWithValue("id", 100062607);
                    command.Parameters.AddWithValue("comments", "test5");
                    // The button's update leaves Comments set to 'test5' on both rows of this
                    // student.
                    Assert.Equal(2L, Convert.ToInt64(command.ExecuteScalar()));
                }
            }
        }

        [Fact]
        public void StartListensOnItsPortAndStopClosesIt()
        {
            Click("btnStartStopServer");
            Assert.Equal("Stop", On(() => _form.Controls["btnStartStopServer"].Text));
            // A successful connect proves the port is listening. After the second click,
            // connecting must throw.
            using (new TcpClient("127.0.0.1", ListenPort)) { }

            Click("btnStartStopServer");
            Assert.Equal("Start", On(() => _form.Controls["btnStartStopServer"].Text));
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", ListenPort));

            string log = LogSinceStart();
            int listen = log.IndexOf("[INFO] TCP server start listen on port 11433", StringComparison.Ordinal);
            Assert.True(listen >= 0, log);
            // Searching from the start line's index requires the stop warning to come after it.
            Assert.True(log.IndexOf("[WARN] TCP server stopped.", listen, StringComparison.Ordinal) > listen, log);
        }

        [Fact]
        public void QueryAnswersQueryAckWithTheRows()
        {
            // The answer gives every value as a string: the time with milliseconds, the money with
            // two decimals, and NULL as "<null>".
            JObject answer = JObject.Parse(Send(Command("QUERY", _server.Port,
                "SELECT Student_ID, Log, Amount_Owed, Comments FROM Billing WHERE Student_ID = 100119924")));

            Assert.Equal("QUERY_ACK", (string)answer["cmd"]);
            Assert.Equal("SUCCESS", (string)answer["status"]);
            Assert.True(JToken.DeepEquals(JArray.Parse(
                "[{'Student_ID':'100119924','Log':'2024-08-28 10:45:00.000','Amount_Owed':'1200.00','Comments':'<null>'}]"),
                answer["data"]), answer.ToString());
        }

        [Fact]
        public void QueryOfSameNamedColumnsAnswersTheRowsAndLogsNoPassword()
        {
            // Both columns share one name, so each row object holds a single key. The password in
            // conn_str must not appear in the log.
            JObject answer = JObject.Parse(Send(new JObject
            {
                ["cmd"] = "QUERY",
                ["conn_str"] = $"Host=localhost;Port={_server.Port};Database=DEMODATA;Password=Secret7;",
                ["sql"] = "SELECT b.Student_ID, c.Student_ID FROM Billing b JOIN Billing c ON c.Student_ID = b.Student_ID WHERE b.Student_ID = 100119924",
            }.ToString()));

            Assert.Equal("SUCCESS", (string)answer["status"]);
            Assert.True(JToken.DeepEquals(JArray.Parse("[{'Student_ID':'100119924'}]"), answer["data"]), answer.ToString());
            Assert.DoesNotContain("Secret7", LogSinceStart());
        }

        [Theory]
        [InlineData("WHERE Student_ID = 100062607", 2, "SUCCESS")]
        [InlineData("WHERE Student_ID = 1", 0, "ERROR")]
        public void ExecuteAnswersExecuteAckWithTheAffectedRows(string where, int rows, string status)
        {
            // Setting Amount_Paid to itself changes no values but still counts matched rows. That
            // gives 2 for this student, and 0 rows is reported as ERROR.
            JObject answer = JObject.Parse(Send(Command("EXECUTE", _server.Port, "UPDATE Billing SET Amount_Paid = Amount_Paid " + where)));

            Assert.Equal("EXECUTE_ACK", (string)answer["cmd"]);
            Assert.Equal(status, (string)answer["status"]);
            Assert.Equal(rows, (int)answer["affected_rows"]);
        }

        [Theory]
        [InlineData("{\"cmd\":\"DROP\",\"conn_str\":\"Host=localhost;\",\"sql\":\"x\"}", "{'status':'ERROR','error':'INVALID COMMAND'}", "[WARN] Invalid command DROP")]
        [InlineData("not json", "{'status':'ERROR','error':'INVALID COMMAND'}", "[ERROR] Newtonsoft.Json.JsonReaderException")]
        [InlineData("QUERY|1|SELECT 1", "{'cmd':'QUERY_ACK','status':'ERROR','error':'QUERY FAILED','data':null}", "[ERROR] ")]
        [InlineData("EXECUTE|1|UPDATE Billing SET Comments = Comments", "{'cmd':'EXECUTE_ACK','status':'ERROR','affected_rows':-1,'error':''}", "[ERROR] ")]
        [InlineData("QUERY|0|SELECT * FROM NoSuchTable", "{'cmd':'QUERY_ACK','status':'ERROR','error':'QUERY FAILED','data':null}", "[ERROR] no such table: NoSuchTable")]
        [InlineData("EXECUTE|0|UPDATE NoSuchTable SET a = 1", "{'cmd':'EXECUTE_ACK','status':'ERROR','affected_rows':0,'error':''}", "[ERROR] no such table: NoSuchTable")]
        public void FaultsGiveTheirErrorAnswerAndAreLogged(string request, string expected, string logged)
        {
            string[] parts = request.Split('|');
            if (parts.Length == 3) // cmd|port (1: nothing listens, 0: the stand-in)|sql
                request = Command(parts[0], parts[1] == "1" ? 1 : _server.Port, parts[2]);

            JToken answer = JToken.Parse(Send(request));

            Assert.True(JToken.DeepEquals(JToken.Parse(expected), answer), answer.ToString());
            Assert.Contains(logged, LogSinceStart());
        }

        /// <summary>
        /// Every request targets DEMODATA. Only the port varies, between the fixture's server and a
        /// port with no listener.
        /// </summary>
        private static string Command(string cmd, int port, string sql) => new JObject
        {
            ["cmd"] = cmd,
            ["conn_str"] = $"Host=localhost;Port={port};Database=DEMODATA;",
            ["sql"] = sql,
        }.ToString();

        /// <summary>Starts the window's server, sends one request as a client does and reads the answer to the end.</summary>
        private string Send(string request)
        {
            // Each test has a new form whose server starts stopped, so this one click starts it.
            // The 30 s ReceiveTimeout makes a missing answer fail the test instead of hanging it.
            Click("btnStartStopServer");
            using (var client = new TcpClient("127.0.0.1", ListenPort) { ReceiveTimeout = 30000 })
            {
                NetworkStream stream = client.GetStream();
                // Three newlines end a request. ReadToEnd returns only when the form closes the
                // connection, and the answer must carry the same ending.
                byte[] bytes = Encoding.UTF8.GetBytes(request + "\n\n\n");
                stream.Write(bytes, 0, bytes.Length);
                string answer = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                Assert.EndsWith("\n\n\n", answer);
                return answer;
            }
        }

        /// <summary>
        /// PerformClick returns nothing, so 0 is returned to fit On&lt;T&gt;.
        /// </summary>
        private void Click(string button) => On(() => { ((Button)_form.Controls[button]).PerformClick(); return 0; });

        /// <summary>
        /// Invoke runs the delegate on the UI thread, blocks until it finishes and returns its
        /// result as object, hence the cast.
        /// </summary>
        private T On<T>(Func<T> action) => (T)_form.Invoke(action);

        private string LogSinceStart()
        {
            // FileShare.ReadWrite lets the file be read while the form still holds it open for
            // writing.
            using (var file = new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                file.Seek(_logMark, SeekOrigin.Begin);
                return new StreamReader(file, Encoding.UTF8).ReadToEnd();
            }
        }
    }

    /// <summary>A fact that is skipped when something already listens on the port it needs (Test DB's fixed localhost:1583).</summary>
    public sealed class FactWhenPortFreeAttribute : FactAttribute
    {
        /// <summary>
        /// The probe runs when the attribute is constructed, before the test runs. It stops at once
        /// so the test's own server can bind the port.
        /// </summary>
        public FactWhenPortFreeAttribute(int port)
        {
            try
            {
                var probe = new TcpListener(IPAddress.Loopback, port);
                probe.Start();
                probe.Stop();
            }
            catch (SocketException)
            {
                // Setting Skip makes xUnit report the test as skipped instead of running it.
                Skip = $"port {port} is in use; Test DB connects to localhost:{port} only, so this test starts its own stand-in there";
            }
        }
    }
}
