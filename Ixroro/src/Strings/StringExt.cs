/*
 * Left returns the first count characters of a string, the string itself when it is no longer than
 * count, and null for null.
 */
namespace Ixroro.Strings
{
    public static class StringExt
    {
        public static string Left(this string @this, int count)
        {
            if (@this == null)
            {
                return null;
            }
            if (@this.Length <= count)
            {
                return @this;
            }
            return @this.Substring(0, count);
        }

    }
}
