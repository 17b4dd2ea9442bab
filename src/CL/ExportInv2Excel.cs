/*
 * Writes invoices to a new Excel workbook through Office COM interop: a fixed header row, then one
 * sheet row per invoice item, saved to the given path in the xlExcel5 format. Each item row
 * repeats its invoice's header fields before its own item fields, so an invoice with three items
 * yields three rows and an invoice with no items yields none. The Excel process is started here
 * and quit in the finally block once the workbook is closed.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using DorriVan.BL;

namespace DorriVan.CL
{
    public class ExportInv2Excel
    {
        public void write(string path, List<DOInvoice> invs)
        {
            Application app = new Application();
            Workbook wb = app.Workbooks.Add(System.Reflection.Missing.Value);
            try
            {
                Worksheet sheet = (Worksheet)wb.ActiveSheet;

                // Row 1 holds the sixteen column labels. col advances after each write, so the
                // labels fill columns 1 to 16 in the same order the data rows use.
                int row = 1;
                int col = 1;

                sheet.Cells[row, col++] = "发票代码";
                sheet.Cells[row, col++] = "发票号码";
                sheet.Cells[row, col++] = "购方名称";
                sheet.Cells[row, col++] = "购方税号";
                sheet.Cells[row, col++] = "银行账号";
                sheet.Cells[row, col++] = "地址电话";
                sheet.Cells[row, col++] = "开票日期";
                sheet.Cells[row, col++] = "单据号";
                sheet.Cells[row, col++] = "商品名称";
                sheet.Cells[row, col++] = "规格";
                sheet.Cells[row, col++] = "单位";
                sheet.Cells[row, col++] = "数量";
                sheet.Cells[row, col++] = "单价";
                sheet.Cells[row, col++] = "金额";
                sheet.Cells[row, col++] = "税率";
                sheet.Cells[row, col++] = "税额";

                foreach (DOInvoice inv in invs)
                {
                    foreach (DOInvoiceItem item in inv.Items)
                    {
                        ++row;
                        // col restarts at 1 for each item row, and the first item lands on row 2,
                        // right below the labels.
                        col = 1;
                        // The leading apostrophe makes Excel store the code as text, so leading
                        // zeros and long digit strings are not turned into numbers. The tax code
                        // and document number are written the same way.
                        sheet.Cells[row, col++] = "'"+inv.InvCode;
                        sheet.Cells[row, col++] = inv.InvNr;
                        sheet.Cells[row, col++] = inv.CustName;
                        sheet.Cells[row, col++] = "'" + inv.CustTaxCode;
                        sheet.Cells[row, col++] = inv.CustBankNr;
                        sheet.Cells[row, col++] = inv.CustAddrTel;
                        sheet.Cells[row, col++] = inv.InvDate.ToString("yyyy-MM-dd");
                        sheet.Cells[row, col++] = "'"+inv.DocNr;
                        sheet.Cells[row, col++] = item.ItemName;
                        sheet.Cells[row, col++] = item.Spec;
                        sheet.Cells[row, col++] = item.Unit;
                        sheet.Cells[row, col++] = item.Qty;
                        sheet.Cells[row, col++] = item.Price;
                        
                        sheet.Cells[row, col++] = item.Money;
                        sheet.Cells[row, col++] = item.TaxRate;
                        sheet.Cells[row, col++] = item.Tax;
                    }
                }

                wb.SaveAs(path, XlFileFormat.xlExcel5, System.Reflection.Missing.Value,
                    System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                    XlSaveAsAccessMode.xlExclusive, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                    System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value);                
            }
            finally
            {
                // Closing with SaveChanges false keeps Excel from saving again or prompting. Quit
                // then ends the Excel process even when SaveAs threw.
                wb.Close(false,path,false);
                app.Quit();
            }
        }
    }
}
