/*
 * A modal customer-entry dialog reads its text boxes into one DOCustomer and rejects an empty code
 * or name, or a code already stored. It inserts the customer through MCustomer and closes with
 * DialogResult true only after a successful insert; Cancel closes it with false. Any other failure
 * leaves the dialog open for another try.
 */
using DorriVan.BL;
using DorriVan.CL;
using System;
using System.Windows;

namespace DorriVan
{
    /// <summary>
    /// DlgCustAdd.xaml 的交互逻辑
    /// </summary>
    public partial class DlgCustAdd : Window
    {
        /// <summary>
        /// After a successful save this holds the customer as read back from the database.
        /// </summary>
        public DOCustomer CustResult
        {
            // Before a successful save this returns the blank customer made with the dialog, not
            // null, so callers should check DialogResult first.
            get
            {
                return cs;
            }
        }
        private DOCustomer cs = new DOCustomer();

        public DlgCustAdd()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Exceptions from the database calls in ofCheck are shown under 保存失败, and the dialog stays
        /// open.
        /// </summary>
        private void btCustSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ofCheck();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "保存失败");
            }
        }

        /// <summary>
        /// Customer code and name are required, and the code must not exist yet; optional fields
        /// are copied only when non-blank.
        /// </summary>
        private void ofCheck()
        {
            // The same cs object is reused across tries. A blank optional box is skipped rather
            // than cleared, so text saved from an earlier attempt, then erased, is still inserted.
            if (txtCustNr.Text.Trim().Length > 0)
                cs.CustomerNr = txtCustNr.Text.Trim();
            else
            {
                MessageBox.Show(this, "客户代码不能为空！");
                return;
            }
            if (txtCustIssueName.Text.Trim().Length > 0)
                cs.IssueName = txtCustIssueName.Text.Trim();
            else
            {
                MessageBox.Show(this, "名称不能为空！");
                return;
            }
            if (txtCustName.Text.Trim().Length > 0) cs.CustomerName = txtCustName.Text.Trim();
            if (txtCustTaxNr.Text.Trim().Length > 0) cs.CustomerTaxNr = txtCustTaxNr.Text.Trim();
            if (txtAddressTel.Text.Trim().Length > 0) cs.CustomerAddressTel = txtAddressTel.Text.Trim();
            if (txtMail.Text.Trim().Length > 0) cs.CustEmail = txtMail.Text.Trim();
            if (txtBankNr.Text.Trim().Length > 0) cs.CustomerBankNr = txtBankNr.Text.Trim();
            if (txtMemo.Text.Trim().Length > 0) cs.CustMemo = txtMemo.Text.Trim();

            MCustomer m = new MCustomer();
            // The duplicate check runs before Insert, so an existing code never reaches the
            // database.
            if (m.FindDOByNr(cs.CustomerNr) != null)
            {
                MessageBox.Show(this, "客户代码已存在，保存失败！");
                return;
            }
            // A row count above zero counts as success.
            if (m.Insert(cs) > 0)
            {
                // Replaces the typed object with the row as read back, which is what CustResult
                // then returns.
                cs = m.FindDOByNr(cs.CustomerNr);
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                MessageBox.Show("保存失败！");
            }
        }

        private void btCustCancle_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
