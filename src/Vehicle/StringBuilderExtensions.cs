using System.Text;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Appends numbers to a StringBuilder digit by digit, without making a string for them.
    /// </summary>
    public static class StringBuilderExtensions
    {
        public static StringBuilder Concat(this StringBuilder builder, int value)
        {
            long number = value;
            if (number < 0)
            {
                builder.Append('-');
                number = -number;
            }
            long divisor = 1;
            while (number / divisor >= 10)
            {
                divisor *= 10;
            }
            while (divisor > 0)
            {
                builder.Append((char)('0' + number / divisor % 10));
                divisor /= 10;
            }
            return builder;
        }
    }
}
