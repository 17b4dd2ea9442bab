/*
 * Dialog for creating or editing one invoice document and its line items before the document is
 * stored. A caller may set ModiDoc before showing it; Window_Loaded fills the form from that
 * document, or starts a new one numbered from the current time. The add, modify, discount and
 * delete handlers change doc.Items in place, then recompute the total and rebind the grid. Line
 * Sequence values are 1-based positions in doc.Items and handlers index the list with Sequence -
 * 1, so deletion renumbers all lines. Saving checks the invoice against the stored quota, writes
 * it through MDocument and closes with DialogResult true.
 */
using System;
using System.Windows;
using System.Linq;
using DorriVan.CL;
using System.Windows.Controls;
using DorriVan.BL;
using System.Collections.Generic;

namespace DorriVan
{
    /// <summary>
    /// DlgDocAdd.xaml 的交互逻辑
    /// </summary>
    public partial class DlgDocAdd : Window
    {
        #region

        /// <summary>
        /// After a successful save this returns the copy reloaded from storage, not the object that
        /// was edited.
        /// </summary>
        public DODocument ModiDoc
        {
            get
            {
                return this.doc;
            }
            set
            {
                this.doc = value;
            }
        }

        /// <summary>
        /// Starts as an empty document, so the window works for a new entry when ModiDoc is never
        /// set.
        /// </summary>
        DODocument doc = new DODocument();
        /// <summary>
        /// Set only when a customer is picked in this dialog. Saving copies its CustomerNr only
        /// when it is non-null, so an edited document otherwise keeps its stored customer number.
        /// </summary>
        DOCustomer cust;
        #endregion

        public DlgDocAdd()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 选择客户
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btCustSel_Click(object sender, RoutedEventArgs e)
        {
            DlgDocCustSel dlg = new DlgDocCustSel();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Only a confirmed selection replaces the customer. The name box takes the customer's
            // IssueName.
            if (dlg.ShowDialog() == true)
            {
                this.cust = dlg.Cust;
                this.txtCustAddrTel.Text = this.cust.CustomerAddressTel;
                this.txtCustBankNr.Text = this.cust.CustomerBankNr;
                this.txtCustName.Text = this.cust.IssueName;
                this.txtCustTaxNr.Text = this.cust.CustomerTaxNr;
            }
            
        }

        /// <summary>
        /// 修改明细行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btItemModify_Click(object sender, RoutedEventArgs e)
        {
            if (this.dataGrid1.SelectedItems.Count > 0)
            {
                DODocumentItem item = (DODocumentItem)this.dataGrid1.SelectedItems[0];

                // A discount line, or a line already carrying a discount (DisValue > 0), is tied
                // to a discount line through DisValue and DisCount, so it can be neither edited
                // nor given another discount.
                if (item.IsDiscountLine || item.DisValue>0)
                {
                    MessageBox.Show("不能修改！");
                }
                else
                {
                    // The line is looked up by position from its Sequence. This relies on Sequence
                    // matching list order.
                    this.modiItem(this.doc.Items[item.Sequence-1],item.Sequence);
                }
            }
        }

        /// <summary>
        /// 修改单据明细行
        /// </summary>
        /// <param name="item"></param>
        void modiItem(DODocumentItem item,int index)
        {
            if (item==null)
            {
                MessageBox.Show("请选择明细信息");
            }
            else
            {
                DlgDocItemAdd dlg = new DlgDocItemAdd();
                dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dlg.Item = item;
                if (dlg.ShowDialog() == true)
                {
                    DODocumentItem ditem = dlg.Item;
                   
                    // The edited line replaces the original only when the original has a product
                    // name. Inserting before removing keeps the position: for [A,B,C] with B at
                    // Sequence 2, Insert(1, B') gives [A,B',B,C] and Remove(B) leaves [A,B',C].
                    if (item.ProductName != null && !item.ProductName.Equals(""))
                    {
                        this.doc.Items.Insert(index - 1, ditem);
                        this.doc.Items.Remove(item);
                    }

                    try
                    {
                        this.SetValueText( this.doc, null);
                        fillDocItem(this.doc.Items);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("加载单据明细时出现错误");
                    }
                }
            }
        }

        /// <summary>
        /// 增加明细行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btItemAdd_Click(object sender, RoutedEventArgs e)
        {
            this.addItem();
        }

        /// <summary>
        /// 增加明细
        /// </summary>
        void addItem()
        {
            DODocumentItem item = new DODocumentItem();
            // Defaults for a fresh line. The tax rate follows the first existing line, so new
            // lines start with that rate, or 0 on an empty document.
            item.Quantity = 1;
            item.Tax = 0;
            item.Price = 0;
            item.Money = 0;
           
            if (this.doc.Items.Count > 0)
            {
                item.TaxRate = this.doc.Items[0].TaxRate;
            }
            else
            {
                item.TaxRate = 0;
            }

            // Index 1 is 含税 because Window_Loaded adds 不含税 first.
            bool include = (cbIncludeTax.SelectedIndex == 1 ? true : false);
            item.IncludeTax = include;

            DlgDocItemAdd dlg = new DlgDocItemAdd();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            dlg.Item = item;
            if (dlg.ShowDialog() == true)
            {
                item = dlg.Item;
                // Sequence is count + 1, which equals the line's position once it is appended.
                item.Sequence = this.doc.Items.Count() + 1;
                item.DocumentNr = this.txtDocNr.Text;
                // The rate box is updated even when the line is then skipped for lacking a product
                // name.
                this.txtTaxRate.Text = item.TaxRate.ToString();

                if (item.ProductName != null && !item.ProductName.Equals(""))
                {
                    this.doc.Items.Add(item);
                }
                try
                {
                    this.SetValueText( this.doc, null);
                    fillDocItem(this.doc.Items);
                }
                catch (Exception)
                {
                    MessageBox.Show("加载单据明细时出现错误");
                }
            }
        }

        /// <summary>
        /// 填充单据明细信息
        /// </summary>
        /// <param name="dItems"></param>
        void fillDocItem(List<DODocumentItem> dItems)
        {

            if (dItems == null || dItems.Count == 0)
            {
                this.dataGrid1.ItemsSource = null;
                // With no lines, the rate box is cleared as well.
                this.txtTaxRate.Text = "";
            }
            else
            {
                // Clearing ItemsSource before assigning the same List makes the DataGrid read it
                // again, since List<T> raises no change notifications.
                this.dataGrid1.ItemsSource = null;
                this.dataGrid1.ItemsSource = dItems;
            }
        }

        /// <summary>
        /// 设置文本值
        /// </summary>
        void SetValueText(DODocument doc, TextBox txt)
        {
            if (doc.Items.Count ==0)
            {
                this.txtTotalValueIncTax.Text = "0";
            }

            // txt names a box the user may be typing in, which is then left alone. Every call here
            // passes null, so the total is always recomputed, and the "0" set above for an empty
            // list is overwritten by getTotalValueIncTax.
            if (!this.txtTotalValueIncTax.Equals(txt))
                this.txtTotalValueIncTax.Text = doc.getTotalValueIncTax().ToString();
        }

        /// <summary>
        /// 增加折扣
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btItemDisAdd_Click(object sender, RoutedEventArgs e)
        {
            if (this.dataGrid1.SelectedItems.Count > 0)
            {
                DODocumentItem seleItem = (DODocumentItem)this.dataGrid1.SelectedItems[0];

                if (seleItem.IsDiscountLine || seleItem.DisValue > 0)
                {
                    MessageBox.Show("不能增加折扣！");
                }
                else
                {
                    DlgDiscountAdd dlg = new DlgDiscountAdd();
                    dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                    // The discount dialog gets the live list and the selected line's Sequence and
                    // edits doc.Items itself. This method only refreshes the view when it returns
                    // true.
                    dlg.items = this.doc.Items;
                    dlg.seq = seleItem.Sequence;

                    if (dlg.ShowDialog() == true)
                    {
                        try
                        {
                            this.SetValueText( this.doc, null);
                            fillDocItem(this.doc.Items);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("加载单据明细时出现错误");
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 删除明细行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btItemDel_Click(object sender, RoutedEventArgs e)
        {
            if (this.dataGrid1.SelectedItems.Count > 0)
            {
                DODocumentItem seleItem = (DODocumentItem)this.dataGrid1.SelectedItems[0];
                int index = seleItem.Sequence;
                // Deleting a discount line first clears DisValue and DisTax on the DisCount lines
                // directly above it. Example: a discount at Sequence 5 with DisCount 2 clears
                // Sequences 4 and 3. Positions before the start of the list are skipped.
                if (this.doc.Items[index - 1].IsDiscountLine)
                {
                    for (int i = 1; i <= this.doc.Items[index - 1].DisCount; i++)
                    {
                        if ((index - 1 - i)<0)
                        {
                            continue;
                        }

                        this.doc.Items[index - 1 - i].DisValue = 0;
                        this.doc.Items[index - 1 - i].DisTax = 0;
                    }
                }
                else
                {
                    bool flag = true;
                    if (this.doc.Items[index - 1].DisValue > 0)
                    {
                        // Deleting a discounted line searches forward from the next position for
                        // the first discount line and stops right after handling it. If that
                        // discount covers several lines, it loses one: DisCount drops, the deleted
                        // line's DisValue and DisTax are added back into its Money and Tax, and
                        // its name is rebuilt. Otherwise the discount line is removed.
                        for (int i = index; i < this.doc.Items.Count; i++)
                        {
                            if (flag)
                            {
                                if (this.doc.Items[i].IsDiscountLine)
                                {
                                    if (this.doc.Items[i].DisCount > 1)
                                    {
                                        this.doc.Items[i].DisCount -= 1;
                                        this.doc.Items[i].Money = NumberUtil.add(this.doc.Items[i].Money, this.doc.Items[index - 1].DisValue);
                                        this.doc.Items[i].Tax = NumberUtil.add(this.doc.Items[i].Tax, this.doc.Items[index - 1].DisTax);
                                        String productName = "折扣";
                                        if (this.doc.Items[i].DisCount > 1)
                                        {
                                            // The count is shown only while it stays above 1, so a
                                            // discount left with one line reads 折扣(rate%), with
                                            // the rate rounded by NumberUtil.round to 3 places.
                                            productName = productName + "行数" + this.doc.Items[i].DisCount;
                                        }

                                        productName = productName + "(" + NumberUtil.round(this.doc.Items[i].DisRate, 3) + "%)";
                                        this.doc.Items[i].ProductName = productName;

                                    }
                                    else
                                    {
                                        // The discount line sits after the selected one, so
                                        // removing it leaves index - 1 still pointing at the
                                        // selected line for the removal below.
                                        this.doc.Items.Remove(this.doc.Items[i]);
                                    }
                                    flag = false;
                                }

                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                // The selected line itself is removed in every branch.
                this.doc.Items.Remove(this.doc.Items[index - 1]);

                this.SetValueText( this.doc, null);
                if (this.doc.Items.Count>0)
                {
                    // Renumbering 1..n restores the Sequence - 1 indexing that the other handlers
                    // depend on.
                    int seq=0;
                    foreach (DODocumentItem item in this.doc.Items)
                    {
                        item.Sequence = ++seq;
                    }
                }

                try
                {
                    fillDocItem(this.doc.Items);
                }
                catch (Exception)
                {
                    MessageBox.Show("加载单据明细时出现错误");
                }
            }
        }

        /// <summary>
        /// 保存单据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btDocSave_Click(object sender, RoutedEventArgs e)
        {


            // With no lines, the click does nothing.
            if (this.doc != null && this.doc.Items.Count > 0)
            {
                // Text containing 专用 (the first entry) gives type 0 and anything else gives type
                // 2. Type 0 requires a customer tax number.
                this.doc.InvoiceType =cbInvType.Text.Contains("专用")? 0 : 2;
                if (this.doc.InvoiceType == 0)
                {
                    if (this.txtCustTaxNr.Text.Trim().Length < 1)
                    {
                        MessageBox.Show("专票客户税号不能为空！");
                        return;
                    }
                }
                MQuota m = new MQuota();
                // The quota is looked up by invoice type. A missing quota or a zero MaxValue
                // blocks saving, and the total excluding tax must not exceed MaxValue.
                DOQuota q = m.FindDOByNr(this.doc.InvoiceType);
                if (q == null || q.MaxValue == 0)
                {
                    MessageBox.Show("请设置开票限额！");
                    return;
                }

                if (this.doc.getTotalValueExTax() > q.MaxValue)
                {
                    MessageBox.Show("发票金额超出最大开票限额，请调整！");
                    return;
                }
                this.doc.DocumentNr = this.txtDocNr.Text;
                this.doc.CustomerTaxNr = this.txtCustTaxNr.Text;
                this.doc.CustomerName = this.txtCustName.Text;
                // A customer name is required. The remaining fields are copied only after this
                // check.
                if (this.txtCustName.Text != null && !this.txtCustName.Text.Equals(""))
                {
                    if (this.cust != null)
                    {
                        this.doc.CustomerNr = this.cust.CustomerNr;
                    }
                    this.doc.CustomerBankAccountNr = this.txtCustBankNr.Text;
                    this.doc.CustomerAddressTel = this.txtCustAddrTel.Text;
                    this.doc.CreateDate = DateTime.Now;
                    this.doc.Checker = this.txtChecker.Text;
                    this.doc.Payee = this.txtPayee.Text;
                    // double.Parse throws if the rate box holds no number, and this method does
                    // not catch it.
                    this.doc.TaxRate = double.Parse(this.txtTaxRate.Text);
                    this.doc.IncludeTax = (this.cbIncludeTax.Text.Equals("不含税") ? false : true);
                    this.doc.InvoiceType = this.cbInvType.Text.Contains("专用") ? 0 : 2;
                    this.doc.Memo = this.txtMemo.Text;

                    MDocument dm = new MDocument();
                    // An existing document is replaced: the stored copy with this number is
                    // deleted, then the whole document and its lines are inserted again. Should
                    // that fail, the stored copy is put back.
                    DODocument stored = null;
                    List<DODocumentItem> storedItems = null;
                    // A DocumentId above zero marks a document that is already stored, which must
                    // be removed before it is inserted again.
                    if (this.doc.DocumentId > 0)
                    {
                        stored = dm.FindDoc(this.doc.DocumentNr);
                        storedItems = dm.FindItem(this.doc.DocumentNr);
                        dm.Delete(this.doc.DocumentNr);
                    }

                    bool saved = false;
                    try
                    {
                        saved = dm.InsertDoc(this.doc, this.doc.Items);
                    }
                    finally
                    {
                        if (!saved && stored != null)
                        {
                            dm.InsertDoc(stored, storedItems);
                            // Issued status is put back by a separate call after the stored copy
                            // is reinserted.
                            if (stored.Issued) dm.Issued(stored.DocumentNr);
                        }
                    }
                    if (saved)
                    {
                        this.DialogResult = true;
                        // The document is reloaded from storage, so ModiDoc hands the caller the
                        // stored version.
                        this.doc = dm.FindDoc(this.doc.DocumentNr);
                        this.ofClose();
                    }
                    else
                    {
                        MessageBox.Show("保存单据时出现错误");
                    }
                }
                else
                {
                    MessageBox.Show("请选择客户信息！");
                }
            }
        }

        void btDocCancle_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.ofClose();
        }

        /// <summary>
        /// 关闭单据增加界面
        /// </summary>
        void ofClose()
        {
            this.Close();
        }

        /// <summary>
        /// 初始化开票信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.cbIncludeTax.Items.Add("不含税");
            this.cbIncludeTax.Items.Add("含税");

            this.cbInvType.Items.Add("增值税专用发票");
            this.cbInvType.Items.Add("增值税普通发票");
            // A document with no lines is treated as new: both combo boxes go to their first
            // entry, and the number is the current time as 14 digits, from year to second.
            if (this.doc.Items == null || this.doc.Items.Count()<1)
            {
                this.cbIncludeTax.SelectedIndex = 0;
                this.cbInvType.SelectedIndex = 0;
                DateTime now = DateTime.Now;
                this.txtDocNr.Text = now.ToString("yyyyMMddHHmmss");

            }
            else
            {
                this.cbIncludeTax.SelectedIndex = (this.doc.IncludeTax) ? 1 : 0;
                // InvoiceType 0 selects the 增值税专用发票 entry, and any other value selects 增值税普通发票.
                this.cbInvType.SelectedIndex = (this.doc.InvoiceType == 0 ? 0 : 1);

                this.txtDocNr.Text = this.doc.DocumentNr;

                this.txtCustName.Text = this.doc.CustomerName;
                this.txtCustTaxNr.Text = this.doc.CustomerTaxNr;
                this.txtCustBankNr.Text = this.doc.CustomerBankAccountNr;
                this.txtCustAddrTel.Text =this.doc.CustomerAddressTel;
                this.txtPayee.Text = this.doc.Payee;
                this.txtChecker.Text = this.doc.Checker;
                this.txtMemo.Text = this.doc.Memo;

                this.txtTaxRate.Text = this.doc.TaxRate.ToString();
                this.txtTotalValueIncTax.Text = this.doc.getTotalValueIncTax().ToString();
                fillDocItem(this.doc.Items);
            }
            

        }

        /// <summary>
        /// 含税选择变换行为
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void cbIncludeTax_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switching the tax mode rewrites each line's Money to its tax-inclusive or
            // tax-exclusive value and sets Price from NumberUtil.div of Money by Quantity. A line
            // with Quantity 0 or less keeps its old Price.
            bool include = (this.cbIncludeTax.SelectedIndex == 1 ? true : false);
            this.doc.IncludeTax = include;
            if (this.doc.Items != null && this.doc.Items.Count>0)
            {
                foreach (DODocumentItem item in this.doc.Items)
                {
                    if (include)
                    {
                        item.Money = item.getValueIncTax();
                    }
                    else
                    {
                        item.Money = item.getValueExTax();
                    }

                    if (item.Quantity > 0)
                    {
                        item.Price = NumberUtil.div( item.Money,item.Quantity);
                    }
                    item.IncludeTax = include;
                }
                fillDocItem(this.doc.Items);
            }
        }
    }
}
