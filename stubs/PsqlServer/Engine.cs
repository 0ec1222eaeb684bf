// Stand-in for the database server that the provider talks to (a test tool; not part of the product).
// SQL side: one SQLite file per database name, statements run for real, SQLite types mapped to the
// wire's SQL type codes, values converted to what the client's row reader expects. The server's own SQL that
// SQLite lacks is rewritten first: SELECT TOP n, the FSQL catalog functions (Catalog.cs).
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace PsqlServer;

/// <summary>A server error as GetErrors (12) reports it.</summary>
sealed class SqlError(string state, int native, string message) : Exception(message)
{
    public string State = state;
    public int Native = native;
}

/// <summary>One result-set column: the ColumnInfoSet entry sent to the client.</summary>
sealed class Col
{
    public string Name = "", Table = "", TypeName = "";
    public short Type = 12;      // SQL type code on the wire
    public int Precision = 255;
    public short Scale;
    public bool Nullable = true;
    public bool FromDecl;        // type fixed by a declared type (not refined from values)
    public bool IsLong => Type == -1 || Type == -4;
    public bool IsNumeric => Type is 2 or 3 or 4 or 5 or -6 or -7 or 7 or 8;
    public Col Clone() => (Col)MemberwiseClone();

    public int Length => Type switch
    {
        4 => 4, 5 => 2, -6 => 1, -7 => 1, 7 => 4, 8 => 8, 9 or 10 => 6, 11 => 16, -11 => 16,
        2 or 3 => Precision + 2, _ => Math.Max(Precision, 1)
    };
    public int DisplaySize => Type switch
    {
        4 => 11, 5 => 6, -6 => 4, -7 => 1, 7 => 14, 8 => 24, 9 => 10, 10 => 8, 11 => 19, -11 => 36,
        2 or 3 => Precision + 2, -2 or -3 or -4 => Math.Max(Precision, 1) * 2, _ => Math.Max(Precision, 1)
    };
}

/// <summary>One result: columns and rows (rows hold wire-ready values), or a row count.</summary>
sealed class Result
{
    public List<Col> Cols = new();
    public List<object[]> Rows = new();
    public int Affected = -1;
}

static class Types
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly Regex Args = new(@"\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\)");

    /// <summary>Maps a SQLite declared type to a wire SQL type (empty declaration: VARCHAR until values say more).</summary>
    public static Col FromDecl(string name, string decl, string table)
    {
        var c = new Col { Name = name ?? "", Table = table ?? "", TypeName = decl ?? "" };
        string d = (decl ?? "").Trim().ToUpperInvariant();
        c.FromDecl = d.Length > 0;
        var m = Args.Match(d);
        int? p = m.Success ? int.Parse(m.Groups[1].Value) : null;
        int? s = m.Success && m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : null;
        bool Has(params string[] keys) => keys.Any(k => d.Contains(k));
        if (d.Length == 0) { c.Type = 12; c.Precision = 255; }
        else if (Has("LONGVARCHAR", "LONG VARCHAR", "CLOB", "NOTE")) { c.Type = -1; c.Precision = short.MaxValue; }
        else if (Has("LONGVARBINARY", "LONG VARBINARY")) { c.Type = -4; c.Precision = short.MaxValue; }
        else if (Has("UNIQUEIDENTIFIER", "GUID", "UUID")) { c.Type = -11; c.Precision = 36; }
        else if (Has("BIGINT", "INT8")) { c.Type = 3; c.Precision = 19; c.Scale = 0; }
        else if (Has("TINYINT")) { c.Type = -6; c.Precision = 3; }
        else if (Has("SMALLINT", "INT2")) { c.Type = 5; c.Precision = 5; }
        else if (Has("BOOL") || d == "BIT") { c.Type = -7; c.Precision = 1; }
        else if (Has("INT")) { c.Type = 4; c.Precision = 10; }
        else if (Has("DEC", "NUMERIC", "MONEY", "CURRENCY"))
        {
            c.Type = (short)(Has("NUMERIC") ? 2 : 3);
            c.Precision = Math.Clamp(p ?? 18, 1, 38);
            c.Scale = (short)Math.Clamp(s ?? (Has("MONEY", "CURRENCY") ? 4 : p.HasValue ? 0 : 2), 0, c.Precision);
        }
        else if (Has("DOUBLE", "FLOAT8") || d.StartsWith("FLOAT")) { c.Type = 8; c.Precision = 15; }
        else if (Has("REAL", "FLOAT4", "SINGLE")) { c.Type = 7; c.Precision = 7; }
        else if (Has("TIMESTAMP", "DATETIME")) { c.Type = 11; c.Precision = 19; }
        else if (Has("DATE")) { c.Type = 9; c.Precision = 10; }
        else if (Has("TIME")) { c.Type = 10; c.Precision = 8; }
        else if (Has("BLOB", "BINARY", "BYTEA", "IMAGE")) { c.Type = (short)(d.StartsWith("BINARY") ? -2 : -3); c.Precision = Math.Min(p ?? 8000, short.MaxValue); }
        else if ((d.StartsWith("CHAR") || d.StartsWith("NCHAR")) && !d.Contains("VAR")) { c.Type = 1; c.Precision = p ?? 1; }
        else { c.Type = 12; c.Precision = Math.Min(p ?? 255, short.MaxValue); }
        return c;
    }

    /// <summary>
    /// Settles a column on the values it holds: an undeclared column takes the type of its values,
    /// an INTEGER column with values past 32 bits becomes DECIMAL(19,0), character columns widen to the
    /// longest value, and a column whose values do not fit its declared type falls back to VARCHAR.
    /// </summary>
    public static void Refine(Col c, IEnumerable<object> values)
    {
        var vals = values.Where(v => v != null).ToList();
        if (!c.FromDecl && vals.Count > 0)
        {
            if (vals.All(v => v is long)) { c.Type = 4; c.Precision = 10; }
            else if (vals.All(v => v is long or double)) { c.Type = 8; c.Precision = 15; }
            else if (vals.All(v => v is byte[])) { c.Type = -3; c.Precision = 8000; }
        }
        if (c.Type == 4 && vals.Any(v => v is long l && (l < int.MinValue || l > int.MaxValue))) { c.Type = 3; c.Precision = 19; c.Scale = 0; }
        foreach (var v in vals)
        {
            try { Convert(c, v); }
            catch (Exception e) when (e is FormatException or OverflowException or InvalidCastException or ArgumentException)
            { c.Type = 12; c.Precision = 255; c.Scale = 0; break; }
        }
        if (c.Type is 1 or 12 or -2 or -3)
        {
            int max = vals.Select(v => v is byte[] b ? b.Length : Str(v).Length).DefaultIfEmpty(0).Max();
            // The built client keeps precision as an Int16; the row reader takes any value length anyway.
            if (max > c.Precision) c.Precision = Math.Min(max, short.MaxValue);
        }
    }

    static string Str(object v) => v switch
    {
        null => null,
        double d => d.ToString("R", Inv),
        byte[] b => System.Convert.ToHexString(b),
        _ => System.Convert.ToString(v, Inv)
    };

    static decimal Dec(object v) => v switch
    {
        long l => l,
        double d => (decimal)d,
        _ => decimal.Parse(Str(v).Trim().Replace(',', '.'), NumberStyles.Float, Inv)
    };

    static long Int(object v) => v switch
    {
        long l => l,
        double d when d == Math.Floor(d) => (long)d,
        _ => long.Parse(Str(v).Trim(), NumberStyles.Integer, Inv)
    };

    static DateTime When(object v) => v switch
    {
        double jd => DateTime.FromOADate(jd - 2415018.5),   // SQLite julian day number
        long unix => DateTimeOffset.FromUnixTimeSeconds(unix).UtcDateTime,
        _ => DateTime.Parse(Str(v), Inv, DateTimeStyles.AllowWhiteSpaces)
    };

    /// <summary>A raw SQLite value (long, double, string, byte[]) to the value the column's wire type carries.</summary>
    public static object Convert(Col c, object v)
    {
        if (v == null) return null;
        switch (c.Type)
        {
            case 4: return checked((int)Int(v));
            case 5: return checked((short)Int(v));
            case -6: return (short)checked((sbyte)Int(v));   // signed: the client reads it as SByte
            case -7: return v is string s0 && bool.TryParse(s0, out var b0) ? b0 : Int(v) != 0;
            case 2: case 3:
                {
                    if (c.Scale == 0 && c.Precision <= 9) return checked((int)Int(v));
                    var d = Math.Round(Dec(v), c.Scale);
                    return d.ToString("F" + c.Scale, Inv);
                }
            case 7: return (float)(v is long l7 ? l7 : v is double d7 ? d7 : double.Parse(Str(v), Inv));
            case 8: return v is long l8 ? (double)l8 : v is double d8 ? d8 : double.Parse(Str(v), Inv);
            case 9: return When(v).Date;
            case 10: return v is string ts && TimeSpan.TryParse(ts, Inv, out var t) && t.Days == 0 ? t : When(v).TimeOfDay;
            case 11: return When(v);
            case -11: return v is byte[] g && g.Length == 16 ? new Guid(g) : Guid.Parse(Str(v));
            case -2: case -3: case -4: return v is byte[] bb ? bb : System.Text.Encoding.UTF8.GetBytes(Str(v));
            default: return v is byte[] bs ? System.Text.Encoding.UTF8.GetString(bs) : Str(v);
        }
    }

    /// <summary>A parameter value as SQLite stores it: dates and times as ISO text, GUIDs as text, booleans as 0/1.</summary>
    public static object ToSqlite(object v) => v switch
    {
        DateTime d when d.Ticks % TimeSpan.TicksPerDay == 0 => d.ToString("yyyy-MM-dd", Inv),
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", Inv).TrimEnd('.'),
        TimeSpan t => t.ToString(@"hh\:mm\:ss", Inv),
        Guid g => g.ToString(),
        bool b => b ? 1L : 0L,
        _ => v
    };
}

/// <summary>A session's database: the SQLite file of the current database name and the transaction mode.</summary>
sealed class Db : IDisposable
{
    public static string DataDir = "data";
    public static string SeedDir = Path.Combine(AppContext.BaseDirectory, "seed");
    static readonly object FileLock = new();
    static readonly Regex ValidName = new(@"^[A-Za-z0-9_$][A-Za-z0-9_$ .-]*$");
    static readonly Regex UseStmt = new(@"^\s*use\s+(""[^""]+""|\[[^\]]+\]|[^\s;]+)\s*(;|$)", RegexOptions.IgnoreCase);
    static readonly Regex CallStmt = new(@"^\s*\{?\s*call\s+(\w+)\s*(?:\((.*?)\))?\s*\}?\s*(;|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    static readonly Regex SelectTop = new(@"\GSELECT(\s+DISTINCT)?\s+TOP\s+(\d+)\b", RegexOptions.IgnoreCase);

    SqliteConnection conn;
    public string Name = "";
    public bool Manual;          // manual-commit mode (SetConnectOption 102 = 0)
    sqlite3 H => conn.Handle;

    public void Open(string name)
    {
        name = (name ?? "").Trim().Trim('"', '[', ']');
        if (!ValidName.IsMatch(name)) throw new SqlError("08004", 2301, $"Database name '{name}' is not valid.");
        string file = Path.Combine(DataDir, name.ToUpperInvariant() + ".db");
        var next = new SqliteConnection(new SqliteConnectionStringBuilder
        { DataSource = file, Mode = SqliteOpenMode.ReadWriteCreate, Pooling = false }.ToString());
        lock (FileLock)
        {
            Directory.CreateDirectory(DataDir);
            bool fresh = !File.Exists(file);
            next.Open();
            string seed = Path.Combine(SeedDir, name.ToUpperInvariant() + ".sql");
            if (fresh && File.Exists(seed))
            {
                using var cmd = next.CreateCommand();
                cmd.CommandText = File.ReadAllText(seed);
                cmd.ExecuteNonQuery();
            }
        }
        raw.sqlite3_busy_timeout(next.Handle, 5000);
        bool manual = Manual;
        if (conn != null) SetAutoCommit(true);
        conn?.Dispose();
        conn = next;
        Name = name;
        if (manual) SetAutoCommit(false);
    }

    public void Dispose()
    {
        if (conn == null) return;
        if (raw.sqlite3_get_autocommit(H) == 0) raw.sqlite3_exec(H, "ROLLBACK");
        conn.Dispose();
        conn = null;
    }

    /// <summary>Stops the statement that runs now (its step fails with SQLITE_INTERRUPT); called from another thread.</summary>
    public void Interrupt()
    {
        var c = conn;
        if (c != null) raw.sqlite3_interrupt(c.Handle);
    }

    void Exec(string sql)
    {
        if (raw.sqlite3_exec(H, sql) != raw.SQLITE_OK) throw Error();
    }

    SqlError Error()
    {
        int code = raw.sqlite3_extended_errcode(H);
        string msg = raw.sqlite3_errmsg(H).utf8_to_string();
        string state = (code & 0xff) switch { 19 => "23000", 1 => "42000", 5 or 6 => "40001", _ => "HY000" };
        return new SqlError(state, code, msg);
    }

    /// <summary>102 = 1 commits what is open and returns to autocommit; 102 = 0 opens a transaction.</summary>
    public void SetAutoCommit(bool on)
    {
        if (on && Manual && raw.sqlite3_get_autocommit(H) == 0) Exec("COMMIT");
        if (!on && raw.sqlite3_get_autocommit(H) != 0) Exec("BEGIN");
        Manual = !on;
    }

    /// <summary>46 Transact: commit (0) or roll back (1); manual mode stays on with a fresh transaction.</summary>
    public void Transact(bool commit)
    {
        if (raw.sqlite3_get_autocommit(H) == 0) Exec(commit ? "COMMIT" : "ROLLBACK");
        if (Manual) Exec("BEGIN");
    }

    /// <summary>The text as SQLite runs it: the FSQL catalog functions as TEMP tables, SELECT TOP n as LIMIT n.</summary>
    string ForSqlite(string sql) => TopToLimit(Catalog.Functions(this, sql));

    /// <summary>
    /// SELECT [DISTINCT] TOP n ... becomes SELECT [DISTINCT] ... LIMIT n, the LIMIT at the end of that SELECT:
    /// before the parenthesis that closes it, a ';' at its depth or the end of the text. Quoted text is skipped.
    /// </summary>
    static string TopToLimit(string sql)
    {
        var sb = new StringBuilder();
        var open = new Stack<(int depth, string n)>();
        int depth = 0;
        void Close(int d) { while (open.Count > 0 && open.Peek().depth >= d) sb.Append(" LIMIT ").Append(open.Pop().n); }
        for (int i = 0; i < sql.Length; i++)
        {
            char ch = sql[i];
            Match m;
            if (ch is '\'' or '"' or '[' or '`')
            {
                int end = sql.IndexOf(ch == '[' ? ']' : ch, i + 1);
                if (end < 0) end = sql.Length - 1;
                sb.Append(sql, i, end - i + 1);
                i = end;
                continue;
            }
            if (ch == '(') depth++;
            else if (ch == ')') Close(depth--);
            else if (ch == ';') Close(depth);
            else if ((i == 0 || !char.IsLetterOrDigit(sql[i - 1]) && sql[i - 1] != '_') && (m = SelectTop.Match(sql, i)).Success)
            {
                sb.Append("SELECT").Append(m.Groups[1].Value);
                open.Push((depth, m.Groups[2].Value));
                i += m.Length - 1;
                continue;
            }
            sb.Append(ch);
        }
        Close(0);
        return sb.ToString();
    }

    /// <summary>Columns and parameter count of the first statement, without running it (Prepare, 25).</summary>
    public (List<Col> cols, int nparams) Describe(string sql)
    {
        sql = ForSqlite(sql);
        if (UseStmt.IsMatch(sql)) return (new List<Col>(), 0);
        var call = CallStmt.Match(sql);
        if (call.Success) return (Catalog.Proc(this, call.Groups[1].Value, new List<string>()).Cols, call.Groups[2].Value.Count(ch => ch == '?'));
        int rc = raw.sqlite3_prepare_v2(H, sql, out sqlite3_stmt st, out string _);
        if (rc != raw.SQLITE_OK) throw Error();
        using (st)
        {
            if (st == null || st.IsInvalid) return (new List<Col>(), 0);
            return (Meta(st), raw.sqlite3_bind_parameter_count(st));
        }
    }

    List<Col> Meta(sqlite3_stmt st)
    {
        var cols = new List<Col>();
        int n = raw.sqlite3_column_count(st);
        for (int i = 0; i < n; i++)
        {
            var c = Types.FromDecl(raw.sqlite3_column_name(st, i).utf8_to_string(),
                raw.sqlite3_column_decltype(st, i).utf8_to_string(), raw.sqlite3_column_table_name(st, i).utf8_to_string());
            cols.Add(c);
        }
        return cols;
    }

    /// <summary>
    /// Runs a statement or a ';'-separated batch, binding '?' markers in order from args. Returns the
    /// row-producing results in order; when none produces rows, one result holding the summed row count.
    /// Columns of the first row-producing result keep the given (prepared) description when it fits.
    /// </summary>
    public List<Result> Run(string sql, IList<object> args, List<Col> described = null)
    {
        var results = new List<Result>();
        int affected = 0, argPos = 0;
        string rest = ForSqlite(sql);
        while (!string.IsNullOrWhiteSpace(rest))
        {
            var use = UseStmt.Match(rest);
            if (use.Success)
            {
                Open(use.Groups[1].Value);
                rest = rest[use.Length..];
                continue;
            }
            var call = CallStmt.Match(rest);
            if (call.Success)
            {
                var callArgs = SplitArgs(call.Groups[2].Value).Select(a => a == "?" ? argPos < args.Count ? args[argPos++]?.ToString() : null : a).ToList();
                results.Add(Catalog.Proc(this, call.Groups[1].Value, callArgs));
                rest = rest[call.Length..];
                continue;
            }
            int rc = raw.sqlite3_prepare_v2(H, rest, out sqlite3_stmt st, out string tail);
            if (rc != raw.SQLITE_OK) throw Error();
            using (st)
            {
                rest = tail;
                if (st == null || st.IsInvalid) continue;
                int np = raw.sqlite3_bind_parameter_count(st);
                for (int i = 1; i <= np; i++) Bind(st, i, argPos < args.Count ? args[argPos++] : null);
                var cols = Meta(st);
                int before = raw.sqlite3_total_changes(H);
                var rawRows = new List<object[]>();
                while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
                {
                    var row = new object[cols.Count];
                    for (int i = 0; i < cols.Count; i++) row[i] = Value(st, i);
                    rawRows.Add(row);
                }
                if (rc != raw.SQLITE_DONE) throw Error();
                if (cols.Count == 0) { affected += raw.sqlite3_total_changes(H) - before; continue; }
                bool keep = described != null && described.Count == cols.Count && results.Count == 0;
                if (keep) cols = described.Select(c => c.Clone()).ToList();
                else for (int i = 0; i < cols.Count; i++) Types.Refine(cols[i], rawRows.Select(r => r[i]));
                var res = new Result { Cols = cols };
                foreach (var r in rawRows)
                {
                    var row = new object[cols.Count];
                    for (int i = 0; i < cols.Count; i++)
                    {
                        try { row[i] = Types.Convert(cols[i], r[i]); }
                        catch (Exception) { row[i] = null; }   // only where a prepared description does not fit
                    }
                    res.Rows.Add(row);
                }
                results.Add(res);
            }
        }
        if (results.Count == 0) results.Add(new Result { Affected = affected });
        return results;
    }

    public static List<string> SplitArgs(string s) =>
        string.IsNullOrEmpty(s) ? new List<string>() :
        s.Split(',').Select(a => a.Trim()).Select(a => a.Length == 0 || a.Equals("null", StringComparison.OrdinalIgnoreCase) ? null : a.Trim('\'', '"')).ToList();

    static void Bind(sqlite3_stmt st, int i, object v)
    {
        switch (Types.ToSqlite(v))
        {
            case null: raw.sqlite3_bind_null(st, i); break;
            case long l: raw.sqlite3_bind_int64(st, i, l); break;
            case int n: raw.sqlite3_bind_int64(st, i, n); break;
            case short sh: raw.sqlite3_bind_int64(st, i, sh); break;
            case byte by: raw.sqlite3_bind_int64(st, i, by); break;
            case sbyte sb: raw.sqlite3_bind_int64(st, i, sb); break;
            case float f: raw.sqlite3_bind_double(st, i, f); break;
            case double d: raw.sqlite3_bind_double(st, i, d); break;
            case byte[] b: raw.sqlite3_bind_blob(st, i, b); break;
            case object o: raw.sqlite3_bind_text(st, i, System.Convert.ToString(o, CultureInfo.InvariantCulture)); break;
        }
    }

    static object Value(sqlite3_stmt st, int i) => raw.sqlite3_column_type(st, i) switch
    {
        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(st, i),
        raw.SQLITE_FLOAT => raw.sqlite3_column_double(st, i),
        raw.SQLITE_TEXT => raw.sqlite3_column_text(st, i).utf8_to_string(),
        raw.SQLITE_BLOB => raw.sqlite3_column_blob(st, i).ToArray(),
        _ => null
    };

    /// <summary>Raw rows of a catalog query on SQLite's own catalog (sqlite_master, pragma functions); values as parameters.</summary>
    public List<object[]> Query(string sql, params object[] args)
    {
        var rows = new List<object[]>();
        if (raw.sqlite3_prepare_v2(H, sql, out sqlite3_stmt st, out string _) != raw.SQLITE_OK) throw Error();
        using (st)
        {
            for (int i = 1; i <= args.Length; i++) Bind(st, i, args[i - 1]);
            int n = raw.sqlite3_column_count(st), rc;
            while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
            {
                var row = new object[n];
                for (int i = 0; i < n; i++) row[i] = Value(st, i);
                rows.Add(row);
            }
            if (rc != raw.SQLITE_DONE) throw Error();
        }
        return rows;
    }
}
