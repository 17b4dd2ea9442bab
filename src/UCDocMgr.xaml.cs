/*
 * Document management panel built around dataGrid1 and the list docs that it displays. Query
 * replaces docs with the results of DlgDocQuery. Add, Modify and Delete change docs in place after
 * their dialogs or database calls. Export writes the selected documents to an XML file after a
 * registration check, and double-clicking a row shows that document's lines. Whenever docs
 * changes, ItemsSource is set to null and back, because a plain List raises no change
 * notifications and the grid would otherwise keep showing the old rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DorriVan.BL;
using DorriVan.CL;
using WinForms = System.Windows.Forms;
using DorriVan.Models;
using System.IO;

namespace DorriVan
{
    /// <summary>
    /// Interaction logic for UCDocMgr.xaml
    /// </summary>
    public partial class UCDocMgr : UserControl
    {

        DateTime dtStr = DateTime.Now;
        DateTime dtEnd = DateTime.Now;
        bool isChecked = false;
        List<DODocument> docs;

        public UCDocMgr()
        {
            InitializeComponent();

        }

        private void btQuery_Click(object sender, RoutedEventArgs e)
        {
            DlgDocQuery dQuery = new DlgDocQuery();
            dQuery.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Only an accepted dialog replaces the grid contents; cancelling keeps the previous
            // docs and dates.
            if (dQuery.ShowDialog() == true)
            {
                isChecked = dQuery.IsChecked;
                // The dates are copied only when the date filter was used; otherwise dtStr and
                // dtEnd keep their earlier values.
                if (isChecked)
                {
                    dtStr = dQuery.DateSt;
                    dtEnd = dQuery.DateEnd;
                }
                docs = dQuery.Docs;
                dataGrid1.ItemsSource = docs;
            }
        }

        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            DlgDocAdd dAdd = new DlgDocAdd();
            dAdd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (dAdd.ShowDialog() == true)
            {
                DODocument doToAdd = dAdd.ModiDoc;
                // docs is still null if no query has run yet, so the first added document starts a
                // new list.
                if (docs != null)
                {
                    docs.Add(doToAdd); 
                }
                else
                {
                    docs = new List<DODocument>();
                    docs.Add(doToAdd);
                }
                dataGrid1.ItemsSource = null;
                dataGrid1.ItemsSource = docs;
            }

       
        }

        private void btModify_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid1.SelectedItems.Count > 0)
            {
                MDocument m = new MDocument();
                DODocument current = (DODocument)(dataGrid1.SelectedItems[0]);
                // Item lines are loaded from the store and copied into the selected object's
                // existing Items list, so the object passed to the dialog already holds its lines.
                List<DODocumentItem> items = m.FindItem(current.DocumentNr);
                current.Items.Clear();
                foreach (DODocumentItem dI in items)
                {
                    current.Items.Add(dI);
                }
                DlgDocAdd dAdd = new DlgDocAdd();
                dAdd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dAdd.ModiDoc = current;
                if (dAdd.ShowDialog() == true)
                {
                    DODocument doToAdd = dAdd.ModiDoc;
                    if (docs != null)
                    {
                        // Removes the first entry with the same DocumentNr and then appends the
                        // returned document, so an edited document moves to the end of the grid.
                        for (int i = 0; i < docs.Count; i++)
                        {
                            if (docs[i].DocumentNr.Equals(doToAdd.DocumentNr))
                            {
                                docs.RemoveAt(i);
                                break;
                            }
                        }
                        docs.Add(doToAdd);
                    }
                    else
                    {
                        docs = new List<DODocument>();
                        docs.Add(doToAdd);
                    }
                    dataGrid1.ItemsSource = null;
                    dataGrid1.ItemsSource = docs;
                }

            }
        }

        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid1.SelectedItems.Count > 0)
            {
                if (WinForms.MessageBox.Show("确定要删除选中的单据信息吗？删除后将不可恢复！", "提示", WinForms.MessageBoxButtons.YesNo, WinForms.MessageBoxIcon.Question) ==
                    WinForms.DialogResult.Yes)
                {
                    Del();
                }
            }
        }
        private void Del()
        {
            MDocument m = new MDocument();
            DODocument current = null;
            // selCount is read once before the loop. docs.Remove does not change the grid's
            // selection, because ItemsSource is not reset until after the loop.
            int selCount = dataGrid1.SelectedItems.Count;
            if (dataGrid1.Items.Count > 0)
            {
                for (int i = 0; i < selCount; i++)
                {
                    current = (DODocument)(dataGrid1.SelectedItems[i]);
                    // Stops at the first failed delete. Documents deleted before it are already
                    // gone from docs, but the grid is not refreshed on that path.
                    if (m.Delete(current.DocumentNr))
                    {
                        docs.Remove(current);
                    }
                    else
                    {
                        MessageBox.Show("删除失败！");
                        return;
                    }
                }
                dataGrid1.ItemsSource = null;
                dataGrid1.ItemsSource = docs;
            }
            else
            {
                dataGrid1.Items.Clear();
            }
        }

        private void btExport_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid1.Items.Count < 1)
            {
                return;
            }
            // Export needs at least one selected row; both guards return without a message.
            int cnt = dataGrid1.SelectedItems.Count;
            if (cnt < 1)
            {
                return;
            }

            SystemReg systemReg = new SystemReg();
            SysPropertyManager m;
            List<SysProperty> list;
            try
            {
                m = new SysPropertyManager();
                list = m.QueryAll();

                string taxNr = "";
                string telNr = "";
                string machineNr = null;
                // Picks the tax number, phone number and machine number out of the stored system
                // properties; any other keys are ignored.
                foreach (SysProperty p in list)
                {
                    if (p.propKey.Equals(SysProperty.TAX_NR))
                    {
                        taxNr = p.propVal;
                    }
                    else if (p.propKey.Equals(SysProperty.TEL_NR))
                    {
                        telNr = p.propVal;
                    }
                    else if (p.propKey.Equals(SysProperty.MACHINE_NR))
                    {
                        machineNr = p.propVal;
                    }
                }

                // A missing machine number or a failed SystemReg.validate ends the export with the
                // same message. A machine number that is not an integer makes Convert.ToInt32
                // throw, and the catch below shows that error.
                if (machineNr == null)
                {
                    System.Windows.MessageBox.Show("系统没有注册或注册无效。");
                    return;
                }

                if (!systemReg.validate(taxNr, telNr, machineNr == null ? -1 : Convert.ToInt32(machineNr)))
                {
                    System.Windows.MessageBox.Show("系统没有注册或注册无效。");
                    return;
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }




            //验证发票类型
            bool isDiff = false;
            DODocument current = null;
            // Every selected document must share the first one's InvoiceType. A single mismatch
            // stops the export before the file dialog appears.
            int invType = ((DODocument)(dataGrid1.SelectedItems[0])).InvoiceType;
            for (int i = 1; i < cnt; i++)
            {
                current = (DODocument)(dataGrid1.SelectedItems[i]);
                if (invType != current.InvoiceType)
                {
                    isDiff = true;
                    break;
                }
            }
            if (isDiff)
            {
                System.Windows.MessageBox.Show("请选择相同的发票类型！");
                return;
            }
            else
            {
                string filepath = "";
                WinForms.SaveFileDialog saveDlg = new WinForms.SaveFileDialog();
                saveDlg.DefaultExt = "xml"; // Default file extension
                saveDlg.Filter = "XML文件(*.xml)|*.xml"; // Filter files by extension 
                if (saveDlg.ShowDialog() == WinForms.DialogResult.OK)
                {
                    filepath = saveDlg.FileName;
                    // An existing file at the chosen path is deleted right away, before the
                    // documents are loaded or written.
                    if (File.Exists(filepath))
                    {
                        File.Delete(filepath);
                    }
                }
                else
                {
                    return;
                }

                try
                {
                    List<DODocument> dosToExport = new List<DODocument>();
                    List<DODocumentItem> items = null;
                    MDocument mDoc = new MDocument();

                    // Each selected document gets its Items replaced by a fresh list from
                    // FindItem, so the XML contains the lines currently stored for it.
                    for (int i = 0; i < cnt; i++)
                    {
                        current = (DODocument)(dataGrid1.SelectedItems[i]);
                        items = mDoc.FindItem(current.DocumentNr);
                        current.Items = items;
                        dosToExport.Add(current);
                    }
                    Export2Xml x = new Export2Xml();
                    x.SaveAsXml(filepath, dosToExport);
                    System.Windows.MessageBox.Show("导出成功：" + filepath);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("导出失败：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Loads the clicked document's lines the same way as btModify_Click and shows them in
        /// DlgDocItems; the dialog result is not used.
        /// </summary>
        private void dataGrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dataGrid1.SelectedItems.Count > 0)
            {
                MDocument m = new MDocument();
                DODocument current = (DODocument)(dataGrid1.SelectedItems[0]);
                List<DODocumentItem> items = m.FindItem(current.DocumentNr);
                current.Items.Clear();
                foreach (DODocumentItem dI in items)
                {
                    current.Items.Add(dI);
                }
                DlgDocItems d = new DlgDocItems();
                d.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                d.ModiDoc = current;
                d.ShowDialog();
            }
        }
    }
}
