/*
 * Makes and checks six-digit codes from a Base32 secret with HMAC-SHA1. GetCode hashes the current
 * 300-second time step and keeps the result, while GetCounterCode hashes any given text with the
 * same key. Validate compares the counter code of its input with the last GetCode result, so
 * GetCode must run first on the same instance; before that no input validates.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Ixroro.Tools
{
    public class Authenticator
    {
        /// <summary>
        /// Time step length in seconds; as a static field, changing it affects every instance.
        /// </summary>
        public static double REFRESH_DELAI = 300;

        private DateTime _dateExpire;
        private String _generatedCode;
        private String _scrtKey;

        public Authenticator(String scrtKey)
        {
            if (String.IsNullOrEmpty(scrtKey))
            {
                throw new ArgumentNullException("Authenticator: La clé de sécurité ne peut être nulle.");
            }
            // Upper-cased once so both code methods decode the same form of the key.
            _scrtKey = scrtKey.ToUpper();
        }

        public DateTime DateExpire
        {
            get
            {
                return _dateExpire;
            }
        }

        public String GetCode()
        {
            byte[] key = Base32.FromBase32String(_scrtKey);
            DateTimeOffset now = DateTimeOffset.Now;
            long epochTime = now.ToUnixTimeSeconds();
            _dateExpire = now.AddSeconds(REFRESH_DELAI).LocalDateTime;

            // The step count is Math.Floor of a double, so the eight bytes hashed are those of
            // that double, reversed; epoch seconds 900 to 1199 all give step 3 and one code.
            byte[] bytedate = BitConverter.GetBytes(Math.Floor(epochTime / REFRESH_DELAI)).ToArray();
            Array.Reverse(bytedate);

            using (KeyedHashAlgorithm hmac = new HMACSHA1(key))
            {
                var enc = hmac.ComputeHash(bytedate);
                // The low four bits of the last byte pick an offset from 0 to 15; the 20-byte
                // HMAC-SHA1 hash always holds the four bytes read, and masking the first with 0x7f
                // keeps the value non-negative.
                int v = enc.Last() & 0x0F;

                int o = (enc[v] & 0x7f) << 24;
                int l1 = enc[v + 1] << 16;
                int l2 = enc[v + 2] << 8;
                int l3 = enc[v + 3];
                // The modulo gives 0 to 999999 and padding keeps six digits, e.g. 4217 becomes
                // "004217".
                int p = (o | l1 | l2 | l3) % 1000000;

                _generatedCode = p.ToString().PadLeft(6, '0');
                return _generatedCode;
            }
        }

        public String GetCounterCode(String code)
        {
            byte[] key = Base32.FromBase32String(_scrtKey);
            Byte[] tbyte = System.Text.Encoding.ASCII.GetBytes(code);

            using (KeyedHashAlgorithm hmac = new HMACSHA1(key))
            {
                var enc = hmac.ComputeHash(tbyte);

                int v = enc.Last() & 0x0F;

                int o = (enc[v] & 0x7f) << 24;
                int l1 = enc[v + 1] << 16;
                int l2 = enc[v + 2] << 8;
                int l3 = enc[v + 3];
                int p = (o | l1 | l2 | l3) % 1000000;

                return p.ToString().PadLeft(6, '0');
            }
        }

        public bool Validate(String counterCode)
        {
            return GetCounterCode(counterCode) == _generatedCode;
        }

        //
        // Static
        //
        public static String DateToBase32String(DateTime date)
        {
            // Each of the eight digits maps to a letter from 'A' to 'J', e.g. 20240105 gives
            // "CACEABAF".
            var dateString = date.ToString("yyyyMMdd");
            var result = new System.Text.StringBuilder();
            for (int i = 0; i <= 7; i++)
            {
                result.Append(Convert.ToChar((int.Parse(dateString[i].ToString()) + (int)'A')));
            }
            return result.ToString();
        }
    }
}
