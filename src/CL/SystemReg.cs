/*
 * Checks the program's registration by locating a registration file in the application base
 * directory, passing its text through RegistCipher.decrypt and handing the result to SecurityUtil.
 * validate and getExpiryDate follow the same steps and differ only in the final check; both store
 * the decrypted text in cipher_for_validate and wrap any failure in one outer exception whose
 * inner exception holds the cause.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace DorriVan.CL
{
    class SystemReg
    {
        private String cipher_for_validate;

        public bool validate(String custTaxNr, String telNr, int machineNr)
        {
            // For example, telNr "123" gives identifier "10000123", which also becomes part of the
            // file name looked for.
            String identifier = "10000" + telNr;
            FileInfo di = new FileInfo(AppDomain.CurrentDomain.BaseDirectory);
            RegistCipher cipher = new RegistCipher();

            try
            {
                DateTime today = System.DateTime.Now;

                String fileStr = "";
                // A machine number of 0 or more names one exact file; a negative number instead
                // takes the first file in the base directory whose name starts with CYRITRO_10000,
                // whatever its tax number or machine part, and keeps only its bare name.
                if (machineNr >= 0)
                {
                    // The FileInfo prints as the base directory path it was built from, so the
                    // file name is appended straight onto it.
                    fileStr = di + ss.getIdentityFileName(custTaxNr, machineNr, identifier);
                    if (!File.Exists(fileStr))
                        throw new Exception("系统未注册或注册失败！");
                }
                else
                {
                    DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                    try
                    {
                        FileInfo[] fis = d.GetFiles();
                        foreach (FileInfo fi in fis)
                        {
                            if (fi.Name.StartsWith("CYRITRO_10000"))
                            {
                                fileStr = fi.Name;
                                break;
                            }
                        }

                    }
                    catch (Exception ioe)
                    {
                        throw new Exception(ioe.Message);
                    }
                }
                // An empty fileStr here means the directory scan found no matching file.
                if (fileStr.Length == 0)
                    throw new Exception("系统未注册或注册失败！");

                cipher_for_validate = cipher.decrypt(fileStr);

                if (ss.validate(cipher_for_validate, identifier, custTaxNr, machineNr, today)
                    || new SecurityUtil().validate(cipher_for_validate, identifier, custTaxNr, machineNr, today))
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                throw new Exception("系统没有注册或注册无效。", e);
            }
        }
        /// <summary>
        /// Returns the fourth field of the decrypted text as a date; it either returns a value or
        /// throws, never null.
        /// </summary>
        public DateTime? getExpiryDate(String custTaxNr, String telNr, int machineNr)
        {
            DateTime? expire = null;

            String identifier = "10000" + telNr;
            FileInfo di = new FileInfo(AppDomain.CurrentDomain.BaseDirectory);
            RegistCipher cipher = new RegistCipher();
            try
            {
                String fileStr = "";
                if (machineNr >= 0)
                {
                    fileStr = di + ss.getIdentityFileName(custTaxNr, machineNr, identifier);
                    if (!File.Exists(fileStr))
                        throw new Exception("系统未注册或注册失败！");
                }
                else
                {
                    DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                    try
                    {
                        FileInfo[] fis = d.GetFiles();
                        foreach (FileInfo fi in fis)
                        {
                            if (fi.Name.StartsWith("CYRITRO_10000"))
                            {
                                fileStr = fi.Name;
                                break;
                            }
                        }

                    }
                    catch (Exception ioe)
                    {
                        throw new Exception(ioe.Message);
                    }
                }
                if (fileStr.Length == 0)
                    throw new Exception("系统未注册或注册失败！");
                cipher_for_validate = cipher.decrypt(fileStr);

                expire = ss.getExpiryDate(cipher_for_validate, custTaxNr, machineNr, identifier);

                return expire;
            }
            catch (Exception e)
            {
                throw new Exception("系统没有注册或注册无效。", e);
            }
        }
        /// <summary>
        /// Shared by both methods; field initializers run at construction, so its position after
        /// the methods does not matter.
        /// </summary>
        private SecurityUtil ss = new SecurityUtil();
    }
}
