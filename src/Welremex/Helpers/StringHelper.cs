/*
 * Formats a byte count using units that step by 1024.
 */
namespace Welremex.Helpers
{
    /// <summary>
    /// <see cref="ReadableByteString"/>
    /// </summary>
    public static class StringHelper
    {
        private static readonly string[] ByteSuffixes = new string[]{"B", "KiB", "MiB", "GiB", "TiB", "PiB", "EiB", "ZiB", "YiB"};

        /// <summary>
        /// Converts bytes to a human readable string
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ReadableByteString(long bytes)
        {
            int i = 0;
            long originalBytes = bytes;
            double divisor = 1.0;
            // Divides by 1024 until the count is below 1024 or the suffixes run out. For 1536
            // bytes this gives i=1, divisor 1024 and "1.5 KiB". Negative counts skip the loop and
            // print in B.
            while(bytes >= 1024 && (i+1) < ByteSuffixes.Length)
            {
                ++i;
                bytes /= 1024;
                divisor *= 1024.0;
            }
            // Divides the original count, not the truncated one, so the fraction survives, shown
            // with up to two decimals.
            return string.Format("{0:0.##} {1}", ((double)originalBytes)/divisor, ByteSuffixes[i]);
        }
    }
}
