// Stand-in for SQL Server used for local runs and tests: one login session: runs T-SQL batches, RPC calls and
// emulated procedures/functions on the SQLite file of its database and writes the results as TDS tokens.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace StandIn.SqlServer;

/// <summary>A stored procedure or scalar function kept in the database's __routines table.</summary>
sealed class Routine
{
    public required string Name, Kind;
    public List<string> Params = [];
    public string? Returns;
    string _body = "";
    /// <summary>The body, protected into <paramref name="p"/> (for inlining into a statement).</summary>
    public string Body(Prot p) => Tsql.Protect(_body, p);
    public string BodyText => _body;

    public static Routine Parse(string text)
    {
        var prot = new Prot(); var p = Tsql.Protect(text, prot);
        var m = Regex.Match(p, @"^\s*CREATE\s+(PROCEDURE|FUNCTION)\s+(" + Tsql.Id + @")\s*", RegexOptions.IgnoreCase);
        if (!m.Success) throw new SqlError(102, "Incorrect syntax near 'CREATE'.");
        bool fn = m.Groups[1].Value.Equals("FUNCTION", StringComparison.OrdinalIgnoreCase);
        var r = new Routine { Name = prot.Name(m.Groups[2].Value), Kind = fn ? "FUNCTION" : "PROCEDURE" };
        string rest = p[m.Length..], ps;
        if (fn)
        {
            int close = Tsql.Close(rest, rest.IndexOf('('));
            ps = rest[(rest.IndexOf('(') + 1)..close];
            var f = Regex.Match(rest[(close + 1)..], @"^\s*RETURNS\s+(\w+)\s+AS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!f.Success) throw new SqlError(102, "Incorrect syntax near 'RETURNS'.");
            r.Returns = f.Groups[1].Value;
            // A function keeps only the text after its first RETURN, as an expression to inline.
            // SQL Server also runs any statements that a scalar function's body holds before
            // RETURN.
            r._body = prot.Restore(Regex.Match(Tsql.Unblock(f.Groups[2].Value), @"\bRETURN\b\s*(.*?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value);
        }
        else
        {
            var a = Regex.Match(rest, @"^(.*?)\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            ps = a.Groups[1].Value;
            r._body = prot.Restore(a.Groups[2].Value);
        }
        foreach (var x in Tsql.SplitTop(ps).Where(x => x.Length > 0)) r.Params.Add(Regex.Match(x, @"^@\w+").Value.ToLowerInvariant());
        return r;
    }
}

sealed class Session : IDisposable
{
    public readonly SqlServerStandIn Server;
    public readonly string Database;
    readonly SqliteConnection _db;
    SqliteTransaction? _tx;
    long _txId;
    bool _inProc;
    public TokenWriter Out = null!;
    readonly Dictionary<string, Routine?> _routines = new(StringComparer.OrdinalIgnoreCase);

    public Session(SqlServerStandIn server, string db)
    {
        Server = server; Database = db;
        _db = server.OpenDatabase(db);
        _db.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture), false);
        _db.CreateFunction("datediff", (string u, object? a, object? b) => a == null || b == null ? (long?)null : DateDiff(u, Conv.ToDateTime(a), Conv.ToDateTime(b)));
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

    public Routine? FindRoutine(string name)
    {
        // Lookups are cached for the session's lifetime, including misses. A procedure that
        // another session creates or replaces later stays unseen here. In SQL Server it would be
        // visible at once.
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
        // A second BEGIN TRANSACTION is ignored, so the first COMMIT commits everything. SQL
        // Server counts the nesting and commits only at the outermost COMMIT.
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
    }

    // ---- requests ----
    public void RunBatch(string sql)
    {
        _inProc = false;
        RunText(sql, new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>`sp_executesql`, or a stored procedure: binds the arguments to its parameters and runs the body; outputs are sent back.</summary>
    public void RunRpc(string name, List<RpcParam> ps)
    {
        _inProc = true;
        var vars = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var p in ps.Skip(2)) vars[Norm(p.Name)] = p.Value;
            RunText(ps[0].Value as string ?? "", vars);
        }
        else
        {
            var r = FindRoutine(name);
            if (r is not { Kind: "PROCEDURE" }) throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
            // An argument the caller left out binds to null. SQL Server would use the parameter's
            // default or raise an error.
            foreach (var p in r.Params) vars[p] = ps.FirstOrDefault(x => Norm(x.Name) == p)?.Value;
            RunText(r.BodyText, vars);
        }
        // The return status is always 0. SQL Server sends the value the procedure returned.
        Out.U8(0x79); Out.U32(0);
        for (int i = 0; i < ps.Count; i++)
            if (ps[i].Output) Out.ReturnValue(i, ps[i].Name, ps[i].Type, vars.GetValueOrDefault(Norm(ps[i].Name)));
        Out.Done(0xFE, 0, 0, 0);
    }

    static string Norm(string n) => (n.StartsWith('@') ? n : "@" + n).ToLowerInvariant();

    void RunText(string sql, Dictionary<string, object?> vars)
    {
        var prot = new Prot();
        foreach (var st in Tsql.Split(Tsql.Protect(sql, prot)))
        {
            if (Server.Verbose) Console.Error.WriteLine($"[sql] {prot.Restore(st)}");
            Exec(st, prot, vars);
        }
    }

    const RegexOptions IC = RegexOptions.IgnoreCase | RegexOptions.Singleline;

    void Exec(string p, Prot prot, Dictionary<string, object?> vars)
    {
        Match m;
        string head = Regex.Match(p, @"^\s*(\w+)(\s+(\w+))?").Value.ToUpperInvariant();
        if (Regex.IsMatch(head, @"^SET\b")) return; // session options are accepted and ignored
        if ((m = Regex.Match(p, @"^SELECT\s+(@\w+\s*=.*)$", IC)).Success) { AssignSelect(m.Groups[1].Value, prot, vars); return; }
        if (Regex.IsMatch(head, @"^(CREATE|ALTER)\s+LOGIN")) { LoginDdl(p, prot); return; }
        if (Regex.IsMatch(head, @"^CREATE\s+(PROCEDURE|FUNCTION)\b"))
        {
            var text = prot.Restore(p); var r = Routine.Parse(text);
            using var cmd = Cmd("INSERT OR REPLACE INTO __routines (name, text) VALUES (@n, @t)");
            cmd.Parameters.AddWithValue("@n", r.Name); cmd.Parameters.AddWithValue("@t", text);
            cmd.ExecuteNonQuery(); _routines.Remove(r.Name); return;
        }
        if (Regex.IsMatch(head, @"^CREATE\s+TABLE")) { Run(Tsql.CreateTable(p, prot), prot, vars, null); return; }
        Run(p, prot, vars, Tsql.Hints(p, n => FindRoutine(prot.Name(n))));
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

    /// <summary>`CREATE LOGIN x WITH PASSWORD = '…'`, `ALTER LOGIN x WITH PASSWORD = '…' OLD_PASSWORD = '…'`.</summary>
    void LoginDdl(string p, Prot prot)
    {
        var m = Regex.Match(p, @"^(CREATE|ALTER)\s+LOGIN\s+(" + Tsql.Id + @")(.*)$", IC);
        string name = prot.Name(m.Groups[2].Value), rest = m.Groups[3].Value;
        string? Opt(string o) { var x = Regex.Match(rest, @"\b" + o + @"\s*=\s*(" + Tsql.LitRx + ")", IC); return x.Success ? prot.Lit(x.Groups[1].Value) : null; }
        string? pwd = Opt("PASSWORD");
        if (pwd == null) throw new SqlError(15019, "Only SQL logins WITH PASSWORD are supported by the stand-in.");
        // ALTER LOGIN is refused without a matching OLD_PASSWORD, even for sa. SQL Server lets a
        // login with ALTER ANY LOGIN permission change it without the old password.
        if (m.Groups[1].Value.Equals("CREATE", StringComparison.OrdinalIgnoreCase)) Server.CreateLogin(name, pwd);
        else Server.AlterLogin(name, pwd, Opt("OLD_PASSWORD"));
    }

    /// <summary>Translates and runs one statement, sending its rows or its row count.</summary>
    void Run(string p, Prot prot, Dictionary<string, object?> vars, string?[]? hints)
    {
        var r = Query(p, prot, vars, hints ?? []);
        int cmd = Regex.Match(p, @"^\s*(\w+)").Value.ToUpperInvariant() switch { "INSERT" => 0xC3, "UPDATE" => 0xC5, "DELETE" => 0xC4, "SELECT" => 0xC1, _ => 0xC6 };
        if (r.cols == null) { Out.Done(_inProc ? 0xFF : 0xFD, cmd is 0xC3 or 0xC4 or 0xC5 ? 0x11 : 0x01, cmd, Math.Max(r.changes, 0)); return; }
        Out.ColMetadata(r.cols);
        foreach (var row in r.rows!) Out.Row(r.cols, row);
        Out.Done(_inProc ? 0xFF : 0xFD, 0x11, cmd, r.rows.Count);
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
            if (col.Kind == K.Decimal && d != null && !d.Contains('('))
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

    public void Dispose() { _tx?.Dispose(); _db.Dispose(); }
}
