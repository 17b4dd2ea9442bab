/*
 * Hands out one shared OLE DB connection to a local Access database file: the first call creates
 * and opens it, later calls reopen it if it was closed, and every caller gets the same object.
 */
using System.Data.OleDb;
using System.Data;

namespace DorriVan.BL
{
    static class DBConn
    {
        private static OleDbConnection conn;
        public static OleDbConnection GetConnection()
        {
            string str = "Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Database Password=<db-password>;Data Source=cyritro.mdb;Persist Security Info=True";
            if (conn == null)
            {
                conn = new OleDbConnection(str);
                conn.Open();
            }
            else
            {
                if (conn.State == ConnectionState.Closed)
                    conn.Open();
               
            }

            return conn;

        }
    }
}
