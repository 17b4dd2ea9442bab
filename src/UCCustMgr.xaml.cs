/*
 * Customer management panel whose list cs backs dataGrid1. On load and after an import, ofQuery
 * replaces cs with the result of MCustomer.FindCusts, and the query dialog also replaces it. The
 * add and modify dialogs merge their result into cs locally, and delete goes through
 * MCustomer.Delete before removing from cs. Import reads a '~'-separated text file into a
 * DataTable with ReadTextFile, whose encoding comes from GetEncoding, then ofSaveCust writes each
 * row through MCustomer.InsertOrUpdate. After cs changes, ItemsSource is set to null and back so
 * the grid redraws the plain List.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Windows.Forms;
using System.Data;
using DorriVan.CL;
using DorriVan.BL;


namespace DorriVan
{
    /// <summary>
    /// UCCustMgr.xaml 的交互逻辑
    /// </summary>
    public partial class UCCustMgr : System.Windows.Controls.UserControl
    {
        public int CustomerId = 0;
        /// <summary>
        /// Null until a load, query or add fills it; btAdd and btModify create a new list when it
        /// is still null.
        /// </summary>
        private List<DOCustomer> cs;

        public UCCustMgr()
        { 
            InitializeComponent();
        }

        private void btQuery_Click(object sender, RoutedEventArgs e)
        {
            DlgCustQuery dlg = new DlgCustQuery();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (dlg.ShowDialog() == true)
            {
                cs = dlg.CustsResult;
                this.dataGrid1.ItemsSource = null;
                this.dataGrid1.ItemsSource = cs;
            }
        }

        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            DlgCustAdd dlg = new DlgCustAdd();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (dlg.ShowDialog() == true)
            {
                // The new customer is appended to the local list as the dialog returned it; the
                // list is not re-queried.
                DOCustomer c = dlg.CustResult;
                if (cs != null)
                {
                    if (c != null)
                        cs.Add(c);
                }
                else
                {
                    cs = new List<DOCustomer>();
                    cs.Add(c);
                }
                this.dataGrid1.ItemsSource = null;
                this.dataGrid1.ItemsSource = cs;
            }
        }

        private void btModify_Click(object sender, RoutedEventArgs e)
        {
            if (this.dataGrid1.SelectedItems.Count > 0)
            {
                DOCustomer c = null;
                // The selection is copied first, since rebinding the grid below clears it.
                DOCustomer[] selected = new DOCustomer[this.dataGrid1.SelectedItems.Count];
                this.dataGrid1.SelectedItems.CopyTo(selected, 0);
                // One modify dialog opens per selected customer in turn; cancelling one moves on
                // to the next.
                for (int i = 0; i < selected.Length; i++)
                {
                    c = selected[i];
                    DlgCustModify dlg = new DlgCustModify();
                    dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dlg.CustomerNr = c.CustomerNr;
                    dlg.CustomerTaxNr = c.CustomerTaxNr;
                    dlg.CustEmail = c.CustEmail;
                    dlg.CustMemo = c.CustMemo;
                    dlg.CustomerAddressTel = c.CustomerAddressTel;
                    dlg.CustomerBankNr = c.CustomerBankNr;
                    dlg.CustomerName = c.CustomerName;
                    dlg.IssueName = c.IssueName;
                    dlg.CustomerId = c.CustomerId;
                    if (dlg.ShowDialog() == true)
                    {
                        DOCustomer dc = dlg.CustResult;
                        if (cs != null)
                        {
                            for (int j = 0; j < cs.Count; j++)
                            {
                                // The first entry with the same CustomerNr is removed and the
                                // edited customer appended, so it moves to the end of the grid.
                                if (cs[j].CustomerNr.Equals(dc.CustomerNr))
                                {
                                    cs.RemoveAt(j);
                                    break;
                                }
                            }
                            cs.Add(dc);
                        }
                        else
                        {
                            cs = new List<DOCustomer>();
                            cs.Add(dc);
                        }
                        this.dataGrid1.ItemsSource = null;
                        this.dataGrid1.ItemsSource = cs;
                    }
                }
            }
        }

        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.dataGrid1.SelectedItems.Count > 0)
            {
                if (System.Windows.Forms.MessageBox.Show("确定要删除选中的客户信息吗？删除后将不可恢复！", "提示",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    Del();
                }
            }
        }
        private void Del()
        {
            MCustomer mCust = new MCustomer();
            int items = this.dataGrid1.SelectedItems.Count;
            DOCustomer mItem = null;
            if (this.dataGrid1.Items.Count > 0)
            {
                for (int i = 0; i < items; i++)
                {
                    mItem = (DOCustomer)this.dataGrid1.SelectedItems[i];
                    // Deletion stops at the first failure; customers deleted before it stay
                    // deleted in the store and are already gone from cs.
                    if (mCust.Delete(mItem.CustomerId))
                    {
                        cs.Remove(mItem);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("删除失败！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                this.dataGrid1.ItemsSource = null;
                this.dataGrid1.ItemsSource = cs;
            }
            else
            {
                this.dataGrid1.Items.Clear();
            }
        }

        private void btImport_Click(object sender, RoutedEventArgs e)
        {
            DataTable dt = null;
            try
            {
                // Disabled for the whole import; every exit path below, including cancel and both
                // error paths, enables it again.
                this.btImport.IsEnabled = false;
                string fileName = null;
                OpenFileDialog dialog = new OpenFileDialog(); // open a dialog with it        
                dialog.Title = "选择文件";
                dialog.Filter = "文本(*.txt)|*.txt";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    fileName = dialog.FileName;
                }
                else
                {
                    this.btImport.IsEnabled = true;
                    return;
                }
                // If reading fails, its error is shown and nothing is saved.
                dt = ofImportCust(dt, fileName);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("处理出错：" + ex.Message);
                this.btImport.IsEnabled = true;
                return;
            }
            // Saving runs only after a successful read; a save error is shown with the same
            // message prefix as a read error.
            try
            {
                ofSaveCust(dt);
                System.Windows.MessageBox.Show("操作完成！");
                dt = null;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("处理出错：" + ex.Message);
                this.btImport.IsEnabled = true;
                return;
            }
            this.btImport.IsEnabled = true;
            // The reload runs after the button is enabled again, and its failure is reported
            // separately as a query error.
            try
            {
                ofQuery();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("查询出错：" + ex.Message);
            }
        }

        private System.Data.DataTable ofImportCust(System.Data.DataTable dt, string fileName)
        {
            return ReadTextFile(fileName);
        }

        private System.Data.DataTable ReadTextFile(String FileName)
        {

            try
            {
                //将文件打开为文本格式，并获取数据到字符串，
                Encoding enc = GetEncoding(FileName, System.Text.Encoding.GetEncoding("GB18030"));
                // The encoding comes from a byte order mark when the file has one, otherwise
                // GB18030.
                string[] data = File.ReadAllLines(FileName, enc);
                if (data.Length > 0)
                {
                    DataTable dt = new DataTable();

                    // The first two lines are skipped; the third holds the column headers and
                    // every later line is a data row.
                    for (int i = 2; i < data.Length; i++)
                    {
                        string lineText = data[i];
                        string[] lineTexts = lineText.Split('~');
                        if (i == 2)
                        {
                            for (int j = 0; j < lineTexts.Length; j++)
                            {
                                // Only even positions are kept, so the pieces at odd positions are
                                // dropped: a~x~b~y~c yields the columns a, b and c. A repeated
                                // header name makes Columns.Add throw.
                                if (j % 2 == 0)
                                {
                                    // '/' in a header is dropped before trimming, so "地址/电话"
                                    // matches the "地址电话" column used in ofSaveCust.
                                    dt.Columns.Add(lineTexts[j].Replace("/", "").Trim());
                                }
                            }
                        }
                        else
                        {
                            // Rows that split into 10 pieces or fewer are skipped; a kept row must
                            // not have more kept values than the header has columns, or dr[k]
                            // throws.
                            if (lineTexts.Length > 10)
                            {
                                DataRow dr = dt.NewRow();
                                int k = 0;
                                for (int j = 0; j < lineTexts.Length; j++)
                                {
                                    if (j % 2 == 0)
                                    {
                                        dr[k] = lineTexts[j].Trim();
                                        k++;
                                    }
                                }
                                dt.Rows.Add(dr);
                            }
                        }
                    }
                    // A file of fewer than three lines gives a table with no columns and no rows;
                    // a file with only a header line gives columns but no rows.
                    return dt;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static Encoding GetEncoding(string file, Encoding defEnc)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                if (!stream.CanRead)
                    return null;

                byte[] bytes = new byte[4];
                // Up to four bytes are read, and n may be smaller for a short file; each check
                // below compares only as many bytes as were read.
                int n = stream.Read(bytes, 0, 4);

                if (n >= 2)
                {
                    if (n >= 4)
                    {
                        // The Unicode byte order marks are tested longest first. UTF-32 little
                        // endian starts with the same FF FE as UTF-16 little endian, so testing
                        // UTF-16 first would misread such a file.
                        if (CheckBytes(bytes, 4, 0, 0, 254, 255))
                            return new UTF32Encoding(true, true);

                        if (CheckBytes(bytes, 4, 255, 254, 0, 0))
                            return new UTF32Encoding(false, true);
                    }

                    if (n >= 3 && CheckBytes(bytes, 3, 239, 187, 191))
                        return new UTF8Encoding(true);

                    if (CheckBytes(bytes, 2, 254, 255))
                        return new UnicodeEncoding(true, true);

                    if (CheckBytes(bytes, 2, 255, 254))
                        return new UnicodeEncoding(false, true);
                }

                // Files without a recognised mark, including files shorter than two bytes, get
                // defEnc.
                return defEnc;
            }
        }


        /// <summary>
        /// Every column named here must exist in the header line, or the DataRow indexer throws.
        /// Rows are saved one by one, so a failure midway leaves the earlier rows saved. An empty
        /// file gives no table and nothing to save.
        /// </summary>
        private void ofSaveCust(System.Data.DataTable dt)
        {
            if (dt == null) return;
            MCustomer mc = new MCustomer();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DOCustomer dc = new DOCustomer();
                // Header names map onto properties as they stand: 名称 fills IssueName and 简码 fills
                // CustomerName.
                dc.CustomerNr = dt.Rows[i]["编码"].ToString();
                dc.IssueName = dt.Rows[i]["名称"].ToString();
                dc.CustomerName = dt.Rows[i]["简码"].ToString();
                dc.CustomerTaxNr = dt.Rows[i]["税号"].ToString();
                dc.CustomerAddressTel = dt.Rows[i]["地址电话"].ToString();
                dc.CustomerBankNr = dt.Rows[i]["银行帐号"].ToString();
                dc.CustEmail = dt.Rows[i]["邮件地址"].ToString();
                dc.CustMemo = dt.Rows[i]["备注"].ToString();
                mc.InsertOrUpdate(dc);
            }
        }

        private static bool CheckBytes(byte[] bytes, int count, params int[] values)
        {
            // count must not exceed the length of bytes or values; every caller passes at most the
            // number of bytes actually read.
            for (int i = 0; i < count; i++)
                if (bytes[i] != values[i])
                    return false;
            return true;
        }

        /// <summary>
        /// Loads the full list as soon as the control loads; a failing query shows its message and
        /// leaves the grid unchanged.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ofQuery();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("查询出错：" + ex.Message);
            }
        }
        private void ofQuery()
        {
            // Passed to FindCusts freshly created, with no conditions set on it here.
            CSQLWhere sqlWhere = new CSQLWhere();

            MCustomer mc = new MCustomer();
            cs = mc.FindCusts(sqlWhere);
            this.dataGrid1.ItemsSource = null;
            this.dataGrid1.ItemsSource = cs;
        }

    }
}
