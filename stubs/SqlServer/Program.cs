// Stand-in for SQL Server, which can't run here. It listens on this machine (port 1433, or the
// port that SQLSERVER_PORT names), speaks as much of TDS 7.4 as System.Data.SqlClient uses, and hands
// every statement to PostgreSQL through Npgsql, in the database named by the login's catalog.
// PG_CONNECTION names the PostgreSQL server (default: its Unix socket, as the current user).
//
// What it answers: PRELOGIN (no encryption), LOGIN7 (any login is accepted), RPC to sp_executesql
// (the statement as written, its @names bound as parameters) and RPC by procedure name (a CALL with
// the parameters by name). Parameters are NVARCHAR or VARCHAR; result columns go back as NVARCHAR
// text. A PostgreSQL error goes back as an ERROR token.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

// Accepts connections on the loopback address and serves each one on its own background thread,
// where a Session reads TDS messages, turns each RPC into a PostgreSQL statement and writes the
// reply tokens back.
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
int port = int.Parse(Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "1433");
string pg = Environment.GetEnvironmentVariable("PG_CONNECTION") ?? "Host=/var/run/postgresql";
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => new Session(client, pg).Run()) { IsBackground = true }.Start();
}

class Session
{
    const byte Prelogin = 0x12, Login7 = 0x10, Rpc = 0x03, Attention = 0x06, Reply = 0x04;
    // Latin1_General_CI_AS, code page 1252: the client needs a collation to send VARCHAR.
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly string pgBase;
    string pgConnection;
    int packetSize = 4096;

    public Session(TcpClient client, string pgBase)
    {
        this.client = client;
        stream = client.GetStream();
        this.pgBase = pgBase;
    }

    public void Run()
    {
        using (client)
        {
            try
            {
                while (ReadMessage(out byte type) is byte[] message)
                {
                    // A SqlCommand sent as a plain SQL batch, as SqlClient does for text with no
                    // parameters, gets this error here, whereas SQL Server would run it.
                    if (type == Prelogin) Send(PreloginReply());
                    else if (type == Login7) Send(LoginReply(message));
                    else if (type == Rpc) Send(RpcReply(message));
                    else if (type == Attention) Send(Done(0xFD, 0x20, 0));
                    else Send(Concat(Error($"TDS message type {type} is not supported"), Done(0xFD, 0x02, 0)));
                }
            }
            catch (IOException) { }
        }
    }

    // A message is one or more packets, the last marked end of message.
    byte[] ReadMessage(out byte type)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        type = 0;
        do
        {
            if (!ReadFull(header)) return null;
            type = header[0];
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadFull(body)) return null;
            message.Write(body);
        } while ((header[1] & 0x01) == 0);
        return message.ToArray();
    }

    bool ReadFull(byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
            if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
        return true;
    }

    void Send(byte[] data)
    {
        byte packetId = 1;
        for (int offset = 0; ; packetId++)
        {
            int length = Math.Min(packetSize - 8, data.Length - offset);
            bool last = offset + length >= data.Length;
            stream.Write(new byte[] { Reply, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId, 0 });
            stream.Write(data, offset, length);
            offset += length;
            if (last) break;
        }
    }

    static byte[] PreloginReply() =>
        // VERSION at offset 11 (6 bytes), ENCRYPTION at 17 (1 byte: not supported), terminator.
        new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 };

    byte[] LoginReply(byte[] login)
    {
        packetSize = BitConverter.ToInt32(login, 8);
        string database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
        pgConnection = new NpgsqlConnectionStringBuilder(pgBase) { Database = database }.ConnectionString;
        return Concat(
            EnvChange(1, w => { BVarChar(w, database); BVarChar(w, ""); }),
            EnvChange(7, w => { w.Write((byte)Collation.Length); w.Write(Collation); w.Write((byte)0); }),
            Token(0xAD, w =>
            {
                w.Write((byte)1);
                w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarChar(w, "SQL Server stand-in");
                w.Write(new byte[] { 16, 0, 0, 0 });
            }),
            EnvChange(4, w => { BVarChar(w, packetSize.ToString()); BVarChar(w, "4096"); }),
            Done(0xFD, 0, 0));
    }

    byte[] RpcReply(byte[] rpc)
    {
        try
        {
            return Call(rpc);
        }
        catch (Exception e)
        {
            return Concat(Error(e.Message), Done(0xFE, 0x02, 0));
        }
    }

    byte[] Call(byte[] rpc)
    {
        var r = new BinaryReader(new MemoryStream(rpc), Encoding.Unicode);
        r.BaseStream.Position = r.ReadUInt32();
        ushort nameLength = r.ReadUInt16();
        string procedure = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : throw new NotSupportedException("only sp_executesql is called by number")) : new string(r.ReadChars(nameLength));
        r.ReadUInt16();
        var parameters = new List<(string Name, string Value)>();
        while (r.BaseStream.Position < rpc.Length)
        {
            string name = new string(r.ReadChars(r.ReadByte()));
            r.ReadByte();
            parameters.Add((name, ReadValue(r)));
        }

        string sql;
        if (string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            sql = parameters[0].Value;
            parameters.RemoveRange(0, Math.Min(2, parameters.Count));
        }
        else
            sql = $"CALL {procedure}({string.Join(", ", parameters.Select(p => $"{p.Name.TrimStart('@')} => {p.Name}"))})";
        return Query(sql, parameters);
    }

    // TYPE_INFO and value of an NVARCHAR, NCHAR, VARCHAR or CHAR parameter; null where it is NULL.
    static string ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        if (type != 0xE7 && type != 0xEF && type != 0xA7 && type != 0xAF)
            throw new InvalidDataException($"parameter type 0x{type:X2} is not supported");
        ushort maxLength = r.ReadUInt16();
        byte[] collation = r.ReadBytes(5);
        var encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode
            : Encoding.GetEncoding(new CultureInfo(BitConverter.ToUInt16(collation, 0)).TextInfo.ANSICodePage);
        byte[] bytes;
        if (maxLength == 0xFFFF)
        {
            // PLP: total length, then chunks until one of length 0.
            if (r.ReadUInt64() == ulong.MaxValue) return null;
            var chunks = new MemoryStream();
            for (uint chunk; (chunk = r.ReadUInt32()) != 0;)
                chunks.Write(r.ReadBytes((int)chunk));
            bytes = chunks.ToArray();
        }
        else
        {
            ushort length = r.ReadUInt16();
            if (length == 0xFFFF) return null;
            bytes = r.ReadBytes(length);
        }
        return encoding.GetString(bytes);
    }

    byte[] Query(string sql, List<(string Name, string Value)> parameters)
    {
        // Each call opens a new PostgreSQL connection. Temporary tables, open transactions and
        // other session state therefore do not carry from one RPC to the next, as they would on a
        // single SQL Server connection.
        using var connection = new NpgsqlConnection(pgConnection);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
            command.Parameters.Add(new NpgsqlParameter(name, NpgsqlDbType.Unknown) { Value = (object)value ?? DBNull.Value });
        using var reader = command.ExecuteReader();
        var reply = new MemoryStream();
        do
        {
            if (reader.FieldCount == 0) continue;
            reply.Write(Token(0x81, w =>
            {
                w.Write((ushort)reader.FieldCount);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    w.Write(0u);
                    w.Write((ushort)0x0001);
                    w.Write((byte)0xE7);
                    w.Write((ushort)8000);
                    w.Write(Collation);
                    BVarChar(w, reader.GetName(i));
                }
            }, false));
            long rows = 0;
            for (; reader.Read(); rows++)
                reply.Write(Token(0xD1, w =>
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (reader.IsDBNull(i)) { w.Write((ushort)0xFFFF); continue; }
                        var bytes = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                        w.Write((ushort)bytes.Length);
                        w.Write(bytes);
                    }
                }, false));
            reply.Write(Done(0xFF, 0x11, rows));
        } while (reader.NextResult());
        reply.Write(Done(0xFE, reader.RecordsAffected >= 0 ? 0x10 : 0, Math.Max(reader.RecordsAffected, 0)));
        return reply.ToArray();
    }

    static byte[] Error(string message) => Token(0xAA, w =>
    {
        // Every error goes back as number 50000 with state 1 and severity 16, whereas SQL Server
        // reports the actual error's own number and level.
        w.Write(50000);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        BVarChar(w, "SQL Server stand-in");
        BVarChar(w, "");
        w.Write(0);
    });

    // DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).
    static byte[] Done(byte token, int status, long rows) =>
        Token(token, w => { w.Write((ushort)status); w.Write((ushort)0); w.Write(rows); }, false);

    static byte[] EnvChange(byte type, Action<BinaryWriter> values) => Token(0xE3, w => { w.Write(type); values(w); });

    // A token, with its length as a ushort after the token byte where the token carries one.
    static byte[] Token(byte token, Action<BinaryWriter> body, bool withLength = true)
    {
        var content = new MemoryStream();
        body(new BinaryWriter(content));
        var result = new MemoryStream();
        result.WriteByte(token);
        if (withLength) result.Write(BitConverter.GetBytes((ushort)content.Length));
        content.WriteTo(result);
        return result.ToArray();
    }

    static void BVarChar(BinaryWriter w, string s)
    {
        w.Write((byte)s.Length);
        w.Write(Encoding.Unicode.GetBytes(s));
    }

    static byte[] Concat(params byte[][] tokens) => tokens.SelectMany(t => t).ToArray();
}
