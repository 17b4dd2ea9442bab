/*
 * Document management window in which the docs list backs dataGrid1, and each button changes that
 * list and the stored data through MDocument or a dialog. Query replaces the list with the
 * dialog's result, add appends the new document, and modify swaps in the edited one by DocumentNr.
 * Delete removes rows from storage and then from the list, and export writes the selected
 * documents with their items to an XML file. Because docs is a plain List, every change is shown
 * by resetting ItemsSource.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DorriVan.CL;
using DorriVan.BL;
using System.Windows.Forms;
using DorriVan.Models;

namespace DorriVan
{
    /// <summary>
    /// WinDocMgr.xaml 的交互逻辑
    /// </summary>
    public partial class WinDocMgr : Window
    {
        private List<DODocument> docs;
        private DateTime dtStr = DateTime.Now;
        private DateTime dtEnd = DateTime.Now;
        private bool isChecked = false;

        public WinDocMgr()
        {
            InitializeComponent();
        }

        private void btQuery_Click(object sender, RoutedEventArgs e)
        {
            DlgDocQuery dlg = new DlgDocQuery();
            // ShowDialog returns a nullable bool, and the cast yields true only when the dialog
            // set DialogResult true, so a cancelled query leaves the grid unchanged.
            if ((bool)dlg.ShowDialog())
            {
                // The date range is copied only when the dialog reports it was ticked; otherwise
                // the earlier values stay.
                isChecked = dlg.IsChecked;
                if (isChecked)
                {
                    dtStr = dlg.DateSt;
                    dtEnd = dlg.DateEnd;
                }
                docs = dlg.Docs;
                dataGrid1.ItemsSource = docs;
            }
        }

        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            DlgDocAdd dlg = new DlgDocAdd();
            if ((bool)dlg.ShowDialog())
            {
                DODocument modiDoc = dlg.ModiDoc;
                if (docs != null)
                {
                    docs.Add(modiDoc);
                }
                else
                {
                    docs = new List<DODocument>();
                    docs.Add(modiDoc);
                }
                // Setting null first forces the grid to rebuild from the list, since a List raises
                // no change events.
                dataGrid1.ItemsSource = null;
                dataGrid1.ItemsSource = docs;
            }
        }

        private void btModify_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid1.SelectedItems.Count > 0)
            {
                MDocument mdoc = new MDocument();
                // Only the first selected row is edited, even when several are selected.
                DODocument docTemp = (DODocument)dataGrid1.SelectedItems[0];
                // The stored items replace the selected object's Items before the edit dialog
                // receives it.
                List<DODocumentItem> items = mdoc.FindItem(docTemp.DocumentNr);
                docTemp.Items.Clear();
                foreach (DODocumentItem item in items)
                {
                    docTemp.Items.Add(item);
                }
                DlgDocAdd dlg = new DlgDocAdd();
                dlg.ModiDoc = docTemp;
                if ((bool)dlg.ShowDialog())
                {
                    DODocument modiDoc = dlg.ModiDoc;
                    if (docs != null)
                    {
                        // The first document with the same DocumentNr is removed and the edited
                        // one appended, so the row moves to the end of the grid.
                        for (int i = 0; i < docs.Count; i++)
                        {
                            if (docs[i].DocumentNr.Equals(modiDoc.DocumentNr))
                            {
                                docs.RemoveAt(i);
                                break;
                            }
                        }
                        docs.Add(modiDoc);
                    }
                    else
                    {
                        docs = new List<DODocument>();
                        docs.Add(modiDoc);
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
                if (System.Windows.Forms.MessageBox.Show("确定要删除选中的单据信息吗？删除后将不可恢复！", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    this.Del();
                }
            }
        }

        private void Del()
        {
            MDocument mdoc = new MDocument();
            DODocument doc = null;
            // Rows are deleted from the last selected to the first. On the first failure a message
            // is shown and the loop stops, leaving earlier deletions in place.
            int count = dataGrid1.SelectedItems.Count;
            if (dataGrid1.Items.Count > 0)
            {
                for (int i = count; i >= 1; i--)
                {
                    doc = (DODocument)dataGrid1.SelectedItems[i - 1];
                    if (!mdoc.Delete(doc.DocumentNr))
                    {
                        System.Windows.MessageBox.Show("删除失败！");
                        break;
                    }
                    docs.Remove(doc);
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
            string fileName = "";
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = "xml"; 
            saveFileDialog.Filter = "XML文件(*.xml)|*.xml"; 
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) 
            {
                fileName = saveFileDialog.FileName; 
                // An existing file at the chosen path is deleted before export, and cancelling the
                // save dialog exports nothing.
                if (System.IO.File.Exists(fileName))
                { 
                    System.IO.File.Delete(fileName);                
                } 
              
            }
            else
                return;
            try
            {
                int count = dataGrid1.SelectedItems.Count;
                List<DODocument> exportDocs=new List<DODocument>();
                DODocument docTemp=null;
                List<DODocumentItem> itemTemps = null;
                MDocument mdoc=new MDocument();

                // Each selected document's Items is replaced with the stored items, which changes
                // the objects shown in the grid too. With nothing selected, an empty list is
                // exported.
                for (int i = 0; i < count; i++)
                {
                    docTemp =(DODocument)dataGrid1.SelectedItems[i];
                    itemTemps = mdoc.FindItem(docTemp.DocumentNr);
                    docTemp.Items=itemTemps;
                    exportDocs.Add(docTemp);
                }

                Export2Xml exportXml = new Export2Xml();
                exportXml.SaveAsXml(fileName, exportDocs);
                System.Windows.MessageBox.Show("导出成功："+fileName);
            }
            catch (Exception ex)
            {
                // Any failure in loading items or writing the file is reported here, and the
                // earlier deletion of an existing file is not undone.
                System.Windows.MessageBox.Show("导出失败："+ex.Message);

            }



        }
    }
}
