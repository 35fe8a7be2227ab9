// Stand-in for DataTableExport, the outside library that gives DataTable the ToCSV extension.
// No package registry serves it, so this small replacement writes the same kind of file: a header
// line with the column names, then one line per row, fields separated by commas.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DataTableExport
{
    public static class DataTableExtensions
    {
        public static void ToCSV(this DataTable dataTable, string path)
        {
            using (var writer = new StreamWriter(path))
            {
                writer.WriteLine(string.Join(",", dataTable.Columns.Cast<DataColumn>().Select(c => Field(c.ColumnName))));
                foreach (DataRow row in dataTable.Rows)
                    writer.WriteLine(string.Join(",", row.ItemArray.Select(v => Field(Convert.ToString(v, CultureInfo.InvariantCulture)))));
            }
        }

        // A field that holds a comma, a quote or a line break is quoted, its quotes doubled.
        private static string Field(string value)
        {
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
