/*
 * Static helpers for the configuration file path, a leading-integer parser and a name
 * substitution; two of them read values under one fixed machine-wide registry key through
 * cRegistry.
 */
using System;
using System.IO;

using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace vellaTra
{
    /// <summary>
    /// Summary description for General.
    /// </summary>
    [ComVisible(false)]
    public class General
    {
        const string strAppNameRegistryKey = @"SOFTWARE\Lormevan\4902\Install";

        /// <summary>
        /// The folder is the user's application-data folder plus the name read from the registry. A
        /// missing key or value gives the fixed default name instead, and the folder is created if
        /// absent before Blf.config is appended to the path.
        /// </summary>
        public static string GetConfigFileName()
        {
            cRegistry cReg = new cRegistry(Registry.LocalMachine);
            string strAppCommonFolder;
            string strConfigFile;

            strAppCommonFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string strAppName = cReg.GetValue(strAppNameRegistryKey, "4902Name", "Lormevan PIMphony");
            string path = Path.Combine(strAppCommonFolder, strAppName);
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            strConfigFile = Path.Combine(path, "Blf.config");
            return strConfigFile;
        }

        /// <summary>
        /// Reads the leading decimal digits one character at a time until a character fails to
        /// convert or the index runs past the end. For example, "42px" gives 42, "123" gives 123,
        /// and "px" or "" give 0; a digit run too long for an int throws OverflowException.
        /// </summary>
        public static int GetIntFromString(string strToConvert)
        {
            bool bRet = true;
            int iLen = 0;
            string strExtract = string.Empty;

            while (bRet)
            {
                try
                {
                    Convert.ToInt32(strToConvert[iLen].ToString());
                    iLen = iLen + 1;
                }
                catch
                {
                    bRet = false;
                    strExtract = strToConvert.Substring(0, iLen);
                    if (strExtract == string.Empty)
                        strExtract = "0";
                }
            }
            return Convert.ToInt32(strExtract);
        }

        public static string CustomizeString(string strToCustomize)
        {
            string CustomizedString;

            CustomizedString = strToCustomize;
            try
            {
                cRegistry cReg = new cRegistry(Registry.LocalMachine);
                string strAppName = cReg.GetValue(strAppNameRegistryKey, "4902ShortName", "PIMphony");
                CustomizedString = strToCustomize.Replace("PIMphony", strAppName);
            }
            catch
            {
            }
            return CustomizedString;
        }
    }
}
