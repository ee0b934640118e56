// Stand-in for SQL Server used for local runs and tests: the public entry point (start/stop, settings), the SQL
// logins it holds (kept in master.db so they survive restarts) and one SQLite file per database name.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;

namespace StandIn.SqlServer;

/// <summary>Settings of the stand-in.</summary>
public sealed class SqlServerStandInOptions
{
    public string Address { get; set; } = "127.0.0.1";
    /// <summary>TCP port; 0 picks a free one (see <see cref="SqlServerStandIn.Start"/>).</summary>
    public int Port { get; set; } = 14330;
    /// <summary>Folder with one SQLite file per database (made on first use).</summary>
    public string DataFolder { get; set; } = "./data";
    public string SaPassword { get; set; } = "Passw0rd!";
    /// <summary>Log every statement and error to stderr.</summary>
    public bool Verbose { get; set; }
}

/// <summary>A SQL Server stand-in speaking TDS on a TCP port, backed by SQLite files. Usable in-process from tests.</summary>
public sealed class SqlServerStandIn(SqlServerStandInOptions options) : IDisposable
{
    TcpListener? _listener;
    readonly object _loginLock = new();
    public SqlServerStandInOptions Options { get; } = options;
    public bool Verbose => Options.Verbose;
    public int Port { get; private set; }
    public string DataFolder => Path.GetFullPath(Options.DataFolder);

    /// <summary>A connection string for this server (after <see cref="Start"/>).</summary>
    public string ConnectionString(string database, string user = "sa", string? password = null) =>
        $"Server={Options.Address},{Port};Database={database};User Id={user};Password={password ?? Options.SaPassword};Encrypt=False;TrustServerCertificate=True";

    /// <summary>Starts listening; returns the bound port.</summary>
    public int Start()
    {
        Directory.CreateDirectory(DataFolder);
        using (OpenDatabase("master")) { }
        _listener = new TcpListener(IPAddress.Parse(Options.Address), Options.Port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        var l = _listener;
        new Thread(() =>
        {
            while (true)
            {
                TcpClient c;
                try { c = l.AcceptTcpClient(); } catch { return; }
                c.NoDelay = true;
                var conn = new TdsConnection(this, c);
                new Thread(conn.Run) { IsBackground = true, Name = "tds" }.Start();
            }
        }) { IsBackground = true, Name = "tds-accept" }.Start();
        return Port;
    }

    public void Stop() { _listener?.Stop(); _listener = null; SqliteConnection.ClearAllPools(); }
    public void Dispose() => Stop();

    static string FileName(string db) => string.Concat(db.ToLowerInvariant().Select(ch => char.IsLetterOrDigit(ch) || ch is '_' or '-' ? ch : '_'));

    /// <summary>Opens (creating on first use) the SQLite file of a database.</summary>
    internal SqliteConnection OpenDatabase(string db)
    {
        string name = FileName(db);
        var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(DataFolder, name + ".db"), Pooling = false, DefaultTimeout = 30 }.ToString());
        c.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "PRAGMA journal_mode=WAL; PRAGMA foreign_keys=ON; CREATE TABLE IF NOT EXISTS __routines (name TEXT PRIMARY KEY COLLATE NOCASE, text TEXT);"
            + (name == "master" ? "CREATE TABLE IF NOT EXISTS __logins (name TEXT PRIMARY KEY COLLATE NOCASE, salt TEXT, hash TEXT);" : "");
        cmd.ExecuteNonQuery();
        return c;
    }

    static string Hash(string salt, string pwd) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + "\0" + pwd)));

    T Master<T>(Func<SqliteConnection, T> f)
    {
        lock (_loginLock) { using var c = OpenDatabase("master"); return f(c); }
    }

    bool Matches(SqliteConnection c, string name, string pwd)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT salt, hash FROM __logins WHERE name = @n"; cmd.Parameters.AddWithValue("@n", name);
        using var rd = cmd.ExecuteReader();
        return rd.Read() && Hash(rd.GetString(0), pwd) == rd.GetString(1);
    }

    void SetPassword(SqliteConnection c, string name, string pwd, bool create)
    {
        string salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
        using var cmd = c.CreateCommand();
        cmd.CommandText = create ? "INSERT INTO __logins (name, salt, hash) VALUES (@n, @s, @h)" : "UPDATE __logins SET salt = @s, hash = @h WHERE name = @n";
        cmd.Parameters.AddWithValue("@n", name); cmd.Parameters.AddWithValue("@s", salt); cmd.Parameters.AddWithValue("@h", Hash(salt, pwd));
        cmd.ExecuteNonQuery();
    }

    bool Exists(SqliteConnection c, string name)
    {
        using var cmd = c.CreateCommand(); cmd.CommandText = "SELECT 1 FROM __logins WHERE name = @n"; cmd.Parameters.AddWithValue("@n", name);
        return cmd.ExecuteScalar() != null;
    }

    /// <summary>LOGIN7 check.</summary>
    internal bool CheckLogin(string user, string pwd) =>
        user.Equals("sa", StringComparison.OrdinalIgnoreCase) ? pwd == Options.SaPassword : Master(c => Matches(c, user, pwd));

    internal void CreateLogin(string name, string pwd) => Master(c =>
    {
        if (name.Equals("sa", StringComparison.OrdinalIgnoreCase) || Exists(c, name)) throw new SqlError(15025, $"The server principal '{name}' already exists.");
        SetPassword(c, name, pwd, true); return 0;
    });

    /// <summary>ALTER LOGIN … WITH PASSWORD: the old password must match.</summary>
    internal void AlterLogin(string name, string pwd, string? old) => Master(c =>
    {
        if (old == null || !Matches(c, name, old))
            throw new SqlError(15151, $"Cannot alter the login '{name}', because it does not exist or you do not have permission.");
        SetPassword(c, name, pwd, false); return 0;
    });
}

/// <summary>Value conversions between SQLite storage, .NET values and TDS types.</summary>
static class Conv
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public static long ToLong(object v) => v switch
    {
        long l => l, double d => (long)Math.Round(d),
        string s => long.TryParse(s, NumberStyles.Integer, Inv, out var l) ? l : (long)Math.Round(double.Parse(s, Inv)),
        _ => Convert.ToInt64(v, Inv)
    };
    public static bool ToBool(object v) => v switch
    {
        bool b => b, string s => s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "1", _ => ToLong(v) != 0
    };
    public static double ToDouble(object v) => v is string s ? double.Parse(s, Inv) : Convert.ToDouble(v, Inv);
    public static decimal ToDecimal(object v) => v switch
    {
        string s => decimal.Parse(s, NumberStyles.Float, Inv), double d => (decimal)d, _ => Convert.ToDecimal(v, Inv)
    };
    public static string ToText(object v) => v switch
    {
        string s => s, DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", Inv), Guid g => g.ToString().ToUpperInvariant(),
        double d => d.ToString("R", Inv), byte[] b => "0x" + Convert.ToHexString(b), _ => Convert.ToString(v, Inv) ?? ""
    };
    public static Guid ToGuid(object v) => v is Guid g ? g : Guid.Parse(ToText(v));
    public static DateTime ToDateTime(object v) => v is DateTime d ? d : DateTime.Parse(ToText(v), Inv, DateTimeStyles.AllowWhiteSpaces);
    /// <summary>A .NET parameter value as SQLite stores it: guids upper-case text, dates ISO text, decimals as double.</summary>
    public static object ToSqlite(object? v) => v switch
    {
        null or DBNull => DBNull.Value, bool b => b ? 1L : 0L, Guid or DateTime => ToText(v), decimal m => (double)m, _ => v
    };
}
