/*
 * Customer management window that keeps the list cs as the in-memory source bound to dataGrid1. cs
 * is filled from MCustomer on load and after an import, or replaced by the query dialog's result.
 * The add and modify dialogs change cs in place and rebind the grid instead of requerying, while
 * delete removes rows from the database and from cs. Import reads a '~'-separated text file into a
 * DataTable, saves each row with InsertOrUpdate, then reloads the list from the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using DorriVan.BL;
using DorriVan.CL;

namespace DorriVan
{
    /// <summary>
    /// WinCustMgr.xaml 的交互逻辑
    /// </summary>
    public partial class WinCustMgr : Window
    {
        /// <summary>
        /// This list is shared by the handlers. It stays null until the first load or query, which
        /// is why add and modify create it when needed.
        /// </summary>
        List<DOCustomer> cs;
        public int CustomerId = 0;

        public WinCustMgr()
        {
            InitializeComponent();
        }

        //查询
        private void btQuery_Click(object sender, RoutedEventArgs e)
        {
            DlgCustQuery dlg = new DlgCustQuery();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (dlg.ShowDialog() == true)
            {
                // The dialog's result replaces the current list entirely rather than being merged
                // into it.
                cs = dlg.CustsResult;
                dataGrid1.ItemsSource = null;
                dataGrid1.ItemsSource = cs;
            }
        }
        //添加
        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            DlgCustAdd dlg = new DlgCustAdd();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (dlg.ShowDialog() == true)
            {
                // The new customer is appended to the in-memory list only; the grid is not
                // reloaded from the database.
                DOCustomer c = dlg.CustResult;
                if (cs != null)
                {
                    if(c!=null)
                    cs.Add(c);
                }
                else
                {
                    cs = new List<DOCustomer>();
                    cs.Add(c);
                }

                dataGrid1.ItemsSource = null;
                dataGrid1.ItemsSource = cs;
            }
        }
        //修改
        private void btModify_Click(object sender, RoutedEventArgs e)
        {
            //查看选中行数
            if (dataGrid1.SelectedItems.Count > 0)
            {
                DOCustomer cSelect = null;
                // Each selected row is edited in turn. The selection is copied first, since
                // rebinding the grid below clears it.
                DOCustomer[] selected = new DOCustomer[dataGrid1.SelectedItems.Count];
                dataGrid1.SelectedItems.CopyTo(selected, 0);
                for (int i = 0; i < selected.Length;i++ )
                {
                     cSelect = selected[i];
                    DlgCustModify dlg = new DlgCustModify();
                    dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    // The dialog receives a copy of each field of the selected row, not the row
                    // object itself.
                    dlg.CustomerNr = cSelect.CustomerNr;
                    dlg.CustomerTaxNr = cSelect.CustomerTaxNr;
                    dlg.CustEmail = cSelect.CustEmail;
                    dlg.CustMemo = cSelect.CustMemo;
                    dlg.CustomerAddressTel = cSelect.CustomerAddressTel;
                    dlg.CustomerBankNr = cSelect.CustomerBankNr;
                    dlg.CustomerName = cSelect.CustomerName;
                    dlg.IssueName = cSelect.IssueName;
                    dlg.CustomerId = cSelect.CustomerId;
                    if (dlg.ShowDialog() == true)
                    {
                        DOCustomer c = dlg.CustResult;
                            if (cs != null)
                            {
                                // The first entry with the returned customer's CustomerNr is
                                // removed and the edited one is appended, so an edited row moves
                                // to the end of the grid.
                                for (int ii = 0; ii < cs.Count; ii++)
                                {
                                    if (cs[ii].CustomerNr.Equals(c.CustomerNr))
                                    {
                                        cs.RemoveAt(ii);
                                        break;
                                    }
                                }
                                cs.Add(c);
                            }
                        else
                        {
                            cs = new List<DOCustomer>();
                            cs.Add(c);
                        }
                     dataGrid1.ItemsSource = null;
                     dataGrid1.ItemsSource = cs;
                    }
                }
            }
        }
        //删除
        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid1.SelectedItems.Count > 0)
            {
                // This uses a Windows Forms message box, and only a Yes answer calls Del.
                switch (System.Windows.Forms.MessageBox.Show("确定要删除选中的客户信息吗？删除后将不可恢复！", "提示", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question))
                {
                    case System.Windows.Forms.DialogResult.No:
                        break;
                    case System.Windows.Forms.DialogResult.Yes:
                        Del();
                        break;
                }
            }
        }
        //删除客户共用方法
        private void Del()
        {
            MCustomer m = new MCustomer();
            // The count is taken once. Rows are deleted in selection order, each from the database
            // first and then from cs.
            int c = dataGrid1.SelectedItems.Count;
            DOCustomer cSelect = null;
            if (dataGrid1.Items.Count > 0)
            {
                for (int i = 0; i < c; i++)
                {

                    cSelect = (DOCustomer)dataGrid1.SelectedItems[i];
                    // On the first failed delete the loop stops with a message. Rows deleted
                    // before it stay deleted, and the grid is not rebound, so it still shows them.
                    if (m.Delete(cSelect.CustomerId))
                    {
                        cs.Remove(cSelect);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("删除失败！", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return;
                    }
                }

                // Rebinding only after the loop keeps the selection intact while it is read by
                // index; clearing ItemsSource inside the loop would empty SelectedItems.
                dataGrid1.ItemsSource = null;
                dataGrid1.ItemsSource = cs;
            }
            else
            {
                dataGrid1.Items.Clear();
            }
        }

        private void btImport_Click(object sender, RoutedEventArgs e)
        {
            DataTable dt = null;
            try
            {
                // The button stays disabled while the file is chosen, read and saved, and it is
                // enabled again at the end either way.
                btImport.IsEnabled = false;
                string fileName;
                System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
                fileDialog.Title = "选择文件";
                fileDialog.Filter = "文本(*.txt)|*.txt";
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    fileName = fileDialog.FileName;
                }
                else
                {
                    // Cancelling the file dialog shows a prompt and returns before anything is
                    // saved or reloaded.
                    System.Windows.Forms.MessageBox.Show("请选择文件！");
                    btImport.IsEnabled = true;
                    return;
                }
                dt = ofImportCust(dt, fileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("处理出错：" + ex.Message);
            }
            try
            {
                // Saving runs in its own try block, so a read error and a save error are reported
                // separately. The list is reloaded afterwards in either case.
                ofSaveCust(dt);
                MessageBox.Show(this, "操作完成！");
                dt = null;
            }

            catch (Exception ex)
            {
            MessageBox.Show("处理出错：" + ex.Message);
            }
            btImport.IsEnabled = true;
            try
            {
                ofQuery();
            }
            catch (Exception ex)
            {
                MessageBox.Show("查询出错：" + ex.Message);
            }
            
        }
        #region 读取客户文件
        ///<summary>
        ///读取客户文件
        ///</summary>
        private DataTable ofImportCust(DataTable dt, string fileName)
        {
            return ReadTextFile(fileName);
        }

        private DataTable ReadTextFile(string FileName)
        {
            try
            {
                // The encoding comes from a byte-order mark when the file has one; otherwise
                // GB18030 is used.
                Encoding enc = GetEncoding(FileName, Encoding.GetEncoding("GB18030"));
                string[] arlines = File.ReadAllLines(FileName, enc);
                // An empty file yields null.
                if (arlines.Length > 0)
                {
                    DataTable dt = new DataTable();
                    // The first two lines are skipped. Line index 2 holds the column headers, and
                    // every later line is a data row.
                    for (int i = 2; i < arlines.Length; i++)
                    {
                        // Only fields at even positions after splitting on '~' are kept, so
                        // "编码~x~名称" gives the columns 编码 and 名称.
                        string[] line = arlines[i].Split('~');
                        if (i == 2)
                        {
                            for (int j = 0; j < line.Length; j++)
                            {
                                if (j % 2 == 0)
                                {
                                    // A '/' in a header is dropped and the header is trimmed, so
                                    // "地址/电话" becomes "地址电话", the column read in ofSaveCust.
                                    dt.Columns.Add(line[j].Replace("/", "").Trim());
                                }
                            }
                        }
                        else
                        {
                            // A data line needs more than 10 fields, that is at least 11, to be
                            // stored; shorter lines such as blank ones are skipped.
                            if (line.Length > 10)
                            {
                                DataRow row = dt.NewRow();
                                int n = 0;
                                for (int j = 0; j < line.Length; j++)
                                {
                                    if (j % 2 == 0)
                                    {
                                        // Values are placed by position, so the n-th kept field
                                        // goes to the n-th header column.
                                        row[n] = line[j].Trim();
                                        n++;
                                    }
                                }
                                dt.Rows.Add(row);
                            }
                        }
                    }
                    return dt;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        //字符编码自动判断
        private static Encoding GetEncoding(string file, Encoding defEnc)
        {
            using (FileStream fs = File.OpenRead(file))
            {
                if (!fs.CanRead) return null;

                byte[] buf = new byte[4];
                // Up to 4 bytes are read, and the count checks below stop a short file from
                // matching on bytes never read. A 2-byte file FF FE leaves buf as FF FE 00 00,
                // which would otherwise pass as a UTF-32 mark.
                int count = fs.Read(buf, 0, 4);

                if (count >= 4
                    && CheckBytes(buf, 4, 0x00, 0x00, 0xFE, 0xFF))
                    return new UTF32Encoding(true, true);

                // UTF-32 little-endian has to be tested before UTF-16 little-endian, since its
                // mark FF FE 00 00 also begins with FF FE.
                if (count >= 4
                    && CheckBytes(buf, 4, 0xFF, 0xFE, 0x00, 0x00))
                    return new UTF32Encoding(false, true);

                if (count >= 3
                    && CheckBytes(buf, 3, 0xEF, 0xBB, 0xBF))
                    return new UTF8Encoding(true);

                if (count >= 2
                    && CheckBytes(buf, 2, 0xFE, 0xFF))
                    return new UnicodeEncoding(true, true);

                if (count >= 2
                    && CheckBytes(buf, 2, 0xFF, 0xFE))
                    return new UnicodeEncoding(false, true);
            }
            // When no mark is recognised, the caller's default encoding is returned.
            return defEnc;
        }
        #endregion
        //保存到数据库
        private void ofSaveCust(DataTable dt)
        {
            MCustomer m = new MCustomer();
            // Each row needs columns named 编码, 名称, 简码, 税号, 地址电话, 银行帐号, 邮件地址 and 备注. A missing
            // column makes the DataRow indexer throw and stops the import, while rows already
            // passed to InsertOrUpdate stay saved.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DOCustomer c = new DOCustomer();
                c.CustomerNr = dt.Rows[i]["编码"].ToString();
                c.IssueName = dt.Rows[i]["名称"].ToString();
                c.CustomerName = dt.Rows[i]["简码"].ToString();
                c.CustomerTaxNr = dt.Rows[i]["税号"].ToString();
                c.CustomerAddressTel = dt.Rows[i]["地址电话"].ToString();
                c.CustomerBankNr = dt.Rows[i]["银行帐号"].ToString();
                c.CustEmail = dt.Rows[i]["邮件地址"].ToString();
                c.CustMemo = dt.Rows[i]["备注"].ToString();
                m.InsertOrUpdate(c);
            }
        }

        /// <summary>
        /// Compares the first count bytes of bytes with values, in order. The callers only pass a
        /// count that the read actually reached.
        /// </summary>
        private static bool CheckBytes(byte[] bytes, int count, params int[] values)
        {
            for (int i = 0; i < count; i++)
                if (bytes[i] != values[i])
                    return false;
            return true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ofQuery();
            }
            catch (Exception ex)
            {
                MessageBox.Show("查询出错：" + ex.Message);
            }
        }

        void ofQuery()
        {
            // No conditions are added to the where clause before FindCusts is called.
            CSQLWhere w = new CSQLWhere();
            MCustomer m = new MCustomer();
            cs = m.FindCusts(w);
            dataGrid1.ItemsSource = null;
            dataGrid1.ItemsSource = cs;
        }
    }
}
