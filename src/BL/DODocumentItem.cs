namespace DorriVan.BL
{
    /// <summary>
    /// One line of a business document. Money is the line's amount in its own mode (tax included
    /// when IncludeTax is set) and Tax is its tax, so the amount in the other mode is derived from
    /// the two.
    /// </summary>
    public class DODocumentItem
    {
        private string documentNr;      //单据编号
        private int sequence;           //明细的序号
        private string productNr;       //商品编码
        private string productName;     //商品名称
        private string spec;            //规格型号
        private string unit;            //计量单位
        private string taxItem;         //商品税目
        private double quantity;        //数量
        private double price;           //单价
        private double money;           //金额
        private double tax;             //税额
        private double taxRate;         //税率
        private bool includeTax;        //是否含税
        private bool isDiscountLine;    //是否折扣行
        private double disValue;        //折扣金额
        private double disRate;         //折扣率
        private double disTax;          //折扣税额
        private double disCount;        //折扣行数

        public string DocumentNr
        {
            get { return documentNr; }
            set { documentNr = value; }
        }
        public int Sequence
        {
            get { return sequence; }
            set { sequence = value; }
        }
        public string ProductNr
        {
            get { return productNr; }
            set { productNr = value; }
        }
        public string ProductName
        {
            get { return productName; }
            set { productName = value; }
        }
        public string Spec
        {
            get { return spec; }
            set { spec = value; }
        }
        public string Unit
        {
            get { return unit; }
            set { unit = value; }
        }
        public string TaxItem
        {
            get { return taxItem; }
            set { taxItem = value; }
        }
        public double Quantity
        {
            get { return quantity; }
            set { quantity = value; }
        }
        public double Price
        {
            get { return price; }
            set { price = value; }
        }
        public double Money
        {
            get { return money; }
            set { money = value; }
        }
        public double Tax
        {
            get { return tax; }
            set { tax = value; }
        }
        public double TaxRate
        {
            get { return taxRate; }
            set { taxRate = value; }
        }
        public bool IncludeTax
        {
            get { return includeTax; }
            set { includeTax = value; }
        }
        public bool IsDiscountLine
        {
            get { return isDiscountLine; }
            set { isDiscountLine = value; }
        }
        public double DisValue
        {
            get { return disValue; }
            set { disValue = value; }
        }
        public double DisRate
        {
            get { return disRate; }
            set { disRate = value; }
        }
        public double DisTax
        {
            get { return disTax; }
            set { disTax = value; }
        }
        public double DisCount
        {
            get { return disCount; }
            set { disCount = value; }
        }

        /// <summary>
        /// 金额(含税): Money as it is when it includes tax, else Money plus Tax.
        /// </summary>
        public double getValueIncTax()
        {
            return IncludeTax ? Money : NumberUtil.add(Money, Tax);
        }

        /// <summary>
        /// 金额(不含税): Money less Tax when it includes tax, else Money as it is.
        /// </summary>
        public double getValueExTax()
        {
            return IncludeTax ? NumberUtil.sub(Money, Tax) : Money;
        }

        /// <summary>
        /// 单价(不含税), as DOProduct.getExPrice: an inclusive Price over 1 + TaxRate.
        /// </summary>
        public double getExPrice()
        {
            return IncludeTax ? NumberUtil.div(Price, 1 + TaxRate) : Price;
        }
    }
}
