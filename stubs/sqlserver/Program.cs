// Stand-in for SQL Server (which can't be had here): a small TCP server that speaks TDS 7.4 to
// System.Data.SqlClient and hands every statement on to a real PostgreSQL, one PostgreSQL session per
// client connection (keeping that connection's transaction). The T-SQL is rewritten by TSqlTranslator.
//
//   dotnet SqlServerStandIn.dll --listen 127.0.0.1:1433
//       --pg "Host=/var/run/postgresql;Username=postgres;Database=mart" --schema path/to/schema.sql [--trace]
//
//   --listen  ADDRESS:PORT  where SqlClient connects (default 127.0.0.1:1433); any login is accepted
//   --pg      Npgsql connection string; its Database is dropped and created anew at start
//   --schema  T-SQL script (batches split on lines holding only GO) run into the new database
//   --trace   print every statement as received and as handed to PostgreSQL
//
// Only what this project's calls need: PRELOGIN without TLS, LOGIN7, SQL batches, RPC sp_executesql,
// transaction manager requests (begin/commit/rollback), results as COLMETADATA/ROW/DONE, errors as ERROR.
using System.Data;
using System.Data.SqlTypes;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;

static class Program
{
    public static string PgConn;
    public static bool Trace;
    public static readonly Dictionary<string, string> SchemaNames = new();

    static int Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        string listen = "127.0.0.1:1433", schema = null;
        for (int i = 0; i < args.Length; i++)
            switch (args[i])
            {
                case "--listen": listen = args[++i]; break;
                case "--pg": PgConn = args[++i]; break;
                case "--schema": schema = args[++i]; break;
                case "--trace": Trace = true; break;
                default: Console.Error.WriteLine($"unknown option {args[i]}"); return 2;
            }
        if (PgConn == null) { Console.Error.WriteLine("--pg is required"); return 2; }
        var b = new NpgsqlConnectionStringBuilder(PgConn) { Pooling = false, IncludeErrorDetail = true };
        PgConn = b.ConnectionString;
        try { CreateDatabase(b, schema); }
        catch (Exception e) { Console.Error.WriteLine("database setup failed: " + e.Message); return 1; }

        int colon = listen.LastIndexOf(':');
        var listener = new TcpListener(IPAddress.Parse(listen[..colon]), int.Parse(listen[(colon + 1)..]));
        listener.Start();
        Console.WriteLine($"listening on {listen}, PostgreSQL database {b.Database}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }

    // Drops and creates the database, then adds the helpers and runs the schema script through the translator.
    static void CreateDatabase(NpgsqlConnectionStringBuilder b, string schema)
    {
        var admin = new NpgsqlConnectionStringBuilder(b.ConnectionString) { Database = "postgres" };
        using (var c = new NpgsqlConnection(admin.ConnectionString))
        {
            c.Open();
            Exec(c, $"DROP DATABASE IF EXISTS \"{b.Database}\" WITH (FORCE)");
            Exec(c, $"CREATE DATABASE \"{b.Database}\" TEMPLATE template0 ENCODING 'UTF8' LC_COLLATE 'C' LC_CTYPE 'C'");
        }
        using var db = new NpgsqlConnection(b.ConnectionString);
        db.Open();
        Exec(db, TSqlTranslator.HelperSql());
        Exec(db, "SET check_function_bodies = off");
        if (schema == null) return;
        var batch = new StringBuilder();
        int n = 0;
        foreach (var line in File.ReadAllLines(schema).Append("GO"))
        {
            if (line.Trim().ToUpperInvariant() != "GO") { batch.AppendLine(line); continue; }
            string pg = TSqlTranslator.TranslateScriptBatch(batch.ToString(), SchemaNames);
            batch.Clear();
            if (pg.Trim().Length == 0) continue;
            try { Exec(db, pg); n++; }
            catch (Exception e) { throw new Exception($"{e.Message}\n--- in schema batch:\n{pg}"); }
        }
        Console.WriteLine($"schema {schema}: {n} batches");
    }

    static void Exec(NpgsqlConnection c, string sql) { using var cmd = new NpgsqlCommand(sql, c); cmd.ExecuteNonQuery(); }
}

/// <summary>One client connection: its TDS stream and its PostgreSQL session.</summary>
sealed class Session
{
    const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    static readonly Encoding Cp949 = Encoding.GetEncoding(949);
    // Korean_Wansung_CI_AS: LCID 0x0412 with ignore-case, -kana and -width flags, sort id 0 (code page 949).
    static readonly byte[] Collation = { 0x12, 0x04, 0xD0, 0x00, 0x00 };
    static long transactionIds;

    readonly TcpClient client;
    readonly NetworkStream net;
    NpgsqlConnection pg;
    NpgsqlTransaction tx;
    long txId;
    int packetSize = 4096;
    bool closeAfterReply;

    public Session(TcpClient c) { client = c; net = c.GetStream(); }

    public void Run()
    {
        try
        {
            while (!closeAfterReply)
            {
                var (type, status, msg) = ReadMessage();
                if (msg == null) break;
                if ((status & 0x08) != 0 && tx != null) Rollback();   // pooled connection reused: reset
                var w = new TokenWriter();
                switch (type)
                {
                    case 0x12: Send(PreLogin(), 0x04); continue;
                    case 0x10: Login(msg, w); break;
                    case 0x01: Batch(msg, w); break;
                    case 0x03: Rpc(msg, w); break;
                    case 0x0E: TransactionRequest(msg, w); break;
                    case 0x06: w.Done(Done, DoneAttn, 0, 0); break;
                    default: w.Error(0, $"unsupported TDS packet type 0x{type:X2}"); w.Done(Done, DoneError, 0, 0); break;
                }
                Send(w.ToArray(), 0x04);
            }
        }
        catch (Exception e) when (e is IOException or SocketException or EndOfStreamException) { }
        catch (Exception e) { Console.Error.WriteLine("session failed: " + e); }
        finally { try { pg?.Dispose(); } catch { } client.Close(); }
    }

    // ---- packets ----
    (byte type, byte status, byte[] msg) ReadMessage()
    {
        var body = new MemoryStream();
        byte type = 0, status = 0, first = 0xFF;
        var h = new byte[8];
        do
        {
            if (!ReadFull(h, 8)) return (0, 0, null);
            type = h[0]; status = h[1];
            if (first == 0xFF) first = status;
            var data = new byte[(h[2] << 8 | h[3]) - 8];
            if (!ReadFull(data, data.Length)) return (0, 0, null);
            body.Write(data);
        } while ((status & 0x01) == 0);
        return (type, first, body.ToArray());
    }

    bool ReadFull(byte[] buf, int n)
    {
        for (int got = 0, r; got < n; got += r)
            if ((r = net.Read(buf, got, n - got)) == 0) return false;
        return true;
    }

    void Send(byte[] data, byte type)
    {
        int max = packetSize - 8, id = 1;
        for (int off = 0; off < data.Length || off == 0; off += max)
        {
            int len = Math.Min(max, data.Length - off);
            bool last = off + len >= data.Length;
            var p = new byte[len + 8];
            p[0] = type; p[1] = (byte)(last ? 1 : 0); p[2] = (byte)((len + 8) >> 8); p[3] = (byte)(len + 8);
            p[6] = (byte)id++;
            Array.Copy(data, off, p, 8, len);
            net.Write(p);
            if (last) break;
        }
    }

    // ---- login ----
    static byte[] PreLogin()
    {
        // VERSION, ENCRYPTION = NOT_SUP (no TLS at all), INSTOPT, THREADID, MARS = off.
        var opts = new (byte tok, byte[] val)[] { (0, new byte[] { 12, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 }) };
        var ms = new MemoryStream();
        int off = opts.Length * 5 + 1;
        foreach (var (tok, val) in opts) { ms.Write(new[] { tok, (byte)(off >> 8), (byte)off, (byte)(val.Length >> 8), (byte)val.Length }); off += val.Length; }
        ms.WriteByte(0xFF);
        foreach (var (_, val) in opts) ms.Write(val);
        return ms.ToArray();
    }

    void Login(byte[] m, TokenWriter w)
    {
        int size = BitConverter.ToInt32(m, 8);
        string database = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 68), BitConverter.ToUInt16(m, 70) * 2);
        if (database == "") database = "master";
        try { pg = new NpgsqlConnection(Program.PgConn); pg.Open(); }
        catch (Exception e)
        {
            w.Error(4060, $"Cannot open database \"{database}\" requested by the login: {e.Message}", 14);
            w.Done(Done, DoneError, 0, 0);
            closeAfterReply = true;
            return;
        }
        w.EnvChange(1, database, "master");
        w.EnvChangeBytes(7, Collation, Array.Empty<byte>());
        w.EnvChange(2, "us_english", "");
        if (size >= 512 && size <= 32767) { w.EnvChange(4, size.ToString(), packetSize.ToString()); }
        // LOGINACK: SQL_TSQL, TDS 7.4, program name and version 12.0.2000.
        string prog = "Microsoft SQL Server";
        w.B(0xAD); w.U16(1 + 4 + 1 + prog.Length * 2 + 4); w.B(1); w.Raw(0x74, 0x00, 0x00, 0x04); w.BVarChar(prog); w.Raw(12, 0, 0x07, 0xD0);
        w.Done(Done, 0, 0, 0);
        if (size >= 512 && size <= 32767) packetSize = size;
    }

    // ---- requests ----
    static int SkipHeaders(byte[] m) => BitConverter.ToInt32(m, 0);

    void Batch(byte[] m, TokenWriter w)
    {
        int h = SkipHeaders(m);
        Execute(Encoding.Unicode.GetString(m, h, m.Length - h), new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), w, false);
    }

    void Rpc(byte[] m, TokenWriter w)
    {
        var r = new BinaryReader(new MemoryStream(m));
        r.BaseStream.Position = SkipHeaders(m);
        int nameLen = r.ReadUInt16();
        string proc = nameLen == 0xFFFF ? "#" + r.ReadUInt16() : Encoding.Unicode.GetString(r.ReadBytes(nameLen * 2));
        r.ReadUInt16();  // option flags
        var values = new List<(string name, object value)>();
        while (r.BaseStream.Position < m.Length)
        {
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte();  // status
            values.Add((name, ReadValue(r)));
        }
        if (proc != "#10" && !proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            w.Error(2812, $"Could not find stored procedure '{proc}'.");
            w.Done(DoneProc, DoneError, 0, 0);
            return;
        }
        var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var (name, value) in values.Skip(2)) args[name] = value;
        Execute((string)values[0].value, args, w, true);
    }

    // One RPC parameter value: TYPE_INFO then the value, for the types SqlClient sends here.
    static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0xE7: case 0xA7: case 0xEF: case 0xAF:   // NVARCHAR, VARCHAR, NCHAR, CHAR
            {
                int max = r.ReadUInt16(); r.ReadBytes(5);
                var b = max == 0xFFFF ? ReadPlp(r) : ReadShortLen(r);
                return b == null ? null : (type == 0xE7 || type == 0xEF ? Encoding.Unicode : Cp949).GetString(b);
            }
            case 0xA5: case 0xAD:                          // VARBINARY, BINARY
                return r.ReadUInt16() == 0xFFFF ? ReadPlp(r) : ReadShortLen(r);
            case 0x22: case 0x23: case 0x63:               // IMAGE, TEXT, NTEXT
            {
                r.ReadInt32(); if (type != 0x22) r.ReadBytes(5);
                int len = r.ReadInt32();
                if (len < 0) return null;
                var b = r.ReadBytes(len);
                return type == 0x22 ? b : (type == 0x63 ? Encoding.Unicode : Cp949).GetString(b);
            }
            case 0x26:                                     // INTN
            {
                r.ReadByte();
                return r.ReadByte() switch { 0 => null, 1 => (object)r.ReadByte(), 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => r.ReadInt64() };
            }
            default: throw new NotSupportedException($"parameter type 0x{type:X2}");
        }
    }

    static byte[] ReadShortLen(BinaryReader r) { int n = r.ReadUInt16(); return n == 0xFFFF ? null : r.ReadBytes(n); }

    static byte[] ReadPlp(BinaryReader r)
    {
        if (r.ReadUInt64() == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int n; (n = r.ReadInt32()) != 0;) ms.Write(r.ReadBytes(n));
        return ms.ToArray();
    }

    void TransactionRequest(byte[] m, TokenWriter w)
    {
        int p = SkipHeaders(m);
        int kind = BitConverter.ToUInt16(m, p);
        try
        {
            switch (kind)
            {
                case 5:   // TM_BEGIN_XACT: isolation level, name
                    var iso = m[p + 2] switch { 1 => IsolationLevel.ReadUncommitted, 3 => IsolationLevel.RepeatableRead, 4 => IsolationLevel.Serializable, 5 => IsolationLevel.Snapshot, _ => IsolationLevel.ReadCommitted };
                    if (tx == null) { Reconnecting(() => tx = pg.BeginTransaction(iso)); txId = Interlocked.Increment(ref transactionIds); }
                    w.EnvChangeBytes(8, BitConverter.GetBytes(txId), Array.Empty<byte>());
                    break;
                case 7:   // TM_COMMIT_XACT
                    if (tx == null) throw new InvalidOperationException("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    var old = txId; var t = tx; tx = null;
                    t.Commit();
                    w.EnvChangeBytes(9, Array.Empty<byte>(), BitConverter.GetBytes(old));
                    break;
                case 8:   // TM_ROLLBACK_XACT
                    if (tx == null) throw new InvalidOperationException("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    var o = txId; Rollback();
                    w.EnvChangeBytes(10, Array.Empty<byte>(), BitConverter.GetBytes(o));
                    break;
                default: throw new NotSupportedException($"transaction manager request {kind}");
            }
            w.Done(Done, 0, 0, 0);
        }
        catch (Exception e) { Fail(e, w, false); }
    }

    void Rollback() { var t = tx; tx = null; try { t.Rollback(); } catch (Exception e) { Console.Error.WriteLine("rollback: " + e.Message); } }

    // Runs one statement: translated, inside a savepoint when a client transaction is open (so that an
    // error undoes only that statement, as in SQL Server), results buffered and sent with real types.
    void Execute(string tsql, Dictionary<string, object> args, TokenWriter w, bool rpc)
    {
        if (Program.Trace) Console.WriteLine("T-SQL> " + tsql.Trim());
        TSqlTranslator.Result tr;
        try { tr = TSqlTranslator.Translate(tsql, args); }
        catch (Exception e) { Fail(e, w, rpc); return; }
        if (Program.Trace) Console.WriteLine("   PG> " + tr.Sql.Trim());
        bool sp = tx != null;
        try
        {
            Reconnecting(() =>
            {
                w.Clear();
                if (sp) tx.Save("tds_statement");
                Run(tr, w, rpc);
                if (sp) tx.Release("tds_statement");
            });
        }
        catch (Exception e)
        {
            if (Program.Trace || e is not PostgresException) Console.Error.WriteLine($"error: {e.Message}\n  T-SQL: {tsql.Trim()}\n  PG: {tr.Sql.Trim()}");
            if (sp && pg.FullState == ConnectionState.Open) { try { tx.Rollback("tds_statement"); } catch { } }
            w.Clear();
            Fail(e, w, rpc);
        }
    }

    void Run(TSqlTranslator.Result tr, TokenWriter w, bool rpc)
    {
        using (var cmd = new NpgsqlCommand(tr.Sql, pg))
        using (var reader = cmd.ExecuteReader())
        {
            bool rowsets = false;
            byte done = rpc ? DoneInProc : Done;
            do
            {
                if (reader.FieldCount == 0) continue;
                var rows = new List<object[]>();
                while (reader.Read()) { var row = new object[reader.FieldCount]; reader.GetValues(row); rows.Add(row); }
                w.Result(reader, rows, tr);
                w.Done(done, DoneCount | DoneMore, 0xC1, rows.Count);
                rowsets = true;
            } while (reader.NextResult());
            if (!rowsets && reader.RecordsAffected >= 0) w.Done(done, DoneCount | DoneMore, 0xC5, reader.RecordsAffected);
        }
        if (rpc) { w.B(0x79); w.I32(0); w.Done(DoneProc, 0, 0xE0, 0); } else w.Done(Done, 0, 0, 0);
    }

    // A PostgreSQL session lost while no transaction was open (e.g. PostgreSQL restarted while this
    // connection sat in SqlClient's pool) is opened anew and the request tried once more.
    void Reconnecting(Action a)
    {
        try { a(); }
        catch (Exception) when (tx == null && pg.FullState != ConnectionState.Open)
        {
            pg.Dispose();
            pg = new NpgsqlConnection(Program.PgConn);
            pg.Open();
            a();
        }
    }

    // An error as SQL Server sends it; a lost PostgreSQL session also ends the client connection.
    void Fail(Exception e, TokenWriter w, bool rpc)
    {
        string msg = e is PostgresException pe ? pe.MessageText + (pe.Detail != null ? " " + pe.Detail : "") : e.Message;
        bool lost = pg == null || pg.FullState != ConnectionState.Open;
        if (lost) { closeAfterReply = true; tx = null; }
        w.Error(e is PostgresException ? 50000 : 0, msg, lost ? 20 : 16);   // severity 20: SqlClient drops the connection
        w.Done(rpc ? DoneProc : Done, DoneError, 0, 0);
    }
}

/// <summary>Builds the tokens of one reply (little-endian, strings UTF-16).</summary>
sealed class TokenWriter
{
    readonly MemoryStream ms = new();
    public byte[] ToArray() => ms.ToArray();
    public void Clear() => ms.SetLength(0);
    public void B(int v) => ms.WriteByte((byte)v);
    public void Raw(params byte[] b) => ms.Write(b);
    public void U16(int v) => Raw(BitConverter.GetBytes((ushort)v));
    public void I32(int v) => Raw(BitConverter.GetBytes(v));
    public void I64(long v) => Raw(BitConverter.GetBytes(v));
    public void BVarChar(string s) { B(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

    public void Done(byte token, int status, int cmd, long count) { B(token); U16(status); U16(cmd); I64(count); }

    public void EnvChange(byte type, string now, string old)
    {
        B(0xE3); U16(3 + 2 * (now.Length + old.Length)); B(type); BVarChar(now); BVarChar(old);
    }

    public void EnvChangeBytes(byte type, byte[] now, byte[] old)
    {
        B(0xE3); U16(3 + now.Length + old.Length); B(type); B(now.Length); Raw(now); B(old.Length); Raw(old);
    }

    public void Error(int number, string msg, int severity = 16)
    {
        if (msg.Length > 4000) msg = msg[..4000];
        string server = "standin";
        B(0xAA); U16(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + server.Length * 2 + 1 + 4);
        I32(number); B(1); B(severity); UsVarChar(msg); BVarChar(server); BVarChar(""); I32(1);
    }

    enum T { Int, Numeric, Float, Text, DateTime, Bit, Binary }

    // COLMETADATA and ROW tokens for buffered rows, with the column types PostgreSQL reported.
    public void Result(NpgsqlDataReader r, List<object[]> rows, TSqlTranslator.Result tr)
    {
        int n = r.FieldCount;
        var kinds = new T[n]; var size = new int[n]; var prec = new byte[n]; var scale = new byte[n];
        B(0x81); U16(n);
        for (int i = 0; i < n; i++)
        {
            string type = r.GetDataTypeName(i);
            var vals = rows.Select(x => x[i]).Where(v => v is not DBNull).ToList();
            I32(0); U16(0x0001 | 0x0004);    // user type; nullable, updatable
            if (type is "integer" or "smallint" or "bigint")
            {
                kinds[i] = T.Int; size[i] = type == "bigint" && vals.Any(v => (long)v is > int.MaxValue or < int.MinValue) ? 8 : 4;
                B(0x26); B(size[i]);
            }
            else if (type.StartsWith("numeric"))
            {
                kinds[i] = T.Numeric;
                var ps = type.Length > 7 ? type[8..^1].Split(',') : null;
                prec[i] = ps != null ? byte.Parse(ps[0]) : (byte)38;
                scale[i] = ps != null && ps.Length > 1 ? byte.Parse(ps[1]) : (byte)vals.Select(v => (int)((decimal.GetBits((decimal)v)[3] >> 16) & 0xFF)).DefaultIfEmpty(0).Max();
                B(0x6C); B(17); B(prec[i]); B(scale[i]);
            }
            else if (type is "double precision" or "real") { kinds[i] = T.Float; B(0x6D); B(8); }
            else if (type.StartsWith("timestamp") || type == "date") { kinds[i] = T.DateTime; B(0x6F); B(8); }
            else if (type == "boolean") { kinds[i] = T.Bit; B(0x68); B(1); }
            else if (type == "bytea")
            {
                kinds[i] = T.Binary; size[i] = vals.Any(v => ((byte[])v).Length > 8000) ? -1 : 8000;
                B(0xA5); U16(size[i] < 0 ? 0xFFFF : size[i]);
            }
            else
            {
                kinds[i] = T.Text;
                int declared = type.StartsWith("character") && type.EndsWith(")") ? int.Parse(type[(type.IndexOf('(') + 1)..^1]) : 4000;
                size[i] = vals.Any(v => v.ToString().Length > 4000) ? -1 : Math.Min(declared, 4000);
                B(0xE7); U16(size[i] < 0 ? 0xFFFF : size[i] * 2); Raw(0x12, 0x04, 0xD0, 0x00, 0x00);
            }
            string pgName = r.GetName(i);
            // The statement's own spelling; else the schema's (SELECT *); else an unnamed expression.
            BVarChar(tr.Names.TryGetValue(pgName, out var nm) || Program.SchemaNames.TryGetValue(pgName, out nm) ? nm : pgName == "?column?" || !tr.Star ? "" : pgName);
        }
        foreach (var row in rows)
        {
            B(0xD1);
            for (int i = 0; i < n; i++) Value(kinds[i], size[i], prec[i], scale[i], row[i]);
        }
    }

    void Value(T kind, int size, byte prec, byte scale, object v)
    {
        bool nul = v is DBNull;
        switch (kind)
        {
            case T.Int:
                if (nul) { B(0); break; }
                B(size); if (size == 8) I64(Convert.ToInt64(v)); else I32(Convert.ToInt32(v));
                break;
            case T.Numeric:
                if (nul) { B(0); break; }
                var d = SqlDecimal.ConvertToPrecScale(new SqlDecimal((decimal)v), prec, scale);
                B(17); B(d.IsPositive ? 1 : 0); foreach (int x in d.Data) I32(x);
                break;
            case T.Float: if (nul) B(0); else { B(8); Raw(BitConverter.GetBytes(Convert.ToDouble(v))); } break;
            case T.Bit: if (nul) B(0); else { B(1); B((bool)v ? 1 : 0); } break;
            case T.DateTime:
                if (nul) { B(0); break; }
                var dt = (DateTime)v;
                int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                if (ticks >= 300L * 86400) { days++; ticks = 0; }
                B(8); I32(days); I32((int)ticks);
                break;
            default:
                byte[] b = nul ? null : v as byte[] ?? Encoding.Unicode.GetBytes(v is DateTime t ? t.ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                if (size >= 0) { if (b == null) U16(0xFFFF); else { U16(b.Length); Raw(b); } }
                else if (b == null) I64(-1);
                else { I64(b.Length); if (b.Length > 0) { I32(b.Length); Raw(b); } I32(0); }
                break;
        }
    }
}
