/*
 * Reads the whole text file at the given path and returns what the idscomLib Core method mb71
 * makes of its contents.
 */
using System;
using idscomLib;

namespace DorriVan.CL
{
    public class RegistCipher
    {
        idscomLib.Core idscom = new idscomLib.Core();

        public String decrypt(String fileStr)
        {
            System.IO.StreamReader sr = new System.IO.StreamReader(fileStr);
            String orgstr = sr.ReadToEnd().ToString();
            sr.Close();
            return (idscom.mb71(orgstr));
        }

    }
}
