/*
 * Reads invoices and their line items from tInvoice and tInvoiceItem, and writes a new invoice
 * with its items as one transaction. FindInvs and FindInvByKey map the same fourteen-column select
 * into DOInvoice objects, one for a filter and one for the key made of code, number and type.
 * FindItem returns the lines whose Id equals an invoice's Id. InsertInv inserts the header, reads
 * back its Id by that same three-part key, then inserts each item with that Id, and commits only
 * when every statement affected exactly one row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data;
using System.Data.OleDb;
using DorriVan.BL;

namespace DorriVan.CL
{
    class MInvoice : CDBBase
    {
        //根据where查找业务单据 发票表
		public List<DOInvoice> FindInvs(CSQLWhere sqlWhere)
		{
            List<DOInvoice> invs = new List<DOInvoice>();
            // The where text from getSqlWhere is appended without checking the item count, and
            // each filter item adds one parameter in item order.
            string strSql = "select InvCode as 发票代码,InvNr as 发票号码, InvType as 发票类型, InvDate as 发票日期,CustName as 客户名称,CustTaxCode as 客户税号,CustAddrTel as 地址电话,CustBankNr as 银行账号, DocNr as 单据号,TotalValue as 总金额,TotalTax as 总税额,IsRefund as 退票,IsCancel as 作废,Id as ID From tInvoice " + sqlWhere.getSqlWhere();
            OleDbCommand cmd = new OleDbCommand(strSql, this.Conn);
            for (int i = 0; i < sqlWhere.getSize(); i++)
            {
                DOSQLWhere item = sqlWhere.getItem(i);
                cmd.Parameters.Add("@" + item.Name, item.DataType).Value = item.Value;
            }
            // Columns are read by index in the select's order, with InvNr and InvType as 32-bit
            // integers and the totals as doubles; every column must be non-null, since the typed
            // getters do not accept DBNull.
            OleDbDataReader reader = cmd.ExecuteReader();
            DOInvoice invDO=null;
            while (reader.Read())
            {
                invDO = new DOInvoice();
                invDO.InvCode = reader.GetString(0);
                invDO.InvNr = reader.GetInt32(1);
                invDO.InvType = reader.GetInt32(2);
                invDO.InvDate = reader.GetDateTime(3);
                invDO.CustName = reader.GetString(4);
                invDO.CustTaxCode = reader.GetString(5); 
                invDO.CustAddrTel = reader.GetString(6);
                invDO.CustBankNr = reader.GetString(7);
                invDO.DocNr = reader.GetString(8);
                invDO.totalValue = reader.GetDouble(9);
                invDO.totalTax = reader.GetDouble(10);
                invDO.IsRefund = reader.GetBoolean(11);
                invDO.IsCancel = reader.GetBoolean(12);
                invDO.Id = reader.GetInt32(13);
                invs.Add(invDO);
            }
            reader.Close();
            return invs;
        }

		/// <summary>
		/// The three values bind in the order they are added, which matches the markers in the
		/// WHERE clause. Without a match the result is null; with several matches only the first
		/// row is returned.
		/// </summary>
		public DOInvoice FindInvByKey(string invCode, int invNr, int invType)
		{
			string strSql ="select InvCode as 发票代码,InvNr as 发票号码, InvType as 发票类型, InvDate as 发票日期,CustName as 客户名称,CustTaxCode as 客户税号,CustAddrTel as 地址电话,CustBankNr as 银行账号, DocNr as 单据号,TotalValue as 总金额,TotalTax as 总税额,IsRefund as 退票,IsCancel as 作废,Id as ID From tInvoice where InvCode=@InvCode and InvNr=@InvNr and InvType=@InvType ";
			OleDbCommand cmd = new OleDbCommand(strSql, this.Conn);
			cmd.Parameters.Add("@InvCode", OleDbType.Char).Value = invCode;
			cmd.Parameters.Add("@InvNr", OleDbType.Integer).Value = invNr;
			cmd.Parameters.Add("@InvType", OleDbType.Integer).Value = invType;
			OleDbDataReader reader = cmd.ExecuteReader();
			if (reader.Read())
			{
				DOInvoice invDO = new DOInvoice();
				invDO.InvCode = reader.GetString(0);
				invDO.InvNr = reader.GetInt32(1);
				invDO.InvType = reader.GetInt32(2);
				invDO.InvDate = reader.GetDateTime(3);
				invDO.CustName = reader.GetString(4);
				invDO.CustTaxCode = reader.GetString(5); 
                invDO.CustAddrTel = reader.GetString(6);
                invDO.CustBankNr = reader.GetString(7);
				invDO.DocNr = reader.GetString(8);
				invDO.totalValue = reader.GetDouble(9);
				invDO.totalTax = reader.GetDouble(10);
				invDO.IsRefund = reader.GetBoolean(11);
				invDO.IsCancel = reader.GetBoolean(12);
				invDO.Id = reader.GetInt32(13);
				reader.Close();
				return invDO;
			}
			reader.Close();
			return null;
		}

        public List<DOInvoiceItem> FindItem(int invId)
        {
            List<DOInvoiceItem> items = new List<DOInvoiceItem>();
            // Items point to their invoice through their own Id column, which holds the invoice's
            // Id, so all lines of one invoice share that value and Sequence tells them apart.
            string strSql = "select Id, Sequence, ItemName, Spec,Unit,Qty,Price,[Money], TaxRate,Tax From tInvoiceItem where Id=?";
            OleDbCommand cmd = new OleDbCommand(strSql, this.Conn);
            cmd.Parameters.Add("@Id", OleDbType.Integer).Value = invId;
            OleDbDataReader reader = cmd.ExecuteReader();
            // An invoice id with no items yields an empty list.
            while (reader.Read())
            {
                DOInvoiceItem item = new DOInvoiceItem();
                item.Id = reader.GetInt32(0);
                item.Sequence = reader.GetInt32(1);
                item.ItemName = reader.GetString(2);
                item.Spec = reader.GetString(3);
                item.Unit = reader.GetString(4);
                item.Qty = reader.GetDouble(5);
                item.Price = reader.GetDouble(6);
                item.Money = reader.GetDouble(7);
                item.TaxRate = reader.GetDouble(8);
                item.Tax = reader.GetDouble(9);
                items.Add(item);
            }
            reader.Close();
            return items;
        }

        public bool InsertInv(DOInvoice doc, List<DOInvoiceItem> docItem)
        {
            // Null arguments or an empty item list throw before any database work, so this method
            // never writes an invoice without lines.
            if (doc == null || docItem == null || docItem.Count == 0)
                throw new Exception("insert 对象不得为空！");
            string strDocSql = "insert into tInvoice (InvCode, InvNr, InvType,CustName,CustTaxCode,CustBankNr,CustAddrTel,InvDate,DocNr,TotalValue,TotalTax,CreateDate,IsCancel,IsRefund,[Memo],Kpr,Fhr,Skr,Xfmc,Xfsh,Xfyhzh,Xfdzdh)  values (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
            string strItemSql = "insert into tInvoiceItem (Sequence,Id, ItemName, Spec,Unit,Qty,Price,[Money], TaxRate,Tax) values (?,?,?,?,?,?,?,?,?,?)";
            OleDbCommand cmd = new OleDbCommand(strDocSql, this.Conn);
            // The transaction is attached before the first execute, and every later statement
            // reuses this same command, so all of them run inside it.
            OleDbTransaction transaction = this.Conn.BeginTransaction(IsolationLevel.ReadCommitted);
            cmd.Transaction = transaction;
            cmd.Parameters.Add("@InvCode", OleDbType.Char).Value = doc.InvCode;
            cmd.Parameters.Add("@InvNr", OleDbType.Integer).Value = doc.InvNr;
            cmd.Parameters.Add("@InvType", OleDbType.Integer).Value = doc.InvType;
            cmd.Parameters.Add("@CustName", OleDbType.Char).Value = doc.CustName;
            cmd.Parameters.Add("@CustTaxCode", OleDbType.Char).Value = doc.CustTaxCode;
            cmd.Parameters.Add("@CustBankNr", OleDbType.Char).Value = doc.CustBankNr;
            cmd.Parameters.Add("@CustAddrTel", OleDbType.Char).Value = doc.CustAddrTel;
            cmd.Parameters.Add("@InvDate", OleDbType.Date).Value = doc.InvDate;
            cmd.Parameters.Add("@DocNr", OleDbType.Char).Value = doc.DocNr;
            cmd.Parameters.Add("@TotalValue", OleDbType.Double).Value = doc.TotalValue;
            cmd.Parameters.Add("@TotalTax", OleDbType.Double).Value = doc.TotalTax;
            // CreateDate comes from the local clock at insert time, not from the invoice.
            cmd.Parameters.Add("@CreateDate", OleDbType.Date).Value = DateTime.Now;
            cmd.Parameters.Add("@IsCancel", OleDbType.Boolean).Value = doc.IsCancel;
            cmd.Parameters.Add("@IsRefund", OleDbType.Boolean).Value = doc.IsRefund;
            // Memo and the remaining text fields become a single space when null or empty, while
            // the customer fields above are passed through unchanged.
            cmd.Parameters.Add("@Memo", OleDbType.Char).Value = doc.Memo != null && doc.Memo.Length > 0 ? doc.Memo : " ";
            cmd.Parameters.Add("@Kpr", OleDbType.Char).Value = doc.Kpr != null && doc.Kpr.Length > 0 ? doc.Kpr : " ";
            cmd.Parameters.Add("@Fhr", OleDbType.Char).Value = doc.Fhr != null && doc.Fhr.Length > 0 ? doc.Fhr : " ";
            cmd.Parameters.Add("@Skr", OleDbType.Char).Value = doc.Skr != null && doc.Skr.Length > 0 ? doc.Skr : " ";
            cmd.Parameters.Add("@Xfmc", OleDbType.Char).Value = doc.Xfmc != null && doc.Xfmc.Length > 0 ? doc.Xfmc : " ";
            cmd.Parameters.Add("@Xfsh", OleDbType.Char).Value = doc.Xfsh != null && doc.Xfsh.Length > 0 ? doc.Xfsh : " ";
            cmd.Parameters.Add("@Xfyhzh", OleDbType.Char).Value = doc.Xfyhzh != null && doc.Xfyhzh.Length > 0 ? doc.Xfyhzh : " ";
            cmd.Parameters.Add("@Xfdzdh", OleDbType.Char).Value = doc.Xfdzdh != null && doc.Xfdzdh.Length > 0 ? doc.Xfdzdh : " ";

            try
            {
                // A count other than one rolls back and returns false instead of throwing.
                if (cmd.ExecuteNonQuery() != 1) { transaction.Rollback(); return false; }
                // The new row's Id is read back by its code, number and type, so that key should
                // identify one row. If nothing comes back, id stays 0 and the items are written
                // with 0.
                string strFetchId = "select Id as ID From tInvoice where InvCode=@InvCode and InvNr=@InvNr and InvType=@InvType ";
                cmd.Parameters.Add("@InvCode", OleDbType.Char).Value = doc.InvCode;
                cmd.Parameters.Add("@InvNr", OleDbType.Integer).Value = doc.InvNr;
                cmd.Parameters.Add("@InvType", OleDbType.Integer).Value = doc.InvType;
                cmd.CommandText = strFetchId;
                OleDbDataReader reader = cmd.ExecuteReader();
                int id = 0;
                if (reader.Read())
                {
                    id = reader.GetInt32(0);
                }
                reader.Close();
                // From here the command runs the item insert. Parameters are cleared and rebuilt
                // for each item, so every execute carries only the ten values of one line, ordered
                // Sequence then Id to match the column list.
                cmd.CommandText = strItemSql;//准备item的插入
                for (int i = 0; i < docItem.Count; i++)
                {
                    DOInvoiceItem item = docItem[i];
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@Sequence", OleDbType.Integer).Value = item.Sequence;
                    cmd.Parameters.Add("@Id", OleDbType.Integer).Value = id;
                    cmd.Parameters.Add("@ItemName", OleDbType.Char).Value = item.ItemName;
                    // Spec becomes a space when null or empty; ItemName and Unit are written as
                    // given.
                    cmd.Parameters.Add("@Spec", OleDbType.Char).Value = item.Spec != null && !item.Spec.Equals("") ? item.Spec : " ";
                    cmd.Parameters.Add("@Unit", OleDbType.Char).Value = item.Unit;
                    cmd.Parameters.Add("@Qty", OleDbType.Double).Value = item.Qty;
                    cmd.Parameters.Add("@Price", OleDbType.Double).Value = item.Price;
                    cmd.Parameters.Add("@Money", OleDbType.Double).Value = item.Money;
                    cmd.Parameters.Add("@TaxRate", OleDbType.Double).Value = item.TaxRate;
                    cmd.Parameters.Add("@Tax", OleDbType.Double).Value = item.Tax;
                    // One item that does not insert exactly one row undoes the header and every
                    // earlier item.
                    if (cmd.ExecuteNonQuery() != 1) { transaction.Rollback(); return false; }
                }
                transaction.Commit();
            }
            catch (Exception ex)
            {
                // After a rollback the original exception is rethrown as it was. If the rollback
                // fails too, its message is thrown with the original exception as the inner one.
                try
                {
                    transaction.Rollback();
                }
                catch (Exception exrb)
                {
                    throw new Exception(exrb.Message, ex);
                }
                throw;
            }
            // true is reached only after the commit.
            return true;
        }
    }
}
