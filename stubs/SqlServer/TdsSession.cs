// Stand-in for SQL Server (TDS over loopback, SQLite behind): the TDS 7.4 side of one client connection, as much as System.Data.SqlClient uses.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServer
{
    sealed class TdsSession
    {
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
        const int PacketSize = 4096;

        readonly TcpClient client;
        readonly Stream net;
        readonly string dataDir;
        SqliteExecutor db;
        long transactionId;

        public TdsSession(TcpClient client, string dataDir)
        {
            this.client = client;
            this.dataDir = dataDir;
            net = client.GetStream();
        }

        public void Run()
        {
            try
            {
                while (ReadMessage(out byte type, out byte[] message))
                {
                    var w = new TokenWriter();
                    try { Handle(type, message, w); }
                    catch (Exception e)
                    {
                        Log(e.Message);
                        w.Error(e.Message);
                        w.Done(0x02, 0, 0);
                    }
                    Send(w.ToArray());
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            finally
            {
                db?.Dispose();
                client.Close();
            }
        }

        void Handle(byte type, byte[] message, TokenWriter w)
        {
            var r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            switch (type)
            {
                case 0x12:   // PRELOGIN: version 11.0, encryption not supported, no MARS
                    w.Raw(new byte[] { 0x00, 0, 16, 0, 6, 0x01, 0, 22, 0, 1, 0x04, 0, 23, 0, 1, 0xFF, 11, 0, 0x0C, 0x38, 0, 0, 0x02, 0x00 });
                    break;
                // Unlike SQL Server, which checks the login and rejects a wrong user or password,
                // this stub accepts any credentials. The only check on the requested database name
                // is that it can serve as a file name.
                case 0x10:   // LOGIN7: user and password are accepted as given; the database is a SQLite file
                    string name = Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, 68), 2 * BitConverter.ToUInt16(message, 70));
                    if (name == "")
                        name = "master";
                    if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                        throw new InvalidOperationException("Cannot open database \"" + name + "\"");
                    db = new SqliteExecutor(Path.Combine(dataDir, name + ".db"));
                    w.EnvChange(1, name, "master");
                    w.EnvChange(7, Collation, new byte[0]);
                    // The packet size is fixed at 4096, whatever the client asked for in LOGIN7.
                    // SQL Server grants the client's requested size within its allowed range.
                    w.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
                    w.LoginAck();
                    w.Done(0, 0, 0);
                    break;
                case 0x01:   // SQL_BATCH
                    SkipAllHeaders(r);
                    RunSql(w, Encoding.Unicode.GetString(r.ReadBytes(message.Length)), new List<KeyValuePair<string, object>>());
                    break;
                case 0x03:   // RPC: sp_executesql @stmt, @params, @name = value ...
                    SkipAllHeaders(r);
                    ushort proc = r.ReadUInt16();
                    if (proc != 0xFFFF || r.ReadUInt16() != 10)
                        throw new NotSupportedException("The SQL Server stand-in runs only sp_executesql");
                    r.ReadUInt16();   // option flags
                    var values = new List<KeyValuePair<string, object>>();
                    while (r.BaseStream.Position < message.Length)
                    {
                        string pname = new string(r.ReadChars(r.ReadByte()));
                        r.ReadByte();   // status flags
                        values.Add(new KeyValuePair<string, object>(pname, ReadValue(r)));
                    }
                    RunSql(w, (string)values[0].Value, values.GetRange(Math.Min(2, values.Count), values.Count - Math.Min(2, values.Count)));
                    break;
                case 0x0E:   // TM request: begin 5, commit 7, rollback 8
                    SkipAllHeaders(r);
                    byte[] id = BitConverter.GetBytes(transactionId);
                    switch (r.ReadUInt16())
                    {
                        case 5:
                            db.Begin();
                            id = BitConverter.GetBytes(++transactionId);
                            w.EnvChange(8, id, new byte[0]);
                            break;
                        case 7:
                            db.Commit();
                            w.EnvChange(9, new byte[0], id);
                            break;
                        case 8:
                            db.Rollback();
                            w.EnvChange(10, new byte[0], id);
                            break;
                        default:
                            throw new NotSupportedException("The SQL Server stand-in has no such transaction request");
                    }
                    w.Done(0, 0, 0);
                    break;
                case 0x06:   // ATTENTION: every request has already been answered in full
                    w.Done(0x20, 0, 0);
                    break;
                default:
                    throw new NotSupportedException("TDS message type " + type + " is not handled by the SQL Server stand-in");
            }
        }

        /// <summary>Runs a batch: each statement's result set and/or count, then an ERROR token if a statement failed.</summary>
        void RunSql(TokenWriter w, string sql, List<KeyValuePair<string, object>> parameters)
        {
            var results = new List<StatementResult>();
            string error = null;
            try { db.Execute(sql, parameters, results); }
            catch (Exception e)
            {
                error = e.Message.Replace("\r", "").Replace("\n", ": ");
                Log(error + "\n  in: " + sql.Trim());
            }
            for (int i = 0; i < results.Count; i++)
            {
                StatementResult s = results[i];
                if (s.Columns != null)
                {
                    w.ColMetadata(s.Columns);
                    foreach (object[] row in s.Rows)
                        w.Row(s.Columns, row);
                }
                bool more = i < results.Count - 1 || error != null;
                w.Done((ushort)((more ? 0x01 : 0) | (s.Count >= 0 ? 0x10 : 0)), s.CurCmd, Math.Max(0, s.Count));
            }
            if (error != null)
            {
                w.Error(error);
                w.Done(0x02, 0, 0);
            }
            else if (results.Count == 0)
                w.Done(0, 0, 0);
        }

        static void Log(string message)
        {
            try { Console.Error.WriteLine("SQL Server stand-in: " + message); }
            catch (IOException) { }
        }

        static void SkipAllHeaders(BinaryReader r) => r.BaseStream.Position = r.ReadUInt32();

        /// <summary>A parameter value: TYPE_INFO then the value, for the types SqlClient sends for string, int, long, double, decimal, bool, DateTime and DBNull.</summary>
        static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0x26:   // INTN
                    r.ReadByte();
                    switch (r.ReadByte())
                    {
                        case 0: return null;
                        case 1: return (int)r.ReadByte();
                        case 2: return (int)r.ReadInt16();
                        case 4: return r.ReadInt32();
                        default: return r.ReadInt64();
                    }
                case 0x68:   // BITN
                    r.ReadByte();
                    return r.ReadByte() == 0 ? null : (object)(r.ReadByte() != 0);
                case 0x6D:   // FLTN
                    r.ReadByte();
                    switch (r.ReadByte())
                    {
                        case 0: return null;
                        case 4: return (double)r.ReadSingle();
                        default: return r.ReadDouble();
                    }
                case 0x6A:   // DECIMALN
                case 0x6C:   // NUMERICN
                {
                    r.ReadBytes(2);
                    byte scale = r.ReadByte(), length = r.ReadByte();
                    if (length == 0)
                        return null;
                    bool negative = r.ReadByte() == 0;
                    var mantissa = new byte[16];
                    r.Read(mantissa, 0, length - 1);
                    return new decimal(BitConverter.ToInt32(mantissa, 0), BitConverter.ToInt32(mantissa, 4), BitConverter.ToInt32(mantissa, 8), negative, scale);
                }
                case 0x6F:   // DATETIMN
                    r.ReadByte();
                    switch (r.ReadByte())
                    {
                        case 0: return null;
                        case 4: return new DateTime(1900, 1, 1).AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16());
                        default: return new SqlDateTime(r.ReadInt32(), r.ReadInt32()).Value;
                    }
                case 0xE7:   // NVARCHAR, PLP when over 4000 characters
                case 0xEF:   // NCHAR
                {
                    ushort max = r.ReadUInt16();
                    r.ReadBytes(5);   // collation
                    byte[] bytes = max == 0xFFFF ? ReadPlp(r) : ReadShortLen(r);
                    return bytes == null ? null : Encoding.Unicode.GetString(bytes);
                }
                case 0x63:   // NTEXT (a statement over 4000 characters)
                {
                    r.ReadInt32();
                    r.ReadBytes(5);
                    int length = r.ReadInt32();
                    return length < 0 ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
                }
                default:
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not handled by the SQL Server stand-in");
            }
        }

        static byte[] ReadShortLen(BinaryReader r)
        {
            ushort length = r.ReadUInt16();
            return length == 0xFFFF ? null : r.ReadBytes(length);
        }

        static byte[] ReadPlp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue)
                return null;
            var data = new MemoryStream();
            for (uint chunk; (chunk = r.ReadUInt32()) != 0; )
                data.Write(r.ReadBytes((int)chunk), 0, (int)chunk);
            return data.ToArray();
        }

        /// <summary>Reads one message (all its packets); false when the client has gone.</summary>
        bool ReadMessage(out byte type, out byte[] message)
        {
            var body = new MemoryStream();
            type = 0;
            message = null;
            while (true)
            {
                byte[] header = ReadExact(8);
                if (header == null)
                    return false;
                type = header[0];
                byte[] payload = ReadExact(((header[2] << 8) | header[3]) - 8);
                if (payload == null)
                    return false;
                body.Write(payload, 0, payload.Length);
                if ((header[1] & 0x01) != 0)
                    break;
            }
            message = body.ToArray();
            return true;
        }

        byte[] ReadExact(int count)
        {
            var buffer = new byte[count];
            for (int done = 0, n; done < count; done += n)
                if ((n = net.Read(buffer, done, count - done)) == 0)
                    return null;
            return buffer;
        }

        /// <summary>Sends a reply (type 4) in packets of at most PacketSize bytes.</summary>
        void Send(byte[] payload)
        {
            byte packetId = 1;
            int offset = 0;
            do
            {
                int length = Math.Min(PacketSize - 8, payload.Length - offset);
                bool last = offset + length == payload.Length;
                var packet = new byte[8 + length];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(payload, offset, packet, 8, length);
                net.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < payload.Length);
        }
    }

    /// <summary>Writes the TDS tokens of a reply.</summary>
    sealed class TokenWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;

        public TokenWriter() { w = new BinaryWriter(ms); }

        public byte[] ToArray() => ms.ToArray();

        public void Raw(byte[] bytes) => w.Write(bytes);

        public void Done(ushort status, ushort curCmd, long count)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write(curCmd);
            w.Write(count);
        }

        public void Error(string message)
        {
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * "SqlServer".Length + 1 + 4));
            // Every failure is sent as error number 50000, state 1, severity 16 with the message
            // text. SQL Server sends each error's own number and severity, so code that branches
            // on SqlException.Number only ever sees 50000 from this stub.
            w.Write(50000);
            w.Write((byte)1);    // state
            w.Write((byte)16);   // class
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            BVarChar("SqlServer");
            BVarChar("");
            w.Write(1);          // line
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
            w.Write(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write((byte)newValue.Length);
            w.Write(newValue);
            w.Write((byte)oldValue.Length);
            w.Write(oldValue);
        }

        public void LoginAck()
        {
            const string name = "SqlServer stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + 2 * name.Length + 4));
            w.Write((byte)1);                                     // interface: SQL
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });       // TDS 7.4
            BVarChar(name);
            w.Write(new byte[] { 11, 0, 0x0C, 0x38 });           // version 11.0.3128
        }

        public void ColMetadata(Column[] columns)
        {
            w.Write((byte)0x81);
            w.Write((ushort)columns.Length);
            foreach (Column c in columns)
            {
                w.Write(0u);              // user type
                // Every column is flagged nullable, unlike SQL Server, which reports each column's
                // actual nullability in COLMETADATA.
                w.Write((ushort)0x0009);  // nullable, updatability unknown
                switch (c.Kind)
                {
                    case 'i': w.Write(new byte[] { 0x26, 4 }); break;
                    case 'l': w.Write(new byte[] { 0x26, 8 }); break;
                    case 'f': w.Write(new byte[] { 0x6D, 8 }); break;
                    case 'b': w.Write(new byte[] { 0x68, 1 }); break;
                    case 't': w.Write(new byte[] { 0x6F, 8 }); break;
                    case 'd': w.Write(new byte[] { 0x6A, 17, c.Precision, c.Scale }); break;
                    // Every text column goes out as nvarchar(max), sent in PLP form. SQL Server
                    // would describe a varchar(20) or nchar(10) column with its own type and
                    // length.
                    default: w.Write(new byte[] { 0xE7, 0xFF, 0xFF }); w.Write(TdsSession.Collation); break;   // nvarchar(max)
                }
                BVarChar(c.Name);
            }
        }

        public void Row(Column[] columns, object[] values)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < columns.Length; i++)
            {
                object v = values[i];
                if (columns[i].Kind == 's')
                {
                    if (v == null)
                        w.Write(ulong.MaxValue);   // PLP null
                    else
                    {
                        byte[] bytes = Encoding.Unicode.GetBytes((string)v);
                        w.Write((ulong)bytes.Length);
                        if (bytes.Length > 0)
                        {
                            w.Write((uint)bytes.Length);
                            w.Write(bytes);
                        }
                        w.Write(0u);
                    }
                    continue;
                }
                if (v == null)
                {
                    w.Write((byte)0);
                    continue;
                }
                switch (columns[i].Kind)
                {
                    case 'i': w.Write((byte)4); w.Write((int)v); break;
                    case 'l': w.Write((byte)8); w.Write((long)v); break;
                    case 'f': w.Write((byte)8); w.Write((double)v); break;
                    case 'b': w.Write((byte)1); w.Write((bool)v ? (byte)1 : (byte)0); break;
                    case 't':
                        var t = new SqlDateTime((DateTime)v);
                        w.Write((byte)8);
                        w.Write(t.DayTicks);
                        w.Write(t.TimeTicks);
                        break;
                    case 'd':
                        decimal mantissa = decimal.Truncate((decimal)v * Pow10(columns[i].Scale));
                        int[] bits = decimal.GetBits(mantissa);
                        w.Write((byte)17);
                        w.Write((byte)(mantissa < 0 ? 0 : 1));
                        w.Write(bits[0]);
                        w.Write(bits[1]);
                        w.Write(bits[2]);
                        w.Write(0);
                        break;
                }
            }
        }

        static decimal Pow10(int n)
        {
            decimal p = 1;
            while (n-- > 0) p *= 10;
            return p;
        }

        void BVarChar(string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }
    }
}
