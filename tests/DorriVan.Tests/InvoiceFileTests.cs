/*
 * Tests the invoice files: InvImport parses the tax system's Excel list, InvImportXml parses its
 * XML export, ExportInv2Excel writes invoices to an .xls sheet, and DODocument.buildPrintData lays
 * a document out for PrintHelper. Input files are built in the temporary folder with NPOI or a
 * StringBuilder, read back through the program's classes, and deleted. The Excel test also stores
 * what it parsed through MInvoice. The print test captures the console, because PrintCtrl.Print
 * writes the page there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DorriVan.BL;
using DorriVan.CL;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace DorriVan.Tests
{
    /// <summary>
    /// Invoices read from the tax system's Excel and XML files, written to Excel, and a document
    /// printed on the invoice form, each through the program's own classes and the stand-ins.
    /// </summary>
    public class InvoiceFileTests
    {
        private static string TempFile(string extension)
        {
            // A GUID name in the temporary folder, so parallel tests never share a file.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>Writes the rows as a workbook's first sheet; a number stays a numeric cell.</summary>
        private static string Workbook(params object[][] rows)
        {
            // Writes an .xlsx workbook with a single sheet; InvImport.readFile is given this
            // file's path.
            IWorkbook book = new XSSFWorkbook();
            ISheet sheet = book.CreateSheet("发票");
            for (int r = 0; r < rows.Length; r++)
            {
                IRow row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    // Doubles become numeric cells and strings become text cells; a null leaves no
                    // cell at all in that column.
                    if (rows[r][c] is double number)
                        row.CreateCell(c).SetCellValue(number);
                    else if (rows[r][c] != null)
                        row.CreateCell(c).SetCellValue((string)rows[r][c]);
                }
            }
            string file = TempFile(".xlsx");
            using (FileStream stream = File.Create(file))
                book.Write(stream);
            return file;
        }

        [Fact]
        public void Invoices_are_imported_from_the_tax_systems_Excel_file_and_stored()
        {
            // A random nine-digit code, so invoices stored by earlier runs never match the
            // existence check below.
            string code = new Random().Next(100000000, 999999999).ToString();
            // Eight empty leading cells make continuation and subtotal rows that fill only the
            // item columns 8 to 15.
            object[] item = { null, null, null, null, null, null, null, null };
            // Rows: title, company, month, category, header, then invoice rows. A second category
            // row switches later rows to the ordinary type, and a final count row closes the list.
            // The ordinary invoice carries negative amounts.
            string file = Workbook(
                new object[] { "增值税发票清单" },
                new object[] { "企业名称：厦门某公司" },
                new object[] { "所属月份：2026年12月" },
                new object[] { "发票类别：增值税专用发票" },
                new object[] { "发票代码", "发票号码", "购方企业名称", "购方税号", "银行账号", "地址电话", "开票日期", "单据号", "商品名称", "规格", "单位", "数量", "单价", "金额", "税率", "税额" },
                new object[] { code, "00012345", "购方甲", "91350200", "6222", "厦门 0592", "2026-12-01", "D1", "甲", "A", "个", 2.0, 50.0, 100.0, "13%", 13.0 },
                item.Concat(new object[] { "乙", null, "个", 1.0, 20.0, 20.0, "13%", 2.6 }).ToArray(),
                item.Concat(new object[] { "小计", null, null, null, null, 120.0, null, 15.6 }).ToArray(),
                new object[] { "发票类别：增值税普通发票" },
                new object[] { code, "00012346", "购方乙", "", "", "", "2026-12-02", "D2", "甲", null, "个", -1.0, 50.0, -50.0, "13%", -6.5 },
                new object[] { "份数：2" });

            InvImport import = new InvImport();
            List<DOInvoice> invs = import.parse(import.readFile(file));
            // Read again by the same importer, which ended on ordinary invoices: the file's own
            // category row sets the type anew.
            Assert.Equal(new[] { 0, 2 }, import.parse(import.readFile(file)).Select(i => i.InvType));
            File.Delete(file);

            Assert.Equal(2, invs.Count);
            DOInvoice special = invs[0], ordinary = invs[1];
            Assert.Equal(new[] { 0, 2 }, invs.Select(i => i.InvType));
            // "00012345" is read as the number 12345, losing its leading zeros.
            Assert.Equal(12345, special.InvNr);
            Assert.Equal("购方甲", special.CustName);
            Assert.Equal(new DateTime(2026, 12, 1), special.InvDate);
            Assert.Equal(new[] { "甲", "乙" }, special.Items.Select(i => i.ItemName));
            // Items are numbered 1, 2 in sheet order, and the subtotal row does not become an
            // item.
            Assert.Equal(new[] { 1, 2 }, special.Items.Select(i => i.Sequence));
            // The cell "13%" becomes the rate 13. The total, 100 + 20 = 120, comes from the item
            // rows.
            Assert.Equal(13, special.Items[0].TaxRate);
            Assert.Equal(2.6, special.Items[1].Tax);
            Assert.Equal(120, special.TotalValue);
            Assert.False(special.IsRefund);
            // The ordinary invoice's negative quantity and amounts mark it as a refund.
            Assert.True(ordinary.IsRefund);
            // A missing spec cell becomes an empty string.
            Assert.Equal("", ordinary.Items[0].Spec);

            // As WinInvMgr.ofSaveInvs stores them: only invoices not stored yet.
            MInvoice m = new MInvoice();
            foreach (DOInvoice inv in invs)
            {
                Assert.Null(m.FindInvByKey(inv.InvCode, inv.InvNr, inv.InvType));
                Assert.True(m.InsertInv(inv, inv.Items));
            }
            // Stored under type 2 with a total of −50. The special invoice keeps both of its
            // lines.
            DOInvoice stored = m.FindInvByKey(code, 12346, 2);
            Assert.True(stored.IsRefund);
            Assert.Equal(-50, stored.TotalValue);
            Assert.Equal(2, m.FindItem(m.FindInvByKey(code, 12345, 0).Id).Count);
        }

        [Fact]
        public void The_Excel_import_refuses_other_files_and_other_layouts()
        {
            InvImport import = new InvImport();
            // Refused by extension before the file is opened.
            Assert.Contains("非EXCEL文件类型", Assert.Throws<Exception>(() => import.readFile("invoices.txt")).Message);
            // Six rows of 17 empty cells with only the month filled in: without a category row,
            // parse throws a format error.
            List<string[]> noCategory = new List<string[]>();
            for (int i = 0; i < 6; i++)
                noCategory.Add(new string[17]);
            noCategory[2][1] = "所属月份：2026年12月";
            Assert.StartsWith("数据格式错误", Assert.Throws<Exception>(() => import.parse(noCategory)).Message);
        }

        private static string XmlFile(string declaration, int zsl, params string[] numbers)
        {
            // The declared encoding is also the one used to write the file. Zsl is the stated
            // invoice count, which can differ from the number of Fp elements written.
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"" + declaration + "\"?><Kp><Fpxx><Zsl>" + zsl + "</Zsl><Fpsj>");
            foreach (string nr in numbers)
            {
                // Invoice "1" is special and any other number is ordinary. The number doubles as
                // the day in Kprq, and each invoice gets two lines, the second with empty price,
                // quantity and units.
                xml.Append("<Fp><Djh>D" + nr + "</Djh><Fpzl>" + (nr == "1" ? "专用发票" : "普通发票") + "</Fpzl><Lbdm>3500191130</Lbdm><Fphm>" + nr
                    + "</Fphm><Kprq>2026120" + nr + "</Kprq><Gfmc>购方" + nr + "</Gfmc><Gfsh>9135</Gfsh><Gfyhzh>6222</Gfyhzh><Gfdzdh>厦门</Gfdzdh>"
                    + "<Hjje>120</Hjje><Hjse>15.6</Hjse><Bz>备注</Bz><Kpr>开票人</Kpr><Fhr>复核</Fhr><Skr>收款</Skr><Xfmc>销方</Xfmc><Xfsh>9135X</Xfsh>"
                    + "<Xfyhzh>6228</Xfyhzh><Xfdzdh>福州</Xfdzdh><Spxx>"
                    + "<Sph><Xh>1</Xh><Spmc>甲</Spmc><Ggxh>A</Ggxh><Jldw>个</Jldw><Dj>50</Dj><Sl>2</Sl><Je>100</Je><Slv>0.13</Slv><Se>13</Se></Sph>"
                    + "<Sph><Xh>2</Xh><Spmc>折扣</Spmc><Ggxh></Ggxh><Jldw></Jldw><Dj></Dj><Sl></Sl><Je>20</Je><Slv>0.13</Slv><Se>2.6</Se></Sph>"
                    + "</Spxx></Fp>");
            }
            string file = TempFile(".xml");
            File.WriteAllText(file, xml.Append("</Fpsj></Fpxx></Kp>").ToString(), Encoding.GetEncoding(declaration));
            return file;
        }

        [Fact]
        public void Invoices_are_imported_from_the_tax_systems_XML_file()
        {
            // On .NET the GBK and GB2312 code pages are available only after registering this
            // provider; without it, the file could not be written.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            string file = XmlFile("GBK", 2, "1", "2");
            List<DOInvoice> invs = new InvImportXml().readXMLFile(file);
            File.Delete(file);

            Assert.Equal(new[] { 0, 2 }, invs.Select(i => i.InvType));
            DOInvoice inv = invs[0];
            Assert.Equal("D1", inv.DocNr);
            Assert.Equal(1, inv.InvNr);
            Assert.Equal(new DateTime(2026, 12, 1), inv.InvDate);
            Assert.Equal("购方1", inv.CustName);
            Assert.Equal("销方", inv.Xfmc);
            Assert.Equal(120, inv.TotalValue);
            Assert.Equal(15.6, inv.TotalTax);
            Assert.Equal(new[] { "甲", "折扣" }, inv.Items.Select(i => i.ItemName));
            // The empty Sl element of the second line becomes quantity 0.
            Assert.Equal(0, inv.Items[1].Qty);
            Assert.Equal(new DateTime(2026, 12, 2), invs[1].InvDate);
        }

        [Fact]
        public void The_XML_import_refuses_a_missing_file_another_encoding_and_a_wrong_count()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            InvImportXml import = new InvImportXml();
            Assert.EndsWith("不存在！", Assert.Throws<Exception>(() => import.readXMLFile(TempFile(".xml"))).Message);
            string utf8 = XmlFile("UTF-8", 1, "1");
            // Only GBK-family declarations pass: UTF-8 is refused, while GB2312 gets as far as the
            // count check.
            Assert.Equal("xml数据格式请采用GBK编码！", Assert.Throws<Exception>(() => import.readXMLFile(utf8)).Message);
            string miscounted = XmlFile("GB2312", 3, "1", "2");
            // The message reports the stated count, 3, and the actual count, 2.
            Assert.Equal("发票总数量：3和实际发票数量：2存在偏差！", Assert.Throws<Exception>(() => import.readXMLFile(miscounted)).Message);
            File.Delete(utf8);
            File.Delete(miscounted);
        }

        [Fact]
        public void Invoices_are_exported_to_Excel_a_row_per_line()
        {
            // The second invoice has no date, tax code or document number, so its row must be
            // written with those cells unset.
            List<DOInvoice> invs = new List<DOInvoice>
            {
                new DOInvoice { InvCode = "0350019113", InvNr = 12345, CustName = "购方甲", CustTaxCode = "0913502", InvDate = new DateTime(2026, 12, 1), DocNr = "007",
                    Items = new List<DOInvoiceItem>
                    {
                        new DOInvoiceItem { ItemName = "甲", Unit = "个", Qty = 2, Price = 50, Money = 100, TaxRate = 13, Tax = 13 },
                        new DOInvoiceItem { ItemName = "乙", Unit = "个", Qty = 1, Price = 20, Money = 20, TaxRate = 13, Tax = 2.6 }
                    } },
                new DOInvoice { InvCode = "0350019113", InvNr = 12346, CustName = "购方乙", Items = new List<DOInvoiceItem>
                    {
                        new DOInvoiceItem { ItemName = "丙", Money = 10, Tax = 1.3 }
                    } }
            };
            string file = TempFile(".xls");
            new ExportInv2Excel().write(file, invs);

            ISheet sheet;
            using (FileStream stream = File.OpenRead(file))
                sheet = new HSSFWorkbook(stream).GetSheetAt(0);
            File.Delete(file);
            // LastRowNum is zero-based: a header and three item rows give 3.
            Assert.Equal(3, sheet.LastRowNum);
            IRow header = sheet.GetRow(0);
            // LastCellNum is one past the last cell, so 16 means columns 0 to 15.
            Assert.Equal(16, header.LastCellNum);
            Assert.Equal(new[] { "发票代码", "商品名称", "税额" }, new[] { 0, 8, 15 }.Select(c => header.GetCell(c).StringCellValue));
            IRow second = sheet.GetRow(2);
            // The code, tax code and document number are written as text, so their leading zeros
            // survive; the invoice number is numeric and the date is yyyy-MM-dd text.
            Assert.Equal(CellType.String, second.GetCell(0).CellType);
            Assert.Equal("0350019113", second.GetCell(0).StringCellValue);
            Assert.Equal("0913502", second.GetCell(3).StringCellValue);
            Assert.Equal("007", second.GetCell(7).StringCellValue);
            Assert.Equal(12345, second.GetCell(1).NumericCellValue);
            Assert.Equal("2026-12-01", second.GetCell(6).StringCellValue);
            Assert.Equal("乙", second.GetCell(8).StringCellValue);
            Assert.Equal(2.6, second.GetCell(15).NumericCellValue);
            Assert.Equal("购方乙", sheet.GetRow(3).GetCell(2).StringCellValue);
        }

        [Fact]
        public void A_document_is_printed_page_by_page_on_the_invoice_form()
        {
            DODocument doc = new DODocument { DocumentNr = "D20261201", CreateDate = new DateTime(2026, 12, 1), CustomerName = "购方甲", Memo = "备注" };
            // Items 1 to 16 cost 10 and items 17 to 19 cost 12.5. Item 2 becomes a discount of −5
            // with tax −0.5.
            for (int i = 1; i <= 19; i++)
                doc.Items.Add(new DODocumentItem { Sequence = i, ProductName = "商品" + i, Quantity = 1, Price = i > 16 ? 12.5 : 10, Money = i > 16 ? 12.5 : 10, Tax = 1, TaxRate = 0.13, IncludeTax = true });
            doc.Items[1].IsDiscountLine = true;
            doc.Items[1].Money = -5;
            doc.Items[1].Tax = -0.5;

            // Eight items per page gives three pages for 19 items (8, 8, 3). The last two
            // arguments are offsets added to every x and y when printing.
            List<PrintData> pages = doc.buildPrintData(1400, 2400, "", 10, 20);

            Assert.Equal(3, pages.Count);
            // Each page: date, number and customer block (8), 8 items a line, then the total's
            // digits, the total in figures, the memo and 4 labels.
            Assert.Equal(8 + 8 * 8 + 4 + 6, pages[0].Items.Count);
            Assert.Equal(8 + 3 * 8 + 3 + 6, pages[2].Items.Count);
            Assert.All(pages, page => Assert.Contains(page.Items, p => p.Data == "D20261201" && p.Y == -530));
            // The written-out total is taken from width-40 items on the total row, read left to
            // right.
            string Total(PrintData page) => string.Concat(page.Items.Where(p => p.Y == -1690 && p.Width == 40).OrderBy(p => p.X).Select(p => p.Data));
            Assert.Equal(new[] { "陆伍零零", "捌零零零", "叁柒伍" }, pages.Select(Total));
            // The page totals in figures: page 1 has seven tens and −5, giving 65; page 2 has 8 ×
            // 10 = 80; page 3 has 3 × 12.5 = 37.5.
            Assert.Equal(new[] { "65.00", "80.00", "37.50" }, pages.Select(page => page.Items.Single(p => p.X == 1255 + 365).Data));
            PrintItem[] discount = pages[0].Items.Where(p => p.Y == -890 - 110 - 70 * 3).ToArray();
            // The discount row leaves two of its cells empty and shows −5 − (−0.5) = −4.50 before
            // tax.
            Assert.Equal(new[] { "商品2", "", "", "-4.50" }, new[] { 0, 3, 4, 5 }.Select(k => discount[k].Data));
            // Item 1's price before tax: 10 / 1.13 ≈ 8.849, shown as 8.85.
            Assert.Equal("8.85", pages[0].Items.Single(p => p.Y == -1140 && p.X == 300 + 350 + 180 + 165 + 150).Data);

            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                PrintHelper.Instance.print(pages[2]);
            }
            finally
            {
                Console.SetOut(console);
            }
            string[] output = printed.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("page 2400x1400 printer ''", output[0]);
            // The document number laid out at 1500,−530 prints at 1510,−510 once the offsets of 10
            // and 20 are added. Item 17, the first row of page 3, moves from 300,−1140 to
            // 310,−1120.
            Assert.Contains("1510,-510 D20261201", output);
            Assert.Contains("310,-1120 商品17", output);
            // Print writes one line for the page header and then one line per item.
            Assert.Equal(pages[2].Items.Count + 1, output.Length);
        }
    }
}
