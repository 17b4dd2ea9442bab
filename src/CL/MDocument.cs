/*
 * Reads and writes documents and their line items in the tDocument and tDocumentItem tables
 * through the Conn connection inherited from CDBBase. Queries either fill a DataSet whose columns
 * carry Chinese display headers, or read rows by column position into DODocument and
 * DODocumentItem objects. Filters come from a CSQLWhere: its where text is appended to the select,
 * and its items are bound as parameters in list order. Inserts, deletes and the issued flag each
 * run in their own transaction on Conn. ExecuteReader and BeginTransaction need Conn already open,
 * so callers must open it before using those methods.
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
    class MDocument : CDBBase
    {
        /// <summary>
        /// Returns one table named "tDocument" with display-header columns, for binding to a grid;
        /// unlike FindDocs it does not select the Issued column.
        /// </summary>
        public DataSet Find(CSQLWhere sqlWhere)
        {
            // The text from getSqlWhere is appended right after the table name as it stands, so
            // whatever it returns must be valid SQL at that spot.
            String sqlText = "select DocumentNr as 单据编号, InvoiceType as 发票类型, CreateDate as 单据日期,"
            + "CustomerNr as 客户编码, CustomerName as 客户名称,CustomerTaxNr as 客户税号,"
            + "CustomerAddressTel as 客户地址电话,CustomerBankAccountNr as 客户银行账号, "
            + "[Memo] as 备注,Payee as 收款人,Checker as 复核人,TaxRate as 税率,IncludeTax as 是否含税,"
            + "DocumentId as ID From tDocument " + sqlWhere.getSqlWhere();

            OleDbCommand myCommand1 = new OleDbCommand(sqlText, Conn);
            // OleDb binds ? markers by position, not by name, so the CSQLWhere items must be
            // stored in the same order as their markers in the where text; the "@" name is only a
            // label.
            for (int i=0;i<sqlWhere.getSize();i++)
            {
                DOSQLWhere sWhere = sqlWhere.getItem(i);
                myCommand1.Parameters.Add("@" + sWhere.Name, sWhere.DataType).Value = sWhere.Value;
            }
            OleDbDataAdapter myAdapter = new OleDbDataAdapter(myCommand1);
            DataSet ds = new DataSet();
            // Fill opens Conn itself if it is closed and closes it again afterwards, so this
            // method also works on a closed connection.
            myAdapter.Fill(ds, "tDocument");
            return ds;

        }

        /// <summary>
        /// Builds one DODocument per matching row and returns an empty list when nothing matches.
        /// </summary>
        public List<DODocument> FindDocs(CSQLWhere sqlWhere)
        {
            List<DODocument> docList = new List<DODocument>();
              String sqlText = "select DocumentNr as 单据编号, InvoiceType as 发票类型, CreateDate as 单据日期,"
            + "CustomerNr as 客户编码, CustomerName as 客户名称,CustomerTaxNr as 客户税号,"
            + "CustomerAddressTel as 客户地址电话,CustomerBankAccountNr as 客户银行账号, "
            + "[Memo] as 备注,Payee as 收款人,Checker as 复核人,TaxRate as 税率,IncludeTax as 是否含税,Issued as 已开票, "
            + "DocumentId as ID From tDocument " + sqlWhere.getSqlWhere();

            OleDbCommand myCommand1 = new OleDbCommand(sqlText, Conn);
            for (int i = 0; i < sqlWhere.getSize(); i++)
            {
                DOSQLWhere sWhere = sqlWhere.getItem(i);
                myCommand1.Parameters.Add("@" + sWhere.Name, sWhere.DataType).Value = sWhere.Value;
            }

            // The reader holds the connection until it is closed at the end of the loop; no other
            // command can run on Conn while it is open.
            OleDbDataReader dr = myCommand1.ExecuteReader();
            DODocument doc = null;
            while (dr.Read())
            {
                doc = new DODocument();
                // Indexes 0 to 14 follow the select list order, so adding or moving a column in
                // the SQL shifts every later index. GetString and the other typed getters throw on
                // DBNull, so a null in any column makes the whole call throw.
                doc.DocumentNr = dr.GetString(0);
                doc.InvoiceType = dr.GetInt32(1);
                doc.CreateDate = dr.GetDateTime(2);
                doc.CustomerNr=dr.GetString(3);
                doc.CustomerName = dr.GetString(4);
                doc.CustomerTaxNr = dr.GetString(5);
                doc.CustomerAddressTel = dr.GetString(6);
                doc.CustomerBankAccountNr = dr.GetString(7);
                doc.Memo = dr.GetString(8);
                doc.Payee = dr.GetString(9);
                doc.Checker = dr.GetString(10);
                doc.TaxRate = dr.GetDouble(11);
                doc.IncludeTax = dr.GetBoolean(12);
                doc.Issued = dr.GetBoolean(13);
                doc.DocumentId = dr.GetInt32(14);
                docList.Add(doc);
            }
            dr.Close();
            return docList;
        }

        /// <summary>
        /// Looks up one document by exact DocumentNr and returns it, or null when no row matches.
        /// </summary>
        public DODocument FindDoc(string docNr)
        {
            String sqlText 
                = "select DocumentId,DocumentNr, InvoiceType,CustomerNr, CustomerName,CustomerTaxNr,"
                + "CustomerAddressTel,CustomerBankAccountNr, [Memo],Payee,Checker,TaxRate,IncludeTax,CreateDate,Issued From tDocument where DocumentNr=?";

            OleDbCommand myCommand1 = new OleDbCommand(sqlText, Conn);
            // There is a single ? marker, so this one parameter fills it whatever its name.
            myCommand1.Parameters.Add("@DocumentNr",OleDbType.Char).Value=docNr;
            OleDbDataReader dr = myCommand1.ExecuteReader();

            // Only the first row is read; any later rows with the same number are ignored.
            if (dr.Read())
            {
                // Column indexes here follow this method's own select list, which orders the
                // columns differently from FindDocs (DocumentId is 0 here but 14 there).
                DODocument doc = new DODocument()
                {
                     DocumentId=dr.GetInt32(0),
                     DocumentNr= dr.GetString(1),
                     InvoiceType=dr.GetInt32(2),
                     CustomerNr=dr.GetString(3),
                     CustomerName=dr.GetString(4),
                     CustomerTaxNr=dr.GetString(5),
                     CustomerAddressTel=dr.GetString(6),
                     CustomerBankAccountNr=dr.GetString(7),
                     Memo = dr.GetString(8),
                     Payee=dr.GetString(9),
                     Checker = dr.GetString(10),
                     TaxRate = dr.GetDouble(11),
                     IncludeTax=dr.GetBoolean(12),
                     CreateDate=dr.GetDateTime(13),
                     Issued=dr.GetBoolean(14)
                };

                // The reader is closed on both the found and the not-found path before returning,
                // which frees the connection for the next command.
                dr.Close();
                return doc;
            }
            dr.Close();
            return null ;
        }


        /// <summary>
        /// Returns every item row of one document in whatever order the database yields, since the
        /// SQL has no ORDER BY; the list is empty when the document has no items.
        /// </summary>
        public List<DODocumentItem> FindItem(string docNr)
        {
            List<DODocumentItem> docItemList = new List<DODocumentItem>();
            String sqlText
                = "select DocumentNr, Sequence, ProductNr, ProductName,Price,Spec, Unit,"
          + "Quantity,[Money], Tax,IncludeTax,TaxItem,IsDiscountLine,TaxRate,DisValue,DisRate,DisTax,DisCount"
                + " From tDocumentItem where DocumentNr=?";

            OleDbCommand myCommand1 = new OleDbCommand(sqlText, Conn);
            myCommand1.Parameters.Add("@DocumentNr", OleDbType.Char).Value = docNr;

            OleDbDataReader dr = myCommand1.ExecuteReader();
            while (dr.Read())
            {
                DODocumentItem doItem = new DODocumentItem();
                    // Indexes 0 to 17 follow this select list. This order differs from the insert
                    // column list; for example Price is index 4 here but comes after Quantity in
                    // InsertDoc.
                    doItem.DocumentNr = dr.GetString(0);
                    doItem.Sequence = dr.GetInt32(1);
                    doItem.ProductNr = dr.GetString(2);
                    doItem.ProductName = dr.GetString(3);
                    doItem.Price = dr.GetDouble(4);
                    doItem.Spec = dr.GetString(5);
                    doItem.Unit = dr.GetString(6);
                    doItem.Quantity = dr.GetDouble(7);
                    doItem.Money = dr.GetDouble(8);
                    doItem.Tax = dr.GetDouble(9);
                    doItem.IncludeTax = dr.GetBoolean(10);
                    doItem.TaxItem = dr.GetString(11);
                    doItem.IsDiscountLine = dr.GetBoolean(12);
                    doItem.TaxRate = dr.GetDouble(13);
                    doItem.DisValue = dr.GetDouble(14);
                    doItem.DisRate = dr.GetDouble(15);
                    doItem.DisTax = dr.GetDouble(16);
                    doItem.DisCount = dr.GetDouble(17);
                docItemList.Add(doItem);
            }
            dr.Close();


            return docItemList;
        }


        /// <summary>
        /// Returns the items of one document as a table named "tDocumentItem" with display headers;
        /// the discount columns DisValue to DisCount are not selected.
        /// </summary>
        public DataSet FindItemByDocNr(string docNr)
        {
            String sqlText = "select Sequence as 序列号,DocumentNr as 单据编号, ProductNr as 商品编码, "
            + "ProductName as 商品名称,Spec as 规格型号, Unit as 计量单位,Quantity as 数量,Price as 单价,[Money] as 金额, "
            + "Tax as 税额,IncludeTax as 是否含税,TaxItem as 商品税目,TaxRate as 商品税率,IsDiscountLine as 折扣行"
            + " From tDocumentItem where DocumentNr=?";

            OleDbCommand myCommand1 = new OleDbCommand(sqlText, Conn);
            myCommand1.Parameters.Add("@DocumentNr", OleDbType.Char).Value = docNr;

            OleDbDataAdapter myAdapter = new OleDbDataAdapter(myCommand1);
            DataSet ds = new DataSet();
            myAdapter.Fill(ds, "tDocumentItem");
            return ds;
        }

        /// <summary>
        /// The LEFT JOIN keeps documents that have no items, and it lets the where text filter on
        /// item columns. The join gives one row per item, and DISTINCT folds these back to one row
        /// per document because only document columns are selected.
        /// </summary>
        public DataSet FindWithItem(CSQLWhere cs)
        {
            String sqlText=
            "select DISTINCT tDocument.DocumentNr, tDocument.InvoiceType, "
             + "tDocument.CreateDate, tDocument.CustomerName, tDocument.Memo,"
             + "tDocument.[DiscountValue],tDocument.[DiscountTax],tDocument.[DiscountRate],"
             + "tDocument.[TaxRate],tDocument.IncludeTax "
             + "From tDocument LEFT JOIN tDocumentItem on tDocument.DocumentNr=tDocumentItem.DocumentNr "
             + cs.getSqlWhere();

            OleDbCommand myCommand1 = new OleDbCommand(sqlText, Conn);
            for (int i = 0; i < cs.getSize(); i++)
            {
                DOSQLWhere sWhere = cs.getItem(i);
                myCommand1.Parameters.Add("@" + sWhere.Name, sWhere.DataType).Value = sWhere.Value;
            }
            // The result table is named "tDocument" even though it also carries discount columns
            // that Find does not select.
            OleDbDataAdapter myAdapter = new OleDbDataAdapter(myCommand1);
            DataSet ds = new DataSet();
            myAdapter.Fill(ds, "tDocument");
            return ds;

        }


        /// <summary>
        /// Writes the header row and then every item in one transaction. It returns true after
        /// commit and false after rollback when any insert affects other than one row. Exceptions
        /// roll back and are thrown again.
        /// </summary>
        public bool InsertDoc(DODocument doc, List<DODocumentItem> docItem)
        {
            // A document with no item lines is rejected here, before any transaction starts.
            if (doc == null || docItem == null || docItem.Count == 0)
            {
                throw new Exception("insert 对象不得为空！");
            }
           
            String sqlText = 
            "insert into tDocument (DocumentNr, InvoiceType, CreateDate,CustomerNr,CustomerName,CustomerTaxNr,"
            + "CustomerAddressTel,CustomerBankAccountNr,[Memo],TaxRate,IncludeTax,Payee,Checker,Issued) "
            + " values (?,?,?,?,?,?,?,?,?,?,?,?,?,?)";


            String sqlText1 = "insert into tDocumentItem (Sequence,DocumentNr, ProductNr, ProductName,Spec, Unit,"
          + "Quantity,Price,[Money], Tax,IncludeTax,TaxItem,TaxRate,IsDiscountLine,DisValue,DisRate,DisTax,DisCount) "
            + "values (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";

            // The transaction must be set on the command, because OleDb refuses to run a command
            // on a connection with a pending transaction unless the command carries it.
            OleDbTransaction myTrans = Conn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
            OleDbCommand myCommand1 = new OleDbCommand(sqlText, Conn);
            myCommand1.Transaction = myTrans;

            // Fourteen parameters are added in exactly the order of the insert column list,
            // because the ? markers bind by position.
            myCommand1.Parameters.Add("@DocumentNr", OleDbType.Char).Value=doc.DocumentNr;
            myCommand1.Parameters.Add("@InvoiceType", OleDbType.Integer).Value = doc.InvoiceType;
            // CreateDate is always the current time at insert; doc.CreateDate is not used.
            myCommand1.Parameters.Add("@CreateDate", OleDbType.Date).Value = DateTime.Now;
            // Only CustomerNr has null turned into ""; the other customer text fields are passed
            // as they are.
            myCommand1.Parameters.Add("@CustomerNr", OleDbType.Char).Value = (doc.CustomerNr==null?"":doc.CustomerNr);
            myCommand1.Parameters.Add("@CustomerName", OleDbType.Char).Value = doc.CustomerName;
            myCommand1.Parameters.Add("@CustomerTaxNr", OleDbType.Char).Value = doc.CustomerTaxNr;
            myCommand1.Parameters.Add("@CustomerAddressTel", OleDbType.Char).Value = doc.CustomerAddressTel;
            myCommand1.Parameters.Add("@CustomerBankAccountNr", OleDbType.Char).Value = doc.CustomerBankAccountNr;
            myCommand1.Parameters.Add("@Memo", OleDbType.Char).Value = doc.Memo;
            myCommand1.Parameters.Add("@TaxRate", OleDbType.Double).Value = doc.TaxRate;
            myCommand1.Parameters.Add("@IncludeTax", OleDbType.Boolean).Value = doc.IncludeTax;

            myCommand1.Parameters.Add("@Payee", OleDbType.Char).Value = doc.Payee;
            myCommand1.Parameters.Add("@Checker", OleDbType.Char).Value = doc.Checker;
            // New documents always start as not issued; the Issued method sets the flag later.
            myCommand1.Parameters.Add("@Issued", OleDbType.Boolean).Value = false;

            try { 
                int t=myCommand1.ExecuteNonQuery();
                if (t != 1)
                {
                    myTrans.Rollback();
                    return false;
                }
            // Reusing the command keeps the transaction. Parameters are cleared for each item so
            // that every row binds its own 18 values.
            myCommand1.CommandText=sqlText1;
            for (int i = 0; i < docItem.Count; i++)
            {
                DODocumentItem item = docItem[i];
                myCommand1.Parameters.Clear();

                    // The order Sequence, DocumentNr, ProductNr and so on matches the column list
                    // in sqlText1. DocumentNr comes from the header, not from the item, so every
                    // line links to this document.
                    myCommand1.Parameters.Add("@Sequence", OleDbType.Integer).Value = item.Sequence;
                    myCommand1.Parameters.Add("@DocumentNr", OleDbType.Char).Value = doc.DocumentNr;
                    // A null or empty ProductNr, Spec, Unit or TaxItem is stored as a single space
                    // " ".
                    myCommand1.Parameters.Add("@ProductNr", OleDbType.Char).Value = ((item.ProductNr == null || item.ProductNr.Equals("")) ? " " : item.ProductNr);
                    myCommand1.Parameters.Add("@ProductName", OleDbType.Char).Value = item.ProductName;
                    myCommand1.Parameters.Add("@Spec", OleDbType.Char).Value = ((item.Spec == null || item.Spec.Equals("")) ? " " : item.Spec);
                    myCommand1.Parameters.Add("@Unit", OleDbType.Char).Value = ((item.Unit == null || item.Unit.Equals("")) ? " " : item.Unit);
                    myCommand1.Parameters.Add("@Quantity", OleDbType.Double).Value = item.Quantity;
                    myCommand1.Parameters.Add("@Price", OleDbType.Double).Value = item.Price;
                    myCommand1.Parameters.Add("@Money", OleDbType.Double).Value = item.Money;
                    myCommand1.Parameters.Add("@Tax", OleDbType.Double).Value = item.Tax;
                    myCommand1.Parameters.Add("@IncludeTax", OleDbType.Boolean).Value = item.IncludeTax;
                    myCommand1.Parameters.Add("@TaxItem", OleDbType.Char).Value = ((item.TaxItem == null || item.TaxItem.Equals("")) ? " " : item.TaxItem);
                    // Every line stores the header's doc.TaxRate; item.TaxRate is not used.
                    myCommand1.Parameters.Add("@TaxRate", OleDbType.Double).Value = doc.TaxRate;
                    myCommand1.Parameters.Add("@IsDiscountLine", OleDbType.Boolean).Value = item.IsDiscountLine;
                    myCommand1.Parameters.Add("@DisValue", OleDbType.Double).Value = item.DisValue;
                    myCommand1.Parameters.Add("@DisRate", OleDbType.Double).Value = item.DisRate;
                    myCommand1.Parameters.Add("@DisTax", OleDbType.Double).Value = item.DisTax;
                    myCommand1.Parameters.Add("@DisCount", OleDbType.Double).Value = item.DisCount;

                    int t1 = myCommand1.ExecuteNonQuery();
                    if (t1 != 1)
                    {
                        myTrans.Rollback();
                        return false;
                    }

            }

            // Commit is reached only after the header and each item each reported exactly one
            // affected row.
            myTrans.Commit();
            }
            catch (Exception e) {
                
                // The inner catch always runs. If Rollback succeeds, e2 is e itself thrown again,
                // so the new message is e.Message twice; if Rollback fails, the rollback message
                // is appended instead.
                try
                {
                    myTrans.Rollback();
                    throw e;
                }
                catch (Exception e2)
                {
                   throw new Exception (e.Message+" "+e2.Message);
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the header, then its items, in one transaction. It returns false after rollback
        /// if either statement throws. Matching no rows is not a failure and still returns true.
        /// </summary>
        public bool Delete(string DocumentNr)
        {
            String sqlText = "delete from tDocument where DocumentNr=?";
            String sqlText1 = "delete from tDocumentItem where DocumentNr=?"; 

            OleDbTransaction myTrans = Conn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
            OleDbCommand myCommand1 = new OleDbCommand(sqlText, Conn);
            myCommand1.Transaction = myTrans;

            // Both statements have one ? for DocumentNr, so this single parameter serves both once
            // the command text is swapped below.
            myCommand1.Parameters.Add("@DocumentNr", OleDbType.Char).Value = DocumentNr;

            try
            {
                myCommand1.ExecuteNonQuery();
            }
            catch
            {
                myTrans.Rollback();
                return false;
            }


            // Swapping CommandText keeps the parameter and the transaction, so the item delete
            // commits or rolls back together with the header delete.
            myCommand1.CommandText = sqlText1;
            try
            {
                myCommand1.ExecuteNonQuery();
            }
            catch
            {
                myTrans.Rollback();
                return false;
            }
            // A failed commit goes through the same rollback-and-combine pattern as in InsertDoc,
            // so the thrown message joins e's message with e2's.
            try
            {
                myTrans.Commit();
            }
            catch (Exception e)
            {

                try
                {
                    myTrans.Rollback();
                    throw e;
                }
                catch (Exception e2)
                {
                    throw new Exception(e.Message + " " + e2.Message);
                }
            }

            return true;
        }

        /// <summary>
        /// Marks one document as issued. It returns false after rollback on any exception, and true
        /// even when no row matched, since the affected count is not checked.
        /// </summary>
        public bool Issued(string docNr)
        {
            String sqlText ="update tDocument set Issued=@Issued where DocumentNr=@DocumentNr";
            OleDbTransaction myTrans = Conn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
            OleDbCommand myCommand1 = new OleDbCommand(sqlText, Conn);
            myCommand1.Transaction = myTrans;

            // OleDb binds these markers in the order the parameters are added, so @Issued must
            // come before @DocumentNr to match the text.
            myCommand1.Parameters.Add("@Issued", OleDbType.Boolean).Value = true;
            myCommand1.Parameters.Add("@DocumentNr", OleDbType.Char).Value = docNr;
            try{
            myCommand1.ExecuteNonQuery();
            myTrans.Commit();
            }
            catch{
                myTrans.Rollback();
                return false;
            }

            return true;
        }
    }
}
