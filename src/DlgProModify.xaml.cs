/*
 * This is a dialog for editing an existing product. The caller fills the fields through the
 * write-only properties and sets ProductId, then shows the window. Save validates the input,
 * copies it into the held product, rejects a code owned by another product, writes the update and
 * reloads the record, which the caller then reads from Pro. Cancel just reports false.
 */
using DorriVan.CL;
using DorriVan.BL;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorriVan
{
    /// <summary>
    /// DlgProModify.xaml 的交互逻辑
    /// </summary>
    public partial class DlgProModify : Window
    {
        private DOProduct ps = new DOProduct();
        /// <summary>
        /// Only the product object holds the id. It must be set before saving, because both the
        /// update and the duplicate-code check depend on it.
        /// </summary>
        public int ProductId { set { ps.ProductId = value; } }
        public string ProductNr { set { this.txtProNr.Text = value; } }
        public double Price { set { this.txtPrice.Text = value.ToString(); } }
        public string ProductName { set { this.txtProName.Text = value; } }
        public string Spec { set { this.txtSpec.Text = value; } }
        public string Unit { set { this.txtUnit.Text = value; } }
        public string IssueProductName { set { this.txtProIssueName.Text = value; } }
        public string TaxRate { set { this.cbTaxRate.Text = value; } }
        public string IncludeTax { set { this.cbIncludeTax.Text = value; } }
        public DOProduct Pro { get { return ps; } }
        /// <summary>
        /// 构造
        /// </summary>
        public DlgProModify()
        {
            InitializeComponent();
            cbTaxRate.Items.Add(0.17);//增值税率
            cbTaxRate.Items.Add(0.13);//增值税率
            cbTaxRate.Items.Add(0.06);//增值税率
            cbTaxRate.Items.Add(0.04);//增值税率
            cbIncludeTax.Items.Add("不含税");//价格是否含税
            cbIncludeTax.Items.Add("含税");//价格是否含税
        }

        private void btProSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ofCheck();
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message, "更新失败");
            }
        }

        private void ofClose()
        {
            this.Hide();
        }

        /// <summary>
        /// A failed check returns without closing, but fields copied before it stay on the product.
        /// Parse failures throw and are shown by the save handler.
        /// </summary>
        private void ofCheck()
        {
            //校验
            if (txtProNr.Text.Trim().Length > 0)
            {
                ps.ProductNr = txtProNr.Text.Trim();
            }
            else
            {
                MessageBox.Show("编码不能为空！");
                return;
            }
            if (txtProIssueName.Text.Trim().Length > 0)
            {
                ps.IssueProductName = txtProIssueName.Text.Trim();
            }
            else
            {
                MessageBox.Show("名称不能为空！");
                return;
            }
            if (txtProName.Text.Trim().Length > 0)
            {
                ps.ProductName = txtProName.Text.Trim();
            }
            if (txtPrice.Text.Trim().Length > 0)
            {
                // An empty price leaves the previous price in place. Text that is not a number
                // throws a FormatException.
                ps.Price =double.Parse( txtPrice.Text.Trim());
            }
            ps.Unit = txtUnit.Text != null ? txtUnit.Text.Trim():txtUnit.Text;
            ps.Spec = txtSpec.Text != null ? txtSpec.Text.Trim() : txtSpec.Text;
            // An empty or non-numeric tax rate also throws, so the save is refused.
            ps.TaxRate =double.Parse(cbTaxRate.Text);
            // Only the first option added in the constructor means the price excludes tax. Any
            // other text, including empty text, counts as tax included.
            ps.IncludeTax =cbIncludeTax.Text.Equals("不含税")?false:true;

            //更新
            MProduct mp = new MProduct();
            // A code that another product already uses is refused, as DlgProAdd refuses it.
            DOProduct same = mp.FindDOByNr(ps.ProductNr);
            // A match on the product's own id is allowed. For example, when product 7 keeps its
            // code, the lookup returns product 7 and the save goes on.
            if (same != null && same.ProductId != ps.ProductId)
            {
                MessageBox.Show("编码已存在，保存失败！");
                return;
            }
            if (mp.Update(ps) > 0)
            {
                // The held product is replaced with the stored record, so Pro returns what the
                // lookup found.
                ps = mp.FindDOByNr(ps.ProductNr);
                this.DialogResult = true;
                ofClose();
            }
            else
            {
                MessageBox.Show("修改失败！");
            }
        }

        //取消
        private void btProCancle_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            ofClose();
        }
    }
}
