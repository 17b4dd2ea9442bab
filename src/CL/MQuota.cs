using System;
using System.Data.OleDb;
using DorriVan.BL;

namespace DorriVan.CL
{
    /// <summary>
    /// Data access for the invoice limits (tQuota), one row per invoice type.
    /// </summary>
    class MQuota : CDBBase
    {
        /// <summary>
        /// Returns the limit of one invoice type, or null when that type has no row.
        /// </summary>
        public DOQuota FindDOByNr(int invType)
        {
            String sql = "select Qid, InvType, MaxValue From tQuota where InvType =?";
            OleDbCommand cmd = new OleDbCommand(sql, this.Conn);
            cmd.Parameters.Add("@InvType", OleDbType.Integer).Value = invType;
            OleDbDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                DOQuota quota = new DOQuota()
                {
                    Qid = dr.GetInt32(0),
                    InvType = dr.GetInt32(1),
                    MaxValue = dr.GetDouble(2)
                };
                dr.Close();
                return quota;
            }
            dr.Close();
            return null;
        }
    }
}
