/*
 * A dialog that inserts a discount line into a caller's list of document items at index seq. While
 * it is open, the count, rate and amount boxes update one another through their TextChanged
 * handlers and the scratch item. Saving builds a negative line from the rate and amount boxes,
 * records each covered line's discount share, splices the new line in and renumbers the lines
 * after it. The list is modified in place.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data.OleDb;
using DorriVan.BL;
using DorriVan.CL;

namespace DorriVan
{
    /// <summary>
    /// DlgDiscountAdd.xaml 的交互逻辑
    /// </summary>
    public partial class DlgDiscountAdd : Window
    {
        /// <summary>
        /// Held by reference, so Save changes the caller's list. It must not be empty: Items[0]
        /// supplies the tax rate, tax mode and tax item.
        /// </summary>
        private List<DODocumentItem> Items = new List<DODocumentItem>();
        /// <summary>
        /// The new line goes at this index; the lines below it, from indexNo-1 downward, are the
        /// ones the discount may cover.
        /// </summary>
        private int indexNo = 0;
        private bool IncludeTax;
        private double DisCount = 1;
        private double totalValue = 0;
        /// <summary>
        /// Stays false until a handler sees a count other than 1 or a rate or amount other than 0,
        /// so Window_Loaded's initial values cause no recalculation. It never resets.
        /// </summary>
        private bool changeCount = false;
        /// <summary>
        /// Scratch line with the working total, the rate as a fraction, and the amount that the
        /// handlers restore the boxes from.
        /// </summary>
        DODocumentItem item = new DODocumentItem();

        public DlgDiscountAdd() {
            InitializeComponent();
        }

        public List<DODocumentItem> items {
            set {
                Items = value;
            }
            get {
                return Items;
            }
        }

        public int seq {
            set {
                indexNo = value;
            }
        }

        private void btDisSave_Click(object sender, RoutedEventArgs e) {
            // Empty text counts as 0; only positive amounts pass.
            if (toDouble(txtDisValue.Text) <= 0) {
                MessageBox.Show("折扣金额应大于0！");
                return;
            }

            DODocumentItem c = new DODocumentItem();
            // The rate box holds a percentage, hence the division by 100 below. The label adds the
            // line count when above one and the rate to three decimals, e.g. 10 becomes (10.000%).
            c.DisRate = double.Parse(txtDisRate.Text);
            c.DisCount = double.Parse(DisCount.ToString());
            string remark = "折扣";
            if (DisCount > 1) {
                remark += "行数" + c.DisCount;
            }
            string discountStr = c.DisRate.ToString("#0.000");
            remark += "(" + discountStr + "%)";

            c.ProductName = remark;
            // Money and tax are negated so the line subtracts from the document.
            c.Money = double.Parse(txtDisValue.Text) * -1;
            c.TaxRate = Items[0].TaxRate;
            c.IncludeTax = Items[0].IncludeTax;
            c.Tax = reCalTaxByValue(Math.Abs(c.Money), c.TaxRate, c.IncludeTax) * -1;

            c.IsDiscountLine = true;
            c.TaxItem = Items[0].TaxItem;
            c.Sequence = (indexNo + 1);

            // Gives the first DisCount lines below the insertion point their share. With indexNo
            // 3, DisCount 2 and rate 10, indexes 2 and 1 get DisValue = Money × 0.1.
            int iTemp = 0;
            for (int i = indexNo; i > 0; --i) {
                if (iTemp < c.DisCount) {
                    Items[i - 1].DisValue = NumberUtil.mul(Items[i - 1].Money, NumberUtil.div(c.DisRate, 100.0));
                    Items[i - 1].DisTax = NumberUtil.mul(Items[i - 1].Tax, NumberUtil.div(c.DisRate, 100.0));
                    iTemp++;
                }
            }

            // Moves the tail into tmpItem in reverse order: five lines with indexNo 3 give [line5,
            // line4].
            List<DODocumentItem> tmpItem = new List<DODocumentItem>();
            for (int i = Items.Count; i > indexNo; i--) {
                tmpItem.Add(Items[i - 1]);
                Items.Remove(Items[i - 1]);
            }

            // The discount line lands at index indexNo. The tail is re-added backwards to restore
            // its order, numbered from indexNo+2.
            Items.Add(c);
            int re = indexNo + 2;
            for (int i = tmpItem.Count; i > 0; i--) {
                tmpItem[i - 1].Sequence = re;
                Items.Add(tmpItem[i - 1]);
                re++;
            }

            DialogResult = true;
            ofClose();
        }

        private void btDisCancle_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            ofClose();
        }

        private void ofClose() {
            this.Close();
        }

        /// <summary>
        /// The boxes show 0 because totalValue is still 0 here. The total then sums the line just
        /// below the insertion point, since DisCount is 1.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            txtDisRate.Text = totalValue.ToString();
            txtDisValue.Text = totalValue.ToString();
            item.TaxRate = Items[0].TaxRate;
            IncludeTax = Items[0].IncludeTax;
            item.IncludeTax = IncludeTax;

            this.txtDisCount.Text = DisCount.ToString();

            int k = 0;
            for (int i = indexNo; i > 0; --i) {
                if (k < DisCount) {
                    totalValue += Items[i - 1].Money;
                    k++;
                }
            }
            this.txtTotalValue.Text = totalValue.ToString();
            item.Money = totalValue;

        }

        /// <summary>
        /// Text that cannot be parsed restores all three boxes, because null matches none of them.
        /// A positive count rebuilds the total from that many preceding lines, and the amount
        /// follows the current rate.
        /// </summary>
        private void txtDisCount_TextChanged(object sender, TextChangedEventArgs e) {
            double fixValue = 0;
            try {
                fixValue = toDouble(this.txtDisCount.Text);
            } catch (Exception) {
                this.setValueText(item, null);
                MessageBox.Show("数量必须为数字");
                return;
            }

            if (fixValue != 1) {
                changeCount = true;
            }
            if (fixValue <= 0) {
                this.setValueText(item, null);
                MessageBox.Show("数量必须大于零");
                return;
            }

            if (changeCount == true) {
                this.DisCount = fixValue;

                this.totalValue = getTotalValue(this.DisCount);
                item.Money = totalValue;

                item.DisRate = NumberUtil.div(toDouble(this.txtDisRate.Text), 100);
                item.Tax = this.reCalTaxByValue(item.Money, item.TaxRate, item.IncludeTax);
                item.DisValue = NumberUtil.mul(item.DisRate, item.Money);

                this.txtTotalValue.Text = item.Money.ToString();
                if (toDouble(this.txtDisRate.Text) > 0) {
                    this.txtDisValue.Text = item.DisValue.ToString();
                }
            }
        }

        /// <summary>
        /// Rewrites every box except the one passed in, so the box being typed in keeps its text.
        /// </summary>
        private void setValueText(DODocumentItem item, TextBox text) {
            if (!this.txtDisCount.Equals(text)) {
                this.txtDisCount.Text = DisCount.ToString();
                txtTotalValue.Text = item.Money.ToString();
            }
            if (!this.txtDisRate.Equals(text))
                this.txtDisRate.Text = NumberUtil.mul(item.DisRate, 100).ToString();
            if (!this.txtDisValue.Equals(text))
                this.txtDisValue.Text = item.DisValue.ToString();
        }

        /// <summary>
        /// Sums backward from the insertion point, but the first discount line or
        /// already-discounted line stops the summing for good. DisCount becomes the number actually
        /// summed: indexNo 4 with Items[2] discounted sums only Items[3] and sets 1.
        /// </summary>
        private double getTotalValue(double count) {
            totalValue = 0;
            int k = 0;
            bool b = true;
            for (int i = this.indexNo; i > 0; --i) {
                if (k < DisCount) {
                    if (Items[i - 1].IsDiscountLine || Items[i - 1].DisValue > 0)
                    {
                        b = false;
                    }
                    if (b) {
                        totalValue += Items[i - 1].Money;
                        k++;
                    }
                }
            }
            this.DisCount = k;
            return totalValue;
        }

        /// <summary>
        /// taxRate is a fraction. A tax-inclusive 113 at 0.13 gives 113 − 100 = 13; an exclusive
        /// 100 at 0.13 gives 13.
        /// </summary>
        private double reCalTaxByValue(double value, double taxRate, bool isIncludeTax) {
            double d = 0;
            if (isIncludeTax)
                d = NumberUtil.sub(value, NumberUtil.div(value, NumberUtil.add(1, taxRate)));
            else
                d = NumberUtil.mul(value, taxRate);
            return d;
        }

        /// <summary>
        /// Accepts [0,100). A valid rate recomputes the amount from the shown total: total 200 at
        /// rate 10 gives 20.
        /// </summary>
        private void txtDisRate_TextChanged(object sender, TextChangedEventArgs e) {
            double fixValue = 0;
            try {
                fixValue = toDouble(this.txtDisRate.Text);
            } catch (Exception) {
                this.txtDisRate.Text = NumberUtil.mul(item.DisRate, 100).ToString();
            }
            if (fixValue != 0) {
                changeCount = true;
            }
            if (changeCount) {
                if (fixValue >= 100 || fixValue < 0) {
                    MessageBox.Show("折扣率的取值范围是[0,100)");
                    this.txtDisRate.Text = NumberUtil.mul(item.DisRate, 100).ToString();
                } else {                    
                    item.Money = double.Parse(this.txtTotalValue.Text);
                    item.DisRate = NumberUtil.div(toDouble(this.txtDisRate.Text), 100);
                    item.DisValue = NumberUtil.mul(item.Money, item.DisRate);
                    this.txtDisValue.Text = item.DisValue.ToString();
                }
            }
        }

        /// <summary>
        /// The amount must be non-negative and below the working total. A valid one sets the rate
        /// to amount/total, so 20 of 200 shows 10, and computes the discount's tax from the amount.
        /// </summary>
        private void txtDisValue_TextChanged(object sender, TextChangedEventArgs e) {
            double fixValue = 0;
            try {
                fixValue = toDouble(this.txtDisValue.Text);
            } catch (Exception) {
                this.txtDisValue.Text = item.DisValue.ToString();
            }
            if (fixValue != 0) {
                changeCount = true;
            }
            if (changeCount) {
                if (fixValue < 0) {
                    MessageBox.Show("折扣金额不能为负数");
                    this.txtDisValue.Text = item.DisValue.ToString();
                } else if (Math.Abs(fixValue) >= item.Money) {
                    MessageBox.Show("折扣金额不能大于明细金额");
                    this.txtDisValue.Text = item.DisValue.ToString();
                } else {
                    item.DisValue = toDouble(this.txtDisValue.Text);
                    item.DisTax = reCalTaxByValue(fixValue, item.TaxRate, item.IncludeTax);
                    item.DisRate = NumberUtil.div(Math.Abs(item.DisValue), item.Money);
                    this.txtDisRate.Text = NumberUtil.mul(item.DisRate, 100).ToString();
                }
            }
        }

        /// <summary>
        /// ".5" becomes "0.5" and "3." becomes "3"; other text, such as letters, still makes
        /// Double.Parse throw, which the handlers catch.
        /// </summary>
        private double toDouble(String doubleStr) {/// 因为"-"报错，所以对特殊情况"-”进行处理
            if ("-".Equals(doubleStr))
                doubleStr = "0";
            if (doubleStr.Length == 0)
                doubleStr = "0";
            if (doubleStr.StartsWith("."))
                doubleStr = "0" + doubleStr;
            if (doubleStr.EndsWith("."))
                doubleStr = doubleStr.Substring(0, doubleStr.LastIndexOf("."));
            return Double.Parse(doubleStr);
        }
    }
}
