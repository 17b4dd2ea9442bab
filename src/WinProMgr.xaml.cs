/*
 * Window for maintaining products. It fills dataGrid1 from MProduct on load and lets the user
 * query, add, modify, delete and bulk-import products through dialogs. The shared list pros is the
 * grid's source, and each handler edits or replaces it and then rebinds the grid. Import reads a
 * '~'-separated text file into a DataTable keyed by its header names, saves each row with
 * InsertOrUpdate, and then reloads the list from the database.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using DorriVan.BL;
using DorriVan.CL;
using System.Windows.Forms;
using System.IO;

namespace DorriVan
{
    /// <summary>
    /// WinProMgr.xaml 的交互逻辑
    /// </summary>
    public partial class WinProMgr : Window
    {
        /// <summary>
        /// Product list shown in dataGrid1. It is null until the first load, query or add, which is
        /// why the add and modify handlers create it when it is missing.
        /// </summary>
        List<DOProduct> pros;
        public WinProMgr()
        {
            InitializeComponent();
            
        }

        private void btQuery_Click(object sender, RoutedEventArgs e)
        {
            DlgProQuery dlgProQuery = new DlgProQuery();
            dlgProQuery.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // ProsResult replaces the whole list, so products added or modified earlier without a
            // requery leave the view.
            if (dlgProQuery.ShowDialog() == true)
            {
                pros = dlgProQuery.ProsResult;
                // Clearing ItemsSource first forces the grid to reread the list. Assigning the
                // same List instance again would leave the property unchanged, and the grid would
                // keep its old rows.
                this.dataGrid1.ItemsSource = null;
                this.dataGrid1.ItemsSource = pros;
            }
        }
        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            DlgProAdd dlgProAdd = new DlgProAdd();
            dlgProAdd.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            if (dlgProAdd.ShowDialog() == true)
            {
                DOProduct pro = dlgProAdd.Pro;
                if (pros != null)
                {
                    if (pro != null)
                        pros.Add(pro);
                }
                else
                {
                    // With no list yet, a new one is made, so an add before any query shows only
                    // the new product.
                    pros = new List<DOProduct>();
                    pros.Add(pro);
                }
                this.dataGrid1.ItemsSource = null;
                this.dataGrid1.ItemsSource = pros;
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
                for (int i = 0; i < selected.Length; i++)
                {
                    pro = selected[i];
                    // One dialog opens for each selected product in turn, and cancelling one skips
                    // only that product.
                    DlgProModify dlgProModify = new DlgProModify();
                    dlgProModify.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    dlgProModify.ProductName = pro.ProductName;
                    dlgProModify.ProductNr = pro.ProductNr;
                    dlgProModify.Price = pro.Price;
                    dlgProModify.Spec = pro.Spec;
                    dlgProModify.Unit = pro.Unit;
                    dlgProModify.ProductId = pro.ProductId;
                    dlgProModify.IssueProductName = pro.IssueProductName;
                    // The dialog takes the tax rate as text and the tax flag as one of the labels
                    // 含税 (tax included) or 不含税 (tax excluded).
                    dlgProModify.TaxRate = pro.TaxRate.ToString();
                    dlgProModify.IncludeTax = pro.IncludeTax ? "含税" : "不含税";
                    if (dlgProModify.ShowDialog() == true)
                    {
                        DOProduct tmpPro = dlgProModify.Pro;
                        if (pros != null)
                        {
                            //去除原始商品
                            for (int j = 0; j < pros.Count; j++)
                            {
                                // The original entry is found by ProductNr, removed, and the
                                // edited product appended, so an edited row moves to the end of
                                // the grid. If several entries share the number, only the first is
                                // replaced.
                                if (pros[j].ProductNr.Equals(tmpPro.ProductNr))
                                {
                                    pros.RemoveAt(j);
                                    break;
                                }
                            }
                            pros.Add(tmpPro);
                        }
                        else
                        {
                            pros = new List<DOProduct>();
                            pros.Add(tmpPro);
                        }
                        this.dataGrid1.ItemsSource = null;
                        this.dataGrid1.ItemsSource = pros;
                    }
                }
            }
        }
        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid1.SelectedItems.Count > 0)
            {
                // Only a Yes answer goes on to delete.
                if (System.Windows.Forms.MessageBox.Show("确定要删除选中的商品信息吗？删除后将不可恢复！", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    Del();
                }
            }
        }
        /// <summary>
        /// 删除
        /// </summary>
        private void Del()
        {
            CL.MProduct mpro = new CL.MProduct();
            // Stops at the first failed delete. Products deleted before it stay deleted in the
            // database and are gone from pros, and the grid is rebound either way.
            int selectRows = dataGrid1.SelectedItems.Count;
            DOProduct pro = null;
            if (dataGrid1.Items.Count > 0)
            {
                for (int i = 0; i < selectRows; i++)
                {
                    pro = (DOProduct)dataGrid1.SelectedItems[i];
                    // Delete reports success as a bool, and the product leaves pros only when the
                    // database delete succeeded.
                    if (mpro.Delete(pro.ProductId))
                    {
                        pros.Remove(pro);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("删除失败！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    }
                }
                this.dataGrid1.ItemsSource = null;
                this.dataGrid1.ItemsSource = pros;
            }
            else
            {
                this.dataGrid1.Items.Clear();
            }
        }

        /// <summary>
        /// 导入商品信息
        /// </summary>
        private void btImport_Click(object sender, RoutedEventArgs e)
        {
            DataTable dt = null;
            try
            {
                // The button stays disabled while the file is chosen, read and saved. It is
                // re-enabled afterwards whether or not a step threw, because both steps catch
                // their exceptions.
                this.btImport.IsEnabled = false;
                dt = ofImportPro(dt);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("处理出错：" + ex.Message);
            }
            // dt is null when file selection was cancelled, the file had no lines, or reading
            // threw, and in each of these cases nothing is saved.
            if (dt != null)
            {
                try
                {
                    ofSavePro(dt);
                    System.Windows.MessageBox.Show(this, "操作完成！");
                    dt = null;
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("处理出错：" + ex.Message);
                }
            }
            this.btImport.IsEnabled = true;
            try
            {
                // The grid is reloaded from the database even after a failure, so it shows
                // whatever rows were saved before an error.
                this.ofQuery();                
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "信息", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// 导入商品信息
        /// </summary>
        private DataTable ofImportPro(DataTable dt)
        {
            //选择文件
            string fileName;
            System.Windows.Forms.OpenFileDialog openFileD = new System.Windows.Forms.OpenFileDialog();
            openFileD.Title = "选择文件";
            openFileD.Filter = "文本(*.txt)|*.txt";
            if (openFileD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                fileName = openFileD.FileName;
            }
            else
            {
                // Cancelling the dialog returns null, which makes btImport_Click skip the save
                // step.
                System.Windows.MessageBox.Show("请选择文件！");
                return null;
            }            
            return ReadTextFile(fileName);
        }


        /// <summary>
        /// 读取文本
        /// </summary>
        private DataTable ReadTextFile(string FileName)
        {
            try
            {
                // GB18030 is the fallback when the file starts with none of the recognised byte
                // order marks.
                var encoding = GetEncoding(FileName, Encoding.GetEncoding("GB18030"));
                var lines = File.ReadAllLines(FileName, encoding);
                if (lines.Length > 0)
                {
                    DataTable dt = new DataTable();//保存数据
                    for (int i = 2; i < lines.Length; i++)
                    {
                        string[] fields = lines[i].Split('~');
                        if (i == 2)
                        {
                            //获取表头
                            for (int j = 0; j < fields.Length; j++)
                            {
                                // Only fields at even positions (0, 2, 4, ...) are kept. For the
                                // header 编码~x~名称~y the columns are 编码 and 名称, and x and y are
                                // ignored; a '/' becomes a space before trimming, so "单价/" becomes
                                // "单价".
                                if (j % 2 == 0)
                                {
                                    dt.Columns.Add(fields[j].Replace('/', ' ').Trim());
                                }
                            }
                        }
                        else
                        {
                            //获取数据 确保商品信息完整
                            if (fields.Length > 10)
                            {
                                // Lines with 10 or fewer fields are skipped, so blank or short
                                // lines never become rows. Kept fields fill the columns left to
                                // right with the same even-position pattern as the header, so each
                                // data line must line up with it.
                                DataRow dr = dt.NewRow();
                                int row = 0;
                                for (int j = 0; j < fields.Length; j++)
                                {
                                    if (j % 2 == 0)
                                    {
                                        dr[row] = fields[j].Trim();
                                        row++;
                                    }
                                }
                                dt.Rows.Add(dr);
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

        /// <summary>
        /// 获取编码
        /// </summary>
        private static Encoding GetEncoding(string file, Encoding defEnc)
        {
            using (var f = File.OpenRead(file))
            {
                if (!f.CanRead) return null;
                // At most the first four bytes are read, and a file shorter than two bytes falls
                // through to defEnc.
                var bytes = new byte[4];
                var count = f.Read(bytes, 0, 4);
                // UTF-32 marks are tested before UTF-16 because the UTF-32 LE mark FF FE 00 00
                // begins with the UTF-16 LE mark FF FE. In the other order, every UTF-32 LE file
                // would be read as UTF-16.
                if (count >= 2)
                {
                    //UTF32_BE
                    if (count >= 4 && CheckBytes(bytes, 4, 0, 0, 0xFE, 0xFF))
                        return new UTF32Encoding(true, true);
                    //UTF32_LE
                    if (count >= 4 && CheckBytes(bytes, 4, 0xFF, 0xFE, 0, 0))
                        return new UTF32Encoding(false, true);
                    //UTF8
                    if (count >= 3 && CheckBytes(bytes, 3, 0xEF, 0xBB, 0xBF))
                        return new UTF8Encoding(true);
                    //UTF16_BE
                    if (CheckBytes(bytes, 2, 0xFE, 0xFF))
                        return new UnicodeEncoding(true, true);
                    //UTF16_LE
                    if (CheckBytes(bytes, 2, 0xFF, 0xFE))
                        return new UnicodeEncoding(false, true);
                }
                return defEnc;
            }
        }

        /// <summary>
        /// 检测字节
        /// </summary>
        private static bool CheckBytes(byte[] bytes, int count, params int[] values)
        {
            // Compares the first count bytes with values in order. Bytes past the amount actually
            // read are zero, so GetEncoding checks count before asking for 3 or 4 bytes.
            for (int i = 0; i < count; i++)
                if (bytes[i] != values[i])
                    return false;
            return true;
        }

        /// <summary>
        /// 保存商品信息
        /// </summary>
        private void ofSavePro(DataTable dt)
        {
            CL.MProduct mpro = new CL.MProduct();
            // Each cell is looked up by header text, so the file's header must hold exactly these
            // names after the '/' cleanup, or the row access throws. A 税率 or 单价 value that does
            // not parse as a number also throws; rows saved before it stay saved, and
            // btImport_Click reports the error.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DOProduct pro = new DOProduct();
                pro.ProductNr = dt.Rows[i]["编码"].ToString();
                pro.IssueProductName = dt.Rows[i]["名称"].ToString();
                pro.ProductName = dt.Rows[i]["简码"].ToString();
                pro.TaxItem = dt.Rows[i]["商品税目"].ToString();
                pro.TaxRate = double.Parse(dt.Rows[i]["税率"].ToString());
                pro.Spec = dt.Rows[i]["规格型号"].ToString();

                pro.Unit = dt.Rows[i]["计量单位"].ToString();
                pro.Price = double.Parse(dt.Rows[i]["单价"].ToString());
                string includeTax = dt.Rows[i]["含税价标志"].ToString();
                // Only the text "0" clears IncludeTax. Any other value, including an empty field,
                // sets it.
                pro.IncludeTax = (includeTax.Equals("0") ? false : true);
                mpro.InsertOrUpdate(pro);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the query throws, the error is shown in a message box and the grid stays
                // empty.
                this.ofQuery();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "信息", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }
        /// <summary>
        /// 查询商品数据
        /// </summary>
        private void ofQuery()
        {
            // A new CSQLWhere with no conditions set here is passed to FindPros, and the result
            // replaces pros.
            CL.CSQLWhere where = new CL.CSQLWhere();
            CL.MProduct mpro = new CL.MProduct();
            this.pros = mpro.FindPros(where);
            this.dataGrid1.ItemsSource = null;
            this.dataGrid1.ItemsSource = pros;
        }
    }
}
