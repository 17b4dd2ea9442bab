/*
 * Dialog for adding a product. ofCheck copies the form into ps, validates it, rejects an existing
 * product number and inserts the product through MProduct. On success Pro returns the product as
 * read back by number, and DialogResult is true. Any error is thrown as an exception and shown by
 * the save button handler, which leaves the dialog open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DorriVan.BL;
using DorriVan.CL;

namespace DorriVan
{
    /// <summary>
    /// DlgProAdd.xaml 的交互逻辑
    /// </summary>
    public partial class DlgProAdd : Window
    {
        DOProduct ps = new DOProduct();
        public DOProduct Pro
        {
            get
            {
                return ps;
            }
        }
        public DlgProAdd()
        {
            InitializeComponent();
            // These are the tax rates offered. The first one, 0.17, and "不含税" are preselected
            // below.
            cbTaxRate.Items.Add(0.17);
            cbTaxRate.Items.Add(0.13);
            cbTaxRate.Items.Add(0.06);
            cbTaxRate.Items.Add(0.04);
            cbIncludeTax.Items.Add("不含税");
            cbIncludeTax.Items.Add("含税");
            cbIncludeTax.SelectedIndex = 0;
            cbTaxRate.SelectedIndex = 0;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        //确定保存
        private void btProSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ofCheck();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //关闭界面
        void ofClose()
        {
            Close();
        }
        //检查是否重复
        void ofCheck()
        {
            // Number and issue name are required. Other text fields are copied only when
            // non-empty, and always onto the same ps, so after a failed save a field the user
            // cleared keeps its earlier value.
            if (txtProNr.Text.Trim().Length > 0)
            {
                ps.ProductNr = txtProNr.Text.Trim();
            }
            else
            {
                throw new Exception("编码不能为空！");
            }
            if (txtProIssueName.Text.Trim().Length > 0)
            {
                ps.IssueProductName = txtProIssueName.Text.Trim();
            }
            else
            {
                throw new Exception("名称不能为空！");
            }
            if (txtProName.Text.Trim().Length > 0)
            {
                ps.ProductName = txtProName.Text.Trim();
            }
            if (txtPrice.Text.Trim().Length > 0)
            {
                // A price that is not a number makes double.Parse throw, which aborts the save.
                ps.Price = double.Parse(txtPrice.Text.Trim());
            }
            if (txtUnit.Text.Trim().Length > 0)
            {
                ps.Unit = txtUnit.Text.Trim();
            }
            if (txtSpec.Text.Trim().Length > 0)
            {
                ps.Spec = txtSpec.Text.Trim();
            }
            ps.TaxRate = double.Parse(cbTaxRate.Text);
            // Any choice other than "不含税" counts as tax-included.
            ps.IncludeTax = cbIncludeTax.Text.Equals("不含税") == true ? false : true;
            MProduct m = new MProduct();
            if (m.FindDOByNr(ps.ProductNr) != null)
            {
                throw new Exception("编码已存在，保存失败！");
            }
            if (m.Insert(ps) > 0)
            {
                CSQLWhere w = new CSQLWhere();
                w.addItem("ProductNr", "ProductNr=?", System.Data.OleDb.OleDbType.WChar, ps.ProductNr);
                w.addItem("ProductName", "ProductName=?", System.Data.OleDb.OleDbType.WChar, ps.ProductName);
                // ps is replaced by the record read back after the insert, so Pro reflects what
                // was stored.
                ps = m.FindDOByNr(ps.ProductNr);
                this.DialogResult = true;
                ofClose();
            }
        }
        //关闭
        private void btProCancle_Click(object sender, RoutedEventArgs e)
        {
            // Cancel reports false, so the caller does not use Pro.
            this.DialogResult = false;
            ofClose();
        }
    }
}
