/*
 * Reads and writes rows of the tProduct table over the OleDb connection Conn inherited from
 * CDBBase. Find and FindPros run the same aliased select with an optional caller-built WHERE
 * clause, and return a DataSet or a list of DOProduct; FindDO and FindDOByNr fetch one row by ID
 * or by product number. Insert, Update and InsertOrUpdate share one TaxRate-to-TaxItem mapping and
 * turn null text fields into empty strings before writing. Update and InsertOrUpdate first call a
 * lookup that closes its reader before the write command runs on the same connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.Data;
using DorriVan.BL;


namespace DorriVan.CL
{
    class MProduct : CDBBase
    {
        /// <summary>
        /// Returns a DataSet holding one table named tProduct whose columns carry the Chinese
        /// display aliases from the select list; with an empty sqlWhere every product row is
        /// returned.
        /// </summary>
        public DataSet Find( CSQLWhere sqlWhere)
        {
            String sqlStr = "select ProductId as ID, ProductNr as 编码,IssueProductName as 名称, ProductName as 简码,"
			 +  "TaxItem as 商品税目,TaxRate as 税率, Spec as 规格型号,"  
			 +  "Unit as 计量单位, Price as 单价,IncludeTax as 含税价标志 From tProduct ";
            // The clause text is appended directly after "From tProduct ", so the text from
            // getSqlWhere has to begin with the WHERE keyword itself.
            if (sqlWhere.getSize() > 0)
                sqlStr += sqlWhere.getSqlWhere();

            OleDbCommand cmd = new OleDbCommand(sqlStr, this.Conn);
            // OleDb binds parameters by position, not by the "@" names, so the items must be added
            // in the same order as their ? placeholders appear in the clause text.
            for (int i = 0; i < sqlWhere.getSize(); i ++ )
            {
                DOSQLWhere d = sqlWhere.getItem(i);
                cmd.Parameters.Add("@" + d.Name, d.DataType).Value = d.Value;
            }
            OleDbDataAdapter sda = new OleDbDataAdapter(cmd);
            DataSet ds = new DataSet();
            // Fill opens the connection itself if it is closed and restores its prior state
            // afterwards.
            sda.Fill(ds, "tProduct");
            return  ds;
        }

        /// <summary>
        /// Builds DOProduct objects from the same query as Find; ExecuteReader does not open the
        /// connection, so Conn must already be open.
        /// </summary>
        public List<DOProduct> FindPros(CSQLWhere sqlWhere)
        {
            List<DOProduct> newprods = new List<DOProduct>();
            String sqlStr = "select ProductId as ID, ProductNr as 编码,IssueProductName as 名称, ProductName as 简码,"
			 +  "TaxItem as 商品税目,TaxRate as 税率, Spec as 规格型号,"  
			 +  "Unit as 计量单位, Price as 单价,IncludeTax as 含税价标志 From tProduct ";
            if (sqlWhere.getSize() > 0)
                sqlStr += sqlWhere.getSqlWhere();

            OleDbCommand cmd = new OleDbCommand(sqlStr, this.Conn);
            for (int i = 0; i < sqlWhere.getSize(); i ++ )
            {
                DOSQLWhere d = sqlWhere.getItem(i);
                cmd.Parameters.Add("@" + d.Name, d.DataType).Value = d.Value;
            }

            OleDbDataReader dr = cmd.ExecuteReader();

            DOProduct pd = null;
            // Ordinals follow this select list, so ordinal 2 is IssueProductName and 3 is
            // ProductName here; a NULL in any column makes its typed Get call throw.
            while (dr.Read())
            {
                pd = new DOProduct();
                pd.ProductId = dr.GetInt32(0);
                pd.ProductNr = dr.GetString(1);
                pd.IssueProductName = dr.GetString(2);
                pd.ProductName = dr.GetString(3);
                pd.TaxItem = dr.GetString(4);
                pd.TaxRate = dr.GetDouble(5);
                pd.Spec = dr.GetString(6);
                pd.Unit = dr.GetString(7);
                pd.Price = dr.GetDouble(8);
                pd.IncludeTax = dr.GetBoolean(9);

                newprods.Add(pd);
            }
            dr.Close();
            return  newprods;
        }
		
		/// <summary>
		/// Empty strings replace a null ProductName, Spec, Unit or IssueProductName before they are
		/// written. TaxItem is derived from TaxRate.
		/// </summary>
		public int Insert(DOProduct prod)
		{
            // The null check changes the caller's object, so prod.ProductName is "" after the call
            // returns.
            if (prod.ProductName == null)
                prod.ProductName = "";

            // Exact floating-point equality picks the code: TaxRate 0.13 yields "4002", while 0.05
            // or any rate other than the four listed leaves TaxItem empty.
            String taxitem = "";
            if (prod.TaxRate == 0.17)
                taxitem = "4001";
            else if (prod.TaxRate == 0.13)
                taxitem = "4002";
            else if (prod.TaxRate == 0.06)
                taxitem = "4003";
            else if (prod.TaxRate == 0.04)
                taxitem = "4004";

			// The parameters below are added in the order of the column list, because OleDb
			// matches each ? by position; ExecuteNonQuery returns the number of rows inserted.
			String sql = "insert into tProduct (ProductNr,ProductName,Price,Spec,Unit,IssueProductName,TaxItem,TaxRate,IncludeTax) values (?,?,?,?,?,?,?,?,?)";
			OleDbCommand cmd = new OleDbCommand(sql, this.Conn);
			cmd.Parameters.Add("@ProductNr", OleDbType.Char).Value = prod.ProductNr;
            cmd.Parameters.Add("@ProductName", OleDbType.Char).Value = prod.ProductName == null ? "" : prod.ProductName;
			cmd.Parameters.Add("@Price", OleDbType.Numeric).Value = prod.Price;
            cmd.Parameters.Add("@Spec", OleDbType.Char).Value = prod.Spec == null ? "" : prod.Spec;
            cmd.Parameters.Add("@Unit", OleDbType.Char).Value = prod.Unit == null ? "" : prod.Unit;
            cmd.Parameters.Add("@IssueProductName", OleDbType.Char).Value = prod.IssueProductName == null ? "" : prod.IssueProductName;
            cmd.Parameters.Add("@TaxItem", OleDbType.Char).Value = taxitem;
            cmd.Parameters.Add("@TaxRate", OleDbType.Numeric).Value = prod.TaxRate;
            cmd.Parameters.Add("@IncludeTax", OleDbType.Boolean).Value = prod.IncludeTax;
			return cmd.ExecuteNonQuery();
		}
		
		/// <summary>
		/// Returns the row with the given ID as a DOProduct, or null when none exists; the reader
		/// is closed on both paths so the connection can run another command afterwards.
		/// </summary>
		public DOProduct FindDO(int productId)
        {
			// This select list orders columns differently from Find, so the ordinals below (Spec
			// at 3, Price at 4) belong to this query only.
			String sql = "select ProductId, ProductNr, ProductName, Spec,Price, Unit,IssueProductName,TaxItem,TaxRate,IncludeTax From tProduct where ProductId =?";
			OleDbCommand cmd = new OleDbCommand(sql, this.Conn);
			cmd.Parameters.Add("@ProductId", OleDbType.Integer).Value = productId;
			OleDbDataReader dr =  cmd.ExecuteReader();
			if(dr.Read())
            {
				DOProduct pro = new DOProduct(){
                    ProductId = dr.GetInt32(0),
                    ProductNr = dr.GetString(1),
                    ProductName = dr.GetString(2),
                    Spec = dr.GetString(3),
                    Price = dr.GetDouble(4),
                    Unit = dr.GetString(5),
                    IssueProductName = dr.GetString(6),
                    TaxItem = dr.GetString(7),
                    TaxRate = dr.GetDouble(8),
                    IncludeTax = dr.GetBoolean(9)
                };
				dr.Close();
				return pro;
			}
			dr.Close();
			return null;
		}
        /// <summary>
        /// Works like FindDO but matches on ProductNr as a Char parameter; when several rows share
        /// the number, only the first one read is returned.
        /// </summary>
        public DOProduct FindDOByNr(string productNr)
        {
			String sql = "select ProductId, ProductNr, ProductName, Spec,Price, Unit,IssueProductName,TaxItem,TaxRate,IncludeTax From tProduct where ProductNr =?";
			OleDbCommand cmd = new OleDbCommand(sql, this.Conn);
			cmd.Parameters.Add("@ProductNr", OleDbType.Char).Value = productNr;
			OleDbDataReader dr =  cmd.ExecuteReader();
			if(dr.Read())
            {
				DOProduct pro = new DOProduct(){
                    ProductId = dr.GetInt32(0),
                    ProductNr = dr.GetString(1),
                    ProductName = dr.GetString(2),
                    Spec = dr.GetString(3),
                    Price = dr.GetDouble(4),
                    Unit = dr.GetString(5),
                    IssueProductName = dr.GetString(6),
                    TaxItem = dr.GetString(7),
                    TaxRate = dr.GetDouble(8),
                    IncludeTax = dr.GetBoolean(9)
                };
				dr.Close();
				return pro;
			}
			dr.Close();
			return null;
		}
		
		/// <summary>
		/// Returns 0 without writing when no row has prod.ProductId, otherwise the count of rows
		/// the UPDATE reports.
		/// </summary>
		public int Update(DOProduct prod)
		{
            String taxitem = "";
            if (prod.TaxRate == 0.17)
                taxitem = "4001";
            else if (prod.TaxRate == 0.13)
                taxitem = "4002";
            else if (prod.TaxRate == 0.06)
                taxitem = "4003";
            else if (prod.TaxRate == 0.04)
                taxitem = "4004";

			if(prod.ProductName == null)
                prod.ProductName = "";

            DOProduct exists = this.FindDO(prod.ProductId);
            if (exists != null)
            {
                String sql = "update tProduct t set t.ProductNr = ?,t.ProductName = ?,t.Spec = ?"
                    + ",t.Price = ?,t.Unit = ?,t.IssueProductName = ?,t.TaxItem = ?"
                    + ",t.TaxRate = ?,t.IncludeTax = ?"
                    + " WHERE t.ProductId = ?";
                // Parameters follow the SET order and then the WHERE key, since OleDb binds each ?
                // by position; a null ProductNr, Spec, Unit or IssueProductName is written as "".
                OleDbCommand cmd = new OleDbCommand(sql, this.Conn);
                cmd.Parameters.Add("@ProductNr", OleDbType.Char).Value = prod.ProductNr == null ? "" : prod.ProductNr;
                cmd.Parameters.Add("@ProductName", OleDbType.Char).Value = prod.ProductName;
                cmd.Parameters.Add("@Spec", OleDbType.Char).Value = prod.Spec == null ? "" : prod.Spec;
                cmd.Parameters.Add("@Price", OleDbType.Numeric).Value = prod.Price;
                cmd.Parameters.Add("@Unit", OleDbType.Char).Value = prod.Unit == null ? "" : prod.Unit;
                cmd.Parameters.Add("@IssueProductName", OleDbType.Char).Value = prod.IssueProductName == null ? "" : prod.IssueProductName;
                cmd.Parameters.Add("@TaxItem", OleDbType.Char).Value = taxitem;
                cmd.Parameters.Add("@TaxRate", OleDbType.Numeric).Value = prod.TaxRate;
                cmd.Parameters.Add("@IncludeTax", OleDbType.Boolean).Value = prod.IncludeTax;
                cmd.Parameters.Add("@ProductId", OleDbType.Integer).Value = prod.ProductId;
                return cmd.ExecuteNonQuery();
            }
            else
                return 0;
		}
        /// <summary>
        /// Matches on product number rather than ID: an existing row with that number is updated in
        /// place and keeps its ProductId, otherwise a new row is inserted; either way the return is
        /// the affected row count from ExecuteNonQuery.
        /// </summary>
        public int InsertOrUpdate(DOProduct prod)
        {
            if (prod.ProductName == null)
                prod.ProductName = "";

            String taxitem = "";
            if (prod.TaxRate == 0.17)
                taxitem = "4001";
            else if (prod.TaxRate == 0.13)
                taxitem = "4002";
            else if (prod.TaxRate == 0.06)
                taxitem = "4003";
            else if (prod.TaxRate == 0.04)
                taxitem = "4004";

            String productNr="";
            // Double quotes are stripped before both the lookup and the write, so an input of
            // "A01" with its quote marks is matched and stored as A01; a null ProductNr throws
            // here.
            productNr = prod.ProductNr.Replace("\"", "");

            DOProduct exists = this.FindDOByNr(productNr);
            if (exists != null)
            {
                String sql = "update tProduct t set t.ProductNr = ?,t.ProductName = ?,t.Spec = ?"
                    + ",t.Price = ?,t.Unit = ?,t.IssueProductName = ?,t.TaxItem = ?"
                    + ",t.TaxRate = ?,t.IncludeTax = ?"
                    + " WHERE t.ProductId = ?";
                OleDbCommand cmd = new OleDbCommand(sql, this.Conn);
                cmd.Parameters.Add("@ProductNr", OleDbType.Char).Value = productNr;
                cmd.Parameters.Add("@ProductName", OleDbType.Char).Value = prod.ProductName;
                cmd.Parameters.Add("@Spec", OleDbType.Char).Value = prod.Spec == null ? "" : prod.Spec;
                cmd.Parameters.Add("@Price", OleDbType.Numeric).Value = prod.Price;
                cmd.Parameters.Add("@Unit", OleDbType.Char).Value = prod.Unit == null ? "" : prod.Unit;
                cmd.Parameters.Add("@IssueProductName", OleDbType.Char).Value = prod.IssueProductName == null ? "" : prod.IssueProductName;
                cmd.Parameters.Add("@TaxItem", OleDbType.Char).Value = taxitem;
                cmd.Parameters.Add("@TaxRate", OleDbType.Numeric).Value = prod.TaxRate;
                cmd.Parameters.Add("@IncludeTax", OleDbType.Boolean).Value = prod.IncludeTax;
                // The key comes from the found row, not from prod, so prod.ProductId plays no part
                // on this path.
                cmd.Parameters.Add("@ProductId", OleDbType.Integer).Value = exists.ProductId;
                return cmd.ExecuteNonQuery();
            }
            else
            {
                // The insert repeats the column order of Insert, and its parameters follow that
                // order.
                String sql = "insert into tProduct (ProductNr,ProductName,Price,Spec,Unit,IssueProductName,TaxItem,TaxRate,IncludeTax) values (?,?,?,?,?,?,?,?,?)";
                OleDbCommand cmd = new OleDbCommand(sql, this.Conn);
                cmd.Parameters.Add("@ProductNr", OleDbType.Char).Value = productNr;
                cmd.Parameters.Add("@ProductName", OleDbType.Char).Value = prod.ProductName;
                cmd.Parameters.Add("@Price", OleDbType.Numeric).Value = prod.Price;
                cmd.Parameters.Add("@Spec", OleDbType.Char).Value = prod.Spec == null ? "" : prod.Spec;
                cmd.Parameters.Add("@Unit", OleDbType.Char).Value = prod.Unit == null ? "" : prod.Unit;
                cmd.Parameters.Add("@IssueProductName", OleDbType.Char).Value = prod.IssueProductName == null ? "" : prod.IssueProductName;
                cmd.Parameters.Add("@TaxItem", OleDbType.Char).Value = taxitem;
                cmd.Parameters.Add("@TaxRate", OleDbType.Numeric).Value = prod.TaxRate;
                cmd.Parameters.Add("@IncludeTax", OleDbType.Boolean).Value = prod.IncludeTax;
                return cmd.ExecuteNonQuery();
            }
        }
		
		/// <summary>
		/// Deletes inside a ReadCommitted transaction and reports false only when the command
		/// throws, after rolling back; an ID with no row still commits and returns true because the
		/// affected row count is not checked.
		/// </summary>
		public Boolean Delete(int ProductId)
		{
			String sql = "delete from tProduct where ProductId=?";
			OleDbTransaction trans = Conn.BeginTransaction( IsolationLevel.ReadCommitted);
			OleDbCommand cmd = new OleDbCommand(sql, this.Conn);
			// A command on a connection with a pending local transaction must be given that
			// transaction explicitly, or executing it throws.
			cmd.Transaction = trans;
			cmd.Parameters.Add("@ProductId", OleDbType.Integer).Value = ProductId;
			try{
				cmd.ExecuteNonQuery();
			}catch{
				trans.Rollback();
				return false;
			}
			trans.Commit();
			return true;
		}
    }
}
