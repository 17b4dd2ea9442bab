/*
 * Shows the invoice passed in through ModiInv: on load its header fields fill the text boxes and
 * its items fill the grid, so ModiInv must be set before the window is shown.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DorriVan.CL;
using DorriVan.BL;

namespace DorriVan
{
    /// <summary>
    /// DlgInvItems.xaml 的交互逻辑
    /// </summary>
    public partial class DlgInvItems : Window
    {

        public DOInvoice ModiInv
        {
            get { return inv; }
            set { inv = value; }
        }
        private DOInvoice inv = new DOInvoice();

        public DlgInvItems()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtIncludeTax.Text = "不含税";
            // InvType 0 shows the VAT special invoice label; every other value shows the ordinary
            // invoice label.
            txtInvType.Text = (inv.InvType == 0) ? "增值税专用发票" : "增值税普通发票";
            txtDocNr.Text = inv.DocNr;
            txtCustName.Text = inv.CustName;
            txtCustTaxNr.Text = inv.CustTaxCode;
            txtCustBankNr.Text = inv.CustBankNr;
            txtCustAddrTel.Text = inv.CustAddrTel;
            txtInvCode.Text = inv.InvCode;
            txtInvDate.Text = inv.InvDate.ToString("yyyy-MM-dd");
            txtInvNr.Text = inv.InvNr.ToString();
            // The shown total includes tax: a TotalValue of 100 and a TotalTax of 13 display as
            // 113.
            txtTotalValueIncTax.Text = (inv.TotalValue + inv.TotalTax).ToString();
            fillDocItem(inv.Items);
        }

        private void fillDocItem(List<DOInvoiceItem> dItems)
        {
            if (dItems == null || dItems.Count == 0)
            {
                this.dataGrid1.ItemsSource = null;
                return;
            }
            // Clearing ItemsSource first makes the grid reload even when the same list instance is
            // assigned again.
            this.dataGrid1.ItemsSource = null;
            this.dataGrid1.ItemsSource = dItems;
            return;

        }
    }
}
