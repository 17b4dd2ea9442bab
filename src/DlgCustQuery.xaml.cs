using System;
using System.Collections.Generic;
using System.Windows;

using DorriVan.BL;

namespace DorriVan
{
    /// <summary>
    /// Interaction logic for DlgCustQuery.xaml
    /// </summary>
    public partial class DlgCustQuery : Window
    {
        /// <summary>
        /// Stays null until a query succeeds. Callers should check DialogResult before reading
        /// CustsResult.
        /// </summary>
        private List<DOCustomer> custs = null;

        public List<DOCustomer> CustsResult
        {
            get { return custs; }
        }

        public DlgCustQuery()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The dialog closes with DialogResult true only when the query succeeds. On error a
        /// message is shown and the dialog stays open for another try.
        /// </summary>
        private void btCustQuery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ofQuery();
            }
            catch (Exception e2)
            {
                System.Windows.Forms.MessageBox.Show(e2.Message, "信息",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            this.DialogResult = true;
            ofClose();
        }

        /// <summary>
        /// Each non-blank box adds a contains-style LIKE filter.
        /// </summary>
        private void ofQuery()
        {
            CL.CSQLWhere cs = new CL.CSQLWhere();
            if (txtCustNr.Text.Trim().Length > 0)
                cs.addItem("CustomerNr", "CustomerNr like ?",
                System.Data.OleDb.OleDbType.WChar, "%" + txtCustNr.Text.Trim() + "%");
            if (txtCustIssueName.Text.Trim().Length > 0)
                cs.addItem("IssueName", "IssueName like ?",
                System.Data.OleDb.OleDbType.WChar, "%" + txtCustIssueName.Text.Trim() + "%");
            if (txtCustName.Text.Trim().Length > 0)
                cs.addItem("CustomerName", "CustomerName like ?",
                System.Data.OleDb.OleDbType.WChar, "%" + txtCustName.Text.Trim() + "%");
            if (txtCustTaxNr.Text.Trim().Length > 0)
                cs.addItem("CustomerTaxNr", "CustomerTaxNr like ?",
                System.Data.OleDb.OleDbType.WChar, "%" + txtCustTaxNr.Text.Trim() + "%");
            CL.MCustomer mc = new CL.MCustomer();
            custs = mc.FindCusts(cs);
        }

        private void ofClose()
        {
            Close();
        }

        private void btQueryCancle_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            ofClose();
        }
    }
}
