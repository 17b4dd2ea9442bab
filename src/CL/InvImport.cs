/*
 * Turns the rows of an invoice spreadsheet into DOInvoice objects. readFile loads the rows as
 * string arrays through ExcelReader, and parse walks them. A row with a value in column 1 opens a
 * new invoice, and a row with a value in column 9 adds an item to the current invoice, so one row
 * can do both. checkBeforeParse runs first inside parse to check the third row and seed invType.
 */
using System;
using System.Collections.Generic;
using DorriVan.BL;

namespace DorriVan.CL
{
    public class InvImport
    {
        /// <summary>
        /// This is the type stamped on each new invoice: 2 when the current category text contains
        /// 普通发票, otherwise 0.
        /// </summary>
        int invType = 0;
        private string[] columnName = new String[]{        	"发票代码",
        	"发票号码",
        	"购方企业名称",
        	"购方税号",
        	"银行账号",
        	"地址电话",
            "开票日期",
        	"单据号",
        	"商品名称",
        	"规格",
        	"单位",
        	"数量",
        	"单价",
        	"金额",
        	"税率",
        	"税额"};

        public List<String[]> readFile(String fileName)
        {
            //find file type
            int index = fileName.LastIndexOf(".");
            if (index == -1) throw new Exception("未知的文件类型");
            String type = fileName.Substring(index);
            if ("csv".Equals(type.ToLower()))
            {
                return new List<String[]>();
            }
            else//excel2003
            {                
                return ExcelReader.Read(fileName, 1, 1);
            }
        }

        public List<DOInvoice> parse(List<String[]> data)
        {
            List<DOInvoice> invs = new List<DOInvoice>();
         
            checkBeforeParse(data);
            DOInvoice inv = null;
            DOInvoiceItem item = null;
            string lastKey = null;

            int seq = 1;

            string[] line=null;
            // Indexes 0 to 3 are skipped, and the loop stops before the last row, so the final row
            // is never read.
            for (int i = 4; i < data.Count-1; i++)
            {
            	line = data[i];

                if (line[1] != null && line[1].Trim().Length > 0)
                {
                    // A category row switches invType for every invoice that starts after it. The
                    // column-header row and the row starting with 份数： carry no invoice fields and
                    // are skipped.
                    if(line[1].StartsWith("发票类别："))
		            {
		            	invType=line[1].Contains("普通发票")?2:0;
		                continue;
		            }
		            if (line[1].Equals("发票代码"))
		            {
		                continue;
		            }
		            if (line[1].StartsWith("份数："))
		            {
		                continue;
		            }
                    // Any other non-empty column 1 starts a new invoice. Item numbering restarts
                    // at 1, and the previous invoice is stored, flagged as a refund when its
                    // TotalValue is negative.
                    seq = 1;
                    lastKey = line[1] + ","+line[2];

                    if (null != inv)
                    {
                        if (inv.TotalValue < 0)
                        {
                            inv.IsRefund = true;
                        }
                        invs.Add(inv);
                    }
                    inv = new DOInvoice();
                    inv.IsCancel = false;
                    inv.IsRefund = false;
                    inv.InvType = invType;
                    inv.InvCode = line[1];

                    inv.InvNr = Convert.ToInt32(line[2]);
                    inv.CustName = line[3];
                    inv.CustTaxCode = line[4];
                    inv.CustBankNr = line[5];
                    inv.CustAddrTel = line[6];
                    inv.InvDate = Convert.ToDateTime(line[7]);
                    inv.DocNr = line[8];
                    inv.Items = new List<DOInvoiceItem>();
                }

                // Rows whose column 9 is empty or holds the 小计 marker add no item, and items
                // attach to the most recent invoice. Example: an invoice row with item A, followed
                // by a row with only item B, gives one invoice with A as sequence 1 and B as
                // sequence 2.
                if (line[9] != null && line[9].Trim().Length > 0 && !line[9].Trim().Equals("小计"))
                {
                    item = new DOInvoiceItem();
                    item.Sequence = seq;
                    item.ItemName = line[9];
                    item.Spec = line[10];
                    item.Unit = line[11];
                    // A blank quantity or unit price becomes 0, but amount, rate and tax must
                    // parse. The % sign is stripped, so 13% is stored as 13.
                    item.Qty = (line[12]==null||line[12].Trim().Length == 0) ? 0 : double.Parse(line[12]);
                    item.Price = (line[13]==null||line[13].Trim().Length == 0) ? 0 : double.Parse(line[13]);
                    item.Money = double.Parse(line[14]);
                    item.TaxRate = double.Parse(line[15].Replace("%",""));
                    item.Tax = double.Parse(line[16]);
                    inv.Items.Add(item);
                    seq++;
                }                
            }

            // No later header row flushes the last invoice, so it is added here with the same
            // refund check.
            if (null != inv)
            {
                if (inv.TotalValue < 0)
                {
                    inv.IsRefund = true;
                }
                invs.Add(inv);
            }
            return invs;
        }

        /// <summary>
        /// Only the third row is checked; it must be the invoice category row, and its type seeds
        /// invType for parse, so each file starts from its own type.
        /// </summary>
        private void checkBeforeParse(List<String[]> lines)
        {
            // 检查文件头
            int lineNr = 0;
            foreach (String[] line in lines)
            {
                lineNr++;
                if (lineNr < 3)
                {
                }
                else if (lineNr == 3)
                {
                    string t = line[1];

		            if (t == null || !t.StartsWith("发票类别："))
		            {
		            	throw new Exception("数据格式错误：找不到对应的发票类型；行5");
		            }
		            
		            if (t != null && t.Contains("普通发票"))
		            {
		            	invType = 2;
		            }
		            else
		            {
		            	invType = 0;
		            }
                }
            }
        }
    }
}
