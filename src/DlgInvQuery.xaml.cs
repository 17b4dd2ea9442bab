/*
 * Dialog that turns its filled-in fields into parameterised conditions, runs the invoice search
 * through MInvoice.FindInvs and exposes the result as Invs. DialogResult becomes true only when
 * the search completed. Any error during building or searching is shown and leaves the dialog
 * open.
 */
using DorriVan.BL;
using DorriVan.CL;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DorriVan
{
    /// <summary>
    /// DlgInvQuery.xaml 的交互逻辑
    /// </summary>
    public partial class DlgInvQuery : Window
    {
        private DateTime dateSt;
        private DateTime dateEnd;
        private List<DOInvoice> invs;
        public List<DOInvoice> Invs
        {
            get { return invs; }
        }

        public DlgInvQuery()
        {
            InitializeComponent();
            cbInvType.Items.Add("增值税专用发票");
            cbInvType.Items.Add("增值税普通发票");
            cbInvType.Items.Add("全部");
            // Index 2 (全部) adds no type condition in ofQuery.
            cbInvType.SelectedIndex = 2;

        }

        private void btQuery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ofQuery();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            this.DialogResult = true;
            this.ofClose();
        }

        private void ofQuery()
        {
            CSQLWhere sqlWhere = new CSQLWhere();
            if (txtCustName.Text.Trim().Length > 0)
            {
                // Wrapping the text in % on both sides matches it anywhere in the field.
                sqlWhere.addItem("CustName", "CustName like ?", OleDbType.WChar, "%" + txtCustName.Text.Trim() + "%");
            }
            if (txtDocNr.Text.Trim().Length > 0)
                sqlWhere.addItem("DocNr", "DocNr like ?", OleDbType.WChar, "%" + txtDocNr.Text.Trim() + "%");
            // Index 0 filters on type 0 and index 1 on type 2, the codes InvImportXml assigns to
            // special and ordinary invoices.
            if (cbInvType.SelectedIndex == 0)
                sqlWhere.addItem("InvType", "InvType=?", OleDbType.Integer, 0);
            if (cbInvType.SelectedIndex == 1)
                sqlWhere.addItem("InvType", "InvType=?", OleDbType.Integer, 2);
            // Both dates are required. The start is cut to midnight and the end pushed to
            // 23:59:59, so invoices from any time on the end day are included.
            if (dtStr.SelectedDate != null && dtEnd.SelectedDate != null)
            {
                dateSt = (DateTime)dtStr.SelectedDate;
                dateEnd = (DateTime)dtEnd.SelectedDate;
                dateSt = new DateTime(dateSt.Year, dateSt.Month, dateSt.Day);
                dateEnd = new DateTime(dateEnd.Year, dateEnd.Month, dateEnd.Day, 23, 59, 59);
                sqlWhere.addItem("dateSt", "InvDate>=?", OleDbType.DBTimeStamp, dateSt);
                sqlWhere.addItem("dateEnd", "InvDate<=?", OleDbType.DBTimeStamp, dateEnd);
            }
            if (txtStrInvNr.Text.Trim().Length > 0 && txtEndInvNr.Text.Trim().Length > 0)
            {
                // Non-numeric text makes Convert.ToInt32 throw FormatException, which
                // btQuery_Click shows as a message.
                sqlWhere.addItem("invSt", "InvNr>=?", OleDbType.Integer, Convert.ToInt32(txtStrInvNr.Text.Trim()));
                sqlWhere.addItem("invEnd", "InvNr<=?", OleDbType.Integer, Convert.ToInt32(txtEndInvNr.Text.Trim()));
            }

            MInvoice m = new MInvoice();
            invs = m.FindInvs(sqlWhere);
        }

        private void ofClose()
        {
            this.Close();
        }

        private void btQueryCancle_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes with false, and Invs keeps whatever an earlier search left, or null.
            this.DialogResult = false;
            this.ofClose();
        }
    }
}
