/*
 * Streams a list of documents into one XML file with XmlWriter. First comes a count, then one
 * block of header fields per document, each followed by its lines. Every value is written exactly
 * as stored on DODocument and DODocumentItem; nothing is converted between tax modes or rounded.
 * Numbers use the default ToString, so their decimal separator follows the current culture.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using DorriVan.BL;

namespace DorriVan.Models
{
    /// <summary>
    /// Writes documents with their lines as XML for the invoicing software, in the family of files
    /// that InvImportXml reads: GBK, Kp/Fpxx with the number of documents (Zsl), and under Fpsj one
    /// Fp a document with its lines (Spxx/Sph).
    /// </summary>
    public class Export2Xml
    {
        public void SaveAsXml(string fileName, List<DODocument> docs)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.GetEncoding("GBK");
            settings.Indent = true;
            // Disposing the writer flushes and closes the file, even when a document throws
            // part-way through.
            using (XmlWriter w = XmlWriter.Create(fileName, settings))
            {
                w.WriteStartDocument();
                w.WriteStartElement("Kp");
                w.WriteStartElement("Fpxx");
                // The count is taken from the list before the loop, so it always equals the number
                // of Fp elements written below.
                w.WriteElementString("Zsl", docs.Count.ToString());
                w.WriteStartElement("Fpsj");
                foreach (DODocument doc in docs)
                {
                    w.WriteStartElement("Fp");
                    w.WriteElementString("Djh", doc.DocumentNr);
                    // Type 0 is written as 专用发票, and any other value, not only 1, as 普通发票.
                    w.WriteElementString("Fpzl", doc.InvoiceType == 0 ? "专用发票" : "普通发票");
                    w.WriteElementString("Gfmc", doc.CustomerName);
                    w.WriteElementString("Gfsh", doc.CustomerTaxNr);
                    w.WriteElementString("Gfyhzh", doc.CustomerBankAccountNr);
                    w.WriteElementString("Gfdzdh", doc.CustomerAddressTel);
                    w.WriteElementString("Bz", doc.Memo);
                    w.WriteElementString("Fhr", doc.Checker);
                    w.WriteElementString("Skr", doc.Payee);
                    // 含税标志: Je and Dj below include tax when it is 1.
                    w.WriteElementString("Hsbz", doc.IncludeTax ? "1" : "0");
                    w.WriteStartElement("Spxx");
                    foreach (DODocumentItem item in doc.Items)
                    {
                        w.WriteStartElement("Sph");
                        w.WriteElementString("Xh", item.Sequence.ToString());
                        w.WriteElementString("Spmc", item.ProductName);
                        w.WriteElementString("Ggxh", item.Spec);
                        w.WriteElementString("Jldw", item.Unit);
                        // Price and Money are written in the line's own mode, tax included or not
                        // per Hsbz above, not converted through getExPrice or getValueExTax.
                        w.WriteElementString("Dj", item.Price.ToString());
                        w.WriteElementString("Sl", item.Quantity.ToString());
                        w.WriteElementString("Je", item.Money.ToString());
                        w.WriteElementString("Slv", item.TaxRate.ToString());
                        w.WriteElementString("Se", item.Tax.ToString());
                        w.WriteEndElement();
                    }
                    // The first call closes Spxx and the second closes this document's Fp.
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                // Ends every element still open, here Fpsj, Fpxx and Kp, in that order.
                w.WriteEndDocument();
            }
        }
    }
}
