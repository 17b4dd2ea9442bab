/*
 * A WPF user control for managing products. It keeps one shared list, pros, as the grid's source,
 * and rebuilds that list from query, add, modify, delete and load actions. Each handler rebinds
 * the grid after changing the list. Import reads a '~'-separated text file into a DataTable, using
 * its byte-order mark to choose the encoding. It then saves each row through
 * MProduct.InsertOrUpdate and reloads every product with ofQuery.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using DorriVan.BL;
using DorriVan.CL;
using System.IO;
using System.Windows.Forms;
using System.Data;
using MessageBox = System.Windows.Forms.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace DorriVan
{
    /// <summary>
    /// UCProMgr.xaml 的交互逻辑
    /// </summary>
    public partial class UCProMgr : UserControl
    {
        /// <summary>
        /// Every handler reads and writes this list, and it is always what the grid shows. It stays
        /// null until a query, an add, a modify or ofQuery fills it.
        /// </summary>
        List<DOProduct> pros = null;

        public UCProMgr()
        {
            InitializeComponent();
        }
       
        #region Event
        private void btQuery_Click(object sender, RoutedEventArgs e)
        {
            DlgProQuery dlg = new DlgProQuery();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            bool? flag = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, so only an explicit true counts as confirmation.
            // Closing the dialog or cancelling leaves the current list unchanged.
            if (flag == true)
            {
                pros = dlg.ProsResult;
                // List<T> raises no change notifications. Clearing ItemsSource and then assigning
                // the same list again makes the grid re-read every item.
                dataGrid1.ItemsSource = null;
                dataGrid1.ItemsSource = pros;
            }
        }

        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            DlgProAdd dlg = new DlgProAdd();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            bool? flag = dlg.ShowDialog();
            if (flag == true)
            {
                DOProduct doPro = dlg.Pro;
                // When no list exists yet, a new one is created to hold the added product.
                if (pros != null)
                {
                    if (doPro != null)
                    {
                        pros.Add(doPro);
                    }
                }
                else
                {
                    pros = new List<DOProduct>();
                    pros.Add(doPro);
                }
                dataGrid1.ItemsSource = null;
                dataGrid1.ItemsSource = pros;
            }
        }

        private void btModify_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid1.SelectedItems.Count > 0)
            {
                DOProduct pro = null;
                // The selection is copied first, since rebinding the grid below clears it.
                DOProduct[] selected = new DOProduct[dataGrid1.SelectedItems.Count];
                dataGrid1.SelectedItems.CopyTo(selected, 0);

                // One modify dialog opens for each selected product in turn. Every dialog is
                // prefilled from that product before it is shown.
                for (int i = 0; i < selected.Length; i++)
                {
                    pro = selected[i];
                    DlgProModify daModify = new DlgProModify();
                    daModify.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    daModify.ProductName = pro.ProductName;
                    daModify.ProductNr = pro.ProductNr;
                    daModify.Price = pro.Price;
                    daModify.Spec = pro.Spec;
                    daModify.Unit = pro.Unit;
                    daModify.ProductId = pro.ProductId;
                    daModify.IssueProductName = pro.IssueProductName;
                    // The dialog takes the tax rate as text and the tax flag as one of two Chinese
                    // labels, so both are converted before they are assigned.
                    daModify.TaxRate = pro.TaxRate.ToString();
                    daModify.IncludeTax = pro.IncludeTax ? "含税" : "不含税";
                    bool? flag = daModify.ShowDialog();
                    if (flag == true)
                    {
                        DOProduct objPro = daModify.Pro;
                        
                        if (pros != null)
                        {
                            // The old entry is found by the ProductNr of the returned product.
                            // Only the first match is removed, and the new object is appended. An
                            // edited product therefore moves to the end of the list. If no entry
                            // has that number, nothing is removed and the product is only added.
                            for (int j = 0; j < pros.Count; j++)
                            {
                                if (pros[j].ProductNr.Equals(objPro.ProductNr))
                                {
                                    pros.RemoveAt(j);
                                    break;
                                }
                            }
                            pros.Add(objPro);
                        }
                        else
                        {
                            pros = new List<DOProduct>();
                            pros.Add(objPro);
                        }
                        dataGrid1.ItemsSource = null;
                        dataGrid1.ItemsSource = pros;
                    }
                }
            }
        }

        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid1.SelectedItems.Count > 0)
            {
                // A Yes/No confirmation guards the delete, and Del runs only after Yes is chosen.
                // With no rows selected, nothing happens.
                if (MessageBox.Show("确定要删除选中的商品信息吗？删除后将不可恢复！","提示", 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    Del();
                }
            }
        }
        #endregion
        #region PROC
        private void Del()
        {
            MProduct mpro = new MProduct();
            // The selection count is read once, before any product is removed from the list.
            int cnt = dataGrid1.SelectedItems.Count;
            DOProduct pro = null;
            if (dataGrid1.Items.Count > 0)
            {
                for (int i = 0; i < cnt; i++)
                {
                    pro = (DOProduct)dataGrid1.SelectedItems[i];
                    // The product is removed from the local list only when MProduct.Delete reports
                    // success for its ProductId.
                    if (mpro.Delete(pro.ProductId))
                    {
                        pros.Remove(pro);
                    }
                    else
                    {
                        // Deletion stops at the first failure. Products already deleted stay
                        // deleted in the store and in the list, and the grid is rebound below.
                        MessageBox.Show("删除失败！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    }
                }
                // The grid is rebound once, after all deletions or the first failure, instead of
                // after each one.
                dataGrid1.ItemsSource = null;
                dataGrid1.ItemsSource = pros;
            }
            else
            {
                dataGrid1.Items.Clear();
            }
        }
        #endregion



        private void btImport_Click(object sender, RoutedEventArgs e)
        {
            DataTable dt = null;
            try
            {
                // The button stays disabled until this handler returns. Every exit path turns it
                // back on: a cancelled dialog, a read error, or the end of the save stage.
                btImport.IsEnabled = false;
                string fileName = null;
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Title = "选择文件";
                dialog.Filter = "文本(*.txt)|*.txt";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    fileName = dialog.FileName;
                }
                else
                {
                    btImport.IsEnabled = true;
                    return;
                }
                // A read or parse error is shown here and ends the import before any save. An
                // empty file makes ReadTextFile return null, and ofSavePro then throws in the next
                // stage, where the error is reported.
                dt = ofImportPro(dt,fileName);
                

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("处理出错：" + ex.Message);
                btImport.IsEnabled = true;
                return;
            }

            try
            {
                // A save error is shown to the user, but the handler still continues. The grid is
                // reloaded afterwards, so rows saved before the failure appear in it.
                ofSavePro(dt);
                System.Windows.MessageBox.Show("操作完成！");
                dt = null;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("处理出错：" + ex.Message);
            }
            btImport.IsEnabled = true;
            try
            {
                ofQuery();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "信息", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private DataTable ofImportPro(DataTable dt,string fileName)
        {
            // The dt argument is not used. The result comes entirely from ReadTextFile.
            return ReadTextFile(fileName);
        }

        /// <param name="FileName">文件名,带全路径（包含文件名）</param>
        private DataTable ReadTextFile(string FileName)
        {
            try
            {
                // GB18030 is the fallback when the file starts with no recognised byte-order mark.
                System.Text.Encoding encod = GetEncoding(FileName, System.Text.Encoding.GetEncoding("GB18030"));
                string[] Line = System.IO.File.ReadAllLines(FileName, encod); //读取文件,
                if (Line.Length > 0)       //是否成功读取
                {
                    DataTable dt = new DataTable();
                    for (int i = 2; i < Line.Length; i++)
                    {
                        string[] fields = Line[i].Split('~');
                        if (i == 2)
                        {
                            for (int j = 0; j < fields.Length; j++)
                            {
                                if (j % 2 == 0)
                                {
                                    dt.Columns.Add(fields[j].Replace('/', ' ').Trim());
                                }
                            }
                        }
                        else
                        {
                            // Data rows with 10 or fewer fields are dropped without notice. A row
                            // of 11 fields keeps the values at positions 0, 2, 4, 6, 8 and 10,
                            // which fill columns 0 through 5 in order.
                            if (fields.Length > 10)
                            {
                                DataRow dr = dt.NewRow();
                                int x = 0;
                                for (int j = 0; j < fields.Length; j++)
                                {
                                    if (j % 2 == 0)
                                    {
                                        dr[x] = fields[j].Trim();
                                        x++;
                                    }

                                }
                                dt.Rows.Add(dr);
                            }
                        }
                    }
                    return dt;
                }
                // A file with no lines at all gives null. A file with only one or two lines gives
                // a DataTable with no columns and no rows.
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

       /// <summary>
       /// 获得文件的编码
       /// </summary>
       /// <param name="file"></param>
       /// <param name="defEnc"></param>
       /// <returns></returns>
        private static System.Text.Encoding GetEncoding(string file, System.Text.Encoding defEnc)
        {
            using (System.IO.FileStream fs = System.IO.File.OpenRead(file))
            {
                if (!fs.CanRead) return null;
                byte[] bytes = new byte[4];
                int readed = fs.Read(bytes, 0, 4);
                // Files shorter than two bytes go straight to defEnc.
                if (readed >= 2)
                {
                    if (readed >= 4)
                    {
                        // The 4-byte UTF-32 marks are tested before the 2-byte ones. FF FE 00 00
                        // also begins with the UTF-16 little-endian mark FF FE, so testing the
                        // short mark first would pick the wrong encoding.
                        if (CheckBytes(bytes, 4, 0x00, 0x00, 0xFE, 0xFF)) return new System.Text.UTF32Encoding(true, true);
                        else if (CheckBytes(bytes, 4, 0xFF, 0xFE, 0x00, 0x00)) return new System.Text.UTF32Encoding(false, true);
                    }
                    if (readed >= 3)
                    {
                        if (CheckBytes(bytes, 3, 0xEF, 0xBB, 0xBF)) return new System.Text.UTF8Encoding(true);
                    }
                    if (CheckBytes(bytes, 2, 0xFE, 0xFF)) return new System.Text.UnicodeEncoding(true, true);
                    else if (CheckBytes(bytes, 2, 0xFF, 0xFE)) return new System.Text.UnicodeEncoding(false, true);
                }
                return defEnc;
            }
        }

        /// <summary>
        /// 判断bytes[0],bytes[1],...是否依次为values[0],values[1],...
        /// </summary>
        /// <param name="bytes">字节数组</param>
        /// <param name="count">数量</param>
        /// <param name="values">值</param>
        /// <returns></returns>
        private static bool CheckBytes(byte[] bytes, int count, params int[] values)
        {
            // Only the first count bytes are compared. The callers pass a count of 4 or less,
            // matching the 4-byte buffer and the number of values given.
            for (int i = 0; i < count; i++) if (bytes[i] != values[i]) return false;
            return true;
        }

        private void ofSavePro(DataTable dt)
        {
            MProduct mPro = new MProduct();
            // Each row is saved on its own as it is read. If a later row fails, the rows before it
            // are already stored. A missing column name or non-numeric 税率 or 单价 text throws and
            // ends the loop.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DOProduct pro = new DOProduct();
                pro.ProductNr = dt.Rows[i]["编码"].ToString();
                pro.IssueProductName = dt.Rows[i]["名称"].ToString();
                pro.ProductName = dt.Rows[i]["简码"].ToString();
                pro.TaxItem = dt.Rows[i]["商品税目"].ToString();
                pro.TaxRate =double.Parse(dt.Rows[i]["税率"].ToString());
                pro.Spec = dt.Rows[i]["规格型号"].ToString();
                pro.Unit = dt.Rows[i]["计量单位"].ToString();
                pro.Price = double.Parse(dt.Rows[i]["单价"].ToString());
                String includeTax = dt.Rows[i]["含税价标志"].ToString();
                // Any flag text other than exactly "0", including an empty string, marks the price
                // as tax-inclusive.
                pro.IncludeTax = !includeTax.Equals("0");
                mPro.InsertOrUpdate(pro);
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
                MessageBox.Show(ex.Message, "信息", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// The list is replaced with the products that MProduct.FindPros returns for a freshly
        /// constructed CSQLWhere. Any local additions or edits not saved in the store are
        /// discarded.
        /// </summary>
        private void ofQuery()
        {
            CSQLWhere swPro = new CSQLWhere();
            MProduct mPro = new MProduct();
            pros = mPro.FindPros(swPro);
            dataGrid1.ItemsSource = null;
            dataGrid1.ItemsSource = pros;
        }
    }
}
