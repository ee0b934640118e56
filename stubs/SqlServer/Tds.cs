// Stand-in for SQL Server used for local runs and tests: the TDS wire layer (packets, PRELOGIN, LOGIN7,
// SQL batch / RPC / transaction-manager requests) and the token / type encoding, written after MS-TDS.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace StandIn.SqlServer;

/// <summary>T-SQL error raised to the client as an ERROR token.</summary>
public sealed class SqlError(int number, string message, byte cls = 16) : Exception(message)
{
    public int Number { get; } = number;
    public byte Class { get; } = cls;
}

enum K { Int, BigInt, SmallInt, Bit, Float, Decimal, NVarChar, VarBinary, DateTime2, Guid }

/// <summary>A column (or output parameter) as sent on the wire.</summary>
sealed record Col(string Name, K Kind, byte Prec = 38, byte Scale = 0, bool Plp = false)
{
    /// <summary>Maps a declared T-SQL type name (e.g. "nvarchar(50)", "decimal(18,2)") to a wire type; null when unknown.</summary>
    public static Col? FromDecl(string name, string? decl)
    {
        if (string.IsNullOrWhiteSpace(decl)) return null;
        var m = System.Text.RegularExpressions.Regex.Match(decl.Trim().ToLowerInvariant(), @"^(\w+)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+))?\s*\))?");
        string t = m.Groups[1].Value;
        byte p = m.Groups[2].Success ? (byte)Math.Min(38, int.Parse(m.Groups[2].Value)) : (byte)18;
        byte s = m.Groups[3].Success ? (byte)int.Parse(m.Groups[3].Value) : (byte)0;
        return t switch
        {
            "int" => new Col(name, K.Int), "bigint" => new Col(name, K.BigInt), "smallint" => new Col(name, K.SmallInt),
            "bit" => new Col(name, K.Bit), "float" => new Col(name, K.Float), "decimal" => new Col(name, K.Decimal, p, s),
            "nvarchar" => new Col(name, K.NVarChar), "varbinary" => new Col(name, K.VarBinary),
            "datetime" or "datetime2" => new Col(name, K.DateTime2), "uniqueidentifier" => new Col(name, K.Guid),
            _ => null
        };
    }
}

/// <summary>Builds the token stream of one response and sends it as packets of the negotiated size.</summary>
sealed class TokenWriter
{
    readonly MemoryStream _ms = new();
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // Latin1 / CP1252, case-insensitive
    public void U8(int v) => _ms.WriteByte((byte)v);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); _ms.Write(b); }
    public void U32(long v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, (uint)v); _ms.Write(b); }
    public void U64(ulong v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(b, v); _ms.Write(b); }
    public void Bytes(ReadOnlySpan<byte> b) => _ms.Write(b);
    public void BVarChar(string s) { if (s.Length > 255) s = s[..255]; U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void USVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(int type, string newV, string oldV)
    {
        U8(0xE3); U16(1 + 1 + newV.Length * 2 + 1 + oldV.Length * 2); U8(type); BVarChar(newV); BVarChar(oldV);
    }
    public void EnvChangeBytes(int type, byte[] newV, byte[] oldV)
    {
        U8(0xE3); U16(1 + 1 + newV.Length + 1 + oldV.Length); U8(type); U8(newV.Length); Bytes(newV); U8(oldV.Length); Bytes(oldV);
    }
    public void Message(bool error, int number, string msg, byte cls, string server = "standin", string proc = "")
    {
        U8(error ? 0xAA : 0xAB);
        U16(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + server.Length * 2 + 1 + proc.Length * 2 + 4);
        // Every ERROR or INFO token written here carries state 1 and line number 1, while SQL
        // Server reports the real state and the line of the batch that raised the message.
        U32(number); U8(1); U8(cls); USVarChar(msg); BVarChar(server); BVarChar(proc); U32(1);
    }
    public void LoginAck()
    {
        const string prog = "Microsoft SQL Server";
        U8(0xAD); U16(1 + 4 + 1 + prog.Length * 2 + 4); U8(1);
        Bytes([0x74, 0x00, 0x00, 0x04]); BVarChar(prog); Bytes([16, 0, 0x07, 0xD0]);
    }
    /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
    public void Done(int token, int status, int curCmd, long count)
    {
        U8(token); U16(status); U16(curCmd); U64((ulong)count);
    }

    public void TypeInfo(Col c)
    {
        switch (c.Kind)
        {
            case K.Int: U8(0x26); U8(4); break;
            case K.BigInt: U8(0x26); U8(8); break;
            case K.SmallInt: U8(0x26); U8(2); break;
            case K.Bit: U8(0x68); U8(1); break;
            case K.Float: U8(0x6D); U8(8); break;
            // The length byte is always 17, whereas SQL Server sends 5, 9, 13 or 17 depending on
            // the declared precision.
            case K.Decimal: U8(0x6A); U8(17); U8(c.Prec); U8(c.Scale); break;
            // Non-max nvarchar and varbinary columns always report a maximum of 8000 bytes here,
            // while SQL Server reports the declared length of the column.
            case K.NVarChar: U8(0xE7); U16(c.Plp ? 0xFFFF : 8000); Bytes(Collation); break;
            case K.VarBinary: U8(0xA5); U16(c.Plp ? 0xFFFF : 8000); break;
            // The scale is fixed at 7 here, so datetime and datetime2(n) columns both come back as
            // datetime2(7), while SQL Server sends datetime as its own type and datetime2 with its
            // declared scale.
            case K.DateTime2: U8(0x2A); U8(7); break;
            case K.Guid: U8(0x24); U8(16); break;
        }
    }

    public void ColMetadata(IReadOnlyList<Col> cols)
    {
        U8(0x81); U16(cols.Count);
        foreach (var c in cols) { U32(0); U16(0x0009); TypeInfo(c); BVarChar(c.Name.Length > 128 ? c.Name[..128] : c.Name); }
    }

    public void Row(IReadOnlyList<Col> cols, object?[] row)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i], row[i]);
    }

    public void ReturnValue(int ordinal, string name, Col c, object? v)
    {
        U8(0xAC); U16(ordinal); BVarChar(name); U8(1); U32(0); U16(0x0009); TypeInfo(c); Value(c, v);
    }

    static readonly DateTime Epoch1 = new(1, 1, 1);
    public void Value(Col c, object? v)
    {
        if (v is DBNull) v = null;
        switch (c.Kind)
        {
            case K.Int or K.BigInt or K.SmallInt:
                if (v == null) { U8(0); break; }
                long l = Conv.ToLong(v);
                switch (c.Kind) { case K.Int: U8(4); U32((uint)(int)l); break; case K.BigInt: U8(8); U64((ulong)l); break; default: U8(2); U16((ushort)(short)l); break; }
                break;
            case K.Bit: if (v == null) U8(0); else { U8(1); U8(Conv.ToBool(v) ? 1 : 0); } break;
            case K.Float: if (v == null) U8(0); else { U8(8); U64((ulong)BitConverter.DoubleToInt64Bits(Conv.ToDouble(v))); } break;
            case K.Decimal:
                if (v == null) { U8(0); break; }
                var d = Math.Round(Conv.ToDecimal(v), Math.Min((int)c.Scale, 28));
                var bi = new BigInteger(d * (decimal)Math.Pow(10, Math.Min((int)c.Scale, 28)));
                U8(17); U8(bi.Sign < 0 ? 0 : 1);
                var mag = BigInteger.Abs(bi).ToByteArray(isUnsigned: true, isBigEndian: false);
                var buf = new byte[16]; mag.AsSpan(0, Math.Min(16, mag.Length)).CopyTo(buf); Bytes(buf);
                break;
            case K.NVarChar: Chars(c, v == null ? null : Encoding.Unicode.GetBytes(Conv.ToText(v))); break;
            case K.VarBinary: Chars(c, v == null ? null : v as byte[] ?? Encoding.UTF8.GetBytes(Conv.ToText(v))); break;
            case K.Guid: if (v == null) U8(0); else { U8(16); Bytes(Conv.ToGuid(v).ToByteArray()); } break;
            case K.DateTime2:
                if (v == null) { U8(0); break; }
                var dt = Conv.ToDateTime(v); var t = dt.TimeOfDay.Ticks; int days = (int)(dt.Date - Epoch1).TotalDays;
                U8(8); U32((uint)t); U8((byte)(t >> 32)); U8(days); U8(days >> 8); U8(days >> 16);
                break;
        }
    }

    void Chars(Col c, byte[]? b)
    {
        if (!c.Plp) { if (b == null) U16(0xFFFF); else { U16(b.Length); Bytes(b); } return; }
        if (b == null) { U64(ulong.MaxValue); return; }
        U64((ulong)b.Length);
        if (b.Length > 0) { U32(b.Length); Bytes(b); }
        U32(0);
    }

    /// <summary>Sends the collected tokens as one tabular-result message and clears the buffer.</summary>
    public void Flush(Stream s, int packetSize)
    {
        var data = _ms.ToArray(); _ms.SetLength(0);
        int max = packetSize - 8, off = 0; byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            var pkt = new byte[n + 8];
            pkt[0] = 4; pkt[1] = (byte)(off + n >= data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(2), (ushort)(n + 8)); pkt[6] = id++;
            data.AsSpan(off, n).CopyTo(pkt.AsSpan(8));
            s.Write(pkt); off += n;
        } while (off < data.Length);
        s.Flush();
    }
}

/// <summary>Reads little-endian values out of a request payload.</summary>
sealed class Reader(byte[] b, int pos = 0)
{
    public int Pos = pos;
    public bool More => Pos < b.Length;
    public byte U8() => b[Pos++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(Pos)); Pos += 2; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(Pos)); Pos += 4; return v; }
    public ulong U64() { var v = BinaryPrimitives.ReadUInt64LittleEndian(b.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var r = b.AsSpan(Pos, n).ToArray(); Pos += n; return r; }
    public string Chars(int n) { var s = Encoding.Unicode.GetString(b, Pos, n * 2); Pos += n * 2; return s; }
    public string BVarChar() => Chars(U8());
    public byte[] Plp()
    {
        ulong total = U64(); if (total == ulong.MaxValue) return null!;
        var ms = new MemoryStream();
        for (uint n; (n = U32()) != 0;) ms.Write(Bytes((int)n));
        return ms.ToArray();
    }
    public void SkipAllHeaders() { uint len = U32(); Pos += (int)len - 4; }
}

/// <summary>An RPC parameter: name, whether it is OUTPUT, its wire type and value.</summary>
sealed record RpcParam(string Name, bool Output, Col Type, object? Value);

/// <summary>One client connection: handshake, then requests until the socket closes.</summary>
sealed class TdsConnection(SqlServerStandIn server, TcpClient client)
{
    readonly NetworkStream _s = client.GetStream();
    readonly TokenWriter _w = new();
    int _packetSize = 4096;
    Session? _session;

    public void Run()
    {
        try
        {
            using (client)
            {
                while (ReadMessage() is { } m)
                {
                    if (m.type == 18 && _session == null) PreLogin();
                    else if (m.type == 16) { if (!Login(m.data)) return; }
                    else if (_session == null) return;
                    else Request(m.type, m.status, m.data);
                }
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        finally { _session?.Dispose(); }
    }

    (byte type, byte status, byte[] data)? ReadMessage()
    {
        var ms = new MemoryStream(); byte type = 0, status = 0; bool first = true;
        var h = new byte[8];
        while (true)
        {
            if (!ReadExact(h)) return null;
            int len = BinaryPrimitives.ReadUInt16BigEndian(h.AsSpan(2));
            var body = new byte[len - 8];
            if (!ReadExact(body)) return null;
            if (first) { type = h[0]; status = h[1]; first = false; }
            ms.Write(body);
            if ((h[1] & 1) != 0) return (type, status, ms.ToArray());
        }
    }

    bool ReadExact(byte[] b)
    {
        for (int o = 0; o < b.Length;) { int n = _s.Read(b, o, b.Length - o); if (n <= 0) return false; o += n; }
        return true;
    }

    void PreLogin()
    {
        // VERSION, ENCRYPTION = NOT_SUP (never TLS), INSTOPT, THREADID, MARS off
        byte[][] opts = [[16, 0, 0x07, 0xD0, 0, 0], [2], [0], [], [0]];
        byte[] ids = [0, 1, 2, 3, 4];
        var ms = new MemoryStream();
        int off = ids.Length * 5 + 1;
        foreach (var (id, i) in ids.Select((x, i) => (x, i)))
        {
            ms.WriteByte(id); ms.WriteByte((byte)(off >> 8)); ms.WriteByte((byte)off);
            ms.WriteByte((byte)(opts[i].Length >> 8)); ms.WriteByte((byte)opts[i].Length); off += opts[i].Length;
        }
        ms.WriteByte(0xFF);
        foreach (var o in opts) ms.Write(o);
        _w.Bytes(ms.ToArray()); _w.Flush(_s, _packetSize);
    }

    bool Login(byte[] d)
    {
        int Off(int at) => BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at));
        string Str(int at) { int o = Off(at), n = Off(at + 2); return Encoding.Unicode.GetString(d, o, n * 2); }
        string Pwd(int at)
        {
            int o = Off(at), n = Off(at + 2); var b = d.AsSpan(o, n * 2).ToArray();
            for (int i = 0; i < b.Length; i++) { int x = b[i] ^ 0xA5; b[i] = (byte)((x << 4 | x >> 4) & 0xFF); }
            return Encoding.Unicode.GetString(b);
        }
        _packetSize = (int)Math.Clamp(BinaryPrimitives.ReadUInt32LittleEndian(d.AsSpan(8)), 512, 32767);
        string user = Str(40), pwd = Pwd(44), db = Str(68);
        bool extension = (d[27] & 0x10) != 0;
        if (!server.CheckLogin(user, pwd))
        {
            _w.Message(true, 18456, $"Login failed for user '{user}'.", 14);
            _w.Done(0xFD, 0x02, 0, 0); _w.Flush(_s, _packetSize);
            return false;
        }
        try { _session = new Session(server, db); }
        catch (Exception e)
        {
            _w.Message(true, 4060, $"Cannot open database \"{db}\" requested by the login. {e.Message}", 11);
            _w.Done(0xFD, 0x02, 0, 0); _w.Flush(_s, _packetSize); return false;
        }
        _w.EnvChange(1, _session.Database, "master");
        _w.Message(false, 5701, $"Changed database context to '{_session.Database}'.", 0);
        _w.EnvChangeBytes(7, TokenWriter.Collation, []);
        _w.EnvChange(2, "us_english", "");
        _w.LoginAck();
        _w.EnvChange(4, _packetSize.ToString(), "4096");
        // Only the terminator 0xFF is sent as the feature extension acknowledgement, so no
        // requested feature is acknowledged, whereas SQL Server acknowledges the features it
        // supports.
        if (extension) _w.U8(0xAE); if (extension) _w.U8(0xFF);
        _w.Done(0xFD, 0, 0, 0);
        _w.Flush(_s, _packetSize);
        return true;
    }

    void Request(byte type, byte status, byte[] data)
    {
        var s = _session!;
        s.Out = _w;
        if ((status & 0x18) != 0)
        {
            s.Reset((status & 0x10) == 0);
            _w.EnvChange(18, "", "");
        }
        var r = new Reader(data);
        try
        {
            if (type == 1) { r.SkipAllHeaders(); s.RunBatch(r.Chars((data.Length - r.Pos) / 2)); _w.Done(0xFD, 0, 0, 0); }
            else if (type == 3) Rpc(r, s);
            else if (type == 14) { r.SkipAllHeaders(); Tm(r, s); _w.Done(0xFD, 0, 0, 0); }
            else throw new SqlError(50000, $"Unsupported request type {type}.");
        }
        catch (Exception e)
        {
            var (num, cls) = e is SqlError se ? (se.Number, se.Class) : (50000, (byte)16);
            if (server.Verbose) Console.Error.WriteLine($"[sql] error {num}: {e.Message}");
            _w.Message(true, num, e.Message, cls);
            _w.Done(type == 3 ? 0xFE : 0xFD, 0x02, 0, 0);
        }
        _w.Flush(_s, _packetSize);
    }

    void Tm(Reader r, Session s)
    {
        int kind = r.U16();
        switch (kind)
        {
            case 5: s.Begin(); break;
            case 7: s.Commit(); break;
            case 8: s.Rollback(); break;
            // Only begin, commit and rollback requests are handled here; any other transaction
            // manager request, such as a save point, gives error 50000, although SQL Server
            // accepts them.
            default: throw new SqlError(50000, $"Unsupported transaction request {kind}.");
        }
    }

    void Rpc(Reader r, Session s)
    {
        r.SkipAllHeaders();
        string name; ushort len = r.U16();
        if (len == 0xFFFF) { int id = r.U16(); name = id == 10 ? "sp_executesql" : $"#proc{id}"; }
        else name = r.Chars(len);
        r.U16(); // option flags
        var ps = new List<RpcParam>();
        while (r.More)
        {
            string pn = r.BVarChar(); byte st = r.U8();
            var (col, val) = ReadParam(r, pn);
            ps.Add(new RpcParam(pn, (st & 1) != 0, col, val));
        }
        s.RunRpc(name, ps);
    }

    static (Col, object?) ReadParam(Reader r, string name)
    {
        byte t = r.U8();
        switch (t)
        {
            case 0x26: { r.U8(); int l = r.U8(); object? v = l switch { 0 => null, 1 => (long)r.U8(), 2 => (long)(short)r.U16(), 4 => (long)(int)r.U32(), _ => (long)r.U64() }; return (new Col(name, l == 8 ? K.BigInt : K.Int), v); }
            case 0x68: { r.U8(); int l = r.U8(); return (new Col(name, K.Bit), l == 0 ? null : r.U8() != 0); }
            case 0x6D: { r.U8(); int l = r.U8(); object? v = l == 0 ? null : l == 4 ? (double)BitConverter.Int32BitsToSingle((int)r.U32()) : BitConverter.Int64BitsToDouble((long)r.U64()); return (new Col(name, K.Float), v); }
            case 0x6F:
                {
                    r.U8(); int l = r.U8(); object? v = null;
                    if (l == 8) { int days = (int)r.U32(); uint ticks = r.U32(); v = new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(ticks * (10_000_000 / 300.0))); }
                    return (new Col(name, K.DateTime2), v);
                }
            case 0x6A or 0x6C:
                {
                    r.U8(); byte p = r.U8(), sc = r.U8(); int l = r.U8(); object? v = null;
                    if (l > 0) { int sign = r.U8(); var mag = new BigInteger(r.Bytes(l - 1), isUnsigned: true); var dv = (decimal)mag / (decimal)Math.Pow(10, sc); v = sign == 0 ? -dv : dv; }
                    return (new Col(name, K.Decimal, p, sc), v);
                }
            case 0x24: { r.U8(); int l = r.U8(); return (new Col(name, K.Guid), l == 0 ? null : new Guid(r.Bytes(16))); }
            case 0xE7 or 0xA5:
                {
                    int max = r.U16(); bool chars = t == 0xE7; if (chars) r.Bytes(5);
                    byte[]? b = max == 0xFFFF ? r.Plp() : r.U16() is var l && l == 0xFFFF ? null : r.Bytes(l);
                    object? v = b == null ? null : chars ? Encoding.Unicode.GetString(b) : b;
                    return (new Col(name, chars ? K.NVarChar : K.VarBinary, Plp: max == 0xFFFF), v);
                }
            case 0x2A:
                {
                    int sc = r.U8(); int l = r.U8(); if (l == 0) return (new Col(name, K.DateTime2), null);
                    int tl = sc <= 2 ? 3 : sc <= 4 ? 4 : 5; var tb = new byte[8]; r.Bytes(tl).CopyTo(tb, 0);
                    long ticks = BitConverter.ToInt64(tb) * (long)Math.Pow(10, 7 - sc);
                    int days = r.U8() | r.U8() << 8 | r.U8() << 16;
                    return (new Col(name, K.DateTime2), new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks));
                }
            // Any parameter type not listed above, such as money, date, time or datetimeoffset, is
            // rejected with error 50000, although SQL Server accepts these types as parameters.
            default: throw new SqlError(50000, $"Unsupported parameter type 0x{t:X2} for {name}.");
        }
    }
}
