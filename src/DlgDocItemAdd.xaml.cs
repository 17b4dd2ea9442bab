/*
 * Dialog for editing one document line item. The caller assigns Item, which fills the text boxes.
 * After that, the TextChanged handlers for quantity, price and amount keep tempItem's quantity,
 * price, money and tax consistent, and setValueText writes the recomputed values back to the other
 * boxes. Picking a product fills the fields from DlgDocProSel. Saving checks the boxes, copies
 * them into tempItem with money and tax rounded to two places, and sets DialogResult to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DorriVan.BL;

namespace DorriVan {
    
    
    /// <summary>
    /// DlgDocItemAdd
    /// </summary>
    public partial class DlgDocItemAdd : Window {
        
        /// <summary>
        /// The TextChanged handlers change tempItem as the user types, not only on save, and
        /// cancelling does not undo those changes.
        /// </summary>
        private DODocumentItem tempItem;
        private DOProduct pro;
        /// <summary>
        /// Until changeCount is set, the handlers do not recompute values. It becomes true once a
        /// quantity other than 1, or a nonzero price or amount, is typed, and nothing resets it.
        /// </summary>
        private bool changeCount = false;
        private string taxItem = "";
        /// <summary>
        /// hasItems marks an item that came with a nonzero tax rate. That rate is passed to the
        /// product picker and is not overwritten from the rate box when the price changes.
        /// </summary>
        private bool hasItems = false;
        
        public DODocumentItem Item
        {
            get
            {
                return tempItem;
            }
            set
            {
                tempItem = value;
                // Each text assignment fires that box's TextChanged handler, which already sees
                // tempItem, so values may be recomputed during loading once changeCount is set.
                txtIncludeTax.Text = tempItem.IncludeTax ? "含税" : "不含税";
                txtTaxRate.Text = tempItem.TaxRate.ToString();
                if (tempItem.TaxRate != 0)
                {
                    hasItems = true;
                }
                txtQty.Text = tempItem.Quantity.ToString();
                txtTax.Text = tempItem.Tax.ToString();
                txtValue.Text = tempItem.Money.ToString();
                txtPrice.Text = tempItem.Price.ToString();
                txtProName.Text = tempItem.ProductName;
                txtProNr.Text = tempItem.ProductNr;
                txtSpec.Text = tempItem.Spec;
                txtUnit.Text = tempItem.Unit;
                taxItem = tempItem.TaxItem;
                // When the item already names a product, a DOProduct holding just that number is
                // created so that save writes the number back.
                if (tempItem.ProductNr != null)
                {
                    if (pro == null)
                    {
                        pro = new DOProduct();
                        pro.ProductNr = tempItem.ProductNr;
                    }
                }
            }
        }
        
        public DlgDocItemAdd()
        {
            InitializeComponent();
        }
        
        private void btProSel_Click(object sender, RoutedEventArgs e)
        {
            DlgDocProSel dlg = new DlgDocProSel();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (hasItems)
            {
                dlg.TaxRate = tempItem.TaxRate;
            }
            else
            {
                dlg.TaxRate = 0;
            }
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                pro = dlg.Pro;
                txtTaxRate.Text = pro.TaxRate.ToString();
                txtProName.Text = pro.IssueProductName;
                txtProNr.Text = pro.ProductNr;
                txtSpec.Text = pro.Spec;
                txtUnit.Text = pro.Unit;
                taxItem = pro.TaxItem;
                // The price follows the item's tax mode, inclusive or exclusive. Tax is prefilled
                // as the exclusive price times the rate for a quantity of 1.
                if (tempItem.IncludeTax)
                {
                    txtPrice.Text = pro.getIncPrice().ToString();
                }
                else
                {
                    txtPrice.Text = pro.getExPrice().ToString();
                }
                txtQty.Text = "1";
                txtTax.Text = NumberUtil.mul(pro.getExPrice(), pro.TaxRate).ToString();
                txtTaxRate.Text = pro.TaxRate.ToString();
            }
        }
        
        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            addItem();
        }
        
        private void ofClose()
        {
            Hide();
        }
        
        private void addItem()
        {
            bool taxRateOk = true;
            bool priceOk = true;
            bool valueOk = true;
            // An item that arrived with a rate cannot be saved with a different value in the rate
            // box.
            if (tempItem.TaxRate > 0)
            {
                if (!txtTaxRate.Text.Equals(tempItem.TaxRate.ToString()))
                {
                    MessageBox.Show("明细税率不一致！");
                    taxRateOk = false;
                    return;
                }
            }
            // This check uses tempItem.Price as kept current by the handlers, not the price box
            // text.
            if (tempItem.Price <= 0)
            {
                MessageBox.Show("单价应大于0！");
                priceOk = false;
            }
            else
            {
                string value = txtValue.Text.Trim();
                if (double.Parse(value) <= 0)
                {
                    MessageBox.Show("金额应大于0！");
                    valueOk = false;
                }
                else if (taxRateOk && priceOk && valueOk)
                {
                    string name = txtProName.Text.Trim();
                    string qty = txtQty.Text.Trim();
                    string unit = txtUnit.Text.Trim();
                    string spec = txtSpec.Text.Trim();
                    string tax = txtTax.Text.Trim();
                    string taxRate = txtTaxRate.Text.Trim();
                    double rate;
                    try
                    {
                        rate = toDouble(taxRate);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("税率必须为数字");
                        return;
                    }
                    if (name.Length == 0)
                    {
                        MessageBox.Show("商品名称不能为空");
                    }
                    else if (qty.Length == 0)
                    {
                        MessageBox.Show("商品数量不能为空");
                    }
                    else if (value.Length == 0)
                    {
                        MessageBox.Show("金额不能为空");
                    }
                    else if (rate == 0)
                    {
                        MessageBox.Show("税率不能为0");
                    }
                    else
                    {
                        // All checks passed, so the box values are copied into tempItem with money
                        // and tax rounded to two decimals.
                        tempItem.ProductName = name;
                        if (pro != null) tempItem.ProductNr = pro.ProductNr;
                        tempItem.Quantity = double.Parse(qty);
                        tempItem.Unit = unit;
                        tempItem.Spec = spec;
                        tempItem.Money = Math.Round(double.Parse(value), 2);
                        tempItem.Tax = Math.Round(double.Parse(tax), 2);
                        tempItem.TaxItem = taxItem;
                        tempItem.TaxRate = double.Parse(taxRate);
                        tempItem.Price = Math.Round(tempItem.Price, 2);
                        tempItem.Tax = Math.Round(tempItem.Tax, 2);
                        DialogResult = true;
                        ofClose();
                    }
                }
            }
        }
        
        private double toDouble(string doubleStr)
        {
            // Normalizes partial input while typing: '-' or empty becomes 0, '.5' becomes 0.5 and
            // '5.' becomes 5. Other non-numeric text still makes double.Parse throw, which the
            // callers catch.
            if ("-".Equals(doubleStr)) doubleStr = "0";
            if (doubleStr.Length == 0) doubleStr = "0";
            if (doubleStr.StartsWith(".")) doubleStr = "0" + doubleStr;
            if (doubleStr.EndsWith(".")) doubleStr = doubleStr.Substring(0, doubleStr.LastIndexOf("."));
            return double.Parse(doubleStr);
        }
        
        private void setValueText(DODocumentItem item, TextBox text)
        {
            // Every box except the one passed in is refreshed, so the text being typed is not
            // replaced. Passing null refreshes all four to undo invalid input, and these writes
            // fire the other boxes' handlers in turn.
            if (!txtQty.Equals(text)) txtQty.Text = item.Quantity.ToString();
            if (!txtPrice.Equals(text)) txtPrice.Text = item.Price.ToString();
            if (!txtValue.Equals(text)) txtValue.Text = item.Money.ToString();
            if (!txtTax.Equals(text)) txtTax.Text = item.Tax.ToString();
        }
        
        private double reCalTaxByValue(double value, double taxRate, bool isIncludeTax)
        {
            double tax = 0;
            // For an inclusive amount, the tax is the part above the net value: 113 at rate 0.13
            // gives 113 - 113/1.13 = 13. For an exclusive amount, it is the value times the rate:
            // 100 at 0.13 gives 13.
            if (isIncludeTax)
                tax = NumberUtil.sub(value, NumberUtil.div(value, NumberUtil.add(1, taxRate)));
            else
                tax = NumberUtil.mul(value, taxRate);
            return tax;
        }
        
        private void btCancle_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            ofClose();
        }
        
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            double qty = 0;
            try
            {
                qty = toDouble(txtQty.Text);
                // A quantity other than 1 counts as a real change, since 1 is what the product
                // picker fills in.
                if (qty != 1)
                {
                    changeCount = true;
                }
            }
            catch (Exception)
            {
                setValueText(tempItem, null);
                MessageBox.Show("数量必须为数字");
                return;
            }
            // A zero or negative quantity restores the boxes from tempItem instead of updating it.
            if (qty <= 0)
            {
                setValueText(tempItem, null);
                MessageBox.Show("数量必须大于零");
            }
            else if (changeCount)
            {
                tempItem.Quantity = qty;
                // The amount follows price times quantity, so price 12.5 and quantity 4 give 50,
                // and the tax is then recomputed from that amount.
                tempItem.Money = NumberUtil.mul(tempItem.Price, qty);
                tempItem.Tax = reCalTaxByValue(tempItem.Money, tempItem.TaxRate, tempItem.IncludeTax);
                setValueText(tempItem, txtQty);
            }
        }
        
        private void txtPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            double price = 0;
            try
            {
                price = toDouble(txtPrice.Text);
            }
            catch (Exception)
            {
                setValueText(tempItem, null);
                MessageBox.Show("单价必须为数字");
                return;
            }
            // A nonzero price counts as a change. A zero price is applied only if changeCount was
            // already set, and save rejects it.
            if (price != 0)
            {
                changeCount = true;
            }
            if (changeCount)
            {
                if (price < 0)
                {
                    setValueText(tempItem, null);
                    MessageBox.Show("单价必须大于零");
                }
                else
                {
                    tempItem.Price = price;
                    tempItem.Money = NumberUtil.mul(tempItem.Price, tempItem.Quantity);
                    // An item that came with a rate keeps it, for the rate check on save.
                    if (!hasItems) tempItem.TaxRate = toDouble(txtTaxRate.Text);
                    tempItem.Tax = reCalTaxByValue(tempItem.Money, tempItem.TaxRate, tempItem.IncludeTax);
                    setValueText(tempItem, txtPrice);
                }
            }
        }
        
        private void txtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            double value = 0;
            try
            {
                value = toDouble(txtValue.Text);
                if (value != 0)
                {
                    changeCount = true;
                }
            }
            catch (Exception)
            {
                setValueText(tempItem, null);
                MessageBox.Show("金额必须为数字");
                return;
            }
            if (changeCount)
            {
                if (value < 0)
                {
                    setValueText(tempItem, null);
                    MessageBox.Show("金额必须大于零");
                }
                else
                {
                    // Typing an amount clears the discount flag and derives the unit price from
                    // it: amount 200 over quantity 4 gives 50.
                    tempItem.IsDiscountLine = false;
                    tempItem.Money = value;
                    tempItem.Price = NumberUtil.div(value, tempItem.Quantity);
                    tempItem.Tax = reCalTaxByValue(tempItem.Money, tempItem.TaxRate, tempItem.IncludeTax);
                    setValueText(tempItem, txtValue);
                }
            }
        }
    }
}
