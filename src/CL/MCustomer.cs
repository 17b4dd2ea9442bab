/*
 * Reads and writes customer rows in tCustomer through OleDb commands on the Conn connection
 * inherited from CDBBase. Find and FindCusts build a select from a CSQLWhere filter and return a
 * DataSet or a list of DOCustomer, while FindDO and FindDOByNr fetch one row by id or by code and
 * return null when none matches. InsertOrUpdate looks a customer up by its code through FindDOByNr
 * and then updates or inserts, Update first confirms the id through FindDO, and Delete removes one
 * row inside its own transaction. Every statement uses ? markers, and OleDb binds parameters by
 * the order they are added, not by their names, so each Add sequence must follow the marker order
 * of its statement.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data.OleDb;
using System.Data;
using DorriVan.BL;

namespace DorriVan.CL
{
    class MCustomer : CDBBase
    {       
        //根据where查找业务单据 客户表
        public DataSet Find(CSQLWhere sqlWhere) 
        {
            // The select always returns nine columns in this fixed order under display aliases;
            // FindCusts uses the same text and reads these columns by position.
            string strSql = "select CustomerId as ID, CustomerNr as 编码 ,IssueName as 名称, CustomerName as 简码, CustomerTaxNr as 税号, CustomerAddressTel as 地址电话, CustomerBankNr as 银行帐号,CustEmail as 邮件地址,CustMemo as 备注 From tCustomer ";
            // The where text is appended only when the filter holds items, so an empty CSQLWhere
            // returns every customer row.
            if (sqlWhere.getSize() > 0)
            {
                strSql += sqlWhere.getSqlWhere() ;
            }
            OleDbCommand cmd = new OleDbCommand(strSql, this.Conn);
            // One parameter per filter item, in item order and with the item's own OleDb type, so
            // the markers in the where text must appear in the order the items were added.
            for(int i=0;i<sqlWhere.getSize();i++)
            {
                DOSQLWhere item = sqlWhere.getItem(i);
                cmd.Parameters.Add("@"+item.Name, item.DataType).Value = item.Value;
            }
            OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
            DataSet dataset = new DataSet();
            // The rows land in a table named tCustomer inside the new DataSet, and callers look
            // them up by that name.
            adapter.Fill(dataset, "tCustomer");
            return dataset;
        }  
        //根据where查找业务单据 客户表
		public List<DOCustomer> FindCusts(CSQLWhere sqlWhere)
		{
			List<DOCustomer> custs = new List<DOCustomer>();
			string strSql = "select CustomerId as ID, CustomerNr as 编码 ,IssueName as 名称, CustomerName as 简码, CustomerTaxNr as 税号, CustomerAddressTel as 地址电话, CustomerBankNr as 银行帐号,CustEmail as 邮件地址,CustMemo as 备注 From tCustomer ";
			if (sqlWhere.getSize() > 0)
			{
				strSql += sqlWhere.getSqlWhere();
			}
			OleDbCommand cmd = new OleDbCommand(strSql, this.Conn);
			for (int i = 0; i < sqlWhere.getSize(); i++)
			{
				DOSQLWhere item = sqlWhere.getItem(i);
				cmd.Parameters.Add("@" + item.Name, item.DataType).Value = item.Value;
			}
			// A filter that matches nothing gives an empty list, not null.
			OleDbDataReader reader = cmd.ExecuteReader();
			DOCustomer custDO = null;
			while (reader.Read())
			{
                custDO = new DOCustomer();
				// Indexes follow the aliased select: 2 is IssueName and 3 is CustomerName, the
				// reverse of FindDO's layout. Every column must hold a value, since GetInt32 and
				// GetString do not accept DBNull.
				custDO.CustomerId = reader.GetInt32(0);
				custDO.CustomerNr = reader.GetString(1);
				custDO.IssueName = reader.GetString(2);
				custDO.CustomerName = reader.GetString(3);
				custDO.CustomerTaxNr = reader.GetString(4);
				custDO.CustomerAddressTel = reader.GetString(5);
				custDO.CustomerBankNr = reader.GetString(6);
				custDO.CustEmail = reader.GetString(7);
				custDO.CustMemo = reader.GetString(8);
				custs.Add(custDO);
			}
			reader.Close();
			return custs;
		}
        //根据Id查找客户表
		public DOCustomer FindDO(int customerId)
		{
            // Column order here differs from Find: CustomerName is index 2 and IssueName index 6,
            // and the reads below follow this order.
            string strSql = "select CustomerId, CustomerNr, CustomerName, CustomerTaxNr, CustomerAddressTel, CustomerBankNr,IssueName,CustEmail,CustMemo From tCustomer where CustomerId =?";
            OleDbCommand cmd = new OleDbCommand(strSql, this.Conn);
            cmd.Parameters.Add("@CustomerId", OleDbType.Integer).Value = customerId;
            OleDbDataReader reader = cmd.ExecuteReader();
            // Only the first row is read; without a match the reader is closed and null is
            // returned.
            if (reader.Read())
            {
                DOCustomer custDO = new DOCustomer();
                custDO.CustomerId = reader.GetInt32(0);
                custDO.CustomerNr = reader.GetString(1);
                custDO.CustomerName = reader.GetString(2);
                custDO.CustomerTaxNr = reader.GetString(3);
                custDO.CustomerAddressTel = reader.GetString(4);
                custDO.CustomerBankNr = reader.GetString(5);
                custDO.IssueName = reader.GetString(6);
                custDO.CustEmail = reader.GetString(7);
                custDO.CustMemo = reader.GetString(8);
                reader.Close();
                return custDO;
            }
            reader.Close();
            return null;
        }
        //根据Nr查找客户表
		public DOCustomer FindDOByNr(string customerNr)
		{
			// Same column layout as FindDO, matched on the code instead of the id; if several rows
			// share a code, only the first one returned is used.
			string strSql = "select CustomerId, CustomerNr, CustomerName, CustomerTaxNr, CustomerAddressTel, CustomerBankNr,IssueName,CustEmail,CustMemo From tCustomer where CustomerNr =?";
			OleDbCommand cmd = new OleDbCommand(strSql, this.Conn);
			cmd.Parameters.Add("@CustomerNr", OleDbType.Char).Value = customerNr;
			OleDbDataReader reader = cmd.ExecuteReader();
			if (reader.Read())
			{
				DOCustomer custDO = new DOCustomer();
				custDO.CustomerId = reader.GetInt32(0);
				custDO.CustomerNr = reader.GetString(1);
				custDO.CustomerName = reader.GetString(2);
				custDO.CustomerTaxNr = reader.GetString(3);
				custDO.CustomerAddressTel = reader.GetString(4);
				custDO.CustomerBankNr = reader.GetString(5);
				custDO.IssueName = reader.GetString(6);
				custDO.CustEmail = reader.GetString(7);
				custDO.CustMemo = reader.GetString(8);
				reader.Close();
				return custDO;
			}
			reader.Close();
			return null;
		}

    
        //插入客户表
		public int InsertOrUpdate(DOCustomer d)
		{
			// Double quotes are stripped from the code before both the lookup and the write, so a
			// code given as "C01" with quotes finds and stores C01. CustomerNr must not be null,
			// because Replace is called on it.
			string cnr = "";
			cnr = d.CustomerNr.Replace("\"", "");
			DOCustomer old = FindDOByNr(cnr);
			// This sets the field on the caller's object, so a null name is written as an empty
			// string.
			if (d.CustomerName == null) d.CustomerName = "";
			string atr = "";
			// A null CustomerAddressTel is stored as an empty string, like the other optional fields.
			atr = (d.CustomerAddressTel ?? "").Replace("\"", "");
			// An existing code updates the row found by that code. A new code inserts a row.
			// Both paths return the affected row count.
			if (old != null)
			{
				// The row is chosen by old.CustomerId, the id found through the code, so
				// d.CustomerId plays no part on this path.
				string strSql = "update tCustomer t set t.CustomerNr = ?,t.CustomerName = ?"
					+ ",t.IssueName = ?,t.CustomerTaxNr = ?"
					+ ",t.CustomerAddressTel = ?,t.CustEmail = ?"
					+ ",t.CustomerBankNr = ?,t.CustMemo = ?"
					+ " WHERE t.CustomerId = ?";
				OleDbCommand cmd = new OleDbCommand(strSql, this.Conn);
				// Parameter order follows the SET list, which puts CustEmail before
				// CustomerBankNr, and ends with the id for the WHERE marker.
				cmd.Parameters.Add("@CustomerNr", OleDbType.Char).Value = cnr;
				cmd.Parameters.Add("@CustomerName", OleDbType.Char).Value = d.CustomerName;
				cmd.Parameters.Add("@IssueName", OleDbType.Char).Value = d.IssueName ?? "";
				cmd.Parameters.Add("@CustomerTaxNr", OleDbType.Char).Value = d.CustomerTaxNr ?? "";
				cmd.Parameters.Add("@CustomerAddressTel", OleDbType.Char).Value = atr;
				cmd.Parameters.Add("@CustEmail", OleDbType.Char).Value = d.CustEmail ?? "";
				cmd.Parameters.Add("@CustomerBankNr", OleDbType.Char).Value = d.CustomerBankNr ?? "";
				cmd.Parameters.Add("@CustMemo", OleDbType.Char).Value = d.CustMemo ?? "";
				cmd.Parameters.Add("@CustomerId", OleDbType.Integer).Value = old.CustomerId;
				return cmd.ExecuteNonQuery();
			}
			else
			{
				// This column list puts CustomerBankNr before CustEmail, and the Add calls below
				// follow that order; the id column gets no value here.
				string strSql = "insert into tCustomer (CustomerNr,CustomerName,IssueName,CustomerTaxNr, CustomerAddressTel, CustomerBankNr,CustEmail,CustMemo) values (?,?,?,?,?,?,?,?)";
				OleDbCommand cmd = new OleDbCommand(strSql, this.Conn);
				cmd.Parameters.Add("@CustomerNr", OleDbType.Char).Value = cnr;
				cmd.Parameters.Add("@CustomerName", OleDbType.Char).Value = d.CustomerName;
				cmd.Parameters.Add("@IssueName", OleDbType.Char).Value = d.IssueName ?? "";
				cmd.Parameters.Add("@CustomerTaxNr", OleDbType.Char).Value = d.CustomerTaxNr == null ? "":d.CustomerTaxNr;
				cmd.Parameters.Add("@CustomerAddressTel", OleDbType.Char).Value = atr;
				cmd.Parameters.Add("@CustomerBankNr", OleDbType.Char).Value = d.CustomerBankNr ?? "";
                cmd.Parameters.Add("@CustEmail", OleDbType.Char).Value = d.CustEmail ?? "";
				cmd.Parameters.Add("@CustMemo", OleDbType.Char).Value = d.CustMemo ?? "";
				return cmd.ExecuteNonQuery();
			}
		}
        //新增客户表
		public int Insert(DOCustomer d)
		{
			// Unlike InsertOrUpdate, there is no lookup by code and no quote stripping; CustomerNr
			// is written as given.
			if (d.CustomerName == null) d.CustomerName = "";
            string strSql = "insert into tCustomer (CustomerNr,CustomerName,IssueName,CustomerTaxNr, CustomerAddressTel, CustomerBankNr,CustEmail,CustMemo) values (?,?,?,?,?,?,?,?)";
            OleDbCommand cmd = new OleDbCommand(strSql, this.Conn);
            cmd.Parameters.Add("@CustomerNr", OleDbType.Char).Value = d.CustomerNr;
            cmd.Parameters.Add("@CustomerName", OleDbType.Char).Value = d.CustomerName;
            // Null optional fields are written here as a single space, where InsertOrUpdate and
            // Update write an empty string.
            cmd.Parameters.Add("@IssueName", OleDbType.Char).Value =d.IssueName == null ? " ":d.IssueName;
            cmd.Parameters.Add("@CustomerTaxNr", OleDbType.Char).Value = d.CustomerTaxNr == null?" ":d.CustomerTaxNr;
            cmd.Parameters.Add("@CustomerAddressTel", OleDbType.Char).Value = d.CustomerAddressTel == null ? " ":d.CustomerAddressTel;
            cmd.Parameters.Add("@CustomerBankNr", OleDbType.Char).Value = d.CustomerBankNr== null ? " ":d.CustomerBankNr;
            cmd.Parameters.Add("@CustEmail", OleDbType.Char).Value = d.CustEmail == null ? " " : d.CustEmail;
            cmd.Parameters.Add("@CustMemo", OleDbType.Char).Value =d.CustMemo == null ? " ":d.CustMemo;
            return cmd.ExecuteNonQuery();
        }
        //更新客户表
        public int Update(DOCustomer d)
        {
            // Both fields are set on the caller's object, so after the call a null name or tax
            // number reads as an empty string.
            if (d.CustomerName == null) d.CustomerName = "";
            if (d.CustomerTaxNr == null) d.CustomerTaxNr = "";
            // The id must already exist: a missing id returns 0 without running any update, and
            // callers read 0 as nothing changed.
            DOCustomer old = this.FindDO(d.CustomerId);
            if (old != null)
            {
            string strSql = "update tCustomer t set t.CustomerNr = ?,t.CustomerName = ?"
                    + ",t.IssueName = ?"
                    + ",t.CustomerTaxNr = ?,t.CustomerAddressTel = ?"
                    + ",t.CustEmail = ?,t.CustomerBankNr = ?"
                    + ",t.CustMemo = ? WHERE t.CustomerId = ?";
                OleDbCommand cmd = new OleDbCommand(strSql, this.Conn);
                // Null optional fields become empty strings; parameter order follows the SET list,
                // with CustEmail before CustomerBankNr, and then the id.
                cmd.Parameters.Add("@CustomerNr", OleDbType.Char).Value = d.CustomerNr ?? "";
                cmd.Parameters.Add("@CustomerName", OleDbType.Char).Value = d.CustomerName;
                cmd.Parameters.Add("@IssueName", OleDbType.Char).Value = d.IssueName ?? "";
                cmd.Parameters.Add("@CustomerTaxNr", OleDbType.Char).Value = d.CustomerTaxNr;
                cmd.Parameters.Add("@CustomerAddressTel", OleDbType.Char).Value = d.CustomerAddressTel ?? "";
                cmd.Parameters.Add("@CustEmail", OleDbType.Char).Value = d.CustEmail ?? "";
                cmd.Parameters.Add("@CustomerBankNr", OleDbType.Char).Value = d.CustomerBankNr ?? "";
                cmd.Parameters.Add("@CustMemo", OleDbType.Char).Value = d.CustMemo ?? "";
                cmd.Parameters.Add("@CustomerId", OleDbType.Integer).Value = d.CustomerId;
                return cmd.ExecuteNonQuery();
            }
            else
                return 0;
        }
        //删除客户表数据
        public bool Delete(int CustomerId)
        {
            string strSql = "delete from tCustomer where CustomerId=?";
            // An exception rolls the delete back and returns false. Otherwise it commits and
            // returns true, even when no row had that id.
            OleDbTransaction transaction = this.Conn.BeginTransaction(IsolationLevel.ReadCommitted);
            OleDbCommand cmd = new OleDbCommand(strSql, this.Conn);
            cmd.Transaction = transaction;
            cmd.Parameters.Add("@CustomerId", OleDbType.Integer).Value = CustomerId;
            try { cmd.ExecuteNonQuery(); }
            catch { transaction.Rollback(); return false; }
            transaction.Commit();
            return true;
        }  
    }
}
