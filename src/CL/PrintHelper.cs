/*
 * Prints a page of text and line items through one shared print control and turns a failed print
 * status into an exception. The single instance clears the control, adds each item shifted by the
 * page offsets, prints to the named printer or the default one, and on a nonzero status looks up a
 * description in the error table.
 */
using DorriVan.BL;
using System;

namespace DorriVan.CL
{
    public class PrintHelper
    {
        private const int SUCCESS = 0;
        private static readonly PrintHelper instance = new PrintHelper();
        /// <summary>
        /// Each row pairs a status code, stored as a string and parsed during lookup, with its
        /// description.
        /// </summary>
        private static object[,] ERRORS = new object[3,2]{
                {"1","未知错误"},
                {"1103","系统没有默认打印机"},
                {"1104","打开打印机失败"}
        };
        private sajtprintctrlLib.PrintCtrl printCtrl = new sajtprintctrlLib.PrintCtrl();
        private PrintHelper() { }
        /// <summary>
        /// 获取本类的实例，单例
        /// </summary>
        public static PrintHelper Instance
        {
            get { return instance; }
        }
        /// <summary>
        /// 执行打印
        /// </summary>
        /// <param name="data"></param>
        public void print(PrintData data)
        {
            int status = 0;
            // The control belongs to the single instance and is reused by every call, so clearing
            // it first keeps one job's items out of the next.
            printCtrl.RemoveAll();//清空上一次打印数据

            foreach (PrintItem item in data.Items)
            {
                addItem(item, data.LeftOffset, data.TopOffset);//添加打印项
            }

            if (data.PrinterName == null || data.PrinterName.Trim().Length == 0)
            {
                status = printCtrl.Print(data.PageWidth, data.PageHeight, 0,"");//执行默认打印机打印
            }
            else
            {
                status = printCtrl.Print(data.PageWidth, data.PageHeight, 0, data.PrinterName);//指定打印机打印
            }
            if (status != SUCCESS)
            {
                throw new Exception("打印失败:" + formatErrorMessage(status));
            }
        }
        /// <summary>
        /// 添加打印项
        /// </summary>
        /// <param name="item"></param>
        private void addItem(PrintItem item,int leftOffset,int topOffset)
        {
            if (item.Type == PrintItem.PrintType.TEXT)
            {
                printCtrl.AddItem2(item.Name, item.Data, item.X + leftOffset, item.Y + topOffset, item.FontSize, item.Width, item.Height, (int)item.Align,(int)item.Weight, item.FontName);
            }
            else if (item.Type == PrintItem.PrintType.LINE)
            {
                // The end point subtracts Height from Y. With X=10, Y=50, Width=100, Height=0 and
                // offsets 5 and 5, the line runs from (15,55) to (115,55), while Height=20 would
                // end it at (115,35).
                printCtrl.AddLine(item.Name, item.X+leftOffset, item.Y+topOffset, item.X + item.Width+leftOffset, item.Y - item.Height+topOffset);
            }
            else if (item.Type == PrintItem.PrintType.SYMBOL)
            {
                //symbol print not supported currently
            }
        }
        /// <summary>
        /// 根据打印返回的错误码，格式化对应的中文描述
        /// </summary>
        /// <param name="status">错误码</param>
        /// <returns></returns>
        private string formatErrorMessage(int status)
        {
            string err = "";
            // Rows are scanned in order and the scan stops at the first match. Status 1104 matches
            // the third row, while status 7 matches none and yields an empty description.
            for(int i = 0;i<ERRORS.GetLength(0);i++){
                int code = int.Parse((string)ERRORS[i, 0]);
                string desc = (string)ERRORS[i, 1];
                if (status == code)
                {
                    err += desc;
                    break;
                }
            }
            return err;
        }
    }
}
