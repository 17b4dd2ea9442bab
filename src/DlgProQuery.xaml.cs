/*
 * Dialog that searches products by number, name and IssueProductName using contains-style LIKE
 * filters, and passes the list found to the caller through ProsResult. The query button runs
 * MProduct.FindPros, then sets DialogResult true and closes; on error it shows a message and stays
 * open. Cancel closes with DialogResult false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using DorriVan.BL;

namespace DorriVan
{
    /// <summary>
    /// Interaction logic for DlgProQuery.xaml
    /// </summary>
    public partial class DlgProQuery : Window
    {
        /// <summary>
        /// Stays null until a query succeeds, so ProsResult is null after a cancel.
        /// </summary>
        private List<DOProduct> pros = null;

        public List<DOProduct> ProsResult
        {
            get { return pros; }
        }

        public DlgProQuery()
        {
            InitializeComponent();
        }

        private void btProQuery_Click(object sender, RoutedEventArgs e)
        {

            try { 
                 ofQuery();
             }
              catch (Exception e2)
            {
                System.Windows.Forms.MessageBox.Show(e2.Message, "信息", 
                    System.Windows.Forms.MessageBoxButtons.OK, 
                    System.Windows.Forms.MessageBoxIcon.Error);
                  
                return; 
            }
         
             // Reached only when the query did not throw; the dialog closes with true even when
             // the list is empty, and the caller decides what to do with it.
             this.DialogResult = true;
                 ofClose();
        }
        private void ofQuery()
        {
            CL.CSQLWhere cs = new CL.CSQLWhere();
            // Each non-blank box adds one "%text%" condition; with all three boxes blank, FindPros
            // runs with no filter items.
            if (txtProNr.Text.Trim().Length > 0)
            {
                cs.addItem("ProductNr", "ProductNr like ?",
                System.Data.OleDb.OleDbType.WChar, "%" + txtProNr.Text.Trim() + "%");
            }
            if (txtProName.Text.Trim().Length > 0)
                cs.addItem("ProductName", "ProductName like ?", System.Data.OleDb.OleDbType.WChar, "%" + txtProName.Text.Trim() + "%");
            if (txtProIssueName.Text.Trim().Length > 0)
                cs.addItem("IssueProductName", "IssueProductName like ?",
                 System.Data.OleDb.OleDbType.WChar, "%" + txtProIssueName.Text.Trim() + "%");
            CL.MProduct mi = new CL.MProduct();
            pros = mi.FindPros(cs);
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
