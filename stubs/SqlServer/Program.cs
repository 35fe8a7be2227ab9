// Stand-in for the store's SQL Server, for running and testing the program on a machine that has
// none. It speaks the part of TDS that System.Data.SqlClient uses (pre-login, login, SQL batches,
// RPC calls) on a loopback port and hands the SQL to SQLite: one SQLite file per database in its
// data folder. It translates only the T-SQL that the project's own scripts use: SELECT TOP n,
// IF OBJECT_ID('x') IS [NOT] NULL, CREATE/DROP PROCEDURE, GETDATE() and DATEADD().
//
// Usage: SqlServer <port> <user> <password> <data folder> [--load <database> <script.sql>]
// --load creates the database anew from a T-SQL script whose batches are split on GO lines.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public static class Program
{
    static string user, password, dataFolder;

    public static void Main(string[] args)
    {
        var port = int.Parse(args[0]);
        (user, password, dataFolder) = (args[1], args[2], args[3]);
        Directory.CreateDirectory(dataFolder);
        Database.Open(Path.Combine(dataFolder, "master.db")).Dispose();
        if (args.Length == 7 && args[4] == "--load")
        {
            var file = Path.Combine(dataFolder, args[5] + ".db");
            File.Delete(file);
            using var db = Database.Open(file);
            foreach (var batch in Regex.Split(File.ReadAllText(args[6]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                if (batch.Trim().Length > 0)
                    Database.Execute(db, batch, new Dictionary<string, object>());
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1,{port}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client.GetStream()).Run()) { IsBackground = true }.Start();
        }
    }

    public static IEnumerable<string> Databases() =>
        Directory.GetFiles(dataFolder, "*.db").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n);

    // One client connection: reads TDS messages and answers each one.
    class Session(NetworkStream stream)
    {
        SqliteConnection db;
        const int PacketSize = 4096;

        public void Run()
        {
            try
            {
                while (true)
                {
                    var (type, data) = Receive();
                    var reply = new Tokens();
                    switch (type)
                    {
                        case 0x12: Send(PreLogin()); continue;
                        case 0x10: Login(data, reply); break;
                        case 0x01: Batch(data, reply); break;
                        case 0x03: Rpc(data, reply); break;
                        case 0x06: reply.Done(0xFD, 0x20, 0); break;
                        default: return;
                    }
                    Send(reply.ToArray());
                }
            }
            catch (EndOfStreamException) { }
            catch (IOException) { }
            finally { db?.Dispose(); stream.Dispose(); }
        }

        (byte, byte[]) Receive()
        {
            var message = new MemoryStream();
            var header = new byte[8];
            while (true)
            {
                stream.ReadExactly(header);
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(body);
                message.Write(body);
                if ((header[1] & 0x01) != 0)
                    return (header[0], message.ToArray());
            }
        }

        void Send(byte[] payload)
        {
            var offset = 0;
            byte packet = 1;
            bool last;
            do
            {
                var size = Math.Min(PacketSize - 8, payload.Length - offset);
                last = offset + size == payload.Length;
                stream.Write([0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, packet++, 0]);
                stream.Write(payload, offset, size);
                offset += size;
            } while (!last);
        }

        // VERSION, ENCRYPTION (not supported, so no TLS), INSTOPT, THREADID (empty), MARS.
        static byte[] PreLogin() =>
        [
            0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
            16, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00,
        ];

        void Login(byte[] data, Tokens reply)
        {
            string Field(int i, bool secret = false)
            {
                int offset = BitConverter.ToUInt16(data, 36 + 4 * i), length = BitConverter.ToUInt16(data, 38 + 4 * i) * 2;
                var bytes = data.Skip(offset).Take(length).ToArray();
                if (secret) // the login's own encoding of the password: nibbles swapped, then XOR 0xA5
                    for (var k = 0; k < bytes.Length; k++)
                    {
                        var b = bytes[k] ^ 0xA5;
                        bytes[k] = (byte)((b << 4 | b >> 4) & 0xFF);
                    }
                return Encoding.Unicode.GetString(bytes);
            }

            var name = Field(1);
            var database = Field(8);
            if (database.Length == 0)
                database = "master";
            var file = Path.Combine(dataFolder, database + ".db");
            if ((data[25] & 0x80) != 0 || name != user || Field(2, true) != password)
            {
                reply.Error(18456, 14, $"Login failed for user '{name}'.");
                reply.Done(0xFD, 0x02, 0);
                return;
            }
            if (!File.Exists(file))
            {
                reply.Error(4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
                reply.Done(0xFD, 0x02, 0);
                return;
            }
            db = Database.Open(file);
            reply.EnvChange(1, Tokens.BVarChar(database), Tokens.BVarChar("master"));
            reply.EnvChange(7, [5, .. Tokens.Collation], [0]);
            reply.Byte(0xAD);
            var ack = new Tokens();
            ack.Byte(1);
            ack.Bytes(0x74, 0x00, 0x00, 0x04);
            ack.Bytes(Tokens.BVarChar("SQL Server stand-in"));
            ack.Bytes(16, 0, 0, 0);
            reply.UShort(ack.Length);
            reply.Bytes(ack.ToArray());
            reply.EnvChange(4, Tokens.BVarChar(PacketSize.ToString()), Tokens.BVarChar(PacketSize.ToString()));
            reply.Done(0xFD, 0x00, 0);
        }

        static int SkipHeaders(byte[] data) => BitConverter.ToInt32(data, 0);

        void Batch(byte[] data, Tokens reply)
        {
            var start = SkipHeaders(data);
            var sql = Encoding.Unicode.GetString(data, start, data.Length - start);
            Run(reply, 0xFD, () => Database.Execute(db, sql, new Dictionary<string, object>()));
        }

        void Rpc(byte[] data, Tokens reply)
        {
            var reader = new ParamReader(data, SkipHeaders(data));
            var nameLength = reader.UShort();
            var procedure = nameLength == 0xFFFF ? "#" + reader.UShort() : reader.Text(nameLength * 2);
            reader.UShort();
            var parameters = new List<(string Name, object Value)>();
            while (!reader.End)
                parameters.Add(reader.Parameter());

            Run(reply, 0xFF, () =>
            {
                var named = parameters.Where(p => p.Name.Length > 0).ToDictionary(p => p.Name, p => p.Value);
                if (procedure == "#10") // sp_executesql: @stmt, @params, then the statement's parameters
                    return Database.Execute(db, (string)parameters[0].Value, named);
                // Only sp_executesql is handled among procedure ids; any other id, such as "#12",
                // is looked up as a stored name and fails with "Could not find stored procedure",
                // where SQL Server would run it.
                var shortName = Database.ObjectName(procedure);
                if (shortName.Equals("sp_MShasdbaccess", StringComparison.OrdinalIgnoreCase))
                    return [Result.Of("dbname", Databases())];
                var body = Database.Procedure(db, shortName) ?? throw new InvalidOperationException($"Could not find stored procedure '{shortName}'.");
                // Named parameters go straight to SQLite for the stored body, with no declared
                // list, types or defaults checked as SQL Server would, and output parameters are
                // never sent back.
                return Database.Execute(db, body, named);
            });
            reply.Byte(0x79);
            reply.Int(0);
            reply.Done(0xFE, (ushort)(reply.Failed ? 0x02 : 0x00), 0);
        }

        // Writes the results, each closed by a DONE (or DONEINPROC inside an RPC), or the error.
        static void Run(Tokens reply, byte done, Func<List<Result>> execute)
        {
            try
            {
                var results = execute();
                foreach (var result in results)
                {
                    result.Write(reply);
                    reply.Done(done, (ushort)(result.Count >= 0 ? 0x11 : 0x01), Math.Max(result.Count, 0));
                }
                if (done == 0xFD)
                    reply.Done(0xFD, 0x00, 0);
            }
            catch (Exception ex) when (ex is SqliteException || ex is InvalidOperationException || ex is FormatException)
            {
                // Error numbers are 50000 plus the SQLite error code, or 50000 alone, not the
                // numbers SQL Server would report for the same failure.
                reply.Error(ex is SqliteException se ? 50000 + se.SqliteErrorCode : 50000, 16, ex.Message);
                if (done == 0xFD)
                    reply.Done(0xFD, 0x02, 0);
                reply.Failed = true;
            }
        }
    }
}
