/*
 * Turns a byte count into a short string with French units (o, Ko, Mo, Go, To, Po, Eo), choosing
 * the largest power-of-1024 tier that the absolute value reaches.
 */
namespace Ixroro.Number
{
    static public class Size
    {
        static public string GetBytesReadable(long i, int precision = 2)
        {
            // Get absolute value
            long absolute_i = (i < 0 ? -i : i);
            // Determine the suffix and readable value
            string suffix;
            double readable;
            // Each branch shifts by ten bits less than its tier and the shared division by 1024
            // does the last step, keeping a fraction: 1,572,864 reaches 2^20, shifts to 1536,
            // divides to 1.5 and prints as "1.5 Mo" with the current culture's decimal separator
            // and up to precision decimals.
            if (absolute_i >= 0x1000000000000000) // >= 2^60
            {
                suffix = "Eo";
                readable = (i >> 50);
            }
            else if (absolute_i >= 0x4000000000000) // >= 2^50
            {
                suffix = "Po";
                readable = (i >> 40);
            }
            else if (absolute_i >= 0x10000000000) // >= 2^40
            {
                suffix = "To";
                readable = (i >> 30);
            }
            else if (absolute_i >= 0x40000000) // >= 2^30
            {
                suffix = "Go";
                readable = (i >> 20);
            }
            else if (absolute_i >= 0x100000) // >= 2^20
            {
                suffix = "Mo";
                readable = (i >> 10);
            }
            else if (absolute_i >= 0x400) // >= 2^10
            {
                suffix = "Ko";
                readable = i;
            }
            else
            {
                return i.ToString("0 o");
            }
            // Divide by 1024 to get fractional value
            readable = (readable / 1024);
            // Return formatted number with suffix
            return readable.ToString("0." + "".PadRight(precision, '#') + " ") + suffix;
        }
    }
}
