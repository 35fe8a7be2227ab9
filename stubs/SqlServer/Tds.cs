// TDS token writing and RPC parameter reading for the SQL Server stand-in (see Program.cs).
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

// A reply's tokens, written little-endian as TDS wants them.
class Tokens
{
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    readonly MemoryStream buffer = new();
    public bool Failed;

    public int Length => (int)buffer.Length;
    public byte[] ToArray() => buffer.ToArray();
    public void Byte(byte value) => buffer.WriteByte(value);
    public void Bytes(params byte[] values) => buffer.Write(values);
    public void UShort(int value) => Bytes(BitConverter.GetBytes((ushort)value));
    public void Int(int value) => Bytes(BitConverter.GetBytes(value));

    public static byte[] BVarChar(string text) => [(byte)text.Length, .. Encoding.Unicode.GetBytes(text)];
    static byte[] UsVarChar(string text) => [.. BitConverter.GetBytes((ushort)text.Length), .. Encoding.Unicode.GetBytes(text)];

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        Byte(0xE3);
        UShort(1 + newValue.Length + oldValue.Length);
        Byte(type);
        Bytes(newValue);
        Bytes(oldValue);
    }

    public void Done(byte token, ushort status, long count)
    {
        Byte(token);
        UShort(status);
        // The current-command field is always 0xC1 here, whatever statement ran. SQL Server
        // reports the command of the statement itself.
        UShort(0xC1);
        Bytes(BitConverter.GetBytes(count));
    }

    public void Error(int number, byte severity, string message)
    {
        // Line number and state are always 1, the server name is fixed, and the procedure name is
        // empty. SQL Server fills these from the batch that failed.
        byte[] body = [.. BitConverter.GetBytes(number), 1, severity, .. UsVarChar(message), .. BVarChar("stand-in"), .. BVarChar(""), .. BitConverter.GetBytes(1)];
        Byte(0xAA);
        UShort(body.Length);
        Bytes(body);
    }
}

// Reads the parameters of an RPC request: name, status, TYPE_INFO and value.
class ParamReader(byte[] data, int position)
{
    public bool End => position >= data.Length;
    public byte Byte() => data[position++];
    public ushort UShort() { position += 2; return BitConverter.ToUInt16(data, position - 2); }
    int Int() { position += 4; return BitConverter.ToInt32(data, position - 4); }
    public string Text(int bytes, bool unicode = true)
    {
        position += bytes;
        return (unicode ? Encoding.Unicode : Encoding.Latin1).GetString(data, position - bytes, bytes);
    }

    public (string, object) Parameter()
    {
        var name = Text(Byte() * 2);
        Byte();
        var type = Byte();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: // INTN, BITN, FLTN, DATETIMN
                Byte();
                var length = Byte();
                position += length;
                if (length == 0) return (name, null);
                var at = position - length;
                return (name, type switch
                {
                    0x6D => length == 4 ? BitConverter.ToSingle(data, at) : BitConverter.ToDouble(data, at),
                    0x6F => Database.Format(new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(data, at)).AddMilliseconds(BitConverter.ToUInt32(data, at + 4) * 10 / 3.0)),
                    _ => length switch { 1 => data[at], 2 => BitConverter.ToInt16(data, at), 4 => BitConverter.ToInt32(data, at), _ => (object)BitConverter.ToInt64(data, at) },
                });
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: // NVARCHAR, NCHAR, VARCHAR, CHAR
                var max = UShort();
                position += 5;
                var unicode = type >= 0xE7;
                if (max != 0xFFFF)
                {
                    var size = UShort();
                    return (name, size == 0xFFFF ? null : Text(size, unicode));
                }
                if (BitConverter.ToInt64(data, position) == -1) { position += 8; return (name, null); }
                position += 8; // (max) values come in chunks, ended by an empty one
                var text = new StringBuilder();
                for (var chunk = Int(); chunk > 0; chunk = Int())
                    text.Append(Text(chunk, unicode));
                return (name, text.ToString());
            default:
                // Only these eight parameter types are read and any other type throws, while SQL
                // Server accepts many more.
                throw new FormatException($"Parameter type 0x{type:X2} is not supported by the stand-in.");
        }
    }
}

// One result: its columns, each with the TDS type its callers read it by, and its rows; or, for a
// statement without columns, the rows it changed (-1 when it has no count).
class Result
{
    public List<(string Name, char Type)> Columns = [];
    public List<object[]> Rows = [];
    public int Count = -1;

    public static Result Of(string column, IEnumerable<string> values)
    {
        var rows = values.Select(v => new object[] { v }).ToList();
        return new() { Columns = [(column, 'S')], Rows = rows, Count = rows.Count };
    }

    // S string, 2/4/8 integer of that size, F float, D date and time.
    public static char TypeOf(string declared) => BaseType(declared) switch
    {
        "SMALLINT" or "TINYINT" => '2',
        "INT" or "INTEGER" or "BIT" => '4',
        "BIGINT" => '8',
        "DECIMAL" or "NUMERIC" or "MONEY" or "FLOAT" or "REAL" => 'F',
        "DATETIME" or "DATE" or "SMALLDATETIME" => 'D',
        _ => 'S',
    };

    static string BaseType(string declared) => (declared ?? "").Split('(')[0].Trim().ToUpperInvariant();

    public void Write(Tokens reply)
    {
        if (Columns.Count == 0) return;
        reply.Byte(0x81);
        reply.UShort(Columns.Count);
        foreach (var (name, type) in Columns)
        {
            reply.Int(0);
            reply.UShort(0x0001);
            switch (type)
            {
                case 'S': reply.Byte(0xE7); reply.UShort(8000); reply.Bytes(Tokens.Collation); break;
                // DECIMAL, NUMERIC and MONEY columns also go out as 8-byte floats here. SQL Server
                // sends them in its own decimal and money types.
                case 'F': reply.Bytes(0x6D, 8); break;
                case 'D': reply.Bytes(0x6F, 8); break;
                default: reply.Bytes(0x26, (byte)(type - '0')); break;
            }
            reply.Bytes(Tokens.BVarChar(name));
        }
        foreach (var row in Rows)
        {
            reply.Byte(0xD1);
            for (var i = 0; i < Columns.Count; i++)
                WriteValue(reply, Columns[i].Type, row[i]);
        }
    }

    static void WriteValue(Tokens reply, char type, object value)
    {
        if (value == null || value is DBNull)
        {
            if (type == 'S') reply.UShort(0xFFFF); else reply.Byte(0);
            return;
        }
        var invariant = CultureInfo.InvariantCulture;
        switch (type)
        {
            case 'S':
                var text = Encoding.Unicode.GetBytes(Convert.ToString(value, invariant));
                reply.UShort(text.Length);
                reply.Bytes(text);
                break;
            case 'F': reply.Byte(8); reply.Bytes(BitConverter.GetBytes(Convert.ToDouble(value, invariant))); break;
            case 'D':
                var date = DateTime.Parse(Convert.ToString(value, invariant), invariant);
                reply.Byte(8);
                reply.Int((date.Date - new DateTime(1900, 1, 1)).Days);
                reply.Bytes(BitConverter.GetBytes((uint)(date.TimeOfDay.TotalMilliseconds * 3 / 10)));
                break;
            case '2': reply.Byte(2); reply.Bytes(BitConverter.GetBytes(Convert.ToInt16(value, invariant))); break;
            case '4': reply.Byte(4); reply.Int(Convert.ToInt32(value, invariant)); break;
            default: reply.Byte(8); reply.Bytes(BitConverter.GetBytes(Convert.ToInt64(value, invariant))); break;
        }
    }
}
