/*
 * Keeps an encrypted expiry date, split between a registry value and a file, and refreshes it from
 * a web service. The constructor rejoins and decrypts the two halves, or fetches anew when either
 * is missing. check compares today's date with the expiry and re-fetches when expired or when the
 * last fetch is over a month old. setDate stores a fetched date: it encrypts it, splits it and
 * records the time of the check.
 */
using System;
using System.Text;
using Ixroro.Configuration;
using System.Net;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace Ixroro
{
    /// <summary>
    /// AutoDual exposes this class's members to COM clients through a dual interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Secure
    {
        private const string urlSecure = "http://licensing.example/getContrat.php";
        private const string fileSecure = @"c:\euro\secure.dat";
        private const string encKey = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// First half of the Base64 ciphertext, held in the registry value "secure".
        /// </summary>
        private string _encPart1;
        /// <summary>
        /// Second half, held in the file at fileSecure.
        /// </summary>
        private string _encPart2;
        /// <summary>
        /// Plain expiry date as yyyyMMdd text.
        /// </summary>
        private string _dateDec;
        private DateTime _lastCheck;
        private MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();

        public Secure()
        {
            _dateDec = "";
            RegistryKey currentUserKey = Registry.CurrentUser;
            RegistryKey modKey = currentUserKey.OpenSubKey(@"Software\Ixroro\Secure", true);
            if (modKey == null)
            {
                currentUserKey.CreateSubKey(@"Software\Ixroro\Secure");
                modKey = currentUserKey.OpenSubKey(@"Software\Ixroro\Secure", true);
                modKey.SetValue("secure", "");
                modKey.SetValue("lastCheck", "20000101");
                _encPart1= null;
                _lastCheck= new DateTime(2000, 1, 1);
            }
            else
            {
                _encPart1 = modKey.GetValue("secure").ToString();
                string lastCheck = modKey.GetValue("lastCheck", "20000101").ToString();
                // lastCheck is stored as yyyyMMdd, so it is split at offsets 0, 4 and 6.
                _lastCheck = new DateTime(int.Parse(lastCheck.Substring(0, 4)), int.Parse(lastCheck.Substring(4, 2)), int.Parse(lastCheck.Substring(6, 2)));
            }
            if (File.Exists(fileSecure))
            {
                _encPart2 = File.ReadAllText(fileSecure);
            }
            else
            {
                _encPart2 = null;
            }
            if (_encPart1 != null && _encPart2 != null)
            {
                // The halves must be joined in this order to rebuild the Base64 string that
                // setDate split.
                string enc = _encPart1 + _encPart2;
                _dateDec = Crypto.Decrypt(enc, encKey);
            }
            else
            {
                setDate();
            }
            currentUserKey.Close();
            modKey.Close();
        }

        public bool check()
        {
            string currentDate = DateTime.Now.ToString("yyyyMMdd");
            // yyyyMMdd strings compare correctly as integers, because year, month and day run from
            // most to least significant digits.
            if (int.Parse(currentDate) > (int.Parse(_dateDec)) ||
                (DateTime.Now > _lastCheck.AddMonths(1)))
            {
                setDate();
                // The re-fetch may have brought a later expiry, so the date is tested again.
                if (int.Parse(currentDate) > (int.Parse(_dateDec)))
                {
                    return false;
                }
            }
            return true;
        }

        public string getDateExpire()
        {
            DateTime dateExpire = new DateTime(int.Parse(_dateDec.Substring(0, 4)),
                int.Parse(_dateDec.Substring(4, 2)), int.Parse(_dateDec.Substring(6, 2)));

            return dateExpire.ToShortDateString();
        }

        private void setDate()
        {
            string dateFromSite = getFromSite();
            if (dateFromSite != "ERROR")
            {
                string enc = Crypto.Encrypt(dateFromSite, encKey);
                string currentDate = DateTime.Now.ToString("yyyyMMdd");
                int len = enc.Length;
                // A length of 25 gives pos 12, so the registry gets 12 characters and the file
                // gets 13.
                int  pos = len/2;
                _encPart1 = enc.Substring(0, pos);
                _encPart2 = enc.Substring (pos);
                RegistryKey currentUserKey = Registry.CurrentUser;
                RegistryKey modKey = currentUserKey.OpenSubKey(@"Software\Ixroro\Secure", true);
                modKey.SetValue("secure", _encPart1);
                modKey.SetValue("lastCheck", currentDate);
                Stream file = File.Create(fileSecure);
                // Base64 text is ASCII, so its UTF-8 byte count equals _encPart2.Length.
                file.Write(StrToByteArray(_encPart2), 0, _encPart2.Length);
                file.Close();
            }
        }

        private string getFromSite()
        {
            Conf conf = new Conf();
            string retString = null;
            WebClient client = new WebClient();
            // A null login or password is sent as an empty string, and both are escaped for the
            // query.
            string url = urlSecure + "?login=" + Uri.EscapeDataString(conf.Client.Login ?? "") + "&passwd=" + Uri.EscapeDataString(conf.Client.Password ?? "");

            try
            {
                retString = client.DownloadString(url);
                _dateDec = retString;
            }
            catch
            {
                // Any failure returns "ERROR", which setDate takes as a reason to store nothing.
                return "ERROR";
            }
            return retString;
        }

        static byte[] StrToByteArray(string str)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            return encoding.GetBytes(str);
        }

    }
}
