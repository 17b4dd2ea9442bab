/*
 * Product picker dialog that lists products matching optional filters in dataGrid1 and hands the
 * chosen row back through Pro with DialogResult true. The list loads when the window opens and
 * again on the query button, both through ofQuery, and any error there is shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DorriVan.CL;
using DorriVan.BL;

namespace DorriVan
{
    /// <summary>
    /// DlgDocProSel.xaml 的交互逻辑
    /// </summary>
    public partial class DlgDocProSel : Window
    {
        //税率查询
        double taxRate = 0.0;
        /// <summary>
        /// Write-only. A value above zero limits the list to that exact tax rate, while the default
        /// 0 applies no tax filter; set it before the window loads.
        /// </summary>
        public double TaxRate
        {
            set
            {
                taxRate = value;
            }
        }
        private DOProduct proResult = new DOProduct();
        public DOProduct Pro
        {
            get
            {
                return proResult;
            }
        }
        public DlgDocProSel()
        {
            InitializeComponent();
        }
        //点击查询
        private void btProQuery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ofQuery();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //商品信息查询
        private void ofQuery()
        {
            CSQLWhere w = new CSQLWhere();
            if (taxRate > 0)
            {
                // Each condition carries a '?' placeholder plus the OleDb type of its parameter
                // value.
                w.addItem("TaxRate", "TaxRate=?", System.Data.OleDb.OleDbType.Double,taxRate);
                
            }
            if (txtProNr.Text.Trim().Length > 0)
            {
                // The text is wrapped in '%' so it matches anywhere in the field: "12" finds
                // "A1203".
                w.addItem("ProductNr", "ProductNr like ?", System.Data.OleDb.OleDbType.WChar, "%" + txtProNr.Text.Trim() + "%");
            }
            if (txtProIssueName.Text.Trim().Length > 0)
                w.addItem("IssueProductName", "IssueProductName like ?", System.Data.OleDb.OleDbType.WChar, "%" + txtProIssueName.Text.Trim() + "%");
            MProduct m = new MProduct();
            List<DOProduct> ps = m.FindPros(w);
            // Clearing ItemsSource before assigning the new list makes the grid drop the old rows
            // and bind afresh.
            dataGrid1.ItemsSource = null;
            dataGrid1.ItemsSource = ps;
        }
        //关闭窗口
        void ofClose()
        {
            Close();
        }
        //选择商品行选择
        private void dataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A single selection already picks the product and closes the dialog. The double-click
            // handler below does the same after checking the selection count.
            proResult = (DOProduct)dataGrid1.SelectedItems[0];
            this.DialogResult = true;
            ofClose();
        }
        //双击返回商品选择
        private void dataGrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dataGrid1.SelectedItems != null && dataGrid1.SelectedItems.Count > 0)
            {
                proResult = (DOProduct)dataGrid1.SelectedItems[0];
                this.DialogResult = true;
                ofClose();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ofQuery();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
