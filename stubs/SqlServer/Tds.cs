// Stand-in for Microsoft SQL Server, written for this project's tests and local runs.
// The TDS 7.4 wire protocol as System.Data.SqlClient (Mono / corefx) speaks it: packets, PRELOGIN,
// LOGIN7, SQL batches, RPC requests, transaction-manager requests and attention; and the token
// stream written back (TokenWriter).
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStub;

/// <summary>A result set: column names and types, and rows of stored values.</summary>
sealed class ResultSet
{
    public readonly List<string> Names = new();
    public readonly List<SqlType> Types = new();
    public readonly List<object[]> Rows = new();
}

/// <summary>One parameter of an RPC request.</summary>
sealed class RpcParam
{
    public string Name; public bool Output; public SqlType Type; public object Value;
}

/// <summary>Builds the token stream of one response.</summary>
sealed class TokenWriter
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
    public const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
    public const ushort More = 0x01, Error = 0x02, Count = 0x10, Attn = 0x20;
    public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;

    MemoryStream ms = new();
    int lastDone = -1;

    void U8(int v) => ms.WriteByte((byte)v);
    void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); }
    void U32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); ms.Write(b); }
    void I32(int v) => U32((uint)v);
    void U64(ulong v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(b, v); ms.Write(b); }
    void Raw(byte[] b) => ms.Write(b);
    void BVarChar(string s) { s ??= ""; U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    void UsVarChar(string s) { s ??= ""; U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

    /// <summary>Starts a token whose 2-byte length is patched by the returned action.</summary>
    Action LengthToken(byte token)
    {
        U8(token); long at = ms.Position; U16(0);
        return () => { long end = ms.Position; ms.Position = at; U16((int)(end - at - 2)); ms.Position = end; };
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    { var end = LengthToken(0xE3); U8(type); BVarChar(newValue); BVarChar(oldValue); end(); }

    public void EnvChangeBin(byte type, byte[] newValue, byte[] oldValue)
    {
        var end = LengthToken(0xE3); U8(type);
        U8(newValue?.Length ?? 0); if (newValue != null) Raw(newValue);
        U8(oldValue?.Length ?? 0); if (oldValue != null) Raw(oldValue);
        end();
    }

    public void LoginAck()
    {
        var end = LengthToken(0xAD);
        U8(1); Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarChar("Microsoft SQL Server"); Raw(new byte[] { 13, 0, 0x0F, 0xA1 });
        end();
    }

    public void Done(byte token, ushort status, ushort curCmd, long count)
    {
        lastDone = (int)ms.Position;
        U8(token); U16(status); U16(curCmd); U64((ulong)count);
    }

    /// <summary>Clears DONE_MORE on the final DONE of the response, or appends one.</summary>
    public void Finish(byte token)
    {
        if (lastDone >= 0 && lastDone + 13 == ms.Length && ms.GetBuffer()[lastDone] == token)
        {
            var buf = ms.GetBuffer();
            ushort st = (ushort)(buf[lastDone + 1] | buf[lastDone + 2] << 8);
            st = (ushort)(st & ~More);
            buf[lastDone + 1] = (byte)st; buf[lastDone + 2] = (byte)(st >> 8);
        }
        else Done(token, 0, 0, 0);
    }

    public void Message(TsqlError e, bool info)
    {
        var end = LengthToken(info ? (byte)0xAB : (byte)0xAA);
        I32(e.Number); U8(e.State); U8(info ? Math.Min(e.Class, (byte)10) : e.Class);
        // The server name is always "SQLSTUB", the procedure name is always empty and the line
        // number is always 1; SQL Server reports its own instance name and the real procedure and
        // line of the error.
        UsVarChar(e.Message); BVarChar("SQLSTUB"); BVarChar(""); I32(1);
        end();
    }

    public void ReturnStatus(int v) { U8(0x79); I32(v); }

    /// <summary>Writes tokens through a scratch writer, so a conversion error leaves no half-written token.</summary>
    void Atomic(Action<TokenWriter> write)
    {
        var tmp = new TokenWriter();
        write(tmp);
        tmp.ms.WriteTo(ms);
    }

    public void ReturnValue(int ordinal, string name, SqlType t, object v) => Atomic(w =>
    {
        w.U8(0xAC); w.U16(ordinal); w.BVarChar(name); w.U8(0x01); w.U32(0); w.U16(0);
        w.TypeInfo(t); w.Value(t, v);
    });

    public void Results(ResultSet rs) => Atomic(w => w.ResultsCore(rs));

    void ResultsCore(ResultSet rs)
    {
        for (int c = 0; c < rs.Types.Count; c++) rs.Types[c] = FitType(rs.Types[c], rs.Rows, c);
        U8(0x81); U16(rs.Types.Count);
        for (int c = 0; c < rs.Types.Count; c++)
        {
            // Every column is flagged nullable, whatever its data holds; SQL Server sets this flag
            // from the column's actual nullability.
            U32(0); U16(0x0001 | 0x0008);   // nullable, updatable-unknown
            TypeInfo(rs.Types[c]); BVarChar(rs.Names[c] ?? "");
        }
        foreach (var row in rs.Rows)
        {
            U8(0xD1);
            for (int c = 0; c < rs.Types.Count; c++) Value(rs.Types[c], row[c]);
        }
    }

    /// <summary>Widens a column type so that every value fits its wire format.</summary>
    static SqlType FitType(SqlType t, List<object[]> rows, int c)
    {
        t ??= rows.Select(r => Conv.TypeOfValue(r[c])).FirstOrDefault(x => x != null) ?? SqlType.Int;
        if (t.IsString && !t.IsMax)
        {
            int max = t.Length;
            foreach (var r in rows) if (r[c] != null) max = Math.Max(max, Conv.ToText(r[c], null).Length);
            int limit = t.IsUnicode ? 4000 : 8000;
            return max > limit ? new SqlType(t.IsUnicode ? TK.NVarChar : TK.VarChar, -1) : max != t.Length ? new SqlType(t.Kind, Math.Max(1, max)) : t;
        }
        if (t.Kind == TK.Decimal)
        {
            int intDigits = t.Precision - t.Scale;
            foreach (var r in rows)
                if (r[c] != null)
                {
                    double d = Math.Abs(Conv.ToDouble(r[c]));
                    int digits = d < 1 ? 1 : (int)Math.Floor(Math.Log10(d)) + 1;
                    intDigits = Math.Max(intDigits, digits);
                }
            if (intDigits + t.Scale > t.Precision) return SqlType.Dec(Math.Min(38, intDigits + t.Scale), Math.Min(t.Scale, 38 - intDigits));
        }
        return t;
    }

    public void TypeInfo(SqlType t)
    {
        switch (t.Kind)
        {
            case TK.Int: U8(0x26); U8(4); break;
            case TK.BigInt: U8(0x26); U8(8); break;
            case TK.Bit: U8(0x68); U8(1); break;
            case TK.Decimal: U8(0x6A); U8(17); U8(t.Precision); U8(t.Scale); break;
            case TK.Float: U8(0x6D); U8(8); break;
            case TK.DateTime: U8(0x6F); U8(8); break;
            case TK.Date: U8(0x28); break;
            case TK.Char: case TK.VarChar:
                U8(t.Kind == TK.Char && !t.IsMax ? 0xAF : 0xA7); U16(t.IsMax ? 0xFFFF : Math.Clamp(t.Length, 1, 8000)); Raw(Collation); break;
            case TK.NVarChar:
                U8(0xE7); U16(t.IsMax ? 0xFFFF : Math.Clamp(t.Length * 2, 2, 8000)); Raw(Collation); break;
        }
    }

    public void Value(SqlType t, object v)
    {
        try { v = Conv.To(v, t); }
        catch (TsqlError) { if (!t.IsString) throw; v = Conv.ToText(v, null); }
        switch (t.Kind)
        {
            case TK.Int: case TK.BigInt:
            {
                if (v == null) { U8(0); break; }
                long l = (long)v;
                if (t.Kind == TK.Int) { U8(4); I32((int)l); } else { U8(8); U64((ulong)l); }
                break;
            }
            case TK.Bit: if (v == null) U8(0); else { U8(1); U8((long)v != 0 ? 1 : 0); } break;
            case TK.Decimal:
            {
                if (v == null) { U8(0); break; }
                decimal d;
                try { d = v is long whole ? whole : Math.Round(decimal.Parse(((double)v).ToString("R", CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture), Math.Min(t.Scale, 28), MidpointRounding.AwayFromZero); }
                catch (OverflowException) { throw new TsqlError(8115, "Arithmetic overflow error converting float to data type numeric."); }
                int[] bits = decimal.GetBits(d);
                int scale = (bits[3] >> 16) & 0xFF;
                var mag = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                mag *= BigInteger.Pow(10, t.Scale - scale);
                U8(17); U8(d < 0 ? 0 : 1);
                var bytes = mag.ToByteArray(isUnsigned: true, isBigEndian: false);
                var buf = new byte[16]; Array.Copy(bytes, buf, Math.Min(16, bytes.Length)); Raw(buf);
                break;
            }
            case TK.Float: if (v == null) U8(0); else { U8(8); U64((ulong)BitConverter.DoubleToInt64Bits((double)v)); } break;
            case TK.DateTime:
            {
                if (v == null) { U8(0); break; }
                var d = Conv.ToDate(v);
                // Values before 1753-01-01 are silently raised to that date; SQL Server rejects
                // such values for datetime with an out-of-range conversion error.
                if (d < new DateTime(1753, 1, 1)) d = new DateTime(1753, 1, 1);
                int days = (int)(d.Date - new DateTime(1900, 1, 1)).TotalDays;
                long ticks = (long)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3, MidpointRounding.AwayFromZero);
                if (ticks >= 25920000) { days++; ticks = 0; }
                U8(8); I32(days); U32((uint)ticks);
                break;
            }
            case TK.Date:
            {
                if (v == null) { U8(0); break; }
                int days = (int)(Conv.ToDate(v).Date - DateTime.MinValue).TotalDays;
                U8(3); U8(days); U8(days >> 8); U8(days >> 16);
                break;
            }
            default:
            {
                byte[] data = v == null ? null : t.IsUnicode ? Encoding.Unicode.GetBytes((string)v) : Conv.Ansi.GetBytes((string)v);
                if (t.IsMax)
                {
                    if (data == null) { U64(ulong.MaxValue); break; }
                    U64((ulong)data.Length);
                    if (data.Length > 0) { U32((uint)data.Length); Raw(data); }
                    U32(0);
                }
                else if (data == null) U16(0xFFFF);
                else { U16(data.Length); Raw(data); }
                break;
            }
        }
    }

    public byte[] ToArray() => ms.ToArray();
}

/// <summary>Reads TDS values from a request payload.</summary>
sealed class TdsReader
{
    readonly byte[] b; public int Pos;
    public TdsReader(byte[] data) { b = data; }
    public bool AtEnd => Pos >= b.Length;
    public byte U8() => b[Pos++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(Pos)); Pos += 2; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(Pos)); Pos += 4; return v; }
    public ulong U64() { var v = BinaryPrimitives.ReadUInt64LittleEndian(b.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var r = b.AsSpan(Pos, n).ToArray(); Pos += n; return r; }
    public string Chars(int n) { var s = Encoding.Unicode.GetString(b, Pos, n * 2); Pos += n * 2; return s; }
    public string BVarChar() => Chars(U8());
    public void SkipAllHeaders() { uint total = BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(Pos)); if (total >= 4 && Pos + total <= b.Length) Pos += (int)total; }
    public string Rest() => Encoding.Unicode.GetString(b, Pos, b.Length - Pos);

    byte[] Plp()
    {
        ulong total = U64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (uint len; (len = U32()) != 0;) ms.Write(Bytes((int)len));
        return ms.ToArray();
    }

    /// <summary>Reads TYPE_INFO and the value of one RPC parameter.</summary>
    public (SqlType type, object value) TypedValue()
    {
        byte type = U8();
        switch (type)
        {
            case 0x26: { U8(); int n = U8(); var t = n == 8 ? SqlType.BigInt : SqlType.Int;
                if (n == 0) return (t, null);
                long v = n == 8 ? (long)U64() : (int)U32(); return (t, v); }
            case 0x6F: { U8(); int n = U8(); return (SqlType.DateTime, n == 0 ? null : DateTime()); }
            case 0x6A: case 0x6C:
            {
                U8(); int p = U8(), s = U8(); int n = U8(); var t = SqlType.Dec(p, s);
                if (n == 0) return (t, null);
                bool positive = U8() == 1;
                var mag = new BigInteger(Bytes(n - 1), isUnsigned: true, isBigEndian: false);
                if (s == 0 && mag <= long.MaxValue) return (t, positive ? (long)mag : -(long)mag);
                double d = (double)mag / Math.Pow(10, s);
                return (t, positive ? d : -d);
            }
            case 0xA7: case 0xE7:
            {
                int max = U16(); Bytes(5);
                bool uni = type == 0xE7;
                var t = new SqlType(uni ? TK.NVarChar : TK.VarChar, max == 0xFFFF ? -1 : uni ? max / 2 : max);
                byte[] data;
                if (max == 0xFFFF) data = Plp();
                else { int n = U16(); data = n == 0xFFFF ? null : Bytes(n); }
                return (t, data == null ? null : uni ? Encoding.Unicode.GetString(data) : Conv.Ansi.GetString(data));
            }
            // Only int/bigint, datetime, decimal/numeric, varchar and nvarchar parameters are
            // read; any other parameter type ends the request with error 8009, while SQL Server
            // accepts the other TDS types too, such as bit, float and binary.
            default: throw new TsqlError(8009, $"The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Type 0x{type:X2} is not supported.");
        }
    }

    string DateTime()
    {
        int dd = (int)U32(); uint ticks = U32();
        return Conv.DateStr(new DateTime(1900, 1, 1).AddDays(dd).AddMilliseconds(Math.Round(ticks / 0.3)));
    }
}

/// <summary>One client connection: reads requests, runs them on the engine and writes responses.</summary>
sealed class TdsConnection
{
    readonly NetworkStream net; readonly Engine engine; Session session;
    int packetSize = 4096;
    static int nextSpid = 51;
    readonly int spid = Interlocked.Increment(ref nextSpid);

    public TdsConnection(TcpClient client, Engine engine) { net = client.GetStream(); this.engine = engine; client.NoDelay = true; }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, data) = ReadMessage();
                if (data == null) break;
                switch (type)
                {
                    case 18: Send(PreloginResponse()); break;
                    case 16: Send(Login(data)); break;
                    case 1: case 3: case 14: Send(Request(type, status, data)); break;
                    case 6: { var w = new TokenWriter(); w.Done(TokenWriter.DONE, TokenWriter.Attn, 0, 0); Send(w.ToArray()); break; }
                    default: throw new IOException("unsupported packet type " + type);
                }
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine("connection error: " + e); }
        finally { if (session != null) engine.Close(session); net.Dispose(); }
    }

    (byte type, byte status, byte[] data) ReadMessage()
    {
        var ms = new MemoryStream(); byte type = 0, first = 0; bool started = false;
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header)) return (0, 0, null);
            int len = header[2] << 8 | header[3];
            if (!started) { type = header[0]; first = header[1]; started = true; }
            var body = new byte[len - 8];
            if (!ReadExactly(body)) return (0, 0, null);
            ms.Write(body);
            if ((header[1] & 1) != 0) return (type, first, ms.ToArray());
        }
    }

    bool ReadExactly(byte[] buf)
    {
        int got = 0;
        while (got < buf.Length) { int n = net.Read(buf, got, buf.Length - got); if (n <= 0) return false; got += n; }
        return true;
    }

    void Send(byte[] payload)
    {
        int max = packetSize - 8, pos = 0; byte id = 1;
        var outBuf = new MemoryStream();
        do
        {
            int n = Math.Min(max, payload.Length - pos); bool last = pos + n >= payload.Length;
            outBuf.WriteByte(4); outBuf.WriteByte((byte)(last ? 1 : 0));
            outBuf.WriteByte((byte)((n + 8) >> 8)); outBuf.WriteByte((byte)(n + 8));
            outBuf.WriteByte((byte)(spid >> 8)); outBuf.WriteByte((byte)spid); outBuf.WriteByte(id++); outBuf.WriteByte(0);
            outBuf.Write(payload, pos, n); pos += n;
        } while (pos < payload.Length);
        net.Write(outBuf.GetBuffer(), 0, (int)outBuf.Length);
    }

    static byte[] PreloginResponse()
    {
        // options: VERSION, ENCRYPTION (ENCRYPT_NOT_SUP), INSTOPT, THREADID, MARS
        var opts = new (byte token, byte[] data)[]
        {
            (0, new byte[] { 13, 0, 0x0F, 0xA1, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, Array.Empty<byte>()), (4, new byte[] { 0 })
        };
        var ms = new MemoryStream(); int offset = opts.Length * 5 + 1;
        foreach (var (token, data) in opts)
        {
            ms.WriteByte(token); ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
            ms.WriteByte((byte)(data.Length >> 8)); ms.WriteByte((byte)data.Length); offset += data.Length;
        }
        ms.WriteByte(0xFF);
        foreach (var (_, data) in opts) ms.Write(data);
        return ms.ToArray();
    }

    byte[] Login(byte[] d)
    {
        string Str(int at) { int off = d[at] | d[at + 1] << 8, len = d[at + 2] | d[at + 3] << 8; return Encoding.Unicode.GetString(d, off, len * 2); }
        // The LOGIN7 user name and password are never read, so any credentials log in; SQL Server
        // checks them and answers a failed login with error 18456.
        int requested = (int)BinaryPrimitives.ReadUInt32LittleEndian(d.AsSpan(8));
        packetSize = Math.Clamp(requested == 0 ? 4096 : requested, 512, 32767);
        string db = Str(68);
        // An empty database name in LOGIN7 falls back to one fixed database rather than the
        // login's default database, as SQL Server would use.
        if (string.IsNullOrEmpty(db)) db = "SELDARAWEB";
        session = engine.NewSession(spid, db);
        var w = new TokenWriter();
        w.EnvChange(1, session.CurrentDb, "master");
        w.EnvChangeBin(7, TokenWriter.Collation, null);
        w.EnvChange(2, "us_english", "");
        w.LoginAck();
        w.EnvChange(4, packetSize.ToString(), packetSize.ToString());
        w.Done(TokenWriter.DONE, 0, 0, 0);
        return w.ToArray();
    }

    /// <summary>True when the client has sent ATTENTION (cancel) while its request runs; consumes it.</summary>
    bool PollAttention()
    {
        var sock = net.Socket;
        // A readable socket with no pending bytes means the client has closed the connection, and
        // that case is reported as a cancel so the running request stops.
        if (sock.Available == 0 && sock.Poll(0, SelectMode.SelectRead)) return true;   // the client has gone away
        if (sock.Available < 8) return false;
        var head = new byte[8];
        if (sock.Receive(head, SocketFlags.Peek) < 8 || head[0] != 6) return false;
        var packet = new byte[head[2] << 8 | head[3]];
        return ReadExactly(packet);
    }

    byte[] Request(byte type, byte status, byte[] data)
    {
        if (session == null) throw new IOException("request before login");
        var w = session.Out = new TokenWriter();
        session.Cancelled = PollAttention;
        session.Errors.Clear();
        try { engine.Enter(session); }
        catch (OperationCanceledException) { w.Done(TokenWriter.DONE, TokenWriter.Attn, 0, 0); return w.ToArray(); }
        catch (TsqlError e) { w.Message(e, false); w.Done(TokenWriter.DONE, TokenWriter.Error, 0, 0); return w.ToArray(); }
        try
        {
            if ((status & 0x18) != 0) { engine.Reset(session, keepTransaction: (status & 0x10) != 0); w.EnvChange(18, null, null); }
            var r = new TdsReader(data);
            r.SkipAllHeaders();
            switch (type)
            {
                case 1: engine.RunBatch(session, r.Rest()); break;
                case 3: RunRpcs(r); break;
                case 14: engine.TransactionRequest(session, r); break;
            }
        }
        catch (Exception e) when (e is TsqlError or ArgumentException or IndexOutOfRangeException)
        {
            w.Message(Engine.ToError(e is TsqlError ? e : new TsqlError(8009, "The incoming tabular data stream (TDS) protocol stream is incorrect: " + e.Message)), false);
            w.Done(TokenWriter.DONE, TokenWriter.Error, 0, 0);
        }
        finally { engine.Leave(session); }
        return w.ToArray();
    }

    void RunRpcs(TdsReader r)
    {
        while (!r.AtEnd)
        {
            int nameLen = r.U16();
            // Of the well-known procedure ids only 10 is given its name; any other id becomes "#"
            // followed by the number instead of the procedure that SQL Server maps it to.
            string name = nameLen == 0xFFFF ? (r.U16() is var id && id == 10 ? "sp_executesql" : "#" + id) : r.Chars(nameLen);
            r.U16();   // option flags
            var ps = new List<RpcParam>();
            while (!r.AtEnd && r.U8() is var b && b != 0x80 && b != 0xFF)
            {
                r.Pos--;
                var p = new RpcParam { Name = r.BVarChar() };
                p.Output = (r.U8() & 1) != 0;
                (p.Type, p.Value) = r.TypedValue();
                ps.Add(p);
            }
            engine.RunRpc(session, name, ps, last: r.AtEnd);
        }
    }
}
