/*
 * Query window with two optional pairs of date pickers, document date and creation date, that
 * become whole-day ranges. At least one complete pair is required before docs is bound to the
 * grid. The export button acts only when docs holds items: it asks for an .xml path and deletes
 * any file already there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using DorriVan.CL;
using DorriVan.BL;


namespace DorriVan
{
    /// <summary>
    /// FrmDocQuery.xaml 的交互逻辑
    /// </summary>
    public partial class FrmDocQuery : Window
    {
        private List<DODocument> docs = null;

        public FrmDocQuery()
        {
            InitializeComponent();
        }

        private void btQuery_Click(object sender, RoutedEventArgs e)
        {
            docs = null;
            DateTime[] dts = null;
            DateTime[] cre = null;
            if (dtStrDoc.SelectedDate != null && dtEndDoc.SelectedDate != null)
            {
                // A picked start day D becomes D 00:00:00 and an end day D becomes D 23:59:59, so
                // a one-day range covers the whole day; a pair with either picker empty yields no
                // range.
                DateTime dts1 = Convert.ToDateTime(dtStrDoc.SelectedDate.Value.ToString("yyyy-MM-dd") + " 00:00:00");
                DateTime dts2 = Convert.ToDateTime(dtEndDoc.SelectedDate.Value.ToString("yyyy-MM-dd") + " 23:59:59");
                dts = new DateTime[] { dts1, dts2 };
            }
            if (dtStrCre.SelectedDate != null && dtEndCre.SelectedDate != null)
            {
                DateTime cre1 = Convert.ToDateTime(dtStrCre.SelectedDate.Value.ToString("yyyy-MM-dd") + " 00:00:00");
                DateTime cre2 = Convert.ToDateTime(dtEndCre.SelectedDate.Value.ToString("yyyy-MM-dd") + " 23:59:59");
                cre = new DateTime[] { cre1, cre2 };
            }
            if (dts == null && cre == null)
            {
                System.Windows.MessageBox.Show("请选择查询日期！");
                return;
            }
            else
            {
                this.dataGrid1.ItemsSource = docs;
            }
        }

        private void btExport_Click(object sender, RoutedEventArgs e)
        {
            if (docs == null || docs.Count == 0)
                return;
            string fileName = "";
            //XML文件输出路径
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog(); // open a dialog with it       
            dialog.DefaultExt = "xml";
            dialog.Filter = "XML文件(*.xml)|*.xml";
            // ShowDialog returns a nullable bool; cancelling gives false and the handler returns
            // without touching any file.
            if ((bool)dialog.ShowDialog())
            {
                fileName = dialog.FileName;
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            else
            {
                return;
            }
        }
    }
}
