/*
 * Works with colon-separated registration text whose first four fields are identifier, tax number,
 * machine number and expiry date, and builds the registration file name and copies a file into
 * place. validate and getExpiryDate parse the same fields; text with fewer than four fields throws
 * IndexOutOfRangeException.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace DorriVan.CL
{
    public class SecurityUtil
    {
        /// <summary>
        /// True only when the three identifying fields equal the arguments exactly and the expiry
        /// is strictly later than today, so an expiry equal to today returns false; the date field
        /// is parsed with the current culture.
        /// </summary>
        public bool validate(String cipher,
                    String identifier,
                    String taxNr,
                    int machineNr,
                    DateTime today)
        {
            String[] ciphers = cipher.Split(':');
            String id = ciphers[0];
            String ct = ciphers[1];
            int mn = Convert.ToInt32(ciphers[2]);
            DateTime expire = Convert.ToDateTime(ciphers[3]);
            if (id.Equals(identifier)
                && ct.Equals(taxNr)
                && mn == machineNr
                && (expire > today))
                return true;
            else
                return false;
        }
        public DateTime getExpiryDate(String cipher,
                        String taxNr,
                        int machineNr,
                        String identifier)
        {
            String cs = cipher;
            String[] ciphers = cs.Split(':');
            DateTime expire = Convert.ToDateTime(ciphers[3]);
            return expire;
        }
        public String getIdentityFileName(String taxNr, int machineNr, String identifier)
        {
            
            // For example, identifier "10000123", tax number "X" and machine 5 give
            // "CYRITRO_10000123_X_005.DAT".
            string lisc = "CYRITRO_" + identifier + "_" + taxNr + "_" + machineNr.ToString("#000") + ".DAT";
            return lisc;
        }
        /// <summary>
        /// destDirectory is joined to the file name without adding a separator, so it must end with
        /// one; an existing file of that name is overwritten.
        /// </summary>
        public void installAuthenticFile(String destDirectory,
                String authenticFile)
        {
            if (!Directory.Exists(destDirectory)
                || !File.Exists(authenticFile))
                throw new FileNotFoundException();
            FileInfo src = new FileInfo(authenticFile);
            String destFile = destDirectory + src.Name;
            src.CopyTo(destFile,true);
        }

    }
}
