// Stand-in for the COM printer control (sajtprintctrlLib) that PrintHelper drives. It keeps the
// items added, and Print writes the page to standard output instead of a printer and returns 0.
using System;
using System.Collections.Generic;

namespace sajtprintctrlLib
{
    public class PrintCtrl
    {
        private readonly List<string> items = new List<string>();

        public void RemoveAll()
        {
            items.Clear();
        }

        public void AddItem2(string name, string data, int x, int y, int fontSize, int width, int height,
            int align, int weight, string fontName)
        {
            items.Add(x + "," + y + " " + data);
        }

        public void AddLine(string name, int x1, int y1, int x2, int y2)
        {
            items.Add(x1 + "," + y1 + "-" + x2 + "," + y2);
        }

        public int Print(int width, int height, int orientation, string printerName)
        {
            Console.WriteLine("page " + width + "x" + height + " printer '" + printerName + "'");
            foreach (string item in items)
                Console.WriteLine(item);
            return 0;
        }
    }
}
