/*
 * Dialog for looking up a customer and picking one. On load and on the query button it builds a
 * CSQLWhere of contains-style LIKE filters from the non-empty text boxes, fetches matches with
 * MCustomer.FindCusts and shows them in dataGrid1. Selecting a row stores it in Cust, sets
 * DialogResult true and closes the dialog. Query errors show in a message box and leave the dialog
 * open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using DorriVan.BL;

namespace DorriVan
{
    /// <summary>
    /// Interaction logic for DlgDocCustSel.xaml
    /// </summary>
    public partial class DlgDocCustSel : Window
    {
        /// <summary>
        /// Starts as an empty DOCustomer, so Cust is never null even when no row was picked;
        /// callers should check DialogResult first.
        /// </summary>
        private DOCustomer custResult = new DOCustomer();

        public DlgDocCustSel()
        {
            InitializeComponent();
        }

        public DOCustomer Cust
        {
            get { return custResult; }
        }
        private void btQuery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ofQuery();
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message);
            }
        }

        private void ofQuery() {
           CL.CSQLWhere cs=new CL.CSQLWhere();
           // Trimmed text is wrapped in % for a contains match, so "12" becomes "%12%". A blank
           // box adds no condition, so all boxes blank means FindCusts runs with no filter items.
           if (txtCustNr.Text.Trim().Length > 0)
           {
               cs.addItem("CustomerNr", "CustomerNr like ?", 
               System.Data.OleDb.OleDbType.WChar, "%"+txtCustNr.Text.Trim()+"%");
           }
           if (txtCustName.Text.Trim().Length > 0)
               cs.addItem("CustomerName", "CustomerName like ?", System.Data.OleDb.OleDbType.WChar, "%" + txtCustName.Text.Trim() + "%");
           if (txtCustIssueName.Text.Trim().Length > 0)
               cs.addItem("IssueName", "IssueName like ?",
                System.Data.OleDb.OleDbType.WChar, "%" + txtCustIssueName.Text.Trim() + "%");
           if (txtCustTaxNr.Text.Trim().Length > 0)
               cs.addItem("CustomerTaxNr", "CustomerTaxNr like ?",
                System.Data.OleDb.OleDbType.WChar, "%" + txtCustTaxNr.Text.Trim() + "%");
           CL.MCustomer mc = new CL.MCustomer();
           List<DOCustomer> li = mc.FindCusts(cs);
            dataGrid1.ItemsSource = null;
            dataGrid1.ItemsSource = li;
        } 

        private void ofClose()
        {
            Close();
        }

        /// <summary>
        /// SelectionChanged fires on the first selected row, so a single click already picks and
        /// closes. The guard skips events with nothing selected, such as those raised when
        /// ItemsSource is reset.
        /// </summary>
        private void dataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dataGrid1.SelectedItems != null
                && dataGrid1.SelectedItems.Count > 0)
            {
                custResult = (DOCustomer)dataGrid1.SelectedItems[0];
                // Setting DialogResult works only when the window was opened with ShowDialog; WPF
                // throws if it was shown with Show.
                this.DialogResult = true;
                ofClose();
            }
        }

        private void dataGrid1_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (dataGrid1.SelectedItems != null
                && dataGrid1.SelectedItems.Count > 0)
            {
                custResult = (DOCustomer)dataGrid1.SelectedItems[0];
                this.DialogResult = true;
                ofClose();
            }
        }

        /// <summary>
        /// Runs the query once on load, with whatever the boxes hold then, so the grid is filled
        /// before the user types anything.
        /// </summary>
        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                ofQuery();
            }
            catch (Exception e2)
            {
                MessageBox.Show( e2.Message);
            }

        }

 
    }
}
