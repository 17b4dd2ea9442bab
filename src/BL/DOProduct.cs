/*
 * Holds one product's master data and converts its stored unit price between tax-inclusive and
 * tax-exclusive forms. IncludeTax records which form Price is stored in, and TaxRate supplies the
 * conversion factor 1 + TaxRate for the arithmetic delegated to NumberUtil.
 */
namespace DorriVan.BL
{
    /**
     * 「商品」データオブジェクト。
     */
    public class DOProduct
    {
        /**
         * 商品ID
         */
        private int productId;
        public int ProductId
        {
            get { return productId; }
            set { productId = value; }
        }

        /**
         * 単位
         */
        private string unit;
        public string Unit
        {
            get { return unit; }
            set { unit = value; }
        }

        /**
         * 商品番号
         */
        private string productNr;
        public string ProductNr
        {
            get { return productNr; }
            set { productNr = value; }
        }

        /**
         * 商品名
         */
        private string productName;
        public string ProductName
        {
            get { return productName; }
            set { productName = value; }
        }

        /**
         * 単価
         */
        private double price;
        public double Price
        {
            get { return price; }
            set { price = value; }
        }

        /**
         * 税率
         */
        private double taxRate;
        public double TaxRate
        {
            get { return taxRate; }
            set { taxRate = value; }
        }

        /**
         * 仕様
         */
        private string spec;
        public string Spec
        {
            get { return spec; }
            set { spec = value; }
        }

        /**
         * 帳票用表示商品名
         */
        private string issueProductName;
        public string IssueProductName
        {
            get { return issueProductName; }
            set { issueProductName = value; }
        }

        /**
         * 消費税科目
         */
        private string taxItem;
        public string TaxItem
        {
            get { return taxItem; }
            set { taxItem = value; }
        }

        /**
         * 単価は消費税を含む。
         */
        private bool includeTax;
        /// <summary>
        /// Decides how getIncPrice and getExPrice read Price; when it is toggled, Price itself is
        /// not rescaled.
        /// </summary>
        public bool IncludeTax
        {
            get { return includeTax; }
            set { includeTax = value; }
        }

        /// <returns>
        /// 単価(消費税込み)
        /// </returns>
        public double getIncPrice()
        {
            // When Price already includes tax it is returned unchanged, so no factor is applied
            // twice.
            if (IncludeTax)
            {
                return Price;
            }
            else
            {
                // TaxRate is treated as a fraction, so with Price 1000 and TaxRate 0.1 this passes
                // 1000 and 1.1 to NumberUtil.mul.
                return NumberUtil.mul(Price, 1 + TaxRate);
            }
        }

        /// <returns>
        /// 単価(消費税抜き)
        /// </returns>
        public double getExPrice()
        {
            // Mirror of getIncPrice: the stored Price is returned unchanged when it is already
            // tax-exclusive.
            if (IncludeTax)
            {
                // Strips tax by the same factor, so with Price 1100 and TaxRate 0.1 this passes
                // 1100 and 1.1 to NumberUtil.div.
                return NumberUtil.div(Price, 1 + TaxRate);
            }
            else
            {
                return Price;
            }
        }
    }
}
