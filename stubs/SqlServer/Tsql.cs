// Stand-in for SQL Server used for local runs and tests: the regex-based T-SQL to SQLite rewriting
// (only the forms the project, EF Core, Dapper and DbUp send) and batch splitting.
using System.Text;
using System.Text.RegularExpressions;

namespace StandIn.SqlServer;

/// <summary>String literals and quoted identifiers taken out of a statement, so rewrites never touch them.</summary>
sealed class Prot
{
    public readonly List<string> Lits = [], Ids = [];
    public string Lit(string token) => Lits[int.Parse(token.Trim('\u0001'))].Replace("''", "'");
    /// <summary>Name behind an identifier token (placeholder or plain word).</summary>
    public string Name(string token) => token.StartsWith('\u0002') ? Ids[int.Parse(token.Trim('\u0002'))] : token;
    public string Restore(string p) => Regex.Replace(p, "\u0001(\\d+)\u0001|\u0002(\\d+)\u0002", m => m.Groups[1].Success
        ? "'" + Lits[int.Parse(m.Groups[1].Value)] + "'" : "\"" + Ids[int.Parse(m.Groups[2].Value)].Replace("\"", "\"\"") + "\"");
}

sealed record Tok(int Pos, int End, string Text, int Depth, bool LineStart)
{
    public string U => Text.ToUpperInvariant();
}

static class Tsql
{
    const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    public const string Id = "(?:\u0002\\d+\u0002|[A-Za-z_#][\\w#$]*)";
    public const string LitRx = "\u0001\\d+\u0001";

    /// <summary>Removes comments, moves literals and quoted identifiers into <paramref name="p"/>, drops `dbo.` prefixes.</summary>
    public static string Protect(string s, Prot p)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < s.Length;)
        {
            char c = s[i], n = i + 1 < s.Length ? s[i + 1] : '\0';
            // Only line comments are stripped here; block comments stay in the text, so the
            // rewrites below can still match inside them, whereas SQL Server ignores their
            // contents.
            if (c == '-' && n == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            bool nPrefix = (c == 'N' || c == 'n') && n == '\'' && (i == 0 || !IsW(s[i - 1]));
            // Only single-quoted literals and bracketed names are protected; double-quoted
            // identifiers stay in the text, although SQL Server treats them as identifiers when
            // QUOTED_IDENTIFIER is on.
            if (c == '\'' || nPrefix)
            {
                if (nPrefix) i++;
                int j = i + 1; var lit = new StringBuilder();
                while (j < s.Length) { if (s[j] == '\'') { if (j + 1 < s.Length && s[j + 1] == '\'') { lit.Append("''"); j += 2; continue; } break; } lit.Append(s[j++]); }
                sb.Append('\u0001').Append(p.Lits.Count).Append('\u0001'); p.Lits.Add(lit.ToString()); i = j + 1; continue;
            }
            if (c == '[')
            {
                int j = i + 1; var id = new StringBuilder();
                while (j < s.Length) { if (s[j] == ']') { if (j + 1 < s.Length && s[j + 1] == ']') { id.Append(']'); j += 2; continue; } break; } id.Append(s[j++]); }
                i = j + 1; Ident(sb, id.ToString(), i < s.Length && s[i] == '.', p, ref i); continue;
            }
            if (IsW(c) && !char.IsDigit(c) && c != '@')
            {
                int j = i; while (j < s.Length && IsW(s[j])) j++;
                string w = s[i..j]; i = j;
                if (w.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i < s.Length && s[i] == '.') { i++; continue; }
                sb.Append(w); continue;
            }
            sb.Append(c); i++;
        }
        return sb.ToString();
    }

    static void Ident(StringBuilder sb, string id, bool dotNext, Prot p, ref int i)
    {
        if (id.Equals("dbo", StringComparison.OrdinalIgnoreCase) && dotNext) { i++; return; }
        int k = p.Ids.FindIndex(x => x.Equals(id, StringComparison.OrdinalIgnoreCase));
        if (k < 0) { k = p.Ids.Count; p.Ids.Add(id); }
        sb.Append('\u0002').Append(k).Append('\u0002');
    }

    static bool IsW(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';

    public static List<Tok> Lex(string p)
    {
        var r = new List<Tok>(); int depth = 0; bool ls = true;
        for (int i = 0; i < p.Length;)
        {
            char c = p[i];
            if (c == '\n') { ls = true; i++; continue; }
            if (char.IsWhiteSpace(c)) { i++; continue; }
            int j = i + 1;
            if (c == '\u0001' || c == '\u0002') j = p.IndexOf(c, i + 1) + 1;
            else if (IsW(c) || c == '.' && j < p.Length && char.IsDigit(p[j])) while (j < p.Length && (IsW(p[j]) || p[j] == '.' && char.IsDigit(p[i]))) j++;
            if (c == ')') depth--;
            r.Add(new Tok(i, j, p[i..j], depth, ls)); ls = false;
            if (c == '(') depth++;
            i = j;
        }
        return r;
    }

    static readonly HashSet<string> StmtKw = ["CREATE", "ALTER", "INSERT", "UPDATE", "DELETE"];
    static readonly Regex SetOpt = new(@"^(NOCOUNT|IMPLICIT_TRANSACTIONS)", RegexOptions.IgnoreCase);

    /// <summary>True when the token starts a statement (used for splitting).</summary>
    static bool StartsStmt(List<Tok> t, int k) =>
        t[k].U == "SET" ? k + 1 < t.Count && SetOpt.IsMatch(t[k + 1].Text) : StmtKw.Contains(t[k].U);

    /// <summary>Splits a batch into statements: on top-level `;` and before statement keywords that start a line.</summary>
    public static List<string> Split(string p)
    {
        var t = Lex(p); var res = new List<string>();
        int start = 0; bool first = true;
        void Cut(int at) { var s = p[start..at].Trim(); if (s.Length > 0) res.Add(s); start = at; }
        for (int k = 0; k < t.Count; k++)
        {
            var tok = t[k]; string u = tok.U;
            if (tok.Depth > 0 || tok.Text == "(") continue;
            if (u == ";") { Cut(tok.Pos); start = tok.End; first = true; continue; }
            if (first)
            {
                first = false;
                if (u == "CREATE" && k + 1 < t.Count && t[k + 1].U is "PROCEDURE" or "FUNCTION") { Cut(p.Length); return res; }
                continue;
            }
            if ((tok.LineStart || u == "SET") && StartsStmt(t, k)) Cut(tok.Pos);
        }
        Cut(p.Length);
        return res;
    }

    /// <summary>Strips an outer BEGIN … END.</summary>
    public static string Unblock(string p)
    {
        var m = Regex.Match(p.Trim(), @"^BEGIN\b(.*)\bEND\s*;?$", I);
        return m.Success ? m.Groups[1].Value : p;
    }

    /// <summary>Finds the matching close paren for the open paren at <paramref name="open"/>.</summary>
    public static int Close(string s, int open)
    {
        for (int d = 0, i = open; i < s.Length; i++) { if (s[i] == '(') d++; else if (s[i] == ')' && --d == 0) return i; }
        return s.Length - 1;
    }

    public static List<string> SplitTop(string s)
    {
        var r = new List<string>(); int d = 0, st = 0;
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '(') d++; else if (s[i] == ')') d--;
            else if (s[i] == ',' && d == 0) { r.Add(s[st..i].Trim()); st = i + 1; }
        }
        r.Add(s[st..].Trim());
        return r;
    }

    /// <summary>Type hints for the select list of a statement: the return types of the user functions called there.</summary>
    public static string?[] Hints(string p, Func<string, Routine?> fn)
    {
        var m = Regex.Match(p, @"^\s*SELECT\s+", I);
        if (!m.Success) return [];
        var t = Lex(p[m.Length..]); int end = p.Length - m.Length;
        foreach (var tok in t)
            if (tok.Depth < 0 || tok.Depth == 0 && (tok.U is "FROM" or "WHERE" or "GROUP" or "ORDER" or "UNION" or ";")) { end = tok.Pos; break; }
        return SplitTop(p.Substring(m.Length, end))
            .Select(item => Regex.Match(item, "^(" + Id + @")\s*\(") is { Success: true } x && fn(x.Groups[1].Value) is { } r ? r.Returns : null).ToArray();
    }

    static string SqliteType(string t) => t.ToLowerInvariant() switch
    {
        "bit" or "smallint" or "int" or "bigint" => "INTEGER",
        "decimal" or "float" => "REAL",
        "varbinary" => "BLOB",
        _ => "TEXT"
    };

    /// <summary>Rewrites one protected T-SQL statement to SQLite (still protected).</summary>
    public static string Rewrite(string p, Prot prot, Session s)
    {
        // inline user functions: dbo.fnX(args) → (body with @params replaced by the arguments)
        for (int round = 0; round < 8; round++)
        {
            bool changed = false;
            foreach (Match m in Regex.Matches(p, "(" + Id + @")\s*\("))
            {
                if (s.FindRoutine(prot.Name(m.Groups[1].Value)) is not { Kind: "FUNCTION" } r) continue;
                int open = m.Index + m.Length - 1, close = Close(p, open);
                var args = SplitTop(p[(open + 1)..close]); var body = r.Body(prot);
                for (int i = 0; i < r.Params.Count; i++)
                    body = Regex.Replace(body, Regex.Escape(r.Params[i]) + @"(?![\w@#$])", i < args.Count ? "(" + args[i].Replace("$", "$$") + ")" : "NULL", RegexOptions.IgnoreCase);
                p = p[..m.Index] + "(" + body + ")" + p[(close + 1)..]; changed = true; break;
            }
            if (!changed) break;
        }
        p = Regex.Replace(p, @"\bSCOPE_IDENTITY\s*\(\s*\)|@@IDENTITY\b", "last_insert_rowid()", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"(?<!@)@(\w+)", m => "@" + m.Groups[1].Value.ToLowerInvariant());
        p = Regex.Replace(p, @"\b(DATEDIFF)\s*\(\s*(\w+)\s*,", "$1('$2',", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bAS\s+(nvarchar|datetime2?|uniqueidentifier|bit|smallint|int|bigint|decimal|float|varbinary)\b(\s*\([^)]*\))?(?=\s*\))",
            m => "AS " + SqliteType(m.Groups[1].Value), RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"(" + LitRx + @")\s*\+(?!=)", "$1 ||");
        p = Regex.Replace(p, @"(?<![=<>!])\+\s*(" + LitRx + ")", "|| $1");
        p = Regex.Replace(p, @"\bINFORMATION_SCHEMA\.TABLES\b", "(SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table')", RegexOptions.IgnoreCase);
        p = Top(p);
        p = Output(p);
        return p;
    }

    /// <summary>`SELECT TOP n …` → `SELECT … LIMIT n` (wrapped in a subquery when a UNION follows).</summary>
    static string Top(string p)
    {
        for (int guard = 0; guard < 50; guard++)
        {
            // Only the row count is turned into LIMIT here; TOP … PERCENT and WITH TIES are not
            // recognized, while SQL Server supports both.
            var m = Regex.Match(p, @"\bSELECT\s+TOP\s*(?:\(\s*([^()]+?)\s*\)|(\d+))", RegexOptions.IgnoreCase);
            if (!m.Success) return p;
            string n = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
            int from = m.Index + m.Length, depth = 0, end = p.Length; bool union = false;
            foreach (var t in Lex(p[from..]))
            {
                if (t.Text == "(") { depth++; continue; }
                if (t.Text == ")") { if (depth-- == 0) { end = from + t.Pos; break; } continue; }
                if (depth == 0 && t.U is "UNION" or ";") { end = from + t.Pos; union = t.U == "UNION"; break; }
            }
            string body = p[from..end].TrimEnd();
            p = p[..m.Index] + (union ? $"SELECT * FROM (SELECT {body} LIMIT {n}) " : $"SELECT {body} LIMIT {n} ") + p[end..];
        }
        return p;
    }

    /// <summary>`OUTPUT INSERTED.x` / `OUTPUT 1` → `RETURNING x` / `RETURNING 1`.</summary>
    static string Output(string p)
    {
        if (!Regex.IsMatch(p, @"^\s*(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase)) return p;
        var t = Lex(p); int k = t.FindIndex(x => x.Depth == 0 && x.U == "OUTPUT");
        if (k < 0) return p;
        int e = t.FindIndex(k + 1, x => x.Depth == 0 && x.U is "VALUES" or "WHERE");
        int endPos = e < 0 ? p.Length : t[e].Pos;
        string list = Regex.Replace(p[t[k].End..endPos], @"\bINSERTED\.", "", RegexOptions.IgnoreCase).Trim();
        string rest = p[endPos..].TrimEnd().TrimEnd(';');
        return p[..t[k].Pos] + rest + " RETURNING " + list;
    }

    /// <summary>Column types for the OUTPUT list (`INSERTED.x` → that column of the target table).</summary>
    public static (string table, List<string?> cols)? OutputCols(string p, Prot prot)
    {
        var m = Regex.Match(p, @"^\s*(?:INSERT\s+(?:INTO\s+)?|UPDATE\s+|DELETE\s+(?:FROM\s+)?)(" + Id + @")", RegexOptions.IgnoreCase);
        var o = Regex.Match(p, @"\bOUTPUT\s+(.*?)(?=\s+(VALUES|WHERE)\b|$)", I);
        if (!m.Success || !o.Success) return null;
        return (prot.Name(m.Groups[1].Value), SplitTop(o.Groups[1].Value).Select(c =>
        {
            var x = Regex.Match(c, @"^INSERTED\.(" + Id + ")", RegexOptions.IgnoreCase);
            return x.Success ? prot.Name(x.Groups[1].Value) : null;
        }).ToList());
    }

    /// <summary>CREATE TABLE: IDENTITY primary key → INTEGER PRIMARY KEY AUTOINCREMENT, text columns case-insensitive.</summary>
    public static string CreateTable(string p, Prot prot)
    {
        int open = p.IndexOf('('), close = Close(p, open);
        var items = SplitTop(p[(open + 1)..close]);
        string? identity = null;
        foreach (var it in items)
            if (Regex.Match(it, "^(" + Id + @")\s.*\bIDENTITY\b", I) is { Success: true } im) identity = im.Groups[1].Value;
        var outItems = items.Select(it => Regex.IsMatch(it, @"^PRIMARY\b", RegexOptions.IgnoreCase) ? it : Column(it, identity, prot));
        return p[..open] + "(" + string.Join(",\n ", outItems) + ")" + Regex.Replace(p[(close + 1)..], @"^\s*;?\s*$", "");
    }

    /// <summary>One column definition of CREATE TABLE.</summary>
    static string Column(string it, string? identity, Prot prot)
    {
        var cm = Regex.Match(it, "^(" + Id + @")\s+(" + Id + @")(\s*\([^)]*\))?(.*)$", I);
        string name = cm.Groups[1].Value, type = prot.Name(cm.Groups[2].Value), args = cm.Groups[3].Value.Trim(), rest = cm.Groups[4].Value;
        if (name == identity)
        {
            rest = Regex.Replace(rest, @"\bIDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)|(\bCONSTRAINT\s+" + Id + @"\s+)?\bPRIMARY\s+KEY\b", "", RegexOptions.IgnoreCase);
            return $"{name} INTEGER PRIMARY KEY AUTOINCREMENT {rest.Trim()}";
        }
        if (Regex.IsMatch(args, @"\(\s*max\s*\)", RegexOptions.IgnoreCase)) args = "";
        // SQLite's NOCASE folds ASCII letters only, so accented letters still compare
        // case-sensitively, unlike the case-insensitive Latin1 collation of SQL Server; the
        // collation is added only to nvarchar and uniqueidentifier columns.
        if (Regex.IsMatch(type, "^(nvarchar|uniqueidentifier)$", RegexOptions.IgnoreCase)) rest = " COLLATE NOCASE" + rest;
        return $"{name} {type}{args}{rest}";
    }
}
