// Stand-in for SQL Server used for local runs and tests: one login session: runs T-SQL batches, RPC calls and
// emulated procedures/functions on the SQLite file of its database and writes the results as TDS tokens.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace StandIn.SqlServer;

/// <summary>A stored procedure or scalar/inline function kept in the database's __routines table.</summary>
sealed class Routine
{
    public required string Name, Kind, Text;
    public List<(string Name, string Type, bool Output, string? Default)> Params = [];
    public string? Returns;
    string _body = "";
    /// <summary>The body, protected into <paramref name="p"/> (for inlining into a statement).</summary>
    public string Body(Prot p) => Tsql.Protect(_body, p);
    public string BodyText => _body;

    public static Routine Parse(string text)
    {
        var prot = new Prot(); var p = Tsql.Protect(text, prot);
        var m = Regex.Match(p, @"^\s*(?:CREATE(?:\s+OR\s+ALTER)?|ALTER)\s+(PROC|PROCEDURE|FUNCTION)\s+(" + Tsql.Id + @")\s*", RegexOptions.IgnoreCase);
        if (!m.Success) throw new SqlError(102, "Incorrect syntax near 'CREATE'.");
        bool fn = m.Groups[1].Value.Equals("FUNCTION", StringComparison.OrdinalIgnoreCase);
        var r = new Routine { Name = prot.Name(m.Groups[2].Value), Kind = fn ? "FUNCTION" : "PROCEDURE", Text = text };
        string rest = p[m.Length..], ps;
        if (fn)
        {
            int close = Tsql.Close(rest, rest.IndexOf('('));
            ps = rest[(rest.IndexOf('(') + 1)..close];
            var f = Regex.Match(rest[(close + 1)..], @"^\s*RETURNS\s+(\w+(?:\s*\([^)]*\))?)\s*(?:WITH\s+[\w\s,]+?)?\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!f.Success) throw new SqlError(102, "Incorrect syntax near 'RETURNS'.");
            r.Returns = f.Groups[1].Value;
            var b = Regex.Match(Tsql.Unblock(f.Groups[2].Value), @"\bRETURN\b\s*(.*?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            r._body = prot.Restore(b.Success ? b.Groups[1].Value : f.Groups[2].Value);
        }
        else
        {
            var a = Regex.Match(rest, @"^(.*?)\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            ps = Regex.Replace(a.Groups[1].Value, @"\bWITH\s+.*$", "", RegexOptions.IgnoreCase | RegexOptions.Singleline).Trim();
            if (ps.StartsWith('(') && Tsql.Close(ps, 0) == ps.Length - 1) ps = ps[1..^1];
            r._body = prot.Restore(Tsql.Unblock(a.Groups[2].Value));
        }
        foreach (var x in Tsql.SplitTop(ps).Where(x => x.Length > 0))
        {
            var pm = Regex.Match(x, @"^(@\w+)\s+(?:AS\s+)?(\S+?(?:\s*\([^)]*\))?)(?:\s*=\s*(.+?))?(\s+OUT(PUT)?)?(\s+READONLY)?$", RegexOptions.IgnoreCase);
            if (pm.Success) r.Params.Add((pm.Groups[1].Value.ToLowerInvariant(), prot.Name(pm.Groups[2].Value), pm.Groups[4].Success, pm.Groups[3].Success ? prot.Restore(pm.Groups[3].Value) : null));
        }
        return r;
    }
}

sealed class Session : IDisposable
{
    public readonly SqlServerStandIn Server;
    public readonly string Login;
    public readonly int Spid;
    public string Database { get; private set; } = "";
    readonly string _loginDb;
    SqliteConnection _db = null!;
    SqliteTransaction? _tx;
    long _txId;
    bool _inProc;
    int? _return;
    public TokenWriter Out = null!;
    readonly Dictionary<string, Routine?> _routines = new(StringComparer.OrdinalIgnoreCase);
    public bool InTransaction => _tx != null;

    public Session(SqlServerStandIn server, string login, string db, int spid)
    {
        Server = server; Login = login; Spid = spid; _loginDb = db;
        Use(db);
    }

    void Use(string db)
    {
        var c = Server.OpenDatabase(db, out var name);
        Functions(c);
        _db?.Dispose(); _db = c; Database = name; _routines.Clear();
    }

    void Functions(SqliteConnection c)
    {
        var inv = CultureInfo.InvariantCulture;
        string Now(bool utc) => (utc ? DateTime.UtcNow : DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss.fff", inv);
        c.CreateFunction("getdate", () => Now(false), false);
        c.CreateFunction("sysdatetime", () => Now(false), false);
        c.CreateFunction("sysdatetimeoffset", () => Now(false), false);
        c.CreateFunction("getutcdate", () => Now(true), false);
        c.CreateFunction("sysutcdatetime", () => Now(true), false);
        c.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
        c.CreateFunction("newsequentialid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
        c.CreateFunction("len", (string? s) => s == null ? (long?)null : s.TrimEnd(' ').Length);
        c.CreateFunction("datalength", (object? s) => s switch { null => (long?)null, byte[] b => b.Length, string t => t.Length * 2L, _ => 8L });
        c.CreateFunction("charindex", (string? a, string? b) => a == null || b == null ? (long?)null : b.IndexOf(a, StringComparison.OrdinalIgnoreCase) + 1L);
        c.CreateFunction("__left", (string? s, long n) => s?[..(int)Math.Min(Math.Max(n, 0), s.Length)]);
        c.CreateFunction("__right", (string? s, long n) => s?[(int)(s.Length - Math.Min(Math.Max(n, 0), s.Length))..]);
        c.CreateFunction("datediff", (string u, object? a, object? b) => a == null || b == null ? (long?)null : DateDiff(u, Conv.ToDateTime(a), Conv.ToDateTime(b)));
        c.CreateFunction("dateadd", (string u, long n, object? d) => d == null ? null : Conv.ToText(DateAdd(u, n, Conv.ToDateTime(d))));
        c.CreateFunction("datepart", (string u, object? d) => d == null ? (long?)null : DatePart(u, Conv.ToDateTime(d)));
        c.CreateFunction("year", (object? d) => d == null ? (long?)null : Conv.ToDateTime(d).Year);
        c.CreateFunction("month", (object? d) => d == null ? (long?)null : Conv.ToDateTime(d).Month);
        c.CreateFunction("day", (object? d) => d == null ? (long?)null : Conv.ToDateTime(d).Day);
        c.CreateFunction("__convert", (string t, object? v) => Convert(t, v));
        c.CreateFunction("__convert", (string t, object? v, object? style) => Convert(t, v));
        c.CreateFunction("__objname", (string? n) => n == null ? null : Regex.Replace(n, @"^(\[?dbo\]?\.)|[\[\]]", "", RegexOptions.IgnoreCase));
        c.CreateFunction("db_id", (string? n) => n == null ? 1L : Server.Databases().FindIndex(x => x.Equals(n, StringComparison.OrdinalIgnoreCase)) is var i && i >= 0 ? i + 1L : (long?)null);
        c.CreateFunction("db_id", () => 1L);
        c.CreateFunction("db_name", () => Database, false);
        c.CreateFunction("schema_name", () => "dbo");
        c.CreateFunction("suser_sname", () => Login, false);
        c.CreateFunction("user_name", () => "dbo");
        c.CreateFunction("serverproperty", (string n) => n.ToLowerInvariant() switch
        {
            "engineedition" => (object)3L, "productversion" => "16.0.1000.6", "edition" => "Developer Edition (64-bit)",
            "productmajorversion" => "16", "servername" or "machinename" => "standin", "collation" => "SQL_Latin1_General_CP1_CI_AS", _ => null
        });
    }

    static object? Convert(string t, object? v)
    {
        if (v == null) return null;
        return t.ToLowerInvariant() switch
        {
            "date" => Conv.ToDateTime(v).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            "datetime" or "datetime2" or "smalldatetime" => Conv.ToText(Conv.ToDateTime(v)),
            "int" or "bigint" or "smallint" or "tinyint" => Conv.ToLong(v),
            "bit" => Conv.ToBool(v) ? 1L : 0L,
            "float" or "real" or "decimal" or "numeric" or "money" => Conv.ToDouble(v),
            "varbinary" or "binary" => v as byte[] ?? System.Text.Encoding.UTF8.GetBytes(Conv.ToText(v)),
            _ => Conv.ToText(v)
        };
    }

    static long DateDiff(string u, DateTime a, DateTime b) => u.ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => b.Year - a.Year,
        "month" or "mm" or "m" => (b.Year - a.Year) * 12 + b.Month - a.Month,
        "day" or "dd" or "d" or "dayofyear" or "dy" or "y" => (long)(b.Date - a.Date).TotalDays,
        "week" or "wk" or "ww" => (long)Math.Floor((b.Date - a.Date).TotalDays / 7),
        "hour" or "hh" => (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour,
        "minute" or "mi" or "n" => (Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute,
        "second" or "ss" or "s" => (Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond,
        "millisecond" or "ms" => (long)(b - a).TotalMilliseconds,
        _ => throw new SqlError(155, $"'{u}' is not a recognized datediff option.")
    };
    static long Trunc(DateTime d, long unit) => d.Ticks / unit * unit;

    static DateTime DateAdd(string u, long n, DateTime d) => u.ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => d.AddYears((int)n), "month" or "mm" or "m" => d.AddMonths((int)n),
        "day" or "dd" or "d" or "dayofyear" or "dy" or "y" => d.AddDays(n), "week" or "wk" or "ww" => d.AddDays(7 * n),
        "hour" or "hh" => d.AddHours(n), "minute" or "mi" or "n" => d.AddMinutes(n), "second" or "ss" or "s" => d.AddSeconds(n),
        "millisecond" or "ms" => d.AddMilliseconds(n), _ => throw new SqlError(155, $"'{u}' is not a recognized dateadd option.")
    };

    static long DatePart(string u, DateTime d) => u.ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => d.Year, "month" or "mm" or "m" => d.Month, "day" or "dd" or "d" => d.Day,
        "hour" or "hh" => d.Hour, "minute" or "mi" or "n" => d.Minute, "second" or "ss" or "s" => d.Second,
        "weekday" or "dw" => (int)d.DayOfWeek + 1, "dayofyear" or "dy" or "y" => d.DayOfYear,
        _ => throw new SqlError(155, $"'{u}' is not a recognized datepart option.")
    };

    public Routine? FindRoutine(string name)
    {
        name = Regex.Replace(name, @"^(dbo\.)", "", RegexOptions.IgnoreCase);
        if (_routines.TryGetValue(name, out var r)) return r;
        using var cmd = Cmd("SELECT text FROM __routines WHERE name = @n");
        cmd.Parameters.AddWithValue("@n", name);
        var text = cmd.ExecuteScalar() as string;
        return _routines[name] = text == null ? null : Routine.Parse(text);
    }

    SqliteCommand Cmd(string sql, Dictionary<string, object?>? vars = null)
    {
        var cmd = _db.CreateCommand(); cmd.CommandText = sql; cmd.Transaction = _tx;
        if (vars != null) foreach (var (k, v) in vars) cmd.Parameters.AddWithValue(k, Conv.ToSqlite(v));
        return cmd;
    }

    // ---- transactions ----
    byte[] Descriptor => BitConverter.GetBytes(_txId);
    public void Begin()
    {
        if (_tx != null) return;
        _tx = _db.BeginTransaction(); _txId++;
        Out.EnvChangeBytes(8, Descriptor, []);
    }
    public void Commit()
    {
        if (_tx == null) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        _tx.Commit(); _tx.Dispose(); _tx = null;
        Out.EnvChangeBytes(9, [], Descriptor);
    }
    public void Rollback()
    {
        if (_tx == null) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        _tx.Rollback(); _tx.Dispose(); _tx = null;
        Out.EnvChangeBytes(10, [], Descriptor);
    }
    public void Reset(bool keepTx)
    {
        if (_tx != null && !keepTx) { _tx.Rollback(); _tx.Dispose(); _tx = null; }
        if (!Database.Equals(_loginDb, StringComparison.OrdinalIgnoreCase) && _tx == null) Use(_loginDb);
    }

    public static (int, byte) MapError(Exception e)
    {
        if (e is not SqliteException se) return (50000, 16);
        var m = se.Message;
        if (m.Contains("UNIQUE constraint")) return (2627, 14);
        if (m.Contains("FOREIGN KEY constraint")) return (547, 16);
        if (m.Contains("NOT NULL constraint")) return (515, 16);
        if (m.Contains("no such table")) return (208, 16);
        if (m.Contains("no such column")) return (207, 16);
        if (m.Contains("already exists")) return (2714, 16);
        return (102, 15);
    }

    // ---- requests ----
    public void RunBatch(string sql)
    {
        _inProc = false; _return = null;
        RunText(sql, new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase));
    }

    public void RunRpc(string name, List<RpcParam> ps)
    {
        _inProc = true; _return = null;
        var vars = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        name = Regex.Replace(name, @"^\[?dbo\]?\.|[\[\]]", "", RegexOptions.IgnoreCase);
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var p in ps.Skip(2)) vars[Norm(p.Name)] = p.Value;
            RunText(ps[0].Value as string ?? "", vars);
        }
        else if (name.StartsWith('#')) throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        else Call(name, ps.Select((p, i) => (p.Name == "" ? null : Norm(p.Name), p.Value)).ToList(), vars);
        Out.U8(0x79); Out.U32(_return ?? 0);
        for (int i = 0; i < ps.Count; i++)
            if (ps[i].Output) Out.ReturnValue(i, ps[i].Name, ps[i].Type, vars.GetValueOrDefault(Norm(ps[i].Name)));
        Out.Done(0xFE, 0, 0, 0);
    }

    static string Norm(string n) => (n.StartsWith('@') ? n : "@" + n).ToLowerInvariant();

    /// <summary>Runs a stored procedure: binds arguments to its parameters, runs the body; outputs are left in <paramref name="vars"/>.</summary>
    void Call(string name, List<(string? Name, object? Value)> args, Dictionary<string, object?> vars)
    {
        var r = FindRoutine(name);
        if (r == null || r.Kind != "PROCEDURE")
        {
            if (name.StartsWith("sp_", StringComparison.OrdinalIgnoreCase)) return; // system procedures: accepted, nothing done
            throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        }
        var local = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < r.Params.Count; i++)
        {
            var p = r.Params[i];
            int k = args.FindIndex(a => a.Name == p.Name);
            if (k < 0 && i < args.Count && args[i].Name == null) k = i;
            local[p.Name] = k >= 0 ? args[k].Value : p.Default != null ? Scalar(p.Default, local) : null;
        }
        bool wasProc = _inProc; _inProc = true;
        RunText(r.BodyText, local);
        _inProc = wasProc;
        foreach (var p in r.Params) vars[p.Name] = local[p.Name];
    }

    object? Scalar(string tsql, Dictionary<string, object?> vars)
    {
        var prot = new Prot(); var p = Tsql.Protect("SELECT " + tsql, prot);
        using var cmd = Cmd(prot.Restore(Tsql.Rewrite(p, prot, this)), vars);
        var v = cmd.ExecuteScalar(); return v is DBNull ? null : v;
    }

    void RunText(string sql, Dictionary<string, object?> vars)
    {
        var prot = new Prot();
        RunStatements(Tsql.Split(Tsql.Protect(sql, prot)), prot, vars);
    }

    void RunStatements(List<string> stmts, Prot prot, Dictionary<string, object?> vars)
    {
        foreach (var st in stmts)
        {
            if (_return != null) return;
            if (Server.Verbose) Console.Error.WriteLine($"[sql] {prot.Restore(st)}");
            Exec(st, prot, vars);
        }
    }

    const RegexOptions IC = RegexOptions.IgnoreCase | RegexOptions.Singleline;

    void Exec(string p, Prot prot, Dictionary<string, object?> vars)
    {
        Match m;
        string head = Regex.Match(p, @"^\s*(\w+)(\s+(\w+))?(\s+(\w+))?").Value.ToUpperInvariant();
        string w1 = head.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "";
        if (w1 == "SET")
        {
            if ((m = Regex.Match(p, @"^SET\s+(@\w+)\s*=\s*(.*)$", IC)).Success) vars[m.Groups[1].Value.ToLowerInvariant()] = ScalarP(m.Groups[2].Value, prot, vars);
            return; // session options are accepted and ignored
        }
        if (w1 == "DECLARE")
        {
            foreach (var d in Tsql.SplitTop(p[7..]))
            {
                var dm = Regex.Match(d, @"^(@\w+)\s+(?:AS\s+)?\w+(?:\s*\([^)]*\))?(?:\s*=\s*(.*))?$", IC);
                if (!dm.Success) throw new SqlError(50000, "Only scalar DECLARE is supported by the stand-in.");
                vars[dm.Groups[1].Value.ToLowerInvariant()] = dm.Groups[2].Success ? ScalarP(dm.Groups[2].Value, prot, vars) : null;
            }
            return;
        }
        if ((m = Regex.Match(p, @"^SELECT\s+(@\w+\s*=.*)$", IC)).Success) { AssignSelect(m.Groups[1].Value, prot, vars); return; }
        if (w1 is "IF" or "WHILE")
        {
            if (w1 == "WHILE") throw new SqlError(50000, "WHILE is not supported by the stand-in.");
            var (cond, body, els) = Tsql.SplitIf(p);
            bool yes = Conv.ToBool(ScalarP($"CASE WHEN {cond} THEN 1 ELSE 0 END", prot, vars) ?? 0L);
            var part = yes ? body : els;
            if (part != null) RunStatements(Tsql.Split(Tsql.Unblock(part)), prot, vars);
            return;
        }
        if (w1 == "BEGIN" && Regex.IsMatch(head, @"^BEGIN\s+(TRAN|TRANSACTION|DISTRIBUTED)")) { Begin(); return; }
        if (w1 == "BEGIN") { RunStatements(Tsql.Split(Tsql.Unblock(p)), prot, vars); return; }
        if (w1 is "COMMIT") { Commit(); return; }
        if (w1 is "ROLLBACK") { Rollback(); return; }
        if (w1 is "SAVE" or "PRINT" or "GRANT" or "DENY" or "REVOKE" or "GO" or "CHECKPOINT" or "DBCC") return;
        if (w1 == "RETURN") { _return = p.Trim().Length > 6 ? (int)Conv.ToLong(ScalarP(p.Trim()[6..], prot, vars) ?? 0L) : 0; return; }
        if (w1 is "RAISERROR" or "THROW")
        {
            var lit = Regex.Match(p, Tsql.LitRx);
            throw new SqlError(50000, lit.Success ? prot.Lit(lit.Value) : "Error raised.");
        }
        if (w1 == "USE") { Use(prot.Name(p.Trim()[3..].Trim().TrimEnd(';'))); Out.EnvChange(1, Database, ""); return; }
        if (Regex.IsMatch(head, @"^(CREATE|ALTER|DROP)\s+(USER|ROLE|SCHEMA|SYNONYM|TRIGGER|STATISTICS)|^ALTER\s+(ROLE|AUTHORIZATION|DATABASE)|^(CREATE|ALTER)\s+DATABASE\s+SCOPED")) return;
        if (Regex.IsMatch(head, @"^(CREATE|ALTER|DROP)\s+LOGIN")) { LoginDdl(p, prot); return; }
        if ((m = Regex.Match(p, @"^CREATE\s+DATABASE\s+(" + Tsql.Id + ")", IC)).Success) { Server.OpenDatabase(prot.Name(m.Groups[1].Value), out _).Dispose(); return; }
        if ((m = Regex.Match(p, @"^DROP\s+DATABASE\s+(?:IF\s+EXISTS\s+)?(" + Tsql.Id + ")", IC)).Success) { Server.DropDatabase(prot.Name(m.Groups[1].Value)); return; }
        if (Regex.IsMatch(head, @"^(CREATE(\s+OR\s+ALTER)?|ALTER)\s+(PROC|PROCEDURE|FUNCTION)\b"))
        {
            var text = prot.Restore(p); var r = Routine.Parse(text);
            using var cmd = Cmd("INSERT OR REPLACE INTO __routines (name, kind, text) VALUES (@n, @k, @t)");
            cmd.Parameters.AddWithValue("@n", r.Name); cmd.Parameters.AddWithValue("@k", r.Kind); cmd.Parameters.AddWithValue("@t", text);
            cmd.ExecuteNonQuery(); _routines.Remove(r.Name); return;
        }
        if ((m = Regex.Match(p, @"^DROP\s+(PROC|PROCEDURE|FUNCTION)\s+(IF\s+EXISTS\s+)?(" + Tsql.Id + ")", IC)).Success)
        {
            string n = prot.Name(m.Groups[3].Value);
            using var cmd = Cmd("DELETE FROM __routines WHERE name = @n"); cmd.Parameters.AddWithValue("@n", n);
            if (cmd.ExecuteNonQuery() == 0 && !m.Groups[2].Success) throw new SqlError(3701, $"Cannot drop the procedure '{n}', because it does not exist or you do not have permission.");
            _routines.Remove(n); return;
        }
        if (w1 is "EXEC" or "EXECUTE") { ExecStmt(p, prot, vars); return; }
        if ((m = Regex.Match(p, @"^ALTER\s+TABLE\s+(" + Tsql.Id + @")\s+(?:WITH\s+(?:NO)?CHECK\s+)?ADD\s+(?!CONSTRAINT|PRIMARY|FOREIGN|UNIQUE|CHECK|DEFAULT|INDEX)(.*)$", IC)).Success)
        {
            foreach (var col in Tsql.SplitTop(m.Groups[2].Value))
                Run($"ALTER TABLE {m.Groups[1].Value} ADD COLUMN {Tsql.Column(col, null, prot)}", prot, vars, null);
            return;
        }
        if (Regex.IsMatch(p, @"^ALTER\s+TABLE\s+\S+\s+(DROP\s+COLUMN|RENAME)\b", IC)) { Run(p, prot, vars, null); return; }
        if (w1 == "ALTER") return; // constraints, column changes: not needed by SQLite
        if (Regex.IsMatch(head, @"^CREATE\s+TABLE")) { Run(Tsql.CreateTable(p, prot), prot, vars, null); return; }
        if (Regex.IsMatch(head, @"^CREATE\s+(UNIQUE\s+)?((NON)?CLUSTERED\s+)?INDEX"))
        {
            p = Regex.Replace(p, @"\b(NON)?CLUSTERED\b|\bINCLUDE\s*\([^)]*\)|\bWITH\s*\([^()]*\)|\bON\s+PRIMARY\b", "", RegexOptions.IgnoreCase);
            Run(p, prot, vars, null); return;
        }
        if ((m = Regex.Match(p, @"^TRUNCATE\s+TABLE\s+(.*)$", IC)).Success) { Run("DELETE FROM " + m.Groups[1].Value, prot, vars, null); return; }
        if (w1 == "MERGE" && Tsql.Merge(p) is { } inserts)
        {
            var all = new List<object?[]>(); List<Col>? cols = null;
            foreach (var ins in inserts) { var r = Query(ins, prot, vars, []); cols ??= r.cols; if (r.rows != null) all.AddRange(r.rows); }
            Emit(cols ?? [], all, 0xC3); return;
        }
        Run(p, prot, vars, Tsql.Hints(p, n => FindRoutine(prot.Name(n))));
    }

    object? ScalarP(string expr, Prot prot, Dictionary<string, object?> vars)
    {
        var r = Query("SELECT " + expr, prot, vars, Tsql.Hints("SELECT " + expr, n => FindRoutine(prot.Name(n))));
        return r.rows is { Count: > 0 } ? r.rows[0][0] : null;
    }

    /// <summary>`SELECT @a = x, @b = y FROM …`: the last row's values go into the variables.</summary>
    void AssignSelect(string list, Prot prot, Dictionary<string, object?> vars)
    {
        var t = Tsql.Lex(list); int end = list.Length;
        foreach (var tok in t) if (tok.Depth == 0 && tok.U is "FROM" or "WHERE" or "GROUP" or "ORDER" or "UNION") { end = tok.Pos; break; }
        var names = new List<string>(); var exprs = new List<string>();
        foreach (var item in Tsql.SplitTop(list[..end]))
        {
            var im = Regex.Match(item, @"^(@\w+)\s*=\s*(.*)$", IC);
            names.Add(im.Groups[1].Value.ToLowerInvariant()); exprs.Add(im.Groups[2].Value);
        }
        var r = Query("SELECT " + string.Join(", ", exprs) + " " + list[end..], prot, vars, []);
        if (r.rows is { Count: > 0 }) for (int i = 0; i < names.Count; i++) vars[names[i]] = r.rows[^1][i];
    }

    void ExecStmt(string p, Prot prot, Dictionary<string, object?> vars)
    {
        var m = Regex.Match(p, @"^EXEC(?:UTE)?\s+(?:(@\w+)\s*=\s*)?(" + Tsql.Id + @"(?:\." + Tsql.Id + @")?)\s*(.*)$", IC);
        if (!m.Success) throw new SqlError(50000, "Dynamic EXEC is not supported by the stand-in.");
        string name = string.Join(".", m.Groups[2].Value.Split('.').Select(prot.Name));
        var args = new List<(string? Name, object? Value)>(); var outs = new List<(string param, string target)>();
        string argText = m.Groups[3].Value.Trim().TrimEnd(';');
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            var parts = Tsql.SplitTop(argText);
            var inner = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
            foreach (var a in parts.Skip(2)) { var am = Regex.Match(a, @"^(@\w+)\s*=\s*(.*)$", IC); inner[am.Groups[1].Value.ToLowerInvariant()] = ScalarP(am.Groups[2].Value, prot, vars); }
            RunText(ScalarP(parts[0], prot, vars) as string ?? "", inner); return;
        }
        if (argText.Length > 0)
            foreach (var a in Tsql.SplitTop(argText))
            {
                var am = Regex.Match(a, @"^(?:(@\w+)\s*=\s*)?(.*?)(\s+OUT(PUT)?)?$", IC);
                string? pn = am.Groups[1].Success ? am.Groups[1].Value.ToLowerInvariant() : null;
                args.Add((pn, ScalarP(am.Groups[2].Value, prot, vars)));
                if (am.Groups[3].Success) outs.Add((pn ?? "", am.Groups[2].Value.ToLowerInvariant()));
            }
        var res = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        int? outer = _return; _return = null;
        Call(name, args, res);
        int status = _return ?? 0; _return = outer;
        foreach (var (param, target) in outs) vars[target] = res.GetValueOrDefault(param);
        if (m.Groups[1].Success) vars[m.Groups[1].Value.ToLowerInvariant()] = (long)status;
    }

    void LoginDdl(string p, Prot prot)
    {
        var m = Regex.Match(p, @"^(CREATE|ALTER|DROP)\s+LOGIN\s+(" + Tsql.Id + @")(.*)$", IC);
        string verb = m.Groups[1].Value.ToUpperInvariant(), name = prot.Name(m.Groups[2].Value), rest = m.Groups[3].Value;
        string? Opt(string o) { var x = Regex.Match(rest, @"\b" + o + @"\s*=\s*(" + Tsql.LitRx + ")", IC); return x.Success ? prot.Lit(x.Groups[1].Value) : null; }
        string? pwd = Opt("PASSWORD"), old = Opt("OLD_PASSWORD");
        if (verb == "DROP") { Server.DropLogin(name); return; }
        if (verb == "CREATE")
        {
            if (pwd == null) throw new SqlError(15019, "Only SQL logins WITH PASSWORD are supported by the stand-in.");
            Server.CreateLogin(name, pwd); return;
        }
        if (pwd == null) return; // ENABLE/DISABLE/DEFAULT_DATABASE…: accepted
        Server.AlterLogin(name, pwd, old, Login);
    }

    /// <summary>Translates and runs one statement, sending its rows or its row count.</summary>
    void Run(string p, Prot prot, Dictionary<string, object?> vars, string?[]? hints)
    {
        var r = Query(p, prot, vars, hints ?? []);
        int cmd = Regex.Match(p, @"^\s*(\w+)").Value.ToUpperInvariant() switch { "INSERT" => 0xC3, "UPDATE" => 0xC5, "DELETE" => 0xC4, "SELECT" => 0xC1, _ => 0xC6 };
        if (r.cols != null) Emit(r.cols, r.rows!, cmd);
        else Out.Done(_inProc ? 0xFF : 0xFD, cmd is 0xC3 or 0xC4 or 0xC5 ? 0x11 : 0x01, cmd, Math.Max(r.changes, 0));
    }

    void Emit(List<Col> cols, List<object?[]> rows, int cmd)
    {
        if (cols.Count > 0)
        {
            Out.ColMetadata(cols);
            foreach (var row in rows) Out.Row(cols, row);
        }
        Out.Done(_inProc ? 0xFF : 0xFD, 0x11, cmd, rows.Count);
    }

    (List<Col>? cols, List<object?[]>? rows, int changes) Query(string p, Prot prot, Dictionary<string, object?> vars, string?[] hints)
    {
        var outCols = Tsql.OutputCols(p, prot);
        string sql = prot.Restore(Tsql.Rewrite(p, prot, this));
        using var cmd = Cmd(sql, vars);
        SqliteDataReader rd;
        try { rd = cmd.ExecuteReader(); }
        catch (SqliteException) { if (Server.Verbose) Console.Error.WriteLine("[sql] as SQLite: " + sql); throw; }
        using var _ = rd;
        if (rd.FieldCount == 0) return (null, null, rd.RecordsAffected);
        int n = rd.FieldCount;
        var decl = new string?[n];
        for (int i = 0; i < n; i++) { try { decl[i] = rd.GetDataTypeName(i); } catch { } }
        var rows = new List<object?[]>();
        while (rd.Read())
        {
            var row = new object?[n];
            for (int i = 0; i < n; i++) row[i] = rd.IsDBNull(i) ? null : rd.GetValue(i);
            rows.Add(row);
        }
        var cols = new List<Col>();
        Dictionary<string, string>? tableTypes = outCols is { } oc ? TableTypes(oc.table) : null;
        for (int i = 0; i < n; i++)
        {
            string name = rd.GetName(i);
            string? d = i < hints.Length ? hints[i] : null;
            if (d == null && outCols is { } o && i < o.cols.Count && o.cols[i] is { } c) tableTypes!.TryGetValue(c, out d);
            d ??= decl[i] is "INTEGER" or "REAL" or "TEXT" or "BLOB" or "NULL" ? null : decl[i];
            var col = Col.FromDecl(name, d) ?? Infer(name, rows, i);
            if (col.Kind == K.Decimal && d != null && !d.Contains('(') && !d.Contains("money", StringComparison.OrdinalIgnoreCase))
                col = col with { Prec = 38, Scale = (byte)rows.Select(r => r[i] == null ? 0 : Math.Min(10, (int)((decimal.GetBits(Conv.ToDecimal(r[i]!))[3] >> 16) & 0xFF))).DefaultIfEmpty(0).Max() };
            if (col.Kind is K.NVarChar or K.VarBinary && rows.Any(r => r[i] is string s && s.Length > 4000 || r[i] is byte[] b && b.Length > 8000)) col = col with { Plp = true };
            cols.Add(col);
        }
        return (cols, rows, rd.RecordsAffected);
    }

    Dictionary<string, string> TableTypes(string table)
    {
        var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        using var cmd = Cmd("SELECT name, type FROM pragma_table_info(@t)"); cmd.Parameters.AddWithValue("@t", table);
        using var rd = cmd.ExecuteReader();
        while (rd.Read()) if (rd.GetString(1) is var t && t != "INTEGER") d[rd.GetString(0)] = t;
        return d;
    }

    static Col Infer(string name, List<object?[]> rows, int i)
    {
        var vals = rows.Select(r => r[i]).Where(v => v != null).ToList();
        if (vals.Count == 0 || vals.Any(v => v is string)) return new Col(name, K.NVarChar);
        if (vals.Any(v => v is byte[])) return new Col(name, K.VarBinary);
        if (vals.Any(v => v is double)) return new Col(name, K.Float);
        return vals.All(v => v is long l && l is >= int.MinValue and <= int.MaxValue) ? new Col(name, K.Int) : new Col(name, K.BigInt);
    }

    public void Dispose() { _tx?.Dispose(); _db?.Dispose(); }
}
