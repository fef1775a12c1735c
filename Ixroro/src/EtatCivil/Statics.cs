/*
 * Maps the one-letter codes "M" and "F" to short and long French civility titles; any other code
 * is absent, so indexing with it throws KeyNotFoundException.
 */
using System.Collections.Generic;

namespace Ixroro.EtatCivil
{
    static public class Statics
    {
        static public Dictionary<string, string> CivilitesCourtes = new Dictionary<string,string>
        {
            { "M", "M" },
            { "F", "MME" }
        };

        static public Dictionary<string, string> CivilitesLongues = new Dictionary<string, string>
        {
            { "M", "Monsieur" },
            { "F", "Madame" }
        };
    }
}
