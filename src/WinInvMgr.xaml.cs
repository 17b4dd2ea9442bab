/*
 * Imports invoices from an Excel file chosen by the user, saves the new ones, and lists them in a
 * grid. The import handler reads and parses the file with InvImport, saves through ofSaveInvs,
 * then refreshes the grid with ofQuery. The invs field holds whatever list the grid currently
 * shows. That list comes either from today's query or from the query dialog. Double-clicking a row
 * opens the invoice with its lines.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DorriVan.BL;
using System.Windows.Forms;
using DorriVan.CL;
using System.Data.OleDb;


namespace DorriVan
{
    /// <summary>
    /// Interaction logic for WinInvMgr.xaml
    /// </summary>
    public partial class WinInvMgr : Window
    {
        /// <summary>
        /// The list bound to dataGrid1, replaced wholesale by ofQuery or by the query dialog's
        /// result.
        /// </summary>
        List<DOInvoice> invs;
       public WinInvMgr()
        {
            InitializeComponent();
        }

        private void btImport_Click(object sender, RoutedEventArgs e)
        {
            List<DOInvoice> lists = null;
            try
            {                
                // The button stays disabled while the import runs, which prevents re-entry. It is
                // re-enabled on cancel and again after the save step, whether or not either step
                // failed.
                this.btImport.IsEnabled = false;
                string fn = null;
                
                OpenFileDialog ofdlg = new OpenFileDialog();
                ofdlg.Title = "选择文件";
                ofdlg.Filter = "Excel Files(*.xls,*.xlsx)|*.xls;*.xlsx";
                if (ofdlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    fn = ofdlg.FileName;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("请选择文件！");
                    this.btImport.IsEnabled = true;
                    return;
                }
                InvImport invimport = new InvImport();
                List<string[]> lines = invimport.readFile(fn);
                lists = invimport.parse(lines);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("处理出错：" + ex.Message);
            }
            // Saving runs in its own try block. If reading or parsing threw, lists is still null
            // and ofSaveInvs returns at once.
            try
            {
                this.ofSaveInvs(lists);

                System.Windows.MessageBox.Show(this, "操作完成！");
                lists = null;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("处理出错：" + ex.Message);
            }
            this.btImport.IsEnabled = true;
            // The grid is refreshed with today's invoices even when the save failed, so rows
            // inserted before a failure still show.
            try
            {
                this.ofQuery();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("查询出错：" + ex.Message);
            }
        }

        

        private void ofQuery()
        {
            CSQLWhere wsql = new CSQLWhere();
            
            DateTime dt = DateTime.Now;
            // For example, at 14:30 on a given day, dt1 is that day at 00:00:00 and dt2 is the
            // same day at 23:59:59.
            DateTime dt1 = new DateTime(dt.Year, dt.Month, dt.Day);
            DateTime dt2 = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);
            wsql.addItem("dateSt", "CreateDate>=?", OleDbType.DBTimeStamp, dt1);
            wsql.addItem("dateEnd", "CreateDate<=?", OleDbType.DBTimeStamp, dt2);
                       
            MInvoice invmg = new MInvoice();
            this.invs = invmg.FindInvs(wsql);
            // Clearing ItemsSource before assigning the new list makes the grid drop its old rows
            // and rebuild from the new list.
            this.dataGrid1.ItemsSource = null;
            this.dataGrid1.ItemsSource = this.invs;  
        }

        /// <summary>
        /// Inserts only invoices that have at least one item and whose code, number and type match
        /// no stored invoice. Existing matches are left unchanged. The first failed insert throws,
        /// so invoices saved before it remain and later ones are not tried.
        /// </summary>
        private void ofSaveInvs(List<DOInvoice> lists)
        {
            if (lists == null) return;
            MInvoice invm = new MInvoice();
            DOInvoice invx = null;
            foreach (DOInvoice inv in lists)
            {
                if (inv.Items.Count > 0)
                {
                    invx = invm.FindInvByKey(inv.InvCode,inv.InvNr,inv.InvType);
                    if (invx == null)
                    {
                        if (!invm.InsertInv(inv, inv.Items))
                        {
                            throw new Exception("保存失败，自：" + inv.InvNr);
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Shows the first selected invoice with its lines, loaded from the store first.
        /// </summary>
        private void dataGrid1_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (dataGrid1.SelectedItems.Count > 0)
            {
                // Only the first selected row is opened. Its Items are reloaded by Id, overwriting
                // the list held on the grid's object.
                DOInvoice inv = (DOInvoice)(dataGrid1.SelectedItems[0]);
                inv.Items = new MInvoice().FindItem(inv.Id);
                DlgInvItems d = new DlgInvItems();
                d.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                d.ModiInv = inv;
                d.ShowDialog();
            }
        }

        private void btQuery_Click(object sender, RoutedEventArgs e)
        {
            DlgInvQuery dlg = new DlgInvQuery();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            bool? b = dlg.ShowDialog();            
            // ShowDialog returns a nullable bool, and only an explicit true replaces the grid
            // contents.
            if (b == true)
            {
                this.invs = dlg.Invs;
                this.dataGrid1.ItemsSource = this.invs;
                
            }
        }
    }
}
