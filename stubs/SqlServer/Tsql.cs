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
            if (c == '-' && n == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && n == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? s.Length : e + 2; sb.Append(' '); continue; }
            bool nPrefix = (c == 'N' || c == 'n') && n == '\'' && (i == 0 || !IsW(s[i - 1]));
            if (c == '\'' || nPrefix)
            {
                if (nPrefix) i++;
                int j = i + 1; var lit = new StringBuilder();
                while (j < s.Length) { if (s[j] == '\'') { if (j + 1 < s.Length && s[j + 1] == '\'') { lit.Append("''"); j += 2; continue; } break; } lit.Append(s[j++]); }
                sb.Append('\u0001').Append(p.Lits.Count).Append('\u0001'); p.Lits.Add(lit.ToString()); i = j + 1; continue;
            }
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"'; int j = i + 1; var id = new StringBuilder();
                while (j < s.Length) { if (s[j] == close) { if (j + 1 < s.Length && s[j + 1] == close) { id.Append(close); j += 2; continue; } break; } id.Append(s[j++]); }
                i = j + 1; Ident(sb, id.ToString(), i < s.Length && s[i] == '.', p, ref i); continue;
            }
            if (IsW(c) && !char.IsDigit(c) && c != '@' || c == '#')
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
        string prev = sb.ToString().TrimEnd();
        if (Regex.IsMatch(id, "^(INFORMATION_SCHEMA|sys|PRIMARY)$", RegexOptions.IgnoreCase) ||
            Regex.IsMatch(prev, @"(INFORMATION_SCHEMA|\bsys)\.$", RegexOptions.IgnoreCase)) { sb.Append(id); return; }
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

    static readonly HashSet<string> StmtKw = ["CREATE", "ALTER", "DROP", "INSERT", "UPDATE", "DELETE", "EXEC", "EXECUTE", "DECLARE", "PRINT",
        "MERGE", "TRUNCATE", "USE", "GRANT", "DENY", "REVOKE", "RETURN", "IF", "WHILE", "COMMIT", "ROLLBACK", "SAVE", "RAISERROR", "THROW"];
    static readonly Regex SetOpt = new(@"^(@|NOCOUNT|XACT_ABORT|IMPLICIT_TRANSACTIONS|ANSI_\w+|QUOTED_IDENTIFIER|TRANSACTION|DATEFORMAT|DATEFIRST|LANGUAGE|ARITHABORT|LOCK_TIMEOUT|DEADLOCK_PRIORITY|CONCAT_NULL_YIELDS_NULL|NUMERIC_ROUNDABORT|STATISTICS|TEXTSIZE|ROWCOUNT|NOEXEC|CURSOR_CLOSE_ON_COMMIT|IDENTITY_INSERT)", RegexOptions.IgnoreCase);

    /// <summary>True when the token starts a statement (used for splitting and for IF bodies).</summary>
    static bool StartsStmt(List<Tok> t, int k, bool selectToo)
    {
        string u = t[k].U, next = k + 1 < t.Count ? t[k + 1].Text : "";
        if (u == "SET") return SetOpt.IsMatch(next);
        if (u == "BEGIN") return Regex.IsMatch(next, "^TRAN(SACTION)?$", RegexOptions.IgnoreCase);
        if (u == "SELECT") return selectToo;
        return StmtKw.Contains(u);
    }

    static bool IsBlockBegin(List<Tok> t, int k) => t[k].U == "BEGIN" && !(k + 1 < t.Count && Regex.IsMatch(t[k + 1].Text, "^(TRAN|TRANSACTION|DISTRIBUTED)$", RegexOptions.IgnoreCase));

    /// <summary>Splits a batch into statements: on top-level `;` and before statement keywords that start a line.</summary>
    public static List<string> Split(string p)
    {
        var t = Lex(p); var res = new List<string>();
        int start = 0, block = 0; string? first = null, prev = null; bool pending = false;
        void Cut(int at) { var s = p[start..at].Trim(); if (s.Length > 0) res.Add(s); start = at; }
        for (int k = 0; k < t.Count; k++)
        {
            var tok = t[k]; string u = tok.U;
            if (tok.Depth > 0 || tok.Text == "(") { prev = u; continue; }
            if (u == ";" && block == 0) { Cut(tok.Pos); start = tok.End; first = null; prev = null; pending = false; continue; }
            if (first == null)
            {
                first = u; pending = u is "IF" or "WHILE";
                if (u is "CREATE" or "ALTER")
                {
                    int j = k + 1; if (j + 1 < t.Count && t[j].U == "OR") j += 2;
                    if (j < t.Count && t[j].U is "PROC" or "PROCEDURE" or "FUNCTION" or "TRIGGER" or "VIEW") { Cut(p.Length); return res; }
                }
                if (IsBlockBegin(t, k)) block++;
                prev = u; continue;
            }
            if (IsBlockBegin(t, k) || u == "CASE") { block++; pending = false; prev = u; continue; }
            if (u == "END") { block--; prev = u; continue; }
            if (u == "ELSE" && block == 0) { pending = true; prev = u; continue; }
            bool selectSplit = tok.LineStart && first is "SELECT" or "UPDATE" or "DELETE" or "SET" or "DECLARE" or "DROP" or "EXEC" or "USE" or "PRINT" or "CREATE" or "ALTER"
                && prev is not ("UNION" or "ALL" or "EXCEPT" or "INTERSECT" or "AS");
            if (block == 0 && StartsStmt(t, k, pending || selectSplit))
            {
                bool after = prev is "ON" or "OR" or "FOR" or "THEN" || first == "MERGE" && u is "INSERT" or "UPDATE" or "DELETE";
                if (pending) pending = u is "IF" or "WHILE";
                else if (!after && (tok.LineStart || u == "SET" || u == "BEGIN" && tok.LineStart)) { Cut(tok.Pos); first = u; pending = u is "IF" or "WHILE"; }
            }
            prev = u;
        }
        Cut(p.Length);
        return res;
    }

    /// <summary>For `IF cond body [ELSE body]`: the condition, the body and the else part (protected text).</summary>
    public static (string cond, string body, string? els) SplitIf(string p)
    {
        var t = Lex(p); int k = 1, block = 0;
        while (k < t.Count && !(t[k].Depth == 0 && (StartsStmt(t, k, true) || IsBlockBegin(t, k)))) k++;
        if (k >= t.Count) throw new SqlError(102, "Incorrect syntax near 'IF'.");
        string cond = p[t[1].Pos..t[k].Pos];
        for (int j = k; j < t.Count; j++)
        {
            if (t[j].Depth > 0) continue;
            if (IsBlockBegin(t, j) || t[j].U == "CASE") block++;
            else if (t[j].U == "END") block--;
            else if (t[j].U == "ELSE" && block == 0) return (cond, p[t[k].Pos..t[j].Pos], p[t[j].End..]);
        }
        return (cond, p[t[k].Pos..], null);
    }

    /// <summary>Strips an outer BEGIN … END.</summary>
    public static string Unblock(string p)
    {
        var m = Regex.Match(p.Trim(), @"^BEGIN\b(?!\s+TRAN)(.*)\bEND\s*;?$", I);
        return m.Success ? m.Groups[1].Value : p;
    }

    /// <summary>Finds the matching close paren for the open paren at <paramref name="open"/>.</summary>
    public static int Close(string s, int open)
    {
        for (int d = 0, i = open; i < s.Length; i++) { if (s[i] == '(') d++; else if (s[i] == ')' && --d == 0) return i; }
        return s.Length - 1;
    }

    public static List<string> SplitTop(string s, char sep = ',')
    {
        var r = new List<string>(); int d = 0, st = 0;
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '(') d++; else if (s[i] == ')') d--;
            else if (s[i] == sep && d == 0) { r.Add(s[st..i].Trim()); st = i + 1; }
        }
        r.Add(s[st..].Trim());
        return r;
    }

    /// <summary>Type hints for the select list of a statement: explicit CAST/CONVERT types, bit CASEs, function return types.</summary>
    public static string?[] Hints(string p, Func<string, Routine?> fn)
    {
        var m = Regex.Match(p, @"^\s*(?:WITH\b.*?\)\s*)?SELECT\s+(?:DISTINCT\s+|ALL\s+)?(?:TOP\s*(?:\([^)]*\)|\S+)\s+)?", I);
        if (!m.Success) return [];
        var t = Lex(p[m.Length..]); int end = p.Length - m.Length;
        foreach (var tok in t)
            if (tok.Depth < 0 || tok.Depth == 0 && (tok.U is "FROM" or "WHERE" or "GROUP" or "ORDER" or "UNION" or "EXCEPT" or "INTERSECT" or "INTO" or "HAVING" or "OFFSET" or ";")) { end = tok.Pos; break; }
        var hints = new List<string?>();
        foreach (var item in SplitTop(p.Substring(m.Length, end)))
        {
            if (item == "*" || item.EndsWith(".*")) break;
            Match x;
            if ((x = Regex.Match(item, @"^CAST\s*\(", I)).Success)
            {
                var inner = item[(x.Length - 1)..(Close(item, x.Length - 1) + 1)];
                var a = Regex.Match(inner, @"\bAS\s+(\w+\s*(?:\([^)]*\))?)\s*\)$", I);
                hints.Add(a.Success ? a.Groups[1].Value : null);
            }
            else if ((x = Regex.Match(item, @"^CONVERT\s*\(\s*(\w+\s*(?:\(\s*\d+\s*(?:,\s*\d+\s*)?\))?)", I)).Success) hints.Add(x.Groups[1].Value);
            else if ((x = Regex.Match(item, @"^CASE\b.*?\bTHEN\s+CAST\s*\(\s*[^()]*?\s+AS\s+(\w+)\s*\)", I)).Success) hints.Add(x.Groups[1].Value);
            else if (Regex.IsMatch(item, @"^COUNT_BIG\s*\(", I)) hints.Add("bigint");
            else if ((x = Regex.Match(item, "^(" + Id + @")\s*\(")).Success && fn(x.Groups[1].Value) is { } r) hints.Add(r.Returns);
            else hints.Add(null);
        }
        return hints.ToArray();
    }

    static string Call(string s, string name, Func<List<string>, string> f)
    {
        for (int guard = 0; guard < 200; guard++)
        {
            var m = Regex.Match(s, @"\b" + name + @"\s*\(", RegexOptions.IgnoreCase);
            if (!m.Success) return s;
            int open = m.Index + m.Length - 1, close = Close(s, open);
            s = s[..m.Index] + f(SplitTop(s[(open + 1)..close])) + s[(close + 1)..];
        }
        return s;
    }

    static string SqliteType(string t) => t.ToLowerInvariant() switch
    {
        var x when Regex.IsMatch(x, "^(bit|tinyint|smallint|int|bigint)$") => "INTEGER",
        var x when Regex.IsMatch(x, "^(decimal|numeric|money|smallmoney|float|real)$") => "REAL",
        var x when Regex.IsMatch(x, "^(binary|varbinary|image)$") => "BLOB",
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
                    body = Regex.Replace(body, Regex.Escape(r.Params[i].Name) + @"(?![\w@#$])", i < args.Count ? "(" + args[i].Replace("$", "$$") + ")" : "NULL", RegexOptions.IgnoreCase);
                p = p[..m.Index] + "(" + body + ")" + p[(close + 1)..]; changed = true; break;
            }
            if (!changed) break;
        }
        p = Regex.Replace(p, @"\b(SCOPE_IDENTITY\s*\(\s*\)|IDENT_CURRENT\s*\([^)]*\))|@@IDENTITY\b", "last_insert_rowid()", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"@@ROWCOUNT\b", "changes()", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"@@TRANCOUNT\b", s.InTransaction ? "1" : "0", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"@@SPID\b", s.Spid.ToString(), RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"@@(ERROR|OPTIONS|MAX_PRECISION)\b", "0", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"@@(VERSION|SERVERNAME)\b", "'Microsoft SQL Server 2022 (stand-in)'", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bCURRENT_TIMESTAMP\b", "getdate()", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"(?<!@)@(\w+)", m => "@" + m.Groups[1].Value.ToLowerInvariant());
        p = Regex.Replace(p, @"\bISNULL\s*\(", "ifnull(", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bLEFT\s*\(", "__left(", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bRIGHT\s*\(", "__right(", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bCOUNT_BIG\s*\(", "count(", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\b(DATEDIFF|DATEADD|DATEPART|DATENAME)\s*\(\s*(\w+)\s*,", "$1('$2',", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bCONVERT\s*\(\s*(\w+)(?:\s*\([^)]*\))?\s*,", "__convert('$1',", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bAS\s+(n?varchar|n?char|n?text|datetime2?|date|time|datetimeoffset|smalldatetime|uniqueidentifier|bit|tinyint|smallint|int|bigint|decimal|numeric|money|float|real|varbinary|binary)\b(\s*\([^)]*\))?(?=\s*\))",
            m => "AS " + SqliteType(m.Groups[1].Value), RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\(\s*max\s*\)", "", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bWITH\s*\(\s*(NOLOCK|UPDLOCK|ROWLOCK|HOLDLOCK|READPAST|TABLOCK|READCOMMITTED|SERIALIZABLE|XLOCK|PAGLOCK)\b[^)]*\)", "", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bOPTION\s*\([^)]*\)", "", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bCOLLATE\s+(\w+)", m => "COLLATE " + (Regex.IsMatch(m.Groups[1].Value, "_(CS|BIN2?)(_|$)", RegexOptions.IgnoreCase) ? "BINARY" : "NOCASE"), RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bOPENJSON\s*\(([^()]*)\)\s*WITH\s*\([^()]*\)", "json_each($1)", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bOPENJSON\s*\(", "json_each(", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"(" + LitRx + @")\s*\+(?!=)", "$1 ||");
        p = Regex.Replace(p, @"(?<![=<>!])\+\s*(" + LitRx + ")", "|| $1");
        p = Regex.Replace(p, @"\bOBJECT_ID\s*\(([^(),]*)(?:,[^()]*)?\)", "(SELECT rowid FROM sqlite_master WHERE lower(name) = lower(__objname($1)) UNION ALL SELECT 1000000 + rowid FROM __routines WHERE lower(name) = lower(__objname($1)) LIMIT 1)", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bINFORMATION_SCHEMA\.TABLES\b", "(SELECT db_name() AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\' AND name NOT LIKE '\\_\\_%' ESCAPE '\\')", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bINFORMATION_SCHEMA\.COLUMNS\b", "(SELECT db_name() AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name AS TABLE_NAME, c.name AS COLUMN_NAME, c.cid + 1 AS ORDINAL_POSITION, c.type AS DATA_TYPE, CASE c.\"notnull\" WHEN 1 THEN 'NO' ELSE 'YES' END AS IS_NULLABLE FROM sqlite_master m, pragma_table_info(m.name) c WHERE m.type = 'table')", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bsys\.(tables|objects|views)\b", m => $"(SELECT name, rowid AS object_id, 1 AS schema_id, CASE type WHEN 'view' THEN 'V' ELSE 'U' END AS type FROM sqlite_master WHERE type IN ('table','view'))", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bsys\.databases\b", m => "(SELECT column1 AS name, column2 AS database_id FROM (VALUES " + string.Join(", ", s.Server.Databases().Select((d, i) => $"('{d.Replace("'", "''")}', {i + 1})")) + "))", RegexOptions.IgnoreCase);
        p = Regex.Replace(p, @"\bOFFSET\s+(.+?)\s+ROWS?\s+FETCH\s+(?:NEXT|FIRST)\s+(.+?)\s+ROWS?\s+ONLY\b", "LIMIT $2 OFFSET $1", I);
        p = Regex.Replace(p, @"\bOFFSET\s+(.+?)\s+ROWS?\b", "LIMIT -1 OFFSET $1", I);
        p = Top(p);
        p = Output(p);
        return p;
    }

    /// <summary>`SELECT TOP n …` → `SELECT … LIMIT n` (wrapped in a subquery when a UNION follows).</summary>
    static string Top(string p)
    {
        for (int guard = 0; guard < 50; guard++)
        {
            var m = Regex.Match(p, @"\bSELECT\s+(DISTINCT\s+)?TOP\s*(?:\(\s*([^()]+?)\s*\)|(\d+|@\w+))(\s+PERCENT|\s+WITH\s+TIES)?", RegexOptions.IgnoreCase);
            if (!m.Success) return p;
            string n = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
            string head = "SELECT " + m.Groups[1].Value;
            int from = m.Index + m.Length, depth = 0, end = p.Length; bool union = false;
            foreach (var t in Lex(p[from..]))
            {
                if (t.Text == "(") { depth++; continue; }
                if (t.Text == ")") { if (depth-- == 0) { end = from + t.Pos; break; } continue; }
                if (depth == 0 && t.U is "UNION" or "EXCEPT" or "INTERSECT" or ";") { end = from + t.Pos; union = t.U != ";"; break; }
            }
            string body = p[from..end].TrimEnd();
            p = p[..m.Index] + (union ? $"SELECT * FROM ({head}{body} LIMIT {n}) " : $"{head}{body} LIMIT {n} ") + p[end..];
        }
        return p;
    }

    /// <summary>`OUTPUT INSERTED.x` / `OUTPUT 1` → `RETURNING x` / `RETURNING 1`.</summary>
    static string Output(string p)
    {
        if (!Regex.IsMatch(p, @"^\s*(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase)) return p;
        var t = Lex(p); int k = t.FindIndex(x => x.Depth == 0 && x.U == "OUTPUT");
        if (k < 0) return p;
        int e = t.FindIndex(k + 1, x => x.Depth == 0 && x.U is "VALUES" or "SELECT" or "DEFAULT" or "WHERE" or "FROM" or "INTO" or ";");
        if (e >= 0 && t[e].U == "INTO") throw new SqlError(50000, "OUTPUT … INTO is not supported by the stand-in.");
        int endPos = e < 0 ? p.Length : t[e].Pos;
        string list = Regex.Replace(p[t[k].End..endPos], @"\b(INSERTED|DELETED)\.", "", RegexOptions.IgnoreCase).Trim();
        string rest = p[endPos..].TrimEnd().TrimEnd(';');
        return p[..t[k].Pos] + rest + " RETURNING " + list;
    }

    /// <summary>Column types for the OUTPUT list (`INSERTED.x` → that column of the target table).</summary>
    public static (string table, List<string?> cols)? OutputCols(string p, Prot prot)
    {
        var m = Regex.Match(p, @"^\s*(?:INSERT\s+(?:INTO\s+)?|UPDATE\s+|DELETE\s+(?:FROM\s+)?)(" + Id + @")", RegexOptions.IgnoreCase);
        var o = Regex.Match(p, @"\bOUTPUT\s+(.*?)(?=\s+(VALUES|SELECT|DEFAULT|WHERE|FROM)\b|;|$)", I);
        if (!m.Success || !o.Success) return null;
        return (prot.Name(m.Groups[1].Value), SplitTop(o.Groups[1].Value).Select(c =>
        {
            var x = Regex.Match(c, @"^(?:INSERTED|DELETED)\.(" + Id + ")", RegexOptions.IgnoreCase);
            return x.Success ? prot.Name(x.Groups[1].Value) : null;
        }).ToList());
    }

    /// <summary>EF Core's multi-row `MERGE … USING (VALUES …) … OUTPUT` → one INSERT … RETURNING per row.</summary>
    public static List<string>? Merge(string p)
    {
        var m = Regex.Match(p, @"^\s*MERGE\s+(?:INTO\s+)?(" + Id + @")\s+USING\s*\(\s*VALUES\s*(.*)\)\s*AS\s+(" + Id + @")\s*\(([^)]*)\)\s*ON\s+1\s*=\s*0\s+WHEN\s+NOT\s+MATCHED\s+THEN\s+INSERT\s*\(([^)]*)\)\s*VALUES\s*\((.*?)\)\s*OUTPUT\s+(.*?);?\s*$", I);
        if (!m.Success) return null;
        string alias = m.Groups[3].Value;
        var srcCols = SplitTop(m.Groups[4].Value); var vals = SplitTop(m.Groups[6].Value); var outs = SplitTop(m.Groups[7].Value);
        var rows = new List<string>(); string v = m.Groups[2].Value.Trim();
        for (int i = 0; i < v.Length; i++) if (v[i] == '(') { int c = Close(v, i); rows.Add(v[(i + 1)..c]); i = c; }
        string Sub(string expr, List<string> row) => Regex.Replace(expr, Regex.Escape(alias) + @"\.(" + Id + ")", x => row[srcCols.IndexOf(x.Groups[1].Value)]);
        return rows.Select(r =>
        {
            var row = SplitTop(r);
            var ret = outs.Select(o => Regex.Replace(Sub(o, row), @"^(INSERTED|DELETED)\.", "", RegexOptions.IgnoreCase));
            return $"INSERT INTO {m.Groups[1].Value} ({m.Groups[5].Value}) VALUES ({string.Join(", ", vals.Select(x => Sub(x, row)))}) RETURNING {string.Join(", ", ret)}";
        }).ToList();
    }

    /// <summary>CREATE TABLE: IDENTITY primary key → INTEGER PRIMARY KEY AUTOINCREMENT, text columns case-insensitive, SQL Server-only options dropped.</summary>
    public static string CreateTable(string p, Prot prot)
    {
        p = Regex.Replace(p, @"\bWITH\s*\(\s*\w+\s*=[^()]*\)|\b(TEXTIMAGE_ON|ON)\s+PRIMARY\b(?!\s+KEY)|\b(NON)?CLUSTERED\b|\bROWGUIDCOL\b|\bNOT\s+FOR\s+REPLICATION\b", "", RegexOptions.IgnoreCase);
        int open = p.IndexOf('('), close = Close(p, open);
        var items = SplitTop(p[(open + 1)..close]);
        string? identity = null;
        foreach (var it in items)
            if (Regex.Match(it, "^(" + Id + @")\s.*\bIDENTITY\b", I) is { Success: true } im) identity = im.Groups[1].Value;
        var outItems = new List<string>();
        foreach (var it in items)
        {
            if (Regex.IsMatch(it, @"^(CONSTRAINT\s+" + Id + @"\s+)?PRIMARY\s+KEY\s*\(\s*" + Regex.Escape(identity ?? "\u0003") + @"(\s+(ASC|DESC))?\s*\)$", I)) continue;
            if (Regex.IsMatch(it, @"^(CONSTRAINT|PRIMARY|UNIQUE|FOREIGN|CHECK|INDEX)\b", RegexOptions.IgnoreCase)) { outItems.Add(it); continue; }
            outItems.Add(Column(it, identity, prot));
        }
        return p[..open] + "(" + string.Join(",\n ", outItems) + ")" + Regex.Replace(p[(close + 1)..], @"^\s*;?\s*$", "");
    }

    /// <summary>One column definition of CREATE TABLE / ALTER TABLE ADD.</summary>
    public static string Column(string it, string? identity, Prot prot)
    {
        var cm = Regex.Match(it, "^(" + Id + @")\s+(" + Id + @")(\s*\([^)]*\))?(.*)$", I);
        if (!cm.Success) return it;
        string name = cm.Groups[1].Value, type = prot.Name(cm.Groups[2].Value), args = cm.Groups[3].Value.Trim(), rest = cm.Groups[4].Value;
        if (name == identity)
        {
            rest = Regex.Replace(rest, @"\bIDENTITY\s*(\(\s*\d+\s*,\s*\d+\s*\))?|(\bCONSTRAINT\s+" + Id + @"\s+)?\bPRIMARY\s+KEY\b(\s+(ASC|DESC))?", "", RegexOptions.IgnoreCase);
            return $"{name} INTEGER PRIMARY KEY AUTOINCREMENT {rest.Trim()}";
        }
        if (Regex.IsMatch(args, @"\(\s*max\s*\)", RegexOptions.IgnoreCase)) args = "";
        if (Regex.IsMatch(type, "^(n?(var)?char|n?text|sysname|uniqueidentifier)$", RegexOptions.IgnoreCase) && !Regex.IsMatch(rest, @"\bCOLLATE\b", RegexOptions.IgnoreCase))
            rest = " COLLATE NOCASE" + rest;
        return $"{name} {type}{args}{rest}";
    }
}
