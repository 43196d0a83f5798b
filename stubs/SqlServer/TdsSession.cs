// Stand-in for SQL Server: one client connection speaking TDS 7.4 (MS-TDS) without encryption:
// PRELOGIN, LOGIN7 (any credentials), SQL batches, RPC sp_executesql with typed parameters,
// transaction manager requests and attention.
using System;
using System.Collections.Generic;
using System.Data.Sqlite.StandIn;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Reflection;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public sealed class TdsSession
    {
        const string ServerName = "SQLSTANDIN";
        readonly TcpClient client;
        readonly Stream net;
        int packetSize = 4096;
        byte packetId;
        Session session;

        public TdsSession(TcpClient client)
        {
            this.client = client;
            client.NoDelay = true;
            net = client.GetStream();
        }

        sealed class Message { public int Type, Status; public byte[] Body; }

        readonly object gate = new object();
        readonly Queue<Message> inbox = new Queue<Message>();
        bool busy, cancelled;

        public void Run()
        {
            new Thread(ReadLoop) { IsBackground = true }.Start();
            try
            {
                while (true)
                {
                    Message m;
                    lock (gate)
                    {
                        while (inbox.Count == 0) Monitor.Wait(gate);
                        m = inbox.Dequeue();
                        busy = m != null;
                    }
                    if (m == null) break;
                    switch (m.Type)
                    {
                        case 0x12: Prelogin(); break;
                        case 0x10: Login(m.Body); break;
                        case 0x01: Batch(m.Body, m.Status); break;
                        case 0x03: Rpc(m.Body, m.Status); break;
                        case 0x0E: TransactionManager(m.Body, m.Status); break;
                        case 0x06: Respond(new TdsWriter()); break;
                        // Message types without a case, such as bulk load (0x07), get error 40000
                        // here, whereas SQL Server accepts bulk load requests.
                        default:
                            Failed(new SqlError(40000, "TDS message type " + m.Type + " is not supported by the SQL Server stand-in."), 0xFD);
                            break;
                    }
                    lock (gate) { busy = false; cancelled = false; }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e) { Console.Error.WriteLine("connection error: " + e); }
            finally
            {
                if (session != null) session.Dispose();
                client.Close();
            }
        }

        /// <summary>Reads the client's messages as they come; an attention during a request interrupts SQLite.</summary>
        void ReadLoop()
        {
            try
            {
                while (true)
                {
                    int type, status;
                    byte[] body = Receive(out type, out status);
                    if (body == null) break;
                    lock (gate)
                    {
                        if (type == 0x06 && busy)
                        {
                            cancelled = true;
                            if (session != null) Interrupt(session.Conn);
                            continue;
                        }
                        inbox.Enqueue(new Message { Type = type, Status = status, Body = body });
                        Monitor.PulseAll(gate);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (gate)
            {
                inbox.Enqueue(null);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>sqlite3_interrupt on the connection (Mono.Data.Sqlite keeps it internal).</summary>
        static void Interrupt(Mono.Data.Sqlite.SqliteConnection c)
        {
            try
            {
                object sql = typeof(Mono.Data.Sqlite.SqliteConnection).GetField("_sql", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c);
                if (sql != null) sql.GetType().GetMethod("Cancel", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(sql, null);
            }
            catch (Exception e) { Console.Error.WriteLine("interrupt failed: " + e.Message); }
        }

        /// <summary>Sends the response of a request, or only the attention acknowledgement when the client
        /// cancelled it meanwhile.</summary>
        void Respond(TdsWriter w)
        {
            bool attention;
            lock (gate)
            {
                attention = cancelled || w.Length == 0;
                cancelled = false;
                busy = false;
            }
            if (attention)
            {
                w = new TdsWriter();
                w.Done(0xFD, TdsWriter.DoneAttn, 0, 0);
            }
            Send(w);
        }

        /// <summary>One message (its packets joined), or null when the client has gone.</summary>
        byte[] Receive(out int type, out int status)
        {
            type = 0;
            status = 0;
            var payload = new MemoryStream();
            var header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!ReadFully(header, 8)) return null;
                int length = (header[2] << 8) | header[3];
                if (first) { type = header[0]; status = header[1]; first = false; }
                var body = new byte[Math.Max(0, length - 8)];
                if (!ReadFully(body, body.Length)) return null;
                payload.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return payload.ToArray();
            }
        }

        bool ReadFully(byte[] b, int n)
        {
            int got = 0;
            while (got < n)
            {
                int r = net.Read(b, got, n - got);
                if (r <= 0) return false;
                got += r;
            }
            return true;
        }

        void Send(TdsWriter w) { Send(w.ToArray()); }

        void Send(byte[] data)
        {
            int max = packetSize - 8, pos = 0;
            do
            {
                int len = Math.Min(max, data.Length - pos);
                bool last = pos + len >= data.Length;
                var packet = new byte[len + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((len + 8) >> 8);
                packet[3] = (byte)((len + 8) & 0xFF);
                packet[4] = 0x00;
                // Every packet carries this same fixed SPID, whereas SQL Server puts the session
                // id of the connection in these two header bytes.
                packet[5] = 0x35;
                packet[6] = ++packetId;
                packet[7] = 0;
                Array.Copy(data, pos, packet, 8, len);
                net.Write(packet, 0, packet.Length);
                pos += len;
            }
            while (pos < data.Length);
            net.Flush();
        }

        /// <summary>PRELOGIN answer: version 13.0.4000, encryption not supported, no instance, no MARS.</summary>
        void Prelogin()
        {
            var options = new List<KeyValuePair<byte, byte[]>>
            {
                new KeyValuePair<byte, byte[]>(0x00, new byte[] { 13, 0, 0x0F, 0xA0, 0, 0 }),
                new KeyValuePair<byte, byte[]>(0x01, new byte[] { 0x02 }),
                new KeyValuePair<byte, byte[]>(0x02, new byte[] { 0x00 }),
                new KeyValuePair<byte, byte[]>(0x04, new byte[] { 0x00 }),
            };
            var head = new MemoryStream();
            var data = new MemoryStream();
            int offset = options.Count * 5 + 1;
            foreach (var o in options)
            {
                head.WriteByte(o.Key);
                head.WriteByte((byte)((offset + data.Length) >> 8));
                head.WriteByte((byte)((offset + data.Length) & 0xFF));
                head.WriteByte(0);
                head.WriteByte((byte)o.Value.Length);
                data.Write(o.Value, 0, o.Value.Length);
            }
            head.WriteByte(0xFF);
            data.WriteTo(head);
            Send(head.ToArray());
        }

        static string LoginString(byte[] msg, int at)
        {
            int offset = BitConverter.ToUInt16(msg, at), chars = BitConverter.ToUInt16(msg, at + 2);
            if (chars == 0 || offset + chars * 2 > msg.Length) return "";
            return Encoding.Unicode.GetString(msg, offset, chars * 2);
        }

        /// <summary>LOGIN7: any user and password; the database names the SQLite file.</summary>
        void Login(byte[] msg)
        {
            int requested = BitConverter.ToInt32(msg, 8);
            string database = LoginString(msg, 68);
            // An empty database name opens master here, whereas SQL Server opens the default
            // database of the login.
            if (database.Length == 0) database = "master";
            var w = new TdsWriter();
            try
            {
                session = new Session(database, Catalog.Open(database));
            }
            catch (Exception e)
            {
                SqlError err = SqlError.From(e);
                Console.Error.WriteLine("login to " + database + " failed: " + err.Message);
                w.Error(err.Number, 14, err.Message, ServerName);
                w.Done(0xFD, TdsWriter.DoneError, 0, 0);
                Respond(w);
                return;
            }
            int size = requested >= 512 && requested <= 32767 ? requested : 4096;
            w.EnvChange(1, database, "master");
            // The collation sent is always this fixed one, whatever the database, whereas SQL
            // Server reports the collation of the database.
            w.EnvChangeBytes(7, TdsWriter.Collation, new byte[0]);
            w.EnvChange(4, size.ToString(CultureInfo.InvariantCulture), packetSize.ToString(CultureInfo.InvariantCulture));
            w.LoginAck("SQL Server stand-in", 13, 0, 4000);
            w.Done(0xFD, TdsWriter.DoneFinal, 0, 0);
            Respond(w);
            packetSize = size;
        }

        static int SkipHeaders(byte[] msg)
        {
            return msg.Length >= 4 ? BitConverter.ToInt32(msg, 0) : 0;
        }

        bool Ready(int status, int doneToken)
        {
            if (session == null)
            {
                Failed(new SqlError(18456, "Login required."), doneToken);
                return false;
            }
            if ((status & 0x08) != 0) session.Reset();
            return true;
        }

        void Batch(byte[] msg, int status)
        {
            if (!Ready(status, 0xFD)) return;
            int at = SkipHeaders(msg);
            string sql = Encoding.Unicode.GetString(msg, at, msg.Length - at);
            var w = new TdsWriter();
            try
            {
                session.Run(sql, new List<SqlTranslator.Param>(), new Results(w, 0xFD));
                w.FinishDone(0xFD);
                Respond(w);
            }
            catch (Exception e)
            {
                Report(e, sql);
                Failed(w, SqlError.From(e), 0xFD);
            }
        }

        void Rpc(byte[] msg, int status)
        {
            if (!Ready(status, 0xFE)) return;
            var values = new List<SqlTranslator.Param>();
            var w = new TdsWriter();
            string sql = null;
            try
            {
                var r = new Reader(msg, SkipHeaders(msg));
                int nameLen = r.UShort();
                string proc = nameLen == 0xFFFF ? ProcName(r.UShort()) : r.Chars(nameLen);
                r.UShort(); // option flags
                // Reading stops at the first batch separator, so only the first RPC of a batched
                // request runs, whereas SQL Server runs each RPC in the request.
                while (r.Pos < msg.Length && msg[r.Pos] != 0x80 && msg[r.Pos] != 0xFF)
                {
                    string name = r.Chars(r.Byte());
                    int flags = r.Byte(); // status flags: 0x02 asks for the default value, which sp_executesql parameters lack
                    SqlTranslator.Kind kind;
                    object value = r.Value(out kind);
                    if ((flags & 0x02) != 0) throw new SqlError(8178, "The parameterized query expects the parameter '" + name + "', which was not supplied.");
                    values.Add(new SqlTranslator.Param(name.Length > 0 ? name : "@p" + values.Count, value, kind));
                }
                sql = values.Count > 0 ? values[0].Value as string : null;
                // Only sp_executesql is run, and any other procedure name gets error 2812, whereas
                // SQL Server runs any procedure that exists.
                if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && !proc.Equals("sys.sp_executesql", StringComparison.OrdinalIgnoreCase))
                    throw new SqlError(2812, "Could not find stored procedure '" + proc + "'.");
                session.Run(sql ?? "", values.GetRange(Math.Min(2, values.Count), Math.Max(0, values.Count - 2)), new Results(w, 0xFF));
                // Only a return status of 0 is sent, and the by-reference flag of a parameter is
                // ignored, so output parameters never come back as RETURNVALUE tokens as they do
                // from SQL Server.
                w.ReturnStatus(0);
                w.Done(0xFE, TdsWriter.DoneFinal, 0, 0);
                Respond(w);
            }
            catch (Exception e)
            {
                Report(e, sql);
                Failed(w, SqlError.From(e), 0xFE);
            }
        }

        /// <summary>
        /// Only procedure id 10 has a name here, so the other well-known ids, such as those of
        /// sp_prepare or sp_cursoropen, end in error 2812, whereas SQL Server runs them.
        /// </summary>
        static string ProcName(int id) { return id == 10 ? "sp_executesql" : "procedure #" + id; }

        void TransactionManager(byte[] msg, int status)
        {
            if (!Ready(status, 0xFD)) return;
            var r = new Reader(msg, SkipHeaders(msg));
            int request = r.UShort();
            var w = new TdsWriter();
            var res = new Results(w, 0xFD);
            try
            {
                switch (request)
                {
                    case 5: // begin
                        session.Begin(res);
                        break;
                    case 7: // commit
                    case 8: // rollback
                        {
                            string name = r.Pos < msg.Length ? r.Chars(r.Byte()) : "";
                            int flags = r.Pos < msg.Length ? r.Byte() : 0;
                            if (request == 7) session.Commit(res);
                            else if (name.Length > 0 && session.TranId != 0) session.Exec("ROLLBACK TO \"" + name.Replace("\"", "\"\"") + "\"");
                            else session.Rollback(res);
                            if ((flags & 0x01) != 0) session.Begin(res);
                        }
                        break;
                    case 9: // save
                        session.Exec("SAVEPOINT \"" + r.Chars(r.Byte()).Replace("\"", "\"\"") + "\"");
                        break;
                    // Requests other than begin, commit, rollback and save, among them getting the
                    // DTC address and propagating a transaction, give error 40000 here, whereas
                    // SQL Server handles them.
                    default:
                        throw new SqlError(40000, "Distributed transactions are not supported by the SQL Server stand-in.");
                }
                w.Done(0xFD, TdsWriter.DoneFinal, 0, 0);
                Respond(w);
            }
            catch (Exception e)
            {
                Report(e, "transaction request " + request);
                Failed(w, SqlError.From(e), 0xFD);
            }
        }

        void Failed(SqlError e, int doneToken) { Failed(new TdsWriter(), e, doneToken); }

        void Failed(TdsWriter w, SqlError e, int doneToken)
        {
            // Every error is sent with severity 16, whereas SQL Server sends the severity that
            // belongs to each error.
            w.Error(e.Number, 16, e.Message, ServerName);
            w.Done(doneToken, TdsWriter.DoneError, 0, 0);
            Respond(w);
        }

        static void Report(Exception e, string sql)
        {
            string text = (sql ?? "").Trim();
            if (text.Length > 2000) text = text.Substring(0, 2000) + "…";
            Console.Error.WriteLine("error: " + SqlError.From(e).Message + " in: " + text.Replace("\r", " ").Replace("\n", " "));
            if (!(e is SqlError) && !(e is Mono.Data.Sqlite.SqliteException)) Console.Error.WriteLine(e);
        }

        /// <summary>Statement results as TDS tokens.</summary>
        sealed class Results : IResults
        {
            readonly TdsWriter w;
            readonly int doneToken;
            public Results(TdsWriter w, int doneToken) { this.w = w; this.doneToken = doneToken; }

            public void ResultSet(List<Column> columns, List<object[]> rows)
            {
                w.ColMetadata(columns);
                foreach (object[] row in rows) w.Row(columns, row);
            }

            public void Done(bool counted, long rows, ushort curCmd)
            {
                w.Done(doneToken, TdsWriter.DoneMore | (counted ? TdsWriter.DoneCount : 0), curCmd, counted ? rows : 0);
            }

            public void Transaction(int envChange, long id)
            {
                byte[] d = BitConverter.GetBytes(id);
                if (envChange == 8) w.EnvChangeBytes(8, d, new byte[0]);
                else w.EnvChangeBytes(envChange, new byte[0], d);
            }
        }

        /// <summary>Reads RPC parameters: TYPE_INFO and value for each SQL Server type.</summary>
        sealed class Reader
        {
            readonly byte[] b;
            public int Pos;
            public Reader(byte[] b, int pos) { this.b = b; Pos = pos; }

            public int Byte() { return b[Pos++]; }
            public int UShort() { int v = BitConverter.ToUInt16(b, Pos); Pos += 2; return v; }
            public int Int() { int v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
            public long Long() { long v = BitConverter.ToInt64(b, Pos); Pos += 8; return v; }
            public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(b, Pos, r, 0, n); Pos += n; return r; }
            public string Chars(int n) { string s = Encoding.Unicode.GetString(b, Pos, n * 2); Pos += n * 2; return s; }

            static readonly DateTime Base = new DateTime(1900, 1, 1);

            public object Value(out SqlTranslator.Kind kind)
            {
                int type = Byte();
                kind = SqlTranslator.Kind.Other;
                switch (type)
                {
                    case 0x1F: return null; // NULL
                    case 0x30: kind = SqlTranslator.Kind.Int; return Byte();
                    case 0x34: kind = SqlTranslator.Kind.Int; return (int)(short)UShort();
                    case 0x38: kind = SqlTranslator.Kind.Int; return Int();
                    case 0x7F: kind = SqlTranslator.Kind.Int; return Long();
                    case 0x32: kind = SqlTranslator.Kind.Bit; return Byte() != 0;
                    case 0x3B: return (double)BitConverter.ToSingle(Bytes(4), 0);
                    case 0x3E: return BitConverter.ToDouble(Bytes(8), 0);
                    case 0x3C: return (double)Money(Bytes(8));
                    case 0x7A: return Int() / 10000.0;
                    case 0x3D: kind = SqlTranslator.Kind.DateTime; return DateTimeOf(Bytes(8));
                    case 0x3A: kind = SqlTranslator.Kind.DateTime; { int days = UShort(); return Base.AddDays(days).AddMinutes(UShort()); }
                    case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                        {
                            Byte(); // max length
                            int len = Byte();
                            if (type == 0x26 || type == 0x68) kind = type == 0x26 ? SqlTranslator.Kind.Int : SqlTranslator.Kind.Bit;
                            if (type == 0x6F) kind = SqlTranslator.Kind.DateTime;
                            if (len == 0) return null;
                            byte[] d = Bytes(len);
                            switch (type)
                            {
                                case 0x26: return len == 1 ? d[0] : len == 2 ? BitConverter.ToInt16(d, 0) : len == 4 ? BitConverter.ToInt32(d, 0) : (object)BitConverter.ToInt64(d, 0);
                                case 0x68: return d[0] != 0;
                                case 0x6D: return len == 4 ? BitConverter.ToSingle(d, 0) : BitConverter.ToDouble(d, 0);
                                case 0x6E: return len == 4 ? BitConverter.ToInt32(d, 0) / 10000.0 : (double)Money(d);
                                case 0x6F: return len == 4 ? Base.AddDays(BitConverter.ToUInt16(d, 0)).AddMinutes(BitConverter.ToUInt16(d, 2)) : DateTimeOf(d);
                                default: kind = SqlTranslator.Kind.Text; return new Guid(d).ToString();
                            }
                        }
                    case 0x6A: case 0x6C:
                        {
                            Byte(); Byte(); // max length, precision
                            int scale = Byte(), len = Byte();
                            if (len == 0) return null;
                            int sign = Byte();
                            var m = new BigInteger(Bytes(len - 1).Concat0());
                            double v = (double)m / Math.Pow(10, scale);
                            return sign == 0 ? -v : v;
                        }
                    case 0x28:
                        {
                            kind = SqlTranslator.Kind.DateTime;
                            int len = Byte();
                            return len == 0 ? null : (object)Date(Bytes(3));
                        }
                    case 0x29: case 0x2A: case 0x2B:
                        {
                            int scale = Byte(), len = Byte();
                            kind = type == 0x29 ? SqlTranslator.Kind.Other : SqlTranslator.Kind.DateTime;
                            if (len == 0) return null;
                            byte[] d = Bytes(len);
                            int timeLen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                            long units = 0;
                            for (int i = timeLen - 1; i >= 0; i--) units = (units << 8) | d[i];
                            TimeSpan time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale));
                            if (type == 0x29) return time.ToString();
                            DateTime dt = Date(new[] { d[timeLen], d[timeLen + 1], d[timeLen + 2] }).Add(time);
                            if (type == 0x2B) dt = dt.AddMinutes(BitConverter.ToInt16(d, timeLen + 3)); // stored as UTC: local wall time
                            return dt;
                        }
                    case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                        {
                            int max = UShort();
                            bool chars = type == 0xA7 || type == 0xAF || type == 0xE7 || type == 0xEF;
                            bool unicode = type == 0xE7 || type == 0xEF;
                            if (chars) { Bytes(5); kind = SqlTranslator.Kind.Text; }
                            byte[] d;
                            if (max == 0xFFFF) d = Plp();
                            else
                            {
                                int len = UShort();
                                d = len == 0xFFFF ? null : Bytes(len);
                            }
                            if (d == null) return null;
                            if (!chars) return d;
                            return unicode ? Encoding.Unicode.GetString(d) : Ansi.GetString(d);
                        }
                    case 0x22: case 0x23: case 0x63:
                        {
                            Int(); // max length
                            if (type != 0x22) { Bytes(5); kind = SqlTranslator.Kind.Text; }
                            int len = Int();
                            if (len == -1) return null;
                            byte[] d = Bytes(len);
                            return type == 0x22 ? (object)d : type == 0x63 ? Encoding.Unicode.GetString(d) : Ansi.GetString(d);
                        }
                    case 0xF1:
                        {
                            if (Byte() != 0) { Chars(Byte()); Chars(Byte()); Chars(UShort()); }
                            kind = SqlTranslator.Kind.Text;
                            byte[] d = Plp();
                            if (d == null) return null;
                            int skip = d.Length >= 2 && d[0] == 0xFF && d[1] == 0xFE ? 2 : 0;
                            return Encoding.Unicode.GetString(d, skip, d.Length - skip);
                        }
                }
                throw new SqlError(8016, "The incoming RPC parameter type 0x" + type.ToString("X2") + " is not supported by the SQL Server stand-in.");
            }

            byte[] Plp()
            {
                long total = Long();
                if (total == -1) return null;
                var ms = new MemoryStream();
                while (true)
                {
                    int chunk = Int();
                    if (chunk == 0) break;
                    ms.Write(b, Pos, chunk);
                    Pos += chunk;
                }
                return ms.ToArray();
            }

            static decimal Money(byte[] d)
            {
                long v = ((long)BitConverter.ToInt32(d, 0) << 32) | BitConverter.ToUInt32(d, 4);
                return v / 10000m;
            }

            static DateTime DateTimeOf(byte[] d)
            {
                int days = BitConverter.ToInt32(d, 0);
                uint ticks = BitConverter.ToUInt32(d, 4);
                return Base.AddDays(days).AddTicks((long)Math.Round(ticks * (TimeSpan.TicksPerSecond / 300.0)));
            }

            static DateTime Date(byte[] d)
            {
                return new DateTime(1, 1, 1).AddDays(d[0] | (d[1] << 8) | (d[2] << 16));
            }

            static Encoding ansi;
            static Encoding Ansi
            {
                get
                {
                    if (ansi == null)
                    {
                        try { ansi = Encoding.GetEncoding(1252); }
                        catch (Exception) { ansi = Encoding.GetEncoding(28591); }
                    }
                    return ansi;
                }
            }
        }
    }

    static class ByteArrays
    {
        /// <summary>Little-endian magnitude bytes with a zero byte added, so BigInteger reads them as positive.</summary>
        public static byte[] Concat0(this byte[] b)
        {
            var r = new byte[b.Length + 1];
            Array.Copy(b, r, b.Length);
            return r;
        }
    }
}
