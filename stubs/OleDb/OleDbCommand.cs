// Stand-in for the OLE DB command side that the program calls: commands with positional
// parameters, transactions, readers and the data adapter, run through OleDbConnection's
// SQLite (Jet) or NPOI (ACE) backend. Readers hold their rows in memory.
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType { Boolean, Char, Date, DBTimeStamp, Double, Integer, Numeric, WChar }

    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    /// <summary>Parameters bind by position; their names and types are not used.</summary>
    public class OleDbParameter
    {
        public object Value { get; set; }
    }

    public class OleDbParameterCollection
    {
        internal List<OleDbParameter> Items { get; } = new List<OleDbParameter>();

        public OleDbParameter Add(string name, OleDbType type)
        {
            OleDbParameter parameter = new OleDbParameter();
            Items.Add(parameter);
            return parameter;
        }

        public void Clear()
        {
            Items.Clear();
        }
    }

    public class OleDbCommand
    {
        private readonly OleDbConnection connection;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            this.connection = connection;
        }

        public string CommandText { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();
        public OleDbTransaction Transaction { get; set; }

        internal OleDbConnection Connection
        {
            get { return connection; }
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(connection.Query(this));
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = connection.Sqlite(CommandText, Parameters.Items, Transaction))
                return command.ExecuteNonQuery();
        }
    }

    public class OleDbTransaction
    {
        internal OleDbTransaction(SqliteTransaction transaction)
        {
            Sqlite = transaction;
        }

        internal SqliteTransaction Sqlite { get; }

        public void Commit()
        {
            Sqlite.Commit();
        }

        public void Rollback()
        {
            Sqlite.Rollback();
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private readonly DataTable table;
        private int row = -1;

        internal OleDbDataReader(DataTable table)
        {
            this.table = table;
        }

        public int FieldCount
        {
            get { return table.Columns.Count; }
        }

        public object this[int i]
        {
            get { return table.Rows[row][i]; }
        }

        public bool Read()
        {
            return ++row < table.Rows.Count;
        }

        public string GetString(int i) { return (string)this[i]; }
        public int GetInt32(int i) { return (int)this[i]; }
        public double GetDouble(int i) { return (double)this[i]; }
        public bool GetBoolean(int i) { return (bool)this[i]; }
        public DateTime GetDateTime(int i) { return (DateTime)this[i]; }

        /// <summary>
        /// Does nothing in this stub because the rows are already in memory, whereas a real OLE DB
        /// reader releases the connection for the next command when it is closed.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    public class OleDbDataAdapter
    {
        private readonly OleDbCommand command;

        public OleDbDataAdapter(OleDbCommand command)
        {
            this.command = command;
        }

        /// <summary>
        /// This stub always adds a new table, so a second Fill into a data set that already has a
        /// table of that name throws, while the real adapter fills the existing table.
        /// </summary>
        public int Fill(DataSet dataSet, string srcTable)
        {
            DataTable table = command.Connection.Query(command);
            table.TableName = srcTable;
            dataSet.Tables.Add(table);
            return table.Rows.Count;
        }
    }
}
