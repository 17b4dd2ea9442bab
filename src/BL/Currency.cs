/*
 * Maps one character to its Chinese capital-numeral text, with '-' mapped to the character for
 * negative, one character per call.
 */
using DorriVan;
namespace DorriVan.BL
{
    class Currency
    {
        public static string GetChinese(char c)
        {
          
            // Any character other than '0' to '9' and '-' matches no case, so this empty string is
            // returned; GetChinese('.') gives "".
            string a = "";
            switch (c)
            {
                case '0':
                    a = "零";
                    break;
                case '1':
                    a = "壹";
                    break;
                case '2':
                    a = "贰";
                    break;
                case '3':
                    a = "叁";
                    break;
                case '4':
                    a = "肆";
                    break;
                case '5':
                    a = "伍";
                    break;
                case '6':
                    a = "陆";
                    break;
                case '7':
                    a = "柒";
                    break;
                case '8':
                    a = "捌";
                    break;
                case '9':
                    a = "玖";
                    break;
                case '-':
                    a = "负";
                    break;
            }
            return a;
        }
    }
}
