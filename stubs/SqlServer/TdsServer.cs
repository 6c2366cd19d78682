// Stand-in for Microsoft SQL Server: a TDS 7.4 listener on 127.0.0.1 whose SQL runs in an in-memory SQLite
// database (Microsoft.Data.Sqlite). It answers pre-login (no encryption), login, SQL batches and sp_executesql
// calls, whose @ parameters it binds by name. Rows go back typed from the declared column types; a failing
// statement goes back as an error. T-SQL's "select top n" becomes SQLite's LIMIT n.
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStub
{
    public sealed class TdsServer : IDisposable
    {
        // SQL_Latin1_General_CP1_CI_AS. SqlClient copies the login's collation into every string parameter.
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly string[] DateFormats = { "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss" };
        const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, DateTimeN = 0x6F, NVarChar = 0xE7, NText = 0x63;

        readonly TcpListener listener;
        readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        readonly object dbLock = new object();

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>Loads the scripts in order into a new in-memory database; port 0 takes a free port.</summary>
        public TdsServer(int port, IEnumerable<string> scripts)
        {
            db.Open();
            foreach (string script in scripts)
            {
                using SqliteCommand cmd = db.CreateCommand();
                cmd.CommandText = File.ReadAllText(script);
                cmd.ExecuteNonQuery();
            }
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            _ = AcceptLoop();
        }

        public void Dispose()
        {
            listener.Stop();
            db.Dispose();
        }

        async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (ReadMessage(stream, out byte type, out byte[] body))
                    {
                        // Any other message type gets no reply here; SQL Server answers an
                        // attention message, for instance, with a DONE token.
                        byte[] reply = type switch
                        {
                            0x12 => PreLogin(),
                            0x10 => Login(),
                            0x01 => Execute(Encoding.Unicode.GetString(body.AsSpan(HeadersLength(body))), null),
                            0x03 => Rpc(body),
                            _ => null
                        };
                        if (reply != null) Send(stream, reply);
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>Reads one message: packets up to the one whose status has the end-of-message bit.</summary>
        static bool ReadMessage(Stream s, out byte type, out byte[] body)
        {
            var message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            body = null;
            do
            {
                if (s.ReadAtLeast(header, 8, false) < 8) return false;
                byte[] data = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
                if (s.ReadAtLeast(data, data.Length, false) < data.Length) return false;
                message.Write(data);
            } while ((header[1] & 0x01) == 0);
            type = header[0];
            body = message.ToArray();
            return true;
        }

        static void Send(Stream s, byte[] message)
        {
            const int room = 4096 - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int n = Math.Min(room, message.Length - offset);
                byte[] packet = new byte[n + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + n == message.Length ? 0x01 : 0x00);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)(n + 8));
                packet[6] = packetId++;
                Array.Copy(message, offset, packet, 8, n);
                s.Write(packet);
                offset += n;
            } while (offset < message.Length);
            s.Flush();
        }

        static int HeadersLength(byte[] body) => BinaryPrimitives.ReadInt32LittleEndian(body);

        static byte[] PreLogin()
        {
            byte[][] options =
            {
                new byte[] { 16, 0, 0x10, 0x00, 0, 0 }, // VERSION
                new byte[] { 0x02 },                    // ENCRYPTION: not supported, so no TLS at all
                new byte[] { 0x00 },                    // INSTOPT
                new byte[0],                            // THREADID
                new byte[] { 0x00 },                    // MARS: off
            };
            var w = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            w.WriteByte(0xFF);
            foreach (byte[] option in options) w.Write(option);
            return w.ToArray();
        }

        /// <summary>
        /// Every login is accepted without its body being read, so any user, password or database
        /// in the connection string works here, whereas SQL Server checks them.
        /// </summary>
        static byte[] Login()
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            // ENVCHANGE type 7: the SQL collation.
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + Collation.Length));
            w.Write((byte)7);
            w.Write((byte)Collation.Length);
            w.Write(Collation);
            w.Write((byte)0);
            // LOGINACK: T-SQL interface, TDS 7.4.
            byte[] name = Encoding.Unicode.GetBytes("SQL Server stand-in");
            w.Write((byte)0xAD);
            w.Write((ushort)(10 + name.Length));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write((byte)(name.Length / 2));
            w.Write(name);
            w.Write(new byte[] { 16, 0, 0x10, 0x00 });
            Done(w, 0xFD, 0, 0);
            return stream.ToArray();
        }

        /// <summary>sp_executesql (proc id 10): the statement, the declarations, then each @ parameter.</summary>
        byte[] Rpc(byte[] body)
        {
            // Every RPC is read by position as sp_executesql, whatever procedure it names: the
            // first value is taken as the SQL, the second, the declarations, is skipped, and the
            // rest are bound by name.
            int pos = HeadersLength(body);
            ushort nameLength = BinaryPrimitives.ReadUInt16LittleEndian(body.AsSpan(pos));
            pos += nameLength == 0xFFFF ? 4 : 2 + nameLength * 2;
            pos += 2; // option flags
            string sql = null;
            var parameters = new List<KeyValuePair<string, string>>();
            for (int index = 0; pos < body.Length; index++)
            {
                string name = Encoding.Unicode.GetString(body, pos + 1, body[pos] * 2);
                pos += 1 + body[pos] * 2 + 1; // name, status flags
                string value = ReadString(body, ref pos);
                if (index == 0) sql = value;
                else if (index > 1) parameters.Add(new KeyValuePair<string, string>(name, value));
            }
            return Execute(sql, parameters);
        }

        /// <summary>Reads an NVARCHAR (plain or PLP) or NTEXT parameter value; null stays null.</summary>
        static string ReadString(byte[] body, ref int pos)
        {
            byte type = body[pos++];
            int length;
            if (type == NVarChar)
            {
                ushort max = BinaryPrimitives.ReadUInt16LittleEndian(body.AsSpan(pos));
                pos += 2 + 5;
                if (max == 0xFFFF)
                {
                    ulong total = BinaryPrimitives.ReadUInt64LittleEndian(body.AsSpan(pos));
                    pos += 8;
                    if (total == ulong.MaxValue) return null;
                    var text = new MemoryStream();
                    while ((length = BinaryPrimitives.ReadInt32LittleEndian(body.AsSpan(pos))) != 0)
                    {
                        text.Write(body, pos + 4, length);
                        pos += 4 + length;
                    }
                    pos += 4;
                    return Encoding.Unicode.GetString(text.ToArray());
                }
                length = BinaryPrimitives.ReadUInt16LittleEndian(body.AsSpan(pos));
                pos += 2;
                if (length == 0xFFFF) return null;
            }
            else if (type == NText)
            {
                pos += 4 + 5;
                length = BinaryPrimitives.ReadInt32LittleEndian(body.AsSpan(pos));
                pos += 4;
                if (length == -1) return null;
            }
            else
            {
                // Only string parameters are read; SQL Server accepts parameters of every type.
                throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
            }
            pos += length;
            return Encoding.Unicode.GetString(body, pos - length, length);
        }

        /// <summary>Runs the SQL and answers with its result sets, or with an error when it fails.</summary>
        byte[] Execute(string sql, List<KeyValuePair<string, string>> parameters)
        {
            bool rpc = parameters != null;
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            try
            {
                int affected = 0;
                lock (dbLock)
                {
                    using SqliteCommand cmd = db.CreateCommand();
                    // Only a top that opens the batch is rewritten; a top inside a subquery or in
                    // a later statement goes to SQLite unchanged, whereas SQL Server accepts it.
                    Match top = Regex.Match(sql, @"^\s*select\s+top\s+(\d+)\s*", RegexOptions.IgnoreCase);
                    cmd.CommandText = top.Success ? "select " + sql.Substring(top.Length) + " limit " + top.Groups[1].Value : sql;
                    foreach (var p in parameters ?? new List<KeyValuePair<string, string>>())
                    {
                        cmd.Parameters.AddWithValue(p.Key, (object)p.Value ?? DBNull.Value);
                    }
                    using SqliteDataReader reader = cmd.ExecuteReader();
                    do
                    {
                        if (reader.FieldCount > 0)
                        {
                            WriteResult(w, reader);
                            Done(w, rpc ? (byte)0xFF : (byte)0xFD, 0x11, 0); // more, count
                        }
                    } while (reader.NextResult());
                    affected = Math.Max(reader.RecordsAffected, 0);
                }
                if (rpc)
                {
                    w.Write((byte)0x79);
                    w.Write(0);
                    Done(w, 0xFE, 0, 0);
                }
                else
                {
                    Done(w, 0xFD, 0x10, affected);
                }
            }
            catch (Exception ex) when (ex is SqliteException || ex is FormatException || ex is InvalidCastException)
            {
                stream.SetLength(0);
                byte[] message = Encoding.Unicode.GetBytes(ex.Message);
                byte[] server = Encoding.Unicode.GetBytes("stub");
                w.Write((byte)0xAA);
                w.Write((ushort)(4 + 1 + 1 + 2 + message.Length + 1 + server.Length + 1 + 4));
                w.Write(50000);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)(message.Length / 2));
                w.Write(message);
                w.Write((byte)(server.Length / 2));
                w.Write(server);
                w.Write((byte)0);
                w.Write(1);
                Done(w, rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0);
            }
            w.Flush();
            return stream.ToArray();
        }

        static void Done(BinaryWriter w, byte token, ushort status, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0xC1);
            w.Write(count);
        }

        /// <summary>
        /// COLMETADATA and one ROW per row. A column takes its type from its declared type (int, bit, float,
        /// datetime, character); a computed column, which has none, from the values it holds.
        /// </summary>
        static void WriteResult(BinaryWriter w, SqliteDataReader reader)
        {
            var rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            byte[] types = new byte[reader.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                string declared = reader.GetDataTypeName(i).ToLowerInvariant();
                bool anyText = rows.Any(r => r[i] is string);
                bool anyReal = rows.Any(r => r[i] is double);
                bool anyInteger = rows.Any(r => r[i] is long);
                // The type comes from a few words in the declared type and from the values that
                // were read. A decimal or money column holding only whole numbers therefore comes
                // back as int, and any other numeric column as float, where SQL Server would send
                // decimal or money.
                if (declared.Contains("date") || declared.Contains("time")) types[i] = DateTimeN;
                else if (declared.Contains("bit")) types[i] = BitN;
                else if (anyText || (!anyReal && !anyInteger && declared.Contains("char"))) types[i] = NVarChar;
                else if (anyReal || (!anyInteger && !declared.Contains("int"))) types[i] = FltN;
                else types[i] = IntN;
                w.Write(0);              // user type
                w.Write((ushort)0x0001); // nullable
                w.Write(types[i]);
                if (types[i] == NVarChar)
                {
                    w.Write((ushort)8000);
                    w.Write(Collation);
                }
                else
                {
                    w.Write((byte)(types[i] == IntN ? 4 : types[i] == BitN ? 1 : 8));
                }
                string name = reader.GetName(i);
                w.Write((byte)name.Length);
                w.Write(Encoding.Unicode.GetBytes(name));
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < types.Length; i++)
                {
                    WriteValue(w, types[i], row[i]);
                }
            }
        }

        static void WriteValue(BinaryWriter w, byte type, object value)
        {
            if (value is DBNull)
            {
                if (type == NVarChar) w.Write((ushort)0xFFFF);
                else w.Write((byte)0);
                return;
            }
            switch (type)
            {
                case IntN:
                    w.Write((byte)4);
                    w.Write(Convert.ToInt32(value, CultureInfo.InvariantCulture));
                    break;
                case BitN:
                    w.Write((byte)1);
                    w.Write((byte)(Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0 ? 1 : 0));
                    break;
                case FltN:
                    w.Write((byte)8);
                    w.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                case DateTimeN:
                    // A date or time column must hold text in one of the DateFormats; any other
                    // value makes the whole query fail, whereas SQL Server stores the date value
                    // itself.
                    DateTime dt = DateTime.ParseExact(Convert.ToString(value, CultureInfo.InvariantCulture), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
                    w.Write((byte)8);
                    w.Write((dt.Date - new DateTime(1900, 1, 1)).Days);
                    w.Write((uint)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                default:
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    w.Write((ushort)text.Length);
                    w.Write(text);
                    break;
            }
        }
    }
}
