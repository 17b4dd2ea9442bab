/*
 * Modal search dialog. On Query it turns the filled-in fields into a CSQLWhere filter, runs
 * MDocument.FindDocs and closes with DialogResult true. The caller then reads Docs, IsChecked,
 * DateSt and DateEnd. Any exception during the query is shown and the dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DorriVan.BL;
using DorriVan.CL;
using System.Data.OleDb;

namespace DorriVan
{
    /// <summary>
    /// Interaction logic for DlgDocQuery.xaml
    /// </summary>
    public partial class DlgDocQuery : Window
    {
        DateTime dateSt;
        DateTime dateEnd;
        bool isChecked = false;
        List<DODocument> docs;

        public List<DODocument> Docs
        {
            get { return docs; }
        }

        public bool IsChecked
        {
            get { return isChecked; }
        }

        public DateTime DateSt
        {
            get { return dateSt; }
        }

        public DateTime DateEnd
        {
            get { return dateEnd; }
        }

        public DlgDocQuery()
        {
            InitializeComponent();
            cbInvType.Items.Add("增值税专用发票");
            cbInvType.Items.Add("增值税普通发票");
            cbInvType.SelectedIndex = 0;
        }

        private void btQuery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ofQuery();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }
            // DialogResult is set only after ofQuery returns without throwing, so a caller that
            // sees true gets the Docs assigned by this query.
            this.DialogResult = true;
            ofClose();
        }

        private void ofQuery()
        {
            CSQLWhere where = new CSQLWhere();
            //查询客户名称
            if (txtCustName.Text.Trim().Length > 0)
            {
                where.addItem("CustomerName", "CustomerName like ?", OleDbType.WChar, "%" + txtCustName.Text.Trim() + "%");
            }
            //查询单据号
            if (txtDocNr.Text.Trim().Length > 0)
                where.addItem("DocumentNr", "DocumentNr like ?", OleDbType.WChar, "%" + txtDocNr.Text.Trim() + "%");

            // The first choice filters on InvoiceType 0 and the second on InvoiceType 2; any other
            // index adds no type filter.
            if (cbInvType.SelectedIndex == 0)
                where.addItem("InvoiceType", "InvoiceType=?", OleDbType.Integer, 0);
            if (cbInvType.SelectedIndex == 1)
                where.addItem("InvoiceType", "InvoiceType=?", OleDbType.Integer, 2);

            if (checkBox1.IsChecked == true)
            {
                isChecked = true;
                // SelectedDate.Value throws when a date picker is empty; btQuery_Click catches
                // that and shows the message.
                dateSt = dtStr.SelectedDate.Value;
                dateEnd = dtEnd.SelectedDate.Value;
                //yy-mm-dd hh:mm:ss
                dateSt = new DateTime(dateSt.Year, dateSt.Month, dateSt.Day);
                // The end is moved to 23:59:59 so the whole last day matches. Picking the same day
                // for both pickers gives 00:00:00 to 23:59:59 of that day.
                dateEnd = new DateTime(dateEnd.Year, dateEnd.Month, dateEnd.Day, 23, 59, 59);
                where.addItem("dateSt", "CreateDate>=?", OleDbType.DBTimeStamp, dateSt);
                where.addItem("dateEnd", "CreateDate<=?", OleDbType.DBTimeStamp, dateEnd);
            }
            MDocument mDoc = new MDocument();
            docs = mDoc.FindDocs(where);
        }
        private void ofClose()
        {
            this.Close();
        }
        private void btQueryCancle_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            ofClose();
        }
    }
}
