/*
 * Holds one invoice's header data (identifiers, customer details, dates, cancel and refund flags,
 * a memo and several further text fields) together with its list of line items. Every member is a
 * plain get/set pair except the two totals, which are recomputed from the items on each read
 * whenever a list is attached. Nothing is validated, so callers may fill and read the object in
 * any order.
 */
using System;
using System.Collections.Generic;

namespace DorriVan.BL
{
    public class DOInvoice
    {
        /// <summary>
        /// Backing store for TotalValue, public so it can be written directly; its value only
        /// survives a read of TotalValue while Items is null, since an attached list overwrites it.
        /// </summary>
        public double totalValue;
        /// <summary>
        /// Follows the same rule as totalValue, but for TotalTax and the items' Tax amounts.
        /// </summary>
        public double totalTax;

        private int id;
        private string invCode;
        private int invNr;
        private int invType;

        private string custName;
        private string custTaxCode;
        private string custBankNr;
        private string custAddrTel;
        /// <summary>
        /// Stays at DateTime.MinValue if never assigned, as does createDate.
        /// </summary>
        private DateTime invDate;

        private string docNr;
        private bool isCancel;
        private bool isRefund;

        private DateTime createDate;
        private string memo;

        private string kpr;
        private string fhr;
        private string skr;

        private string xfmc;
        private string xfsh;
        private string xfyhzh;
        private string xfdzdh;
        /// <summary>
        /// Null until Items is set; a null list, rather than an empty one, is what makes the totals
        /// fall back to their stored fields.
        /// </summary>
        private List<DOInvoiceItem> invItems;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }
        public string InvCode
        {
            get { return invCode; }
            set { invCode = value; }
        }
        public int InvNr
        {
            get { return invNr; }
            set { invNr = value; }
        }
        public int InvType
        {
            get { return invType; }
            set { invType = value; }
        }
        public string CustName
        {
            get { return custName; }
            set { custName = value; }
        }
        public string CustTaxCode
        {
            get { return custTaxCode; }
            set { custTaxCode = value; }
        }
        public string CustBankNr
        {
            get { return custBankNr; }
            set { custBankNr = value; }
        }
        public string CustAddrTel
        {
            get { return custAddrTel; }
            set { custAddrTel = value; }
        }
        public DateTime InvDate
        {
            get { return invDate; }
            set { invDate = value; }
        }

        public string DocNr
        {
            get { return docNr; }
            set { docNr = value; }
        }
        public bool IsCancel
        {
            get { return isCancel; }
            set { isCancel = value; }
        }
        public bool IsRefund
        {
            get { return isRefund; }
            set { isRefund = value; }
        }
        public DateTime CreateDate
        {
            get { return createDate; }
            set { createDate = value; }
        }
        public string Memo
        {
            get { return memo; }
            set { memo = value; }
        }
        public string Kpr
        {
            get { return kpr; }
            set { kpr = value; }
        }
        public string Fhr
        {
            get { return fhr; }
            set { fhr = value; }
        }
        public string Skr
        {
            get { return skr; }
            set { skr = value; }
        }
        public string Xfmc
        {
            get { return xfmc; }
            set { xfmc = value; }
        }
        public string Xfsh
        {
            get { return xfsh; }
            set { xfsh = value; }
        }
        public string Xfyhzh
        {
            get { return xfyhzh; }
            set { xfyhzh = value; }
        }
        public string Xfdzdh
        {
            get { return xfdzdh; }
            set { xfdzdh = value; }
        }
        public List<DOInvoiceItem> Items
        {
            get { return invItems; }
            // Keeps the caller's list reference, so items added to that list later change both
            // totals on their next read.
            set { invItems = value; }
        }
        public double TotalValue
        {
            get
            {
                // With a list attached the sum is rebuilt from zero, discarding any earlier set
                // value; e.g. items with Money 10.5 and 4.5 give 15.0, and an empty list gives
                // 0.0.
                if (null != Items)
                {
                    totalValue = 0.0;
                    foreach (var item in Items)
                    {
                        totalValue += item.Money;
                    }
                }
                // With no list this returns whatever was last stored through the setter or the
                // public field, 0.0 by default.
                return totalValue;
            }
            set { totalValue = value; }
        }
        public double TotalTax
        {
            get
            {
                // Works like TotalValue but sums each item's Tax; with no list it returns the
                // stored totalTax.
                if (null != Items)
                {
                    totalTax = 0.0;
                    foreach (var item in Items)
                    {
                        totalTax += item.Tax;
                    }
                }
                return totalTax;
            }
            set { totalTax = value; }
        }
    }
}
