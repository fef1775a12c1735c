/*
 * Clean normalises text for search matching. It lower-cases the input, drops the punctuation and
 * symbol characters in _charDelete, and swaps listed accented letters for their plain letter,
 * keeping every other character. E.g. "Saint-Étienne (42)" becomes "saintetienne42"; null or empty
 * input gives an empty string.
 */
using System.Collections.Generic;
using System.Text;

namespace Ixroro.Tools.Recherche
{
    static public class StringFormater
    {
        /// <summary>
        /// Removed outright, space included, so words run together in the result.
        /// </summary>
        private static List<char> _charDelete = new List<char>()
        {
            { ' ' },
            { '.' },
            { '-' },
            { '_' },
            { '\\' },
            { '@' },
            { ':' },
            { '!' },
            { ';' },
            { ',' },
            { '/' },
            { '&' },
            { '\"' },
            { '\'' },
            { '´' },
            { '#' },
            { '{' },
            { '(' },
            { '[' },
            { '|' },
            { '@' },
            { ')' },
            { ']' },
            { '}' },
            { '=' },
            { '+' },
            { '°' },
            { '*' },
            { '$' },
            { '£' },
            { '¤' },
            { '%' },
            { 'µ' },
            { '*' }
        };

        /// <summary>
        /// Keys are lower-case only; accented letters absent here, such as 'á', pass through
        /// unchanged.
        /// </summary>
        private static Dictionary<char, char> _charReplacement = new Dictionary<char, char>()
        {
            { 'à', 'a' },
            { 'ä', 'a' },
            { 'â', 'a' },
            { 'å', 'a' },
            { 'ç', 'c' },
            { 'é', 'e' },
            { 'è', 'e' },
            { 'ë', 'e' },
            { 'ê', 'e' },
            { 'ï', 'i' },
            { 'î', 'i' },
            { 'ô', 'o' },
            { 'ò', 'o' },
            { 'ö', 'o' },
            { 'û', 'u' },
            { 'ù', 'u' },
            { 'ü', 'u' },
            { 'ÿ', 'y' },
            { 'ñ', 'n' }
        };

        public static string Clean(string chaine)
        {
            StringBuilder res = new StringBuilder();
            if (string.IsNullOrEmpty(chaine))
            {
                return "";
            }
            // Lower-casing comes before the lookups so 'É' becomes 'é' and is replaced; the
            // invariant culture keeps the result the same on every machine.
            var chaineLower = chaine.ToLowerInvariant();
            for (int i = 0; i < chaineLower.Length; i++)
            {
                var c = chaineLower[i];
                if (!_charDelete.Contains(c))
                {
                    if (_charReplacement.ContainsKey(c))
                    {
                        res.Append(_charReplacement[c]);
                    }
                    else
                    {
                        res.Append(c);
                    }
                }
            }
            return res.ToString();
        }
    }
}
