/*
 * Static helpers: a file's MD5 as hex text, a process owner from WMI, a 64-bit check based on a
 * folder, and deserialising an XML node with XmlSerializer.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Management;
using System.Xml;
using System.Xml.Serialization;

namespace Ixroro
{
    public static class Utils
    {
        /// <summary>
        /// Returns 32 uppercase hex digits, or an empty string when the file is missing or reading
        /// fails; failures are logged through Logger.
        /// </summary>
        public static string GetMD5(FileInfo inputFile)
        {
            var md5 = new MD5CryptoServiceProvider();
            var strHash = "";
            FileStream myFileStream = null;
            try
            {
                if (File.Exists(inputFile.FullName))
                {
                    myFileStream = File.Open(inputFile.FullName, FileMode.Open, FileAccess.Read);
                    var hashMD5 = md5.ComputeHash(myFileStream);
                    foreach (var b in hashMD5)
                    {
                        // Bytes below 16 get a leading zero so that each byte takes two digits:
                        // 0x0A gives "0A".
                        if (b < 16)
                        {
                            strHash += "0" + b.ToString("X");
                        }
                        else
                        {
                            strHash += b.ToString("X");
                        }
                    }
                    myFileStream.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetMD5", ex);
            }
            finally
            {
                if (myFileStream != null)
                    myFileStream.Close();
                md5.Dispose();
            }
            return strHash;
        }

        public static string GetProcessOwner(int processId)
        {
            var query = "Select * From Win32_Process Where ProcessID = " + processId;
            using (var searcher = new ManagementObjectSearcher(query))
            using (var results = searcher.Get())
                foreach (ManagementObject obj in results) // Get() here!
                {
                    var argList = new string[] { string.Empty, string.Empty };
                    if (Convert.ToInt32(obj.InvokeMethod("GetOwner", argList)) == 0)
                        return argList[1] + "\\" + argList[0];
                }
            return "NO OWNER";
        }

        public static bool Is64BitSystem()
        {
            // True only if ProgramFiles(x86) names an existing folder; when the variable is unset,
            // Directory.Exists gets null and returns false.
            var envKey = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            var found = false;
            if (Directory.Exists(envKey))
            {
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null node; otherwise the node must be XML that
        /// XmlSerializer maps to ObjectType, or Deserialize throws InvalidOperationException.
        /// </summary>
        public static void XMLNodeToObject(XmlNode xNode, Type ObjectType, out object objectOut)
        {
            if (xNode == null)
                throw new ArgumentNullException("Node null");

            XmlSerializer ser = new XmlSerializer(ObjectType);
            XmlNodeReader reader = new XmlNodeReader(xNode);
            objectOut = ser.Deserialize(reader);
        }
    }
}
