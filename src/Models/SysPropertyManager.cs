using System.Collections.Generic;
using System.Data.OleDb;
using DorriVan.BL;
using DorriVan.CL;

namespace DorriVan.Models
{
    /// <summary>
    /// Reads the stored settings (tSysProperty), among them the registration data that the
    /// export's licence check takes.
    /// </summary>
    class SysPropertyManager : CDBBase
    {
        public List<SysProperty> QueryAll()
        {
            List<SysProperty> list = new List<SysProperty>();
            OleDbCommand cmd = new OleDbCommand("select Id, prop_key, prop_val From tSysProperty", this.Conn);
            OleDbDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                SysProperty p = new SysProperty();
                p.Id = dr.GetInt32(0);
                p.propKey = dr.GetString(1);
                p.propVal = dr.GetString(2);
                list.Add(p);
            }
            return list;
        }
    }
}
