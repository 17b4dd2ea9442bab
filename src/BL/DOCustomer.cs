/*
 * Holds one customer record as plain read-write properties, and compares two customers by customer
 * number and tax number alone.
 */
namespace DorriVan.BL
{
    public class DOCustomer
    {
        private int iCustomerId;
        private string sCustomerNr;
        private string sCustomerName;
        private string sIssueName;
        private string sCustomerTaxNr;
        private string sCustomerAddressTel;
        private string sCustomerBankNr;

        private string sEmail;

        private string sMemo;

        public int CustomerId
        {
            get { return iCustomerId; }
            set { iCustomerId = value; }
        }
        public string CustomerNr
        {
            get { return sCustomerNr; }
            set { sCustomerNr = value; }
        }
        public string CustomerName
        {
            get { return sCustomerName; }
            set { sCustomerName = value; }
        }

        public string IssueName
        {
            get { return sIssueName; }
            set { sIssueName = value; }
        }

        public string CustomerTaxNr
        {
            get { return sCustomerTaxNr; }
            set { sCustomerTaxNr = value; }
        }
        public string CustomerAddressTel
        {
            get { return sCustomerAddressTel; }
            set { sCustomerAddressTel = value; }
        }
        public string CustomerBankNr
        {
            get { return sCustomerBankNr; }
            set { sCustomerBankNr = value; }
        }

        public string CustEmail
        {
            get { return sEmail; }
            set { sEmail = value; }
        }
        public string CustMemo
        {
            get { return sMemo; }
            set { sMemo = value; }
        }

        /// <summary>
        /// Two customers match when both CustomerNr and CustomerTaxNr are equal as strings,
        /// ignoring name, address and every other field. A null argument gives false, and the
        /// string == comparison treats two null numbers as equal.
        /// </summary>
        public bool EqualsNew(object obj)
        {
            if (obj == null)
                return false;
            else
            {
                // The cast throws InvalidCastException when obj is any other type, so callers must
                // pass a DOCustomer or null.
                DOCustomer cust = (DOCustomer)obj;
                if (cust.sCustomerNr == this.sCustomerNr && cust.sCustomerTaxNr == this.sCustomerTaxNr)
                    return true;
                else
                    return false;
            }
        }
    }
}
