/*
 * Only stores values for one printed element. No setter checks its input, so negative, zero or
 * out-of-range positions, sizes and font sizes are kept exactly as given, and the defaults below
 * apply to any property never set.
 */
namespace DorriVan.BL
{
    /// <summary>
    /// One element placed on the printed form: a text (or a line) at X, Y in form coordinates.
    /// Everything but the position, width, data and alignment has a plain default.
    /// </summary>
    public class PrintItem
    {
        /// <summary>
        /// Nothing here ties Align to X: whether LEFT or RIGHT means the text starts or ends at X
        /// is left to the code that draws the item.
        /// </summary>
        public enum Alignment { LEFT, RIGHT }
        /// <summary>
        /// 400 is the standard numeric weight for regular text, and it is the only weight defined
        /// here.
        /// </summary>
        public enum FontWeight { NORMAL = 400 }
        public enum PrintType { TEXT, LINE, SYMBOL }

        /// <summary>
        /// Name and Data start as empty strings, not null, so an item that is never filled in
        /// prints nothing rather than failing on null.
        /// </summary>
        private string name = "";
        private string data = "";
        private string fontName = "宋体";   //字体
        private int x;
        private int y;
        /// <summary>
        /// Width has no default and stays 0, unlike Height, which starts at 50.
        /// </summary>
        private int width;
        private int height = 50;
        /// <summary>
        /// The size is in points of the font, while X, Y, Width and Height are in form coordinates,
        /// so changing FontSize does not resize the item's box.
        /// </summary>
        private int fontSize = 10;          //字号
        private Alignment align = Alignment.LEFT;
        private FontWeight weight = FontWeight.NORMAL;
        private PrintType type = PrintType.TEXT;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string Data
        {
            get { return data; }
            set { data = value; }
        }
        public string FontName
        {
            get { return fontName; }
            set { fontName = value; }
        }
        public int X
        {
            get { return x; }
            set { x = value; }
        }
        public int Y
        {
            get { return y; }
            set { y = value; }
        }
        public int Width
        {
            get { return width; }
            set { width = value; }
        }
        public int Height
        {
            get { return height; }
            set { height = value; }
        }
        public int FontSize
        {
            get { return fontSize; }
            set { fontSize = value; }
        }
        public Alignment Align
        {
            get { return align; }
            set { align = value; }
        }
        public FontWeight Weight
        {
            get { return weight; }
            set { weight = value; }
        }
        public PrintType Type
        {
            get { return type; }
            set { type = value; }
        }
    }
}
