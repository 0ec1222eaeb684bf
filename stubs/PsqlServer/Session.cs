// Stand-in for the database server that the provider talks to (a test tool; not part of the product).
// One client connection: greeting, then request -> reply, dispatched by the request's function code.
// Layouts follow the built client (Connector/*) and, where it is silent, the Lna rendering (shared/protocol.md).
using System.Globalization;
using System.Text;

namespace PsqlServer;

sealed class Stmt
{
    public int Handle;
    public string Sql;                 // prepared text (25) or last direct text (13)
    public List<Col> Prepared;         // columns described at Prepare
    public List<Result> Results;       // results of the last run
    public int ResultIndex, Next;      // current result, next row to fetch
    public int RowSet = Session.RowSetSize;   // rows per fetch batch: SetStmtOpt(9), else the Connect reply's rowSetSize
    public int BatchStart, PosRow = -1;
    public Dictionary<int, int> LongOffset = new();
    // data at execution (24/32)
    public List<object> Args;
    public bool Direct;
    public int PutTarget = -1;
    public MemoryStream Put;
    public object PutValue;
    public bool PutNull;
    public short PutType;
    public Result Cur => Results != null && ResultIndex < Results.Count ? Results[ResultIndex] : null;
}

sealed class Session(Stream stream, string peer, bool verbose)
{
    /// <summary>Default rows per fetch, sent as rowSetSize in the Connect reply; the built client never changes it.</summary>
    public const int RowSetSize = 50;
    static readonly object AtExec = new();   // a parameter whose value follows through 24/32
    static int lastConn;
    Encoding enc = Encoding.ASCII;
    int connHandle, lastStmt;
    readonly Dictionary<int, Stmt> stmts = new();
    Db db = new();
    readonly List<SqlError> errors = new();

    void Log(string text) { if (verbose) Console.Error.WriteLine($"[{peer}] {text}"); }

    public void Run()
    {
        try
        {
            // Greeting: 255 bytes each way. Ours lacks " Wire Encryption version 1", so no encryption is negotiated.
            var hello = new byte[255];
            if (!Packet.ReadFully(stream, hello, 255)) return;
            Log("greeting: " + Encoding.ASCII.GetString(hello).TrimEnd('\0'));
            var mine = new byte[255];
            Encoding.ASCII.GetBytes("Server string for PARC version 1").CopyTo(mine, 0);
            stream.Write(mine);
            // A client that goes away while a statement runs (its read timed out) stops that statement.
            using var watch = new Timer(_ => StopIfGone(((System.Net.Sockets.NetworkStream)stream).Socket), null, 1000, 1000);
            Packet p;
            while ((p = Packet.Read(stream)) != null)
            {
                p.Text = enc;
                var r = new Reply { Text = enc };
                try { Handle(p, r); }
                catch (Exception e) when (e is not IOException)
                {
                    Log("internal error: " + e);
                    Fail(r, e as SqlError ?? new SqlError("HY000", 1, e.Message));
                }
                var bytes = r.Build(p.Function, p.Number);
                Log($"  -> code {r.Code}, {bytes.Length - 30} payload bytes");
                stream.Write(bytes);
            }
        }
        catch (IOException e) { Log("connection ended: " + e.Message); }
        finally
        {
            db.Dispose();
            stream.Dispose();
        }
    }

    /// <summary>No request is sent while one runs, so a readable socket with nothing to read is one the client closed.</summary>
    void StopIfGone(System.Net.Sockets.Socket socket)
    {
        try { if (socket.Poll(0, System.Net.Sockets.SelectMode.SelectRead) && socket.Available == 0) db.Interrupt(); }
        catch (ObjectDisposedException) { }
    }

    void Fail(Reply r, SqlError e)
    {
        Log($"  error {e.State} [{e.Native}] {e.Message}");
        errors.Add(e);
        r.Code = -19;
    }

    /// <summary>Runs work; a SqlError becomes return code -19 (the caller still writes the full reply shape).</summary>
    bool Try(Reply r, Action work)
    {
        try { work(); return true; }
        catch (SqlError e) { Fail(r, e); return false; }
    }

    Stmt Stmt(int handle)
    {
        if (!stmts.TryGetValue(handle, out var st)) stmts[handle] = st = new Stmt { Handle = handle };
        return st;
    }

    Stmt NewStmt()
    {
        var st = new Stmt { Handle = ++lastStmt };
        stmts[st.Handle] = st;
        return st;
    }

    static readonly Dictionary<int, string> Names = new()
    {
        [1] = "AllocStmt", [2] = "ArrayFetch", [4] = "Cancel", [7] = "ColumnsJP", [10] = "Disconnect", [12] = "GetErrors",
        [13] = "ExecDirect", [14] = "Execute", [15] = "Fetch", [16] = "ForeignKeysJP", [18] = "FreeStmt", [19] = "GetConnectOption",
        [21] = "GetLongData", [22] = "GetStmtOption", [23] = "MoreResults", [24] = "ParamData", [25] = "Prepare", [26] = "PrimaryKeysJP",
        [28] = "ProcedureColumnsJP", [30] = "ProceduresJP", [32] = "PutData", [33] = "SetConnectOption", [34] = "SetCursorName",
        [35] = "SetStmtOption", [37] = "SpecialColumnsJP", [40] = "StatisticsJP", [44] = "TablesJP", [46] = "Transact",
        [56] = "ColumnsSP1", [57] = "ForeignKeysSP1", [58] = "PrimaryKeysSP1", [59] = "ProcedureColumnsSP1", [60] = "ProceduresSP1",
        [62] = "StatisticsSP1", [64] = "TablesSP1", [65] = "Connect", [66] = "ExtendedFetch", [67] = "SetPos", [76] = "GetNextResult",
        [84] = "ExecDirect", [85] = "Prepare", [87] = "ExecDirect"
    };

    void Handle(Packet p, Reply r)
    {
        Log($"#{p.Number} {p.Function} {Names.GetValueOrDefault(p.Function, "?")} ({p.Body.Length} bytes)");
        switch (p.Function)
        {
            case 65: Connect(p, r); break;
            case 1: p.I32(); r.I32(NewStmt().Handle); break;
            case 25: case 85: Prepare(p, r); break;
            case 14: Execute(p, r); break;
            case 13: case 84: case 87: ExecDirect(p, r); break;
            case 66: case 15: case 2: Fetch(p, r); break;
            case 76: case 23: NextResult(p, r, p.Function == 76); break;
            case 18: FreeStmt(p); break;
            case 12: GetErrors(p, r); break;
            case 33: SetConnOpt(p, r); break;
            case 19: { p.I32(); short o = p.I16(); r.I32(o switch { 102 => db.Manual ? 0 : 1, 108 => 2, 112 => 60000, _ => 0 }); break; }
            case 46: { p.I32(); short t = p.I16(); Try(r, () => db.Transact(t == 0)); break; }
            case 35: { var st = Stmt(p.I32()); short o = p.I16(); var v = VarData(p); if (o == 9 && v is int n) st.RowSet = Math.Max(1, n); Log($"  option {o} = {v}"); break; }
            case 22: { var st = Stmt(p.I32()); short o = p.I16(); r.I32(o == 9 ? st.RowSet : 0); break; }
            case 24: ParamData(p, r); break;
            case 32: PutData(p); break;
            case 67: SetPos(p, r); break;
            case 21: GetLongData(p, r); break;
            case 4: case 34: break;
            case 10:
                foreach (var st in stmts.Values) st.Results = null;
                stmts.Clear();
                db.Dispose();
                db = new Db();
                connHandle = 0;
                break;
            case 44: case 7: case 37: case 30: case 28: case 40: case 26: case 16: CatalogJP(p, r); break;
            case 64: case 56: case 57: case 62: case 58: case 60: case 59: CatalogSP1(p, r); break;
            default: Fail(r, new SqlError("IM001", 1, $"Request {p.Function} is not supported by this server.")); break;
        }
    }

    // ---- 65 Connect ------------------------------------------------------------------------------

    void Connect(Packet p, Reply r)
    {
        var block = p.Bytes() ?? Array.Empty<byte>();
        p.I32();                                              // 256
        Codec.Unmix(block);
        var text = block.Length > 2 ? block[2..] : Array.Empty<byte>();   // 2 bytes of client clock, then the string
        enc = Codec.Detect(text);
        r.Text = enc;
        string cs = Codec.Decode(text, enc);
        var keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var part in cs.Split(';'))
        {
            int eq = part.IndexOf('=');
            if (eq > 0) keys[part[..eq].Trim()] = part[(eq + 1)..].Trim();
        }
        Log($"  connect ({enc.WebName}): {string.Join(';', keys.Where(k => !k.Key.Equals("PWD", StringComparison.OrdinalIgnoreCase)).Select(k => k.Key + "=" + k.Value))}");
        string name = new[] { "DBQ", "ServerDSN", "Database", "DatabaseName" }.Select(k => keys.GetValueOrDefault(k)).FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? "DEMODATA";
        int handle = 0;
        if (Try(r, () => db.Open(name))) handle = connHandle = Interlocked.Increment(ref lastConn);

        r.I32(handle);
        // ConnectionInfo (Connector RecordHeader.ReadFields): i16, scrambled output connect string, i32, 27 str, 25 i32, 27 i16, 24 i32
        r.I16(Environment.ProcessId & 0x7fff);
        var outCs = enc.GetBytes($"DBQ={db.Name};CODEPAGE=ISO8859_1");
        Codec.Mix(outCs);
        r.Bytes(outCs);
        r.I32(0);
        var strings = new string[27];
        strings[3] = "SQLite stand-in";   // dbmsName
        strings[4] = "13.0.0";            // dbmsVersion: major before the first '.'
        strings[9] = "\"";                // identifierQuoteChars
        strings[14] = "Y";                // multResultSets
        strings[21] = ".";                // qualifierNameSep
        strings[23] = "localhost";        // serverName
        foreach (var s in strings) r.Str(s, Encoding.ASCII);
        var ints = new int[25];
        ints[2] = 2;                      // default isolation: read committed
        ints[17] = 1;                     // scrollConcurrency: read only   } forward-only client cursors
        ints[18] = 17;                    // scrollOptions: 1 | 16          } (Session.NeedsAuthentication false)
        ints[23] = 2 | 8;                 // isolation options
        foreach (var v in ints) r.I32(v);
        for (int i = 0; i < 27; i++) r.I16(i == 26 ? 2 : 0);   // last: txnCapable = all
        for (int i = 0; i < 24; i++) r.I32(0);
        r.I32(0).I16(0);                  // type info set: none
        r.I32(0).I16(0);                  // table type set: none
        r.Zeros(200);
        // connection options: access mode, autocommit, current qualifier, login timeout, packet size, isolation
        r.I32(0).I32(1).Str(db.Name).I32(0).I32(60000).I32(2);
        // statement options (13 x i32): bindType, concurrency, cursorType, keySetSize, maxLength, maxRows, noScan,
        // queryTimeout, retrieveData, rowSetSize, simulateCursor, useBookmarks, validOptions
        foreach (var v in new[] { 0, 1, 0, 0, 0, 0, 0, 0, 1, RowSetSize, 0, 0, 0 }) r.I32(v);
    }

    // ---- parameters --------------------------------------------------------------------------------

    /// <summary>Two parameter blocks (A: inputs by number, B: output markers) and the trailing bool.</summary>
    List<object> Params(Packet p)
    {
        var args = new List<object>();
        for (int block = 0; block < 2; block++)
        {
            int count = p.I16();
            p.I32();
            for (int i = 0; i < count && p.Left > 0; i++)
            {
                int num = p.I16(); p.I16();
                short sqlType = p.I16();
                p.I32(); p.I16(); p.I32();                    // filler
                var v = Normalize(sqlType, VarData(p));
                if (block != 0 || num < 1) continue;
                while (args.Count < num) args.Add(null);
                args[num - 1] = v;
            }
        }
        p.Bool();
        if (args.Count > 0) Log("  params: " + string.Join(", ", args.Select(a => a == AtExec ? "<data at exec>" : a == null ? "NULL" : a is byte[] b ? $"<{b.Length} bytes>" : $"{a}")));
        return args;
    }

    /// <summary>Decimals and 64-bit integers arrive as text: store them as numbers.</summary>
    static object Normalize(short sqlType, object v)
    {
        if (v is not string s || sqlType is not (2 or 3 or -5 or 4 or 5 or -6)) return v;
        s = s.Trim();
        if (!s.Contains('.') && s.Count(ch => ch == ',') == 1) s = s.Replace(',', '.');
        if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
        if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return (double)d;
        return v;
    }

    /// <summary>VarData from the client: i16 C type, i32 size (-1 NULL, -2 data at exec), value by C type.</summary>
    object VarData(Packet p)
    {
        short ct = p.I16();
        int len = p.I32();
        if (len == -2) return AtExec;
        if (len == -1)
        {
            // NULL placeholders as ParameterCodec.WriteNull writes them (Lna differs only for -6/-26/-28: 1 byte)
            p.Raw(ct switch { 4 or -16 or -18 => 4, 5 or -15 or -17 or -6 or -26 or -28 => 2, 7 => 4, 8 => 8, 9 or 10 or -11 => 6, 11 or 13 => 16, -7 => 1, _ => 0 });
            return null;
        }
        switch (ct)
        {
            case 1: case -1: case -8:
                {
                    if (len == 0) return "";
                    int n = p.PeekI32();
                    byte[] b = n >= 0 && n <= p.Left - 4 ? p.Bytes() : p.Raw(len);
                    return Codec.Decode(b, ct == -8 ? Encoding.Unicode : enc);
                }
            case -2: return len == 0 ? Array.Empty<byte>() : p.Bytes();
            case 4: case -16:
                {
                    // an int (size 4), or a long sent as text (size, then str)
                    if (len == 4 && !(p.PeekI32() == 4 && p.More(8) && LooksNumeric(p.Body.AsSpan(p.Pos + 4, 4)))) return p.I32();
                    return long.Parse(Codec.Decode(p.Bytes(), enc), CultureInfo.InvariantCulture);
                }
            case -18: return long.Parse(Codec.Decode(p.Bytes(), enc), CultureInfo.InvariantCulture);
            case 5: case -15: case -17: return p.I16();
            case 7: return p.F32();
            case 8: return p.F64();
            case 9: return p.Date();
            case 10: return p.Time();
            case 11: case 13: return p.Timestamp();
            case -7: return p.U8() != 0;
            case -6: return (int)(sbyte)p.U8();
            case -26: case -28: return (int)p.U8();
            case 2: case 3: case -5: return Codec.Decode(p.Raw(len), enc);   // i32 length + text
            default: throw new SqlError("HY004", 1, $"Invalid C data type {ct}.");
        }
    }

    static bool LooksNumeric(ReadOnlySpan<byte> b)
    {
        foreach (var x in b) if (!(x is >= (byte)'0' and <= (byte)'9' || x == '-' || x == 0)) return false;
        return true;
    }

    // ---- statements ------------------------------------------------------------------------------

    void Prepare(Packet p, Reply r)
    {
        var st = Stmt(p.I32());
        string sql = SqlText(p);
        p.Bool();
        Log("  sql: " + sql);
        st.Sql = sql;
        st.Prepared = null;
        st.Results = null;
        int np = 0;
        Try(r, () => (st.Prepared, np) = db.Describe(sql));
        WriteColumns(r, st.Prepared);
        r.I32(np);
        for (int i = 0; i < np; i++) r.I16(12).I32(255).I16(0).I16(1);
        r.I16(0);
    }

    void Execute(Packet p, Reply r)
    {
        var st = Stmt(p.I32());
        var args = Params(p);
        int affected = 0;
        if (st.Sql == null) Fail(r, new SqlError("HY010", 1, "Function sequence error: no prepared statement."));
        else if (args.Contains(AtExec)) { StartAtExec(st, args, false); r.Code = -15; }
        else Try(r, () => affected = Run(st, st.Sql, args, false));
        r.I32(0);                     // out-parameter blocks: none
        r.I32(affected);
    }

    void ExecDirect(Packet p, Reply r)
    {
        var st = Stmt(p.I32());
        string sql = SqlText(p);
        Log("  sql: " + sql);
        var args = Params(p);
        st.Sql = sql;
        st.Prepared = null;
        int affected = 0;
        if (args.Contains(AtExec)) { StartAtExec(st, args, true); r.Code = -15; }
        else Try(r, () => affected = Run(st, sql, args, true));
        WriteColumns(r, r.Code == 0 ? st.Cur?.Cols : null);
        r.I32(0).I16(0);              // parameter descriptions: none
        r.I32(0);                     // out-parameter blocks: none
        r.I32(affected);
    }

    /// <summary>Runs the text; returns the row count for the reply (-1 when the first result has rows).</summary>
    int Run(Stmt st, string sql, List<object> args, bool direct)
    {
        st.Results = null;
        st.Results = db.Run(sql, args, direct ? null : st.Prepared);
        st.ResultIndex = 0;
        st.Next = 0;
        st.PosRow = -1;
        var cur = st.Cur;
        Log(cur.Cols.Count > 0 ? $"  result: {cur.Cols.Count} columns, {cur.Rows.Count} rows" : $"  {cur.Affected} rows affected");
        return cur.Cols.Count > 0 ? -1 : cur.Affected;
    }

    void StartAtExec(Stmt st, List<object> args, bool direct)
    {
        st.Args = args;
        st.Direct = direct;
        st.PutTarget = -1;
        st.Results = null;
    }

    /// <summary>24: finishes the value being put, asks for the next (-15) or runs the statement (0 + row count).</summary>
    void ParamData(Packet p, Reply r)
    {
        var st = Stmt(p.I32());
        int affected = 0;
        if (st.Args == null) { Fail(r, new SqlError("HY010", 1, "Function sequence error: no data at execution pending.")); r.I32(0); return; }
        if (st.PutTarget >= 0)
        {
            st.Args[st.PutTarget] = st.PutValue ?? (st.PutNull && st.Put.Length == 0 ? null
                : st.PutType == -2 ? st.Put.ToArray() : Codec.Decode(st.Put.ToArray(), st.PutType == -8 ? Encoding.Unicode : enc));
        }
        int next = st.Args.IndexOf(AtExec);
        if (next >= 0)
        {
            st.PutTarget = next;
            st.Put = new MemoryStream();
            st.PutValue = null;
            st.PutNull = false;
            r.Code = -15;
        }
        else
        {
            var args = st.Args;
            st.Args = null;
            st.PutTarget = -1;
            Try(r, () => affected = Run(st, st.Sql, args, st.Direct));
        }
        r.I32(affected);
    }

    /// <summary>32: one chunk (or one whole value) of the parameter asked for by the last 24.</summary>
    void PutData(Packet p)
    {
        var st = Stmt(p.I32());
        if (st.Put == null) return;
        short ct = p.I16();
        if (ct is 1 or -1 or -2 or -8)
        {
            st.PutType = ct;
            int size = p.I32();
            if (size == -1) st.PutNull = true;
            else if (size > 0) st.Put.Write(p.Bytes());
        }
        else
        {
            p.Pos -= 2;
            st.PutValue = VarData(p);
        }
    }

    void Fetch(Packet p, Reply r)
    {
        var st = Stmt(p.I32());
        var res = st.Cur;
        int n = res == null || res.Cols.Count == 0 ? 0 : Math.Min(st.RowSet, res.Rows.Count - st.Next);
        r.I32(n).I32(0).I32(0);
        if (n == 0) return;
        for (int i = 0; i < st.RowSet; i++) r.I16(i < n ? 0 : 3);
        for (int i = 0; i < n; i++)
        {
            var row = res.Rows[st.Next + i];
            for (int c = 0; c < res.Cols.Count; c++) WriteValue(r, res.Cols[c], row[c]);
        }
        st.BatchStart = st.Next;
        st.Next += n;
        st.PosRow = -1;
        Log($"  fetched {n} rows (rowset {st.RowSet})");
    }

    void NextResult(Packet p, Reply r, bool withColumns)
    {
        var st = Stmt(p.I32());
        if (st.Results == null || st.ResultIndex + 1 >= st.Results.Count) { r.Code = -16; return; }
        st.ResultIndex++;
        st.Next = 0;
        st.PosRow = -1;
        if (withColumns) WriteColumns(r, st.Cur.Cols);
    }

    void FreeStmt(Packet p)
    {
        int h = p.I32();
        short option = p.I16();
        if (!stmts.TryGetValue(h, out var st)) return;
        if (option == 1) stmts.Remove(h);
        if (option is 0 or 1) st.Results = null;
    }

    /// <summary>67 SetPos: positions on a row of the last batch for GetLongData.</summary>
    void SetPos(Packet p, Reply r)
    {
        var st = Stmt(p.I32());
        st.PosRow = st.BatchStart + p.I16() - 1;
        st.LongOffset.Clear();
        r.I32(0).I32(0);
    }

    /// <summary>
    /// 21 GetLongData: the next chunk of a long column of the positioned row, as binary (-2) chunks of the
    /// requested size. The built client (Connector LongDataReader.ReadBytes) asks again while a chunk is exactly
    /// the requested size; a character (1) reply would lose a chunk's last byte when it is 0 (UTF-16 text).
    /// </summary>
    void GetLongData(Packet p, Reply r)
    {
        var st = Stmt(p.I32());
        int col = p.I16() - 1;
        p.I16();
        int max = Math.Max(1, p.I32());
        var res = st.Cur;
        int row = st.PosRow >= 0 ? st.PosRow : st.BatchStart;
        object v = res != null && row < res.Rows.Count && col >= 0 && col < res.Cols.Count ? res.Rows[row][col] : null;
        r.I16(-2);
        if (v == null) { r.I32(-1); return; }
        byte[] all = v as byte[] ?? enc.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
        int off = st.LongOffset.GetValueOrDefault(col);
        int n = Math.Min(all.Length - off, max);
        if (n <= 0) { r.I32(0); return; }
        st.LongOffset[col] = off + n;
        r.I32(n).I32(n).Raw(all[off..(off + n)]);
    }

    // ---- options, transactions, errors -------------------------------------------------------------

    void SetConnOpt(Packet p, Reply r)
    {
        p.I32();
        short o = p.I16();
        short ct = p.I16();
        p.Pos -= 2;
        object v = ct == 1 ? OptionString(p) : VarData(p);
        Log($"  connection option {o} = {v}");
        Try(r, () =>
        {
            if (o == 102 && v is int ac) db.SetAutoCommit(ac != 0);
            else if (o == 109 && v is string q && q.Length > 0) db.Open(q);
            else if (o is 0 or 1 && v is string) db.Transact(o == 0);
        });
    }

    /// <summary>String option: i16 1, i32 character count, then an ntstr (a 1-byte terminator).</summary>
    string OptionString(Packet p)
    {
        p.I16();
        int chars = p.I32();
        if (chars <= 0) return chars == 0 ? "" : null;
        int n = p.I32();                  // ntstr: byte length + 1, the bytes, then the terminator
        return Codec.Decode(p.Raw(n - 1), enc);
    }

    void GetErrors(Packet p, Reply r)
    {
        p.I32(); p.I32();
        r.I32(errors.Count);
        foreach (var e in errors) r.Str(e.State).I32(e.Native).Str(e.Message);
        r.I16(0);
        errors.Clear();
    }

    // ---- catalog -----------------------------------------------------------------------------------

    /// <summary>SQL text in the connection encoding; the Connector-only codes 84/85/87 may carry wide text, so
    /// theirs is decoded by its own bytes.</summary>
    string SqlText(Packet p)
    {
        if (p.Function is 13 or 25) return p.Str();
        var b = p.Bytes() ?? Array.Empty<byte>();
        return Codec.Decode(b, Codec.Detect(b));
    }

    /// <summary>A catalog argument (empty = null); decoded by its own bytes, since the built client may send
    /// these in the connection encoding or in ASCII (Lna: LNA_STR_ENCODING).</summary>
    static string CatalogString(Packet p) => p.Bytes() is { Length: > 0 } b ? Codec.Decode(b, Codec.Detect(b)) : null;

    /// <summary>Connection-level catalog requests: the server allocates the statement; reply i32 handle + columns.</summary>
    void CatalogJP(Packet p, Reply r)
    {
        p.I32();
        string S() => CatalogString(p);
        Result res = null;
        Func<Result> q = p.Function switch
        {
            44 => () => { S(); S(); string t = S(); return Catalog.Tables(db, t, Catalog.TypeList(S())); },
            7 => () => { S(); S(); string t = S(); return Catalog.Columns(db, t, S()); },
            37 => () => { p.I16(); S(); S(); return Catalog.SpecialColumns(db, S()); },
            30 => () => Catalog.Procedures(),
            28 => () => Catalog.ProcedureColumns(),
            40 => () => { S(); S(); string t = S(); return Catalog.Statistics(db, t, p.I16() == 0); },
            26 => () => { S(); S(); return Catalog.PrimaryKeys(db, S()); },
            _ => () => { S(); S(); string pk = S(); S(); S(); return Catalog.ForeignKeys(db, pk, S()); }
        };
        Try(r, () => res = q());
        var st = NewStmt();
        if (res != null) st.Results = new List<Result> { res };
        Log(res != null ? $"  catalog: {res.Rows.Count} rows on statement {st.Handle}" : "  catalog failed");
        r.I32(r.Code == 0 ? st.Handle : 0);
        WriteColumns(r, res?.Cols);
    }

    /// <summary>Statement-level catalog requests (RPC_xxxSP1): reply columns only; rows through 66.</summary>
    void CatalogSP1(Packet p, Reply r)
    {
        var st = Stmt(p.I32());
        string S() => CatalogString(p);
        Result res = null;
        Func<Result> q = p.Function switch
        {
            64 => () => { string c = S(), o = S(), t = S(); var bits = Catalog.TypeBits(p.I32());
                          return c == "%" && o == null && t == null ? Catalog.Catalogs() : Catalog.Within(db, c, Catalog.Tables(db, t, bits)); },
            56 => () => { string c = S(); S(); string t = S(); return Catalog.Within(db, c, Catalog.Columns(db, t, S())); },
            57 => () => { string c = S(); S(); string pk = S(), fc = S(); S(); return Catalog.Within(db, c, Catalog.Within(db, fc, Catalog.ForeignKeys(db, pk, S()))); },
            62 => () => { string c = S(); S(); string t = S(); return Catalog.Within(db, c, Catalog.Statistics(db, t, p.I16() == 0)); },
            58 => () => { string c = S(); S(); return Catalog.Within(db, c, Catalog.PrimaryKeys(db, S())); },
            60 => () => Catalog.Procedures(),
            _ => () => Catalog.ProcedureColumns()
        };
        st.Results = null;
        if (Try(r, () => res = q()))
        {
            st.Results = new List<Result> { res };
            st.ResultIndex = st.Next = 0;
            Log($"  catalog: {res.Rows.Count} rows");
        }
        WriteColumns(r, res?.Cols);
    }

    // ---- result descriptions and values ------------------------------------------------------------

    /// <summary>ColumnInfoSet: i32 n; n x {i32 display, i32 length, i32 attributes, i16 type, i32 precision,
    /// i16 scale, i16 nullable, str label, str name, str table, str owner, str qualifier}; i16.</summary>
    void WriteColumns(Reply r, List<Col> cols)
    {
        cols ??= new List<Col>();
        r.I32(cols.Count);
        foreach (var c in cols)
        {
            r.I32(c.DisplaySize).I32(c.Length).I32(c.IsNumeric ? 0x48 : 0)
             .I16(c.Type).I32(c.Precision).I16(c.Scale).I16(c.Nullable ? 1 : 0)
             .Str(c.Name).Str(c.Name).Str(c.Table).Str("").Str(db.Name);
        }
        r.I16(0);
    }

    /// <summary>One column value in a fetched row: i32 size (-1 NULL) + bytes by type; long columns send nothing.</summary>
    void WriteValue(Reply r, Col c, object v)
    {
        if (c.IsLong) return;
        if (v == null) { r.I32(-1); return; }
        switch (c.Type)
        {
            case 4: r.I32(4).I32((int)v); break;
            case 5: case -6: r.I32(2).I16((short)v); break;
            case -7: r.I32(2).I16((bool)v ? 1 : 0); break;
            case 2: case 3:   // Int32 when scale 0 and precision <= 9, else text bound as char: connection encoding
                if (v is int i) r.I32(4).I32(i);
                else r.Str((string)v);
                break;
            case 7: r.I32(4).F32((float)v); break;
            case 8: r.I32(8).F64((double)v); break;
            case 9: r.I32(6).Date((DateTime)v); break;
            case 10: r.I32(6).Time((TimeSpan)v); break;
            case 11: r.I32(16).Timestamp((DateTime)v); break;
            case -11: r.I32(16).Guid((Guid)v); break;
            case -2: case -3: r.Bytes((byte[])v); break;
            default: r.Str(Convert.ToString(v, CultureInfo.InvariantCulture)); break;
        }
    }
}
