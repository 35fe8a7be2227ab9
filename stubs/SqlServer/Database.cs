// The SQLite side of the SQL Server stand-in (see Program.cs): opens a database file and runs the
// T-SQL that the project uses, translated where SQLite differs.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Database
{
    const RegexOptions Options = RegexOptions.Singleline | RegexOptions.IgnoreCase;
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    public static SqliteConnection Open(string file)
    {
        var db = new SqliteConnection("Data Source=" + file);
        db.Open();
        // GETDATE here gives the local time as text in yyyy-MM-dd HH:mm:ss.fff, where SQL Server
        // returns a datetime value.
        db.CreateFunction("GETDATE", () => Format(DateTime.Now));
        db.CreateFunction("DATEADD", (string part, long number, string date) => Format(Add(part, number, DateTime.Parse(date, Invariant))));
        Scalar(db, "CREATE TABLE IF NOT EXISTS __PROCEDURES (NAME TEXT PRIMARY KEY COLLATE NOCASE, BODY TEXT NOT NULL)", null);
        return db;
    }

    public static string Format(DateTime date) => date.ToString("yyyy-MM-dd HH:mm:ss.fff", Invariant);

    /// <summary>
    /// Only year, month, day, hour, minute and second are known; parts SQL Server also accepts,
    /// such as week, quarter or millisecond, throw here.
    /// </summary>
    static DateTime Add(string part, long number, DateTime date) => part.ToUpperInvariant() switch
    {
        "YEAR" or "YYYY" or "YY" => date.AddYears((int)number),
        "MONTH" or "MM" or "M" => date.AddMonths((int)number),
        "DAY" or "DD" or "D" => date.AddDays(number),
        "HOUR" or "HH" => date.AddHours(number),
        "MINUTE" or "MI" or "N" => date.AddMinutes(number),
        "SECOND" or "SS" or "S" => date.AddSeconds(number),
        _ => throw new InvalidOperationException($"'{part}' is not a recognized dateadd option."),
    };

    // dbo.[NAME] and NAME are the same object.
    public static string ObjectName(string name) => name.Split('.').Last().Trim('[', ']');

    public static string Procedure(SqliteConnection db, string name) =>
        Scalar(db, "SELECT BODY FROM __PROCEDURES WHERE NAME = @name", name) as string;

    static bool Exists(SqliteConnection db, string name) =>
        Procedure(db, name) != null || Scalar(db, "SELECT 1 FROM sqlite_master WHERE name = @name COLLATE NOCASE", name) != null;

    static object Scalar(SqliteConnection db, string sql, string name)
    {
        using var command = db.CreateCommand();
        command.CommandText = sql;
        command.Parameters.AddWithValue("@name", (object)name ?? DBNull.Value);
        return command.ExecuteScalar();
    }

    public static List<Result> Execute(SqliteConnection db, string sql, Dictionary<string, object> parameters)
    {
        sql = Regex.Replace(sql, @"--[^\n]*", "").Trim();
        var match = Regex.Match(sql, @"^IF\s+OBJECT_ID\s*\(\s*'([^']+)'\s*\)\s+IS\s+(NOT\s+)?NULL\s+(.+)$", Options);
        if (match.Success)
            return Exists(db, ObjectName(match.Groups[1].Value)) == match.Groups[2].Success ? Execute(db, match.Groups[3].Value, parameters) : [];

        match = Regex.Match(sql, @"^CREATE\s+PROC(?:EDURE)?\s+(\S+).*?\bAS\b(.+)$", Options);
        if (match.Success)
        {
            var name = ObjectName(match.Groups[1].Value);
            if (Exists(db, name))
                throw new InvalidOperationException($"There is already an object named '{name}' in the database.");
            using var insert = db.CreateCommand();
            insert.CommandText = "INSERT INTO __PROCEDURES (NAME, BODY) VALUES (@name, @body)";
            insert.Parameters.AddWithValue("@name", name);
            insert.Parameters.AddWithValue("@body", match.Groups[2].Value.Trim());
            insert.ExecuteNonQuery();
            return [];
        }

        match = Regex.Match(sql, @"^DROP\s+PROC(?:EDURE)?\s+(\S+)$", Options);
        if (match.Success)
        {
            var name = ObjectName(match.Groups[1].Value);
            if (Procedure(db, name) == null)
                throw new InvalidOperationException($"Cannot drop the procedure '{name}', because it does not exist.");
            Scalar(db, "DELETE FROM __PROCEDURES WHERE NAME = @name", name);
            return [];
        }

        // Only a TOP n at the very start of the batch becomes LIMIT; a TOP anywhere else reaches
        // SQLite unchanged, while SQL Server accepts it there.
        sql = Regex.Replace(sql, @"^SELECT\s+TOP\s+(\d+)\s+(.+)$", "SELECT $2 LIMIT $1", Options);
        sql = Regex.Replace(sql, @"\bDATEADD\s*\(\s*(\w+)\s*,", "DATEADD('$1',", RegexOptions.IgnoreCase);
        using var command = db.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        var results = new List<Result>();
        using var reader = command.ExecuteReader();
        do
        {
            if (reader.FieldCount == 0)
                continue;
            var result = new Result();
            for (var i = 0; i < reader.FieldCount; i++)
                result.Columns.Add((reader.GetName(i), Result.TypeOf(reader.GetDataTypeName(i))));
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                result.Rows.Add(row);
            }
            result.Count = result.Rows.Count;
            results.Add(result);
        } while (reader.NextResult());
        if (results.Count == 0)
            results.Add(new Result { Count = reader.RecordsAffected });
        return results;
    }
}
