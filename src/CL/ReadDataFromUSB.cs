/*
 * Reads data from a reserved area of a USB drive through a native DLL. CheckPsw finds the private
 * drive letter, makes sure the drive has a password, checks the given one, and stores the letter
 * in a field. GetData and GetData1 then read 512-byte blocks from that drive using the stored
 * letter, so CheckPsw must succeed before either is called.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
namespace DorriVan.CL
{
    class ReadDataFromUSB
    {
        private byte[] cLetter = new byte[1];
        private char letter;
        [DllImport("uDiskDLL.dll")]
        static extern bool GetCDROMLetterDLL(ref Byte cLetter);//取得私密盘盘符

        [DllImport("uDiskDLL.dll")]
        static extern bool CheckPasswordDLL(String zPassword, Char letter);//检查密码是否正确

        [DllImport("uDiskDLL.dll")]
        static extern bool CheckPasswdExistDLL(char cLetter);

        [DllImport("uDiskDLL.dll")]
        static extern bool ChangePasswordDLL(String old, String NewPassword, String hint, char cLetter);

        [DllImport("uDiskDLL.dll")]
        static extern bool ResvAreaReadDLL(char cLetter, uint nBeginLBA, uint nLength, byte[] sb2);

        [DllImport("uDiskDLL.dll")]
        static extern bool WriteToCDROMDLL(string FilePathName, bool BlockingMode, char cLetter, string pWnd);
        //校验
        public String CheckPsw(String password)
        {
            // The DLL writes the drive letter into a single byte; a failed call or a zero byte
            // means no private drive was found.
            bool ret = GetCDROMLetterDLL(ref cLetter[0]);//获取光驱盘符
            if (!ret || cLetter[0] == '\0')
            {
                return "获取私密盘信息失败！";
            }
            else
            {
                letter = Convert.ToChar(Encoding.ASCII.GetString(cLetter, 0, 1));
                //读密码
                bool exist = CheckPasswdExistDLL(letter);
                if (!exist)
                {
                    // When the drive has no password yet, a default one is set with an empty old
                    // password and hint, so the check below compares against it.
                    ChangePasswordDLL(string.Empty, "<DEFAULT_PASSWORD>", string.Empty, letter);
                }
                // Success returns an empty string and failure returns a message, so callers test
                // for an empty result.
                if (CheckPasswordDLL(password, letter))
                {
                    return "";
                }
                else
                {
                    return "密码不正确！";
                }
            }
        }
        //改版之前的读取方式
        public string GetData1()
        {
            StringBuilder sb = new StringBuilder();
            // Blocks 2 to 511 are read until one contains '*'. The text before the '*' ends the
            // result, and blocks whose read fails are skipped.
            for (uint i = 2; i < 512; i++)
            {
                byte[] sb2 = new byte[512];
                // One 512-byte block a call, the size of sb2.
                bool ret = ResvAreaReadDLL(letter, i, 1, sb2);
                if (ret)
                {
                    // Each 512-byte block decodes as UTF-16 into 256 characters.
                    String s = new UnicodeEncoding().GetString(sb2, 0, sb2.Length);
                    if (s.Contains("*"))
                    {
                        sb.Append(s.Split('*')[0]);
                        break;
                    }
                    else
                    {
                        sb.Append(s);
                    }
                }
            }
            return sb.ToString();
        }
        //读取私有区数据
        public string GetData()
        {
            string ss = "";
            byte[] sb1=new byte[512];
            bool ret1 = ResvAreaReadDLL(letter, 1, 1, sb1);
            if (ret1)
            {
                string s1 = new UnicodeEncoding().GetString(sb1, 0, sb1.Length);
                // Block 1 holds the data length in bytes as decimal text before a '|'. Non-numeric
                // text makes Convert.ToInt32 throw.
                s1 = s1.Split('|')[0];
                int size = Convert.ToInt32(s1);
                // Whole blocks are counted from block 2 onward. A size of 1000 gives 1000/512+1 =
                // 2 blocks, and the first 1000 bytes decode to 500 characters.
                uint sr = Convert.ToUInt32(size / 512 + 1);
                byte[] sb2 = new byte[512 * (2 + sr)];
                bool ret = ResvAreaReadDLL(letter, 2, sr, sb2);

                if (ret)
                {
                    ss = new UnicodeEncoding().GetString(sb2, 0, size);

                }
            }
            return ss;
        }
    }
}
