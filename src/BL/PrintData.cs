/*
 * Holds the settings of one print job (printer name, page width and height, left and top offsets)
 * together with the PrintItem elements to print. The constructor sets all five settings, each of
 * which stays writable through its property afterwards. Items starts as an empty list.
 */
using System.Collections.Generic;

namespace DorriVan.BL
{
    public class PrintData
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="PageHeight">纸张高度</param>
        /// <param name="PageWidth">纸张宽度</param>
        /// <param name="printerName">打印机名称</param>
        /// <param name="leftOffset">左边距</param>
        /// <param name="topOffset">上边距</param>
        public PrintData(int PageHeight, int PageWidth, string printerName, int leftOffset, int topOffset)
        {
            // The constructor takes height before width, the reverse of the property order below,
            // so swapping those two arguments swaps the page dimensions.
            this.printerName = printerName;
            this.pageHeight = PageHeight;
            this.pageWidth = PageWidth;
            this.leftOffset = leftOffset;
            this.topOffset = topOffset;
        }

        private string printerName;

        public string PrinterName
        {
            get { return printerName; }
            set { printerName = value; }
        }

        private int pageWidth;
        /// <summary>
        /// 纸张宽度
        /// </summary>
        public int PageWidth
        {
            get { return pageWidth; }
            set { pageWidth = value; }
        }

        private int pageHeight;
        /// <summary>
        /// 纸张高度
        /// </summary>
        public int PageHeight
        {
            get { return pageHeight; }
            set { pageHeight = value; }
        }

        private int leftOffset;
        /// <summary>
        /// 左边距
        /// </summary>
        public int LeftOffset
        {
            get { return leftOffset; }
            set { leftOffset = value; }
        }

        private int topOffset;
        /// <summary>
        /// 上边距
        /// </summary>
        public int TopOffset
        {
            get { return topOffset; }
            set { topOffset = value; }
        }

        /// <summary>
        /// The list is created with the object and has no setter, so callers add and remove
        /// elements through the returned list rather than replacing it.
        /// </summary>
        private List<PrintItem> items = new List<PrintItem>();
        /// <summary>
        /// 打印元素集合
        /// </summary>
        public List<PrintItem> Items
        {
            get { return items; }
        }
    }
}
