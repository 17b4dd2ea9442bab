using System.Data.OleDb;
using DorriVan.BL;

namespace DorriVan.CL
{
    /// <summary>
    /// Base of the data-access classes: each of them works on the one shared connection.
    /// </summary>
    class CDBBase
    {
        protected OleDbConnection Conn
        {
            get { return DBConn.GetConnection(); }
        }
    }
}
