// Stand-in for the database server that the provider talks to (a test tool; not part of the product).
// Catalog answers (catalog RPCs and the psp_* procedures), read from SQLite's own catalog:
// sqlite_master and the pragma functions table_info, index_list, index_info, foreign_key_list; the catalog
// (database) list from the data folder's files; the FSQL catalog functions of the provider's entity SQL.
using System.Text.RegularExpressions;

namespace PsqlServer;

static class Catalog
{
    static readonly Dictionary<short, string> TypeNames = new()
    {
        [1] = "CHAR", [12] = "VARCHAR", [-1] = "LONGVARCHAR", [4] = "INTEGER", [5] = "SMALLINT", [-6] = "TINYINT",
        [-7] = "BIT", [2] = "NUMERIC", [3] = "DECIMAL", [7] = "REAL", [8] = "DOUBLE", [9] = "DATE", [10] = "TIME",
        [11] = "TIMESTAMP", [-11] = "UNIQUEIDENTIFIER", [-2] = "BINARY", [-3] = "VARBINARY", [-4] = "LONGVARBINARY"
    };

    /// <summary>Builds a result from "NAME:s|i|h" column specs (VARCHAR, INTEGER, SMALLINT) and rows.</summary>
    static Result Make(string spec, IEnumerable<object[]> rows)
    {
        var res = new Result();
        foreach (var part in spec.Split(','))
        {
            var (name, kind) = (part[..^2], part[^1]);
            res.Cols.Add(kind switch
            {
                'i' => new Col { Name = name, Type = 4, Precision = 10, FromDecl = true },
                'h' => new Col { Name = name, Type = 5, Precision = 5, FromDecl = true },
                _ => new Col { Name = name, Type = 12, Precision = 128, FromDecl = true }
            });
        }
        foreach (var r in rows)
        {
            var row = new object[res.Cols.Count];
            for (int i = 0; i < row.Length; i++)
                row[i] = r[i] == null ? null : res.Cols[i].Type switch
                {
                    4 => Convert.ToInt32(r[i]), 5 => Convert.ToInt16(r[i]), _ => Convert.ToString(r[i])
                };
            res.Rows.Add(row);
        }
        foreach (var c in res.Cols.Where(c => c.Type == 12))
        {
            int i = res.Cols.IndexOf(c);
            c.Precision = Math.Max(c.Precision, res.Rows.Select(r => ((string)r[i])?.Length ?? 0).DefaultIfEmpty(0).Max());
        }
        return res;
    }

    static string Like(string pattern) => string.IsNullOrEmpty(pattern) ? "%" : pattern;

    /// <summary>Table and view names matching an ODBC pattern; kinds are TABLE, VIEW, SYSTEM TABLE.</summary>
    static List<(string name, string kind)> TableList(Db db, string pattern, Func<string, bool> wanted = null)
    {
        var list = new List<(string, string)>();
        foreach (var r in db.Query("SELECT name, type FROM sqlite_master WHERE type IN ('table','view') AND name LIKE ? ORDER BY name", Like(pattern)))
        {
            string name = (string)r[0];
            string kind = name.StartsWith("sqlite_", StringComparison.OrdinalIgnoreCase) ? "SYSTEM TABLE" : ((string)r[1]).ToUpperInvariant();
            if (wanted == null || wanted(kind)) list.Add((name, kind));
        }
        return list;
    }

    /// <summary>Tables (44 TablesJP with a type list like "TABLE,VIEW,", 64 TablesSP1 with a bit set 1/2/4, psp_tables).</summary>
    public static Result Tables(Db db, string pattern, Func<string, bool> wanted) =>
        Make("TABLE_QUALIFIER:s,TABLE_OWNER:s,TABLE_NAME:s,TABLE_TYPE:s,REMARKS:s",
            TableList(db, pattern, wanted).Select(t => new object[] { db.Name, null, t.name, t.kind, null }));

    /// <summary>ODBC's catalog list (TablesSP1 with qualifier "%", no owner and no table): one row a database, the files in the data folder.</summary>
    public static Result Catalogs() =>
        Make("TABLE_QUALIFIER:s,TABLE_OWNER:s,TABLE_NAME:s,TABLE_TYPE:s,REMARKS:s",
            Directory.GetFiles(Db.DataDir, "*.db").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal)
                .Select(n => new object[] { n, null, null, null, null }));

    /// <summary>A qualifier (catalog) naming another database than the session's gives no rows: the stand-in reads one database's catalog.</summary>
    public static Result Within(Db db, string qualifier, Result res)
    {
        if (!string.IsNullOrEmpty(qualifier) && qualifier != "%" && !qualifier.Equals(db.Name, StringComparison.OrdinalIgnoreCase)) res.Rows.Clear();
        return res;
    }

    public static Func<string, bool> TypeList(string types)
    {
        if (string.IsNullOrWhiteSpace(types) || types.Trim() == "%") return null;
        var set = types.Split(',').Select(t => t.Trim().Trim('\'').ToUpperInvariant()).Where(t => t.Length > 0).ToHashSet();
        return set.Count == 0 ? null : set.Contains;
    }

    public static Func<string, bool> TypeBits(int bits) => bits == 0 ? null :
        kind => (bits & 1) != 0 && kind == "TABLE" || (bits & 2) != 0 && kind == "SYSTEM TABLE" || (bits & 4) != 0 && kind == "VIEW";

    public static Result Columns(Db db, string table, string column)
    {
        var rows = new List<object[]>();
        foreach (var (t, _) in TableList(db, table))
            foreach (var r in db.Query("SELECT cid, name, type, \"notnull\", dflt_value, pk FROM pragma_table_info(?) WHERE name LIKE ? ORDER BY cid", t, Like(column)))
            {
                var c = Types.FromDecl((string)r[1], (string)r[2], t);
                // A rowid alias (the one INTEGER PRIMARY KEY column) takes no NULL, though its notnull flag is 0.
                bool notNull = (long)r[3] != 0 || (long)r[5] > 0 && "INTEGER".Equals(r[2] as string, StringComparison.OrdinalIgnoreCase) && PrimaryKey(db, t).Count == 1;
                bool numeric = c.IsNumeric;
                rows.Add(new object[] { db.Name, null, t, c.Name, c.Type, TypeNames[c.Type], c.Precision, c.Length, numeric ? c.Scale : null,
                    numeric ? 10 : null, notNull ? 0 : 1, null, r[4], c.Type, null,
                    c.Type is 1 or 12 or -1 or -2 or -3 or -4 ? c.Length : null, (long)r[0] + 1, notNull ? "NO" : "YES" });
            }
        return Make("TABLE_QUALIFIER:s,TABLE_OWNER:s,TABLE_NAME:s,COLUMN_NAME:s,DATA_TYPE:h,TYPE_NAME:s,PRECISION:i,LENGTH:i,SCALE:h,RADIX:h," +
                    "NULLABLE:h,REMARKS:s,COLUMN_DEF:s,SQL_DATA_TYPE:h,SQL_DATETIME_SUB:h,CHAR_OCTET_LENGTH:i,ORDINAL_POSITION:i,IS_NULLABLE:s", rows);
    }

    static List<(string column, long seq)> PrimaryKey(Db db, string table) =>
        db.Query("SELECT name, pk FROM pragma_table_info(?) WHERE pk > 0 ORDER BY pk", table).Select(r => ((string)r[0], (long)r[1])).ToList();

    public static Result PrimaryKeys(Db db, string table) =>
        Make("TABLE_QUALIFIER:s,TABLE_OWNER:s,TABLE_NAME:s,COLUMN_NAME:s,KEY_SEQ:h,PK_NAME:s",
            TableList(db, table).SelectMany(t => PrimaryKey(db, t.name).Select(k => new object[] { db.Name, null, t.name, k.column, k.seq, "PK_" + t.name })));

    /// <summary>Index rows: (table, index, unique, origin, seq 1-based, column).</summary>
    static IEnumerable<(string table, string index, bool unique, string origin, long seq, string column)> Indexes(Db db, string table)
    {
        foreach (var (t, _) in TableList(db, table))
        {
            foreach (var ix in db.Query("SELECT name, \"unique\", origin FROM pragma_index_list(?) ORDER BY name", t))
                foreach (var col in db.Query("SELECT seqno, name FROM pragma_index_info(?) ORDER BY seqno", ix[0]))
                    yield return (t, (string)ix[0], (long)ix[1] != 0, (string)ix[2], (long)col[0] + 1, (string)col[1]);
            // A rowid-alias primary key (INTEGER PRIMARY KEY) has no index of its own: report it as one.
            var pk = PrimaryKey(db, t);
            if (pk.Count == 1 && !db.Query("SELECT 1 FROM pragma_index_list(?) WHERE origin = 'pk'", t).Any())
                yield return (t, "PK_" + t, true, "pk", 1, pk[0].column);
        }
    }

    public static Result Statistics(Db db, string table, bool uniqueOnly) =>
        Make("TABLE_QUALIFIER:s,TABLE_OWNER:s,TABLE_NAME:s,NON_UNIQUE:h,INDEX_QUALIFIER:s,INDEX_NAME:s,TYPE:h,SEQ_IN_INDEX:h," +
             "COLUMN_NAME:s,COLLATION:s,CARDINALITY:i,PAGES:i,FILTER_CONDITION:s",
            Indexes(db, table).Where(x => x.unique || !uniqueOnly)
                .Select(x => new object[] { db.Name, null, x.table, x.unique ? 0 : 1, null, x.index, 3, x.seq, x.column, "A", null, null, null }));

    public static Result SpecialColumns(Db db, string table) =>
        Make("SCOPE:h,COLUMN_NAME:s,DATA_TYPE:h,TYPE_NAME:s,PRECISION:i,LENGTH:i,SCALE:h,PSEUDO_COLUMN:h",
            TableList(db, table).Take(1).SelectMany(t => PrimaryKey(db, t.name).Select(k =>
            {
                var decl = db.Query("SELECT type FROM pragma_table_info(?) WHERE name = ?", t.name, k.column).Select(r => (string)r[0]).FirstOrDefault();
                var c = Types.FromDecl(k.column, decl, t.name);
                return new object[] { 2, c.Name, c.Type, TypeNames[c.Type], c.Precision, c.Length, c.IsNumeric ? c.Scale : null, 1 };
            })));

    /// <summary>Foreign keys by primary side, foreign side or both (16 ForeignKeysJP, 57 ForeignKeysSP1).</summary>
    public static Result ForeignKeys(Db db, string pkTable, string fkTable)
    {
        var rows = new List<object[]>();
        foreach (var (t, _) in TableList(db, string.IsNullOrEmpty(fkTable) ? null : fkTable))
            foreach (var r in db.Query("SELECT id, seq, \"table\", \"from\", \"to\", on_update, on_delete FROM pragma_foreign_key_list(?) ORDER BY id, seq", t))
            {
                string pt = (string)r[2];
                if (Like(pkTable) != "%" && !string.Equals(pt, pkTable, StringComparison.OrdinalIgnoreCase)) continue;
                string pc = r[4] as string ?? PrimaryKey(db, pt).ElementAtOrDefault((int)(long)r[1]).column;
                rows.Add(new object[] { db.Name, null, pt, pc, db.Name, null, t, r[3], (long)r[1] + 1,
                    Rule((string)r[5]), Rule((string)r[6]), $"FK_{t}_{r[0]}", "PK_" + pt, 7 });
            }
        // DEFERRABILITY 7 = SQL_NOT_DEFERRABLE (SQLite's foreign_key_list does not report deferrability).
        return Make("PKTABLE_QUALIFIER:s,PKTABLE_OWNER:s,PKTABLE_NAME:s,PKCOLUMN_NAME:s,FKTABLE_QUALIFIER:s,FKTABLE_OWNER:s,FKTABLE_NAME:s," +
                    "FKCOLUMN_NAME:s,KEY_SEQ:h,UPDATE_RULE:h,DELETE_RULE:h,FK_NAME:s,PK_NAME:s,DEFERRABILITY:h", rows);
    }

    static short Rule(string r) => r?.ToUpperInvariant() switch { "CASCADE" => 0, "RESTRICT" => 1, "SET NULL" => 2, "SET DEFAULT" => 4, _ => 3 };

    /// <summary>
    /// This gives no rows for any database. An ODBC procedures catalog call on a data source that
    /// stores procedures lists them.
    /// </summary>
    public static Result Procedures() =>
        Make("PROCEDURE_QUALIFIER:s,PROCEDURE_OWNER:s,PROCEDURE_NAME:s,NUM_INPUT_PARAMS:i,NUM_OUTPUT_PARAMS:i,NUM_RESULT_SETS:i,REMARKS:s,PROCEDURE_TYPE:h", []);

    public static Result ProcedureColumns() =>
        Make("PROCEDURE_QUALIFIER:s,PROCEDURE_OWNER:s,PROCEDURE_NAME:s,COLUMN_NAME:s,COLUMN_TYPE:h,DATA_TYPE:h,TYPE_NAME:s,PRECISION:i," +
             "LENGTH:i,SCALE:h,RADIX:h,NULLABLE:h,REMARKS:s,COLUMN_DEF:s,SQL_DATA_TYPE:h,SQL_DATETIME_SUB:h,CHAR_OCTET_LENGTH:i,ORDINAL_POSITION:i,IS_NULLABLE:s", []);

    static readonly Regex FsqlCall = new(@"\bDBO\.FSQL(TABLES|COLUMNS|FOREIGNKEYS)\s*\(([^)]*)\)", RegexOptions.IgnoreCase);

    /// <summary>
    /// DBO.FSQLTABLES/FSQLCOLUMNS/FSQLFOREIGNKEYS(qualifier, ...) in the text become TEMP tables holding the
    /// answer of the matching catalog call (Tables with a type list, Columns, ForeignKeys), filled by parameters.
    /// </summary>
    public static string Functions(Db db, string sql)
    {
        int n = 0;
        return FsqlCall.Replace(sql, m =>
        {
            var a = Db.SplitArgs(m.Groups[2].Value);
            string Arg(int i) => i < a.Count ? a[i] : null;
            var res = Within(db, Arg(0), m.Groups[1].Value.ToUpperInvariant() switch
            {
                "TABLES" => Tables(db, Arg(1), TypeList(Arg(2))),
                "COLUMNS" => Columns(db, Arg(1), Arg(2)),
                _ => ForeignKeys(db, Arg(1), Arg(2))
            });
            string t = "temp.fsql_" + ++n;
            db.Query("DROP TABLE IF EXISTS " + t);
            db.Query($"CREATE TABLE {t} ({string.Join(", ", res.Cols.Select(c => $"\"{c.Name}\" {TypeNames[c.Type]}"))})");
            string insert = $"INSERT INTO {t} VALUES ({string.Join(", ", res.Cols.Select(_ => "?"))})";
            foreach (var row in res.Rows) db.Query(insert, row);
            return t;
        });
    }

    /// <summary>The psp_* procedures the provider calls as SQL (`call psp_tables(,,)`, `call psp_indexes(?,?)`, ...).</summary>
    public static Result Proc(Db db, string name, List<string> a)
    {
        string Arg(int i) => i < a.Count ? a[i] : null;
        switch (name.ToLowerInvariant())
        {
            case "psp_tables": return Tables(db, Arg(1), TypeList(Arg(2)));
            case "psp_columns": return Columns(db, Arg(1), Arg(2));
            case "psp_indexes":
                return Make("TABLE_QUALIFIER:s,TABLE_OWNER:s,TABLE_NAME:s,INDEX_NAME:s,INDEX_TYPE:s,COLUMN_NAME:s,ORDINAL_POSITION:i,DUPLICATES_ALLOWED:s",
                    Indexes(db, Arg(1)).Select(x => new object[] { db.Name, null, x.table, x.index,
                        x.origin == "pk" ? "PRIMARY KEY INDEX   " : x.unique ? "UNIQUE INDEX" : "NORMAL INDEX", x.column, x.seq, x.unique ? "NO" : "YES" }));
            case "psp_triggers":
                return Make("TRIGGER_QUALIFIER:s,TRIGGER_OWNER:s,TRIGGER_NAME:s,TABLE_NAME:s,REMARKS:s",
                    db.Query("SELECT name, tbl_name FROM sqlite_master WHERE type = 'trigger' AND tbl_name LIKE ? ORDER BY name", Like(Arg(1)))
                      .Select(r => new object[] { db.Name, null, r[0], r[1], null }));
            case "psp_help_view":
                return Make("VIEW_NAME:s,VIEW_DEFINITION:s",
                    db.Query("SELECT name, sql FROM sqlite_master WHERE type = 'view' AND name = ?", Arg(1) ?? Arg(0)).Select(r => new object[] { r[0], r[1] }));
            // This case and the next three return only column headings, so procedure text, the
            // procedure list, user-defined functions and table rights always come back empty. A
            // server holding such objects would list them.
            case "psp_help_sp": return Make("PROCEDURE_NAME:s,PROCEDURE_DEFINITION:s", []);
            case "psp_stored_procedures":
                return Make("PROCEDURE_QUALIFIER:s,PROCEDURE_OWNER:s,PROCEDURE_NAME:s,PROCEDURE_TYPE:s,REMARKS:s", []);
            case "psp_udfs": return Make("UDF_QUALIFIER:s,UDF_OWNER:s,UDF_NAME:s,UDF_TYPE:s,REMARKS:s", []);
            case "psp_table_rights": return Make("TABLE_QUALIFIER:s,TABLE_OWNER:s,USER_NAME:s,TABLE_NAME:s,RIGHTS:s", []);
            default: throw new SqlError("42000", 1, $"Procedure not found: {name}");
        }
    }
}
