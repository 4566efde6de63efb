using System.Text;

namespace CalteRia
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends the decimal digits of value without creating a string, so per-frame text (damage
        /// numbers) makes no garbage.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder builder, int value)
        {
            long v = value;
            if (v < 0)
            {
                builder.Append('-');
                v = -v;
            }

            int start = builder.Length;
            do
            {
                builder.Append((char)('0' + (int)(v % 10)));
                v /= 10;
            } while (v > 0);

            // The digits went in from the lowest; turn them around.
            for (int i = start, j = builder.Length - 1; i < j; i++, j--)
            {
                char c = builder[i];
                builder[i] = builder[j];
                builder[j] = c;
            }
            return builder;
        }
    }
}
