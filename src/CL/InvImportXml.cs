/*
 * Turns an invoice export XML file into a list of DOInvoice objects, each carrying its
 * DOInvoiceItem lines. readXMLFile checks the path, creates a fresh list in the invs field, and
 * has parseXML fill it. The field is shared, so parseXML relies on readXMLFile having set it
 * first. Parsing stops at the first problem with an exception: a wrong encoding, a count mismatch,
 * a missing element (NullReferenceException) or a value that does not parse.
 */
using DorriVan.BL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace DorriVan.CL
{
    public class InvImportXml
    {
        private List<DOInvoice> invs;
        private string dateFormat = "yyyyMMdd";

        private List<string> inputErrors;

        /// <summary>
        /// Each call starts new lists, so a second call does not append to the invoices returned by
        /// the first.
        /// </summary>
        public List<DOInvoice> readXMLFile(string filePath)
        {
            inputErrors = new List<string>();

            if (!File.Exists(filePath))
            {
                throw new Exception("文件:" + filePath + "不存在！");
            }

            invs = new List<DOInvoice>();
            parseXML(filePath);
            return invs;
        }

        private void parseXML(string filePath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities named in the file are not fetched while
            // loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(filePath);
            // The first node is normally the XML declaration, whose text holds the encoding
            // attribute. A file declaring UTF-8, or one with no declaration, fails the check
            // below.
            string firstRowData = xmlDoc.FirstChild.InnerText;
            if (!firstRowData.ToLower().Contains("gb2312") && !firstRowData.ToLower().Contains("gbk"))
            {
                throw new Exception("xml数据格式请采用GBK编码！");
            }
            XmlNode kpNode = xmlDoc.SelectSingleNode("Kp");
            XmlNode fpxxNode = kpNode.SelectSingleNode("Fpxx");
            XmlNode zslNode = fpxxNode.SelectSingleNode("Zsl");

            int zsl = int.Parse(zslNode.InnerText);

            XmlNode fpsjNode = fpxxNode.SelectSingleNode("Fpsj");
            XmlNodeList fpNodeList = fpsjNode.SelectNodes("Fp");
            // The Zsl total must equal the number of Fp elements under Fpsj. For example, Zsl 3
            // with two Fp nodes is rejected before any invoice is built.
            if (fpNodeList == null || zsl != fpNodeList.Count)
            {
                throw new Exception("发票总数量：" + zsl + "和实际发票数量：" + fpNodeList.Count + "存在偏差！");
            }
            DOInvoice inv = null;
            foreach (XmlNode node in fpNodeList)
            {
                inv = new DOInvoice();
                inv.DocNr = node.SelectSingleNode("Djh").InnerText;
                // Fpzl text exactly equal to 专用发票 gives type 0, and any other text gives 2, the
                // same codes the invoice query dialog filters on.
                inv.InvType = node.SelectSingleNode("Fpzl").InnerText.Equals("专用发票") ? 0 : 2;
                inv.InvCode = node.SelectSingleNode("Lbdm").InnerText;
                inv.InvNr = int.Parse(node.SelectSingleNode("Fphm").InnerText);
                // Kprq must match yyyyMMdd exactly, eight digits with no separators, or ParseExact
                // throws FormatException.
                inv.InvDate = DateTime.ParseExact(node.SelectSingleNode("Kprq").InnerText, dateFormat, null);
                inv.CustName = node.SelectSingleNode("Gfmc").InnerText;
                inv.CustTaxCode = node.SelectSingleNode("Gfsh").InnerText;
                inv.CustBankNr = node.SelectSingleNode("Gfyhzh").InnerText;
                inv.CustAddrTel = node.SelectSingleNode("Gfdzdh").InnerText;
                // Double.Parse uses the current culture, so the decimal separator in the file must
                // match it.
                inv.totalValue = Double.Parse(node.SelectSingleNode("Hjje").InnerText);
                inv.totalTax = Double.Parse(node.SelectSingleNode("Hjse").InnerText);
                inv.Memo = node.SelectSingleNode("Bz").InnerText;
                inv.Kpr = node.SelectSingleNode("Kpr").InnerText;
                inv.Fhr = node.SelectSingleNode("Fhr").InnerText;
                inv.Skr = node.SelectSingleNode("Skr").InnerText;
                inv.Xfmc = node.SelectSingleNode("Xfmc").InnerText;
                inv.Xfsh = node.SelectSingleNode("Xfsh").InnerText;
                inv.Xfyhzh = node.SelectSingleNode("Xfyhzh").InnerText;
                inv.Xfdzdh = node.SelectSingleNode("Xfdzdh").InnerText;
                //增加明细信息
                XmlNode spxx = node.SelectSingleNode("Spxx");
                XmlNodeList sphNodeList = spxx.SelectNodes("Sph");
                List<DOInvoiceItem> items = new List<DOInvoiceItem>();
                DOInvoiceItem item = null;
                foreach (XmlNode sphNode in sphNodeList)
                {
                    item = new DOInvoiceItem();
                    item.Sequence = int.Parse(sphNode.SelectSingleNode("Xh").InnerText);
                    item.ItemName = sphNode.SelectSingleNode("Spmc").InnerText;
                    item.Spec = sphNode.SelectSingleNode("Ggxh").InnerText;
                    item.Unit = sphNode.SelectSingleNode("Jldw").InnerText;
                    // An empty Dj or Sl becomes 0, while an empty Je, Slv or Se makes Double.Parse
                    // throw.
                    item.Price = sphNode.SelectSingleNode("Dj").InnerText.Equals("") ? 0 : Double.Parse(sphNode.SelectSingleNode("Dj").InnerText);
                    item.Qty = sphNode.SelectSingleNode("Sl").InnerText.Equals("") ? 0 : Double.Parse(sphNode.SelectSingleNode("Sl").InnerText);
                    item.Money = Double.Parse(sphNode.SelectSingleNode("Je").InnerText);
                    item.TaxRate = Double.Parse(sphNode.SelectSingleNode("Slv").InnerText);
                    item.Tax = Double.Parse(sphNode.SelectSingleNode("Se").InnerText);

                    items.Add(item);
                }

                inv.Items = items;

                invs.Add(inv);
            }

        }
    }
}
