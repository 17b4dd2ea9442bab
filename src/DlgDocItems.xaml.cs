/*
 * Shows a DODocument's header fields and line items in a read-only WPF dialog. The caller must
 * assign ModiDoc before the window loads, because Window_Loaded copies the fields into text boxes
 * once and then binds the items to the grid.
 */
using System.Collections.Generic;
using DorriVan.BL;
using DorriVan.CL;

using System.Windows;

namespace DorriVan
{
    /// <summary>
    /// DlgDocItems.xaml 的交互逻辑
    /// </summary>
    public partial class DlgDocItems : Window
    {
        public DlgDocItems()
        {
            InitializeComponent();
        }

        public DODocument ModiDoc
        {
            get { return doc;}
            set { doc = value;}
        }
        /// <summary>
        /// Without an assigned document, the dialog shows this empty default one.
        /// </summary>
        private DODocument doc=new DODocument();
        private void fillDocItem(List<DODocumentItem> dItems)
        {
            // This runs after Window_Loaded fills the tax rate, so a document with no items also
            // ends up with a blank tax rate.
            if ((dItems == null) || (dItems.Count == 0))
            {
                this.dataGrid1.ItemsSource = null;
                this.txtTaxRate.Text = "";
                return;
            }
            // Clearing the source first makes the grid rebind even when the same list instance is
            // assigned again.
            this.dataGrid1.ItemsSource = null;
            this.dataGrid1.ItemsSource = dItems;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtIncludeTax.Text = (doc.IncludeTax) ? "含税" : "不含税";
            // Only InvoiceType 0 shows as a special VAT invoice; every other value shows as an
            // ordinary VAT invoice.
            this.txtInvType.Text = (doc.InvoiceType == 0) ? "增值税专用发票" : "增值税普通发票";
            this.txtDocNr.Text = doc.DocumentNr;
            this.txtCustName.Text = doc.CustomerName;
            this.txtCustTaxNr.Text = doc.CustomerTaxNr;
            this.txtCustBankNr.Text = doc.CustomerBankAccountNr;
            this.txtCustAddrTel.Text = doc.CustomerAddressTel;
            this.txtPayee.Text = doc.Payee;
            this.txtChecker.Text = doc.Checker;
            this.txtMemo.Text = doc.Memo;
            this.txtTaxRate.Text = doc.TaxRate.ToString();
            this.txtTotalValueIncTax.Text = doc.getTotalValueIncTax().ToString();
            fillDocItem(doc.Items);
        }

    }
}
