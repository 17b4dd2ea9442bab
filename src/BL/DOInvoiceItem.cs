/*
 * Holds one invoice line as plain get/set properties over private fields, with no validation or
 * computation.
 */
namespace DorriVan.BL
{
    public class DOInvoiceItem
    {
        private int _id;        //明细的内部编号        
        private int _seq;       //明细的序号
        private string _item_name;
        private string _spec;
        private string _unit;
        /// <summary>
        /// Quantity is a double, so fractional amounts can be stored.
        /// </summary>
        private double _qty;
        private double _price;
        /// <summary>
        /// Money is stored as given; nothing here keeps it equal to Qty times Price.
        /// </summary>
        private double _money;
        private double _tax_rate;
        /// <summary>
        /// Tax is likewise set independently of TaxRate and Money, so callers must keep them
        /// consistent.
        /// </summary>
        private double _tax;

        public int Id { get => _id; set => _id = value; }
        public int Sequence { get => _seq; set => _seq = value; }
        public string ItemName { get => _item_name; set => _item_name = value; }
        public string Spec { get => _spec; set => _spec = value; }
        public string Unit { get => _unit; set => _unit = value; }
        public double Qty { get => _qty; set => _qty = value; }
        public double Price { get => _price; set => _price = value; }
        public double Money { get => _money; set => _money = value; }
        public double TaxRate { get => _tax_rate; set => _tax_rate = value; }
        public double Tax { get => _tax; set => _tax = value; }
    }
}
