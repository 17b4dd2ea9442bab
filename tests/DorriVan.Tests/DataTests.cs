/*
 * Runs the customer, product, document, invoice and quota data classes against the database. Each
 * test creates rows under a fresh number, reads them back through several finders, changes them,
 * and deletes them again. NewNr and Where are helpers shared by the tests: NewNr gives a unique
 * number, and Where builds a one-condition CSQLWhere that a test can extend with addItem.
 * Like-patterns are built from the unique part of the number, so each finder can return exactly
 * the rows the test made. The last two tests need no stored rows: they check the document totals
 * and the CSQLWhere, insert-guard and division rules.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using DorriVan.BL;
using DorriVan.CL;
using Xunit;

namespace DorriVan.Tests
{
    /// <summary>
    /// The data jobs through the program's own classes, on the stand-in database made from
    /// cyritro.sql. Every run uses fresh numbers, so a second run in the same folder passes too.
    /// </summary>
    public class DataTests
    {
        private static string NewNr(string prefix)
        {
            // Takes the first 12 hex digits of a GUID, so "C" gives a 13-character number that no
            // earlier run can have used.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        private static CSQLWhere Where(string name, string clause, OleDbType type, object value)
        {
            // The name passed first is what getItem(i).ToString() later returns; the clause keeps
            // its ? placeholder, which is filled from the typed value.
            CSQLWhere where = new CSQLWhere();
            where.addItem(name, clause, type, value);
            return where;
        }

        [Fact]
        public void Customers_are_stored_found_changed_and_deleted()
        {
            MCustomer m = new MCustomer();
            string nr = NewNr("C");
            Assert.Equal(1, m.Insert(new DOCustomer { CustomerNr = nr, IssueName = "客户" + nr }));
            // Drops the prefix letter and wraps the rest in %, so the pattern also matches the
            // nr+"B", "C" and "D" customers added below; that is why Find returns 4 rows further
            // on.
            CSQLWhere like = Where("CustomerNr", "CustomerNr like ?", OleDbType.WChar, "%" + nr.Substring(1) + "%");
            DOCustomer cust = Assert.Single(m.FindCusts(like));
            Assert.Equal("客户" + nr, cust.IssueName);
            // The test expects a tax number that was never set to be read back as a single space,
            // not as an empty string.
            Assert.Equal(" ", cust.CustomerTaxNr);
            Assert.Equal(nr, m.FindDO(cust.CustomerId).CustomerNr);

            cust.CustomerTaxNr = "91350200";
            Assert.Equal(1, m.Update(cust));
            Assert.Equal("91350200", m.FindDOByNr(nr).CustomerTaxNr);

            // As the customer import calls it: a row read from a file, with no id.
            DOCustomer imported = new DOCustomer { CustomerNr = nr, IssueName = "客户" + nr, CustomerAddressTel = "厦门 0592", CustomerBankNr = "", CustEmail = "", CustMemo = "" };
            // Same number and no id: InsertOrUpdate must find the existing row by its number and
            // update it in place, so the row under the old id carries the new address.
            Assert.Equal(1, m.InsertOrUpdate(imported));
            Assert.Equal("厦门 0592", m.FindDO(cust.CustomerId).CustomerAddressTel);
            // A number wrapped in double quotes, as a file cell would give it. FindDOByNr(nr+"B")
            // below finds it, so the quotes must be dropped before the new row is stored.
            imported.CustomerNr = "\"" + nr + "B\"";
            Assert.Equal(1, m.InsertOrUpdate(imported));
            int addedId = m.FindDOByNr(nr + "B").CustomerId;
            // A customer with no more than its code, added or imported.
            Assert.Equal(1, m.Insert(new DOCustomer { CustomerNr = nr + "C" }));
            Assert.Equal(1, m.InsertOrUpdate(new DOCustomer { CustomerNr = nr + "D" }));

            // Find returns a DataSet whose "tCustomer" table uses display captions as column
            // names; column 4 carries the tax number caption.
            DataTable table = m.Find(like).Tables["tCustomer"];
            Assert.Equal(4, table.Rows.Count);
            Assert.Equal("税号", table.Columns[4].ColumnName);

            // Deletes all four rows so the like-pattern finds nothing afterwards; each Delete must
            // report true.
            Assert.True(m.Delete(cust.CustomerId));
            Assert.True(m.Delete(addedId));
            Assert.True(m.Delete(m.FindDOByNr(nr + "C").CustomerId));
            Assert.True(m.Delete(m.FindDOByNr(nr + "D").CustomerId));
            Assert.Null(m.FindDO(cust.CustomerId));
            Assert.Empty(m.FindCusts(like));
        }

        [Fact]
        public void Products_are_stored_found_changed_and_deleted()
        {
            MProduct m = new MProduct();
            string nr = NewNr("P");
            // A tax-inclusive price of 113 at rate 0.13 gives 113 / 1.13 = 100 as the price before
            // tax, which getExPrice must return.
            DOProduct pro = new DOProduct { ProductNr = nr, IssueProductName = "商品" + nr, Price = 113, TaxRate = 0.13, IncludeTax = true };
            Assert.Equal(1, m.Insert(pro));
            CSQLWhere like = Where("ProductNr", "ProductNr like ?", OleDbType.WChar, "%" + nr.Substring(1) + "%");
            DOProduct found = Assert.Single(m.FindPros(like));
            // The tax item is not set here, so the test expects it to be filled in from the rate
            // when the row is stored; it changes after the rate changes below.
            Assert.Equal("4002", found.TaxItem);
            Assert.True(found.IncludeTax);
            Assert.Equal(100, found.getExPrice());

            found.TaxRate = 0.06;
            found.Unit = "个";
            Assert.Equal(1, m.Update(found));
            DOProduct changed = m.FindDOByNr(nr);
            Assert.Equal("4003", changed.TaxItem);
            Assert.Equal("个", changed.Unit);

            // The quoted form of an existing number must update that row, not add one: the row
            // under the first id now has price 50.
            changed.ProductNr = "\"" + nr + "\"";
            changed.Price = 50;
            Assert.Equal(1, m.InsertOrUpdate(changed));
            Assert.Equal(50, m.FindDO(found.ProductId).Price);
            // With only a number and rate 0.09, the test expects the tax item and spec to be
            // stored as empty strings.
            Assert.Equal(1, m.InsertOrUpdate(new DOProduct { ProductNr = nr + "B", TaxRate = 0.09 }));
            Assert.Equal("", m.FindDOByNr(nr + "B").TaxItem);
            Assert.Equal("", m.FindDOByNr(nr + "B").Spec);
            Assert.Equal(1, m.Insert(new DOProduct { ProductNr = nr + "C", TaxRate = 0.13 }));

            DataTable table = m.Find(like).Tables["tProduct"];
            // The three rows are nr, nr+"B" and nr+"C". Column 5 of the display table carries the
            // rate caption.
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal("税率", table.Columns[5].ColumnName);

            Assert.True(m.Delete(found.ProductId));
            Assert.True(m.Delete(m.FindDOByNr(nr + "B").ProductId));
            Assert.True(m.Delete(m.FindDOByNr(nr + "C").ProductId));
            Assert.Empty(m.FindPros(like));
        }

        private static DODocument NewDocument(string nr)
        {
            // Builds a document with three lines. The first line is 113 tax-inclusive with a 10%
            // discount of 11.3 (tax 1.3). The second line is that discount as its own negative
            // line. The third line is 2 × 56.5 = 113.
            DODocument doc = new DODocument
            {
                DocumentNr = nr, InvoiceType = 2, CustomerName = "客户", CustomerTaxNr = "", CustomerAddressTel = "",
                CustomerBankAccountNr = "", Memo = "备注", Payee = "", Checker = "", TaxRate = 0.13, IncludeTax = true
            };
            doc.Items.Add(new DODocumentItem { Sequence = 1, ProductNr = "P1", ProductName = "甲" + nr, Quantity = 1, Price = 113, Money = 113, Tax = 13, TaxRate = 0.13, IncludeTax = true, DisValue = 11.3, DisTax = 1.3 });
            doc.Items.Add(new DODocumentItem { Sequence = 2, ProductName = "折扣(10.000%)", Money = -11.3, Tax = -1.3, TaxRate = 0.13, IncludeTax = true, IsDiscountLine = true, DisRate = 10, DisCount = 1 });
            doc.Items.Add(new DODocumentItem { Sequence = 3, ProductNr = "P2", ProductName = "乙" + nr, Quantity = 2, Price = 56.5, Money = 113, Tax = 13, TaxRate = 0.13, IncludeTax = true });
            return doc;
        }

        [Fact]
        public void Documents_are_stored_with_their_lines_found_issued_and_deleted()
        {
            MDocument m = new MDocument();
            string nr = NewNr("D");
            // InsertDoc takes the header and the line list as separate arguments; here they come
            // from two separate NewDocument calls with the same number.
            Assert.True(m.InsertDoc(NewDocument(nr), NewDocument(nr).Items));

            DODocument doc = m.FindDoc(nr);
            Assert.True(doc.DocumentId > 0);
            Assert.Equal("", doc.CustomerNr);
            Assert.False(doc.Issued);
            List<DODocumentItem> items = m.FindItem(nr);
            Assert.Equal(3, items.Count);
            DODocumentItem discount = items.Find(i => i.Sequence == 2);
            Assert.True(discount.IsDiscountLine);
            // The discount line had no product number and is expected to come back as a single
            // space; its money stays negative.
            Assert.Equal(" ", discount.ProductNr);
            Assert.Equal(-11.3, discount.Money);
            Assert.Equal(3, m.FindItemByDocNr(nr).Tables["tDocumentItem"].Rows.Count);

            // Three conditions combined: type 2, created today or later, and a like on the number
            // with no wildcard, so it matches this number only.
            CSQLWhere where = Where("InvoiceType", "InvoiceType=?", OleDbType.Integer, 2);
            where.addItem("dateSt", "CreateDate>=?", OleDbType.DBTimeStamp, DateTime.Today);
            where.addItem("DocumentNr", "DocumentNr like ?", OleDbType.WChar, nr);
            Assert.Equal(nr, Assert.Single(m.FindDocs(where)).DocumentNr);
            Assert.Single(m.Find(where).Tables["tDocument"].Rows);
            // An upper bound of yesterday excludes a document created today, even though the
            // number matches.
            CSQLWhere before = Where("dateEnd", "CreateDate<=?", OleDbType.DBTimeStamp, DateTime.Today.AddDays(-1));
            before.addItem("DocumentNr", "DocumentNr like ?", OleDbType.WChar, nr);
            Assert.Empty(m.FindDocs(before));

            // The condition names a column of tDocumentItem, so FindWithItem must join the lines.
            // Both product names end with nr, yet only one document row is expected.
            CSQLWhere byItem = Where("ProductName", "tDocumentItem.ProductName like ?", OleDbType.WChar, "%" + nr);
            DataRow row = (DataRow)Assert.Single(m.FindWithItem(byItem).Tables["tDocument"].Rows);
            Assert.Equal(nr, row["DocumentNr"]);

            Assert.True(m.Issued(nr));
            Assert.True(m.FindDoc(nr).Issued);
            // Delete takes the number and must remove the document and its lines, so both the
            // header and the line lookups come back empty.
            Assert.True(m.Delete(nr));
            Assert.Null(m.FindDoc(nr));
            Assert.Empty(m.FindItem(nr));
        }

        [Fact]
        public void Invoices_are_stored_with_their_lines_and_found()
        {
            MInvoice m = new MInvoice();
            // "3500" plus 12 hex digits, so no stored invoice shares this code.
            string code = NewNr("3500");
            DOInvoice inv = new DOInvoice
            {
                InvCode = code, InvNr = 1234567, InvType = 0, CustName = "购方", CustTaxCode = "9135", CustBankNr = "6222",
                CustAddrTel = "厦门", InvDate = new DateTime(2026, 12, 1), DocNr = "D1",
                Items = new List<DOInvoiceItem>
                {
                    new DOInvoiceItem { Sequence = 1, ItemName = "甲", Unit = "个", Qty = 2, Price = 50, Money = 100, TaxRate = 13, Tax = 13 },
                    new DOInvoiceItem { Sequence = 2, ItemName = "乙", Spec = "A", Unit = "个", Qty = 1, Price = 20, Money = 20, TaxRate = 13, Tax = 2.6 }
                }
            };
            Assert.True(m.InsertInv(inv, inv.Items));

            DOInvoice found = m.FindInvByKey(code, 1234567, 0);
            // The totals are not set on the invoice; they are summed from the lines: 100 + 20 =
            // 120 and 13 + 2.6 = 15.6. Rates here are percentages (13), not fractions.
            Assert.Equal(120, found.TotalValue);
            Assert.Equal(15.6, found.TotalTax);
            Assert.Equal(new DateTime(2026, 12, 1), found.InvDate);
            // Same code and number but type 2 gives null, so the invoice type is part of the
            // lookup key.
            Assert.Null(m.FindInvByKey(code, 1234567, 2));
            List<DOInvoiceItem> items = m.FindItem(found.Id);
            Assert.Equal(2, items.Count);
            Assert.Equal(" ", items.Find(i => i.Sequence == 1).Spec);
            Assert.Equal(2.6, items.Find(i => i.Sequence == 2).Tax);

            CSQLWhere where = Where("InvType", "InvType=?", OleDbType.Integer, 0);
            where.addItem("dateSt", "CreateDate>=?", OleDbType.DBTimeStamp, DateTime.Today);
            where.addItem("InvCode", "InvCode like ?", OleDbType.WChar, code);
            Assert.Equal(found.Id, Assert.Single(m.FindInvs(where)).Id);
            where.addItem("dateEnd", "InvDate<=?", OleDbType.DBTimeStamp, new DateTime(2026, 11, 30));
            Assert.Empty(m.FindInvs(where));
        }

        [Fact]
        public void Every_invoice_type_in_use_has_its_limit()
        {
            MQuota m = new MQuota();
            // The test expects a limit row for types 0 and 2 and none for type 1.
            Assert.Equal(10000, m.FindDOByNr(0).MaxValue);
            Assert.Equal(2, m.FindDOByNr(2).InvType);
            Assert.Null(m.FindDOByNr(1));
        }

        [Fact]
        public void Document_totals_add_lines_of_both_tax_modes_and_discounts()
        {
            DODocument doc = new DODocument();
            doc.Items.Add(new DODocumentItem { Money = 113, Tax = 13, TaxRate = 0.13, IncludeTax = true });
            doc.Items.Add(new DODocumentItem { Money = 100, Tax = 13, TaxRate = 0.13, IncludeTax = false });
            doc.Items.Add(new DODocumentItem { Money = -11.3, Tax = -1.3, TaxRate = 0.13, IncludeTax = true, IsDiscountLine = true });
            // Tax-inclusive total: 113 + (100 + 13) − 11.3 = 214.7. Before tax: (113 − 13) + 100 +
            // (−11.3 + 1.3) = 190. Tax: 13 + 13 − 1.3 = 24.7.
            Assert.Equal(214.7, doc.getTotalValueIncTax());
            Assert.Equal(190, doc.getTotalValueExTax());
            Assert.Equal(24.7, doc.getTotalTax());
            Assert.Equal(0, new DODocument().getTotalValueIncTax());
        }

        [Fact]
        public void Rules_and_error_paths_behind_the_data_jobs()
        {
            CSQLWhere where = new CSQLWhere();
            // With no items, getSqlWhere gives an empty string; with items, it trims each clause
            // and joins them with " and " after "WHERE ".
            Assert.Equal("", where.getSqlWhere());
            where.addItem("a", " InvType=? ", OleDbType.Integer, 0);
            where.addItem("b", "InvNr>=?", OleDbType.Integer, 1);
            Assert.Equal("WHERE InvType=? and InvNr>=?", where.getSqlWhere());
            Assert.Equal("b", where.getItem(1).ToString());

            // An empty line list, a null header and a null invoice line list must each throw a
            // plain Exception; NumberUtil.div throws one on a zero divisor.
            Exception e = Assert.Throws<Exception>(() => new MDocument().InsertDoc(new DODocument(), new List<DODocumentItem>()));
            Assert.Equal("insert 对象不得为空！", e.Message);
            Assert.Throws<Exception>(() => new MDocument().InsertDoc(null, new List<DODocumentItem> { new DODocumentItem() }));
            Assert.Throws<Exception>(() => new MInvoice().InsertInv(new DOInvoice(), null));
            Assert.Equal("被除数不能为零", Assert.Throws<Exception>(() => NumberUtil.div(1, 0)).Message);
        }
    }
}
