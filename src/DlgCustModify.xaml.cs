/*
 * Edit dialog for one customer. Callers fill the text boxes through set-only properties, and the
 * save button validates the input, writes the customer through MCustomer.Update and closes with a
 * true result. CustResult then returns the customer, re-read from the database by code and name
 * when that re-read finds a row.
 */
using DorriVan.BL;
using DorriVan.CL;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DorriVan
{
    /// <summary>
    /// DlgCustModify.xaml 的交互逻辑
    /// </summary>
    public partial class DlgCustModify : Window
    {

        /// <summary>
        /// Returns the working customer, which ofCheck may replace with the re-read row after a
        /// successful save.
        /// </summary>
        public DOCustomer CustResult
        {
            get
            {
                return cs;
            }
        }
        public string CustomerNr { set { txtCustNr.Text = value; } }
        /// <summary>
        /// The id is kept only in cs, not in any box, and Update looks the row up by it, so it must
        /// be set before saving.
        /// </summary>
        public int CustomerId { set { cs.CustomerId = value; } }
        public string CustomerName { set { txtCustName.Text = value; } }
        public string CustomerTaxNr { set { txtCustTaxNr.Text = value; } }
        public string IssueName { set {txtCustIssueName.Text = value; }}
        public string CustomerAddressTel { set { txtAddressTel.Text = value;} }
        public string CustEmail {set {txtMail.Text = value; }}
        public string CustomerBankNr { set { txtBankNr.Text = value; } }
        public string CustMemo { set { txtMemo.Text = value; } }
        private DOCustomer cs = new DOCustomer();

        public DlgCustModify()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any exception from the check or the database is shown in a message box, and the dialog
        /// stays open.
        /// </summary>
        private void btCustSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ofCheck();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "更新失败");
            }
        }

        private void ofCheck()
        {
            // Code and display name are required; a blank one shows a message and returns with
            // nothing saved.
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
            // A blank optional box leaves the matching field in cs as it was, and Update writes a
            // field that is still null as an empty string.
            if (txtCustName.Text.Trim().Length > 0) cs.CustomerName = txtCustName.Text.Trim();
            if (txtCustTaxNr.Text.Trim().Length > 0) cs.CustomerTaxNr = txtCustTaxNr.Text.Trim();
            if (txtAddressTel.Text.Trim().Length > 0) cs.CustomerAddressTel = txtAddressTel.Text.Trim();
            if (txtMail.Text.Trim().Length > 0) cs.CustEmail = txtMail.Text.Trim();
            if (txtBankNr.Text.Trim().Length > 0) cs.CustomerBankNr = txtBankNr.Text.Trim();
            if (txtMemo.Text.Trim().Length > 0) cs.CustMemo = txtMemo.Text.Trim();

            MCustomer m = new MCustomer();
            // Update sets a null CustomerName on cs to an empty string, so when the name box was
            // blank the re-read below filters on an empty name.
            if (m.Update(cs) > 0)//如果有更新
            {
                CSQLWhere sqlWhere = new CSQLWhere();
                sqlWhere.addItem("CustomerNr", "CustomerNr=?", OleDbType.WChar, cs.CustomerNr);
                sqlWhere.addItem("CustomerName", "CustomerName=?", OleDbType.WChar, cs.CustomerName);
                List<DOCustomer> custs = m.FindCusts(sqlWhere);
                // If the re-read finds nothing, cs keeps the values just saved.
                if (custs != null && custs.Count > 0) cs = custs[0];
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                MessageBox.Show("修改失败！");
            }
        }

        private void btCustCancle_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }



    }
}
