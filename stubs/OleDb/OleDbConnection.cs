// Stand-in for the Windows-only OLE DB providers that the program names. Jet
// (Microsoft.Jet.OLEDB.4.0) keeps its database in a SQLite file, made from the .sql file of the
// same name on first use; ACE (Microsoft.ACE.OLEDB.12.0) reads an .xls or .xlsx workbook through
// NPOI, a sheet as a table, its first row the header and every cell as the text it shows.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using NPOI.SS.UserModel;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        private readonly string provider;
        private readonly string dataSource;
        private SqliteConnection sqlite;
        private IWorkbook workbook;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            provider = (string)builder["Provider"];
            dataSource = Path.Combine(AppContext.BaseDirectory, (string)builder["Data Source"]);
        }

        public ConnectionState State { get; private set; } = ConnectionState.Closed;

        public void Open()
        {
            if (provider.StartsWith("Microsoft.Jet.OLEDB"))
            {
                string script = File.Exists(dataSource) ? null : File.ReadAllText(Path.ChangeExtension(dataSource, ".sql"));
                sqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dataSource }.ToString());
                sqlite.Open();
                foreach (string statement in script?.Split(';') ?? new string[0])
                {
                    if (statement.Trim().Length > 0)
                        new OleDbCommand(statement, this).ExecuteNonQuery();
                }
            }
            else if (provider.StartsWith("Microsoft.ACE.OLEDB"))
            {
                using (FileStream file = File.OpenRead(dataSource))
                    workbook = WorkbookFactory.Create(file);
            }
            else
                throw new InvalidOperationException("The '" + provider + "' provider is not registered on the local machine.");
            State = ConnectionState.Open;
        }

        public OleDbTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return new OleDbTransaction(sqlite.BeginTransaction());
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(null, this);
        }

        /// <summary>The workbook's sheets, one row each, TABLE_NAME being the sheet name and "$".</summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            DataTable tables = new DataTable();
            tables.Columns.Add("TABLE_NAME");
            for (int i = 0; i < workbook.NumberOfSheets; i++)
                tables.Rows.Add(workbook.GetSheetName(i) + "$");
            return tables;
        }

        public void Dispose()
        {
            sqlite?.Dispose();
            workbook?.Close();
            State = ConnectionState.Closed;
        }

        /// <summary>
        /// Jet's dialect, as the program writes it, in SQLite's: each ? or @name marker takes the
        /// next parameter by position, an UPDATE's table alias is dropped, and COUNTER becomes an
        /// autoincrement key.
        /// </summary>
        internal SqliteCommand Sqlite(string sql, List<OleDbParameter> parameters, OleDbTransaction transaction)
        {
            Match alias = Regex.Match(sql, @"^\s*update\s+(\w+)\s+(\w+)\s+set\s", RegexOptions.IgnoreCase);
            if (alias.Success)
                sql = "update " + alias.Groups[1].Value + " set " + Regex.Replace(sql.Substring(alias.Length), @"\b" + alias.Groups[2].Value + @"\.", "");
            sql = Regex.Replace(sql, @"\bCOUNTER\s+PRIMARY\s+KEY\b", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            SqliteCommand command = sqlite.CreateCommand();
            command.Transaction = transaction?.Sqlite;
            command.CommandText = Regex.Replace(sql, @"'[^']*'|\[[^\]]*\]|\?|@\w+", marker =>
            {
                if (marker.Value[0] == '\'' || marker.Value[0] == '[')
                    return marker.Value;
                int index = command.Parameters.Count;
                if (index >= parameters.Count || parameters[index].Value == null)
                    throw new InvalidOperationException("No value given for one or more required parameters.");
                return command.Parameters.AddWithValue("@p" + index, parameters[index].Value).ParameterName;
            });
            return command;
        }

        /// <summary>The rows a SELECT gives, in columns typed after the Jet types of the schema.</summary>
        internal DataTable Query(OleDbCommand command)
        {
            if (workbook != null)
                return ReadSheet(workbook.GetSheet(Regex.Match(command.CommandText, @"\[(.*)\$\]").Groups[1].Value));
            DataTable table = new DataTable();
            using (SqliteCommand sql = Sqlite(command.CommandText, command.Parameters.Items, command.Transaction))
            using (SqliteDataReader reader = sql.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                    table.Columns.Add(reader.GetName(i), JetType(reader.GetDataTypeName(i)));
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    for (int i = 0; i < values.Length; i++)
                    {
                        Type type = table.Columns[i].DataType;
                        values[i] = reader.IsDBNull(i) || type == typeof(object) ? reader.GetValue(i)
                            : Convert.ChangeType(reader.GetValue(i), type, Globalization.CultureInfo.InvariantCulture);
                    }
                    table.Rows.Add(values);
                }
            }
            return table;
        }

        private static Type JetType(string declared)
        {
            switch (declared.Split('(')[0].Trim().ToUpperInvariant())
            {
                case "INTEGER": return typeof(int);
                case "DOUBLE": return typeof(double);
                case "YESNO": return typeof(bool);
                case "DATETIME": return typeof(DateTime);
                case "TEXT": return typeof(string);
                default: return typeof(object);
            }
        }

        /// <summary>
        /// HDR=Yes and IMEX=1: the sheet's first row names the columns, the widest row sets their
        /// number, and each cell comes as the text it shows, an empty one as DBNull.
        /// </summary>
        private DataTable ReadSheet(ISheet sheet)
        {
            DataFormatter formatter = new DataFormatter();
            IFormulaEvaluator evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
            int width = 0;
            for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
                width = Math.Max(width, sheet.GetRow(r)?.LastCellNum ?? 0);
            DataTable table = new DataTable();
            IRow header = sheet.GetRow(sheet.FirstRowNum);
            for (int c = 0; c < width; c++)
            {
                string name = formatter.FormatCellValue(header?.GetCell(c), evaluator);
                table.Columns.Add(name.Length == 0 || table.Columns.Contains(name) ? "F" + (c + 1) : name);
            }
            for (int r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
            {
                object[] values = new object[width];
                for (int c = 0; c < width; c++)
                {
                    string text = formatter.FormatCellValue(sheet.GetRow(r)?.GetCell(c), evaluator);
                    values[c] = text.Length == 0 ? DBNull.Value : text;
                }
                table.Rows.Add(values);
            }
            return table;
        }
    }
}
