/*
 * GetNext and GetPrevious move a character one code point within 0 to 255: 'a' gives 'b', 'ÿ'
 * stays 'ÿ' going up, the null character stays null either way, and anything above 255 returns
 * 'ÿ'.
 */
namespace Ixroro.Tools
{
    public static class Lettre
    {
        public static char GetNext(char c)
        {
            if (c == 0) return char.MinValue;
            int id = c;
            id++;
            if (id > 255)
            {
                return 'ÿ';
            }
            if (id < 0)
            {
                return char.MinValue;
            }
            return (char)id;
        }

        public static char GetPrevious(char c)
        {
            if (c == 0) return char.MinValue;
            int id = c;
            id--;
            if (id < 0)
            {
                return char.MinValue;
            }
            if (id > 255)
            {
                return 'ÿ';
            }
            return (char)id;
        }
    }
}
