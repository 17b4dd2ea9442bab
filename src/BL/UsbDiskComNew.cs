using System;
using System.Runtime.InteropServices;

namespace DorriVan.BL
{
    /// <summary>
    /// This is a thin wrapper over native exports in uDiskDLL.dll. Every call passes straight
    /// through, and results go back to the caller unchecked, but for a failed drive-letter lookup,
    /// which gives a zero letter.
    /// </summary>
    class UsbDiskComNew
    {
        /// <summary>
        /// This one-byte buffer is reused across calls. GetCDROMLetter returns this same array, so
        /// a later call overwrites a result a caller kept.
        /// </summary>
        byte[] cLetter = new byte[1];

        [DllImport("uDiskDLL.dll")]
        private static extern bool ReOpenHandleDLL(bool oc);//这个是关闭U盘的接口函数
        [DllImport("uDiskDLL.dll")]
        private static extern bool GetCDROMLetterDLL(ref byte cLetter);//这个是获取加密设备盘符的接口函数
        [DllImport("uDiskDLL.dll")]
        private static extern bool CheckPasswordDLL(string zPassword, char letter);
        //所有更新写保护区，初始化用户区密码等操作都需要调用此函数先解锁在执行相关操作
        [DllImport("uDiskDLL.dll")]
        private static extern int DoSinglePartitionFormatDLL(char cLetter, byte nWhichOne);//格式化用户区函数
        [DllImport("uDiskDLL.dll")]
        private static extern int ResvAreaWriteDLL(char cLetter, UInt32 nBeginLBA, UInt32 nLength, string Buf);//写数据到写保护区

        /// <summary>
        /// 关闭U盘
        /// </summary>
        /// <param name="oc"></param>
        /// <returns></returns>
        public bool openOrCloseUSB(bool oc)
        {
            return ReOpenHandleDLL(oc);
        }

        /// <summary>
        /// 获取加密设备盘符
        /// </summary>
        /// <returns></returns>
        public byte[] GetCDROMLetter()
        {
            // On failure the letter is zero, not whatever the buffer held before, so that callers
            // see that no encrypted device was found.
            if (!GetCDROMLetterDLL(ref cLetter[0]))
                cLetter[0] = 0;
            return cLetter;
        }

        /// <summary>
        /// 检测密码
        /// </summary>
        /// <param name="zPassword"></param>
        /// <param name="letter"></param>
        /// <returns></returns>
        public bool CheckPassword(string zPassword, char letter)
        {
            return CheckPasswordDLL(zPassword, letter);
        }

        /// <summary>
        /// 格式化
        /// </summary>
        /// <param name="cLetter"></param>
        /// <param name="nWhichOne"></param>
        /// <returns></returns>
        public int DoSinglePartitionFormat(char cLetter, byte nWhichOne)
        {
            return DoSinglePartitionFormatDLL(cLetter, nWhichOne);
        }

        public int ResvAreaWrite(char cLetter, UInt32 nBeginLBA, UInt32 nLength, string Buf)
        {
            return ResvAreaWriteDLL(cLetter, nBeginLBA, nLength, Buf);
        }
    }
}
