/*
 * Checks an email loosely: exactly one @, no whitespace, and a dot inside the part after the @.
 */
using System.Text.RegularExpressions;

namespace Ixroro.Tools
{
    public static class RegexValidators
    {
        private static readonly Regex _email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrEmpty(email) && _email.IsMatch(email);
        }
    }
}
