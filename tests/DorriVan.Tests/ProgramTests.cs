/*
 * Exports documents to XML and exercises the licence check that runs before export. The first test
 * builds two documents in memory and saves them through Export2Xml to a temporary file. It then
 * reads the file back twice, once as GBK text and once as XML, to check the header and invoice
 * lines. The second test writes registration rows into tSysProperty over the shared DBConn
 * connection and reads them back through SysPropertyManager. It runs SystemReg.validate before and
 * after a licence file exists, then removes the rows and the file in finally.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DorriVan.BL;
using DorriVan.CL;
using DorriVan.Models;
using Xunit;

namespace DorriVan.Tests
{
    /// <summary>
    /// What the program's screens call beyond the data layer: the documents' XML export and the
    /// licence gate in front of it, as UCDocMgr runs them.
    /// </summary>
    public class ProgramTests
    {
        [Fact]
        public void Documents_are_exported_as_GBK_XML_for_the_invoicing_software()
        {
            // As App does at startup.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // InvoiceType 0 with IncludeTax true is expected to export as 专用发票 with Hsbz 1. D2,
            // with InvoiceType 2 and IncludeTax left false, is expected to export as 普通发票 with
            // Hsbz 0.
            DODocument special = new DODocument { DocumentNr = "D1", InvoiceType = 0, CustomerName = "厦门客户", CustomerTaxNr = "91350200", IncludeTax = true };
            special.Items.Add(new DODocumentItem { Sequence = 1, ProductName = "甲", Quantity = 2, Price = 56.5, Money = 113, TaxRate = 0.13, Tax = 13 });
            special.Items.Add(new DODocumentItem { Sequence = 2, ProductName = "折扣(10.000%)", Money = -11.3, TaxRate = 0.13, Tax = -1.3 });
            DODocument ordinary = new DODocument { DocumentNr = "D2", InvoiceType = 2, CustomerName = "个人", Memo = "备注" };
            ordinary.Items.Add(new DODocumentItem { Sequence = 1, ProductName = "乙", Quantity = 1, Price = 100, Money = 100, TaxRate = 0.13, Tax = 13 });
            // A GUID file name keeps separate runs from colliding in the shared temp folder.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

            new Export2Xml().SaveAsXml(file, new List<DODocument> { special, ordinary });

            // Decoding the file as GBK and finding the Chinese name checks that the bytes really
            // are GBK.
            Assert.Contains("厦门客户", File.ReadAllText(file, Encoding.GetEncoding("GBK")));
            // The parsed tree is held in memory, so the file can be deleted before the remaining
            // assertions run.
            XElement fpxx = XDocument.Load(file).Element("Kp").Element("Fpxx");
            File.Delete(file);
            // Zsl holds the number of exported documents, which is 2 here.
            Assert.Equal("2", fpxx.Element("Zsl").Value);
            List<XElement> fps = fpxx.Element("Fpsj").Elements("Fp").ToList();
            Assert.Equal(new[] { "D1", "D2" }, fps.Select(f => f.Element("Djh").Value));
            Assert.Equal(new[] { "专用发票", "普通发票" }, fps.Select(f => f.Element("Fpzl").Value));
            Assert.Equal("91350200", fps[0].Element("Gfsh").Value);
            Assert.Equal(new[] { "1", "0" }, fps.Select(f => f.Element("Hsbz").Value));
            Assert.Equal("备注", fps[1].Element("Bz").Value);
            List<XElement> lines = fps[0].Element("Spxx").Elements("Sph").ToList();
            Assert.Equal(new[] { "甲", "折扣(10.000%)" }, lines.Select(l => l.Element("Spmc").Value));
            Assert.Equal("-11.3", lines[1].Element("Je").Value);
            Assert.Equal("13", lines[0].Element("Se").Value);
            Assert.Single(fps[1].Element("Spxx").Elements("Sph"));
        }

        [Fact]
        public void Export_gate_reads_the_registration_and_refuses_without_a_valid_licence()
        {
            // The values are distinctive so that the finally block can find and delete these rows
            // by value.
            string[,] registration = { { SysProperty.TAX_NR, "91350200TEST" }, { SysProperty.TEL_NR, "59212345" }, { SysProperty.MACHINE_NR, "3" } };
            for (int i = 0; i < 3; i++)
            {
                // OleDb binds each ? by position, so the parameter names are only labels and the
                // order of the Add calls must match the column list.
                OleDbCommand insert = new OleDbCommand("insert into tSysProperty (prop_key, prop_val) values (?,?)", DBConn.GetConnection());
                insert.Parameters.Add("@prop_key", OleDbType.Char).Value = registration[i, 0];
                insert.Parameters.Add("@prop_val", OleDbType.Char).Value = registration[i, 1];
                insert.ExecuteNonQuery();
            }
            string licence = null;
            try
            {
                // As UCDocMgr.btExport_Click reads them.
                List<SysProperty> list = new SysPropertyManager().QueryAll();
                // Last takes the final row for each key in the order QueryAll returns them; it
                // matters when the table already holds rows with the same key.
                string taxNr = list.Last(p => p.propKey.Equals(SysProperty.TAX_NR)).propVal;
                string telNr = list.Last(p => p.propKey.Equals(SysProperty.TEL_NR)).propVal;
                int machineNr = Convert.ToInt32(list.Last(p => p.propKey.Equals(SysProperty.MACHINE_NR)).propVal);
                Assert.Equal("91350200TEST", taxNr);
                Assert.True(list.All(p => p.Id > 0));

                // No licence file exists yet, so validate fails with a generic outer message and
                // an inner exception that carries the not-registered reason.
                Exception e = Assert.Throws<Exception>(() => new SystemReg().validate(taxNr, telNr, machineNr));
                Assert.Equal("系统没有注册或注册无效。", e.Message);
                Assert.Equal("系统未注册或注册失败！", e.InnerException.Message);

                // The licence file goes in the application base directory, named from the tax
                // number, the machine number and "10000" plus the phone number. Validation still
                // fails after it is written, but the inner message changes.
                licence = AppDomain.CurrentDomain.BaseDirectory + new SecurityUtil().getIdentityFileName(taxNr, machineNr, "10000" + telNr);
                File.WriteAllText(licence, "10000" + telNr + ":" + taxNr + ":3:2099-12-31");
                e = Assert.Throws<Exception>(() => new SystemReg().validate(taxNr, telNr, machineNr));
                Assert.Equal("系统没有注册或注册无效。", e.Message);
                Assert.NotEqual("系统未注册或注册失败！", e.InnerException.Message);
            }
            finally
            {
                // licence stays null if an assertion failed before the file was written.
                if (licence != null)
                    File.Delete(licence);
                // The three ? placeholders take the three registration values in order.
                OleDbCommand delete = new OleDbCommand("delete from tSysProperty where prop_val = ? or prop_val = ? or prop_val = ?", DBConn.GetConnection());
                for (int i = 0; i < 3; i++)
                    delete.Parameters.Add("@prop_val", OleDbType.Char).Value = registration[i, 1];
                delete.ExecuteNonQuery();
            }
        }
    }
}
