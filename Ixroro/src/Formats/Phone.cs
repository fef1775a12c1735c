/*
 * Checks and formats ten-digit phone numbers: FormatTel regroups the digits in pairs when
 * CheckFormat accepts the input, and otherwise returns the input truncated to maxLength.
 */
using Ixroro.Strings;
using System;
using System.Linq;

namespace Ixroro.Formats
{
    public static class Phone
    {
        public static Boolean CheckFormat(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }
            // Other characters are ignored, so "06 12-34.56 78" passes, while "+33 6 12 34 56 78"
            // has eleven digits and fails.
            var onlyNumbers = new String(input.Where(Char.IsDigit).ToArray());
            if (onlyNumbers.Length != 10)
            {
                return false;
            }
            return true;
        }

        public static String FormatTel(string input, int maxLength = 14, char sep = '.')
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }
            if (!CheckFormat(input))
            {
                return StringExt.Left(input, maxLength);
            }
            var onlyNumbers = new String(input.Where(Char.IsDigit).ToArray());
            // E.g. "0612345678" gives "06.12.34.56.78", exactly 14 characters, which the default
            // maxLength keeps whole.
            return StringExt.Left(onlyNumbers.Substring(0, 2) + sep + onlyNumbers.Substring(2, 2) + sep + onlyNumbers.Substring(4, 2) + sep + onlyNumbers.Substring(6, 2) + sep + onlyNumbers.Substring(8, 2), maxLength);
        }
    }
}
