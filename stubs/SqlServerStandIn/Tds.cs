// Part of the SQL Server stand-in for the tests and the example (see Program.cs).
// The TDS 7.4 side: packets, PRELOGIN, LOGIN7, SQL batches, RPC (sp_executesql), transaction
// manager requests and attention; and the token stream written back (COLMETADATA, ROW, DONE...).
using System.Globalization;
using System.Numerics;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Serves one TCP connection in the TDS protocol. Run joins packets into whole messages and
/// dispatches each by packet type to the PRELOGIN, LOGIN7, SQL batch, RPC, transaction manager or
/// attention handler. It then sends the token stream that handler returns, split into packets of
/// the negotiated size. Batches and sp_executesql calls run through Engine on the connection's
/// EngineSession; TypeReader decodes RPC parameter values, and ResultWriter turns results into
/// COLMETADATA and ROW tokens. Other exceptions come back as an ERROR token, while an I/O or socket
/// failure ends the session.
/// </summary>
sealed class TdsSession
{
    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly EngineSession session = new();
    int packetSize = 4096;

    // SQL_Latin1_General_CP1_CI_AS
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public TdsSession(TcpClient client) { this.client = client; stream = client.GetStream(); }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, payload) = ReadMessage();
                if (payload == null) break;
                TdsWriter answer;
                try
                {
                    if ((status & 0x08) != 0) session.Reset(); // RESETCONNECTION; RESETCONNECTIONSKIPTRAN (0x10) keeps the transaction
                    switch (type)
                    {
                        case 18: answer = Prelogin(); break;
                        case 16: Login(payload); continue;
                        case 1: answer = Batch(payload); break;
                        case 3: answer = Rpc(payload); break;
                        case 14: answer = TransactionManager(payload); break;
                        case 6: answer = new TdsWriter().Done(0xFD, 0x20, 0, 0); break; // attention: DONE with ATTN
                        default: throw new NotSupportedException($"TDS packet type {type} is not supported by the SQL Server stand-in");
                    }
                }
                catch (Exception e) when (e is not IOException and not SocketException)
                {
                    answer = new TdsWriter().Error(e.Message).Done(0xFD, 0x02, 0, 0);
                }
                Send(answer);
            }
        }
        catch (IOException) { }
        catch (SocketException) { }
        catch (ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine("[standin] session ended: " + e.Message); }
        finally
        {
            try { session.Close(); } catch (Exception) { }
            client.Dispose();
        }
    }

    (int type, int status, byte[] payload) ReadMessage()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        int type = 0, status = 0;
        do
        {
            if (!ReadExactly(header, 8)) return (0, 0, null);
            type = header[0];
            status |= header[1];
            int length = (header[2] << 8) | header[3];
            var chunk = new byte[Math.Max(0, length - 8)];
            if (!ReadExactly(chunk, chunk.Length)) return (0, 0, null);
            body.Write(chunk);
            if ((header[1] & 0x01) != 0) break;
        } while (true);
        return (type, status, body.ToArray());
    }

    bool ReadExactly(byte[] buffer, int count)
    {
        int read = 0;
        while (read < count)
        {
            int n = stream.Read(buffer, read, count - read);
            if (n <= 0) return false;
            read += n;
        }
        return true;
    }

    void Send(TdsWriter w, int type = 4)
    {
        var data = w.ToArray();
        int max = packetSize - 8, offset = 0;
        byte packetId = 1;
        do
        {
            int len = Math.Min(max, data.Length - offset);
            bool last = offset + len >= data.Length;
            var packet = new byte[len + 8];
            packet[0] = (byte)type;
            packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)((len + 8) >> 8);
            packet[3] = (byte)(len + 8);
            packet[6] = packetId++;
            Buffer.BlockCopy(data, offset, packet, 8, len);
            stream.Write(packet);
            offset += len;
        } while (offset < data.Length);
        stream.Flush();
    }

    static TdsWriter Prelogin()
    {
        // Options: VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS; then their data.
        var data = new List<(byte token, byte[] value)>
        {
            (0, new byte[] { 16, 0, 0x03, 0xE8, 0, 0 }),
            (1, new byte[] { 2 }),
            (2, new byte[] { 0 }),
            (3, Array.Empty<byte>()),
            (4, new byte[] { 0 }),
        };
        var w = new TdsWriter();
        int offset = data.Count * 5 + 1;
        foreach (var (token, value) in data)
        {
            w.U8(token).U8((byte)(offset >> 8)).U8((byte)offset).U8((byte)(value.Length >> 8)).U8((byte)value.Length);
            offset += value.Length;
        }
        w.U8(0xFF);
        foreach (var (_, value) in data) w.Bytes(value);
        return w;
    }

    /// <summary>
    /// Only the requested packet size and the database name are read from LOGIN7. The user name and
    /// password are never checked, unlike SQL Server, which rejects a login that fails
    /// authentication.
    /// </summary>
    void Login(byte[] p)
    {
        int requested = BitConverter.ToInt32(p, 8);
        string Str(int at) => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
        string db = Str(68);
        session.Database = string.IsNullOrEmpty(db) ? "master" : db;
        Engine.NoteDatabase(session.Database);
        int newSize = requested >= 512 && requested <= 32767 ? requested : 4096;

        var w = new TdsWriter();
        w.EnvChange(1, session.Database, "master");
        w.U8(0xE3).U16(1 + 1 + 5 + 1).U8(7).U8(5).Bytes(Collation).U8(0);
        w.EnvChange(2, "us_english", "");
        const string prog = "Microsoft SQL Server";
        w.U8(0xAD).U16(1 + 4 + 1 + prog.Length * 2 + 4).U8(1).Bytes(new byte[] { 0x74, 0, 0, 4 })
         .BVarchar(prog).Bytes(new byte[] { 16, 0, 0x03, 0xE8 });
        w.EnvChange(4, newSize.ToString(CultureInfo.InvariantCulture), packetSize.ToString(CultureInfo.InvariantCulture));
        w.Done(0xFD, 0, 0, 0);
        Send(w);
        packetSize = newSize;
    }

    static int SkipAllHeaders(byte[] p) =>
        p.Length >= 4 && BitConverter.ToInt32(p, 0) is int total && total >= 4 && total <= p.Length ? total : 0;

    TdsWriter Batch(byte[] p)
    {
        int start = SkipAllHeaders(p);
        string sql = Encoding.Unicode.GetString(p, start, p.Length - start);
        var outcome = Engine.Execute(session, sql, null);
        return WriteOutcome(outcome, rpc: false);
    }

    TdsWriter Rpc(byte[] p)
    {
        int pos = SkipAllHeaders(p);
        int nameLen = BitConverter.ToUInt16(p, pos); pos += 2;
        string proc;
        if (nameLen == 0xFFFF)
        {
            int id = BitConverter.ToUInt16(p, pos); pos += 2;
            proc = id == 10 ? "sp_executesql" : "procedure #" + id;
        }
        else
        {
            proc = Encoding.Unicode.GetString(p, pos, nameLen * 2);
            pos += nameLen * 2;
        }
        pos += 2; // option flags

        var values = new List<(string name, object value)>();
        try
        {
            while (pos < p.Length && p[pos] != 0xFF && p[pos] != 0xFE)
            {
                int nl = p[pos++];
                string name = Encoding.Unicode.GetString(p, pos, nl * 2);
                pos += nl * 2;
                pos++; // status flags
                values.Add((name, TypeReader.ReadValue(p, ref pos)));
            }
        }
        catch (NotSupportedException e)
        {
            return new TdsWriter().Error(e.Message).Done(0xFE, 0x02, 0, 0);
        }

        string bare = Engine.BareName(proc);
        // Any procedure other than sp_executesql is answered with error 2812, whereas SQL Server
        // runs any stored procedure that exists.
        if (!bare.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            return new TdsWriter().Error($"stored procedure '{bare}' is not supported by the SQL Server stand-in", 2812)
                .Done(0xFE, 0x02, 0, 0);

        string sql = values.Count > 0 ? values[0].value as string ?? "" : "";
        var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        // The parameter declaration string in the second value is never parsed. Values are
        // therefore bound by name without the check against that declaration that SQL Server
        // makes.
        for (int i = 2; i < values.Count; i++) args[values[i].name.TrimStart('@')] = values[i].value;
        return WriteOutcome(Engine.Execute(session, sql, args), rpc: true);
    }

    TdsWriter TransactionManager(byte[] p)
    {
        int pos = SkipAllHeaders(p);
        int request = BitConverter.ToUInt16(p, pos);
        var w = new TdsWriter();
        try
        {
            byte[] descriptor = BitConverter.GetBytes((long)session.Id << 16 | (uint)session.TransactionSerial);
            switch (request)
            {
                case 5: // begin
                    Engine.Begin(session);
                    descriptor = BitConverter.GetBytes((long)session.Id << 16 | (uint)session.TransactionSerial);
                    w.U8(0xE3).U16(1 + 1 + 8 + 1).U8(8).U8(8).Bytes(descriptor).U8(0);
                    break;
                case 7: // commit
                case 8: // rollback
                    if (request == 7) Engine.Commit(session); else Engine.Rollback(session);
                    w.U8(0xE3).U16(1 + 1 + 1 + 8).U8((byte)(request == 7 ? 9 : 10)).U8(0).U8(8).Bytes(descriptor);
                    break;
                default: break; // savepoints and DTC requests: acknowledged, nothing done
            }
            return w.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e)
        {
            return w.Error(e.Message).Done(0xFD, 0x02, 0, 0);
        }
    }

    static TdsWriter WriteOutcome(BatchOutcome outcome, bool rpc)
    {
        var w = new TdsWriter();
        byte doneToken = rpc ? (byte)0xFF : (byte)0xFD;
        for (int i = 0; i < outcome.Results.Count; i++)
        {
            var r = outcome.Results[i];
            if (r.Names != null) ResultWriter.Write(w, r);
            bool last = i == outcome.Results.Count - 1 && outcome.Error == null && !rpc;
            w.Done(doneToken, (ushort)((last ? 0 : 0x01) | (r.HasCount ? 0x10 : 0)), r.CurCmd, r.Count);
        }
        if (outcome.Error != null) w.Error(outcome.Error);
        if (rpc)
        {
            w.U8(0x79).I32(outcome.Error == null ? 0 : -6);
            w.Done(0xFE, (ushort)(outcome.Error == null ? 0 : 0x02), 0, 0);
        }
        else if (outcome.Error != null || outcome.Results.Count == 0)
            w.Done(0xFD, (ushort)(outcome.Error == null ? 0 : 0x02), 0, 0);
        return w;
    }
}

/// <summary>Little-endian byte builder with the TDS token helpers.</summary>
sealed class TdsWriter
{
    readonly MemoryStream ms = new();
    public byte[] ToArray() => ms.ToArray();
    public TdsWriter U8(byte v) { ms.WriteByte(v); return this; }
    public TdsWriter U16(int v) { ms.Write(BitConverter.GetBytes((ushort)v)); return this; }
    public TdsWriter I32(int v) { ms.Write(BitConverter.GetBytes(v)); return this; }
    public TdsWriter U32(uint v) { ms.Write(BitConverter.GetBytes(v)); return this; }
    public TdsWriter I64(long v) { ms.Write(BitConverter.GetBytes(v)); return this; }
    public TdsWriter F64(double v) { ms.Write(BitConverter.GetBytes(v)); return this; }
    public TdsWriter Bytes(ReadOnlySpan<byte> b) { ms.Write(b); return this; }
    public TdsWriter BVarchar(string s) { U8((byte)s.Length); return Bytes(Encoding.Unicode.GetBytes(s)); }
    public TdsWriter UsVarchar(string s) { U16(s.Length); return Bytes(Encoding.Unicode.GetBytes(s)); }

    public TdsWriter EnvChange(byte type, string newValue, string oldValue) =>
        U8(0xE3).U16(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2).U8(type).BVarchar(newValue).BVarchar(oldValue);

    public TdsWriter Done(byte token, ushort status, ushort curCmd, long count) => U8(token).U16(status).U16(curCmd).I64(count);

    /// <summary>
    /// Unless a number is passed, every error is sent as number 50000 with severity 16 and state 1,
    /// whatever its cause. SQL Server instead reports the specific number and severity of each
    /// error.
    /// </summary>
    public TdsWriter Error(string message, int number = 50000)
    {
        if (message.Length > 4000) message = message[..4000];
        const string server = "STANDIN";
        return U8(0xAA).U16(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4)
            .I32(number).U8(1).U8(16).UsVarchar(message).BVarchar(server).BVarchar("").I32(1);
    }
}

/// <summary>Decodes one RPC parameter (TYPE_INFO followed by its value) into the value bound in SQLite.</summary>
static class TypeReader
{
    public static object ReadValue(byte[] p, ref int pos)
    {
        byte t = p[pos++];
        switch (t)
        {
            case 0x1F: return null;                                   // NULLTYPE
            case 0x30: return (long)p[pos++];                         // INT1
            case 0x32: return (long)p[pos++];                         // BIT
            case 0x34: pos += 2; return (long)BitConverter.ToInt16(p, pos - 2);
            case 0x38: pos += 4; return (long)BitConverter.ToInt32(p, pos - 4);
            case 0x7F: pos += 8; return BitConverter.ToInt64(p, pos - 8);
            case 0x3B: pos += 4; return (double)BitConverter.ToSingle(p, pos - 4);
            case 0x3E: pos += 8; return BitConverter.ToDouble(p, pos - 8);
            case 0x3C: case 0x7A: case 0x3D: case 0x3A:               // fixed MONEY / DATETIME
                { int len = t is 0x3C or 0x3D ? 8 : 4; pos += len; return Fixed(t, p, pos - len, len); }
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                {
                    pos++; // max length
                    int len = p[pos++];
                    if (len == 0) return null;
                    pos += len;
                    return Fixed(t, p, pos - len, len);
                }
            case 0x6A: case 0x6C:                                     // DECIMALN / NUMERICN
                {
                    pos += 2; int scale = p[pos++]; int len = p[pos++];
                    if (len == 0) return null;
                    var magnitude = new BigInteger(p.AsSpan(pos + 1, len - 1), isUnsigned: true);
                    // DECIMAL and NUMERIC parameters become a double, so digits beyond double
                    // precision are lost, whereas SQL Server keeps them exact.
                    double v = (double)magnitude / Math.Pow(10, scale) * (p[pos] == 0 ? -1 : 1);
                    pos += len;
                    return v;
                }
            case 0x28: case 0x29: case 0x2A: case 0x2B:               // DATE / TIME / DATETIME2 / DATETIMEOFFSET
                {
                    int scale = t == 0x28 ? 0 : p[pos++];
                    int len = p[pos++];
                    if (len == 0) return null;
                    int start = pos; pos += len;
                    int timeLen = t == 0x28 ? 0 : (t == 0x2B ? len - 5 : t == 0x2A ? len - 3 : len);
                    long units = 0;
                    for (int i = timeLen - 1; i >= 0; i--) units = units * 256 + p[start + i];
                    var time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale));
                    if (t == 0x29) return time.ToString(@"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture);
                    int d = t == 0x29 ? 0 : p[start + timeLen] | p[start + timeLen + 1] << 8 | p[start + timeLen + 2] << 16;
                    var dt = new DateTime(1, 1, 1).AddDays(d).Add(time);
                    if (t == 0x2B) dt = dt.AddMinutes(BitConverter.ToInt16(p, start + len - 2));
                    return Values.FormatDate(dt);
                }
            case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                {
                    int maxLen = BitConverter.ToUInt16(p, pos); pos += 2;
                    bool chars = t is 0xA7 or 0xAF or 0xE7 or 0xEF;
                    if (chars) pos += 5;
                    byte[] bytes;
                    if (maxLen == 0xFFFF) bytes = ReadPlp(p, ref pos);
                    else
                    {
                        int len = BitConverter.ToUInt16(p, pos); pos += 2;
                        if (len == 0xFFFF) return null;
                        bytes = p.AsSpan(pos, len).ToArray(); pos += len;
                    }
                    if (bytes == null) return null;
                    if (!chars) return bytes;
                    return t is 0xE7 or 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
                }
            case 0x22: case 0x23: case 0x63:                          // IMAGE / TEXT / NTEXT
                {
                    pos += 4;
                    if (t != 0x22) pos += 5;
                    int len = BitConverter.ToInt32(p, pos); pos += 4;
                    if (len < 0) return null;
                    var bytes = p.AsSpan(pos, len).ToArray(); pos += len;
                    return t == 0x22 ? bytes : t == 0x63 ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
                }
            default:
                throw new NotSupportedException($"parameter type 0x{t:X2} is not supported by the SQL Server stand-in");
        }
    }

    static byte[] ReadPlp(byte[] p, ref int pos)
    {
        ulong total = BitConverter.ToUInt64(p, pos); pos += 8;
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true)
        {
            int chunk = BitConverter.ToInt32(p, pos); pos += 4;
            if (chunk == 0) break;
            ms.Write(p, pos, chunk); pos += chunk;
        }
        return ms.ToArray();
    }

    static object Fixed(byte t, byte[] p, int at, int len)
    {
        switch (t)
        {
            case 0x26: return len switch { 1 => (long)p[at], 2 => BitConverter.ToInt16(p, at), 4 => BitConverter.ToInt32(p, at), _ => BitConverter.ToInt64(p, at) };
            case 0x68: return p[at] != 0 ? 1L : 0L;
            case 0x6D: return len == 4 ? BitConverter.ToSingle(p, at) : BitConverter.ToDouble(p, at);
            case 0x24: return new Guid(p.AsSpan(at, 16)).ToString("D").ToUpperInvariant();
            case 0x3C: case 0x7A: case 0x6E:
                long money = len == 4 ? BitConverter.ToInt32(p, at) : ((long)BitConverter.ToInt32(p, at) << 32) | BitConverter.ToUInt32(p, at + 4);
                return money / 10000.0;
            default: // DATETIME / SMALLDATETIME (DATETIMN)
                DateTime dt = len == 4
                    ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(p, at)).AddMinutes(BitConverter.ToUInt16(p, at + 2))
                    : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(p, at)).AddTicks((long)Math.Round(BitConverter.ToUInt32(p, at + 4) * (TimeSpan.TicksPerSecond / 300.0)));
                return Values.FormatDate(dt);
        }
    }
}

/// <summary>Chooses a TDS column type per result column and writes COLMETADATA and ROW tokens.</summary>
static class ResultWriter
{
    enum Kind { Int1, Int2, Int4, Int8, Bit, Float, DateTime, Guid, NVarChar, NVarCharMax, VarBin, VarBinMax }

    public static void Write(TdsWriter w, Result r)
    {
        int n = r.Names.Count;
        var kinds = new Kind[n];
        for (int c = 0; c < n; c++) kinds[c] = Choose(r.DeclTypes[c], r.Rows, c);

        w.U8(0x81).U16(n);
        for (int c = 0; c < n; c++)
        {
            // Every column is described as nullable whatever its definition, unlike SQL Server,
            // which reports each column's real nullability.
            w.U32(0).U16(0x0001 | 0x0008); // nullable, updatable-unknown
            switch (kinds[c])
            {
                case Kind.Int1: w.U8(0x26).U8(1); break;
                case Kind.Int2: w.U8(0x26).U8(2); break;
                case Kind.Int4: w.U8(0x26).U8(4); break;
                case Kind.Int8: w.U8(0x26).U8(8); break;
                case Kind.Bit: w.U8(0x68).U8(1); break;
                case Kind.Float: w.U8(0x6D).U8(8); break;
                case Kind.DateTime: w.U8(0x6F).U8(8); break;
                case Kind.Guid: w.U8(0x24).U8(16); break;
                case Kind.NVarChar: w.U8(0xE7).U16(8000).Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
                case Kind.NVarCharMax: w.U8(0xE7).U16(0xFFFF).Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
                case Kind.VarBin: w.U8(0xA5).U16(8000); break;
                case Kind.VarBinMax: w.U8(0xA5).U16(0xFFFF); break;
            }
            string name = r.Names[c] ?? "";
            w.BVarchar(name.Length > 128 ? name[..128] : name);
        }

        foreach (var row in r.Rows)
        {
            w.U8(0xD1);
            for (int c = 0; c < n; c++) WriteValue(w, kinds[c], row[c]);
        }
    }

    static void WriteValue(TdsWriter w, Kind k, object v)
    {
        if (v == null)
        {
            if (k is Kind.NVarChar or Kind.VarBin) w.U16(0xFFFF);
            else if (k is Kind.NVarCharMax or Kind.VarBinMax) w.I64(-1);
            else w.U8(0);
            return;
        }
        switch (k)
        {
            case Kind.Int1: w.U8(1).U8((byte)Values.ToLong(v)); break;
            case Kind.Int2: w.U8(2).U16((ushort)(short)Values.ToLong(v)); break;
            case Kind.Int4: w.U8(4).I32((int)Values.ToLong(v)); break;
            case Kind.Int8: w.U8(8).I64(Values.ToLong(v)); break;
            case Kind.Bit: w.U8(1).U8((byte)(Values.ToBit(v) == true ? 1 : 0)); break;
            case Kind.Float: w.U8(8).F64(Values.ToDouble(v).Value); break;
            case Kind.Guid: w.U8(16).Bytes(System.Guid.Parse((string)v).ToByteArray()); break;
            case Kind.DateTime:
                var dt = Values.ParseDate(v).Value;
                int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                uint ticks = (uint)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                w.U8(8).I32(days).U32(ticks);
                break;
            case Kind.NVarChar:
                var s = Encoding.Unicode.GetBytes(Values.ToText(v));
                w.U16(s.Length).Bytes(s);
                break;
            case Kind.VarBin:
                var b = Values.ToBytes(v);
                w.U16(b.Length).Bytes(b);
                break;
            default: // PLP: total length, one chunk, terminator
                var data = k == Kind.NVarCharMax ? Encoding.Unicode.GetBytes(Values.ToText(v)) : Values.ToBytes(v);
                w.I64(data.Length);
                if (data.Length > 0) w.I32(data.Length).Bytes(data);
                w.I32(0);
                break;
        }
    }

    static Kind Choose(string declType, List<object[]> rows, int c)
    {
        var declared = FromDeclType(declType);
        if (declared is Kind d && rows.All(r => r[c] == null || Fits(d, r[c])))
            return Widen(d, rows, c);
        return Infer(rows, c);
    }

    /// <summary>
    /// DECIMAL, NUMERIC, MONEY and SMALLMONEY columns are sent as FLOAT; DATE, DATETIME2,
    /// SMALLDATETIME and DATETIMEOFFSET are sent as DATETIME; TIME is sent as NVARCHAR. SQL Server
    /// returns each of these in its own TDS type.
    /// </summary>
    static Kind? FromDeclType(string declType)
    {
        if (string.IsNullOrWhiteSpace(declType)) return null;
        string t = declType.Replace("[", "").Replace("]", "").Trim().ToLowerInvariant();
        int paren = t.IndexOf('(');
        if (paren >= 0) t = t[..paren].Trim();
        t = t.Split(' ')[0];
        return t switch
        {
            "tinyint" => Kind.Int1,
            "smallint" => Kind.Int2,
            "int" => Kind.Int4,
            "bigint" => Kind.Int8,
            "bit" => Kind.Bit,
            "float" or "real" or "double" or "decimal" or "numeric" or "money" or "smallmoney" => Kind.Float,
            "date" or "datetime" or "datetime2" or "smalldatetime" or "datetimeoffset" => Kind.DateTime,
            "uniqueidentifier" => Kind.Guid,
            "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname" or "xml" or "time" => Kind.NVarChar,
            "varbinary" or "binary" or "image" or "blob" or "rowversion" or "timestamp" => Kind.VarBin,
            _ => null, // INTEGER (identity), REAL, TEXT and untyped columns: go by the values
        };
    }

    static bool Fits(Kind k, object v) => k switch
    {
        Kind.Int1 => Values.TryLong(v, out var l) && l >= 0 && l <= 255,
        Kind.Int2 => Values.TryLong(v, out var l) && l >= short.MinValue && l <= short.MaxValue,
        Kind.Int4 => Values.TryLong(v, out var l) && l >= int.MinValue && l <= int.MaxValue,
        Kind.Int8 => Values.TryLong(v, out _),
        Kind.Bit => Values.ToBit(v) != null,
        Kind.Float => Values.ToDouble(v) != null,
        Kind.DateTime => Values.ParseDate(v) is DateTime dt && dt.Year >= 1753,
        Kind.Guid => v is string s && System.Guid.TryParse(s, out _),
        _ => true,
    };

    static Kind Widen(Kind k, List<object[]> rows, int c)
    {
        if (k == Kind.NVarChar && rows.Any(r => r[c] != null && Values.ToText(r[c]).Length > 4000)) return Kind.NVarCharMax;
        if (k == Kind.VarBin && rows.Any(r => r[c] != null && Values.ToBytes(r[c]).Length > 8000)) return Kind.VarBinMax;
        return k;
    }

    static Kind Infer(List<object[]> rows, int c)
    {
        var vals = rows.Select(r => r[c]).Where(v => v != null).ToList();
        if (vals.Count == 0) return Kind.NVarChar;
        if (vals.All(v => v is long)) return vals.All(v => Fits(Kind.Int4, v)) ? Kind.Int4 : Kind.Int8;
        if (vals.All(v => v is long or double)) return Kind.Float;
        if (vals.All(v => v is byte[])) return Widen(Kind.VarBin, rows, c);
        if (vals.All(v => v is string s && Values.LooksLikeDateTime(s))) return Kind.DateTime;
        return Widen(Kind.NVarChar, rows, c);
    }
}
